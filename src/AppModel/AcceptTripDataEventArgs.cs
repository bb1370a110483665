/*
 * Carries a trip's id, cost, start and end addresses, and pickup distance and time as event data.
 */
namespace Obtevan.AppModel;

public class AcceptTripDataEventArgs : EventArgs
{
    public long TripId { get; set; }
    public decimal TripCost { get; set; }
    public string TripAddStart { get; set; } = "";
    public string TripAddEnd { get; set; } = "";
    public int PickDistance { get; set; }
    public decimal PickTime { get; set; }
}
