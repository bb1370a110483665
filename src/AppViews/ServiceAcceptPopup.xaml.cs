/*
 * Shows a trip offer with its id, price, short addresses and pickup distance and time, then runs a
 * 15-second countdown on the OK button with a chime at 15, 10 and 5. Tapping accept sets a flag
 * that the countdown checks each second. The popup then closes with true when accepted, or false
 * when time runs out. Errors in each step are swallowed.
 */
using Obtevan.AppModel;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.Audio;

namespace Obtevan.AppViews;

[XamlCompilation(XamlCompilationOptions.Compile)]

public partial class ServiceAcceptPopup : Popup
{
    /// <summary>
    /// Set only by AcceptClicked; checked once per countdown tick and passed as the popup's result.
    /// </summary>
    bool sw;
    long tripId;
    public ServiceAcceptPopup(long TripId, decimal TripCost, string TripAddStart, string TripAddEnd, int PickDist, decimal PickTime)
    {
        InitializeComponent();
        try
        {
            // format
            string pickDist = "";
            string pickTime = "";
            PickTime = Math.Round(PickTime, 1);
            if (Gbl.FeeParams.FmtMileKm)
            {
                // Metres to kilometres, one decimal: 2500 becomes "2.5Km.".
                decimal distance = Math.Round((decimal)PickDist / 1000, 1);
                pickDist = $"{distance}Km.";
            }
            else
            {
                // Metres to miles using 1609 m per mile: 2500 gives about 1.55, shown as "1.6Ml.".
                decimal distance = Math.Round((decimal)PickDist / 1609, 1);
                pickDist = $"{distance}Ml.";
            }
            pickTime = $"{PickTime}Min.";
            tripId = TripId;
            lblServiceId.Text = $"{tripId}";
            lblPrice.Text = "$ " + TripCost.ToString(Gbl.FmtPrice);
            lblAddStart.Text = Gbl.FixAddressShort(TripAddStart);
            lblAddEnd.Text = Gbl.FixAddressShort(TripAddEnd);
            lblPickStat.Text = pickDist + " - " + pickTime;
            // Not awaited, so the constructor returns while the countdown runs.
            CountDownAsync();
        }
        catch (Exception) { }
    }
    private async void CountDownAsync()
    {
        try
        {
            // Sixteen ticks from 15 to 0, each followed by a one-second delay, so an unanswered
            // offer closes after about 16 seconds.
            for (int i = 15; i >= 0; i--)
            {
                if (sw) break;
                // "0#" pads to two digits, so 5 shows as "05".
                btnCounter.Text = "OK (" + i.ToString("0#") + ")";
                switch (i)
                {
                    // A new player opens the chime file each time, at 15, 10 and 5, and is released
                    // when the chime has played.
                    case 5:
                    case 10:
                    case 15:
                        using (var chime = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.NotiService))
                        {
                            var player = AudioManager.Current.CreatePlayer(chime);
                            player.PlaybackEnded += (sender, e) => player.Dispose();
                            player.Play();
                        }
                        break;
                    default:
                        break;
                }
                await Task.Delay(1000);   // sec
            }
            // Reached either by the break after acceptance (true) or by the end of the countdown
            // (false).
            Close(sw);
        }
        catch (Exception) { }
    }
    private void AcceptClicked(object sender, EventArgs e)
    {
        try
        {
            // Logging is not awaited, so the flag is set straight away.
            LogAccepted();
            sw = true;
        }
        catch (Exception) { }
    }
    private async void LogAccepted()
    {
        try
        {
            await Task.Run(() =>
            {
                Console.WriteLine("Accepted...");
            });
        }
        catch (Exception) { }
    }
}
