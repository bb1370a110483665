using Obtevan.AppData;
using Obtevan.AppModel;

namespace Obtevan.AppServices;

/// <summary>
/// Background loop that, while a driver is logged in and the phone is online, loads the trip
/// cancel types and sends the finished trips that have not reached the server yet.
/// </summary>
public static class Syncer
{
    public static void Start()
    {
        new Thread(BucleMain) { IsBackground = true }.Start();
    }

    private static async void BucleMain()
    {
        while (true)
        {
            bool logged = Gbl.User.Id > 0 && Gbl.IsInternetOn();
            try
            {
                if (logged)
                {
                    Gbl.LoadTripCancelTypes();
                    await SyncFinishedTrips();
                }
            }
            catch (Exception ex)
            {
                Gbl.LogErrorHttp("Syncer.BucleMain:" + ex.Message);
            }
            // Until a driver is logged in, it looks again soon
            await Task.Delay(TimeSpan.FromSeconds(logged ? 30 : 2));
        }
    }

    private static async Task SyncFinishedTrips()
    {
        SQLiteHelper sqlite = new SQLiteHelper();
        AppTripData data = new AppTripData();
        string _SQL = "SELECT * FROM Trips WHERE Status=? AND Sync=false;";
        var trips = await sqlite.db.QueryAsync<AppTripModel>(_SQL, AppStatusEnum.FINISH);
        foreach (AppTripModel trip in trips)
        {
            if (await SocketTcp.PostFinishedTrip(trip))
            {
                trip.Sync = true;
                await data.Save(trip);
            }
        }
    }
}
