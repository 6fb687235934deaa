/*
 * Shows the settings modal. It binds display values computed from static App state and Settings,
 * loads a record summary the first time it is needed, and handles taps for help, terms, logout,
 * full reset and several pushed screens. Its handlers share the App flags InSettingsModal,
 * SettingsModalIsLocked and ShouldPushModal with the rest of the app. The constructor must call
 * InitializeComponent before LoadContent, because LoadRecords can write to updateItem.
 */
namespace MobileHR
{
    using MobileHR.Controls;
    using MobileHR.Data;
    using MobileHR.Data.Converter;
    using MobileHR.Data.Model;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Microsoft.AppCenter.Analytics;
	using System.Linq;
	using System.Drawing;
    using MobileHR.Model;

    public partial class SettingsModal : BaseScreen, IModalPage
    {
        private const string HELP_AND_FEEDBACK_URI = @"https://app.example/help.html";
        private const string TERMS_AND_CONDITIONS_URI = @"https://app.example/terms.html";

        /// <summary>
        /// Set only by the constructor and read once in OnAppearing. It is cleared there, so the
        /// enrolment screen is not pushed again when this page reappears after that screen is
        /// popped.
        /// </summary>
        bool ShouldOpenBiometricsPage = false;

        public string BiometricAuthType => DependencyService.Get<IEnvironment>().BiometricAuthType();
        public string BiometricEnabledString => Settings.BiometricsIsEnrolled ? "On" : "Off";

        public bool SettingsDividerShown => ShowBiometrics;
        public bool SettingsShown => ShowBiometrics;
        /// <summary>
        /// CanEnrolBiometrics is queried on every read and its reason is discarded.
        /// SettingsDividerShown and SettingsShown both mirror this value.
        /// </summary>
        public bool ShowBiometrics {
            get {
                return App.manager.CanEnrolBiometrics(out string reason);
            }
        }

        public string AccountName => App.CurrentUserProfile?.Name ?? "Account not retrieved";
        /// <summary>
        /// A null profile or a null count gives the failure text. Otherwise the count is formatted,
        /// so RecordCount 3 gives "3 records" and the failure placeholder profile gives "0
        /// records".
        /// </summary>
        public string RecordCountString {
            get {
                if (App.CurrentUserProfile?.RecordCount == null)
                {
                    return "Could not retrieve records";
                }

                return $@"{App.CurrentUserProfile?.RecordCount} records";
            }
        }

        /// <summary>
        /// The face icon is chosen only on iOS when the platform service reports exactly "Face ID".
        /// Every other case, including Android, uses the fingerprint image.
        /// </summary>
        public string BiometricIcon {
            get {
                if (Device.RuntimePlatform == Device.iOS && BiometricAuthType == "Face ID")
                {
                    return "FaceID.png";
                }

                return "Fingerprint.png";
            }
        }

        public string LogoSource => App.ShouldSetDarkMode() ? "AppLogo_Login" : "AppLogo_Color";

        public string Version => Settings.VersionString;

        public bool iPhoneXVertical { get; set; }
        public bool IsTestEnvironment => Settings.UsesTestEnvironment;
        public bool IsDemoEnvironment => Settings.UsesDemoEnvironment;
        public bool ShowDismissButton { get; set; } = true;
        public string DismissText { get; set; } = "Close";

        /// <summary>
        /// Only pageToOpen 1 requests the biometric screen on first appearance. Any other value,
        /// including the default 0, opens nothing extra.
        /// </summary>
        public SettingsModal(int pageToOpen = 0)
        {
            this.ShouldOpenBiometricsPage = pageToOpen == 1;
            this.InitializeComponent();
            LoadContent();
        }

        /// <summary>
        /// BiometricEnabledString and LogoSource are computed, not stored. Change notifications are
        /// raised on each appearance so bindings pick up changes made while another screen was on
        /// top.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            App.ShouldPushModal = true;

