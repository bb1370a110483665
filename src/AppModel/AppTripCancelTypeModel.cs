using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// A reason for cancelling a trip; stored in TripCancelTypes.
/// </summary>
[Table("TripCancelTypes")]
public class AppTripCancelTypeModel
{
    [PrimaryKey]
    public long Id { get; set; }
    public string Name { get; set; } = "";
}
