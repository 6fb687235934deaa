/*
 * A modal page that offers a full reset of the app's stored data and settings after the user
 * confirms, and links to a security policy page. OnAppearing and SecurityButton_Clicked share
 * App.ShouldPushModal, setting and clearing it around a trip out to the browser. The orientation
 * overrides adjust safe-area and padding for each layout.
 */
using System;
using MobileHR.Data;
using MobileHR.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace MobileHR.Views
{
    public partial class ForgotPINScreen : BaseScreen, IModalPage
    {
        /// <summary>
        /// Inserted into the reset confirmation message.
        /// </summary>
        public string AppName => App.AppName;

        public bool ShowDismissButton { get; set; } = true;

        public string DismissText { get; set; } = "Close";

        private const string PRIVACY_POLICY_URI  = "https://www.records-app.example/privacy.html";
        private const string SECURITY_POLICY_URI = "https://www.records-app.example/security.html";

        public ForgotPINScreen()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set again on every appearance, because SecurityButton_Clicked clears it before
            // leaving for the browser.
            App.ShouldPushModal = true;
        }

        public void Dismiss()
        {
            // Pops on the UI thread so Dismiss can be called from any thread; the pop task is not
            // awaited.
            Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync());
        }

        public async void ClearAllData(object sender, EventArgs args)
        {
            await DependencyService.Get<IFeedbackService>().PerformWarning();
            // DisplayAlert returns true only for "Yes, Reset"; Cancel leaves all data untouched.
            if (await DisplayAlert("Reset all content and settings?", $"Are you sure you want to reset everything? You will need to re-authorise {AppName} to have access to your My Health Record.", "Yes, Reset", "Cancel"))
            {
                // Set before ResetProfile builds the new WelcomeScreen, so the flag is already in
                // place when that page is created.
                App.IsDoingOnBoarding = true;
                ResetProfile();
                await DependencyService.Get<IFeedbackService>().PerformLight();
            }
        }

        async void SecurityButton_Clicked(object sender, EventArgs e)
        {
            App.ShouldPushModal = false;

            // Tries the in-app system browser, tinted with the NavBarColor resource; if that
            // reports failure, Launcher hands the URI to the operating system instead.
            bool launched = await Browser.OpenAsync(new Uri(SECURITY_POLICY_URI), new BrowserLaunchOptions() { 
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show
            });
            if (!launched)
                await Launcher.OpenAsync(new Uri(SECURITY_POLICY_URI));
        }

        private void ResetProfile()
        {
            // Cancels decryption before secure storage is cleared, then resets settings and
            // reapplies the theme. Replacing MainPage discards this modal and the old navigation
            // stack, leaving WelcomeScreen at the root.
            App.manager.CancelDecryption();
            App.manager.ClearSecureStorage();
            Settings.Reset();
            App.SetTheme();
            Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new WelcomeScreen());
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
            base.OnLandscapeLargeScreen();
            // The bottom padding is a quarter of the side margin, so a margin of 40 gives 40, 0,
            // 40, 10.
            contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        public override void OnPortraitLargeScreen()
        {
            base.OnPortraitLargeScreen();
            contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }
    }
}
