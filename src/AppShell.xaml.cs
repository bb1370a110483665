/*
 * Backs the app's main shell. At construction it starts a background thread that checks the stored
 * login, refreshes and re-saves the user from the server, and opens the login page when no one is
 * logged in. It then configures the TCP socket and subscribes two handlers. One recolors the
 * connection toolbar icon. The other raises the app, sends a notification and shows a trip-offer
 * popup whose answer goes to AskForTrip. A hidden seven-tap gesture on the connection icon
 * recreates the local tables, and every handler logs its errors instead of rethrowing.
 */
using Obtevan.AppModel;
using Obtevan.AppServices;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Plugin.LocalNotification;

namespace Obtevan;

public partial class AppShell : Shell
{
    /// <summary>
    /// Runs CheckLog, so the constructor returns before any network check finishes; the socket is
    /// only configured once CheckLog reaches its finally block.
    /// </summary>
    Thread thChkUsr;
    /// <summary>
    /// Tap counter for the hidden gesture, reset to 0 on the seventh tap.
    /// </summary>
    private int connClickCo;
    private readonly Platforms.Android.IAppService _appService; // Inyección de dependencias

    public AppShell(Platforms.Android.IAppService appService)
    {
        InitializeComponent();
        try
        {
            _appService = appService;
            thChkUsr = new Thread(CheckLog);
            thChkUsr.Start();
            lblCopyRight.Text = $"©{DateTime.Now.Year}";
        }
        catch (Exception e)
        {
            Gbl.LogErrorHttp("AppShell.AppShell:" + e.Message);
        }
    }
    private async void OnClickConn(System.Object sender, System.EventArgs e)
    {
        try
        {
            // Para pruebas
            // Se accede tocando 7 veces en connStatus
            connClickCo++;
            if (connClickCo >= 7)
            {
                connClickCo = 0;
                // The counter is already reset here, so seven taps made while the status is not
                // NONE are used up with no effect.
                if (SocketTcp.Status != AppStatusEnum.NONE) return;
                AppData.SQLiteHelper sqlite = new();
                sqlite.RecreateDBData();
                await DisplayAlert("Obtevan", "TABLES RE-CREATED...", "OK");
            }
        }
        catch (Exception f)
        {
            Gbl.LogErrorHttp("AppShell.AcceptTripsData:" + f.Message);
        }
    }
    private async void CheckedConnStatus(System.Object? sender, System.EventArgs e)
    {
        var args = (CheckedConnStatusEventArgs)e;
        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (args.OnLine)
                    tbiConnStatus.IconImageSource = "circle_green.png";
                else
                    tbiConnStatus.IconImageSource = "circle_red.png";
                // NONE overrides the online/offline color, so the hibernate icon shows even when
                // the connection is up.
                if (SocketTcp.Status.Equals(AppStatusEnum.NONE))
                    tbiConnStatus.IconImageSource = "hibernate.png";
            });
            await Task.Run(() => true);
            return;
        }
        catch (Exception f)
        {
            Gbl.LogErrorHttp("AppShell.CheckedConnStatus:" + f.Message);
        }
    }
    private async void AcceptTripsData(System.Object? sender, System.EventArgs e)
    {
        bool sw;
        var args = (AcceptTripDataEventArgs)e;
        try
        {
            // Kept in its own try so that a failure to raise the app or notify does not stop the
            // trip offer.
            try
            {
                _appService.BringToForeground();
                Gbl.notificationManager.SendNotification("OBTEVAN", "NUEVO SERVICIO", null);
            }
            catch (Exception f)
            {
                Gbl.LogErrorHttp("AppShell.AcceptTripsData1:" + f.Message);
            };
            // Without a socket client, only the notification happens and no popup is shown.
            if (SocketTcp.SockClient != null)
            {
                await SocketTcp.SetStatus(AppStatusEnum.ONACCEPT, "0");
                sw = false;
                await Shell.Current.GoToAsync("//ServicePage");
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // AskForTrip is called inside this lambda, after the popup closes, so it
                    // receives the user's actual answer rather than the false set above.
                    sw = (bool)await this.ShowPopupAsync(new AppViews.ServiceAcceptPopup(args.TripId,
                    args.TripCost, args.TripAddStart, args.TripAddEnd, args.PickDistance, args.PickTime));
                    AskForTrip(sw, args.TripId.ToString());
                });
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppShell.AcceptTripsData2:" + ex.Message);
        }
    }
    /// <summary>
    /// On acceptance, sends the trip request with the id string. On rejection, it first stores the
    /// trip id and driver id on SocketTcp.Trip and then reports REJECTED. Any exception, including
    /// long.Parse on non-numeric data, sets the status to WAITING.
    /// </summary>
    private async void AskForTrip(bool sw, string data)
    {
        try
        {
            if (sw == true) // Accepted trip
                await SocketTcp.TripDoRequest(data);
            else // Rejected trip
            {
                SocketTcp.Trip.Props.id = long.Parse(data);
                SocketTcp.Trip.Props.DriverId = Gbl.User.Id;
                await SocketTcp.SetStatus(AppStatusEnum.REJECTED, "0");
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppShell.AskForTrip:" + ex.Message);
            await SocketTcp.SetStatus(AppStatusEnum.WAITING, "0");
        }
    }
    private async void CheckLog()
    {
        try
        {
            // A true value means the user needs to log in.
            bool sw = false;
            bool is_logged = await Gbl.UserData.IsLogged();
            if (!is_logged)
                sw = true;
            else
            {
                await Gbl.UserData.ReadFromServer();
                if (Gbl.User != null)
                {
                    if (Gbl.User.Id > 0)
                    {
                        string res = await Gbl.UserData.Save(Gbl.User);

                        // For example, a result of "abc" or "0" sets sw, while "15" leaves it
                        // false.
                        if (!AppLibs.AppMod.IsNumeric(res)) // error on POST
                            sw = true;
                        else if (int.Parse(res) <= 0)
                            sw = true;
                    }
                    else
                        sw = true;
                }
                else
                    sw = true;
            }
            // The login page is pushed only when no login was stored; refresh or save failures for
            // a stored login set sw but push nothing.
            if (sw && !is_logged)
            {
                // This runs on its own thread: the page is pushed on the main thread
                await MainThread.InvokeOnMainThreadAsync(() => Navigation.PushAsync(new Login()));
                // Polls once per second until the login page sets a positive user id, which also
                // delays the socket setup in finally.
                while (Gbl.User.Id <= 0)
                    await Task.Delay(1000);
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppShell.CheckLog:" + ex.Message);
        }
        finally
        {
            // Runs even when the login check throws, so the socket is always set up, using
            // whatever office id the user holds at that point (with no user, the stored one's).
            if (Gbl.User != null) MauiProgram.SetServer(Gbl.User.OfficeId);
            await SetSocket();
        }
    }
    /// <summary>
    /// Points the socket at the configured listen IP and port and attaches both handlers; CheckLog
    /// calls this once per shell, so each handler is attached once.
    /// </summary>
    private async Task SetSocket()
    {
        try
        {
            SocketTcp.Set(AppConfigModel.ListenIP, AppConfigModel.ListenPort);
            SocketTcp.AcceptTripData += AcceptTripsData;
            SocketTcp.CheckedConnStatus += CheckedConnStatus;
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("AppShell.SetSocket:" + ex.Message);
        }
    }
}
