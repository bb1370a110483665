/*
 * Shows local notifications through Plugin.LocalNotification, giving each one a new id from a
 * counter so that it does not replace the last one shown. ReceiveNotification only raises
 * NotificationReceived and drops its title and message.
 */
using Plugin.LocalNotification;

namespace Obtevan.Platforms.Android
{
    /// <summary>
    /// Local notifications through Plugin.LocalNotification.
    /// </summary>
    public class NotificationManagerService : INotificationManagerService
    {
        int messageId = 0;

        public event EventHandler NotificationReceived;

        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            // Ids start at 1 and rise with each call on this singleton instance.
            messageId++;
            var request = new NotificationRequest
            {
                NotificationId = messageId,
                Title = title,
                Description = message,
                Schedule = new NotificationRequestSchedule { NotifyTime = notifyTime }
            };
            LocalNotificationCenter.Current.Show(request);
        }

        public void ReceiveNotification(string title, string message)
        {
            NotificationReceived?.Invoke(this, EventArgs.Empty);
        }
    }
}
