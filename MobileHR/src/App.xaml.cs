using System;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Essentials;

using MobileHR.Data;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileHR.Data.Model;
using MobileHR.Model;

namespace MobileHR
{
    public partial class App : Application
    {
        public static string DEEP_LINK_PREFIX = "https://yourapp.example/link/";

        public static string AppName = "Evtezo";

        public static MyHealthRecordApi DataManager;

        public static bool iPhoneXLandscape { get; set; } = false;

        public Settings Settings { get { return Settings.Current; } }

        // Flag determines whether the next MainPage == LoginScreen should log the user out
        private bool disableLogOut = false;

        private DateTime pausedTime;

        public static bool BiometricsScanningOccuring = false;

        public static bool NoInternetConnection = false;

        public static VersionBlacklistEntry blackListEntry;

        public static int TabletHorizontalMargin = 100;

        public static bool ShouldPushModal = true;

        public static bool IsDoingOnBoarding { get; set; }

        public static UserRecordModel CurrentUserProfile { get; set; }

        public static Authentication Authenticator { get; set; }

        public static RecordListEntryModel SelectedProfile { get; set; }

        public static CredentialManager manager = new CredentialManager();

        // locks Screen turn/change on settings/profile
        public static bool SettingsModalIsLocked { get; set; } = false;

        // lets us know when the settings modal is currently active
        // used to determine if we need to perform action within the modal
        public static bool InSettingsModal { get; set; } = false;

        public static string UserGivenNames { get; set; } = "";

        public static string UserGender { get; set; } = "";

        public App()
        {
            InitializeComponent();

            DataManager = new MyHealthRecordApi();

            OpenFirstPage();
        }

        private async Task OpenFirstPage()
        {
            // A PIN length above zero means a PIN was created, so the user goes to login.
            // Otherwise onboarding starts.
            if (Settings.DigitsInPin > 0)
            {
                Settings.WelcomePageShown = true;
                MainPage = CustomNavigationPage.NewNavigationPage(new LoginScreen());
            }
            else
            {
                IsDoingOnBoarding = true;
                MainPage = CustomNavigationPage.NewNavigationPage(new WelcomeScreen());
            }

            // The constructor does not await this method, so the theme is applied about 200 ms
            // after the first page is set. Styles use DynamicResource, so pages that already exist
            // pick up the new colours.
            await Task.Delay(200);

            SetAppStyle();
        }

        public static bool ShouldSetDarkMode()
        {
            return AppInfo.RequestedTheme == AppTheme.Dark;
        }

        // Method to allow login screen to be immediately loaded n
        // Used when locking profile switching on settings screen
        public void DisableNextLogOut()
        {
            // The flag is reset at the end of every OnResume, whichever branch runs, so it
            // suppresses only one logout.
            disableLogOut = true;
        }

        // Checks whether the current Screen allows you to be logged out, if believed to be inside the app
        // If outside (else ignored)
        private bool ShouldLogOut()
        {
            // if the screen locks you in the app return false to app doesnt close
            if (disableLogOut)
            {
                return false;
            }

            Page currentPage = MainPage;
            if (currentPage is NavigationPage)
            {
                currentPage = ((NavigationPage)currentPage).CurrentPage;
            }

            // Pages in the login and onboarding flow are excluded, so a late resume there does not
            // replace them with a new login screen. Modal pages are not inspected here.
            return currentPage.GetType() != typeof(LoginScreen) &&
                currentPage.GetType() != typeof(MyGovSignInScreen) &&
                currentPage.GetType() != typeof(MyGovPermissionsScreen) &&
                currentPage.GetType() != typeof(Views.Login.VersionOutdatedScreen) &&
                currentPage.GetType() != typeof(Views.Login.CreatePINInfoScreen) &&
                currentPage.GetType() != typeof(Views.CreatePINScreen) &&
                currentPage.GetType() != typeof(WelcomeScreen) &&
                currentPage.GetType() != typeof(ConsentInformationScreen); ;
        }

        // cancels the platform specific biometric process
        private void ShouldCancelBiometrics()
        {
            // If biometrics window is open, cancel it
            if (BiometricsScanningOccuring)
            {
                manager.CancelDecryption();
            }
        }

