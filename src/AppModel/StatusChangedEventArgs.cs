/*
 * Event data with the new status; MainPage redraws its label and button from it.
 */
namespace Obtevan.AppModel;

public class StatusChangedEventArgs : EventArgs
{
    public string Status { get; set; } = "";
}
