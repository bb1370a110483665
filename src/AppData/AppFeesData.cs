/*
 * Reads and writes the fee settings in the local SQLite Fees table. Save inserts a row when none
 * exists and updates it otherwise, returning the affected-row count or the exception text. Read
 * returns the first row with its scaled fields divided by 100, or a blank model after logging when
 * the table is empty.
 */
using SQLite;
using Obtevan.AppModel;

namespace Obtevan.AppData;

public class AppFeesData
{
    SQLiteHelper sqlite = new SQLiteHelper();
    public AppFeesData()
    {
    }

    public async Task<string> Save(AppFeesModel obj)
    {

        string x = "";
        try
        {
            // The existence check uses id '1', not the id of obj.
            string sql = "SELECT * FROM Fees WHERE id='1';";
            int z = 0;
            List<AppFeesModel> t = await sqlite.db.QueryAsync<AppFeesModel>(sql);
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
    public async Task<AppFeesModel> Read()
    {
        AppFeesModel obj = new AppFeesModel();

        try
        {
            string sql = "SELECT * FROM Fees LIMIT 1;";
            List<AppFeesModel> t = await sqlite.db.QueryAsync<AppFeesModel>(sql);
            obj = t[0];
            // Stored fees are 100 times the amount used in code, so a stored 1500 comes back as
            // 15. Passing this object back to Save writes the divided values.
            obj.FeeCompanyX100 /= 100;
            obj.FeeDiscountX100 /= 100;
            obj.FeeServiceTax /= 100;
            obj.FeeBankX100 /= 100;
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppFeesData.Read:" + ex.Message);
        }
        return obj;
    }
}
