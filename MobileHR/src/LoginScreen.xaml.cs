/*
 * Runs the unlock page, which takes either a biometric scan or a PIN. On load it resumes any saved
 * lockout, then starts a biometric attempt when biometrics are enrolled and still available, and
 * otherwise shows the PIN pad. Digits come from the on-screen buttons or a hardware keyboard and
 * fill a masked label. When the PIN reaches Settings.DigitsInPin, TryLogin uses it to open secure
 * storage through a new CredentialManager. Both routes end in AuthenticationSuccessful, which
 * replaces the main page. Failure counts and the lockout end time live in Settings, so LoadContent
 * can pick up a lockout that is still running when the page is built again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Exceptions;
using MobileHR.Views;
using MobileHR.Views.Login;
using MobileHR.Views.Main.Records;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;


namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginScreen : KeyboardScreen
    {
        /// <summary>
        /// Holds the page that AuthenticationSuccessful installs as the new main page.
        /// </summary>
        LoadingScreen homeScreen;

        /// <summary>
        /// Limit on consecutive failed fingerprint attempts. Once
        /// Settings.FailedFingerprintLoginAttempts reaches it, Android stops offering the prompt
        /// and shows the PIN view instead.
        /// </summary>
        int MAX_FAILED_ATTEMPTS_BIOMETRICS = 5;

        public LoginScreen()
        {
            // Requests full-screen presentation, so on iOS the unlock page cannot be shown as a
            // partial sheet over other content.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FullScreen);

            InitializeComponent();
            
            // LoadContent is queued on the main thread after InitializeComponent, so the named
            // controls it touches already exist.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LoadContent();
            });
        }

        /// <summary>
        /// Set to true while a lockout countdown runs, which makes the keypad handlers ignore
        /// input. OnPropertyChanged is raised by hand so bindings update.
        /// </summary>
        public bool IsLockedOut { get; set; }

        public bool DroidFingerprintPromptShown { get; set; } = false;

        /// <summary>
        /// The digits typed so far. TryLogin sets it to null after a successful login and to an
        /// empty string after a failure.
        /// </summary>
        string pin = "";
        string visiblePin = "";

        protected override void OnAppearing()
        {
            // Registers null in place of the idle callback that AuthenticationSuccessful installs,
            // for as long as the login page is showing.
            IdleTimer.RegisterCallback(null);

            if (String.IsNullOrEmpty(pin))
                SetPinTextLabel(0, Settings.DigitsInPin);
        }

        async Task LoadContent()
        {
            // Any saved lockout is awaited first. CheckLockedTime does not return until the
            // lockout time has passed, so no biometric attempt starts during a lockout.
            if (Settings.LockedTime != null)
                await CheckLockedTime(Settings.LockedTime.Value);

            await Task.Run(() =>
            {
                // The biometric type is worked out once on a background thread and cached in
                // Settings; later loads reuse the stored value.
                if (String.IsNullOrEmpty(Settings.BiometricAuthType))
                    Settings.BiometricAuthType = DependencyService.Get<IEnvironment>().BiometricAuthType();
            });

            SetPinTextLabel(0, Settings.DigitsInPin);

            // The out value of CanEnrolBiometrics is discarded; only its boolean result decides
            // whether biometrics are still usable.
            if (Settings.BiometricsIsEnrolled && App.manager.CanEnrolBiometrics(out var _))
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (Settings.FailedFingerprintLoginAttempts < MAX_FAILED_ATTEMPTS_BIOMETRICS)
                    {
                        outerContentView.IsVisible = false;

                        // When the platform reports that the in-app prompt is needed rather than
                        // the system one, DroidFingerprintPromptShown is raised so the page's own
                        // fingerprint prompt appears.
                        if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                        {
                            // hide login view on Android only
                            outerContentView.IsVisible = false;
                            DroidFingerprintPromptShown = true;
                            OnPropertyChanged(nameof(DroidFingerprintPromptShown));
                        }

                        await TryBiometricLogin();
                    }
                    else
                    {
                        // disable biometrics because of too many failed attempts
                        outerContentView.IsVisible = true;
                    }
                }
                else
                {
                    outerContentView.IsVisible = false;

                    // On iOS the scan starts after a half-second pause, and the PIN view stays
                    // hidden meanwhile.
                    await Task.Delay(500);

                    await TryBiometricLogin();
                }
            }
            else
            {
                // disable biometrics because they are no longer enrolled or able to be enrolled
                outerContentView.IsVisible = true;
            }
        }

        async Task TryBiometricLogin()
        {
            // Shows the busy state only on iOS. The final line of this method clears it again on
            // iOS and leaves it unchanged on other platforms.
            IsBusy = Device.RuntimePlatform == Device.iOS;

            try
            {
                App.BiometricsScanningOccuring = true;
                // While the scan is running, a "BiometricCancelled" message from App cancels it
                // through CancelBiometricLogin. The subscription is removed after the awaited
                // authentication returns normally.
                MessagingCenter.Subscribe<App>(Application.Current.MainPage, "BiometricCancelled", (sender) => CancelBiometricLogin());

                await App.manager.AttemptBiometricAuthentication();

                MessagingCenter.Unsubscribe<App>(Application.Current.MainPage, "BiometricCancelled");
                App.BiometricsScanningOccuring = false;

                if (Device.RuntimePlatform == Device.Android)
                {
                    fingerprintTextLabel.Text = "Fingerprint recognized.";
                    fingerprintTextLabel.TextColor = (Color)Application.Current.Resources["SecondaryAccentColor"];
                }

                // Choosing the data environment and configuring the client run on a background
                // thread. Unlike the PIN path, the choice here depends only on the Settings flags,
                // because no PIN is available to compare.
                await Task.Run(async () =>
                {
                    await Task.Delay(50);

                    if (Settings.UsesTestEnvironment)
                    {
                        App.DataManager.UseTestEnvironment();
                    }
                    else if (Settings.UsesDemoEnvironment)
                    {
                        App.DataManager.UseDemoEnvironment();
                    }
                    else
                    {
                        App.DataManager.UseProductionEnvironment();
                    }

                    App.DataManager.ConfigureClient();
                });

                await AuthenticationSuccessful();

                return;
            }
            catch (BiometricCancelledException)
            {
                // A user cancel is not counted as a failed attempt; it only reveals the PIN view.
                CancelBiometricLogin();
            }
            catch (BiometricItemNotFoundException e)
            {
                // This message means the stored biometric item is no longer readable. Enrolment is
                // switched off, so the next load goes straight to the PIN view, and the user is
                // told to enable it again from the menu.
                if (e.Message.Contains("Item Not Found"))
                {
                    App.BiometricsScanningOccuring = false;
                    Settings.BiometricsIsEnrolled = false;
                    IsBusy = false;

                    await DisplayAlert("Login failed", "You've changed your " + DependencyService.Get<IEnvironment>().BiometricAuthType() + " settings and will need to re-enable " + DependencyService.Get<IEnvironment>().BiometricAuthType() + " login from the menu.", "OK");

                    outerContentView.IsVisible = true;

                    return;
                }

                // Invalid entry
                if (App.BiometricsScanningOccuring)
                {
                    App.manager.CancelDecryption();
                    App.BiometricsScanningOccuring = false;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        outerContentView.IsVisible = true;
                    }
                    else
                    {
                        // Each failed fingerprint is counted. The prompt retries itself (the in-app
                        // one after 200 ms) until the limit is reached, then falls back to the PIN
                        // view.
                        Settings.FailedFingerprintLoginAttempts++;

                        fingerprintTextLabel.TextColor = Color.Red;

                        // Example: after the fourth failed fingerprint the count is 4, which is
                        // below 5, so the prompt retries. The fifth failure makes it 5, so the PIN
                        // view is shown and the prompt hidden. Because the method calls itself,
                        // retries nest until one succeeds or the limit is reached.
                        if (Settings.FailedFingerprintLoginAttempts < MAX_FAILED_ATTEMPTS_BIOMETRICS && App.manager.CanEnrolBiometrics(out var _))
                        {
                            if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                            {
                                await Task.Delay(200);
                            }
                            await TryBiometricLogin();
                        }
                        else
                        {
                            // We've tried fingerprint and it's failed too many times or we can no longer enrol us for fingerprint
                            outerContentView.IsVisible = true;
                            DroidFingerprintPromptShown = false;
                            OnPropertyChanged(nameof(DroidFingerprintPromptShown));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any other error ends the scan and falls back to the PIN view. It also counts
                // toward the fingerprint limit.
                if (App.BiometricsScanningOccuring)
                {
                    App.manager.CancelDecryption();
                    App.BiometricsScanningOccuring = false;

                    outerContentView.IsVisible = true;
                    DroidFingerprintPromptShown = false;
                    OnPropertyChanged(nameof(DroidFingerprintPromptShown));

                    Settings.FailedFingerprintLoginAttempts++;
                }
            }

            IsBusy = IsBusy && Device.RuntimePlatform != Device.iOS;
        }

        /// <summary>
        /// Stops decryption, shows the PIN view and hides the Android in-app prompt. Called both
        /// from a caught BiometricCancelledException and from the "BiometricCancelled" message.
        /// </summary>
        void CancelBiometricLogin()
        {
            App.manager.CancelDecryption();
            outerContentView.IsVisible = true;

            DroidFingerprintPromptShown = false;
            OnPropertyChanged(nameof(DroidFingerprintPromptShown));
            App.BiometricsScanningOccuring = false;
        }

        /// <summary>
        /// Handles the user closing the in-app fingerprint prompt. The label text and colour are
        /// reset so a later prompt starts clean, and the user is moved to PIN entry.
        /// </summary>
        void DismissFingerprintPrompt()
        {
            App.manager.CancelDecryption();
            App.BiometricsScanningOccuring = false;

            fingerprintTextLabel.Text = "Touch sensor";
            fingerprintTextLabel.TextColor = Color.Gray;

            DroidFingerprintPromptShown = false;
            OnPropertyChanged(nameof(DroidFingerprintPromptShown));

            outerContentView.IsVisible = true;
            textLabel.Text = "Enter your PIN";
        }

        void DismissFingerprintPrompt_Clicked(object sender, EventArgs e)
        {
            DismissFingerprintPrompt();
        }

        /// <summary>
        /// Rebuilds the masked PIN label, with one filled marker per digit typed and one hollow
        /// marker per digit still needed. Example: with 2 digits typed of a 4-digit PIN, the label
        /// reads " ● ● ○ ○ " on iOS, and Android uses a different filled glyph.
        /// </summary>
        void SetPinTextLabel(int numFilled, int numEmpty)
        {
            visiblePin = "";

            if (Device.RuntimePlatform == Device.Android)
            {
                for (int i = 0; i < numFilled; i++)
                {
                    visiblePin += " ⬤ ";
                }
            }
            else
            {
                for (int i = 0; i < numFilled; i++)
                {
                    visiblePin += " ● ";
                }
            }
            for (int i = 0; i < numEmpty; i++)
            {
                visiblePin += " ○ ";
            }
            pinTextLabel.Text = visiblePin;
        }

        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            OnBackspaceButtonSelected();
        }

        /// <summary>
        /// IsBusy acts as a re-entrancy guard, so a backspace cannot run while a keypress or login
        /// is being handled. Removing a digit from an empty PIN does nothing.
        /// </summary>
        void OnBackspaceButtonSelected()
        {
            if (!IsLockedOut && !IsBusy)
            {
                IsBusy = true;
                if (!String.IsNullOrEmpty(pin))
                {
                    pin = pin.Substring(0, pin.Length - 1);
                    SetPinTextLabel(pin.Length, Settings.DigitsInPin - pin.Length);
                }

                IsBusy = false;
            }
        }

        async void PinButton_Clicked(object sender, EventArgs e)
        {
            // Takes the character at index 9 of the tapped button's image source text as the
            // digit. The image source names must therefore put the digit at that position.
            await OnPinButtonSelected((sender as ImageButton)?.Source.ToString()[9].ToString());
        }

        async Task OnPinButtonSelected(string selection)
        {
            // Input is ignored while locked out, while another input is being handled, or after
            // the pad has been disabled for a login attempt.
            if (!IsLockedOut && !IsBusy && pinGrid.IsEnabled)
            {
                IsBusy = true;
                if (pin.Length < Settings.DigitsInPin)
                {
                    pin += selection;
                    SetPinTextLabel(pin.Length, Settings.DigitsInPin - pin.Length);

                    if (pin != null)
                    {
                        if (pin.Length == Settings.DigitsInPin)
                        {
                            // The pad is disabled before the attempt, so more taps cannot add
                            // digits. TryLogin enables it again only on failure; on success the
                            // page is replaced.
                            pinGrid.IsEnabled = false;

                            // SingleRunAsync wraps the attempt so that one full PIN produces a
                            // single TryLogin call.
                            await SingleRunAsync(async () =>
                            {
                                await TryLogin();
                            });
                        }
                    }
                }

                IsBusy = false;
            }
        }

        async Task TryLogin()
        {
            IsBusy = true;

            try
            {
                // Any earlier decryption is cancelled and a new CredentialManager is created, so
                // every PIN attempt starts from a fresh manager.
                App.manager.CancelDecryption();
                App.manager = new CredentialManager();
                await Task.Run(() =>
                {
                    // Opening secure storage with the PIN and the stored salt is the actual PIN
                    // check. Any exception thrown from here on is treated as a wrong PIN in the
                    // catch block below.
                    App.manager.InitializeSecureStorage(pin, Settings.Salt);
                });

                await DependencyService.Get<IFeedbackService>().PerformSuccess();

                // The test or demo environment is chosen only when the PIN equals the matching
                // constant and the matching Settings flag is also on. Every other successful PIN
                // uses production.
                if (pin == MyHealthRecordApi.TEST_PIN && Settings.UsesTestEnvironment)
                {
                    App.DataManager.UseTestEnvironment();
                }
                else if (pin == MyHealthRecordApi.DEMO_PIN && Settings.UsesDemoEnvironment)
                {
                    App.DataManager.UseDemoEnvironment();
                }
                else
                {
                    App.DataManager.UseProductionEnvironment();
                }

                App.DataManager.ConfigureClient();

                await AuthenticationSuccessful();

                pin = null;

                Settings.LockedTime = null;
                Settings.FailedLoginAttempts = 0;
                Settings.FailedFingerprintLoginAttempts = 0;
            }
            catch (Exception e)
            {
                _ = e;
                // The PIN is cleared and the pad re-enabled so the user can try again straight
                // away.
                pin = "";
                SetPinTextLabel(0, Settings.DigitsInPin);
                pinGrid.IsEnabled = true;

                Settings.FailedLoginAttempts++;

                // The shake animation and the failure feedback and alerts run together. The
                // failed-attempt count has already been incremented, so CheckFailedAttempts sees
                // the new value.
                await Task.WhenAll(new Task[]{ShakeLock(), CheckFailedAttempts()});

            }

        }

        /// <summary>
        /// Shakes the lock icon left and right with a shrinking amplitude of 15, 10 and then 5
        /// units, taking 50 ms per step. It then sets the offset back to zero.
        /// </summary>
        async Task ShakeLock()
        {
            uint timeout = 50;
            await LockIcon.TranslateTo(-15, 0, timeout);
            await LockIcon.TranslateTo(15, 0, timeout);
            await LockIcon.TranslateTo(-10, 0, timeout);
            await LockIcon.TranslateTo(10, 0, timeout);
            await LockIcon.TranslateTo(-5, 0, timeout);
            await LockIcon.TranslateTo(5, 0, timeout);
            LockIcon.TranslationX = 0;
        }

        async Task CheckFailedAttempts()
        {
            await DependencyService.Get<IFeedbackService>().PerformFailure();

            // The count is reset only by a successful login, so the steps build on each other. The
            // fourth failure warns, the fifth locks for 15 minutes, the ninth warns, the tenth
            // locks for 1440 minutes (24 hours), and the eleventh resets the profile. All other
            // counts only give failure feedback.
            switch (Settings.FailedLoginAttempts)
            {
                case 4:
                    await DisplayAlert("Warning", "You've entered your PIN incorrectly 4 times. If your next attempt is also incorrect we will disable login to " + App.AppName + " for 15 minutes.", "OK, I understand");
                    break;
                case 5:
                    await LockOut(15);
                    break;
                case 9:
                    await DisplayAlert("Warning", "You've entered your PIN incorrectly 9 times. If your next attempt is also incorrect we will disable login to " + App.AppName + " for 24 hours.", "OK, I understand");
                    break;
                case 10:
                    await LockOut(24 * 60);
                    break;
                case 11:
                    await DisplayAlert("Hello? Is that really you?", "We're sorry, but as you've entered your PIN incorrectly too many times we're going to reset your account.\nYou'll need to connect to My Health Record again.", "OK");
                    ResetProfile();
                    break;
                default:
                    break;
            }
        }

        async Task AuthenticationSuccessful()
        {
            // From now on, the idle timer sends the user to the logged-out screen. The page change
            // is posted to the main thread because the callback may run elsewhere.
            IdleTimer.RegisterCallback(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new LoggedOutScreen());
                });
                return Task.FromResult(0);
            });

            await Task.Run(() =>
            {
                App.BiometricsScanningOccuring = false;
                App.manager.CancelDecryption();
                // A new Authentication object is built around the manager that has just unlocked
                // storage.
                App.Authenticator = new Authentication(App.manager);

                Settings.LockedTime = null;
                Settings.FailedLoginAttempts = 0;
                Settings.FailedFingerprintLoginAttempts = 0;
                // RateAppProgress counts successful logins but stops at 5.
                if (Settings.RateAppProgress < 5)
                    Settings.RateAppProgress++;
                Settings.WelcomePageShown = true;
            });
            Device.BeginInvokeOnMainThread(() =>
            {
                homeScreen = new LoadingScreen();
                Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(homeScreen);
            });
        }

        /// <summary>
        /// lockoutTime is in minutes. The end time is stored in Settings before the countdown
        /// starts, so LoadContent can resume the lockout if the page is built again.
        /// </summary>
        async Task LockOut(int lockoutTime)
        {
            App.manager.CancelDecryption();
            Settings.LockedTime = DateTime.Now.Add(TimeSpan.FromMinutes(lockoutTime));
            await CheckLockedTime((DateTime)Settings.LockedTime);
        }

        async Task CheckLockedTime(DateTime time)
        {
            outerContentView.IsVisible = true;
            outerStack.IsVisible = false;
            IsLockedOut = true;
            OnPropertyChanged(nameof(IsLockedOut));

            // Polls every 500 ms until the stored time passes, keeping the pad disabled. Example:
            // with 14.5 minutes left the label reads "Try again in 15 minutes"; with 0.5 minutes
            // left it reads "Try again in 1 minute".
            do
            {
                await Task.Delay(500);
                var diff = time - DateTime.Now;

                pinGrid.IsEnabled = false;
                if (diff.TotalSeconds > 0)
                    LockedTimeText.Text = "Try again in " + ((int)diff.TotalMinutes + 1) + " minute" + ((int)diff.TotalMinutes > 0 ? "s" : "");
            } while (!(DateTime.Now >= time));

            LockOutFinished();

            Settings.LockedTime = null;

            // The pad is enabled only after the lockout flag and the saved time have both been
            // cleared.
            pinGrid.IsEnabled = true;
        }

        void LockOutFinished()
        {
            textLabel.Text = "Enter your PIN";
            outerStack.IsVisible = true;
            IsLockedOut = false;
            OnPropertyChanged(nameof(IsLockedOut));
            SetPinTextLabel(0, Settings.DigitsInPin);
        }

        async void ResetProfile_Clicked(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new ForgotPINScreen()));
            });
        }


        void ResetProfile()
        {
            // Clearing storage and settings runs in a background task that is not awaited. The
            // theme and the welcome screen are set straight away, without waiting for it.
            Task.Run(() =>
            {
                App.manager.ClearSecureStorage();
                App.manager.CancelDecryption();
                Settings.Reset();
            });
            App.SetTheme();

            App.IsDoingOnBoarding = true;
            // Replacing the main page with the welcome screen sends the user back through
            // onboarding.
            Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new WelcomeScreen());
        }

        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();
            On<iOS>().SetUseSafeArea(true);

            if (Device.Idiom == TargetIdiom.Phone)
            {
                // On phones in landscape, the lock area and the keypad sit side by side; in
                // portrait they are stacked.
                outerStack.Orientation = StackOrientation.Horizontal;
            }
        }

        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();
            On<iOS>().SetUseSafeArea(true);

            if (Device.Idiom == TargetIdiom.Phone)
            {
                outerStack.Orientation = StackOrientation.Vertical;
            }
        }

        public override void OnLandscapeLargeScreen()
        {
            // On tablets and desktops the content is inset by the app's tablet margin at the sides
            // and by a quarter of that margin at the bottom.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                outerContentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                outerContentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        public override async void OnKeyUp(string text, string description)
        {
            // Enter keys are ignored, because a login starts by itself once the last digit is
            // typed.
            if (new[] { "\r", "\n", "Enter" }.Contains(text))
                return;

            // Keypad names are stripped to their bare key, so "Numpad5" becomes "5". Backspace and
            // "Del" remove a digit, and any other key text goes to OnPinButtonSelected unchanged.
            text = text.Replace("Numpad", "").Replace("Num", "");

            if (text == "\b" || text == "Del")
            {
                // handle backspace
                OnBackspaceButtonSelected();
                return;
            }
            else
            {
                await OnPinButtonSelected(text);
                return;
            }
        }
    }
}
