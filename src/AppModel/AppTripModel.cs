/*
 * Maps each row of the SQLite table Trips through sqlite-net attributes; autoid is assigned by
 * SQLite, so a trip can be stored while its server id is still 0. The fee, fact and price fields
 * hold the trip's pricing inputs and results as decimals. Syncer reads rows by Status and Sync and
 * writes them back through AppTripData.
 */
using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// A trip on the device: id is the server's, idInDriver the one given on the device to a street
/// trip; stored in Trips.
/// </summary>
[Table("Trips")]
public class AppTripModel
{
    [PrimaryKey, AutoIncrement]
    public long autoid { get; set; }
    public long id { get; set; }
    public string idInDriver { get; set; } = "";
    public string Status { get; set; } = "";
    public string AppStatus { get; set; } = "";
    /// <summary>
    /// Syncer selects FINISH rows whose Sync is false, posts each one, and sets Sync to true only
    /// after a successful post, so a failed post is retried on a later round.
    /// </summary>
    public bool Sync { get; set; }
    /// <summary>
    /// Set to the device's local time when the object is created, not when it is saved.
    /// </summary>
    public DateTime BookingDateTime { get; set; } = DateTime.Now;
    /// <summary>
    /// Both default to an empty JSON object, so a trip with no fix still holds valid JSON.
    /// </summary>
    public string GPSBegin { get; set; } = "{}";
    public string GPSEnd { get; set; } = "{}";

    public int OfficeId { get; set; }
    public long DriverId { get; set; }
    public string DriverName { get; set; } = "";
    public long VehicleTypeId { get; set; }
    public string VehicleTypeName { get; set; } = "";
    public long VehicleId { get; set; }
    public string VehiclePlate { get; set; } = "";
    public string VehicleBrand { get; set; } = "";
    public string VehicleModel { get; set; } = "";
    public string VehicleColor { get; set; } = "";

    public decimal FeeBankX100 { get; set; }
    public decimal FeeCompanyX100 { get; set; }
    public decimal FeeCompanyFactor { get; set; }
    public decimal FeeDiscountX100 { get; set; }
    public decimal FeeDispatchPrice { get; set; }
    public decimal FeeKmPrice { get; set; }
    public decimal FeeMinPrice { get; set; }
    public decimal FeeOthersX100 { get; set; }

    public decimal FactKm { get; set; }
    public decimal FactMin { get; set; }
    public decimal GuestKm { get; set; }
    public decimal GuestPriceClientNet { get; set; }
    public bool PriceFrozen { get; set; }

    public decimal PriceKm { get; set; }
    public decimal PriceTime { get; set; }
    public decimal PriceDriver { get; set; }
    public decimal PriceDrivNet { get; set; }
    public decimal PriceDrivTip { get; set; }
    public decimal PriceDrivBonus { get; set; }
    public decimal PriceSurcharge { get; set; }
    public decimal PriceCompany { get; set; }
    public decimal PriceCompNet { get; set; }
    public decimal PriceTax { get; set; }
    public decimal PriceService { get; set; }
    public decimal PriceBank { get; set; }
    public decimal PriceClient { get; set; }
    public decimal PriceClientDiscount { get; set; }
    public decimal PriceClientNet { get; set; }
    public decimal PriceInterCity { get; set; }
    public decimal PriceTolls { get; set; }
    public decimal PriceOthers { get; set; }
    public decimal PriceTotal { get; set; }
}
