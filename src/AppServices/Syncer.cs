using Newtonsoft.Json;
using Obtevan.AppData;
using Obtevan.AppModel;
using static Obtevan.AppModel.JsonResponses;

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
            string _Token = await Gbl.GetCurToken();
            var _HttpContent = new FormUrlEncodedContent(
                    new[]
                    {
                           new KeyValuePair<string, string>("pToken", _Token) ,
                           new KeyValuePair<string, string>("pTrip", JsonConvert.SerializeObject(trip))
                    });
            string _HttpResponse = await HttpHelper.HttpPostRequest("Trip/FinishTrip", _HttpContent);
            var objJson = (JsonResponseBasic)JsonHelper.GetObjectByPath(new JsonResponseBasic(), _HttpResponse);
            if (objJson != null && objJson.success.Equals("true"))
            {
                trip.Sync = true;
                await data.Save(trip);
            }
        }
    }
}
