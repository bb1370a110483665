/*
 * Carries one meter lap's elapsed seconds and accumulated kilometres to GotLap handlers.
 */
namespace Obtevan.AppModel;

public class TaxiMeterLapEventArgs : EventArgs
{
    public double Sec { get; set; }
    public double Km { get; set; }
}
