/*
 * Keeps a driver app's long-lived TCP link to a dispatch server and turns the tagged text messages
 * it receives into local trip, message and status work. Start loads the stored user and fees, sets
 * WAITING and runs BucleMain on its own thread. BucleMain logs in over the socket, reads chunks,
 * splits them at their tags and routes each piece through ManageDataReceived to the GPS, message,
 * trip and cancel handlers. Those handlers use SQLite and HTTP endpoints and drive the status
 * machine in SetStatus, which rewrites the shared Trip, posts a history record through SendStatus
 * and raises StatusChanged. All state is static and shared between the socket thread, async
 * continuations and outside callers.
 */
using Obtevan.AppData;
using Obtevan.AppLogic;
using Obtevan.AppModel;
using static Obtevan.AppModel.JsonResponses;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Obtevan.AppServices;
public static class SocketTcp
{
    /// <summary>
    /// Shared by CheckTripsSolved, ManageTrip and ManageCancelTrip; SendFinish makes a helper of
    /// its own.
    /// </summary>
    private static SQLiteHelper Sqlite = new SQLiteHelper();
    /// <summary>
    /// Current driver state as an AppStatusEnum string. SetStatus writes it, and SendGPS compares
    /// it with the text the server sends after its GPS tag.
    /// </summary>
    public static string Status = AppStatusEnum.NONE;
    /// <summary>
    /// Stamped at the end of every successful SetStatus, just before StatusChanged is raised.
    /// </summary>
    public static DateTime StatusTime = DateTime.Now;
    /// <summary>
    /// The trip being worked on. SetStatus empties its Props on NONE, WAITING and REJECTED, and
    /// OnStatusChanged replaces the whole object on WAITING, FINISH and BUSY.
    /// </summary>
    public static AppTripLogic Trip { get; set; } = new AppTripLogic();
    /// <summary>
    /// A single instance that is reused for every CheckedConnStatus event. OnLine is false at each
    /// connect and at Stop, and true after each answered GPS request.
    /// </summary>
    public static CheckedConnStatusEventArgs ConnSt = new CheckedConnStatusEventArgs();
    public static IPAddress IPAddress { get; set; }
    public static IPEndPoint RemoteEp { get; set; }
    /// <summary>
    /// The live connection. BucleMain sets it, Stop and SetStatus(NONE) clear it, and the handlers
    /// send their replies on it, so a reply sent after a clear throws and is logged.
    /// </summary>
    public static TcpClient SockClient { get; set; }
    /// <summary>
    /// Only its presence is used, through IsRunning.
    /// </summary>
    private static Thread ThrMain { get; set; }
    /// <summary>
    /// JSON of the last location from GetLocation, "{}" until the first lookup. It is copied into
    /// every history record and into GPSBegin and GPSEnd of the trip.
    /// </summary>
    public static string GPSLoc = "{}";

    /// <summary>
    /// Loop and reconnect flag. BucleMain reads while it is true and reconnects after a drop only
    /// while it is still true.
    /// </summary>
    private static bool SwRun { get; set; } = false;
    /// <summary>
    /// True while Start or Stop is running; both reset it at their end even after an exception.
    /// </summary>
    private static bool SwChanging { get; set; } = false;

    public static bool IsRunning
    {
        get
        {
            // Reports that a thread reference exists, not that the socket is connected. Stop nulls
            // it before closing the socket, so this turns false while the loop thread may still be
            // unwinding.
            if (ThrMain != null) return true;
            else return false;
        }
    }
    public static bool IsChanging
    {
        get
        {
            if (SwChanging) return true;
            else return false;
        }
    }

    /// <summary>
    /// Raised by GetLocation and by the foreground location listener with LocationGotEventArgs. The
    /// sender is SockClient, which may be null.
    /// </summary>
    public static event EventHandler GotLocation;

    /// <summary>
    /// Each raiser copies the delegate to a local before the null check, so a handler removed on
    /// another thread between the check and the call cannot cause a null invocation.
    /// </summary>
    private static void OnGotLocation(System.EventArgs e)
    {
        EventHandler handler = GotLocation;
        if (handler != null)
            handler(SockClient, e);
    }

    /// <summary>
    /// Raised only after a server message has been saved and acknowledged.
    /// </summary>
    public static event EventHandler GotMessage;

    private static void OnGotMessage()
    {
        EventHandler handler = GotMessage;
        if (handler != null)
            handler(SockClient, EventArgs.Empty);
    }

    /// <summary>
    /// Carries the shared ConnSt instance, so subscribers read its OnLine value at the time they
    /// handle the event.
    /// </summary>
    public static event EventHandler CheckedConnStatus;
    
    private static void OnCheckConnStatus(System.EventArgs e)
    {
        EventHandler handler = CheckedConnStatus;
        if (handler != null)
            handler(SockClient, e);
    }

