/*
 * Shows a full-screen page telling the user the installed app version is out of date, and opens
 * the platform's store listing so they can update. The constructor's flag chooses between a soft
 * prompt, which rewrites the title and body text, and a hard block, which removes the toolbar
 * items and the back button. The orientation overrides set the margins and padding of contentView
 * from the iOS safe-area insets and a shared tablet margin.
 */
using System;
using MobileHR.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace MobileHR.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionOutdatedScreen : BaseScreen
    {
        public string AppName => App.AppName;

        /// <summary>
        /// Any platform other than Android, including iOS, gets "App Store".
        /// </summary>
        public string StoreName => Device.RuntimePlatform == Device.Android ? "Play Store" : "App Store";

        public bool IsEvtezo => App.AppName == "Evtezo";

        public VersionOutdatedScreen(bool allowLogin)
        {
            // This asks iOS to present the page full screen when it is shown modally.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FullScreen);
            InitializeComponent();

            if (allowLogin)
            {
                titleText.Text = "New version available";
                latestText.Text = "To get the latest features and security patches, please install the latest update.";
            }
            else
            {
                // When login isn't allowed, the toolbar items and back button are removed, so the
                // page offers fewer ways to leave it.
                ToolbarItems.Clear();
                NavigationPage.SetHasBackButton(this, false);
            }
        }

        /// <summary>
        /// This is async void because it is an event handler, so an exception from Launcher can't
        /// reach the caller.
        /// </summary>
        public async void OpenStorePage(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Launcher.OpenAsync(new Uri("https://itunes.apple.com/au/app/evtezo/idYOUR_APP_STORE_ID?mt=8"));
            }
            else
            {
                await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_PLAY_STORE_PACKAGE_ID"));
            }
        }

        async void Dismiss_Clicked(object sender, EventArgs args)
        {
            // This pops the top modal page, so it assumes this page was pushed modally.
            await Navigation.PopModalAsync();
        }

        public override void OnLandscape()
        {
            Thickness safeArea = On<iOS>().SafeAreaInsets();
            // In landscape, the side insets keep content clear of the notch, and the top margin
            // stays at zero.
            contentView.Margin = new Thickness(safeArea.Left, 0, safeArea.Right, safeArea.Bottom);
        }

        public override void OnPortrait()
        {
            Thickness safeArea = On<iOS>().SafeAreaInsets();
            contentView.Margin = new Thickness(0, 0, 0, safeArea.Bottom);
        }

        public override void OnLandscapeLargeScreen()
        {
            // Bottom padding is a fifth of the side margin, so a margin of 100 gives 20.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 5);
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
                contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 5);
        }
    }
}
