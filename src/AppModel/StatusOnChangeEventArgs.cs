/*
 * Event data with a status that MainPage shows in its label only.
 */
namespace Obtevan.AppModel;

public class StatusOnChangeEventArgs : EventArgs
{
    public string Status { get; set; } = "";
}
