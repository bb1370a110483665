/*
 * Maps each row of the SQLite table Fees through sqlite-net attributes; id is a primary key with
 * no AutoIncrement, so the id set on the object is the row's key.
 */
using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// The office's fee parameters, as the server's Params node gives them; stored in Fees.
/// </summary>
[Table("Fees")]
public class AppFeesModel
{
    [PrimaryKey]
    public int id { get; set; }
    public decimal FeeStServPriceBase { get; set; }
    public decimal FeeStServPriceKm { get; set; }
    public decimal FeeStServPriceMin { get; set; }
    public decimal FeeAppServPriceBase { get; set; }
    public decimal FeeDispatchPrice { get; set; }
    public decimal FeePriceSurcharge { get; set; }
    public string FeeSurchargeBegin { get; set; }
    public string FeeSurchargeEnd { get; set; }
    public decimal FeeCompanyX100 { get; set; }
    /// <summary>
    /// This is a double here but a decimal in AppTripModel, so copying it into a trip needs an
    /// explicit conversion.
    /// </summary>
    public double FeeCompanyFactor { get; set; }
    public decimal FeeDiscountX100 { get; set; }
    public decimal FeeServiceTax { get; set; }
    public decimal FeeBankX100 { get; set; }
    public bool HoliDayToday { get; set; }
    public bool FmtCents { get; set; }
    public bool FmtMileKm { get; set; }
}
