/*
 * Shows a consent and privacy explanation page, by default as a modal page with a dismiss button.
 * The constructor builds the XAML layout and then fills the labels and buttons with text that
 * includes the app name. The two policy buttons clear the shared App.ShouldPushModal flag and open
 * a web page in the system browser, falling back to the launcher if that fails. OnAppearing sets
 * the flag back to true each time the page appears. The orientation overrides adjust the padding
 * of contentStack.
 */
using MobileHR.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Drawing;
using Xamarin.Essentials;

namespace MobileHR
{
    public partial class ConsentInformationScreen : BaseScreen, IModalPage
    {
        public string AppName => App.AppName;
        public ConsentInformationScreen(bool openAsModal = true)
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            // The property initializer has already set ShowDismissButton to true, so this leaves
            // it equal to openAsModal.
            ShowDismissButton &= openAsModal;
            InitializeComponent();
            // Must follow InitializeComponent, because the labels and buttons it writes to are
            // created there.
            setText();
        }
        const string PRIVACY_POLICY_URI = "https://www.mhr-viewer.example/privacy.html";
        const string SECURITY_POLICY_URI = "https://www.mhr-viewer.example/security.html";

        public bool ShowDismissButton { get; set; } = true;
        public string DismissText { get; set; } = "Close";
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.ShouldPushModal = true;
        }

        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            Dismiss();
        }
        private async void PrivacyButton_Clicked(object sender, EventArgs e)
        {
            App.ShouldPushModal = false;
            var uri = new Uri(PRIVACY_POLICY_URI);
            // Browser.OpenAsync returns false if the page could not be opened, and only then does
            // the Launcher fallback run. The toolbar color comes from the app's NavBarColor
            // resource.
            if (!await Browser.OpenAsync(uri,
            new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Xamarin.Forms.Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Xamarin.Forms.Color.White,
                TitleMode = BrowserTitleMode.Show,
            }))
                await Launcher.OpenAsync(new Uri(PRIVACY_POLICY_URI));
        }
        private async void SecurityButton_Clicked(object sender, EventArgs e)
        {
            App.ShouldPushModal = false;
            var uri = new Uri(SECURITY_POLICY_URI);
            // Same flow as the privacy button, but for the security policy address.
            if (!await Browser.OpenAsync(uri,
            new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Xamarin.Forms.Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Xamarin.Forms.Color.White,
                TitleMode = BrowserTitleMode.Show,
            }))
                await Launcher.OpenAsync(new Uri(SECURITY_POLICY_URI));
        }
        /// <summary>
        /// Builds each question and answer from App.AppName at run time, so the text follows
        /// whatever name the app reports.
        /// </summary>
        void setText()
        {
            Label2.Text = $"Why does {App.AppName} want access to My Health Record?";
            Label3.Text = $"{App.AppName} needs access to My Health Record to retrieve and display your health information.";
            Label4.Text = $"What health information will {App.AppName} download from the My Health Record?";
            Label5.Text = $"{App.AppName} downloads your list of medications, allergies, Medicare benefit items, personal information, and documents from the My Health Record.";
            Label6.Text = $"What health information will {App.AppName} send to the My Health Record?";
            Label7.Text = $"Currently no information will be sent by {App.AppName} to the My Health Record.";
            Label8.Text = $"Will {App.AppName} share my health information?";
            Label9.Text = $"{App.AppName} will not share any of your health information.";
            Label10.Text = $"Is {App.AppName} compliant with Australian privacy laws?";
            Label11.Text = $"Yes, view the {App.AppName} privacy policy for more information.";
            PrivacyButton.Text = $"View the {App.AppName} privacy policy";
            SecurityButton.Text = $"View the {App.AppName} security policy";
        }

        public void Dismiss()
        {
            // The pop is queued on the UI thread. It removes whichever modal page is on top of the
            // navigation stack.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
            });
        }
        public override void OnLandscape()
        {

            // Pads both sides by the iOS safe-area left inset and the bottom by the bottom inset.
            // This keeps content inside the safe area in landscape.
            var safeInset = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            contentStack.Padding = new Thickness(safeInset.Left, 0, safeInset.Left, safeInset.Bottom);
        }

        public override void OnPortrait()
        {
            // Portrait removes all padding, undoing the landscape insets.
            contentStack.Padding = new Thickness(0);
        }

        public override void OnLandscapeLargeScreen()
        {
            // On phones this leaves the padding unchanged. Tablets and desktops get side margins,
            // and a bottom margin one quarter of that size.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentStack.Padding =
                    new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            // Same padding as the landscape large-screen case, so rotating a tablet keeps the
            // layout stable.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                contentStack.Padding =
                    new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
    }
}
