/*
 * Event data whose Msg MainPage puts in its status label.
 */
namespace Obtevan.AppModel;

public class NotLoggedEventArgs : EventArgs
{
    public string Msg { get; set; } = "";
}
