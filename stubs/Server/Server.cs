// Stand-in for the company's servers, which are not on these machines: the HTTP API the app posts
// to (a small working replacement: it checks the tokens, answers from data.json and records what
// the phones send) and the dispatch server (a plain stand-in, worked by typed commands, that polls
// the connected phones and sends them trips, messages and cancels).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Obtevan.Server;

public class Server(string dataFile, int httpPort, int dispatchPort, double pollSeconds)
{
    readonly JObject data = JObject.Parse(File.ReadAllText(dataFile));
    readonly HttpListener http = new();
    readonly TcpListener dispatch = new(IPAddress.Loopback, dispatchPort);
    readonly ConcurrentDictionary<string, Socket> phones = new();
    readonly ConcurrentDictionary<string, SemaphoreSlim> sending = new();
    readonly ConcurrentDictionary<long, JObject> offered = new();
    Timer poll;

    /// <summary>The status each driver last recorded, by email.</summary>
    public ConcurrentDictionary<string, string> Statuses { get; } = new();

    /// <summary>What the server printed, in order.</summary>
    public List<string> Log { get; } = new();

    public void Start()
    {
        http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
        http.Start();
        dispatch.Start();
        _ = Task.Run(ServeHttp);
        _ = Task.Run(ServeDispatch);
        poll = new Timer(_ => Poll(), null, TimeSpan.FromSeconds(pollSeconds), TimeSpan.FromSeconds(pollSeconds));
        Print($"SERVER api http://127.0.0.1:{httpPort}/api/ dispatch 127.0.0.1:{dispatchPort}");
    }

    public void Stop()
    {
        poll?.Dispose();
        http.Close();
        dispatch.Stop();
        foreach (var phone in phones.Values) phone.Close();
        phones.Clear();
    }

