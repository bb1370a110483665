using CommunityToolkit.Maui.Views;
using Obtevan.AppModel;
using Obtevan.AppServices;
using Obtevan.AppViews;

namespace Obtevan;

public partial class ServicePage : ContentPage
{
    public ServicePage()
    {
        InitializeComponent();
        // The socket and the meter raise their events from their own threads
        SocketTcp.GotTripData += TripChanged;
        SocketTcp.StatusChanged += TripChanged;
        TaxiMeter.GotLap += TripChanged;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ShowTrip();
    }

    private void TripChanged(object sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(ShowTrip);
    }

    private void ShowTrip()
    {
        try
        {
            var trip = SocketTcp.Trip;
            string status = SocketTcp.Status;
            lblTrip.Text = trip.Props.id > 0 ? trip.Props.id.ToString() : trip.Props.idInDriver;
            lblStatus.Text = status;
            lblDistance.Text = trip.FactDistance.ToString(Gbl.FmtKmMin) + " " + trip.MileKm;
            lblTime.Text = trip.Props.FactMin.ToString(Gbl.FmtKmMin) + " Min.";
            lblPrice.Text = "$ " + trip.Props.PriceTotal.ToString(Gbl.FmtPrice);
            btnNext.Text = status switch
            {
                AppStatusEnum.WAITING => "TAXIMETER / TAXIMETRO",
                AppStatusEnum.ONPICKUP => "ARRIVED / EN FRENTE",
                AppStatusEnum.ONFRONT => "START / INICIAR",
                AppStatusEnum.ONROAD => "END / TERMINAR",
                AppStatusEnum.ONDONE => "FINISH / FINALIZAR",
                _ => "---"
            };
            btnCancel.IsVisible = trip.Props.id > 0 && (status == AppStatusEnum.ONPICKUP || status == AppStatusEnum.ONFRONT);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ServicePage.ShowTrip:" + ex.Message);
        }
    }

    /// <summary>
    /// Moves the trip to its next step; from WAITING a street trip starts with the meter.
    /// </summary>
    private async void NextClicked(object sender, EventArgs args)
    {
        try
        {
            switch (SocketTcp.Status)
            {
                case AppStatusEnum.ONPICKUP:
                    await SocketTcp.SetStatus(AppStatusEnum.ONFRONT);
                    break;
                case AppStatusEnum.ONFRONT:
                case AppStatusEnum.WAITING:
                    TaxiMeter.Set(await Geolocation.GetLastKnownLocationAsync());
                    TaxiMeter.Start();
                    // Start saves the trip first (a street trip gets its idInDriver there), so ONROAD
                    // waits for the meter to run and lands on that trip
                    await WaitMeter(true);
                    if (TaxiMeter.IsRunning) await SocketTcp.SetStatus(AppStatusEnum.ONROAD);
                    break;
                case AppStatusEnum.ONROAD:
                    TaxiMeter.Stop();
                    // The meter's last lap would overwrite the final price
                    await WaitMeter(false);
                    await SocketTcp.Trip.CalcPriceAsync(true);
                    await SocketTcp.SetStatus(AppStatusEnum.ONDONE);
                    break;
                case AppStatusEnum.ONDONE:
                    if ((bool)await this.ShowPopupAsync(new ConfirmPopup("¿Finalizar el servicio? / Finish the trip?")))
                        SocketTcp.SendFinish();
                    break;
            }
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ServicePage.NextClicked:" + ex.Message);
        }
    }

    /// <summary>
    /// Cancels a dispatched trip with one of the office's reasons; the driver waits again.
    /// </summary>
    private async void CancelClicked(object sender, EventArgs args)
    {
        try
        {
            if (!(bool)await this.ShowPopupAsync(new ConfirmPopup("¿Cancelar el servicio? / Cancel the trip?")))
                return;
            var reasons = Gbl.TripCancelTypes.Select(t => new AppItemIdTextModel { Id = t.Id, Text = t.Name }).ToList();
            if (await this.ShowPopupAsync(new SelectionItemPopup("Motivo / Reason", reasons)) is not AppItemIdTextModel reason)
                return;
            await SocketTcp.SetStatus(AppStatusEnum.CANCEL, reason.Id.ToString());
            // Stored as cancelled, so that the next start does not offer it again
            await SocketTcp.Trip.Save();
            await SocketTcp.SetStatus(AppStatusEnum.WAITING);
        }
        catch (Exception ex)
        {
            Gbl.LogErrorHttp("ServicePage.CancelClicked:" + ex.Message);
        }
    }

    /// <summary>
    /// The meter starts and stops on its own thread, within a second or so.
    /// </summary>
    private static async Task WaitMeter(bool running)
    {
        for (int i = 0; i < 50 && TaxiMeter.IsRunning != running; i++)
            await Task.Delay(100);
    }
}
