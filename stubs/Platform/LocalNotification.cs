// Stand-in for Plugin.LocalNotification (not served here): the phone's notification shade is the
// terminal, so a shown notification prints "NOTIFY title: message", at its NotifyTime when it has one.
namespace Plugin.LocalNotification;

public class NotificationRequestSchedule
{
    public DateTime? NotifyTime { get; set; }
}

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public NotificationRequestSchedule Schedule { get; set; } = new();
}

public class LocalNotificationCenter
{
    public static LocalNotificationCenter Current { get; } = new();

    public async Task<bool> Show(NotificationRequest request)
    {
        var wait = (request.Schedule.NotifyTime ?? DateTime.Now) - DateTime.Now;
        if (wait > TimeSpan.Zero) await Task.Delay(wait);
        Console.WriteLine($"NOTIFY {request.Title}: {request.Description}");
        return true;
    }
}

public static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
}
