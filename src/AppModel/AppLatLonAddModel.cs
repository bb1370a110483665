/*
 * A latitude and longitude point with its address text.
 */
namespace Obtevan.AppModel;

public class AppLatLonAddModel : AppLatLonModel
{
    public string Address { get; set; } = "";
}
