/*
 * Shows a popup with a caller-supplied message and returns true for OK or false for Cancel as the
 * popup result. Each button plays the same packaged click sound and then closes the popup.
 * Exceptions in the constructor or handlers are logged through AppModel.Gbl.LogErrorHttp, prefixed
 * with the method name, and are not rethrown.
 */
namespace Obtevan.AppViews;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;


using System.Runtime.CompilerServices;
using System.Timers;
using System.Web;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

using Plugin.Maui.Audio;

public partial class ConfirmPopup : Popup
{
    public ConfirmPopup(string pMessage)
    {
        InitializeComponent();
        try
        {
            lblMessage.Text = pMessage;
        }
        catch (Exception ex)
        {
            AppModel.Gbl.LogErrorHttp("ConfirmPopup.ConfirmPopup:" + ex.Message);
        }
    }  
 
    /// <summary>
    /// Being an async void event handler, it has no caller to observe exceptions, so the try block
    /// logs them instead of letting them escape.
    /// </summary>
    private async void ActionBtnCancel(Object sender, EventArgs e)
    {
        try
        {
            IAudioManager audioManager = AudioManager.Current;
            Stream audioStream = await FileSystem.Current.OpenAppPackageFileAsync(AppModel.ButtonsSoundsEnum.Click);
            var player = audioManager.CreatePlayer(audioStream);
            audioStream.Dispose();
            // The player disposes itself when playback ends, so Close runs without waiting for the
            // sound to finish.
            player.PlaybackEnded += (sender, e) => player.Dispose();
            player.Play();
            // Close(false) hands false back to whatever awaits this popup's result.
            Close(false);
        }
        catch (Exception ex)
        {
            AppModel.Gbl.LogErrorHttp("ConfirmPopup.ActionBtnCancel:" + ex.Message);
        }
    }

    private async void ActionBtnOk(Object sender, EventArgs e)
    {
        try
        {
            IAudioManager audioManager = AudioManager.Current;
            Stream audioStream = await FileSystem.Current.OpenAppPackageFileAsync(AppModel.ButtonsSoundsEnum.Click);
            var player = audioManager.CreatePlayer(audioStream);
            audioStream.Dispose();
            player.PlaybackEnded += (sender, e) => player.Dispose();
            player.Play();
            // Same sequence as Cancel, except the popup result is true.
            Close(true);
        }
        catch (Exception ex)
        {
            AppModel.Gbl.LogErrorHttp("ConfirmPopup.ActionBtnOk:" + ex.Message);
        }
    }
}
