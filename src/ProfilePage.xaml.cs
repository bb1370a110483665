/*
 * Shows the current driver's photo and account details from Gbl.User each time the page appears,
 * and logs any error through Gbl.LogErrorHttp instead of showing it.
 */
using Obtevan.AppModel;
using Obtevan.AppData;

namespace Obtevan;

public partial class ProfilePage : ContentPage
{
    /// <summary>
    /// Built once when the page is created, so it uses the user Id current at that moment.
    /// </summary>
    string imgUrl = $"{AppConfigModel.UrlPhotosDrivers}{Gbl.User.Id}.jpg";
    SQLiteHelper sqlite = new SQLiteHelper();

    public ProfilePage()
	{
		InitializeComponent();
	}
    //Load user profile every time the page is displayed
    //Sacar datos de el usuario actual
    protected override void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // LoadUser catches and logs its own errors inside its body.
            LoadUser();
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ProfilePage.LoadUser:" + ex.Message);
        }
    }
    public async void LoadUser()
    {
        try
        {
            // With caching off, a photo replaced at the same URL is fetched again on each
            // appearance.
            UriImageSource im = new UriImageSource
            {
                Uri = new Uri(imgUrl),
                CachingEnabled=false
               
            };
            ImgUserFace.Source = im;
            lblNumber.Text = $"Driver # {Gbl.User.Id}";
            lblCC.Text = $"{Gbl.User.IDType}: {Gbl.User.IDNumber}";
            lblName.Text = Gbl.User.Name;
            lblAddress.Text = Gbl.User.Address1;
            lblPhone.Text = Gbl.User.Phone1;
            lblEmail.Text = Gbl.User.Email;
            await Task.Run(() => true);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ProfilePage.LoadUser:" + ex.Message);
        }
    }

}
