/*
 * Android contract with one operation: bringing the app to the foreground.
 */
using Android.App;
using Android.Content;
using CommunityToolkit.Maui.Views;



namespace Obtevan.Platforms.Android
{
    public interface IAppService
    {
        void BringToForeground();
    } 

}
