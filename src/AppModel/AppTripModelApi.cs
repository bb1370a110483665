namespace Obtevan.AppModel;

/// <summary>
/// A trip as the server sends and receives it: the stored trip plus its other fees.
/// </summary>
public class AppTripModelApi : AppTripModel
{
    public List<AppTripPriceOtherModel> FeeOthers_ { get; set; } = new();
}
