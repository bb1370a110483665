// Stand-in for CommunityToolkit.Maui (not served here): the Popup that the app's AppViews derive
// from, ShowPopupAsync and UseMauiCommunityToolkit. A shown popup waits in Popup.Shown, on top of
// the page, until its Close; the phone stand-in draws and taps it from there.
using Microsoft.Maui.Graphics;

[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        /// <summary>The popups on screen, the newest last (shown and closed on the UI thread).</summary>
        public static List<Popup> Shown { get; } = new();

        readonly TaskCompletionSource<object> result = new();

        public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;
        public Color Color { get; set; }

        internal Task<object> Show(Page page)
        {
            Parent = page;
            Shown.Add(this);
            return result.Task;
        }

        public void Close(object result = null)
        {
            Shown.Remove(this);
            this.result.TrySetResult(result);
        }
    }

    public static class PopupExtensions
    {
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show(page);
    }
}
