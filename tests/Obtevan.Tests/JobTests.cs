using Obtevan.AppModel;
using Xunit;

namespace Obtevan.Tests;

/// <summary>One test a job of shared/JOBS.md, the app run on the phone stand-in as a driver runs it.</summary>
public class JobTests
{
    class Table
    {
        public string name { get; set; }
    }

    [Fact]
    public void J1_StartShowsTheShellAndLoginThenTheStoredDriversOffice()
    {
        using var device = new Device();
        string screen = device.Show();
        var tables = device.Rows<Table>("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'").Select(t => t.name);
        Assert.Equal(new[] { "Fees", "Messages", "TripCancelTypes", "TripHistory", "Trips", "Users" }, tables.Order());
        Assert.Contains("FLYOUT Home | To Drive | Mi Perfil | Web Site | About | Tools", screen);
        Assert.Contains("TOOLBAR tbiConnStatus: hibernate.png", screen);
        Assert.Contains("PAGE Login (Login)", screen);

        device.LogIn();
        device.WaitFor("ALERT Obtevan: Welcome");
        device.Quit();
        device.Start();
        Assert.Contains("PAGE Home (MainPage)", device.Show());
        // the stored driver's office, COLOMBIA-BAQ, is the only one that reaches this server
        Assert.Equal(2, device.Logged("Driver/GetDriver juan@baq.test").Count);
        device.Send("tap btnConn");
        device.WaitServer("DISPATCH login juan@baq.test");
    }
}
