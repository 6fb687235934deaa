/*
 * Error page whose retry button replaces the app's main page with what
 * CustomNavigationPage.NewNavigationPage builds around a new LoadingScreen.
 */
using System;
using Xamarin.Forms;

namespace MobileHR.Views.Main.Records.ErrorPages
{
    public partial class NoInternetConnectionPage : PatientBaseScreen
    {
        #region Constructors
        public NoInternetConnectionPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public bool IsEvtezo
        {
            get { return App.AppName == "Evtezo"; }
        }
        #endregion

        private async void Retry_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                // Xamarin.Forms requires page changes to run on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Replacing MainPage rather than pushing a page leaves no way back to this
                    // error page.
                    App.Current.MainPage =
                        CustomNavigationPage.NewNavigationPage(new LoadingScreen());
                });
            });
        }
    }
}