    /// <summary>
    /// Carries the six offer fields parsed from a trip offer when neither a current trip nor a
    /// local row for that id exists.
    /// </summary>
    public static event EventHandler AcceptTripData;

    private static void OnTripDataAccept(System.EventArgs e)
    {
        EventHandler handler = AcceptTripData;
        if (handler != null)
            handler(SockClient, e);
    }
    
    /// <summary>
    /// Raised after a trip has been fetched, saved and acknowledged, with the id the caller passed
    /// in.
    /// </summary>
    public static event EventHandler GotTripData;

    private static void OnTripDataGot(System.EventArgs e)
    {
        EventHandler handler = GotTripData;
        if (handler != null)
            handler(SockClient, e);
    }

    /// <summary>
    /// Carries progress text for display during Start and Stop.
    /// </summary>
    public static event EventHandler StatusOnChange;
    
    private static void OnStatusOnChange(System.EventArgs e)
    {
        EventHandler handler = StatusOnChange;
        if (handler != null)
            handler(SockClient, e);
    }
    public static event EventHandler StatusChanged;

    /// <summary>
    /// Renews Trip for WAITING, FINISH and BUSY before notifying, so handlers of StatusChanged see
    /// a fresh trip object. For WAITING, SetStatus has already emptied the Props of the old object.
    /// </summary>
    private static void OnStatusChanged(System.EventArgs e)
    {
        switch (Status)
        {
            case AppStatusEnum.WAITING:
                Trip = new AppTripLogic();
                break;
            case AppStatusEnum.FINISH:
                Trip = new AppTripLogic();
                break;
            case AppStatusEnum.BUSY:
                Trip = new AppTripLogic();
                break;
            default:
                break;
        }
        EventHandler handler = StatusChanged;
        if (handler != null)
            handler(SockClient, e);
    }

    /// <summary>
    /// Raised by Start when no stored user with a positive Id is found; its Msg explains why.
    /// </summary>
    public static event EventHandler NotLogged;

