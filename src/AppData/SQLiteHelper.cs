/*
 * Opens the app's SQLite file in the app data directory and manages its tables. Each data class
 * creates its own helper, and the constructor opens a connection in db. CreateTables,
 * RecreateDBData and CleanDBData each open a fresh connection, change the tables, then set db to
 * null. They are async void, so callers cannot await them, and exceptions are caught inside.
 */
using SQLite;
using System.Runtime.InteropServices.Marshalling;
using Obtevan.AppModel;

namespace Obtevan.AppData;

public class SQLiteHelper
{
    public SQLiteAsyncConnection? db;
    const string DatabaseFilename = "xitykav.db3";

    /// <summary>
    /// ReadWrite with Create creates the file on first open; SharedCache lets connections in the
    /// process share one cache.
    /// </summary>
    const SQLiteOpenFlags Flags =
               SQLiteOpenFlags.ReadWrite |
                SQLiteOpenFlags.Create |
                SQLiteOpenFlags.SharedCache;


    string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);

    public SQLiteHelper()
    {
        try
        {
            // The third argument is storeDateTimeAsTicks, so DateTime values are stored as tick
            // counts.
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
        }
        catch (Exception ex)
        {
        }
    }
    public async void CreateTables()
    {
        try
        {
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
            await db.CreateTableAsync<AppUserModel>();
            await db.CreateTableAsync<AppFeesModel>();
            await db.CreateTableAsync<AppTripCancelTypeModel>();
            await db.CreateTableAsync<AppTripModel>();
            await db.CreateTableAsync<AppTripHistoryModel>();
            await db.CreateTableAsync<AppMessageModel>();
            db = null;
        }
        catch (TypeInitializationException exy)
        {
        }
        catch (Exception ex)
        {
        }
    }
    public async void RecreateDBData()
    {
        try
        {

            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
            // Users is not in this list, so the stored driver survives while the other five tables
            // are emptied and recreated.
            await db.DropTableAsync<AppFeesModel>();
            await db.DropTableAsync<AppTripCancelTypeModel>();
            await db.DropTableAsync<AppTripModel>();
            await db.DropTableAsync<AppTripHistoryModel>();
            await db.DropTableAsync<AppMessageModel>();
            await db.CreateTableAsync<AppFeesModel>();
            await db.CreateTableAsync<AppTripCancelTypeModel>();
            await db.CreateTableAsync<AppTripModel>();
            await db.CreateTableAsync<AppTripHistoryModel>();
            await db.CreateTableAsync<AppMessageModel>();
            db = null;
        }
        catch (TypeInitializationException ex)
        {
        }
        catch (Exception ex)
        {
        }
    }
    public async void CleanDBData()
    {
        try
        {
            db = new SQLiteAsyncConnection(DatabasePath, Flags, true);
            string sql = "SELECT autoid FROM Trips WHERE Sync=false;";
            List<AppTripModel> t = await db.QueryAsync<AppTripModel>(sql);
            // Trip and history tables are rebuilt only when no trip has Sync false, so unsynced
            // trips are kept.
            if (t.Count <= 0)
            {
                await db.DropTableAsync<AppTripModel>();
                await db.DropTableAsync<AppTripHistoryModel>();
                await db.CreateTableAsync<AppTripModel>();
                await db.CreateTableAsync<AppTripHistoryModel>();
            }
            db = null;
        }
        catch(TypeInitializationException ex1)
        {
            Obtevan.AppModel.Gbl.LogErrorHttp("SQLiteHelper.CleanDBData:" + ex1.Message);
        }
        catch (Exception ex)
        {
            Obtevan.AppModel.Gbl.LogErrorHttp("SQLiteHelper.CleanDBData:" + ex.Message);
        }
    }

}
