/*
 * Each job test builds a fresh Device: the server runs in this process on free ports and the app
 * runs in a separate phone process. The test writes text commands such as tap, type, gps, go and
 * show to the phone's standard input. It then waits for lines the phone prints or the server logs,
 * and reads the phone's SQLite file directly to check what was stored. Test parallelization is
 * disabled for the assembly, so the static Gbl values that J11 and J14 use in this process are
 * never touched by two tests at once.
 */
using System.Text;
using Obtevan.AppLogic;
using Obtevan.AppModel;
using Xunit;

namespace Obtevan.Tests;

/// <summary>One test a job of shared/JOBS.md, the app run on the phone stand-in as a driver runs it.</summary>
public class JobTests
{
    /// <summary>
    /// Row shape for the sqlite_master query; its one property receives the name column of each
    /// row.
    /// </summary>
    class Table
    {
        public string name { get; set; }
    }

    /// <summary>
    /// Reading Local runs its static initializer once per process, so the in-process phone and its
    /// tables exist before J11 or J14 call the app's classes directly.
    /// </summary>
    public JobTests() => Local.Ready();

    [Fact]
    public void J1_StartShowsTheShellAndLoginThenTheStoredDriversOffice()
    {
        using var device = new Device();
        string screen = device.Show();
        // The NOT LIKE filter leaves out SQLite's own tables, and sorting makes the comparison
        // independent of the order the app created the tables in.
        var tables = device.Rows<Table>("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'").Select(t => t.name);
        Assert.Equal(new[] { "Fees", "Messages", "TripCancelTypes", "TripHistory", "Trips", "Users" }, tables.Order());
        Assert.Contains("FLYOUT Home | To Drive | Mi Perfil | Web Site | About | Tools", screen);
        Assert.Contains("TOOLBAR tbiConnStatus: hibernate.png", screen);
        Assert.Contains("PAGE Login (Login)", screen);

        // Logging in stores the driver, and the data folder outlives the phone process, so after
        // Quit and Start the app opens on Home instead of Login.
        device.LogIn();
        device.Quit();
        device.Start();
        Assert.Contains("PAGE Home (MainPage)", device.Show());
        // the stored driver's office, COLOMBIA-BAQ, is the only one that reaches this server
        Device.Until(() => device.Logged("Driver/GetDriver juan@baq.test").Count == 2 ? "" : null, 15, "the driver read again");
        // Going on duty after the restart must reach dispatch on this server's port, which only
        // the restored COLOMBIA-BAQ office points at.
        device.Send("tap btnConn");
        device.WaitServer("DISPATCH login juan@baq.test");
    }

    [Fact]
    public void J2_LogInStoresTheDriverAndGoesHome_AWrongPasswordStoresNothing()
    {
        using var device = new Device();
        device.TapLogIn("wrong");
        device.WaitServer("Driver/GetDriver token refused");
        // The refusal is logged by the server before the app has handled the reply, so the pause
        // gives the app time to store a user or raise an alert before the empty checks.
        Thread.Sleep(1000);
        Assert.Empty(device.Rows<AppUserModel>("SELECT * FROM Users"));
        Assert.Empty(device.Printed("ALERT"));
        Assert.Contains("PAGE Login (Login)", device.Show());

        device.LogIn();
        Assert.Single(device.Printed("ALERT Obtevan: Welcome, JUAN PEREZ [OK]"));
        // Exactly one user row is stored, with the Id that the server returned.
        Assert.Equal(102, Assert.Single(device.Rows<AppUserModel>("SELECT * FROM Users")).Id);
    }

