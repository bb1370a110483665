using Microsoft.Maui.Controls;
using System;

namespace Obtevan
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Creates lblVersion and lblTime, which the block below sets.
            InitializeComponent();

            try
            {
                // Set version info
                lblVersion.Text = "V.2025.03.10.1";

                // Set copyright year
                lblTime.Text = "© " + DateTime.Now.Year;
            }
            catch (System.Exception)
            {
                // Ignore
            }
        }
    }
}
