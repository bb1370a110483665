/*
 * Stores and loads rows of the local Messages table. Save upserts one message by its id, Read(id)
 * fetches one message, and Read() returns all messages ordered by id. Failures are not thrown:
 * Save returns the exception text in place of the affected-row count, and the reads log through
 * Gbl.LogErrorHttp and return an empty model or list.
 */
using Obtevan.AppModel;
using SQLite;

namespace Obtevan.AppData;

class AppMessageData
{
    SQLiteHelper sqlite = new SQLiteHelper();
    public AppMessageData()
    {

    }

    public async Task<string> Save(AppMessageModel obj)
    {

        string x = "";
        try
        {
            string sql = $"SELECT * FROM Messages WHERE id='{obj.id}';";
            int z = 0;
            List<AppMessageModel> t = await sqlite.db.QueryAsync<AppMessageModel>(sql);
            // If no row has this id, the message is inserted; otherwise UpdateAsync rewrites the
            // existing row.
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
    public async Task<AppMessageModel> Read(long id)
    {
        AppMessageModel obj = new AppMessageModel();

        try
        {
            string sql = $"SELECT * FROM Messages WHERE id='{id}';";

            List<AppMessageModel> t = await sqlite.db.QueryAsync<AppMessageModel>(sql);
            // For an unknown id, t is empty and t[0] throws. The error is logged and the blank
            // model created above is returned.
            obj = t[0];
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppMessageData.Read:" +ex.Message);
        }
        return obj;
    }

    public async Task<List<AppMessageModel>> Read()
    {
        List<AppMessageModel> tbl = new List<AppMessageModel>();

        try
        {
            string sql = $"SELECT * FROM Messages Order By id;";
            tbl = await sqlite.db.QueryAsync<AppMessageModel>(sql);

        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppMessageData.Read1:"+ex.Message);
        }
        return tbl;
    }

}
