/*
 * Builds the tablet settings screen that is shown as a modal: it exposes bound text and flags for
 * the account, biometrics, theme, logo and environment, and handles the taps for help, terms,
 * logout, reset, privacy, biometrics and the myGov update. When it is built, it fills the shared
 * App.CurrentUserProfile from the record list, but only if no profile is cached yet. App's static
 * fields (InSettingsModal, SettingsModalIsLocked, ShouldPushModal, CurrentUserProfile,
 * Authenticator) are the state it shares with the rest of the app. Privacy and biometric taps
 * highlight one row and swap navigationManager.Detail, while logout and reset clear that shared
 * state and replace Application.Current.MainPage.
 */
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Views.Navigation;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SettingsTabletScreen : BaseScreen
    {
        /// <summary>
        /// Asks the platform service on every read; BiometricIcon compares the result with "Face
        /// ID".
        /// </summary>
        public string BiometricAuthType => DependencyService.Get<IEnvironment>().BiometricAuthType();

        public string BiometricEnabledString => Settings.BiometricsIsEnrolled ? "On" : "Off";

        /// <summary>
        /// The divider shows only when both sections are visible, and SettingsShown hides the whole
        /// block when neither is.
        /// </summary>
        public bool SettingsDividerShown => ShowBiometrics && ShowThemes;

        public bool SettingsShown => ShowBiometrics || ShowThemes;

        public bool ShowThemes => !DependencyService.Get<IEnvironment>().HasOperatingSystemTheme();

        /// <summary>
        /// Only the bool result is used; the error text from CanEnrolBiometrics is discarded.
        /// </summary>
        public bool ShowBiometrics => App.manager.CanEnrolBiometrics(out string err);

        public string AccountName => App.CurrentUserProfile?.Name ?? "Account not retrieved";

        /// <summary>
        /// With no profile loaded this falls back to the error text; a profile with RecordCount 3
        /// gives "3 records".
        /// </summary>
        public string RecordCountString => App.CurrentUserProfile?.RecordCount != null ? $"{App.CurrentUserProfile?.RecordCount} records" : "Could not retrieve records";

        public string ThemeText
        {
            get
            {
                // A schedule takes precedence over the dark-mode flag, so it reads "Scheduled"
                // even when DarkModeEnabled is also set.
                if (Settings.DarkModeScheduled)
                    return "Scheduled";
                else
                    return Settings.DarkModeEnabled ? "Dark" : "Light";
            }
        }

        /// <summary>
        /// The Face ID icon is used only on iOS when the platform reports exactly "Face ID"; every
        /// other case gets the fingerprint icon.
        /// </summary>
        public string BiometricIcon => Device.RuntimePlatform == Device.iOS && BiometricAuthType == "Face ID" ? "FaceID.png" : "Fingerprint.png";

        public string LogoSource => App.ShouldSetDarkMode() ? "AppLogo_Login" : "AppLogo_Color";

        public string Version => Settings.VersionString;

        public bool iPhoneXVertical { get; set; }

        public bool IsTestEnvironment => Settings.UsesTestEnvironment;

        public bool IsDemoEnvironment => Settings.UsesDemoEnvironment;

        /// <summary>
        /// The navigation manager must be stored before any handler runs, since every detail swap
        /// and browser open goes through it.
        /// </summary>
        public SettingsTabletScreen(NavigationManager navigationManager)
        {
            this.navigationManager = navigationManager;
            InitializeComponent();
            // LoadContent is not awaited, so the constructor returns before the profile is loaded;
            // IsBusy covers the gap.
            LoadContent();
        }

        /// <summary>
        /// Runs each time the modal reappears, so values changed on pages opened from here are
        /// pushed to the bindings again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Help and Terms set this to false before they leave for a browser, and it is restored
            // here on return.
            App.ShouldPushModal = true;

            OnPropertyChanged("BiometricEnabledString");
            App.SettingsModalIsLocked = false;
            App.InSettingsModal = true;

            OnPropertyChanged("LogoSource");
            OnPropertyChanged("ThemeText");
        }

        private async void LoadContent()
        {
            IsBusy = true;
            await LoadRecords();
            IsBusy = false;
        }

        const string HELP_AND_FEEDBACK_URI = "https://healthapp.example/help.html";
        const string TERMS_AND_CONDITIONS_URI = "https://healthapp.example/terms.html";

        bool ShouldOpenBiometricsPage;
        bool ShouldOpenThemePage;
        private NavigationManager navigationManager;

        /// <summary>
        /// Fetches only when no profile is cached, so reopening settings reuses the earlier result
        /// and does not call the service again.
        /// </summary>
        async Task LoadRecords()
        {
            if (App.CurrentUserProfile == null)
            {
                ServiceResponse<Bundle> bundle = await App.Authenticator.AuthenticatedTask<Bundle>(App.DataManager.GetRecordList);
                if (bundle.WasSuccess && bundle.Data != null)
                {
                    // Example: a bundle with three RelatedPerson entries, one of them with a
                    // relationship type containing "self" in any case, gives that person's full
                    // name and RecordCount 3.
                    IEnumerable<RelatedPerson> users = BundleConverter.EntriesOfType<RelatedPerson>(bundle.Data);
                    App.CurrentUserProfile = new UserRecordModel
                    {
                        Name = HumanNameConverter.FullName(users.Where(i => ExtensionConverter.RelationshipType(i.Relationship.Extension).ToLower().Contains("self")).FirstOrDefault()?.Name),
                        RecordCount = users.Count()
                    };

                    // Covers a missing "self" entry or an empty derived name.
                    if (string.IsNullOrEmpty(App.CurrentUserProfile.Name))
                        App.CurrentUserProfile.Name = "My Health Record User";

                }
                else
                {
                    // A failed fetch still stores a placeholder profile, so later appearances skip
                    // the fetch until the profile is cleared by logout or reset.
                    App.CurrentUserProfile = new UserRecordModel
                    {
                        Name = "No account linked",
                        RecordCount = 0
                    };
                    // Relabels the update row to prompt a login, because no account could be read.
                    updateItem.Text = "Login to your myGov account";
                }
                // Raised in both branches so the bound labels pick up the new profile.
                OnPropertyChanged("AccountName");
                OnPropertyChanged("RecordCountString");
            }

        }

        private void CloseButton_Clicked(object sender, EventArgs args)
        {
            // The modal flags are cleared before the pop so that other code does not treat
            // settings as still open.
            App.SettingsModalIsLocked = false;
            App.InSettingsModal = false;
            Analytics.TrackEvent("Menu closed");
            Navigation.PopModalAsync();
        }

        private async void Help_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Help and Feedback selected");
            App.ShouldPushModal = false;
            // Tries the in-app browser first and falls back to OpenLink only when that call
            // returns false.
            if (!await navigationManager.OpenInAppBrowser(HELP_AND_FEEDBACK_URI))
            {
                await navigationManager.OpenLink(HELP_AND_FEEDBACK_URI);
            }
            // The navigation manager is marked as presented again after the link opens.
            navigationManager.IsPresented = true;
        }

        private async void Terms_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Terms and Conditions Selected");
            App.ShouldPushModal = false;
            if (!await navigationManager.OpenInAppBrowser(TERMS_AND_CONDITIONS_URI))
            {
                await navigationManager.OpenLink(TERMS_AND_CONDITIONS_URI);
            }
            navigationManager.IsPresented = true;
        }

        private async void Logout_Clicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Logout selected");

            // Nothing is cleared unless the user confirms.
            if (await DisplayAlert("Log out", "Are you sure you want to log out?", "Yes", "No"))
            {
                await DependencyService.Get<IFeedbackService>().PerformSuccess();
                await DependencyService.Get<IFileManager>().ClearCache();
                // The session fields are cleared inside Task.Run; MainPage is replaced only after
                // that task has finished.
                await Task.Run(() =>
                {
                    Settings.RecentlyLoggedOut = true;
                    App.DataManager.CancelRequests();
                    App.SettingsModalIsLocked = false;
                    App.InSettingsModal = false;
                    // Clearing the profile makes the next settings screen fetch the record list
                    // again.
                    App.CurrentUserProfile = null;
                    App.SelectedProfile = null;
                    App.Authenticator = null;
                    App.UserGender = "";
                    App.UserGivenNames = "";
                    Analytics.TrackEvent("Logged Out");
                });
                // Replacing MainPage drops the current navigation stack, this modal included.
                Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new Views.Login.LoggedOutScreen());
            }
        }
        
        private void Biometric_Clicked(object sender, EventArgs e)
        {
            DeselectAllSelectableItems();
            // Picks the page just below the top of the stack; for example, a stack of three pages
            // gives index 1, and a stack of one gives index -1, which yields null.
            var prevpage = Navigation.NavigationStack.ElementAtOrDefault(Navigation.NavigationStack.Count() - 2);
            if (prevpage != null)
            {
                (prevpage as RecordSelectionTabletScreen).DeselectAllSelectableItems();
            }

            // Only the tapped row is highlighted, because every row was cleared just above.
            biometricStack.BackgroundColor = (Color)Application.Current.Resources["SelectionColor"];
            navigationManager.Detail = CustomNavigationPage.NewNavigationPage(new BiometricEnrolmentScreen());
        }

        private async void OpenPrivacy_Clicked(object sender, EventArgs args)
        {
            // Same steps as Biometric_Clicked, but run through the base screen's SingleRunAsync.
            await SingleRunAsync(async () =>
            {
                DeselectAllSelectableItems();
                var prevpage = Navigation.NavigationStack.ElementAtOrDefault(Navigation.NavigationStack.Count() - 2);
                if (prevpage != null)
                {
                    (prevpage as RecordSelectionTabletScreen).DeselectAllSelectableItems();
                }
                privacyStack.BackgroundColor = (Color)Application.Current.Resources["SelectionColor"];
                navigationManager.Detail = CustomNavigationPage.NewNavigationPage(new ConsentInformationScreen(false));
            });
        }

        private async void UpdateMyGov_Clicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Update myGov selected");

            await SingleRunAsync(async () =>
              {
                  // The permissions screen is pushed as a modal on top of this one.
                  await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new MyGovPermissionsScreen()));
              });
        }

        /// <summary>
        /// Two confirmations, each preceded by warning feedback, guard the reset because it clears
        /// secure storage and all settings.
        /// </summary>
        private async void RemoveAll_Clicked(object sender, EventArgs args)
        {
            await DependencyService.Get<IFeedbackService>().PerformWarning();
            Analytics.TrackEvent("Remove all content selected");
            if (await DisplayAlert("Reset all content and settings", "Resetting the content will require you to set a new PIN code and re-enter your myGov login. Are you sure you want to continue?", "Yes", "No"))
            {
                await DependencyService.Get<IFeedbackService>().PerformWarning();
                if (await DisplayAlert("Reset all content and settings?", "Are you sure?", "Yes", "No"))
                {
                    await DependencyService.Get<IFeedbackService>().PerformSuccess();
                    await DependencyService.Get<IFileManager>().ClearCache();
                    {
                        Analytics.TrackEvent("Content reset");
                        App.DataManager.CancelRequests();
                        // Secure storage and the settings are cleared before the App fields, and
                        // the theme is reapplied after the settings reset.
                        App.manager.ClearSecureStorage();
                        Settings.Reset();

                        App.SelectedProfile = null;
                        App.Authenticator = null;
                        App.CurrentUserProfile = null;
                        App.UserGender = "";
                        App.UserGivenNames = "";
                        App.InSettingsModal = false;
                        App.SetTheme();
                        // Marks the app as onboarding, so the welcome screen starts from the
                        // first-run flow.
                        App.IsDoingOnBoarding = true;
                        Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new WelcomeScreen());
                    }
                }
            }
        }

        /// <summary>
        /// Only the privacy and biometric rows can be highlighted, so these two are all that need
        /// clearing.
        /// </summary>
        private void DeselectAllSelectableItems()
        {
            privacyStack.BackgroundColor = Color.Transparent;
            biometricStack.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Public so other pages can refresh this screen's theme, biometric and logo bindings after
        /// changing them.
        /// </summary>
        public void UpdateValues()
        {
            OnPropertyChanged("ThemeText");
            OnPropertyChanged("BiometricEnabledString");
            OnPropertyChanged("LogoSource");
        }

        public override void OnLandscape()
        {
            Thickness safe = this.On<iOS>().SafeAreaInsets();
            // The left safe-area inset is used on both sides so the content stays centred, and the
            // top padding stays at zero.
            containingGrid.Padding = new Thickness(safe.Left, 0, safe.Left, safe.Bottom);
        }

        public override void OnPortrait()
        {
            // Portrait drops all padding that landscape added.
            containingGrid.Padding = new Thickness(0, 0, 0, 0);
        }
    }
}
