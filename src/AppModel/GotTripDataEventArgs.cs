/*
 * Event data carrying only the id of a trip.
 */
namespace Obtevan.AppModel;

public class GotTripDataEventArgs : EventArgs
{
    public long TripId { get; set; }
}
