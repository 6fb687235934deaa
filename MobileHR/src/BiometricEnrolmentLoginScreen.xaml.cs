/*
 * A PIN entry screen that checks the user's PIN and then enrols biometrics, shown as a modal page.
 * On-screen keypad taps and hardware key presses both feed OnPinButtonSelected, which builds up
 * pin and calls TryLogin once the configured digit count is reached. TryLogin checks the PIN by
 * opening secure storage with it, and any failure there counts as a wrong PIN; too many wrong PINs
 * log the user out. After a correct PIN it enrols biometrics, retrying on Android up to a
 * platform-specific limit. The failure counters live in Settings, while IsBusy,
 * ScanningForFingerprint and pin gate input across these calls.
 */
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Exceptions;
using MobileHR.Views.Login;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class BiometricEnrolmentLoginScreen : KeyboardScreen
    {
        /// <summary>
        /// Read from Settings on every access, so a change to the configured PIN length shows up
        /// without rebuilding the screen.
        /// </summary>
        int digitsInPin { get { return Settings.DigitsInPin; } }
        public string pin { get; set; } = "";
        string visiblePin = "";
        int MAX_FAILED_ATTEMPTS = 3;
        /// <summary>
        /// The limit is 2 on iOS and 5 elsewhere. It is compared against
        /// Settings.FailedFingerprintLoginAttempts when deciding whether to retry enrolment.
        /// </summary>
        int MAX_FAILED_ATTEMPTS_FINGERPRINT = (Device.RuntimePlatform == Device.iOS) ? 2 : 5;
        /// <summary>
        /// Set on Android once the PIN is accepted. While true, keypad input is ignored and a
        /// recursive TryLogin skips the PIN check, so a retry goes straight to enrolment.
        /// </summary>
        bool ScanningForFingerprint = false;

        public string BiometricAuthType
        {
            get
            {
                return DependencyService.Get<IEnvironment>().BiometricAuthType();
            }
        }

        public string BiometricAuthTypeMethod
        {
            get
            {
                // Only the exact string "Face ID" maps to "face"; any other value, including null,
                // gives "fingerprint".
                return (BiometricAuthType == "Face ID") ? "face" : "fingerprint";
            }
        }

        public bool AuthorizationComplete { get; set; }
        public bool DroidFingerprintPromptShown { get; set; } = false;

        public BiometricEnrolmentLoginScreen()
        {
            InitializeComponent();
            // Starts with every position empty; with a 4-digit PIN that is four ○ symbols.
            setPinTextLabel(0, digitsInPin);
        }

        // Press the pin
        private async void PinButton_Clicked(object sender, EventArgs e)
        {
            ImageButton button = sender as ImageButton;
            // Takes the character at index 9 of the image source's string form as the pressed
            // value. If sender is not an ImageButton, pinVal is null and appending it leaves pin
            // unchanged.
            string pinVal = button?.Source.ToString()[9].ToString();
            await OnPinButtonSelected(pinVal);
        }

        private async Task OnPinButtonSelected(string selection)
        {
            // IsBusy is set before any await, so a second tap that lands while a login attempt is
            // awaited is dropped rather than appended.
            if (!ScanningForFingerprint && !IsBusy)
            {
                IsBusy = true;
                // Once pin holds the full number of digits, further presses add nothing.
                if (pin.Length < Settings.DigitsInPin)
                {
                    pin += selection;
                    // With a 4-digit PIN, the second press gives pin.Length 2, so two filled and
                    // two empty symbols are drawn.
                    setPinTextLabel(pin.Length, Settings.DigitsInPin - pin.Length);
                    if (pin != null && pin.Length == digitsInPin)
                    {
                        // We need to disable further PIN keypad entry, so the user can't break the app by pressing it really fast
                        pinGrid.IsEnabled = false;
                        // We switch off this flag during this split second that shows the dots being filled in completely, so the Core App cancels any logouts running in the background
                        await SingleRunAsync(async () =>
                        {
                            App.ShouldPushModal = false;
                            await TryLogin(pin);
                            App.ShouldPushModal = true;
                        });
                    }
                }
                // Cleared once the attempt finishes, whether the PIN was wrong or enrolment
                // completed.
                IsBusy = false;
            }
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            OnBackspaceButtonSelected();
        }

        // We work directly on the member var
        private void OnBackspaceButtonSelected()
        {
            // On an empty pin nothing is removed, but the label is still redrawn.
            if (!String.IsNullOrEmpty(pin)) pin = pin.Substring(0, pin.Length - 1);
            setPinTextLabel(pin.Length, digitsInPin - pin.Length);
            IsBusy = false;
        }

        // We fill in how many characters there are e.g. '5' for '●●●○○'
        private void setPinTextLabel(int numFilled, int numEmpty)
        {
            // Rebuilt from scratch on each call, and each symbol is padded with a space on both
            // sides. For example, (2, 2) gives " ●  ●  ○  ○ ".
            visiblePin = "";
            for (int i = 0; i < numFilled; i++)
            {
                visiblePin += $" ● ";
            }
            for (int i = 0; i < numEmpty; i++)
            {
                visiblePin += $" ○ ";
            }
            pinTextLabel.Text = visiblePin;
        }

        /// <summary>
        /// Runs in two stages. First it checks the PIN, skipped while ScanningForFingerprint is
        /// set. Then it enrols biometrics, and the outcome, whether success, cancel, retry or
        /// failure, is handled by the catch blocks below.
        /// </summary>
        private async Task TryLogin(string pin)
        {
            // ---------------------------------
            // Callbacks
            // ---------------------------------

            // Cancel Scanning for Fingerprints
            async void cancelScanAction(App sender)
            {
                // Handles the "BiometricCancelled" message that App sends while enrolment is
                // waiting on the user.
                await DismissFingerprintPrompt();

            }

            // ---------------------------------
            // Enrol Biometrics
            // ---------------------------------
            async Task enrolBiometricsWithCancelCallback() {
                // The subscription is keyed on the current MainPage. The finally block removes it
                // even if EnrolBiometrics throws, so it does not outlive this enrolment attempt.
                MessagingCenter.Subscribe<App>(Application.Current.MainPage, "BiometricCancelled", cancelScanAction);
                try
                {
                    // If this throws, BiometricsIsEnrolled is not set and the exception reaches
                    // TryLogin's catch blocks.
                    await App.manager.EnrolBiometrics(pin, Settings.Salt);
                }
                finally
                {
                    MessagingCenter.Unsubscribe<App>(Application.Current.MainPage, "BiometricCancelled");
                }
                // after the callback, set biometrics is enrolled
                Settings.BiometricsIsEnrolled = true;
            }

            // Cleared again at the end of this method, before an Android retry and in
            // DismissFingerprintPrompt.
            App.BiometricsScanningOccuring = true;
            // ---------------------------------
            // Check the PIN, unless already scanning
            // ---------------------------------
            if (!ScanningForFingerprint)
            {
                try
                {
                    // Opening storage runs on a worker thread, keeping the UI responsive. Any
                    // exception it raises is treated below as an incorrect PIN.
                    await Task.Run(() =>
                    {
                        App.manager.InitializeSecureStorage(pin, Settings.Salt);
                    });
                }
                catch (Exception)
                {
                    // ---------------------------------
                    // Incorrect PIN Handling
                    // ---------------------------------
                    Settings.FailedLoginAttempts++;
                    // Logout runs once the stored count reaches MAX_FAILED_ATTEMPTS. A count below it
                    // shakes the lock, clears the entry and re-enables the keypad. The count lives
                    // in Settings, so it carries over between visits to this screen.
                    if (Settings.FailedLoginAttempts < MAX_FAILED_ATTEMPTS)
                    {
                        await DependencyService.Get<IFeedbackService>().PerformWarning();
                        // Shows the lock symbol and shakes it
                        await ShakeLock();

                        // Puts the screen back in its starting state so the next PIN can be typed
                        // from scratch.
                        IsBusy = false;
                        pinGrid.IsEnabled = true;
                        this.pin = "";
                        setPinTextLabel(0, digitsInPin);
                        // Show another pin prompt
                        return;
                    }
                    else
                    {
                        // Too many failed attempts -> log out
                        await DependencyService.Get<IFeedbackService>().PerformFailure();
                        await DisplayAlert("Logging you out", "You entered your PIN incorrectly too many times. We're returning you to the login screen.", "OK");
                        // Manually log out here
                        await DependencyService.Get<IFileManager>().ClearCache();
                        // Resets the App-level user fields so nothing from this session carries
                        // over to the logged-out screen.
                        Settings.RecentlyLoggedOut = true;
                        App.InSettingsModal = false;
                        App.CurrentUserProfile = null;
                        App.SelectedProfile = null;
                        App.Authenticator = null;
                        App.UserGender = "";
                        App.UserGivenNames = "";
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("User Logged Out");
                        // Replaces the whole main page rather than popping, which drops this modal
                        // along with everything under it.
                        Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new LoggedOutScreen());
                        this.pin = null;
                        return;
                    }
                }
            }

            // ---------------------------------
            // Try to Log Them In
            // ---------------------------------
            try
            {
                // Hides the keypad content while the biometric step runs.
                outerContentView.IsVisible = false;

                if (Device.RuntimePlatform == Device.Android)
                {
                    ScanningForFingerprint = true;

                    // When the platform's own prompt is not used, the page shows its in-page
                    // prompt through the bound DroidFingerprintPromptShown property.
                    if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                    {
                        DroidFingerprintPromptShown = true;
                        OnPropertyChanged("DroidFingerprintPromptShown");
                    }
                }

                // When enrolment is not possible, the exception thrown here is caught below and
                // handled like a user cancel.
                if (App.manager.CanEnrolBiometrics(out var errorDescription))
                {
                    // Runs enrolment on the thread pool, with the cancel subscription active only
                    // for its duration.
                    await Task.Run(enrolBiometricsWithCancelCallback);
                } else
                {
                    throw new BiometricCancelledException("Can not enrol biometrics");
                }

                // Success path: the counters are reset so later attempts start from zero.
                IsBusy = false;
                pinGrid.IsEnabled = false;

                // need to reset the current failed attempts
                Settings.LockedTime = default;
                Settings.FailedLoginAttempts = 0;
                Settings.FailedFingerprintLoginAttempts = 0;

                if (Device.RuntimePlatform == Device.Android && !DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                {
                    DroidFingerprintPromptShown = false;
                    OnPropertyChanged("DroidFingerprintPromptShown");
                }
                // Done
                await DependencyService.Get<IFeedbackService>().PerformSelection();
                // Closes this modal once enrolment has succeeded.
                await Navigation.PopModalAsync();
            }
            catch (BiometricCancelledException) {
                // A cancel closes the screen through the shared dismissal routine, which also
                // clears pin.
                await DismissFingerprintPrompt();
            }
            catch (NotSupportedException)
            {
                // dismiss the prompt
                await DismissFingerprintPrompt();
            }
            catch (BiometricItemNotFoundException)
            {
                // On Android each failure is counted. The screen retries while the count stays
                // below the limit and enrolment is still possible; with a limit of 5, a count of 4
                // retries and a count of 5 dismisses.
                if (Device.RuntimePlatform == Device.Android)
                {

                    // Count the failed attempt
                    Settings.FailedFingerprintLoginAttempts++;
                    // Turns the in-page prompt text red to show the attempt failed.
                    fingerprintTextLabel.TextColor = Color.Red;
                    if (Settings.FailedFingerprintLoginAttempts < MAX_FAILED_ATTEMPTS_FINGERPRINT && App.manager.CanEnrolBiometrics(out var errorDescription))
                    {
                        // Cancel the decrypt cipher thats running
                        App.manager.CancelDecryption();
                        App.BiometricsScanningOccuring = false;
                        // small timeout, so android has time to throw the error in here
                        if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                        {
                            // The pause is taken only when the in-page prompt is in use; the
                            // platform prompt is opened again at once.
                            await Task.Delay(200);
                        }
                        // try one more time
                        await TryLogin(this.pin);
                    }
                    else
                    {
                        await DismissFingerprintPrompt();
                    }
                    // Returns straight away, because the recursive call or the dismissal has
                    // already settled the flags.
                    return;
                }
                else
                {
                    // On other platforms the screen closes without DismissFingerprintPrompt, so
                    // pin is left as typed.
                    App.InSettingsModal = false;
                    await DependencyService.Get<IFeedbackService>().PerformFailure();
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception)
            {
                // Handles the same way as the case above, except the 200 ms pause is taken before
                // every retry.
                if (Device.RuntimePlatform == Device.Android)
                {

                    // Count the failed attempt
                    Settings.FailedFingerprintLoginAttempts++;
                    fingerprintTextLabel.TextColor = Color.Red;
                    if (Settings.FailedFingerprintLoginAttempts < MAX_FAILED_ATTEMPTS_FINGERPRINT && App.manager.CanEnrolBiometrics(out var errorDescription))
                    {
                        // Cancel the decrypt cipher thats running
                        App.manager.CancelDecryption();
                        App.BiometricsScanningOccuring = false;
                        // small timeout, so android has time to throw the error in here
                        await Task.Delay(200);
                        // try one more time
                        await TryLogin(this.pin);
                    }
                    else
                    {
                        await DismissFingerprintPrompt();
                    }
                    return;
                }
                else
                {
                    App.InSettingsModal = false;
                    await DependencyService.Get<IFeedbackService>().PerformFailure();
                    await Navigation.PopModalAsync();
                }
            }
            // Reached after success, or after a non-Android failure; the Android branches have
            // already returned.
            App.BiometricsScanningOccuring = false;
        }

        /// <summary>
        /// Cancels any running decryption, clears the scan and modal flags, hides the in-page
        /// prompt, plays failure feedback, closes the modal and then clears pin.
        /// </summary>
        async Task DismissFingerprintPrompt()
        {
            App.manager.CancelDecryption();
            App.BiometricsScanningOccuring = false;
            App.InSettingsModal = false;
            DroidFingerprintPromptShown = false;
            OnPropertyChanged("DroidFingerprintPromptShown");
            await DependencyService.Get<IFeedbackService>().PerformFailure();
            await Navigation.PopModalAsync();
            pin = "";
        }
        async void DismissFingerprintPrompt_Clicked(object sender, EventArgs args)
        {
            await DismissFingerprintPrompt();
        }

        /// <summary>
        /// Plays success feedback and closes the modal.
        /// </summary>
        async void AuthorizationComplete_Clicked(object sender, EventArgs args)
        {
            await DependencyService.Get<IFeedbackService>().PerformSuccess();
            await Navigation.PopModalAsync();
        }

        async void ClosePage(object o, EventArgs args)
        {
            await Navigation.PopModalAsync();
        }

        async Task ShakeLock()
        {
            // Six 50 ms moves of shrinking size (15, 10, 5) take about 300 ms. The last move
            // leaves the icon at +5, so TranslationX is set back to 0 afterwards.
            uint timeout = 50;
            await LockIcon.TranslateTo(-15, 0, timeout);
            await LockIcon.TranslateTo(15, 0, timeout);
            await LockIcon.TranslateTo(-10, 0, timeout);
            await LockIcon.TranslateTo(10, 0, timeout);
            await LockIcon.TranslateTo(-5, 0, timeout);
            await LockIcon.TranslateTo(5, 0, timeout);
            LockIcon.TranslationX = 0;
        }

        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();
            // Keeps the content inside the iOS safe area after rotation.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // On phones the stack lays out side by side in landscape and stacked in portrait.
                outerStack.Orientation = StackOrientation.Horizontal;
            }
        }

        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            if (Device.Idiom == TargetIdiom.Phone)
            {
                outerStack.Orientation = StackOrientation.Vertical;
            }
        }

        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // The bottom padding is a quarter of the side margin; a margin of 80 gives 80 left
                // and right and 20 at the bottom.
                containingGrid.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                containingGrid.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        /// <summary>
        /// Maps hardware key presses onto the same paths as the on-screen keypad.
        /// </summary>
        public override async void OnKeyUp(string text, string description)
        {
            // Ignore the enter key
            if (new string[] { "\r", "\n", "Enter" }.Contains(text))
            {
                return;
            }
            // Strips the keypad prefixes, so "Numpad7" and "Num7" both become "7". Any other text
            // is passed on unchanged as the selection.
            text = text.Replace("Numpad", "").Replace("Num", "");
            if (text == "\b" || text == "Del")
            {
                OnBackspaceButtonSelected();
                return;
            } else
            {
                await OnPinButtonSelected(text);
            }
        }
    }
}
