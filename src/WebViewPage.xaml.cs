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
            // Runs from the constructor as async void, so the page can appear before Source is set
            // and any failure only reaches the console.
            var vCurToken = await Gbl.GetCurToken();
            // The token is Base64-encoded so it can sit in a single URL path segment; standard
            // Base64 may still contain '/' or '+', which would split or alter the path.
            var vTokenConvert = Convert.ToBase64String(Encoding.UTF8.GetBytes(vCurToken));

            var vUrl = AppConfigModel.UrlWeb + @"/" + vTokenConvert;
            WebViewXityKav.Source = vUrl;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private async void GoBack(object sender, EventArgs args)
    {
        try
        {
            var vAudioManager = AudioManager.Current;
            // A new player is created from the packaged sound on every tap; the click plays before
            // navigation, and any error skips navigation too.
            var vClickPlayer = vAudioManager.CreatePlayer(
                await FileSystem.OpenAppPackageFileAsync("click_typewriter.wav")
            );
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
            var vClickPlayer = vAudioManager.CreatePlayer(
                await FileSystem.OpenAppPackageFileAsync("click_typewriter.wav")
            );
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
            var vClickPlayer = vAudioManager.CreatePlayer(
                await FileSystem.OpenAppPackageFileAsync("click_typewriter.wav")
            );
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
