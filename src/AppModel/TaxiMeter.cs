/*
 * Runs the trip meter as static state. Set seeds the start location and reloads fees. Start
 * prepares and saves the trip held by SocketTcp.Trip, then launches a loop that each second adds
 * GPS distance and elapsed time, reprices that trip and raises GotLap. Stop ends the loop after
 * its current lap.
 */
namespace Obtevan.AppModel;

public static class TaxiMeter
{
    /// <summary>
    /// Cleared only by the loop of the latest run, so an older loop ending doesn't mark a newer
    /// meter as stopped.
    /// </summary>
    public static bool IsRunning = false;
    private static bool swRun = false;    
    // The number of the meter's current run: a loop of an earlier run stops after the lap it is on
    private static int Run = 0;

    public static DateTime TimeBegin { get; set; } = DateTime.Now;
    public static DateTime TimeEnd { get; set; } = DateTime.Now;
    public static double TotalSecs { get; set; } = 0;

    public static double TotalKm { get; set; } = 0;
    public static long GpsMeters { get; set; } = 0;
    public static Location GpsBegin { get; set; } = new ();
    public static Location GpsEnd { get; set; } = new ();    
    public static Location LocTmp { get; set; } = new ();
        
    private static Thread ThrMain { get; set; }

    public static event EventHandler GotLap;

    /// <summary>
    /// Raised with a null sender. Handlers run on the loop's background context, not the UI thread.
    /// </summary>
    private static void OnLap(EventArgs e)
    {        
        GotLap?.Invoke(null, e);
    }

    public static async void Set(Location LocInit)
    {
        // LoadFees is async void and not awaited, so fees may still be loading when Set returns.
        Gbl.LoadFees();
        GpsBegin = LocInit;
        GpsEnd = LocInit;
        LocTmp = LocInit;
        
        await Task.Run(() =>
        {
            return true;
        });
    }

    public static async void Start()
    {
        try
        {
            await AppServices.SocketTcp.ManageFeeGet();

            // A trip without a server id starts over from a blank model before the fee fields are
            // copied in.
            if (AppServices.SocketTcp.Trip.Props.id <= 0) { AppServices.SocketTcp.Trip.Props = new AppTripModelApi(); };

            AppServices.SocketTcp.Trip.Props.FeeDiscountX100 = Gbl.FeeParams.FeeDiscountX100;
            AppServices.SocketTcp.Trip.Props.FeeCompanyFactor = (decimal)Gbl.FeeParams.FeeCompanyFactor;
            await AppServices.SocketTcp.Trip.Save();

            TotalKm = 0;
            TotalSecs = 0;
            GpsMeters = 0;                        
            TimeBegin = DateTime.Now;
            TimeEnd = DateTime.Now;
            swRun = true;
            int run = ++Run;
                        
            // The thread ends at BucleMain's first await, and later laps continue on thread-pool
            // threads.
            ThrMain = new Thread(() => BucleMain(run));
            ThrMain.Start();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception exc)
        {
            Gbl.LogErrorHttp("TaxiMeter.Start:" + exc.Message);
        }
    }

    public static async void Stop()
    {
        try
        {
            // This only clears the flag. The loop sees it at its next check, so one more lap may
            // run.
            swRun = false;
            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception exc)
        {
            Gbl.LogErrorHttp("TaxiMeter.Stop:" + exc.Message);
        }
    }

    private static async void BucleMain(int run)
    {
        try
        {
            IsRunning = true;
            while (swRun && run == Run)
            {
                await Task.Delay(1000);
                await CalcSpaceTime();                
            }
            if (run == Run) IsRunning = false;
        }
        catch (Exception exc)
        {
            // An exception restarts the loop for the same run only if that run is still current
            // and active.
            if (swRun && run == Run) { BucleMain(run); } 
        }
    }

    private static async Task CalcSpaceTime()
    {
        try
        {
            Location location = await Geolocation.Default.GetLastKnownLocationAsync();
            if (location != null)
            {
                // Distance is the straight line from the previous accepted fix. A repeated cached
                // fix gives 0 and is not added.
                var kmv = Location.CalculateDistance(LocTmp, location, DistanceUnits.Kilometers);        
                if (kmv > 0) { GpsEnd = location; TotalKm += kmv; LocTmp = location; }                
            }

            TimeEnd = DateTime.Now;
            TotalSecs = (TimeEnd - TimeBegin).TotalSeconds;
            
            // Minutes are seconds over 60, so 90 s becomes 1.5 min.
            AppServices.SocketTcp.Trip.CalcPrice((decimal)TotalKm, (decimal)(TotalSecs / 60));
            
            OnLap(new TaxiMeterLapEventArgs() { Sec = TotalSecs, Km = TotalKm });
        }
        catch (FeatureNotSupportedException)
        {
            // Handle not supported on device exception
        }
        catch (FeatureNotEnabledException)
        {
            // Handle not enabled on device exception
        }
        catch (PermissionException)
        {
            // Handle permission exception
        }
        catch (Exception exc)
        {
            Gbl.LogErrorHttp("TaxiMeter.CalcSpaceTime:" + exc.Message);
        }
    }

}
