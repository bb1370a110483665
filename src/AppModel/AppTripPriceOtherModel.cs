namespace Obtevan.AppModel;

/// <summary>
/// One of a trip's other fees; IsInSource says that the trip's source charges it.
/// </summary>
public class AppTripPriceOtherModel
{
    public decimal FeePrice { get; set; }
    public bool IsInSource { get; set; }
}
