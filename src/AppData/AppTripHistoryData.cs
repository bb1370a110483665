/*
 * Writes trip history entries and returns the affected-row count as text, or the exception
 * message, which is also logged.
 */
using SQLite;
using Obtevan.AppModel;

namespace Obtevan.AppData;

public class AppTripHistoryData 
{
    SQLiteHelper sqlite = new SQLiteHelper();
    public AppTripHistoryData()
    {
    }
    public async Task<string> Save(AppTripHistoryModel obj)
    {
        string x = "";
        try
        {
            int z = 0;
            // An id of zero or less means a new entry to insert; any other id is updated without
            // an existence check.
            if(obj.id <= 0)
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
            Gbl.LogErrorHttp("AppTripHistoryData.Save:" + ex.Message);
        }
        return x;

    }

}
