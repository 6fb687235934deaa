/*
 * Implements a sign-in screen that checks two entry fields and, when the device is online,
 * compares them with fixed constants. A match pushes a completion screen; a mismatch, an empty
 * field or no internet shows an alert. IsBusy is set on entry and cleared on every exit path. The
 * two large-screen overrides pad the content on tablets and desktops.
 */
using System;
using System.Threading.Tasks;
using MobileHR.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileHR.Views
{
    public partial class MyGovSignInDemoScreen : BaseScreen
    {
        /// <summary>
        /// Both constants are matched by exact, case-sensitive string equality, so "ab123456"
        /// fails.
        /// </summary>
        internal const string TestUsername = "AB123456";
        internal const string TestPassword = "<test-password>";

        public MyGovSignInDemoScreen()
        {
            InitializeComponent();
        }

        private async void CheckAuthenticationDetails(object sender, EventArgs args)
        {
            IsBusy = true;

            // Null and empty text both fail this check, but whitespace-only text passes it.
            if (string.IsNullOrEmpty(usernameEntry.Text))
            {
                await Task.Delay(500);
                await DisplayAlert("Enter a username", "Please enter a username", "OK");
                IsBusy = false;
                return;
            }

            if (string.IsNullOrEmpty(passwordEntry.Text))
            {
                await Task.Delay(500);
                await DisplayAlert("Enter a password", "Please enter a password", "OK");
                IsBusy = false;
                return;
            }

            // Connectivity is checked only after both fields are non-empty.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (usernameEntry.Text == TestUsername && passwordEntry.Text == TestPassword)
                {
                    // The same 1500 ms wait comes before both success and failure.
                    await Task.Delay(1500);
                    await Navigation.PushAsync(new AuthorizationCompleteScreen());
                }
                else
                {
                    await Task.Delay(1500);
                    await DisplayAlert("Please try again", "The username or password entered was incorrect.", "OK");
                }
            }
            else
            {
                await DisplayAlert("No Internet Connection", "Please try reconnecting to the internet", "OK");
            }

            // This also runs after a successful push, once PushAsync completes.
            IsBusy = false;
        }

        #region Responsive UI
        public override void OnLandscapeLargeScreen()
        {
            // Phones are left unchanged, so they keep whatever padding they already have.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }
        #endregion
    }
}