    /// <summary>A dispatcher's command: trip, msg, cancel or ack, sent to the connected phones.</summary>
    public void Command(string line)
    {
        string[] words = line.Split(' ', 6, StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "trip" when words.Length == 6:
                string[] addresses = words[5].Split('|');
                offered[long.Parse(words[1])] = new JObject { ["cost"] = decimal.Parse(words[2]) };
                SendAll($"[VIEWTRIP]{words[1]}|{words[2]}|{addresses[0]}|{addresses[^1]}|{words[3]}|{words[4]}");
                break;
            case "msg" when words.Length > 2:
                SendAll($"[MSG]{words[1]}|{line.Split(' ', 3)[2]}|{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                break;
            case "cancel" when words.Length == 2:
                SendAll($"[CANCELTRIP]{words[1]}");
                break;
            case "ack":
                SendAll("[ACK]");
                break;
            default:
                Print("COMMANDS: trip ID COST PICKMETERS PICKMINUTES START|END, msg ID TEXT, cancel ID, ack, quit");
                break;
        }
    }

    void Print(string line)
    {
        lock (Log) Log.Add(line);
        Console.WriteLine(line);
    }

    async Task ServeHttp()
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try { context = await http.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Answer(context));
        }
    }

    async Task Answer(HttpListenerContext context)
    {
        string reply;
        try
        {
            string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            string path = context.Request.Url.AbsolutePath.Replace("/api/", "");
            reply = Api(path, HttpUtility.ParseQueryString(body)).ToString();
        }
        catch (Exception ex)
        {
            context.Response.StatusCode = 500;
            reply = Failure(ex.Message).ToString();
        }
        byte[] bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    JToken Api(string path, System.Collections.Specialized.NameValueCollection form)
    {
        if (path == "Driver/LogError")
        {
            Print($"{path} {form["Message"]}");
            return Success();
        }
        if (path is "Fees/GetFeesParams" or "Types/GetTripCancelTypes")
        {
            bool good = DayToken(form["pToken"]);
            Print($"{path} token {(good ? "ok" : "refused")}");
            if (!good) return Failure("Invalid token");
            return path == "Fees/GetFeesParams"
                ? new JObject { ["success"] = "true", ["Params"] = data["Fees"] }
                : new JObject { ["success"] = "true", ["Types"] = data["CancelTypes"] };
        }
        if (path == "Driver/GetPwByEmail")
        {
            string[] token = Open(form["Token"]);
            var driver = token?[1] == "123581321" ? Drivers().FirstOrDefault(d => Same((string)d["Email"], token[0])) : null;
            Print(driver == null ? $"{path} no driver for this token" : $"{path} MAIL password sent to {driver["Email"]}");
            return driver == null ? Failure("No driver") : Success();
        }

        JObject user = Driver(form["Token"] ?? form["pToken"]);
        if (user == null)
        {
            Print($"{path} token refused");
            return Failure("Invalid token");
        }
        string email = (string)user["Email"];
        switch (path)
        {
            case "Driver/GetDriver":
                Print($"{path} {email}: {user["Name"]}");
                return new JObject { ["success"] = "true", ["message"] = "OK", ["Driver"] = user };
            case "Driver/Test":
                Print($"{path} {email}");
                return new JValue("200OK");
            case "Trip/SetTripStatus":
                Statuses[email] = form["pStatus"];
                Print($"{path} {email} trip {form["pTripId"]} status {form["pStatus"]} at {form["pStatusDate"]} gps {form["pGPSLoc"]} cancel {form["pCancelType"]}");
                return Success();
            case "Trip/GetTrip":
                long id = long.Parse(form["pTripId"]);
                Print($"{path} {email} trip {id}");
                if (!offered.TryGetValue(id, out JObject offer)) return Failure("No trip");
                return new JObject { ["success"] = "true", ["trip"] = Trip(id, (decimal)offer["cost"], user) };
            case "Trip/AckTripGot":
            case "Trip/AckTripCancel":
                Print($"{path} {email} trip {form["pTripId"]}");
                return Success();
            case "Trip/FinishTrip":
                JObject trip = JObject.Parse(form["pTrip"]);
                Print($"{path} {email} trip {trip["id"]} idInDriver {trip["idInDriver"]} PriceTotal {trip["PriceTotal"]}");
                return Success();
        }
        Print($"{path} unknown");
        return Failure("Unknown call");
    }

    /// <summary>The offered trip, as the driver's app reads it.</summary>
    static JObject Trip(long id, decimal cost, JObject driver) => new()
    {
        ["id"] = id,
        ["Status"] = "DISPATCHED",
        ["BookingDateTime"] = DateTime.Now,
        ["OfficeId"] = driver["OfficeId"],
        ["DriverId"] = driver["Id"],
        ["DriverName"] = driver["Name"],
        ["VehicleId"] = driver["VehicleId"],
        ["VehiclePlate"] = driver["VehiclePlate"],
        ["GuestPriceClientNet"] = cost,
    };

    static JObject Success() => new() { ["success"] = "true", ["message"] = "OK" };
    static JObject Failure(string message) => new() { ["success"] = "false", ["message"] = message };

    IEnumerable<JObject> Drivers() => data["Drivers"].Cast<JObject>();

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The driver of an app token, "email;password;day of the year" in AES under the
    /// shared key, when it is today's; else null.</summary>
    JObject Driver(string token)
    {
        string[] parts = Open(token);
        if (parts == null || parts.Length != 3 || parts[2] != DateTime.Now.DayOfYear.ToString()) return null;
        return Drivers().FirstOrDefault(d => Same((string)d["Email"], parts[0]) && (string)d["Password"] == parts[1]);
    }

    string[] Open(string token)
    {
        try
        {
            using Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes((string)data["CryptoKey"]);
            byte[] plain = aes.DecryptCbc(Convert.FromBase64String(token), new byte[16]);
            return Encoding.UTF8.GetString(plain).Split(';');
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The app's day token: BCrypt of "#secret@yyyy-MM-dd#" for today.</summary>
    bool DayToken(string token)
    {
        try
        {
            return BCrypt.Net.BCrypt.Verify($"#{data["TokenSecret"]}@{DateTime.Now:yyyy-MM-dd}#", token);
        }
        catch (Exception)
        {
            return false;
        }
    }

    async Task ServeDispatch()
    {
        while (true)
        {
            Socket socket;
            try { socket = await dispatch.AcceptSocketAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServePhone(socket));
        }
    }

    async Task ServePhone(Socket socket)
    {
        string email = null;
        byte[] buffer = new byte[4096];
        try
        {
            while (true)
            {
                int count = await socket.ReceiveAsync(buffer);
                if (count == 0) break;
                string text = Encoding.UTF8.GetString(buffer, 0, count);
                if (email == null)
                {
                    JObject login = text.StartsWith("[LOGIN]") ? JObject.Parse(text[7..]) : null;
                    var driver = Drivers().FirstOrDefault(d => Same((string)d["Email"], (string)login?["Email"]) && (string)d["Password"] == (string)login["Pw"]);
                    if (driver == null)
                    {
                        Print($"DISPATCH refused {text}");
                        break;
                    }
                    email = (string)driver["Email"];
                    phones[email] = socket;
                    Print($"DISPATCH login {email}");
                    continue;
                }
                Print($"DISPATCH {email} sent {text}");
            }
        }
        catch (Exception)
        {
        }
        if (email != null && phones.TryRemove(new KeyValuePair<string, Socket>(email, socket)))
            Print($"DISPATCH gone {email}");
        socket.Close();
    }

    /// <summary>Each connected phone gets [GPS] and the status it last recorded.</summary>
    void Poll()
    {
        foreach (var phone in phones)
            _ = Send(phone.Key, phone.Value, "[GPS]" + Statuses.GetValueOrDefault(phone.Key, "NONE"));
    }

    void SendAll(string message)
    {
        if (phones.IsEmpty) Print("DISPATCH no phone connected");
        foreach (var phone in phones)
        {
            Print($"DISPATCH to {phone.Key} {message}");
            _ = Send(phone.Key, phone.Value, message);
        }
    }

    /// <summary>One message at a time to a phone, apart, since the phone reads one a receive.</summary>
    async Task Send(string email, Socket socket, string message)
    {
        var gate = sending.GetOrAdd(email, _ => new SemaphoreSlim(1));
        await gate.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(message));
            await Task.Delay(300);
        }
        catch (Exception)
        {
        }
        finally
        {
            gate.Release();
        }
    }
}
