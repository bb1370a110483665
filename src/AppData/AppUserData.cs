/*
 * Manages the signed-in driver, which the local Users table stores and Gbl.User mirrors. IsLogged
 * loads the stored user and passes its OfficeId to MauiProgram.SetServer. ServerOk, ReadFromServer
 * and ResetPwFromServer post the current token to Driver endpoints, and the last two replace
 * Gbl.User with the returned driver. Errors are logged or become false or blank values; they are
 * not thrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Obtevan.AppModel;
using Obtevan.AppServices;

namespace Obtevan.AppData;

public class AppUserData
{
    private SQLiteHelper sqlite = new SQLiteHelper();

     public async Task<bool> IsLogged()
    {
        try
        {
            string sql = "SELECT * FROM Users Limit 1;";

            List<AppUserModel> t = await sqlite.db.QueryAsync<AppUserModel>(sql);
            // An empty table returns false and leaves Gbl.User unchanged.
            if (t.Count <= 0)
            {
                return false;
            }
            // A stored row with an Id of zero or less counts as logged out, and Gbl.User is reset
            // to a blank model.
            if(t[0].Id <=0)
            {
                Gbl.User = new();
                return false;
            }
            Gbl.User = t[0];
            MauiProgram.SetServer(Gbl.User.OfficeId);
            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    public async Task<bool> ServerOk()
    {
        bool sw = false;
        try
        {
            string token = await Gbl.GetCurToken();
            var content = new FormUrlEncodedContent(
        new[]
          {
                new KeyValuePair<string, string>("Token", token)
          });
            string json = await HttpHelper.HttpPostRequest("Driver/Test", content);
            // Success depends only on the reply containing "200OK"; any other reply, or an
            // exception, gives false.
            if(json.Contains("200OK"))
            {
                sw = true;
            }
        }
        catch (Exception ex)
        {
             Gbl.LogErrorHttp("AppUserData.ReadFromServer:"+ex.Message);
        }
        return sw;

    }

    public async Task ReadFromServer()
    {
        try
        {
            string token = await Gbl.GetCurToken();
            var content = new FormUrlEncodedContent(
            new[]
              {
                    new KeyValuePair<string, string>("Token", token)
              });
            string json = await HttpHelper.HttpPostRequest("Driver/GetDriver", content);
            // The "Driver" part of the JSON is mapped onto the user. A null result becomes a blank
            // model, so this path does not leave Gbl.User null.
            Gbl.User = (AppUserModel)JsonHelper.GetObjectByPath(Gbl.User, json, "Driver");
            if (Gbl.User == null)
            {
                Gbl.User = new AppUserModel();
            }
        }
        catch(Exception ex)
        {
             Gbl.LogErrorHttp("AppUserData.ReadFromServer:" + ex.Message);
        }
    }
    public async Task ResetPwFromServer()
    {
        try
        {
            string token = await Gbl.GetCurToken();
            var content = new FormUrlEncodedContent(
            new[]
              {
                    new KeyValuePair<string, string>("Token", token)
              });
            string json = await HttpHelper.HttpPostRequest("Driver/GetPwByEmail", content);
            Gbl.User = (AppUserModel)JsonHelper.GetObjectByPath(Gbl.User, json, "Driver");
            if (Gbl.User == null)
            {
                Gbl.User = new AppUserModel();
            }
        }
        catch (Exception ex)
        {
             Gbl.LogErrorHttp("AppUserData.ResetPwFromServer:" + ex.Message);
        }
    }
    public async Task<AppUserModel> Read()
    {
        AppUserModel User = new AppUserModel();

        try
        {
            string sql = "SELECT * FROM Users Limit 1;";
            List<AppUserModel> t = await sqlite.db.QueryAsync<AppUserModel>(sql);
            // An empty table makes t[0] throw; the error is logged and the blank user above is
            // returned.
            User = t[0];
            if(User == null)
            {
                User = new AppUserModel();
            }
        }
        catch (Exception ex)
        {
             Gbl.LogErrorHttp("AppUserData.Read:" + ex.Message);
        }
        return User;
    }

    public async Task<string> Save(AppUserModel obj)
    {

            string x = "";
        try
        {
            string sql = $"SELECT * FROM Users WHERE Id='{obj.Id}'";
            int z = 0;
            List<AppUserModel> t = await sqlite.db.QueryAsync<AppUserModel>(sql);
            // When no row has this Id, all user rows are deleted before the insert, so a different
            // driver replaces the stored one instead of adding a second row.
            if (t.Count <= 0)
            {
                z = await sqlite.db.ExecuteAsync("DELETE FROM Users;");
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
            Gbl.LogErrorHttp("AppUserData.Save:" + ex.Message);
            x = ex.Message;
        }
        return x;
    }
        
}