    private static void OnNotLogged(System.EventArgs e)
    {
        EventHandler handler = NotLogged;
        if (handler != null)
            handler(SockClient, e);
    }
    /// <summary>
    /// Must run before Start, because BucleMain connects to RemoteEp. A bad address is swallowed
    /// and leaves the previous endpoint in place. If no endpoint was ever set, each connect attempt
    /// throws, is logged, and is retried while SwRun stays true.
    /// </summary>
    public static void Set(string ServerIP, int PortNumber)
    {
        try
        {
            IPAddress = IPAddress.Parse(ServerIP);
            RemoteEp = new IPEndPoint(IPAddress, PortNumber);
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Callers cannot await this async void method; it returns to them at its first pending await
    /// while SwChanging stays true. The order matters: the user must be loaded before fees, status
    /// and login. SwRun is set before the thread starts so the read loop enters. Any open trip is
    /// resumed last.
    /// </summary>
    public static async void Start()
    {
        NotLoggedEventArgs evArg = new NotLoggedEventArgs();

        try
        {
            
            OnStatusOnChange(new StatusOnChangeEventArgs { Status = "Starting on server:" + AppConfigModel.OfficeName + "..." });


            SwChanging = true;
            Gbl.User = await Gbl.UserData.Read();
            // A positive Id marks a logged-in user; any other value ends with NotLogged and no
            // connection.
            if (Gbl.User.Id > 0)
            {
                await ManageFeeGet();
                await SetStatus(AppStatusEnum.WAITING);
                SwRun = true;
                // A dedicated thread runs the blocking Receive calls so the caller's thread is not
                // held by them.
                ThrMain = new Thread(new ThreadStart(BucleMain));
                ThrMain.Start();
                OnStartListening();
                // Reopens the first stored trip that is not cancelled or finished. Its true or
                // false result is not used here.
                await CheckTripsSolved();
            }
            else
            {
                SwRun = false;
                evArg.Msg = "User not yet logged in.";
                OnNotLogged(evArg);
            }
        }
        catch (NotImplementedException ex)
        {
            Gbl.LogErrorHttp("SocketTcp.Start:"+ex.Message);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.Start:" + ex.Message);
        }
        SwChanging = false;
    }
    /// <summary>
    /// Order: location updates stop, then SwRun is cleared so no reconnect follows. Closing the
    /// socket makes the blocked Receive throw and ends the loop. SetStatus(NONE) then posts a final
    /// history record and empties Trip.Props, and offline is reported last.
    /// </summary>
    public static async void Stop()
    {
        SwChanging = true;
        try
        {
            OnStatusOnChange(new StatusOnChangeEventArgs { Status = "Stopping..." });
            OnStopListening();
            SwRun = false;
            ThrMain = null;
            SockClient?.Close();
            SockClient = null;
            await SetStatus(AppStatusEnum.NONE);
            ConnSt.OnLine = false;
            OnCheckConnStatus(ConnSt);
        }
        catch (NotImplementedException ex)
        {
            Gbl.LogErrorHttp("SocketTcp.Stop:" + ex.Message);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.Stop:" + ex.Message);
        }
        SwChanging = false;
    }
    /// <summary>
    /// Each call owns one connection: it logs in, then reads until SwRun is false, the server
    /// closes, or an error occurs. Any of these ends in the finally block. While SwRun is true, the
    /// finally waits and calls the method again for a fresh connection and login. After an
    /// exception the wait is about ten seconds (5000 ms here and 5000 ms in the finally); after a
    /// clean close it is five.
    /// </summary>
    private static async void BucleMain()
    {
        TcpClient Client = null;
        try
        {
            // Online is reported only once the first GPS request is answered, not on connect.
            ConnSt.OnLine = false;
            OnCheckConnStatus(ConnSt);

            // Login data comes from the Gbl.User that Start loaded, so Start has to have run
            // first.
            AppLoginModel Login = new AppLoginModel();
            Login.Email = Gbl.User.Email;
            Login.Pw = Gbl.User.Password;

            string _Msg = AppEventEnum.LOGIN + Login.ToString();
            // The local copy lets the finally block close this connection even after SockClient
            // has been nulled or replaced.
            Client = SockClient = new TcpClient(RemoteEp.Address.ToString(), RemoteEp.Port);

            // Encoding.ASCII turns any character outside ASCII into '?', so the login text is sent
            // in 7-bit form.
            Byte[] DataToSend = System.Text.Encoding.ASCII.GetBytes(_Msg);
            SockClient.Client.Send(DataToSend);

            while (SwRun)
            {
                // Each pass starts with a 1024-byte buffer.
                Byte[] DataReceived = new Byte[1024];
                int RecCnt = SockClient.Client.Receive(DataReceived);
                // A message longer than the buffer is read whole
                while (RecCnt > 0 && SockClient.Available > 0)
                {
                    // Example: a 1024-byte read with 300 more bytes available grows the buffer to
                    // 1324 and reads up to 300 bytes at offset 1024. Only bytes already buffered
                    // are pulled in this way; later bytes are handled on the next pass.
                    Array.Resize(ref DataReceived, RecCnt + SockClient.Available);
                    RecCnt += SockClient.Client.Receive(DataReceived, RecCnt, DataReceived.Length - RecCnt, SocketFlags.None);
                }
                // Incoming bytes are decoded as UTF-8, while replies are encoded as ASCII.
                String DataAsText = System.Text.Encoding.UTF8.GetString(DataReceived, 0, RecCnt);

                // Receive returns 0 when the peer closes. That yields an empty string here, which
                // ends the loop and leads to a reconnect.
                if (String.IsNullOrEmpty(DataAsText)) break;

                // Messages that arrived together are handled one by one, each from its tag
                foreach (string Msg in Regex.Split(DataAsText, @"(?=\[(?:GPS|MSG|VIEWTRIP|CANCELTRIP|ACK)\])"))
                    if (Msg != "") await ManageDataReceived(Msg);
            }
        }
        catch (Exception ex)
        {
            // Stop closes the socket under the receive: no error then
            if (SwRun) Gbl.LogErrorHttp("SocketTcp.BucleMain:" + ex.Message);
            // Lets the error pause stack with the finally delay before the retry.
            await Task.Delay(5000);
        }
        finally
        {
            // Each connection is closed before the next one is made
            Client?.Close();
            // SwRun is read here, before the pause; Stop clears it so the reconnect chain ends.
            if (SwRun)
            {
                await Task.Delay(5000);
                BucleMain();
            }
        }
    }
    /// <summary>
    /// Tags are tested with Contains in a fixed order, and the first match decides the handler. An
    /// ACK gets an OK with the local time. Any other non-empty text is echoed back with a fixed
    /// prefix. Errors are logged and do not break the read loop.
    /// </summary>
    private static async Task ManageDataReceived(string data)
    {
        try
        {
            if (data.Contains(AppEventEnum.GPS))
            {
                await SendGPS(data);
            }
            else if (data.Contains(AppEventEnum.MSG))
            {
                await ManageMsg(data);
            }
            else if (data.Contains(AppEventEnum.VIEWTRIP))
            {
                await ManageTrip(data);
            }
            else if (data.Contains(AppEventEnum.CANCELTRIP))
            {
                await ManageCancelTrip(data);
            }
            else if (data.Contains(AppEventEnum.ACK))
            {
                DateTime dt = DateTime.Now;
                // DateTime.ToString() uses the current culture's format, so the time text varies
                // by device settings.
                Byte[] DataToSend = System.Text.Encoding.ASCII.GetBytes("[ACK]OK:" + dt.ToString());
                SockClient.Client.Send(DataToSend);
            }
            else if (!String.IsNullOrEmpty(data))
            {
                Byte[] DataToSend = System.Text.Encoding.ASCII.GetBytes("[ANY DATA RECIEVED]: " + data);
                SockClient.Client.Send(DataToSend);
            }
            // Completes at once and has no effect on the result.
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageDataReceived:" + ex.Message);
        }
    }
    /// <summary>
    /// Answers a location request with the current location as JSON, then reconciles status. The
    /// text left after the tag is the server's view of the state. If it is NONE, the local status
    /// is re-applied, which posts a history record. If it differs from Status, another record is
    /// posted, so when the server says NONE and the device does not, two posts go out.
    /// </summary>
    private static async Task SendGPS(string data)
    {
        try
        {
            AppLatLonAddModel Loc = await GetLocation();

            // Serializing and sending happen while holding a lock on the Socket object.
            lock (SockClient.Client)
            {
                string _jsonLoc = JsonConvert.SerializeObject(Loc);
                Byte[] DataToSend = System.Text.Encoding.ASCII.GetBytes(AppEventEnum.GPS + _jsonLoc);
                SockClient.Client.Send(DataToSend);
            }

            // An answered location request is what counts as being online.
            ConnSt.OnLine = true;
            OnCheckConnStatus(ConnSt);

            data = data.Replace(AppEventEnum.GPS, "");

            // SetStatus(Status) keeps the state but repeats its side effects: a history post, the
            // switch handling, and StatusChanged.
            if (data.Equals(AppStatusEnum.NONE)) await SetStatus(Status);

            if (data != Status)
            {
                AppTripHistoryLogic th = new AppTripHistoryLogic();
                th.Props = await SetHistory(Trip.Props);
                // Sent without waiting; SendStatus is async void.
                SendStatus(th, "0");
            }              
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SendGPS:" + ex.Message);
        }
    }
    /// <summary>
    /// Wraps the synchronous Gbl.LoadFees so that a failure is logged instead of stopping Start.
    /// </summary>
    public static async Task ManageFeeGet()
    {
        try
        {
            Gbl.LoadFees();
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageFeeGet:" + ex.Message);
        }
    }
    /// <summary>
    /// The payload is "id|message|time", for example "42| Hello |t", which gives id 42, Message
    /// "Hello" and DateTime "t". With fewer than three fields, or a non-numeric id, the exception
    /// is logged and no acknowledgement is sent.
    /// </summary>
    private static async Task ManageMsg(string data)
    {
        try
        {
            data = data.Replace(AppEventEnum.MSG, "");
            var Obj = new AppMessageLogic();
            string[] Args = data.Split("|");
            Obj.Props.id = long.Parse(Args[0]);
            Obj.Props.Message = Args[1].Trim();
            Obj.Props.DateTime = Args[2].Trim();
            Obj.Props.Sync = true;
            // The acknowledgement and GotMessage follow only when Save returns a numeric result.
            if (Gbl.IsNumber(await Obj.Save()))
            {
                data = AppEventEnum.MSGACK + Obj.Props.id;
                Byte[] DataToSend = System.Text.Encoding.ASCII.GetBytes(data);
                SockClient.Client.Send(DataToSend);
                OnGotMessage();
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageMsg:" + ex.Message);
        }
    }
    /// <summary>
    /// Returns true when no trip is left open. Otherwise it fetches only the first open row from
    /// the server and returns false.
    /// </summary>
    private static async Task<bool> CheckTripsSolved()
    {
        bool sw = true;
        try
        {
            string _SQL = @"SELECT * FROM Trips WHERE id>0 AND Status NOT IN('CANCEL','CANCELLED','FINISH')";
            var list = await Sqlite.db.QueryAsync<AppTripModel>(_SQL);
            if (list.Count > 0)
            {
                sw = false;
                await ManageTripGet(list[0].id.ToString());
            }
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageTrip:" + ex.Message);
        }
        return sw;
    }
    /// <summary>
    /// Offers are taken only in WAITING or ONPICKUP; other states ignore them silently. The payload
    /// is "id|cost|start|end|distance|time". Convert.ToDecimal and decimal.Parse follow the current
    /// culture, and a short or malformed payload throws and is logged.
    /// </summary>
    private static async Task ManageTrip(string data)
    {
        
        try
        {
            if (Status.Equals(AppStatusEnum.WAITING) || Status.Equals(AppStatusEnum.ONPICKUP))
            {
                AcceptTripDataEventArgs evArg = new AcceptTripDataEventArgs();
                data = data.Replace(AppEventEnum.VIEWTRIP, "");
                string[] Args = data.Split('|');
                evArg.TripId = long.Parse(Args[0]);
                evArg.TripCost = Convert.ToDecimal(Args[1]);
                evArg.TripAddStart = Args[2];
                evArg.TripAddEnd = Args[3];
                evArg.PickDistance = int.Parse(Args[4]);
                evArg.PickTime = decimal.Parse(Args[5]);

                //Check if new trip
                
                if (evArg.TripId>0)
                {
                    // A non-positive id means no trip is in progress. An unknown offer then goes
                    // to subscribers to accept, and an id already stored is simply refreshed from
                    // the server.
                    if (Trip.Props.id <= 0)
                    {
                        string _SQL = $"SELECT * FROM Trips WHERE id='{evArg.TripId}'";
                        var ListTrip = await Sqlite.db.QueryAsync<AppTripModel>(_SQL);
                        if (ListTrip.Count <= 0)
                        {
                            OnTripDataAccept(evArg);
                        }
                        else
                        {
                            await ManageTripGet(Args[0]);
                        }
                    }
                    else
                    {
                        // While a trip is in progress, any offer id is fetched directly, with no
                        // accept event.
                        await ManageTripGet(Args[0]);
                    }
                }
            }
            
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageTrip:" + ex.Message);
        }
    }
    /// <summary>
    /// Public entry for fetching a trip by its id text; errors are logged here as well.
    /// </summary>
    public static async Task TripDoRequest(string data)
    {
        try
        {
            await ManageTripGet(data);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.TripDoRequest:" + ex.Message);
        }
    }
    /// <summary>
    /// Fetches the trip by id and maps the "trip" part of the response onto Trip.Props, then saves
    /// it. Only a numeric save result leads on: the server gets an acknowledgement, and WAITING,
    /// ONACCEPT or ONPICKUP become ONPICKUP. Any other status is re-applied, which still posts
    /// history. GotTripData parses the id text, so a non-numeric id throws after the status work
    /// and is only logged.
    /// </summary>
    private static async Task ManageTripGet(string data)
    {
        try
        {
            //HTTP REQUEST //////////////////////
            string _Token = await Gbl.GetCurToken();
            var _HttpContent = new FormUrlEncodedContent(
                    new[]
                    {
                            new KeyValuePair<string, string>("pToken", _Token) ,
                            new KeyValuePair<string, string>("pTripId", data)
                    });
            string _HttpResponse = await HttpHelper.HttpPostRequest("Trip/GetTrip", _HttpContent);
            Trip.Props = (AppTripModelApi)JsonHelper.GetObjectByPath(Trip.Props, _HttpResponse, "trip");
            if (AppLibs.AppMod.IsNumeric(await Trip.Save()))
            {
                await SendAckTripGot(data);

                switch (Status)
                {
                    case AppStatusEnum.WAITING:
                        await SetStatus(AppStatusEnum.ONPICKUP);
                        break;
                    case AppStatusEnum.ONACCEPT:
                        await SetStatus(AppStatusEnum.ONPICKUP);
                        break;
                    case AppStatusEnum.ONPICKUP:
                        await SetStatus(AppStatusEnum.ONPICKUP);
                        break;
                    default:
                        await SetStatus(Status);
                        break;
                }


                OnTripDataGot(new GotTripDataEventArgs { TripId= long.Parse(data)});
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageTripGet:" + ex.Message);
        }
    }
    /// <summary>
    /// Marks the local row CANCELLED, acknowledges the server and plays the cancel sound. The
    /// finally block always returns to WAITING, even when a step before it threw.
    /// </summary>
    private static async Task ManageCancelTrip(string data)
    {
        try
        {
            data = data.Replace(AppEventEnum.CANCELTRIP, "");

            var _SQL = "UPDATE Trips SET Status='CANCELLED' WHERE id=?;";
            await Sqlite.db.ExecuteAsync(_SQL, data);
            await SendAckTripCancel(data);

            var audioManager = Plugin.Maui.Audio.AudioManager.Current;
            using var sfxStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.CancelService);
            var player = audioManager.CreatePlayer(sfxStream);
            // Each player disposes itself when playback ends.
            player.PlaybackEnded += (sender, e) => player.Dispose();
            player.Play();
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.ManageCancelTrip:" + ex.Message);
        }
        finally
        {
            await SetStatus(AppStatusEnum.WAITING);
        }
    }
    /// <summary>
    /// The response is not read; an HTTP failure is logged and the trip flow goes on.
    /// </summary>
    private static async Task SendAckTripGot(string pTripId)
    {
        try
        {
            //HTTP REQUEST //////////////////////
            string _Token = await Gbl.GetCurToken();
            var _HttpContent = new FormUrlEncodedContent(
                    new[]
                    {
                            new KeyValuePair<string, string>("pToken", _Token) ,
                            new KeyValuePair<string, string>("pTripId", pTripId)
                    });
            await HttpHelper.HttpPostRequest("Trip/AckTripGot", _HttpContent);
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SendAckTripGot:" + ex.Message);
        }
    }
    private static async Task SendAckTripCancel(string TripId)
    {
        try
        {
            //HTTP REQUEST //////////////////////
            string _Token = await Gbl.GetCurToken();
            var _HttpContent = new FormUrlEncodedContent(
                    new[]
                    {
                            new KeyValuePair<string, string>("pToken", _Token),
                            new KeyValuePair<string, string>("pTripId", TripId)
                    });
            await HttpHelper.HttpPostRequest("Trip/AckTripCancel", _HttpContent);
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SendAckTripCancel:" + ex.Message);
        }
    }

    /// <summary>
    /// Fire-and-forget from SetStatus and SendGPS, so callers go on before the post completes. A
    /// failed location lookup leaves the location as "{}". The record is marked synced only when
    /// the server's success field is "true", and it is saved locally only when its id is positive.
    /// </summary>
    public static async void SendStatus(AppTripHistoryLogic th, string cancelType)
    {
        JsonResponseBasic objJson = new JsonResponseBasic();
        string _jsonLoc = "{}";
        try
        {
            AppLatLonAddModel Loc = await GetLocation();
            _jsonLoc = JsonConvert.SerializeObject(Loc);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SendStatus-1:" + ex.Message);
        }

        try
        {
            string _Token = await Gbl.GetCurToken();
            string _Version = AppInfo.Current.BuildString;

            // Reads the Android device id; null is sent as an empty string.
            string _Android_ID = Android.Provider.Settings.Secure.GetString(
                                    Android.App.Application.Context.ContentResolver,
                                    Android.Provider.Settings.Secure.AndroidId);
            if (_Android_ID == null) _Android_ID = "";

            var _HttpContent = new FormUrlEncodedContent(
                            new[]
                            {
                               new KeyValuePair<string, string>("pToken", _Token) ,
                               new KeyValuePair<string, string>("pTripId", th.Props.TripId.ToString()),
                               new KeyValuePair<string, string>("pAppId", th.Props.id.ToString()),
                               new KeyValuePair<string, string>("pStatus", th.Props.Status),
                               new KeyValuePair<string, string>("pStatusDate", th.Props.AppStatusDate.ToString("yyyy-MM-dd HH:mm:ss")),
                               new KeyValuePair<string, string>("pGPSLoc", _jsonLoc),
                               new KeyValuePair<string, string>("pAppVer", _Version),
                               new KeyValuePair<string, string>("pDeviceId", _Android_ID),
                               new KeyValuePair<string, string>("pCancelType", cancelType)

                            });
            string _HttpResponse = await HttpHelper.HttpPostRequest("Trip/SetTripStatus", _HttpContent);
            objJson = (JsonResponseBasic)JsonHelper.GetObjectByPath(objJson, _HttpResponse);
            if (objJson != null)
            {
                if (objJson.success.Equals("true"))
                {
                    th.Props.Sync = true;
                }
            }
            if (th.Props.id > 0) await th.Save();
            
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SendStatus-2:" + ex.Message);
        }
    }
    /// <summary>
    /// A trip counts as present when it has a positive id or a non-empty idInDriver. The trip is
    /// set to FINISH and its history rows are marked synced. It is then posted, marked Sync only on
    /// server confirmation, and saved locally either way. Last, SetStatus(WAITING) empties
    /// Trip.Props and OnStatusChanged replaces Trip.
    /// </summary>
    public static async void SendFinish()
    {
        try
        {
            if (Trip.Props.id > 0 || !string.IsNullOrEmpty(Trip.Props.idInDriver)) 
            { 
                Trip.Props.Status = TripStatusEnum.FINISH;
                try
                {
                    SQLiteHelper Sqlite = new SQLiteHelper();
                    string _SQL = $"UPDATE TripHistory SET Sync=true WHERE TripId='{Trip.Props.id}';";
                    await Sqlite.db.ExecuteAsync(_SQL);
                }
                catch (Exception ex)
                {
                    Gbl.LogErrorHttp("SocketTcp.SendFinish.0:" + ex.Message);
                }
                try
                {
                    // PostFinishedTrip has no handler of its own, so its failures end up here and
                    // the local save still runs.
                    if (await PostFinishedTrip(Trip.Props)) Trip.Props.Sync = true;
                }
                catch (Exception ex)
                {
                    Gbl.LogErrorHttp("SocketTcp.SendFinish.1:" + ex.Message);
                }
                await Trip.Save();
                await SetStatus(AppStatusEnum.WAITING);
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SyncFinish.2:" + ex.Message);
        }
    }
    /// <summary>
    /// Sends a finished trip to the server; true once the server has it.
    /// </summary>
    public static async Task<bool> PostFinishedTrip(AppTripModel trip)
    {
        // Sends the whole trip as JSON in the pTrip field with the current token. Any exception
        // goes back to the caller.
        string _Token = await Gbl.GetCurToken();

        string _jsonTrip = JsonConvert.SerializeObject(trip);
        var _HttpContent = new FormUrlEncodedContent(
                new[]
                {
                       new KeyValuePair<string, string>("pToken", _Token) ,
                       new KeyValuePair<string, string>("pTrip", _jsonTrip)
                });
        string _HttpResponse = await HttpHelper.HttpPostRequest("Trip/FinishTrip", _HttpContent);

        var objJson = (JsonResponseBasic)JsonHelper.GetObjectByPath(new JsonResponseBasic(), _HttpResponse);
        return objJson.success.Equals("true");
    }
    /// <summary>
    /// When the trip has a positive id, the record is filled from the static Trip.Props rather than
    /// from the argument; both callers in this class pass Trip.Props. Otherwise it records the
    /// module Status with TripId 0. Both branches stamp the current time and the last GPSLoc.
    /// </summary>
    public static async Task<AppTripHistoryModel> SetHistory(AppTripModel trip)
    {
        AppTripHistoryModel th = new AppTripHistoryModel();
        try
        {
            if (trip.id > 0)
            {
                th.TripId = Trip.Props.id;
                th.DriverId = Gbl.User.Id;
                th.Status = Trip.Props.Status;
                th.AppStatus = Trip.Props.AppStatus;
                th.AppStatusDate = DateTime.Now;
                th.GPSLoc = GPSLoc;
            }
            else
            {
                th.TripId = 0;
                th.DriverId = Gbl.User.Id;
                th.Status =Status;
                th.AppStatus= Status;
                th.AppStatusDate = DateTime.Now;
                th.GPSLoc = GPSLoc;
            }
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SetHistory:" + ex.Message);
        }
        return th;
    }
    /// <summary>
    /// The history is built and posted before the switch empties Trip.Props, so the record still
    /// carries the trip id. Example: SetStatus(WAITING) during a trip posts that trip's id with
    /// WAITING, then clears Props, then OnStatusChanged renews Trip. Errors are logged, and a
    /// failure skips StatusTime and the event.
    /// </summary>
    public static async Task SetStatus(string pNewSt, string pCancelType = "0")
    {
        try
        {
            Status = pNewSt;
            StatusChangedEventArgs ev = new StatusChangedEventArgs();
            ev.Status = Status;
            Trip.Props.Status = Status;
            Trip.Props.AppStatus = Status;
            
            AppTripHistoryLogic th = new AppTripHistoryLogic();
            th.Props = await SetHistory(Trip.Props);
            SendStatus(th, pCancelType);

            switch (Status)
            {
                case AppStatusEnum.NONE:
                    // NONE also drops the socket reference; Stop relies on this after closing the
                    // socket.
                    SockClient = null;
                    Trip.Props = new AppTripModelApi();
                    break;
                case AppStatusEnum.WAITING:
                    Trip.Props = new AppTripModelApi();
                    break;
                case AppStatusEnum.REJECTED:
                    Trip.Props = new AppTripModelApi();
                    break;
                case AppStatusEnum.ONROAD:
                    // The trip start and end points come from the last stored GPSLoc, which is not
                    // refreshed at this point.
                    Trip.Props.GPSBegin = GPSLoc;
                    await Trip.Save();
                    break;
                case AppStatusEnum.ONDONE:
                    Trip.Props.GPSEnd = GPSLoc;
                    await Trip.Save();
                    break;
                default:
                    // Other statuses only log their name to the console.
                    Console.WriteLine(pNewSt);
                    break;
            }
            StatusTime = DateTime.Now;
            OnStatusChanged(ev);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.SetStatus:" + ex.Message);
        }
    }
    /// <summary>
    /// Tries the last known position first, and otherwise a fresh fix with a 5-second timeout. The
    /// first placemark is geocoded into an address. GotLocation is raised even when no position was
    /// found. The finally always rewrites GPSLoc, so a failed lookup stores the JSON of an empty
    /// model.
    /// </summary>
    public static async Task<AppLatLonAddModel> GetLocation()
    {
        AppLatLonAddModel Loc = new AppLatLonAddModel();
        try
        {
            var GeoLoc = await Geolocation.GetLastKnownLocationAsync();
            if (GeoLoc == null)
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(5));
                GeoLoc = await Geolocation.GetLocationAsync(request);
            }

            if (GeoLoc != null)
            {
                Loc.Lat = GeoLoc.Latitude;
                Loc.Lng = GeoLoc.Longitude;
                var placemark = (await Geocoding.Default.GetPlacemarksAsync(Loc.Lat, Loc.Lng))?.FirstOrDefault();
                if (placemark != null)
                {
                    // Parts are joined as "street number, district, city"; missing parts leave
                    // their separators in place.
                    Loc.Address = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality;
                }
            }
            OnGotLocation(new LocationGotEventArgs { MyLocation = GeoLoc });
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.GetLocation:" + ex.Message);
        }
        finally
        {
            lock (GPSLoc)
            {
                GPSLoc =  JsonConvert.SerializeObject(Loc);
            }
        }
        return Loc;
    }
    /// <summary>
    /// Uses the same lookup as GetLocation but puts the current point as both start and end, with
    /// the address on the start only. It raises no event and leaves GPSLoc unchanged.
    /// </summary>
    public static async Task<TripStopListViewItem> GetTripLocation()
    {
        TripStopListViewItem Pin = new TripStopListViewItem();
        try
        {
            var GeoLoc = await Geolocation.GetLastKnownLocationAsync();
            if (GeoLoc == null)
            {
                 var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(5));
                GeoLoc = await Geolocation.GetLocationAsync(request);
            }

            
            if (GeoLoc != null)
            {
                Pin.StartLocation.Lat = GeoLoc.Latitude;
                Pin.StartLocation.Lng = GeoLoc.Longitude;
                Pin.EndLocation.Lat = GeoLoc.Latitude;
                Pin.EndLocation.Lng = GeoLoc.Longitude;
                var placemark = (await Geocoding.Default.GetPlacemarksAsync(Pin.StartLocation.Lat, Pin.StartLocation.Lng))?.FirstOrDefault();
                if (placemark != null)
                {
                    Pin.StartLocation.Address = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality;
                }
            }

        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.GetTripLocation:" + ex.Message);
        }
        return Pin;
    }
    /// <summary>
    /// Asks the Directions web service for a driving route between the two start locations. Origin
    /// and destination are copied from the inputs. Distance and duration are overwritten for each
    /// leg, so the last leg's values remain. Steps from every leg are appended in order. On failure
    /// the model is returned partly filled.
    /// </summary>
    public static async Task<AppDirectionsModel> GetDirections(TripStopListViewItem Src, TripStopListViewItem Dest)
    {
        AppDirectionsModel model = new AppDirectionsModel();
        try
        {
            string mode = "driving";
            string Loc1 = $"{Src.StartLocation.Lat},{Src.StartLocation.Lng}";
            string Loc2 = $"{Dest.StartLocation.Lat},{Dest.StartLocation.Lng}";
            string parameters = $@"?mode={mode}&origin={Loc1}&destination={Loc2}&key={AppLibs.Constants.GoogleMapsApiKey}";
            string url_maps = @"https://maps.googleapis.com/maps/api/";
            string url_directions = @"directions/json";
            string http_response = await HttpHelper.HttpGetRequest(url_maps, url_directions, parameters);
            dynamic dynObj = JsonConvert.DeserializeObject(http_response);

            model.Origin.Address = Src.StartLocation.Address;
            model.Origin.Lat = Src.StartLocation.Lat;
            model.Origin.Lng = Src.StartLocation.Lng;

            model.Destination.Address = Dest.StartLocation.Address;
            model.Destination.Lat = Dest.StartLocation.Lat;
            model.Destination.Lng = Dest.StartLocation.Lng;

            foreach(var rt in dynObj.routes)
            {
                foreach(var lg in rt.legs)
                {
                    model.DistanceText = lg.distance.text;
                    model.DistanceValue = lg.distance.value;
                    model.DurationText = lg.duration.text;
                    model.DurationValue = lg.duration.value;

                    foreach (var st in lg.steps)
                    {
                        TripStopListViewItem St = new TripStopListViewItem();
                        St.StartLocation.Lat = st.start_location.lat;
                        St.StartLocation.Lng = st.start_location.lng;
                        St.EndLocation.Lat = st.end_location.lat;
                        St.EndLocation.Lng = st.end_location.lng;
                        model.Steps.Add(St);
                    }

                }
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.GetDirections:" + ex.Message);
        }


        return model;
    }

    /// <summary>
    /// Subscribes before starting foreground listening, so every change raises GotLocation. Start
    /// calls this once per run, and OnStopListening undoes it.
    /// </summary>
    public static async void OnStartListening()
    {
        try
        {
            
            GeolocationAccuracy accuracy = GeolocationAccuracy.Best;
            Geolocation.LocationChanged += Geolocation_LocationChanged;
            await Geolocation.StartListeningForegroundAsync(new GeolocationListeningRequest(accuracy));
            
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.OnStartListening:" + ex.Message);
        }
    }
    public static void Geolocation_LocationChanged(object sender, GeolocationLocationChangedEventArgs e)
    {
        try
        {
            OnGotLocation(new LocationGotEventArgs { MyLocation = e.Location });
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.Geolocation_LocationChanged:" + ex.Message);
        }
    }
    /// <summary>
    /// Unsubscribes first, then stops the listener; a failure is logged and does not stop Stop.
    /// </summary>
    public static void OnStopListening()
    {
        try
        {
            Geolocation.LocationChanged -= Geolocation_LocationChanged;
            Geolocation.StopListeningForeground();
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SocketTcp.OnStopListening:" + ex.Message);
        }
    }
}
