using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// One status change of the driver or a trip, as sent to the server; stored in TripHistory.
/// </summary>
[Table("TripHistory")]
public class AppTripHistoryModel
{
    [PrimaryKey, AutoIncrement]
    public long id { get; set; }
    public long TripId { get; set; }
    public long DriverId { get; set; }
    public string Status { get; set; } = "";
    public string AppStatus { get; set; } = "";
    public DateTime AppStatusDate { get; set; } = DateTime.Now;
    public string GPSLoc { get; set; } = "{}";
    public bool Sync { get; set; }
}
