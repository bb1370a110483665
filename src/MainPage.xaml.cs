/*
 * Runs the driver's main screen: a status label, a connect button, the map pin and the message
 * list. The constructor attaches handlers to static SocketTcp events, and each handler passes its
 * work to MainThread.BeginInvokeOnMainThread before touching a control. ShowStatus and ConnClicked
 * check the status in the same order, so the button's text matches what a tap does.
 */
using MauiMaps;
using Microsoft.Maui.Maps;
using Obtevan.AppLogic;
using Obtevan.AppModel;
using Obtevan.AppServices;

namespace Obtevan;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        // The socket raises its events from its own thread
        SocketTcp.StatusOnChange += StatusOnChange;
        SocketTcp.StatusChanged += StatusChanged;
        SocketTcp.NotLogged += NotLogged;
        SocketTcp.GotLocation += GotLocation;
        SocketTcp.GotMessage += GotMessage;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reads the status directly, since changes raised before this page subscribed never
        // reached it.
        ShowStatus(SocketTcp.Status);
        LoadMessages();
    }

    /// <summary>
    /// On and off duty: a driver off duty goes on, a waiting one goes off, a rejected or busy one
    /// is available again; during a trip nothing changes.
    /// </summary>
    private async void ConnClicked(object sender, EventArgs args)
    {
        try
        {
            if (SocketTcp.Status == AppStatusEnum.NONE)
                SocketTcp.Start();
            else if (SocketTcp.Status == AppStatusEnum.WAITING)
                SocketTcp.Stop();
            else if (Gbl.StatusForOff.Split(',').Contains(SocketTcp.Status))
                await SocketTcp.SetStatus(AppStatusEnum.WAITING);
        }
        catch (Exception ex)
        {
            // The handler is async void, so an exception not caught here would reach no caller and
            // could end the app; here it is only logged.
            Gbl.LogErrorHttp("MainPage.ConnClicked:" + ex.Message);
        }
    }

    private void ShowStatus(string status)
    {
        lblStatus.Text = status;
        // Gbl.StatusForOff is split at commas and matched exactly, so a space beside a comma keeps
        // that status from matching.
        if (status == AppStatusEnum.NONE)
            btnConn.Text = "CONNECT / CONECTAR";
        else if (status == AppStatusEnum.WAITING)
            btnConn.Text = "DISCONNECT / DESCONECTAR";
        else if (Gbl.StatusForOff.Split(',').Contains(status))
            btnConn.Text = "AVAILABLE / DISPONIBLE";
        else
            btnConn.Text = "ON TRIP / EN SERVICIO";
    }

    private void StatusOnChange(object sender, EventArgs e)
    {
        var args = (StatusOnChangeEventArgs)e;
        // Changes only the label, leaving the button as it was for the last settled status.
        MainThread.BeginInvokeOnMainThread(() => lblStatus.Text = args.Status);
    }

    private void StatusChanged(object sender, EventArgs e)
    {
        var args = (StatusChangedEventArgs)e;
        MainThread.BeginInvokeOnMainThread(() => ShowStatus(args.Status));
    }

    private void NotLogged(object sender, EventArgs e)
    {
        var args = (NotLoggedEventArgs)e;
        MainThread.BeginInvokeOnMainThread(() => lblStatus.Text = args.Msg);
    }

    private void GotLocation(object sender, EventArgs e)
    {
        Location location = ((LocationGotEventArgs)e).MyLocation;
        // A null fix leaves the last pin and region as they were.
        if (location == null) return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Clearing first keeps a single pin, the driver's, and the map recentres on each fix
            // with a 1 km radius.
            mapDriver.Pins.Clear();
            mapDriver.Pins.Add(new CustomPin { Label = Gbl.User.Name, Location = location, ImageSource = "taxiyellow.png" });
            mapDriver.MoveToRegion(MapSpan.FromCenterAndRadius(location, Distance.FromKilometers(1)));
        });
    }

    private void GotMessage(object sender, EventArgs e)
    {
        // Reloads the whole list from storage rather than adding only the one message.
        MainThread.BeginInvokeOnMainThread(LoadMessages);
    }

    private async void LoadMessages()
    {
        try
        {
            lstMessages.ItemsSource = await new AppMessageLogic().Read();
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("MainPage.LoadMessages:" + ex.Message);
        }
    }
}
