/*
 * Keeps trip cancellation types in the local TripCancelTypes table. Save upserts one type by Id
 * and returns the affected-row count or the exception message. Read returns every type sorted by
 * Name, or an empty list after logging a failure.
 */
using SQLite;
using Obtevan.AppModel;


namespace Obtevan.AppData;

public class AppTripCancelTypeData
{
    SQLiteHelper sqlite = new SQLiteHelper();
    public AppTripCancelTypeData()
    {
    }

    public async Task<string> Save(AppTripCancelTypeModel obj)
    {
        string x = "";
        try
        {
            string sql = $"SELECT * FROM TripCancelTypes WHERE Id='{obj.Id}';";
            int z = 0;
            List<AppTripCancelTypeModel> t = await sqlite.db.QueryAsync<AppTripCancelTypeModel>(sql);
            // No match means the Id is new and the row is inserted; a match is updated in place.
            if (t.Count <= 0)
            {
                z = await sqlite.db.InsertAsync(obj);
            }
            else
            {
                z = await sqlite.db.UpdateAsync(obj);
            }
            x = z.ToString();
        }
        catch (Exception ex)
        {
            x = ex.Message;
        }
        return x;
    }
    public async Task<List<AppTripCancelTypeModel>> Read()
    {
        List<AppTripCancelTypeModel> t =new List<AppTripCancelTypeModel>();
        try
        {
            string sql = $"SELECT * FROM TripCancelTypes Order By Name;";
            t = await sqlite.db.QueryAsync<AppTripCancelTypeModel>(sql);

        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppFeesData.Read:" + ex.Message);

        }
        return t;
    }


}
