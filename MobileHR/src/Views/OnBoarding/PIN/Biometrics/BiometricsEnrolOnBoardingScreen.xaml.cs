/*
 * Runs the onboarding page that offers to enrol biometric unlock for the PIN passed to the
 * constructor. SetText builds the page's wording from the biometric type reported by the
 * IEnvironment dependency service. Confirm runs TryLogin, which calls App.manager.EnrolBiometrics
 * with the PIN and Settings.Salt on a background task, records the enrolment, resets the failure
 * count and closes the modal. On Android a failure is counted and the attempt repeats until the
 * limit is reached; on other platforms one failure shows an alert and closes the page.
 * App.BiometricsScanningOccuring is raised while enrolment is under way, and it is cleared again
 * when TryLogin finishes or in DismissFingerprintPrompt.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MobileHR.Data;

namespace MobileHR.Views.OnBoarding.PIN.Biometrics
{
    public partial class BiometricsEnrolOnBoardingScreen : BaseScreen
    {
        const string APPLE_HELP_URL = "https://support.apple.com/en-au/HT204587";
        const string GOOGLE_HELP_URL = "https://support.google.com/nexus/answer/6300638?hl=en";

        /// <summary>
        /// Holds the constructor's PIN; TryLogin reads it again on every Android retry, so it must
        /// stay set for the page's lifetime.
        /// </summary>
        private string PIN = "";

        public BiometricsEnrolOnBoardingScreen(string pin)
        {
            // With the back button hidden, the page closes only through the PopModalAsync calls in
            // the cancel, success, failure and dismiss paths.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            PIN = pin;
            // SetText must follow InitializeComponent because it writes to the named labels and
            // spans that InitializeComponent creates.
            InitializeComponent();
            SetText();
        }

        public string BiometricAuthType => DependencyService.Get<IEnvironment>().BiometricAuthType();

        /// <summary>
        /// The Face ID icon is used only on iOS when the service returns exactly "Face ID"; every
        /// other case, including any Android value, uses the fingerprint image.
        /// </summary>
        public string BiometricIcon =>
            (Device.RuntimePlatform == Device.iOS && BiometricAuthType == "Face ID") ?
            "FaceID.png" : "Fingerprint.png";

        public string BiometricAuthTypeMethod;
        private void SetText()
        {
            // A short noun for use inside sentences: any type other than "Face ID" becomes
            // "fingerprint", which the security text turns into the plural "fingerprints".
            BiometricAuthTypeMethod = BiometricAuthType == "Face ID" ? "face" : "fingerprint";
            descriptionText.Text = $"If enabled, you will be able to unlock {App.AppName} using {BiometricAuthType}. You will still be able to login with your PIN.";
            SecurityText.Text = $"Anyone who knows your device passcode or who has a {BiometricAuthTypeMethod} registered to your device will be able to login to your {App.AppName} and see your My Health Record information. You should review who has access to your device and remove any registered {BiometricAuthTypeMethod}s from your device that are not yours. You will be responsible for any access made to the My Health Record system when logged in.";
            AppleSpan.Text = $"The {BiometricAuthType} login features are provided and operated by Apple. {App.AppName} does not have access to your {BiometricAuthTypeMethod} data. For information about how Apple stores and protects {BiometricAuthTypeMethod} data, please see ";
            GoogleSpan.Text = $"The {BiometricAuthType} login features are provided and operated by Google. {App.AppName} does not have access to your {BiometricAuthTypeMethod} data. For information about how Google stores and protects {BiometricAuthTypeMethod} data, please see ";
        }

        async void BiometricInformation_Clicked(object sender, EventArgs e)
        {
            // iOS gets the Apple help page; every other platform gets the Google page.
            string url = Device.RuntimePlatform == Device.iOS ? APPLE_HELP_URL : GOOGLE_HELP_URL;
            var uri = new Uri(url);
            var browserLaunchOptions = new BrowserLaunchOptions();
            browserLaunchOptions.LaunchMode = BrowserLaunchMode.SystemPreferred;
            // Requires a Color resource named NavBarColor in the application resources, because
            // the indexer and the cast both fail otherwise.
            browserLaunchOptions.PreferredToolbarColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NavBarColor"]);
            browserLaunchOptions.PreferredControlColor = Xamarin.Forms.Color.White;
            browserLaunchOptions.TitleMode = BrowserTitleMode.Show;
            bool browserOpenedSuccessfully = await Browser.OpenAsync(uri, browserLaunchOptions);
            // If the in-app browser reports that it did not open, the same address goes to the
            // system launcher instead.
            if (!browserOpenedSuccessfully)
            {
                await Launcher.OpenAsync(new Uri(url));
            }
        }

        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                await TryLogin(PIN);
            });
        }

        async Task TryLogin(string pin)
        {
            App.BiometricsScanningOccuring = true;

            try
            {

                // On Android the content is hidden while scanning, and the custom prompt flag is
                // raised only when ShouldUseBiometricAuthentication returns false.
                if (Device.RuntimePlatform == Device.Android)
                {
                    //Hide things we don't want seen when the fingerprint prompt is up.
                    contentView.IsVisible = false;
                    if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                    {
                        DroidFingerprintPromptShown = true;
                        // Raised by hand because the auto-property below does not notify bindings
                        // itself.
                        OnPropertyChanged("DroidFingerprintPromptShown");
                    }
                }

                // BiometricsIsEnrolled becomes true only if EnrolBiometrics completes without
                // throwing.
                await Task.Run(async () =>
                {
                    await App.manager.EnrolBiometrics(pin, Settings.Salt);
                    Settings.BiometricsIsEnrolled = true;
                });
                IsBusy = false;
                // A success resets the counter, so later failures start counting from zero.
                Settings.FailedFingerprintLoginAttempts = 0;

                // The same condition as above decides whether the custom prompt flag is cleared.
                if (Device.RuntimePlatform == Device.Android && !DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                {
                    DroidFingerprintPromptShown = false;
                    OnPropertyChanged("DroidFingerprintPromptShown");
                }

                await DependencyService.Get<IFeedbackService>().PerformSelection();
                await Navigation.PopModalAsync();
            }
            catch (Exception e)
            {
                // On Android, with the limit at 5, failures one to four show the exception message
                // in red and retry, and the fifth shows the alert and closes the page.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Settings.FailedFingerprintLoginAttempts++;
                    fingerprintTextLabel.TextColor = Color.Red;

                    if (Settings.FailedFingerprintLoginAttempts >= MAX_FAILED_ATTEMPTS_FINGERPRINT)
                    {
                        //DEVICE IS LOCKED FROM FAILED ATTEMPTS
                        await DisplayAlert(BiometricAuthType + " login was not enabled", "Your fingerprint was entered incorrectly too many times.", "OK");
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        fingerprintTextLabel.Text = e.Message;
                        // The pause applies only when the custom prompt is in use, and it comes
                        // before the retry.
                        if (!DependencyService.Get<IEnvironment>().ShouldUseBiometricAuthentication())
                        {
                            //Display errors slowly for a better user experience
                            await Task.Delay(200);
                        }
                        // The retry passes the stored PIN, not the parameter, and each nested call
                        // runs the whole method again, including hiding the content.
                        await TryLogin(PIN);
                    }
                }
                else
                {
                    // On other platforms a single failure ends enrolment with an alert, failure
                    // feedback and closing the modal.
                    await DisplayAlert($"{BiometricAuthType} login was not enabled", $"Please ensure that you confirm your {BiometricAuthTypeMethod} to enable {BiometricAuthType} login.", "OK");
                    App.InSettingsModal = false;

                    await DependencyService.Get<IFeedbackService>().PerformFailure();
                    await Navigation.PopModalAsync();
                }
            }

            // Reached after both the success path and the handled failure paths, because the catch
            // above takes every exception.
            App.BiometricsScanningOccuring = false;
        }

        public bool DroidFingerprintPromptShown { get; set; }

        async void DismissFingerprintPrompt(object sender, EventArgs args)
        {
            // Cancels the manager's pending operation, then resets the label to its idle text and
            // gray colour so the next prompt starts fresh.
            App.manager.CancelDecryption();
            App.BiometricsScanningOccuring = false;

            fingerprintTextLabel.Text = "Touch sensor";
            fingerprintTextLabel.TextColor = Color.Gray;
            DroidFingerprintPromptShown = false;
            OnPropertyChanged("DroidFingerprintPromptShown");

            await DisplayAlert($"{BiometricAuthType} login was not enabled", $"Please ensure that you confirm your {BiometricAuthTypeMethod} to enable {BiometricAuthType} login.", "OK");
            App.InSettingsModal = false;

            await DependencyService.Get<IFeedbackService>().PerformFailure();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The limit is 2 on iOS and 5 elsewhere; the check uses &gt;=, so the attempt that reaches
        /// the limit ends the flow.
        /// </summary>
        private int MAX_FAILED_ATTEMPTS_FINGERPRINT = Device.RuntimePlatform == Device.iOS ? 2 : 5;

        #region Device Orientation Override Methods

        public override void OnLandscapeAllDevices()
        {
            // Both orientations turn on the iOS safe area; landscape puts the content side by side
            // with the buttons centred, while portrait stacks it with the buttons at the bottom.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            contentView.Orientation = StackOrientation.Horizontal;
            buttonStack.VerticalOptions = LayoutOptions.Center;
        }

        public override void OnPortraitAllDevices()
        {
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            contentView.Orientation = StackOrientation.Vertical;
            buttonStack.VerticalOptions = LayoutOptions.End;
        }

        public override void OnLandscapeLargeScreen()
        {
            base.OnLandscapeLargeScreen();
            // Large screens pad the content with the tablet margin on the left and right and a
            // quarter of it at the bottom; for example, a margin of 40 gives padding (40, 0, 40,
            // 10).
            contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        public override void OnPortraitLargeScreen()
        {
            base.OnPortraitLargeScreen();
            contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        #endregion
    }
}