        // we use this variable because the biometrics DependancyFetch is called in the CredentialManager
        // accessed by the login screen and is called repeatedly anowing for the fetch
        // to only pop when the app is on the login screen
        private void ShouldRestartBiometrics()
        {
            // If biometrics dialog was open, redo decryption after pause
            if (BiometricsScanningOccuring)
            {
                // The flag is cleared before the login screen is rebuilt, so a second call before
                // then does nothing more. The fresh login screen is what brings the cancelled
                // biometric prompt back.
                BiometricsScanningOccuring = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = CustomNavigationPage.NewNavigationPage(new LoginScreen());
                });
            }
        }

        protected override async void OnStart()
        {
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;android=YOUR_ANDROID_APP_SECRET",
                typeof(Analytics), typeof(Crashes));

            await DependencyService.Get<IFileManager>().ClearCache();

            if (Device.RuntimePlatform == Device.Android)
            {
                ShouldRestartBiometrics();
            }
        }

        protected override async void OnSleep()
        {
            // UTC keeps a time-zone or daylight-saving change during the pause from moving the
            // five-minute limit.
            pausedTime = DateTime.UtcNow;

            await DependencyService.Get<IFileManager>().ClearCache();

            if (Device.RuntimePlatform == Device.Android)
            {
                // This pairs with ShouldRestartBiometrics in OnResume and OnStart. A prompt
                // cancelled here leaves the flag set so the restart can see it.
                ShouldCancelBiometrics();
            }
        }

        /// <summary>
        /// Within five minutes of OnSleep the session is kept. Otherwise the user is logged out.
        /// For example, paused at 10:00:00 and resumed at 10:04:59 keeps the session, while
        /// resuming at exactly 10:05:00 logs out, because the comparison is strict.
        /// </summary>
        protected override async void OnResume()
        {
            // The system theme may have changed while the app was away, so the resources are
            // reapplied on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetAppStyle();
            });

            // If it has been less than 5 minutes since app paused
            if (DateTime.UtcNow < (pausedTime.AddMinutes(5)))
            {
                // If biometrics shows after app resumed, cancel and restart
                if (Device.RuntimePlatform == Device.Android)
                {
                    ShouldRestartBiometrics();
                }

                Page activePage = MainPage;

                if (activePage.Navigation.ModalStack.Any())
                {
                    // With a modal open, MainPage's current page is the page under it, so the page
                    // checked is the top of the first modal's own navigation stack. If that stack
                    // is empty, LastOrDefault gives null, the type check below fails and nothing
                    // is reloaded.
                    activePage = activePage.Navigation.ModalStack[0].Navigation.NavigationStack.LastOrDefault();
                }
                else if (activePage is NavigationPage)
                {
                    activePage = (activePage as NavigationPage).CurrentPage;
                }

                // Refresh Document screen content on long retrieval issue
                if (activePage is Views.Main.Documents.ShowDocumentScreen)
                {
                    activePage.IsBusy = true;

                    await (activePage as Views.Main.Documents.ShowDocumentScreen).LoadContent();

                    activePage.IsBusy = false;
                }
            }
            // If more than 5 minutes has passed, log user out
            else
            {
                // If the app should log out when resuming
                if (ShouldLogOut())
                {
                    await DependencyService.Get<IFileManager>().ClearCache();

                    // Clear shared saved credentials
                    CurrentUserProfile = null;
                    // The session fields are cleared before the login screen is shown, so the new
                    // login does not start with the previous user's profile.
                    UserGender = "";
                    SelectedProfile = null;
                    Authenticator = null;
                    UserGivenNames = "";

                    // Clear the cached list of recordIds with unseen content
                    new Data.Repositories.UnseenContentRepository(manager).Clear();

                    // Go back to the login screen
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MainPage = CustomNavigationPage.NewNavigationPage(new LoginScreen());
                    });
                }
            }

            // Turns off to disable next log out
            disableLogOut = false;
        }

        private void SetAppStyle()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // MediumFontSize and MicroFontSize have only Android values, which is why these
                // aliases are set only on Android.
                Application.Current.Resources["ListItemTextStyle"] = Application.Current.Resources["MediumTextStyle"];
                Application.Current.Resources["ListItemDetailTextStyle"] = Application.Current.Resources["MicroTextStyle"];
            }

            SetTheme();
        }

        public static void SetTheme()
        {
            // Both branches set the same keys, so switching theme overwrites every value,
            // including the XAML defaults; SeparatorColor is never left as LightGray. Eight-digit
            // hex is ARGB, so "A0F2F2F7" is #F2F2F7 at alpha 0xA0 = 160/255, about 63% opacity.
            if(AppInfo.RequestedTheme == AppTheme.Dark)
            {
                //Added to App.Resources
                //Not complete app
                Current.Resources["BackgroundColor"] = Color.Black;

                //Added to App.Resources
                //Not complete app
                Current.Resources["PrimaryTextColor"] = Color.FromHex("#F2F2F7");

                //Added to App.Resources
                //Not complete app
                Current.Resources["SecondaryTextColor"] = Color.FromHex("A0F2F2F7");

                //Added to App.Resources
                //Not complete app
                Current.Resources["SeparatorColor"] = Color.FromHex("#3A3A3C");

                // Change of nav/header background color is not supported in the app
                Current.Resources["HighlightBackgroundColor"] = Color.Black;
                Current.Resources["FrameButtonColor"] = Color.FromHex("#1D1D22");
                Current.Resources["NavBarColor"] = Color.FromHex("#121214");
                Current.Resources["LoginBackgroundColor"] = Color.Black;
                Current.Resources["SelectionColor"] = Color.FromHex("#3A3A3C");
                Current.Resources["CallToActionButtonColor"] = Color.FromHex("#2C2C2E");
            }
            else
            {
                //Added to App.Resources
                //Not complete app
                Current.Resources["BackgroundColor"] = Color.White;

                //Added to App.Resources
                //Not complete app
                Current.Resources["PrimaryTextColor"] = Color.FromHex("#000");

                //Added to App.Resources
                //Not complete app
                Current.Resources["SecondaryTextColor"] = Color.FromHex("#A0000000");

                //Added to App.Resources
                //Not complete app
                Current.Resources["SeparatorColor"] = Color.FromHex("#D1D1D6");

                Current.Resources["HighlightBackgroundColor"] = Color.FromHex("#EFEFF7");
                Current.Resources["FrameButtonColor"] = Color.White;
                Current.Resources["NavBarColor"] = Color.FromHex("#2D3746");
                Current.Resources["LoginBackgroundColor"] = Color.FromHex("#1b232f");
                Current.Resources["SelectionColor"] = Color.FromHex("#D1D1D6");
                Current.Resources["CallToActionButtonColor"] = Color.FromHex("#EFEFF7");
            }

            // This must run after the theme branch so it takes that theme's FrameButtonColor. The
            // value is copied now, so a later change to FrameButtonColor reaches BorderColor only
            // when SetTheme runs again.
            Current.Resources["BorderColor"] = Device.RuntimePlatform == Device.Android
                ? Current.Resources["FrameButtonColor"]
                : Color.Transparent;
        }
    }
}
