/*
 * A point given as latitude in Lat and longitude in Lng.
 */
namespace Obtevan.AppModel;

public class AppLatLonModel
{
    public double Lat { get; set; }
    public double Lng { get; set; }
}
