using System.Runtime;
using System.Text;
using Obtevan.AppModel;
using Plugin.Maui.Audio;

namespace Obtevan;

public partial class WebViewPage : ContentPage
{
    public WebViewPage()
    {
        InitializeComponent();
        LoadPage();
    }

    private async void LoadPage()
    {
        try
        {
            // Runs from the constructor as async void, so the page can appear before Source is set;
            // a failure is sent to the server's log.
            var vCurToken = await Gbl.GetCurToken();
            // The token is Base64-encoded so it can sit in a single URL path segment; its '/', '+'
            // and '=' are escaped, so they neither split nor alter the path.
            var vTokenConvert = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(vCurToken)));

            var vUrl = AppConfigModel.UrlWeb + @"/" + vTokenConvert;
            WebViewXityKav.Source = vUrl;
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("WebViewPage.LoadPage:" + ex.Message);
        }
    }

    private async void GoBack(object sender, EventArgs args)
    {
        try
        {
            var vAudioManager = AudioManager.Current;
            // A new player is created from the packaged sound on every tap, and released when the
            // click has played; the click plays before navigation, and any error skips navigation too.
            using var vClickSound = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var vClickPlayer = vAudioManager.CreatePlayer(vClickSound);
            vClickPlayer.PlaybackEnded += (sender, e) => vClickPlayer.Dispose();
            vClickPlayer.Play();

            // Does nothing when the web view has no history to go back to.
            WebViewXityKav.GoBack();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex) { }
    }

    private async void GoRefresh(object sender, EventArgs args)
    {
        try
        {
            var vAudioManager = AudioManager.Current;
            using var vClickSound = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var vClickPlayer = vAudioManager.CreatePlayer(vClickSound);
            vClickPlayer.PlaybackEnded += (sender, e) => vClickPlayer.Dispose();
            vClickPlayer.Play();

            WebViewXityKav.Reload();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex) { }
    }

    private async void GoForward(object sender, EventArgs args)
    {
        try
        {
            var vAudioManager = AudioManager.Current;
            using var vClickSound = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var vClickPlayer = vAudioManager.CreatePlayer(vClickSound);
            vClickPlayer.PlaybackEnded += (sender, e) => vClickPlayer.Dispose();
            vClickPlayer.Play();

            WebViewXityKav.GoForward();

            await Task.Run(() =>
            {
                return true;
            });
        }
        catch (Exception ex) { }
    }
}