            this.OnPropertyChanged("BiometricEnabledString");
            App.SettingsModalIsLocked = false;
            App.InSettingsModal = true;
            this.OnPropertyChanged("LogoSource");

            if (this.ShouldOpenBiometricsPage)
            {
                this.ShouldOpenBiometricsPage = false;
                await Task.Delay(500);
                await Navigation.PushAsync(new BiometricEnrolmentScreen());
            }
        }

        /// <summary>
        /// The constructor cannot await, so this runs fire-and-forget. IsBusy stays true until
        /// LoadRecords finishes.
        /// </summary>
        private async void LoadContent()
        {
            IsBusy = true;
            await LoadRecords();
            IsBusy = false;
        }

        /// <summary>
        /// Fetches only when no profile is cached; with a cached profile it does nothing and raises
        /// no notifications. On success the name comes from the first RelatedPerson whose
        /// relationship type contains "self" in any case, and the count covers all entries. For
        /// example, three entries with one self entry give that person's name and a count of 3.
        /// </summary>
        private async Task LoadRecords()
        {
            if (App.CurrentUserProfile == null)
            {
                var response = await App.Authenticator.AuthenticatedTask(App.DataManager.GetRecordList);
                if (response.WasSuccess && response.Data != null)
                {
                    var records = BundleConverter.EntriesOfType<RelatedPerson>(response.Data);

                    App.CurrentUserProfile = new UserRecordModel()
                    {
                        Name = records.FirstOrDefault(i => ExtensionConverter.RelationshipType(i.Relationship.Extension).ToLower().Contains("self"))?.Name.FullName(),
                        RecordCount = records.Count()
                    };

                    // A null name, such as when no entry matches "self", falls back to the default
                    // user label.
                    if (string.IsNullOrEmpty(App.CurrentUserProfile.Name))
                    {
                        App.CurrentUserProfile.Name = "My Health Record User";
                    }
                }
                else
                {
                    // Failed or empty responses store a placeholder profile with count 0. That
                    // profile is cached, so later openings of this page do not retry.
                    App.CurrentUserProfile = new UserRecordModel()
                    {
                        Name = "No account linked",
                        RecordCount = 0
                    };
                    this.updateItem.Text = "Login to your myGov account";
                }
                OnPropertyChanged("AccountName");
                OnPropertyChanged("RecordCountString");
            }
        }

