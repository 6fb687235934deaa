/*
 * Runs the two-step PIN setup: the user enters a new PIN, then enters it again to confirm, using
 * on-screen digit buttons or a hardware keyboard. Each input path feeds OnPinButtonSelected or
 * OnBackspaceButtonSelected. These edit Pin and redraw the circle row, with IsBusy guarding
 * against overlapping input. Next or Enter calls ChangeState, which validates the PIN and moves to
 * confirmation with the digit count fixed to the first PIN's length. A matching confirmation
 * generates a salt, rebuilds secure storage, picks the API environment, then opens biometric
 * enrolment or closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Model;
using MobileHR.Views.OnBoarding.PIN.Biometrics;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace MobileHR.Views
{
    public partial class CreatePINScreen : KeyboardScreen, IModalPage
    {
        public bool ShowDismissButton { get; set; }= true;
        public string DismissText { get; set; } = "Close";

        /// <summary>
        /// The screen's step. The constructor starts in CONFIRMPIN when a non-zero pageState is
        /// passed, and ChangeState moves from CREATEPIN to CONFIRMPIN; nothing moves it back.
        /// </summary>
        enum State
        {
            CREATEPIN,
            CONFIRMPIN,
        }

        State currentState;

        /// <summary>
        /// When enteredPin is supplied, the number of circles and the confirm length come from it.
        /// Otherwise the default of eight empty circles is shown.
        /// </summary>
        public CreatePINScreen(int pageState = 0, string enteredPin="")
        {
            NavigationPage.SetBackButtonTitle(this, "Cancel");
            if (pageState != 0)
                currentState = State.CONFIRMPIN;

            if (enteredPin != "")
            {
                EnteredPin = enteredPin;
                digitsInPin = EnteredPin.Length;
            }
            InitializeComponent();
            setPinTextLabel(0, digitsInPin);
        }

        protected override void OnAppearing()
        {
            IdleTimer.RegisterCallback(null);
        }

        /// <summary>
        /// True only in the create step once at least four digits are typed; the Enter key also
        /// checks this before calling ChangeState.
        /// </summary>
        public bool DoneButtonIsEnabled
        {
            get
            {
                return (currentState == State.CREATEPIN) && Pin != null && Pin.Length > 3;
            }
        }

        public double DoneButtonOpacity
        {
            get
            {
                return (DoneButtonIsEnabled ? 1.0 : 0.0);
            }
        }

        public bool NextButtonIsVisible
        {
            get
            {
                return currentState == State.CREATEPIN;
            }
        }

        /// <summary>
        /// Maximum digits accepted in the create step; after ChangeState it equals the first PIN's
        /// length, so confirmation completes automatically on that many digits.
        /// </summary>
        int digitsInPin = 8;
        string Pin = "";
        string EnteredPin = "";
        string visiblePin = "";

        /// <summary>
        /// Rebuilds the whole circle row on each call, filled circles first: (2, 2) gives two
        /// filled and two empty circles. Android uses a different filled glyph from other
        /// platforms.
        /// </summary>
        private void setPinTextLabel(int numFilled, int numEmpty)
        {
            visiblePin = "";
            if(Device.RuntimePlatform == Device.Android)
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

        public string MessageText => (currentState == State.CREATEPIN ? "Enter a new PIN" : "Confirm your PIN");

        public string DetailText => (currentState == State.CREATEPIN ? "The PIN must be 4-8 digits long" : "We're just making sure you can remember it...");

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            OnBackspaceButtonSelected();
        }

        /// <summary>
        /// Drops the last digit and redraws. With an empty Pin nothing changes, and the IsBusy
        /// check ignores presses while other input is being handled.
        /// </summary>
        private void OnBackspaceButtonSelected()
        {
            if (IsBusy == false)
            {
                IsBusy = true;

                if (!String.IsNullOrEmpty(Pin))
                {
                    Pin = Pin.Substring(0, Pin.Length - 1);
                    setPinTextLabel(Pin.Length, digitsInPin - Pin.Length);
                    OnPropertyChanged("DoneButtonIsEnabled");
                    OnPropertyChanged("DoneButtonOpacity");
                }

                IsBusy = false;
            }
        }

        private async void PinButton_Clicked(object sender, EventArgs e)
        {
            var selection = (sender as Xamarin.Forms.ImageButton)?.Source.ToString()[9].ToString();
            await OnPinButtonSelected(selection);
        }

        /// <summary>
        /// Digits beyond digitsInPin are ignored. In the confirm step, the digit that fills the PIN
        /// triggers the comparison with EnteredPin. In every other case only the Done button
        /// bindings are refreshed.
        /// </summary>
        private async Task OnPinButtonSelected(string selection)
        {
            if (IsBusy == false)
            {
                IsBusy = true;

                if (Pin.Length < digitsInPin)
                {
                    Pin += selection;

                    setPinTextLabel(Pin.Length, digitsInPin - Pin.Length);

                    //We've received last pin
                    if (Pin != null && Pin.Length == digitsInPin && currentState == State.CONFIRMPIN)
                    {
                        try
                        {
                            if (Pin == EnteredPin)
                            {
                                await SetNewPIN();
                            }
                            else
                            {
                                // On mismatch the user stays in the confirm step. Only Pin is
                                // cleared, so EnteredPin is kept and the row is redrawn with that
                                // many empty circles.
                                detailLabel.Text = "The entered PINs do not match. Please try again.";
                                detailLabel.TextColor = Color.Pink;

                                await DependencyService.Get<IFeedbackService>().PerformFailure();
                                await ShakeLock();

                                Pin = "";
                                setPinTextLabel(0, EnteredPin.Length);
                                IsBusy = false;
                            }
                        }
                        catch (Exception exception)
                        {
                            // Any failure from SetNewPIN, including secure storage setup, ends up
                            // here as an alert.
                            await DisplayAlert("Failed to create login", $"The secure storage operation failed:\n{exception.Message}", "Ok");
                        }
                    }
                    else
                    {
                        OnPropertyChanged("DoneButtonIsEnabled");
                        OnPropertyChanged("DoneButtonOpacity");
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Six 50 ms moves of shrinking size (15, 10, 5 either way) take about 300 ms; TranslationX
        /// is then reset so the icon ends centred.
        /// </summary>
        private async Task ShakeLock()
        {
            var timeout = (uint)50;
            await LockIcon.TranslateTo(-15, 0, timeout);
            await LockIcon.TranslateTo(15, 0, timeout);
            await LockIcon.TranslateTo(-10, 0, timeout);
            await LockIcon.TranslateTo(10, 0, timeout);
            await LockIcon.TranslateTo(-5, 0, timeout);
            await LockIcon.TranslateTo(5, 0, timeout);
            LockIcon.TranslationX = 0;
        }

        private async Task SetNewPIN()
        {
            // Sixty-four random bytes become an 88-character Base64 salt in Settings, which
            // TryLogin reads back.
            var saltBytes = new byte[64];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(saltBytes);
            Settings.Salt = Convert.ToBase64String(saltBytes);

            Settings.DigitsInPin = EnteredPin.Length;
            // Storage is cleared before being initialised with the confirmed PIN, so nothing from
            // an earlier setup is kept.
            App.manager.ClearSecureStorage();
            App.manager.InitializeSecureStorage(EnteredPin, Settings.Salt);
            await SingleRunAsync(async () => await TryLogin());
        }

        async void Next_Clicked(object sender, EventArgs e)
        {
            await ChangeState();
        }

        /// <summary>
        /// Acts only in the create step. An invalid PIN is cleared and the validator's message is
        /// shown, keeping the user in the create step.
        /// </summary>
        async Task ChangeState()
        {
            if (currentState == State.CREATEPIN)
            {
                if (PinValidation.Validate(Pin, out var messageText))
                {
                    IsBusy = false;

                    currentState = State.CONFIRMPIN;
                    OnPropertyChanged("MessageText");
                    OnPropertyChanged("DetailText");
                    OnPropertyChanged("DoneButtonIsEnabled");
                    OnPropertyChanged("DoneButtonOpacity");

                    await DependencyService.Get<IFeedbackService>().PerformLight();

                    // digitsInPin is narrowed to this PIN's length: after creating "1234", the row
                    // shows four empty circles and the fourth confirm digit triggers the
                    // comparison.
                    EnteredPin = Pin;
                    Pin = "";
                    digitsInPin = EnteredPin.Length;
                    setPinTextLabel(0, digitsInPin);
                }
                else
                {
                    Pin = "";
                    setPinTextLabel(0, digitsInPin);
                    OnPropertyChanged("DoneButtonIsEnabled");
                    OnPropertyChanged("DoneButtonOpacity");

                    await DisplayAlert("Please enter a different PIN", messageText, "OK");
                }
            }
        }

        /// <summary>
        /// Called only after a match, so Pin equals EnteredPin here. The old manager's decryption
        /// is cancelled before a new CredentialManager replaces it.
        /// </summary>
        private async Task TryLogin()
        {
            IsBusy = true;
            try
            {
                App.manager.CancelDecryption();
                App.manager = new CredentialManager();
                // Storage setup runs on a background thread so the UI stays responsive.
                await Task.Run(() =>
                {
                    App.manager.InitializeSecureStorage(Pin, Settings.Salt);
                });

                // Because of the short-circuit, each Yes/No prompt appears only when the PIN
                // equals that constant. Any other PIN, or answering No, falls through to
                // production.
                if (Pin == MyHealthRecordApi.TEST_PIN && await DisplayAlert("Warning", "You have entered a PIN that allows access to the Test API. Would you like to use the Test API? If you are not a developer or demonstrator for the application, please select 'No'.", "Yes", "No"))
                {
                    App.DataManager.UseTestEnvironment();
                    Settings.UsesTestEnvironment = true;
                }
                else if (Pin == MyHealthRecordApi.DEMO_PIN && await DisplayAlert("Warning", "You have entered a PIN that allows access to the Demo API. Would you like to use the Demo API? If you are not a tester or demonstrator for the application, please select 'No'.", "Yes", "No"))
                {
                    App.DataManager.UseDemoEnvironment();
                    Settings.UsesDemoEnvironment = true;
                }
                else
                {
                    App.DataManager.UseProductionEnvironment();
                    Settings.UsesTestEnvironment = false;
                }
                // The client is configured only after the environment has been chosen.
                App.DataManager.ConfigureClient();

                await AuthenticationSuccessful();

                // Pin is cleared only after AuthenticationSuccessful, which still needs it for the
                // biometrics screen.
                Pin = "";
                Settings.LockedTime = null;
                Settings.FailedLoginAttempts = 0;
                Settings.FailedFingerprintLoginAttempts = 0;
            }
            catch (Exception ex)
            {
                // On failure the entry is cleared and redrawn so the user can retry.
                Pin = "";
                setPinTextLabel(0, digitsInPin);

                await DisplayAlert("Error", ex.Message, "OK");
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shows a tinted tick for 250 ms before navigating. It then resets lockout counters and
        /// marks the welcome page as shown.
        /// </summary>
        async Task AuthenticationSuccessful()
        {
            App.BiometricsScanningOccuring = false;
            App.manager.CancelDecryption();
            App.SetTheme();
            App.Authenticator = new Authentication(App.manager);
            LockIcon.Source = "";
            LockIcon.TintColor = (Color)Application.Current.Resources["PrimaryAccentColor"];
            await DependencyService.Get<IFeedbackService>().PerformSuccess();
            LockIcon.Source = "Tick";
            await Task.Delay(250);
            
            // Devices that can enrol biometrics go to the enrolment screen with the PIN. Otherwise
            // the modal is closed.
            if (App.manager.CanEnrolBiometrics(out _))
                await Navigation.PushAsync(new BiometricsEnrolOnBoardingScreen(Pin));
            else
                await Navigation.PopModalAsync();

            Settings.LockedTime = null;
            Settings.FailedLoginAttempts = 0;
            Settings.FailedFingerprintLoginAttempts = 0;
            Settings.WelcomePageShown = true;
        }

        /// <summary>
        /// The pop is posted to the main thread, so Dismiss can be called from any thread.
        /// </summary>
        public void Dismiss()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Only phones switch the outer stack to a side-by-side layout in landscape; larger devices
        /// get padding from the large-screen handlers.
        /// </summary>
        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();
            On<iOS>().SetUseSafeArea(true);
           
                if (Device.Idiom == TargetIdiom.Phone)
                    outerStack.Orientation = StackOrientation.Horizontal;
        }

        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();
            On<iOS>().SetUseSafeArea(true);
            if (Device.Idiom == TargetIdiom.Phone)
                outerStack.Orientation = StackOrientation.Vertical;
        }

        /// <summary>
        /// The bottom padding is a quarter of the side margin: a margin of 80 gives sides of 80 and
        /// a bottom of 20.
        /// </summary>
        public override void OnLandscapeLargeScreen()
        {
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
            // Strips keypad prefixes so "Numpad5" and "Num5" both become "5".
            text = text.Replace("Numpad", "").Replace("Num", "");

            if (text == "\b" || text == "Del")
            {
                OnBackspaceButtonSelected();
                return;
            }

            // Enter moves to confirmation only when the Done button would be enabled; it is
            // otherwise ignored.
            if (new List<string>()
                { "\r", "\n", "Enter" }.Contains(text))
            {
                if (DoneButtonIsEnabled) 
                    await ChangeState();

                return;
            }
            
            // Any other key text is handed to OnPinButtonSelected as the selection.
            await OnPinButtonSelected(text);
        }
    }
}
