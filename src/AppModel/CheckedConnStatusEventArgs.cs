/*
 * Event data with one flag, OnLine, giving a connection check's result.
 */
namespace Obtevan.AppModel;

public class CheckedConnStatusEventArgs : EventArgs
{
    public bool OnLine { get; set; }
}
