using MobileHR.Core;
using MobileHR.Data;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class RecordDashboardScreen : PatientBaseScreen
    {
        public RecordDashboardScreen()
        {
            InitComponent();
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                SetUpPatientDetails();
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than rethrown.
                LogException(e);
            }
        }

        private async void GoToAppointmentsAsync(object sender, EventArgs args)
        {
            // Open and provide the online booking url
            try
            {
                // Cleared before the browser opens so that returning from it does not push a modal
                // screen.
                App.ShouldPushModal = false;

                var uri = new Uri("https://imaging-bookings.example/patients/appointments/");
                // SystemPreferred opens an in-app browser where the platform supports one, with
                // the toolbar taking the app's NavBarColor resource; a missing key throws and is
                // logged below.
                var openBrowser = await Browser.OpenAsync(uri, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                    PreferredControlColor = Color.White,
                    TitleMode = BrowserTitleMode.Show
                });

                // workaround to launch with Device browser instead
                if (!openBrowser)
                {
                    await Launcher.OpenAsync(new Uri("https://imaging-bookings.example/patients/appointments/"));
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }
    }
}