        private void CloseButton_Clicked(object sender, EventArgs args)
        {
            // The flags are cleared before popping so the app no longer treats the settings modal
            // as open.
            App.SettingsModalIsLocked = false;
            App.InSettingsModal = false;
            Analytics.TrackEvent("Menu closed");
            Navigation.PopModalAsync();
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Help and Feedback selected");
            // Cleared before leaving for the browser; OnAppearing sets it back to true.
            App.ShouldPushModal = false;
            var uri = new System.Uri(HELP_AND_FEEDBACK_URI);
            // Tries the system in-app browser, tinted with the NavBarColor resource converted from
            // a Xamarin.Forms colour to System.Drawing.Color. A false result falls back to handing
            // the URI to the OS launcher.
            bool success = await Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = System.Drawing.Color.White,
                TitleMode = BrowserTitleMode.Show
            });

            if (!success)
            {
                await Launcher.OpenAsync(new System.Uri(HELP_AND_FEEDBACK_URI));
            }
        }

        /// <summary>
        /// Follows the same browser-then-launcher path as Help_Clicked, but for the terms page.
        /// </summary>
        private async void Terms_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Terms and Conditions Selected");
            App.ShouldPushModal = false;
            var uri = new System.Uri(TERMS_AND_CONDITIONS_URI);
            bool success = await Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = System.Drawing.Color.White,
                TitleMode = BrowserTitleMode.Show
            });

            if (!success)
            {
                await Launcher.OpenAsync(new System.Uri(TERMS_AND_CONDITIONS_URI));
            }
        }

        private async void Logout_Clicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Logout selected");
            // Choosing "No" returns before anything is cleared.
            if (!await DisplayAlert("Log out", "Are you sure you want to log out?", "Yes", "No"))
            {
                return;
            }

            await DependencyService.Get<IFeedbackService>().PerformSuccess();
            await DependencyService.Get<IFileManager>().ClearCache();

            // The session fields are reset inside Task.Run, and MainPage is replaced only after
            // that work completes.
            await Task.Run(() =>
            {
                Settings.RecentlyLoggedOut = true;

                App.DataManager.CancelRequests();

                App.SettingsModalIsLocked = false;
                App.InSettingsModal = false;

                App.CurrentUserProfile = null;
                App.SelectedProfile = null;
                App.Authenticator = null;
                App.UserGender = "";
                App.UserGivenNames = "";

                Analytics.TrackEvent("Logged Out");
            });

            // Replacing MainPage discards the whole navigation stack, including this modal, so no
            // pop is needed.
            Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new MobileHR.Views.Login.LoggedOutScreen());
        }

        async void Biometric_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new BiometricEnrolmentScreen());
        }

        async void OpenPrivacy_Clicked(object sender, EventArgs args)
        {
            // The push goes through the base screen's SingleRunAsync, as UpdateMyGov_Clicked does;
            // Biometric_Clicked pushes directly.
            await SingleRunAsync(async () =>
            {
                await Navigation.PushAsync(new ConsentInformationScreen(false));
            });
        }

        async void UpdateMyGov_Clicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Update myGov selected");
            await SingleRunAsync(async () =>
            {
                // The permissions screen gets its own navigation page, pushed modally over this
                // modal.
                await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new MyGovPermissionsScreen()));
            });
        }

        /// <summary>
        /// Two confirmations are required, and a "No" at either one leaves everything unchanged.
        /// Unlike logout, it also clears secure storage and resets Settings, runs on the calling
        /// thread, and restarts onboarding at the welcome screen.
        /// </summary>
        async void RemoveAll_Clicked(object sender, EventArgs args)
        {
            await DependencyService.Get<IFeedbackService>().PerformWarning();
            Analytics.TrackEvent("Remove all content selected");

            if (!await DisplayAlert("Reset all content and settings", "Resetting the content will require you to set a new PIN code and re-enter your myGov login. Are you sure you want to continue?", "Yes", "No"))
            {
                return;
            }

            await DependencyService.Get<IFeedbackService>().PerformWarning();

            // Final check
            if (!await DisplayAlert("Reset all content and settings?", "Are you sure?", "Yes", "No"))
            {
                return;
            }

            await DependencyService.Get<IFeedbackService>().PerformSuccess();

            await DependencyService.Get<IFileManager>().ClearCache();
            Analytics.TrackEvent("Content reset");

            App.DataManager.CancelRequests();

            App.manager.ClearSecureStorage();

            Settings.Reset();
            App.SelectedProfile = null;
            App.Authenticator = null;
            App.CurrentUserProfile = null;
            App.UserGender = "";
            App.UserGivenNames = "";
            App.InSettingsModal = false;

            App.SetTheme();
            App.IsDoingOnBoarding = true;

            Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new WelcomeScreen());
        }

        public override void OnLandscape()
        {
            // In landscape, the left safe-area inset is applied to both sides and the bottom inset
            // to the bottom; the top stays 0.
            var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            this.containingGrid.Padding = new Thickness(insets.Left, 0, insets.Left, insets.Bottom);
        }

        public override void OnPortrait()
        {
            this.containingGrid.Padding = new Thickness(0, 0, 0, 0);
        }

        public void Dismiss()
        {
            // The pop is posted to the main thread so Dismiss can be called from any thread.
            // Unlike CloseButton_Clicked, it leaves the App settings flags unchanged and logs no
            // event.
            Device.BeginInvokeOnMainThread(() => {
                this.Navigation.PopModalAsync();
            });
        }
    }
}
