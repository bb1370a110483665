using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Obtevan.Server;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obtevan.Tests;

/// <summary>
/// A phone that runs the app (stubs/Phone, its own process and data folder) beside the server
/// stand-in, started in this process on free ports; COLOMBIA-BAQ points at that server, the other
/// offices at a closed port.
/// </summary>
public sealed class Device : IDisposable
{
    readonly List<string> lines = new();
    readonly string raw = Folder();
    Process phone;

    public Server.Server Server { get; private set; }
    public string Data { get; } = Folder();
    public int HttpPort { get; } = FreePort();
    public int DispatchPort { get; } = FreePort();

    public Device(bool start = true)
    {
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Raw")))
            File.Copy(file, Path.Combine(raw, Path.GetFileName(file)));
        var offices = JArray.Parse(File.ReadAllText(Path.Combine(raw, "offices.json")));
        for (int i = 0; i < offices.Count; i++)
        {
            string office = offices[i].ToString();
            office = i == 1 ? office.Replace("5080", HttpPort.ToString()).Replace("5100", DispatchPort.ToString()) : office.Replace("5080", "1").Replace("5100", "1");
            offices[i] = JObject.Parse(office);
        }
        File.WriteAllText(Path.Combine(raw, "offices.json"), offices.ToString());
        StartServer();
        if (!start) return;
        Start();
        WaitShow("PAGE Login (Login)");
    }

    public void StartServer()
    {
        Server = new Server.Server(Path.Combine(AppContext.BaseDirectory, "data.json"), HttpPort, DispatchPort, 1);
        Server.Start();
    }

    /// <summary>Turns the phone on and waits until the app shows its first page.</summary>
    public void Start()
    {
        var info = new ProcessStartInfo("dotnet", ["Phone.dll", "--data", Data, "--raw", raw])
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        phone = Process.Start(info);
        phone.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        phone.BeginOutputReadLine();
        Send("wait 2");
        Show();
    }

    public void Quit()
    {
        Send("quit");
        phone.WaitForExit(10000);
    }

    public void Send(string command) => phone.StandardInput.WriteLine(command);

    /// <summary>What show prints: the popup on top, the page in front, the flyout and the toolbar.</summary>
    public string Show()
    {
        int from = Count;
        Send("show");
        WaitFor("TOOLBAR", from: from);
        lock (lines) return string.Join("\n", lines.Skip(from).TakeWhile(line => !line.StartsWith("TOOLBAR")).Append(lines.Skip(from).First(line => line.StartsWith("TOOLBAR"))));
    }

    /// <summary>Shows the screen until text is on it.</summary>
    public string WaitShow(string text, int seconds = 15) =>
        Until(() => Show() is var screen && screen.Contains(text) ? screen : null, seconds, "the screen to show " + text);

    public int Count { get { lock (lines) return lines.Count; } }

    /// <summary>What the phone printed since from: each line with text in it.</summary>
    public List<string> Printed(string text, int from = 0) { lock (lines) return lines.Skip(from).Where(line => line.Contains(text)).ToList(); }

    public string WaitFor(string text, int seconds = 15, int from = 0) =>
        Until(() => Printed(text, from).FirstOrDefault(), seconds, "the phone to print " + text);

    /// <summary>What the server printed: each line with text in it.</summary>
    public List<string> Logged(string text) { lock (Server.Log) return Server.Log.Where(line => line.Contains(text)).ToList(); }

    public string WaitServer(string text, int seconds = 15) =>
        Until(() => Logged(text).FirstOrDefault(), seconds, "the server to print " + text);

    public List<T> Rows<T>(string sql) where T : new()
    {
        using var db = new SQLiteConnection(Path.Combine(Data, "xitykav.db3"));
        return db.Query<T>(sql);
    }

    /// <summary>On a fresh phone's Login page: Juan Perez of COLOMBIA-BAQ, with a password.</summary>
    public void TapLogIn(string password)
    {
        Send("tap COLOMBIA-BAQ");
        Send("type txtEmail juan@baq.test");
        Send("type txtPw " + password);
        Send("tap btnStart");
    }

    /// <summary>A fresh phone logs in as Juan Perez, is welcomed and goes Home.</summary>
    public void LogIn()
    {
        TapLogIn("juan102");
        WaitFor("ALERT Obtevan: Welcome");
        WaitShow("PAGE Home (MainPage)");
    }

    /// <summary>Logged in and on duty at a place in Barranquilla.</summary>
    public void OnDuty()
    {
        LogIn();
        Send("gps 10.98 -74.80");
        Send("tap btnConn");
        WaitServer("status WAITING");
        WaitServer("DISPATCH login juan@baq.test");
        WaitServer("Types/GetTripCancelTypes");
    }

    /// <summary>Dispatch offers a trip and the driver takes it.</summary>
    public void TakeTrip(long id)
    {
        int from = Count;
        Server.Command($"trip {id} 15000 2500 3.5 CALLE 10 # 20-30|CARRERA 20 # 10-30");
        WaitFor("SOUND", from: from);
        Send("tap btnCounter");
        WaitServer($"trip {id} status ONPICKUP");
    }

    /// <summary>On To Drive, a street trip goes on the road and to its end.</summary>
    public void StreetTripDone()
    {
        Send("go ServicePage");
        Send("tap btnNext");
        WaitServer("trip 0 status ONROAD");
        Send("tap btnNext");
        WaitServer("trip 0 status ONDONE");
    }

    /// <summary>A trip at its end is finished, as the confirm popup asks.</summary>
    public void Finish()
    {
        Send("tap btnNext");
        WaitShow("POPUP ConfirmPopup");
        Send("tap btnOk");
    }

    /// <summary>Waits for a value; a table that the app is making again counts as not yet there.</summary>
    public static T Until<T>(Func<T> value, int seconds, string what) where T : class
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (true)
        {
            try { if (value() is T found) return found; } catch (SQLiteException) { }
            if (DateTime.Now > end) throw new TimeoutException("waited for " + what);
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        try { if (phone is { HasExited: false }) Quit(); } catch (IOException) { }
        if (phone is { HasExited: false }) phone.Kill();
        Server.Stop();
    }

    static string Folder() => Directory.CreateTempSubdirectory("obtevan").FullName;

    static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
