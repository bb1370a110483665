/*
 * Event data with a MAUI Location; MainPage ignores the event when it is null.
 */
namespace Obtevan.AppModel;

public class LocationGotEventArgs : EventArgs
{
    public Location MyLocation { get; set; }
}
