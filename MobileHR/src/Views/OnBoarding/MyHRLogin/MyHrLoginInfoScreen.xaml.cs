/*
 * Onboarding screen that sends the user to log in, then moves on automatically once a login
 * exists. Each time the page appears it checks for an access token or a demo sign-in. If either is
 * found, it disables the login button, fades the icon into an accent-coloured tick and pushes the
 * completion screen. The buttons open the permissions and consent screens as modal navigation
 * pages. Orientation overrides rearrange the layout.
 */
using System.Threading.Tasks;
using MobileHR.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace MobileHR.Views.OnBoarding.MyHRLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyHrLoginInfoScreen : BaseScreen
    {
        public string AppName
        {
            get => App.AppName;
        }

        /// <summary>
        /// The biometric type is queried from the platform only while the setting is empty, so
        /// later constructions reuse the stored value.
        /// </summary>
        public MyHrLoginInfoScreen()
        {
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
            
            // Load biometric type
            if (string.IsNullOrEmpty(Settings.BiometricAuthType))
                Settings.BiometricAuthType = DependencyService.Get<Data.IEnvironment>().BiometricAuthType();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await OnAppearingAuthCheck();
        }

        public async Task OnAppearingAuthCheck()
        {
            // && binds tighter than ||, so a demo sign-in passes even when Authenticator is null.
            if(App.Authenticator != null && App.Authenticator.HasAccessToken()  || Settings.DemoAccountSignedIn)
            {
                // The button stays disabled through the whole sequence, about 1.45 s (250 + 100 +
                // 100 + 1000 ms), before navigation.
                loginToMyHrButton.IsEnabled = false;
                await Task.Delay(250);
                await icon.FadeTo(0, 100);
                icon.Source = "Tick";
                icon.TintColor = (Color)Application.Current.Resources["PrimaryAccentColor"];
                await icon.FadeTo(1, 100);
                await Task.Delay(1000);
                await Navigation.PushAsync(new OnBoardingCompleteScreen());
            }
        }

        public async void OpenMyHrLoginScreen(object sender, System.EventArgs args)
        {
            await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new MyGovPermissionsScreen()));
        }

        private async void OpenPrivacy_Clicked(object sender, System.EventArgs args)
        {
            await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new ConsentInformationScreen(true)));
        }
        
        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();
            
            On<iOS>().SetUseSafeArea(true);
            
            // In landscape the content sits side by side with the end stack centred. In portrait
            // it stacks vertically with the end stack pinned to the bottom.
            contentView.Orientation = StackOrientation.Horizontal;
            endStack.VerticalOptions = LayoutOptions.Center;
        }

        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();

            On<iOS>().SetUseSafeArea(true);
            
            contentView.Orientation = StackOrientation.Vertical;
            endStack.VerticalOptions = LayoutOptions.End;
        }

        public override void OnLandscapeLargeScreen()
        {
            // Only tablet and desktop idioms get this padding. For example, a margin of 80 gives
            // Thickness(80, 0, 80, 20).
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
        }
    }
}
