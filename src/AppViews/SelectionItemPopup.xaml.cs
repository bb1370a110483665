/*
 * Shows a popup with a message and a picker of id/text items, and records the picked item in
 * ItemSelected. The Cancel and OK buttons first play a click sound. Cancel then closes with null.
 * OK closes with the picked item only when its Id is above zero.
 */
using CommunityToolkit.Maui.Views;
using Obtevan.AppModel;
using Plugin.Maui.Audio;

namespace Obtevan.AppViews;

public partial class SelectionItemPopup : Popup
{
    public AppItemIdTextModel ItemSelected { get; set; } = new AppItemIdTextModel();

    public SelectionItemPopup(string pMessage, List<AppItemIdTextModel> pList)
    {
        InitializeComponent();

        try
        {
            lblMessage.Text = pMessage;

            pickerList.Items.Clear();
            pickerList.ItemsSource = pList;
            // The picker shows each item's Text property.
            pickerList.ItemDisplayBinding = new Binding("Text");

        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("SelectionItemPopup.ConfirmPopup:" + ex.Message);
        }
    }

    private void OnPickerSelectedIndexChanged(object sender ,EventArgs e) 
    {

        Picker picker = (Picker)sender;
        int selectedIndex = picker.SelectedIndex;
        // An index of -1 means nothing is selected, so ItemSelected keeps its previous value.
        if (selectedIndex != -1)
        {
            ItemSelected = (AppItemIdTextModel)picker.ItemsSource[selectedIndex];
        }
    }

    private async void ActionBtnCancel(object sender, System.EventArgs e)
    {
        try
        {
            IAudioManager audioManager = AudioManager.Current;
            using var audioStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var player = audioManager.CreatePlayer(audioStream);
            // The player disposes itself only after playback ends, not when this method returns.
            player.PlaybackEnded += (sender, e) => player.Dispose();
            player.Play();

            //---Close popup without value
            Close(null);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ConfirmPopup.ActionBtnCancel:" + ex.Message);
        }
    }

    private async void ActionBtnOk(object sender, EventArgs e)
    {
        try
        {
            IAudioManager audioManager = AudioManager.Current;
            using var audioStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
            var player = audioManager.CreatePlayer(audioStream);
            player.PlaybackEnded += (sender, e) => player.Dispose();
            // Play starts before Close, so the click sound begins while the popup is closing.
            player.Play();

            //---Close popup with value
            if (ItemSelected != null && ItemSelected.Id >0) 
            {
                Close(ItemSelected);
            }
                
        }

        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ConfirmPopup.ActionBtnOk:" + ex.Message);
        }
    }
}