    [Fact]
    public void J3_ForgottenPasswordIsMailed_OnlyToAValidEmail()
    {
        using var device = new Device();
        device.Send("tap COLOMBIA-BAQ");
        device.Send("type txtEmail juan@baq.test");
        device.Send("tap btnForget");
        device.WaitServer("Driver/GetPwByEmail MAIL password sent to juan@baq.test");
        // The alert text is the app's own Spanish message, printed in the phone's ALERT format
        // with its OK button.
        device.WaitFor("ALERT Obtevan: De 1 a 5 minutos recibira su clave por este mismo correo. [OK]");

        // The address without an at sign is rejected by the app without a request, which is why
        // the server logs GetPwByEmail only once.
        device.Send("type txtEmail juan.baq.test");
        device.Send("tap btnForget");
        device.WaitFor("ALERT Obtevan: Debe escribir una dirección de correo valida. [OK]");
        Assert.Single(device.Logged("Driver/GetPwByEmail"));
    }

    [Fact]
    public void J4_OnDutyLogsInAtDispatchAndAnswersThePolls_OffDutyAgain()
    {
        using var device = new Device();
        device.LogIn();
        device.Send("gps 10.98 -74.80");
        device.Send("tap btnConn");
        device.WaitServer("DISPATCH login juan@baq.test");
        device.WaitServer("status WAITING");
        device.WaitServer("Fees/GetFeesParams token ok");
        // The GPS report carries the coordinates from the gps command, with an empty address.
        device.WaitServer("DISPATCH juan@baq.test sent [GPS]{\"Address\":\"\",\"Lat\":10.98,\"Lng\":-74.8}");
        Assert.Equal(12, Assert.Single(device.Rows<AppFeesModel>("SELECT * FROM Fees")).FeeStServPriceKm / 100);
        device.WaitShow("TOOLBAR tbiConnStatus: circle_green.png");

        // A second tap on btnConn takes the driver off duty.
        device.Send("tap btnConn");
        device.WaitServer("status NONE");
        // off duty, the dispatch connection is closed
        device.WaitServer("DISPATCH gone juan@baq.test");
        // The server keeps each driver's last status keyed by email.
        Assert.Equal("NONE", device.Server.Statuses["juan@baq.test"]);
        device.WaitShow("TOOLBAR tbiConnStatus: hibernate.png");
    }

    [Fact]
    public void J5_DispatchMessageIsStoredAckedAndListed()
    {
        using var device = new Device();
        device.OnDuty();
        // The server command sends message id 7 over dispatch; the phone acknowledges it with
        // MSGACK and that id once the message has been handled.
        device.Server.Command("msg 7 Hola");
        device.WaitServer("DISPATCH juan@baq.test sent [MSGACK]7");
        Assert.Equal("Hola", Assert.Single(device.Rows<AppMessageModel>("SELECT * FROM Messages WHERE id=7")).Message);
        device.WaitShow("Item lstMessages: Hola");

        // a message longer than one receive is stored whole
        string text = new string('x', 1100);
        // 1100 characters force the message to arrive over more than one receive.
        device.Server.Command("msg 8 " + text);
        device.WaitServer("DISPATCH juan@baq.test sent [MSGACK]8");
        Assert.Equal(text, Assert.Single(device.Rows<AppMessageModel>("SELECT * FROM Messages WHERE id=8")).Message);
    }

