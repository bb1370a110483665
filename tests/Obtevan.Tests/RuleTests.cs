/*
 * Runs the app's classes directly in this process on one in-process phone, so the rules can be
 * checked without the phone process. Local turns that phone on once, with a temporary data folder,
 * and creates the tables. Every test's constructor touches Local before opening its own
 * SQLiteHelper on the shared database. Meter builds a trip from kilometres and a booking hour,
 * applies optional changes and prices it. Gbl.FeeParams and Gbl.DecPre are process-wide statics,
 * so each price test sets them itself. Rows from earlier tests stay in the shared database, so
 * keys are built from the clock's ticks.
 */
using System.Reflection;
using Obtevan.AppData;
using Obtevan.AppLogic;
using Obtevan.AppModel;
using Obtevan.AppServices;
using Xunit;
using static Obtevan.AppModel.JsonResponses;

namespace Obtevan.Tests;

/// <summary>The app's classes in this process, on the phone stand-in's device services with the app
/// not started: one data folder for all the tests here.</summary>
static class Local
{
    /// <summary>
    /// Set once, the first time Local is read, by TurnOn.
    /// </summary>
    public static readonly Phone.Phone Phone = TurnOn();

    /// <summary>
    /// Does nothing but read Phone, which forces the one-time static initialization.
    /// </summary>
    public static void Ready() => GC.KeepAlive(Phone);

