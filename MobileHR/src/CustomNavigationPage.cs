/*
 * Builds the navigation page that the screens below wrap around each modal page they push, with
 * white bar text.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace MobileHR
{
    static public class CustomNavigationPage
    {
        public static NavigationPage NewNavigationPage(Page root)
        {
            var navPage = new NavigationPage(root)
            {
                BarTextColor = Color.White
            };
            // This setting applies only on iOS; other platforms ignore the platform-specific call.
            navPage.On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FullScreen);
            return navPage;
        }
    }
}
