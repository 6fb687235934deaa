/*
 * Builds the tablet master-detail shell, with a record list in the master pane and a shared
 * articles screen in the detail pane, and adds helpers to show modal pages and open links
 * externally or in the system browser.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileHR.Model;
using MobileHR.Views.Main.Articles;
using MobileHR.Data;

namespace MobileHR.Views.Navigation
{
    public class NavigationManager : MasterDetailPage
    {
        private ArticlesScreen articlesScreen;
        public NavigationManager(List<RecordListEntryModel> recordList)
        {

            // Created once so that every reset of the detail pane reuses the same screen instance.
            articlesScreen = new ArticlesScreen(null);
            this.Master = new NavigationPage(new RecordSelectionTabletScreen(recordList, this))
            {
                Title = "Records",
                BarTextColor = Color.White
            }; ;
            this.Detail = CustomNavigationPage.NewNavigationPage(articlesScreen);
            // Starts with the master pane showing.
            this.IsPresented = true;
            this.BackgroundColor = Color.Gray;
            this.IconImageSource = "AllDocsIcon";

        }

        public void OpenArticlesScreen()
        {
            // A new navigation page drops any pages pushed onto the previous detail stack.
            this.Detail = CustomNavigationPage.NewNavigationPage(articlesScreen);
        }

        public async Task OpenModal(NavigationPage navPage)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(navPage);
        }
        public async Task OpenLink(string link)
        {
            // The Uri constructor throws on a null, relative or malformed link.
            await Launcher.OpenAsync(new Uri(link));
        }

        public async Task<bool> OpenInAppBrowser(string link)
        {
            return await Browser.OpenAsync(new Uri(link), new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Xamarin.Forms.Color.White,
                TitleMode = BrowserTitleMode.Show,

            });
        }
    }
}
