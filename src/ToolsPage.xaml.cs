/*
 * Page of maintenance tools whose button handler runs SQLiteHelper.CleanDBData, then shows a
 * confirmation alert, and passes any exception message to Gbl.LogErrorHttp.
 */
using Android.Content;
using Obtevan.AppData;
using Obtevan.AppModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Plugin.Maui.Audio;

namespace Obtevan;

public partial class ToolsPage : ContentPage
{
    /// <summary>
    /// One helper instance is created with the page and reused by every cleanup tap.
    /// </summary>
    private SQLiteHelper sqlite = new SQLiteHelper();

    public ToolsPage()
    {
        InitializeComponent();
    }

    private async void CleanDBClicked(object sender, EventArgs args)
    {
        try
        {
            // The alert is shown only after CleanDBData returns; CleanDBData logs its own errors.
            sqlite.CleanDBData();
            await DisplayAlert("Obtevan", "Listo...", "OK");
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ToolsPage.CleanDBClicked:" + ex.Message);
        }
    }
}
