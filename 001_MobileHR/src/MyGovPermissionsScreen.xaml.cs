using MobileHR.Model;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGovPermissionsScreen : BaseScreen, IModalPage
    {
        /// <summary>
        /// Help button handler; async void because it is an event handler, so an exception thrown
        /// after the first await is not returned to the caller.
        /// </summary>
        async void NextButton_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Help with myGov Selected");
            App.ShouldPushModal = false;
            var uri = new Uri(REGISTER_HELP_URL);
            var success = await Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show,
            });
            // When the in-app browser reports failure, the same help page is handed to the system
            // launcher instead.
            if (!success)
            {
                await Launcher.OpenAsync(new Uri(REGISTER_HELP_URL));
            }
        }
    }
}
