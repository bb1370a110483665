/*
 * Brings the app back to the front on Android by building an intent for MainActivity from the
 * current activity and sending it through a pending intent. Any exception is only written to the
 * console.
 */
using Android.App;
using Android.Content;
using Obtevan.Platforms.Android;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Plugin.LocalNotification;

namespace Obtevan.Platforms.Android
{
    internal class RaiseAppService : IAppService
    {
        public void BringToForeground()
        {
            try
            {
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                var intent = new Intent(activity, typeof(MainActivity));
                // ReorderToFront moves an existing MainActivity to the top of its task instead of
                // starting another instance.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront);

                var pendingIntent = PendingIntent.GetActivity(
                    activity,
                    0,
                    intent,
                    PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
                );

                pendingIntent.Send();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
