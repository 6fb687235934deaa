/*
 * Modal page that shows the app name and a dismiss button, opens two policy web pages from its
 * buttons, and pads its content stack according to orientation and screen size. Each policy
 * handler clears App.ShouldPushModal, opens its page in the system-preferred browser styled with
 * the app's dark theme colours, and hands the same address to the platform launcher if the browser
 * call returns false. The four orientation overrides of BaseScreen each overwrite
 * contentStack.Padding, so the last one that assigns it sets the layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using System;
using MobileHR.Model;

namespace MobileHR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINQuestionScreen : BaseScreen, IModalPage
    {
        const string PRIVACY_POLICY_URI = "https://www.policy-site.example/privacy.html";
        const string SECURITY_POLICY_URI = "https://www.policy-site.example/security.html";

        public PINQuestionScreen()
        {
            InitializeComponent();
        }


		#region Property

		public string AppName => App.AppName;
        public bool ShowDismissButton { get; set; } = true;
        public string DismissText { get; set; } = "Close";

        #endregion


        #region Event

        public void Dismiss()
        {
            // Marshals to the UI thread so Dismiss can be called from any thread; PopModalAsync is
            // not awaited, so Dismiss returns before the page is removed.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
            });
        }

        private async void PrivacyButton_Clicked(object sender, EventArgs e)
        {
            // Cleared before the browser is shown; how the flag is used is up to App.
            App.ShouldPushModal = false;

            var uri = new Uri(PRIVACY_POLICY_URI);

            var browserLaunchOptions = new BrowserLaunchOptions
            {
                LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundColor"],
                PreferredControlColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkPrimaryTextColor"],
                TitleMode = BrowserTitleMode.Show,
            };

            // A false result means the browser could not open the page, so the launcher gets the
            // same address.
            if (await Browser.OpenAsync(uri, browserLaunchOptions) == false)
            {
                await Launcher.OpenAsync(new Uri(PRIVACY_POLICY_URI));
            }
        }

        /// <summary>
        /// Mirrors the privacy handler for the security policy page.
        /// </summary>
        private async void SecurityButton_Clicked(object sender, EventArgs e)
        {
            App.ShouldPushModal = false;

            var uri = new Uri(SECURITY_POLICY_URI);

            var browserLaunchOptions = new BrowserLaunchOptions
            {
                LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundColor"],
                PreferredControlColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkPrimaryTextColor"],
                TitleMode = BrowserTitleMode.Show,
            };

            if (await Browser.OpenAsync(uri, browserLaunchOptions) == false)
            {
                await Launcher.OpenAsync(new Uri(SECURITY_POLICY_URI));
            }
        }

        public override void OnLandscape()
        {
            var insets = On<iOS>().SafeAreaInsets();
            // The left inset is used for both sides to keep the content centred, e.g. Left 44 and
            // Bottom 21 give padding (44, 0, 44, 21).
            contentStack.Padding = new Thickness(insets.Left, 0, insets.Left, insets.Bottom);
        }

        public override void OnPortrait()
        {
            contentStack.Padding = new Thickness(0);
        }

        public override void OnLandscapeLargeScreen()
        {
            // On phones nothing is assigned, so the previous padding stays.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // The bottom is a quarter of the side margin, e.g. a margin of 80 gives (80, 0,
                // 80, 20).
                contentStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        #endregion
    }
}