    [Fact]
    public void J6_TripOfferIsShownAndTaken_LeftToRunOutItIsRejected()
    {
        using var device = new Device();
        device.OnDuty();
        // The offer is left untapped; the 25 second wait outlasts the acceptance countdown, which
        // starts at no more than 15, so the server logs the offer as rejected.
        device.Server.Command("trip 1000 9000 800 1 CALLE 1|CALLE 2");
        device.WaitServer("trip 1000 status REJECTED", 25);
        device.Send("go MainPage");
        device.Send("tap btnConn");
        // OnDuty logged the first WAITING, so a second one shows the driver is available again
        // after the rejection.
        Device.Until(() => device.Logged("trip 0 status WAITING").Count == 2 ? "" : null, 15, "available again");

        // Later waits start at this count, so earlier lines from the rejected offer cannot satisfy
        // them.
        int from = device.Count;
        device.Server.Command("trip 1001 15000 2500 3.5 CALLE 10 # 20-30|CARRERA 20 # 10-30");
        device.WaitFor("NOTIFY OBTEVAN: NUEVO SERVICIO", from: from);
        // The offer brings the app's activity to the front as well as raising a notification.
        device.WaitFor("FRONT MainActivity", from: from);
        string screen = device.WaitShow("POPUP ServiceAcceptPopup");
        Assert.Contains("PAGE To Drive (ServicePage)", screen);
        // The counter shows the seconds left to accept, 10 to 15 right after the popup appears.
        Assert.Matches(@"Button btnCounter: OK \(1[0-5]\)", screen);
        Assert.Contains("Label lblPrice: $ 15,000", screen);
        Assert.Contains("Label lblServiceId: 1001", screen);
        // The command's 2500 and 3.5 become the pickup distance in kilometres and minutes: 2500 is
        // shown as 2.5Km.
        Assert.Contains("Label lblPickStat: 2.5Km. - 3.5Min.", screen);
        // The addresses are split at the pipe and shortened: CALLE becomes CL. and CARRERA becomes
        // KRA.
        Assert.Contains("Label lblAddStart: CL. 10 # 20-30", screen);
        Assert.Contains("Label lblAddEnd: KRA. 20 # 10-30", screen);

        // Accepting fetches the trip, acknowledges it, stores it locally and moves the driver to
        // ONPICKUP.
        device.Send("tap btnCounter");
        device.WaitServer("Trip/GetTrip juan@baq.test trip 1001");
        device.WaitServer("Trip/AckTripGot juan@baq.test trip 1001");
        device.WaitServer("trip 1001 status ONPICKUP");
        Assert.Single(device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001"));
        device.WaitShow("Label lblTrip: 1001");

        // the phone starts again: on duty, the trip it holds is taken up again
        device.Quit();
        device.Start();
        Device.Until(() => device.Logged("Driver/GetDriver juan@baq.test").Count == 2 ? "" : null, 15, "the driver read again");
        device.Send("tap btnConn");
        // The first ONPICKUP came from the accept, so a second one means the stored trip was
        // resumed after the restart.
        Device.Until(() => device.Logged("trip 1001 status ONPICKUP").Count == 2 ? "" : null, 15, "the trip taken up again");
    }

    [Fact]
    public void J7_DispatchCancelsTheTrip()
    {
        using var device = new Device();
        device.OnDuty();
        device.TakeTrip(1001);
        int from = device.Count;
        // When dispatch cancels the trip, the app acknowledges it, returns to WAITING, plays a
        // sound and stores the trip as CANCELLED, unlike CANCEL when the driver cancels.
        device.Server.Command("cancel 1001");
        device.WaitServer("Trip/AckTripCancel juan@baq.test trip 1001");
        device.WaitServer("trip 1001 status WAITING");
        device.WaitFor("SOUND", from: from);
        Assert.Equal("CANCELLED", device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001")[0].Status);
    }

    [Fact]
    public void J8_DispatchedTripIsDrivenWithTheMeterAndFinished()
    {
        using var device = new Device();
        device.OnDuty();
        device.TakeTrip(1001);
        // Each tap on btnNext moves the trip one step: ONPICKUP to ONFRONT, then ONROAD, then
        // ONDONE.
        device.Send("tap btnNext");
        device.WaitServer("trip 1001 status ONFRONT");
        device.Send("tap btnNext");
        device.WaitServer("trip 1001 status ONROAD");
        // The start point is stored as JSON text holding the last fix, 10.98 from OnDuty.
        Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001 AND GPSBegin LIKE '%10.98%'").FirstOrDefault(), 10, "the start stored");

        // From 10.98 to 11.05 is 0.07 degrees of latitude, about 7.8 km; going on to 11.10 makes
        // 0.12 degrees, about 13.3 km, so the distance label begins with 7. and then 13.
        device.Send("gps 11.05 -74.80");
        string first = device.WaitShow("Label lblDistance: 7.");
        device.Send("gps 11.10 -74.80");
        string second = device.WaitShow("Label lblDistance: 13.");
        Assert.NotEqual(Line(first, "lblPrice"), Line(second, "lblPrice"));
        // The minutes label is polled for up to 10 seconds until it differs from the first
        // reading.
        Assert.NotEqual(Line(first, "lblTime"), Device.Until(() => Line(device.Show(), "lblTime") is var time && time != Line(first, "lblTime") ? time : null, 10, "the minutes"));

        device.Send("tap btnNext");
        device.WaitServer("trip 1001 status ONDONE");
        // The end point is stored from the last fix; 11.10 is written as 11.1.
        Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001 AND GPSEnd LIKE '%11.1%'").FirstOrDefault(), 10, "the end stored");
        device.Finish();
        string finish = device.WaitServer("Trip/FinishTrip juan@baq.test trip 1001");
        device.WaitServer("trip 1001 status WAITING");
        var trip = device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001")[0];
        // A finished trip that the server accepted is stored as FINISH and marked synced.
        Assert.Equal(("FINISH", true), (trip.Status, trip.Sync));
        // The server's finish line ends with the price the phone stored.
        Assert.EndsWith($"PriceTotal {trip.PriceTotal}", finish);
    }

    [Fact]
    public void J9_TripIsCancelledWithAReason_NotWithoutOne()
    {
        using var device = new Device();
        device.OnDuty();
        device.TakeTrip(1001);
        device.Send("tap btnCancel");
        device.WaitShow("POPUP ConfirmPopup");
        device.Send("tap btnOk");
        device.WaitShow("POPUP SelectionItemPopup");
        // Tapping OK before a reason is picked leaves the selection popup open; the half second
        // pause gives it time to close if it were going to.
        device.Send("tap btnOk");
        Thread.Sleep(500);
        Assert.Contains("POPUP SelectionItemPopup", device.Show());

        // the reasons come sorted by name: 0 is CLIENTE CANCELO, Id 2
        device.Send("pick pickerList 0");
        device.Send("tap btnOk");
        device.WaitServer("trip 1001 status CANCEL at");
        // The log line ends with the Id of the chosen reason.
        Assert.EndsWith("cancel 2", device.Logged("trip 1001 status CANCEL at")[0]);
        device.WaitServer("trip 1001 status WAITING");
        Assert.Equal("CANCEL", device.Rows<AppTripModel>("SELECT * FROM Trips WHERE id=1001")[0].Status);
    }

    [Fact]
    public void J10_StreetTripIsMeteredAndFinished()
    {
        using var device = new Device();
        device.OnDuty();
        device.Send("go ServicePage");
        // Starting a trip with no offer creates a street trip, logged as trip 0, and the app gives
        // it its own idInDriver key.
        device.Send("tap btnNext");
        device.WaitServer("trip 0 status ONROAD");
        var trip = Assert.Single(device.Rows<AppTripModel>("SELECT * FROM Trips"));
        Assert.Equal(0, trip.id);
        Assert.NotEmpty(trip.idInDriver);

        device.Send("gps 11.05 -74.80");
        device.WaitShow("Label lblDistance: 7.");
        device.Send("tap btnNext");
        device.WaitServer("trip 0 status ONDONE");
        device.Finish();
        // The street trip is identified to the server by its idInDriver.
        device.WaitServer($"Trip/FinishTrip juan@baq.test trip 0 idInDriver {trip.idInDriver} PriceTotal");
        trip = Assert.Single(device.Rows<AppTripModel>("SELECT * FROM Trips"));
        Assert.Equal(("FINISH", true), (trip.Status, trip.Sync));
    }

    [Fact]
    public async Task J11_MeterPriceFollowsTheServersFees()
    {
        // No phone process is started; only the server runs, and the app's classes are called in
        // this process against its HTTP port.
        using var device = new Device(start: false);
        AppConfigModel.UrlApi = $"http://127.0.0.1:{device.HttpPort}/api/";
        Gbl.FeeParams = new AppFeesModel();
        Gbl.LoadFees();
        // Fees load in the background, so the test waits until the per-km fee and zero decimal
        // places have arrived from the server.
        Device.Until(() => Gbl.FeeParams.FeeStServPriceKm == 1200 && Gbl.DecPre == 0 ? "" : null, 10, "the server's fees");
        var trip = new AppTripLogic();
        trip.Props.FactKm = 10;
        trip.Props.FactMin = 20;
        trip.Props.BookingDateTime = DateTime.Today.AddHours(12);
        await trip.CalcPriceAsync(false);
        // 10 km x 1200 + 20 min x 300, company 10 %, dispatch 500, tax 19 % of 1800 + 500: 20737, up to 100
        Assert.Equal(20800, trip.Props.PriceTotal);
        // Gbl is static and shared by every test in this process, so the decimal places are put
        // back to 2.
        Gbl.DecPre = 2;
    }

    [Fact]
    public void J12_MapMarkerStandsAndMovesWithTheGps()
    {
        using var device = new Device();
        device.OnDuty();
        device.WaitShow("Marker JUAN PEREZ: 10.98,-74.8 taxiyellow.png");
        device.Send("gps 10.99 -74.81");
        string screen = device.WaitShow("Marker JUAN PEREZ: 10.99,-74.81 taxiyellow.png");
        Assert.Contains("Map mapDriver: centre 10.99,-74.81", screen);
        // Moving the GPS moves the one marker; no second marker is added.
        Assert.Single(device.Show().Split('\n'), line => line.Contains("Marker"));
    }

    [Fact]
    public void J13_ProfileShowsTheStoredDriver()
    {
        using var device = new Device();
        device.LogIn();
        device.Send("go ProfilePage");
        string screen = device.WaitShow("PAGE Mi Perfil");
        // The photo URL uses this server's port and the driver's Id.
        Assert.Contains($"ImageButton ImgUserFace: http://127.0.0.1:{device.HttpPort}/photos/102.jpg", screen);
        Assert.Contains("Label lblNumber: Driver # 102", screen);
        Assert.Contains("Label lblCC: C.C: 1002002002", screen);
        Assert.Contains("Label lblName: JUAN PEREZ", screen);
        Assert.Contains("Label lblAddress: CARRERA 43 # 70-15", screen);
        Assert.Contains("Label lblPhone: +57 300-102-0202", screen);
        Assert.Contains("Label lblEmail: juan@baq.test", screen);
    }

    [Fact]
    public void J14_WebSiteOpensWithTheDriversTokenAndNavigates()
    {
        using var device = new Device();
        device.LogIn();
        device.Send("go WebViewPage");
        // The token is built in this process with the app's own encryption and today's day of
        // year, so it matches only while both processes are on the same day.
        string token = Gbl.EncryptString($"juan@baq.test;juan102;{DateTime.Now.DayOfYear}");
        // its Base64 escaped, as one part of the path
        device.WaitShow($"WebView WebViewXityKav: http://127.0.0.1:{device.HttpPort}/web/{Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(token)))}");
        device.Send("tap btnBack");
        device.Send("tap btnRefresh");
        device.Send("tap btnForward");
        // Back, Refresh and Forward each print a matching WEB line from the web view.
        device.WaitFor("WEB back");
        device.WaitFor("WEB reload");
        device.WaitFor("WEB forward");
    }

    [Fact]
    public void J15_AboutShowsTheVersionAndYear()
    {
        using var device = new Device();
        // The About page is reached from Login without logging in.
        device.Send("go AboutPage");
        string screen = device.WaitShow("PAGE About");
        Assert.Contains("Label lblVersion: V.2025.03.10.1", screen);
        Assert.Contains($"Label lblTime: © {DateTime.Now.Year}", screen);
    }

    [Fact]
    public void J16_ToolsEmptyTheTripsWhenAllAreSynced()
    {
        using var device = new Device();
        device.OnDuty();
        device.StreetTripDone();
        device.Finish();
        device.WaitServer("Trip/FinishTrip");
        // Finishing and syncing happen in the background, so the test waits for Sync=1 before
        // emptying.
        Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips WHERE Sync=1").FirstOrDefault(), 10, "the trip synced");

        device.Send("go ToolsPage");
        // On the Tools page the hibernate image starts the clean-up, which empties the trips only
        // once every trip is synced.
        device.Send("tap hibernate.png");
        device.WaitFor("ALERT Obtevan: Listo... [OK]");
        Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips").Count == 0 ? "" : null, 10, "no trips");
    }

    [Fact]
    public void J17_SevenTapsRebuildTheTablesOffDutyOnly()
    {
        using var device = new Device();
        device.LogIn();
        device.WaitServer("Types/GetTripCancelTypes");
        // Logging in fills the cancel reasons, three rows from the server.
        Device.Until(() => device.Rows<AppTripCancelTypeModel>("SELECT * FROM TripCancelTypes").Count == 3 ? "" : null, 10, "the cancel types");
        // Seven taps on the connection icon while off duty rebuild the tables.
        for (int i = 0; i < 7; i++) device.Send("tap tbiConnStatus");
        device.WaitFor("ALERT Obtevan: TABLES RE-CREATED... [OK]");
        // the rebuild goes on after the alert: the table is dropped, then made again, empty
        Device.Until(() => device.Rows<AppTripCancelTypeModel>("SELECT * FROM TripCancelTypes").Count == 0 ? "" : null, 10, "the cancel types emptied");
        // The rebuild keeps the stored driver.
        Assert.Single(device.Rows<AppUserModel>("SELECT * FROM Users"));

        device.Send("tap btnConn");
        device.WaitServer("status WAITING");
        Device.Until(() => device.Rows<AppFeesModel>("SELECT * FROM Fees").FirstOrDefault(), 10, "the fees");
        // The same seven taps while on duty must do nothing. Show makes sure the taps have been
        // handled, and the pause leaves time for any alert, so one printed alert means only the
        // first rebuild ran.
        for (int i = 0; i < 7; i++) device.Send("tap tbiConnStatus");
        device.Show();
        Thread.Sleep(1000);
        Assert.Single(device.Printed("TABLES RE-CREATED"));
        Assert.Single(device.Rows<AppFeesModel>("SELECT * FROM Fees"));
    }

    [Fact]
    public void J18_TripFinishedWhileTheServerIsDownIsSyncedWhenItIsBack()
    {
        using var device = new Device();
        device.OnDuty();
        device.StreetTripDone();
        // With the server stopped, finishing stores the trip but cannot sync it.
        device.Server.Stop();
        device.Finish();
        var trip = Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips WHERE Status='FINISH'").FirstOrDefault(), 10, "the finished trip");
        Assert.False(trip.Sync);

        // A new server starts on the same ports; the app retries the finish within a minute, and
        // the cancel reasons are read again.
        device.StartServer();
        device.WaitServer($"Trip/FinishTrip juan@baq.test trip 0 idInDriver {trip.idInDriver}", 60);
        Device.Until(() => device.Rows<AppTripModel>("SELECT * FROM Trips WHERE Sync=1").FirstOrDefault(), 10, "the trip synced");
        Assert.Equal(3, device.Rows<AppTripCancelTypeModel>("SELECT * FROM TripCancelTypes").Count);
    }

    [Fact]
    public void J19_CaughtErrorReachesTheServersLog()
    {
        using var device = new Device();
        device.OnDuty();
        // A message id that is not a number makes the app's message handler fail; it catches the
        // error and reports it to the server.
        device.Server.Command("msg x Hola");
        device.WaitServer("Driver/LogError SocketTcp.ManageMsg:");
    }

    /// <summary>
    /// Returns the first screen line containing name; First throws if none does.
    /// </summary>
    static string Line(string screen, string name) => screen.Split('\n').First(line => line.Contains(name));
}
