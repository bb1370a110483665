/*
 * Maps each row of the SQLite table Users through sqlite-net attributes; Id is a primary key with
 * no AutoIncrement, so the Id set on the object, not SQLite, is the row's key. The vehicle fields
 * match those that AppTripModel stores for each trip.
 */
using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// The driver's account, as the server's Driver node gives it; stored in Users.
/// </summary>
[Table("Users")]
public class AppUserModel
{
    [PrimaryKey]
    public long Id { get; set; }
    public int OfficeId { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string IDType { get; set; } = "";
    public string IDNumber { get; set; } = "";
    public string Address1 { get; set; } = "";
    public string Phone1 { get; set; } = "";
    public long VehicleTypeId { get; set; }
    public string VehicleTypeName { get; set; } = "";
    public long VehicleId { get; set; }
    public string VehiclePlate { get; set; } = "";
    public string VehicleBrand { get; set; } = "";
    public string VehicleModel { get; set; } = "";
    public string VehicleColor { get; set; } = "";
}
