/*
 * Handles the sign-in page. A radio button choice picks the server through MauiProgram.SetServer.
 * The sign-in button copies the typed email and password into Gbl.User, reads the user from the
 * server and saves it. The forgot button asks the server to reset the password when the email is
 * valid. Both buttons disable themselves while working, play a click sound first, and log errors
 * through Gbl.LogErrorHttp instead of showing them.
 */
using System;
using Obtevan.AppModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Obtevan
{
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selecciona un servidor con base en el evento Office seleccionado
        /// </summary>
        private void OnOfficeRadioButtonCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                RadioButton radioButton = (RadioButton)sender;
                if (radioButton is not null && radioButton.Value is not null)
                {
                    // The radio button Value holds the server index as text, so "1" selects server
                    // 1. Negative values are ignored, and non-numeric text throws and is logged by
                    // the catch.
                    int idx = int.Parse(radioButton.Value.ToString());
                    if (idx >= 0)
                    {
                        MauiProgram.SetServer(idx);
                    }
                }
            }
            catch (Exception ex)
            {
                Gbl.LogErrorHttp("Login.OnOfficeRadioButtonCheckedChanged:" + ex.Message);
            }
        }

        /// <summary>
        /// Valida un usuario y clave
        /// </summary>
        private async void SiginClicked(object sender, EventArgs args)
        {
            string resp = "";
            try
            {
                btnStart.IsEnabled = false;

                var audio = Plugin.Maui.Audio.AudioManager.Current;
                using var soundStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
                var playertyping = audio.CreatePlayer(soundStream);
                // The player disposes itself when playback finishes, because the method keeps no
                // reference to it.
                playertyping.PlaybackEnded += (sender, e) => playertyping.Dispose();
                playertyping.Play();

                Gbl.User.Email = txtEmail.Text.Trim();
                Gbl.User.Password = txtPw.Text.Trim();

                // ReadFromServer works from the email and password set just above, so those
                // assignments must come first.
                await Gbl.UserData.ReadFromServer();

                if (Gbl.User == null)
                {
                    resp = "Usuario o clave incorrecto.";
                    return;
                }

                if (Gbl.User.Id <= 0)
                {
                    resp = "No se encontraron datos en el servidor.";
                    return;
                }

                resp = await Gbl.UserData.Save(Gbl.User);
                // A numeric response from Save counts as success and is replaced by a welcome
                // message. Any other text stays in resp unchanged.
                if (Microsoft.VisualBasic.Information.IsNumeric(resp))
                {
                    resp = "Welcome, " + Gbl.User.Name;
                }
            }
            catch (Exception ex)
            {
                Gbl.LogErrorHttp("Login.SiginClicked:" + ex.Message);
            }
            finally
            {
                btnStart.IsEnabled = true;
                // This also runs after the early returns above. The alert and navigation to
                // MainPage happen only for a user with a positive Id, so a failed attempt stays on
                // this page without a message.
                if (Gbl.User?.Id > 0)
                {
                    await DisplayAlert("Obtevan", resp, "OK");
                    await Shell.Current.GoToAsync("//MainPage");
                }
            }
        }

        /// <summary>
        /// Click button
        /// </summary>
        private async void ForgetClicked(object sender, EventArgs args)
        {
            try
            {
                btnForget.IsEnabled = false;

                var audio = Plugin.Maui.Audio.AudioManager.Current;
                using var soundStream = await FileSystem.OpenAppPackageFileAsync(ButtonsSoundsEnum.Click);
                var playertyping = audio.CreatePlayer(soundStream);
                playertyping.PlaybackEnded += (sender, e) => playertyping.Dispose();
                playertyping.Play();

                Gbl.User.Email = txtEmail.Text.Trim();
                // A fixed password is set before the reset request goes to the server.
                Gbl.User.Password = "123581321";

                if (Gbl.IsValidEmail(Gbl.User.Email))
                {
                    await Gbl.UserData.ResetPwFromServer();
                    await DisplayAlert("Obtevan", "De 1 a 5 minutos recibira su clave por este mismo correo.", "OK");
                }
                else
                {
                    await DisplayAlert("Obtevan", "Debe escribir una dirección de correo valida.", "OK");
                }
            }
            catch (Exception ex)
            {
                Gbl.LogErrorHttp("Login.ForgetClicked:" + ex.Message);
            }
            // This sits after the try/catch so the button is enabled again even when an exception
            // was caught.
            btnForget.IsEnabled = true;
        }
    }
}
