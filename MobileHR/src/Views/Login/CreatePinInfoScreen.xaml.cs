/*
 * Introduces PIN creation and moves the flow on once a PIN length is stored. The constructor hides
 * the back button and saves the device's biometric type if none is stored yet. Whenever the page
 * appears and settings hold more than three PIN digits, it animates a tick and pushes the next
 * login info screen. Otherwise the user opens PIN creation or a question screen modally.
 * Orientation overrides change the stack direction, and large-screen overrides add tablet margins.
 */
using System;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Views.OnBoarding.MyHRLogin;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace MobileHR.Views.Login
{
    public partial class CreatePINInfoScreen : BaseScreen
    {
        public CreatePINInfoScreen()
        {
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();

            // The platform service is only queried when no type is stored, so an existing value is
            // kept.
            if (string.IsNullOrEmpty(Settings.BiometricAuthType))
            {
                Settings.BiometricAuthType = DependencyService.Get<Data.IEnvironment>().BiometricAuthType();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A count of 4 or more passes; 3 or 0 leaves the screen waiting for input.
            if (Settings.DigitsInPin > 3)
            {
                // The button is disabled first so PIN creation cannot be started again during the
                // animation and delays.
                createPinButton.IsEnabled = false;

                await Task.Delay(250);
                // The image and tint are swapped while the icon is faded out, then it fades back
                // in.
                await icon.FadeTo(0, 100);

                icon.Source = "Tick";
                icon.TintColor = (Color)Application.Current.Resources["PrimaryAccentColor"];

                await icon.FadeTo(1, 100);

                await Task.Delay(1000);

                await Navigation.PushAsync(new MyHrLoginInfoScreen());
            }
        }

        public async void OpenPINCreationScreen(object sender, EventArgs args)
        {
            // Zero and an empty string go unchanged to the PIN creation screen.
            await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new CreatePINScreen(0, "")));
        }

        private async void ShowMoreContent(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new PINQuestionScreen()));
        }

        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();

            On<iOS>().SetUseSafeArea(true);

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
            base.OnLandscapeLargeScreen();

            // Bottom padding is a quarter of the side margin, so a margin of 80 gives 20.
            contentView.Padding = new Thickness(MobileHR.App.TabletHorizontalMargin, 0, MobileHR.App.TabletHorizontalMargin, MobileHR.App.TabletHorizontalMargin / 4);
        }

        public override void OnPortraitLargeScreen()
        {
            base.OnPortraitLargeScreen();

            contentView.Padding = new Thickness(MobileHR.App.TabletHorizontalMargin, 0, MobileHR.App.TabletHorizontalMargin, MobileHR.App.TabletHorizontalMargin / 4);
        }
    }
}
