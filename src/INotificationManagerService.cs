/*
 * Contract for local notifications: send one now or at notifyTime, handle one that arrives, and
 * raise NotificationReceived.
 */
using System;
using Android.Content;
using Obtevan.AppModel;
using Plugin.LocalNotification;
using Plugin.Maui.Audio;

namespace Obtevan
{
    public interface INotificationManagerService
    {
        event EventHandler NotificationReceived;
        void SendNotification(string title, string message, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);
    }
}
