/*
 * Shows the result of an authorization attempt and routes the user onward from it. Success or
 * failure is read from ErrorMessage, where null means success, and it picks the haptic feedback
 * played when the page is created. Completing either closes a modal during onboarding or replaces
 * the app's main page with a new navigation stack rooted at a prebuilt loading screen. Retry
 * returns to the root of the current stack instead. Orientation and device-size overrides
 * rearrange the same stacks.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Data;
using MobileHR.Data.Repositories;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using Page = Xamarin.Forms.Page;
using iOS = Xamarin.Forms.PlatformConfiguration.iOS;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorizationCompleteScreen : BaseScreen
    {
        public string ErrorMessage { get; set; } = null;
        /// <summary>
        /// Any non-null message, even an empty string, counts as failure.
        /// </summary>
        public bool WasSuccess => ErrorMessage == null;
        public string AppName => App.AppName;

        /// <summary>
        /// Built together with this page, so the same instance becomes the root of the new
        /// navigation page when Complete is pressed.
        /// </summary>
        Views.Main.Records.LoadingScreen homeScreen { get; set; } = new Views.Main.Records.LoadingScreen();
        

        public AuthorizationCompleteScreen()
        {
            InternalPageName = WasSuccess ? "AuthorizationSuccessScreen" : "AuthorizationFailedScreen";
            InitializeComponent();
            // Queued to run later on the main thread, so it reads AppName when it runs rather than
            // during construction.
            Device.BeginInvokeOnMainThread(() => {
                SetText();
            });
            NavigationPage.SetHasBackButton(this, false);

            // Also queued, so it reads ErrorMessage as it stands when it runs rather than at this
            // point in construction.
            Device.BeginInvokeOnMainThread( () => {
                if(WasSuccess)
                {
                    DependencyService.Get<IFeedbackService>().PerformSuccess();
                    // A successful authorization resets the stored record selection to the first
                    // record.
                    Settings.LastUsedRecordIndex = 0;
                }
                else
                {
                    DependencyService.Get<IFeedbackService>().PerformFailure();
                }
            });
        }

        private async Task ScaleImage()
        {
            await TickImage.ScaleTo(1, 500, Easing.SpringOut);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set again each time the page reappears, because opening the browser clears it.
            App.ShouldPushModal = true;
            Device.BeginInvokeOnMainThread(async () => {
                await ScaleImage();
            });

            if (App.DataManager.IsDemoEnvironment)
            {
                Settings.DemoAccountSignedIn = true;
            }
        }

        async void CompleteButton_Clicked(object sender, EventArgs e)
        {
            App.InSettingsModal = false;
            await DependencyService.Get<IFeedbackService>().PerformLight();

            // Unseen-content tracking is cleared before leaving this screen, whichever way the app
            // continues.
            var unseenContentRepository = new UnseenContentRepository(App.manager);
            unseenContentRepository.Clear();

            // During onboarding this page sits in a modal that is simply dismissed. Otherwise the
            // whole main page is swapped, which drops the existing navigation history.
            if (App.IsDoingOnBoarding )
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await Navigation.PopModalAsync();
                });
            }
            else
            {
                Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(homeScreen);
            } 

        }

        private void SetText()
        {
            Label1.Text = $"Access credentials are removed when resetting your profile (available on the login screen) or deleting {AppName} from your device.\n\nAlternatively, you may stop access by navigating to myhealthrecord.gov.au, signing into your My Health Record and then using the access control screen to remove access from {AppName}.\n\nDeleting {AppName} or stopping {AppName} from accessing your My Health Record does not mean you are cancelling your My Health Record. If you want to cancel your My Health Record, go to ";
        }

        async void OpenMyHealthRecord_Clicked(object sender, EventArgs e)
        {
            // Cleared before control passes to the browser, and set again by OnAppearing.
            App.ShouldPushModal = false;
            var url = new Uri("https://myhealthrecord.com.au");
            var options = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show,
            };

            // If the in-app browser reports that it could not open the address, the same address
            // is handed to the system launcher.
            if (!await Browser.OpenAsync(url, options))
            {
                await Launcher.OpenAsync(new Uri("https://myhealthrecord.com.au"));
            }
        }

        async void Retry_Clicked(object sender, EventArgs e)
        {
            await DependencyService.Get<IFeedbackService>().PerformLight();
            // Pops every page above the root of this navigation stack so the user can start the
            // flow again.
            await Navigation.PopToRootAsync();
        }

        void ShowAccessInfo_Clicked(object sender, EventArgs args)
        {
            // Swaps the short prompt for the expanded access information. Nothing here swaps it
            // back.
            changeLaterInfoInitialStack.IsVisible = false;
            changeLaterInfoStack.IsVisible = true;
        }

        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices(); 
            On<iOS>().SetUseSafeArea(true);
            // Landscape places the success content side by side and centres the end stack, while
            // portrait stacks it and pins the end stack to the bottom.
            successStack.Orientation = StackOrientation.Horizontal;
            endStack.VerticalOptions = LayoutOptions.Center;
        }

        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices(); 
            On<iOS>().SetUseSafeArea(true);
            successStack.Orientation = StackOrientation.Vertical;
            endStack.VerticalOptions = LayoutOptions.End;
        }

        public override void OnLandscapeLargeScreen()
        {
            if(Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Applies only on tablet or desktop. The bottom padding is a quarter of the side
                // margin, so a margin of 80 gives Thickness(80, 0, 80, 20).
                successStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin/4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Uses the same padding as landscape, so orientation changes on large screens
                // leave the margins unchanged.
                successStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin/4);
            }
        }
    }
}