    static Phone.Phone TurnOn()
    {
        var phone = new Phone.Phone(Directory.CreateTempSubdirectory("obtevan").FullName, Path.Combine(AppContext.BaseDirectory, "Resources", "Raw"));
        phone.TurnOn();
        // The tables may not yet exist when CreateTables returns, so the count of the Messages
        // table is polled before any test queries.
        new SQLiteHelper().CreateTables();
        var sqlite = new SQLiteHelper();
        Device.Until(() => sqlite.db.ExecuteScalarAsync<int>("SELECT count(*) FROM sqlite_master WHERE name='Messages'").Result == 1 ? "" : null, 10, "the tables");
        return phone;
    }
}

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Connection used by the tests to query and change the shared database directly.
    /// </summary>
    readonly SQLiteHelper sqlite;

    public RuleTests()
    {
        Local.Ready();
        sqlite = new SQLiteHelper();
    }

    /// <summary>
    /// An id of 0 makes a street trip and any other id a dispatched one. The hour sets today's
    /// booking time, so 5.5 is 05:30. The set callback runs before pricing, and end is passed on to
    /// CalcPriceAsync.
    /// </summary>
    static async Task<AppTripLogic> Meter(long id, decimal km, double hour, bool end = false, Action<AppTripModelApi> set = null)
    {
        var trip = new AppTripLogic();
        trip.Props.id = id;
        trip.Props.FactKm = km;
        trip.Props.BookingDateTime = DateTime.Today.AddHours(hour);
        set?.Invoke(trip.Props);
        await trip.CalcPriceAsync(end);
        return trip;
    }

    [Fact]
    public async Task CalcPrice_BasePriceOfAStreetOrDispatchedTrip_SurchargeInItsHoursOrOnAHoliday()
    {
        Gbl.DecPre = 2;
        Gbl.FeeParams = new AppFeesModel
        {
            FeeStServPriceBase = 6000, FeeAppServPriceBase = 7000, FeeStServPriceKm = 1000, FeeCompanyFactor = 1,
            FeePriceSurcharge = 2000, FeeSurchargeBegin = "20:00", FeeSurchargeEnd = "05:00"
        };
        // 1 km at 1000 comes to 1000, below the street base of 6000, so the base is charged.
        Assert.Equal(6000, (await Meter(0, 1, 12)).Props.PriceTotal);
        // A dispatched trip uses the app base of 7000 instead.
        Assert.Equal(7000, (await Meter(5, 1, 12)).Props.PriceTotal);
        // 10 km at 1000 is 10000, above the base, so the metered price holds.
        Assert.Equal(10000, (await Meter(0, 10, 12)).Props.PriceTotal);
        // The surcharge window runs from 20:00 to 05:00 and includes both ends, so 20:00 and 05:00
        // add 2000, while 05:30 does not.
        Assert.Equal(8000, (await Meter(0, 1, 20)).Props.PriceTotal);
        Assert.Equal(8000, (await Meter(0, 1, 5)).Props.PriceTotal);
        Assert.Equal(6000, (await Meter(0, 1, 5.5)).Props.PriceTotal);
        // a dispatched trip keeps the surcharge that the server gave it
        Assert.Equal(7000, (await Meter(5, 1, 21)).Props.PriceTotal);
        Gbl.FeeParams.HoliDayToday = true;
        // A holiday adds the surcharge at noon.
        Assert.Equal(8000, (await Meter(0, 1, 12)).Props.PriceTotal);
        // a street base above the dispatched one holds for a street trip priced between them
        Gbl.FeeParams.HoliDayToday = false;
        Gbl.FeeParams.FeeStServPriceBase = 8000;
        // 7.5 km makes 7500, above the 7000 dispatched base but below the 8000 street base, so
        // 8000 is charged.
        Assert.Equal(8000, (await Meter(0, 7.5M, 12)).Props.PriceTotal);
    }

    [Fact]
    public async Task TaxiMeter_StartedRightAfterAStopRunsOneLoop()
    {
        int laps = 0;
        EventHandler lap = (sender, e) => Interlocked.Increment(ref laps);
        // Starting, stopping and restarting at once; the lap handler is attached only after the
        // restart.
        TaxiMeter.Start();
        Device.Until(() => TaxiMeter.IsRunning ? "" : null, 10, "the meter");
        TaxiMeter.Stop();
        TaxiMeter.Start();
        TaxiMeter.GotLap += lap;
        await Task.Delay(4000);
        TaxiMeter.GotLap -= lap;
        TaxiMeter.Stop();
        // The test waits for the meter to stop so that it does not run into later tests.
        Device.Until(() => TaxiMeter.IsRunning ? null : "", 10, "the meter stopped");
        // a lap a second; two loops would make twice as many
        Assert.InRange(laps, 1, 6);
    }

    [Fact]
    public async Task CalcPrice_CompanyShareDispatchTaxAndDiscount_RoundedTo100WithoutCents()
    {
        Gbl.FeeParams = new AppFeesModel
        {
            FeeStServPriceKm = 1000, FeeStServPriceMin = 100, FeeCompanyX100 = 0.10M, FeeCompanyFactor = 1.5,
            FeeDispatchPrice = 500, FeeServiceTax = 0.19M, FeeSurchargeBegin = "20:00", FeeSurchargeEnd = "05:00"
        };
        // 10 km and 0 min: company 10000 x 0.10 x 1.5, tax 0.19 x (1500 + 500), 10 % off 12380
        Gbl.DecPre = 2;
        var trip = await Meter(0, 10, 12, set: props => props.FeeDiscountX100 = 0.10M);
        // 10000 plus 1500 company plus 500 dispatch plus 380 tax makes 12380; 10 percent off is
        // 1238; the company keeps 1500 minus 1238, which is 262.
        Assert.Equal((1500M, 380M, 1238M, 262M), (trip.Props.PriceCompany, trip.Props.PriceTax, trip.Props.PriceClientDiscount, trip.Props.PriceCompNet));
        // 12380 minus 1238 leaves 11142 with two decimal places.
        Assert.Equal(11142, trip.Props.PriceTotal);
        Gbl.DecPre = 0;
        trip = await Meter(0, 10, 12, set: props => props.FeeDiscountX100 = 0.10M);
        // With no decimal places, 11142 goes up to the next 100, 11200.
        Assert.Equal((11200M, 11200M), (trip.Props.PriceClientNet, trip.Props.PriceTotal));
        Gbl.DecPre = 2;
    }

    [Fact]
    public async Task CalcPrice_EndOfADispatchedTrip_FrozenOrGuestPriceNearTheDestination()
    {
        Gbl.DecPre = 2;
        Gbl.FeeParams = new AppFeesModel { FeeStServPriceKm = 1000, FeeCompanyFactor = 1, FeeSurchargeBegin = "20:00", FeeSurchargeEnd = "05:00" };
        void Booked(AppTripModelApi props)
        {
            props.GuestPriceClientNet = 8000;
            props.GPSEnd = "{\"Lat\":10.98,\"Lng\":-74.8}";
        }
        // A frozen price charges the guest price whatever the meter reads.
        Assert.Equal(8000, (await Meter(5, 10, 12, true, props => { Booked(props); props.PriceFrozen = true; })).Props.PriceTotal);
        // Sets the in-process phone's GPS to the booked destination.
        Local.Phone.Run("gps 10.98 -74.8");
        // At the end of a dispatched trip near the destination, the guest price of 8000 is
        // charged.
        Assert.Equal(8000, (await Meter(5, 10, 12, true, Booked)).Props.PriceTotal);
        // Before the end, or on a street trip, the metered 10000 applies.
        Assert.Equal(10000, (await Meter(5, 10, 12, false, Booked)).Props.PriceTotal);
        Assert.Equal(10000, (await Meter(0, 10, 12, true, Booked)).Props.PriceTotal);
        // 11.0 is 0.02 degrees north of the destination, about 2.2 km, so the metered price
        // applies.
        Local.Phone.Run("gps 11.0 -74.8");
        Assert.Equal(10000, (await Meter(5, 10, 12, true, Booked)).Props.PriceTotal);
    }

    [Fact]
    public async Task FeesRead_DividesThePercentagesBy100()
    {
        var fees = new AppFeesData();
        await fees.Save(new AppFeesModel { id = 1, FeeCompanyX100 = 10, FeeDiscountX100 = 5, FeeServiceTax = 19, FeeBankX100 = 3, FeeStServPriceKm = 1200 });
        var read = await fees.Read();
        // The percentage fields come back divided by 100; the per-km price is unchanged.
        Assert.Equal((0.10M, 0.05M, 0.19M, 0.03M, 1200M), (read.FeeCompanyX100, read.FeeDiscountX100, read.FeeServiceTax, read.FeeBankX100, read.FeeStServPriceKm));
    }

    [Fact]
    public void JsonHelper_ReadsTheNodeAtThePath_NullWhereItIsMissingOrNull()
    {
        string json = "{\"success\":\"true\",\"Driver\":{\"Id\":102,\"Name\":\"JUAN PEREZ\"},\"Gone\":null}";
        // A path reads the nested node; without one the whole document is read, and a missing or
        // null node gives null.
        Assert.Equal(102, ((AppUserModel)JsonHelper.GetObjectByPath(new AppUserModel(), json, "Driver")).Id);
        Assert.Equal("true", ((JsonResponseBasic)JsonHelper.GetObjectByPath(new JsonResponseBasic(), json)).success);
        Assert.Null(JsonHelper.GetObjectByPath(new AppUserModel(), json, "Missing"));
        Assert.Null(JsonHelper.GetObjectByPath(new AppUserModel(), json, "Gone"));
    }

    [Fact]
    public async Task TripSave_InsertsThenUpdatesByIdOrByIdInDriver()
    {
        var data = new AppTripData();
        string street = "S" + DateTime.Now.Ticks;
        // Without an id, a trip is matched by idInDriver, so the second save updates the same row.
        Assert.Equal("1", await data.Save(new AppTripModel { idInDriver = street, Status = "ONROAD" }));
        Assert.Equal("1", await data.Save(new AppTripModel { idInDriver = street, Status = "FINISH" }));
        Assert.Equal("FINISH", Assert.Single(await sqlite.db.QueryAsync<AppTripModel>("SELECT * FROM Trips WHERE idInDriver=?", street)).Status);

        // The id comes from the clock so it differs from rows left by earlier tests in the shared
        // database.
        long id = DateTime.Now.Ticks % 1000000000;
        await data.Save(new AppTripModel { id = id, Status = "ONPICKUP" });
        await data.Save(new AppTripModel { id = id, Status = "ONFRONT" });
        Assert.Equal("ONFRONT", Assert.Single(await sqlite.db.QueryAsync<AppTripModel>("SELECT * FROM Trips WHERE id=?", id)).Status);
        Assert.Equal("ONFRONT", (await data.Read(id.ToString())).Status);
    }

    [Fact]
    public async Task UserSave_KeepsOneAccount()
    {
        var users = new AppUserData();
        // Each save replaces the stored user, even one with a different Id.
        await users.Save(new AppUserModel { Id = 101, Name = "ANA TORRES" });
        await users.Save(new AppUserModel { Id = 102, Name = "JUAN" });
        await users.Save(new AppUserModel { Id = 102, Name = "JUAN PEREZ" });
        var user = Assert.Single(await sqlite.db.QueryAsync<AppUserModel>("SELECT * FROM Users"));
        Assert.Equal((102, "JUAN PEREZ"), (user.Id, user.Name));
    }

    [Fact]
    public async Task CleanDBData_KeepsTheTripsWhileOneWaitsToSync()
    {
        // A new trip is not synced, so CleanDBData must leave the tables alone.
        await sqlite.db.InsertAsync(new AppTripModel { idInDriver = "W" + DateTime.Now.Ticks, Status = "FINISH" });
        await sqlite.db.InsertAsync(new AppTripHistoryModel { Status = "FINISH" });
        new SQLiteHelper().CleanDBData();
        // CleanDBData is not awaited, so the check waits a second for it to act.
        await Task.Delay(1000);
        Assert.NotEmpty(await sqlite.db.QueryAsync<AppTripModel>("SELECT * FROM Trips"));

        // Marks every trip in the shared database synced, so the clean-up can run.
        await sqlite.db.ExecuteAsync("UPDATE Trips SET Sync=1");
        new SQLiteHelper().CleanDBData();
        // the tables are dropped, then made again, empty
        Device.Until(() => sqlite.db.ExecuteScalarAsync<int>("SELECT (SELECT count(*) FROM Trips) + (SELECT count(*) FROM TripHistory)").GetAwaiter().GetResult() == 0 ? "" : null, 10, "no trips and no history");
    }

    [Fact]
    public async Task ManageTrip_OffersOnlyToAWaitingOrPickingUpDriver()
    {
        // ManageTrip is private and static, so it is reached by reflection.
        var manage = typeof(SocketTcp).GetMethod("ManageTrip", BindingFlags.NonPublic | BindingFlags.Static);
        var offered = new List<string>();
        // Records the status at the moment each offer is raised.
        EventHandler offer = (sender, e) => offered.Add(SocketTcp.Status);
        SocketTcp.AcceptTripData += offer;
        try
        {
            foreach (string status in new[] { "NONE", "REJECTED", "BUSY", "ONACCEPT", "ONROAD", "WAITING", "ONPICKUP" })
            {
                SocketTcp.Status = status;
                SocketTcp.Trip = new AppTripLogic();
                // The same VIEWTRIP offer is sent under each status.
                await (Task)manage.Invoke(null, ["[VIEWTRIP]9001|15000|CALLE 1|CALLE 2|800|2"]);
            }
        }
        finally
        {
            SocketTcp.AcceptTripData -= offer;
            // Restores the handler list and the status for the tests that follow.
            SocketTcp.Status = "NONE";
        }
        Assert.Equal(new[] { "WAITING", "ONPICKUP" }, offered);
    }

    [Fact]
    public void IsValidEmail_TakesOnlyAPlainAddress()
    {
        Assert.True(Gbl.IsValidEmail("juan@baq.test"));
        // Surrounding spaces are accepted; a display-name form and the empty string are not.
        Assert.True(Gbl.IsValidEmail(" juan@baq.test "));
        Assert.False(Gbl.IsValidEmail("juan.baq.test"));
        Assert.False(Gbl.IsValidEmail("Juan <juan@baq.test>"));
        Assert.False(Gbl.IsValidEmail(""));
    }

    [Fact]
    public void FixAddressShort_AbbreviatesTheStreetWords()
    {
        // Each street word is shortened, and numbers and punctuation are kept.
        Assert.Equal("CL. 10 # 20-30, KRA. 5, AV. 3, DIAG. 4, TRANS. 6", Gbl.FixAddressShort("CALLE 10 # 20-30, CARRERA 5, AVENIDA 3, DIAGONAL 4, TRANSVERSAL 6"));
    }

    [Fact]
    public void RoundCeiling_GoesUpToTheNextStep()
    {
        // 8428 goes up to 8500, a value already on a step stays, any fraction above a step goes to
        // the next one, and 0 stays 0.
        Assert.Equal(8500, Gbl.RoundCeiling(8428, 100));
        Assert.Equal(8500, Gbl.RoundCeiling(8500, 100));
        Assert.Equal(8500, Gbl.RoundCeiling(8400.01M, 100));
        Assert.Equal(0, Gbl.RoundCeiling(0, 100));
    }
}
