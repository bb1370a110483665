/*
 * Holds a route between two addressed points: its distance and duration, each as display text and
 * as a number, plus its steps as trip stop items.
 */
namespace Obtevan.AppModel;

public class AppDirectionsModel
{
    public AppLatLonAddModel Origin { get; set; } = new AppLatLonAddModel();
    public AppLatLonAddModel Destination { get; set; } = new AppLatLonAddModel();
    public string DistanceText { get; set; } = "";
    public long DistanceValue { get; set; }
    public string DurationText { get; set; } = "";
    public long DurationValue { get; set; }
    public List<TripStopListViewItem> Steps { get; set; } = new List<TripStopListViewItem>();
}
