/*
 * Displays the post-logout screen. Construction consumes a one-shot logout flag to show a
 * confirmation message, and the lock icon is set shortly after the page appears. A tap replaces
 * the app's root page with a new navigation stack holding the login screen.
 */
using System;
using MobileHR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace MobileHR.Views.Login
{
    public partial class LoggedOutScreen : BaseScreen
    {
        public LoggedOutScreen()
        {
            InitializeComponent();

            // The flag is cleared here, so the message shows only on the first construction after
            // a logout.
            if (Settings.RecentlyLoggedOut)
            {
                Settings.RecentlyLoggedOut = false;

                detailLabel.Text = "You have been logged out securely.";
            }
        }

        protected override async void OnAppearing()
        {
            // Each appearance waits 300 ms before setting the icon.
            await System.Threading.Tasks.Task.Delay(300);

            LockIcon.Source = "Lock";
        }

        void OpenLoginScreen(object sender, EventArgs args)
        {
            DependencyService.Get<Data.IFeedbackService>().PerformLight();
			// Assigning MainPage instead of pushing drops this screen's navigation stack.
			App.Current.MainPage = CustomNavigationPage.NewNavigationPage(new LoginScreen());
        }

        public override void OnLandscape()
        {
            On<iOS>().SetUseSafeArea(true);
        }

        public override void OnPortrait()
        {
            On<iOS>().SetUseSafeArea(true);
        }

        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Bottom padding is a quarter of the side margin; for example, a margin of 80
                // gives 80, 0, 80, 20.
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
    }
}
