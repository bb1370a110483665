/*
 * Loads and stores trips in the local Trips table, where a trip can be found by id or by
 * idInDriver. Read matches either key and returns a blank trip when nothing is found. Save upserts
 * the trip and copies the row's local autoid onto the model it was given.
 */
using SQLite;
using Obtevan.AppModel;
using Microsoft.Maui.Platform;

namespace Obtevan.AppData;

public class AppTripData 
{
    SQLiteHelper sqlite = new SQLiteHelper();
    public AppTripData()
    {
    }
    public async Task<AppTripModel> Read(string id)
    {
        AppTripModel trip = new AppTripModel();

        try
        {

            // The same value is bound to both placeholders, so a match on either column returns
            // the first such row.
            string sql = "SELECT * FROM Trips WHERE id=? OR idInDriver=?";
            List<AppTripModel> t = await sqlite.db.QueryAsync<AppTripModel>(sql, id, id);
            if (t.Count > 0)
            {
                trip = t[0];
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppTripData.Read:"+ex.Message);
        }
        return trip;

    }
    public async Task<string> Save(AppTripModel obj)
    {
        string x = "";
        try
        {
            string sql = "";
            object[] args = Array.Empty<object>();
            // A positive id selects by id; otherwise idInDriver identifies the trip.
            if(obj.id> 0)
            {
                sql = $"SELECT * FROM Trips WHERE id='{obj.id}'";
            }
            else
            {
                sql = "SELECT * FROM Trips WHERE idInDriver=?";
                args = new object[] { obj.idInDriver };
            }
            int z = 0;
            List<AppTripModel> t = await sqlite.db.QueryAsync<AppTripModel>(sql, args);
            if (t.Count <= 0)
            {
                z = await sqlite.db.InsertAsync(obj);
                // The same query runs again after the insert to read back the autoid of the new
                // row.
                t = await sqlite.db.QueryAsync<AppTripModel>(sql, args);
                obj.autoid = t[0].autoid;
            }
            else
            {
                obj.autoid = t[0].autoid;
                z = await sqlite.db.UpdateAsync(obj);
            }
            x = z.ToString();
        }
        catch (Exception ex)
        {
            x = ex.Message;
             Gbl.LogErrorHttp("AppTripData.Save:" + ex.Message);
        }
        return x;

    }

}
