/*
 * Screen where the user switches biometric login on or off and reads text explaining what
 * enrolment exposes. Building the screen fills the explanatory labels and writes the device's
 * biometric type and an asked-about-biometrics flag to Settings. Switching off happens in place:
 * it gives haptic feedback, clears Settings.BiometricsIsEnrolled and notifies bindings. Switching
 * on opens a separate login screen modally. After any change the settings tablet screen, when it
 * is the page currently shown, is told to refresh so both views match Settings. The orientation
 * overrides only change the padding of containingView.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BiometricEnrolmentScreen : BaseScreen
    {
        public bool iPhoneXVertical { get; set; }
        /// <summary>
        /// The platform IEnvironment service is queried on every read, so each text property and
        /// SetText makes its own call rather than sharing a cached value.
        /// </summary>
        public String BiometricAuthType { get => DependencyService.Get<MobileHR.Data.IEnvironment>().BiometricAuthType(); }
        public String BiometricAuthTypeMethod;
        /// <summary>
        /// This property has only a getter, so bindings see a new value only when OnPropertyChanged
        /// is raised for its name, as OnAppearing and ActivateButton_Clicked do.
        /// </summary>
        public bool BiometricSwitchToggled { get => Settings.BiometricsIsEnrolled; }
        public string LoginWithText { get => $"Login to {App.AppName} with {BiometricAuthType}"; }
        public string InfoText { get => $"When enabled, you will be able to unlock {App.AppName} using {BiometricAuthType}. You will still be able to login with your PIN."; }
        public double FrameCornerRadius { get => 8; }

        public BiometricEnrolmentScreen()
        {
            InitializeComponent();

            SetText();

            // This runs once per construction, so the stored type matches the current device
            // whenever this screen is built.
            Settings.BiometricAuthType = BiometricAuthType;
            Settings.AskedBiometricLogin = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Enrolment may have changed while this page was covered, so the switch is re-read
            // from Settings on every appearance.
            OnPropertyChanged(nameof(BiometricSwitchToggled));

            if (Xamarin.Forms.Application.Current.MainPage is MobileHR.Views.Navigation.NavigationManager navigationManager)
            {
                // The settings tablet screen is refreshed only when it is the page currently shown
                // in the master pane's navigation stack.
                var currentPage = (navigationManager.Master as NavigationPage).CurrentPage;
                if (currentPage is SettingsTabletScreen) (currentPage as SettingsTabletScreen).UpdateValues();
            }
        }

        async void ActivateButton_Clicked(object sender, System.EventArgs e)
        {
            // When already enrolled, biometrics is turned off at once. Otherwise enrolment is
            // handed to BiometricEnrolmentLoginScreen, which is pushed modally inside its own
            // navigation page.
            if (Settings.BiometricsIsEnrolled)
            {
                await DependencyService.Get<Data.IFeedbackService>().PerformLight();

                Settings.BiometricsIsEnrolled = false;
                OnPropertyChanged(nameof(BiometricSwitchToggled));

                if (Xamarin.Forms.Application.Current.MainPage is MobileHR.Views.Navigation.NavigationManager navigationManager)
                {
                    var currentPage = (navigationManager.Master as NavigationPage).CurrentPage;
                    if (currentPage is SettingsTabletScreen) (currentPage as SettingsTabletScreen).UpdateValues();
                }
            }
            else
            {
                await SingleRunAsync(async () =>
                {
                    await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new BiometricEnrolmentLoginScreen()));
                });
            }
        }

        const string APPLE_HELP_URL = @"https://support.apple.com/en-au/HT204587";
        const string GOOGLE_HELP_URL = @"https://support.google.com/nexus/answer/6300638?hl=en";

        async void BiometricInformation_Clicked(object sender, System.EventArgs e)
        {
            // Every platform other than iOS gets the Android help page.
            string Url = Device.RuntimePlatform == Device.iOS ? APPLE_HELP_URL : GOOGLE_HELP_URL;
            Uri uri = new Uri(Url);

            var options = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Xamarin.Forms.Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show
            };

            // When the browser reports it could not open the page, the same address is passed to
            // the system launcher instead.
            if (!await Browser.OpenAsync(uri, options))
            {
                await Launcher.OpenAsync(new Uri(Url));
            }
        }

        void SetText()
        {
            // For example, a reported type of "Face ID" gives "face", and any other value gives
            // "fingerprint". The sentences below also pluralise it, for example as "fingerprints".
            BiometricAuthTypeMethod = BiometricAuthType == "Face ID" ? "face" : "fingerprint";
            SecurityText.Text = $"Anyone who knows your device passcode or who has a {BiometricAuthTypeMethod} registered to your device will be able to login to your {App.AppName} and see your My Health Record information. You should review who has access to your device and remove any registered {BiometricAuthTypeMethod}s from your device that are not yours. You will be responsible for any access made to the My Health Record system when logged in.";
            // Both platform spans are always filled; this method does not choose which one is
            // shown.
            AppleSpan.Text = $"The {BiometricAuthType} login features are provided and operated by Apple. {App.AppName} does not have access to your {BiometricAuthTypeMethod} data. For information about how Apple stores and protects {BiometricAuthTypeMethod} data, please see ";
            GoogleSpan.Text = $"The {BiometricAuthType} login features are provided and operated by Google. {App.AppName} does not have access to your {BiometricAuthTypeMethod} data. For information about how Google stores and protects {BiometricAuthTypeMethod} data, please see ";
        }

        #region Orientation

        #region Default
        public override void OnLandscape()
        {
            // The left inset is used for both sides, so the padding is symmetric even if the two
            // insets differ. The top padding stays 0.
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            containingView.Padding = new Thickness(safeAreaInsets.Left, 0, safeAreaInsets.Left, safeAreaInsets.Bottom);
        }

        public override void OnPortrait()
        {
            containingView.Padding = new Thickness(0);
        }
        #endregion

        #region Large Screen
        public override void OnLandscapeLargeScreen()
        {
            // Example: with a TabletHorizontalMargin of 40, the padding is 40 on the left and
            // right, 0 on top and 10 on the bottom. On phones the padding is left as it is.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                containingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                containingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
        #endregion

        #endregion
    }
}
