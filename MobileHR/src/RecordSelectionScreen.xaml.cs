/*
 * Serves as the home screen. It greets the user by time of day, lists the available records, and
 * shows active static messages and recent articles. The constructor starts immunisation loading
 * for every record, plus the message and article fetches, without waiting for any of them. Results
 * reach the bound properties on the main thread. On first appearance it checks the installed
 * version against a server blacklist. Tapping a record makes it `App.SelectedProfile` and shows a
 * dashboard for it. Tapping an article records its ID and opens its link in a browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AppCenter.Analytics;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Helpers;
using MobileHR.Model;
using MobileHR.Views.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileHR
{
    public partial class RecordSelectionScreen : PatientBaseScreen
    {
        /// <summary>
        /// The setter raises a change notification so the bound list refreshes.
        /// `OpenRecord_Clicked` reads the backing field directly.
        /// </summary>
        public List<RecordListEntryModel> RecordList
        {
            get => recordList; set
            {
                recordList = value;
                OnPropertyChanged();
            }
        }

        private List<RecordListEntryModel> recordList = new List<RecordListEntryModel>();

        /// <summary>
        /// The setter also notifies the three derived properties, which have no storage of their
        /// own. Only replacing the list refreshes them; adding to it in place does not.
        /// </summary>
        public List<Article> Articles
        {
            get
            {
                return articles;
            }
            set
            {
                articles = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ArticlesLimited));
                OnPropertyChanged(nameof(HasRecentArticles));
                OnPropertyChanged(nameof(HasTooManyArticles));
            }
        }
        private List<Article> articles = new List<Article>();

        /// <summary>
        /// With five articles this returns the first two, and `HasTooManyArticles` is true.
        /// </summary>
        public List<Article> ArticlesLimited
        {
            get
            {
                return Articles.Take(2).ToList();
            }
        }

        public bool HasRecentArticles
        {
            get
            {
                return Articles.Any();
            }
        }

        public bool HasTooManyArticles
        {
            get
            {
                // Becomes true from three articles, as only two are shown, so "Show More" leads to
                // the rest.
                return Articles.Any() && Articles.Count() > 2;
            }
        }

        public List<StaticMessageEntry> StaticMessages
        {
            get
            {
                return staticMessages;
            }
            set
            {
                staticMessages = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StaticMessageFrameIsVisible));
            }
        }

        /// <summary>
        /// This is false both when the list is null and when it is empty.
        /// </summary>
        public bool StaticMessageFrameIsVisible
        {
            get
            {
                return StaticMessages != null && StaticMessages.Any();
            }
        }

        private List<StaticMessageEntry> staticMessages = new List<StaticMessageEntry>();

        /// <summary>
        /// The greeting is recomputed from the local clock on every read, and one branch always
        /// matches because hours run 0–23. For example, at 14:30 with given names "JANE MARY", the
        /// text is lowercased and then title-cased, giving "Good Afternoon, Jane Mary!".
        /// Lowercasing first is needed because `ToTitleCase` leaves all-capital words unchanged.
        /// Without names the result is "Good Afternoon!".
        /// </summary>
        public string WelcomeBackText
        {
            get
            {
                string greeting = "";
                int currentHour = DateTime.Now.Hour;

                if (currentHour >= 0 && currentHour < 12)
                {
                    greeting = "Good Morning";
                }
                else if (currentHour >= 12 && currentHour < 18)
                {
                    greeting = "Good Afternoon";
                }
                else if (currentHour >= 18)
                {
                    greeting = "Good Evening";
                }

                if (!string.IsNullOrEmpty(App.UserGivenNames))
                {
                    greeting += ", " + new System.Globalization.CultureInfo("en-US", false).TextInfo.ToTitleCase(App.UserGivenNames?.ToLower());
                }
                greeting += "!";

                return greeting;
            }
        }

        /// <summary>
        /// This is kept across taps so that reopening the selected record reuses the existing
        /// dashboard page.
        /// </summary>
        private RecordDashboardScreen dashboardScreen;
        /// <summary>
        /// This may be null, in which case the dashboard is pushed onto this page's own navigation
        /// stack instead.
        /// </summary>
        private NavigationManager navigationManager;

        public RecordSelectionScreen(List<RecordListEntryModel> recordList, NavigationManager navigationManager)
        {
            RecordList = recordList;
            this.navigationManager = navigationManager;

            Title = "Home";

            InitializeComponent();

            // One loader instance serves the immunisation loads of all records.
            var il = new ImmunisationLoader();

            // The collection initializer appends the message and article fetches after the
            // per-record immunisation tasks. The combined task is not awaited, so the constructor
            // returns at once while loading continues.
            Task.WhenAll(new List<Task>(from record in recordList select il.LoadImmunisations(record))
            {
                GetStaticMessagesList(),
                GetArticles()
            });
        }

        /// <summary>
        /// Used for adjusting layout when orientation changes
        /// </summary>
        public override void OnLandscape()
        {
            // Both sides are padded by the left safe-area inset, so content clears a notch
            // whichever way the device is turned.
            Thickness safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            containingView.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, 0);
        }

        /// <summary>
        /// Used for adjusting layout when orientation changes
        /// </summary>
        public override void OnPortrait()
        {
            containingView.Padding = new Thickness(0);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The fade runs only when the content is not yet fully opaque and takes 200 ms.
            if (contentView.Opacity < 1.0)
            {
                await contentView.FadeTo(1.0, 200);
            }
            // The flag limits the version check to the first appearance of this instance, not
            // every return to the screen.
            if (FirstTimeRun)
            {
                FirstTimeRun = false;
                await CheckIfOutdated();
            }
        }

        bool FirstTimeRun = true;

        /// <summary>
        /// When login is still allowed, the outdated-version screen is pushed modally over this
        /// page. Otherwise it replaces `MainPage`, taking this screen out of the navigation
        /// entirely. A null result, meaning no matching entry or a failed request, leaves the
        /// screen as it is.
        /// </summary>
        async Task CheckIfOutdated()
        {
            var outdatedVersion = await GetOutdatedVersionNumbers();

            if (outdatedVersion != null)
            {
                if (outdatedVersion.AllowLogin)
                    await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new Views.Login.VersionOutdatedScreen(outdatedVersion.AllowLogin)));
                else
                    Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new Views.Login.VersionOutdatedScreen(outdatedVersion.AllowLogin));
            }
        }

        /// <summary>
        /// The method is static and returns null both when the request fails and when no entry
        /// matches.
        /// </summary>
        public static async Task<VersionBlacklistEntry> GetOutdatedVersionNumbers()
        {
            var requestData = await App.DataManager.GetVersionBlacklist();

            if (requestData.WasSuccess)
            {
                // Returns the first entry whose version is a prefix of the installed version, whole
                // numbers only, or null when none matches; e.g. an entry "2.1" or "2.1." matches
                // "2.1.4" but not "2.10.0".
                return requestData.Data.Find(
                    delegate (VersionBlacklistEntry entry)
                    {
                        return (Settings.Current.VersionNumber + ".").StartsWith(entry.Version.TrimEnd('.') + ".", StringComparison.CurrentCulture);
                    }
                );
            }

            return null;
        }

        async void OpenRecord_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                var recordListEntry = ((sender as ProfileView).SourceItem as RelatedPerson);
                var record = new RecordListEntryModel(recordListEntry);

                // The entry is matched by IHI. If no entry matches, `FirstOrDefault` gives null
                // and `IndexOf` then stores -1.
                var selectedIndex = recordList.FirstOrDefault(i => i.IHI == record.IHI);

                Settings.LastUsedRecordIndex = recordList.IndexOf(selectedIndex);

                (sender as StackLayout).BackgroundColor = (Color)Application.Current.Resources["SelectionColor"];

                // For the already selected profile, the profile is refreshed and the dashboard is
                // created only if none exists yet. For a different profile, the old dashboard's
                // content refresh is cancelled before a new dashboard replaces it.
                if (App.SelectedProfile?.IHI == record.IHI)
                {
                    App.SelectedProfile = record;

                    if (dashboardScreen == null)
                    {
                        dashboardScreen = new RecordDashboardScreen();
                    }
                }
                else
                {
                    App.SelectedProfile = record;

                    if (dashboardScreen != null)
                    {
                        dashboardScreen.CancelContentRefresh();
                    }
                    dashboardScreen = new RecordDashboardScreen();
                }

                // With a navigation manager, the detail area is replaced by a new navigation page
                // wrapping the dashboard.
                if (navigationManager != null)
                {
                    navigationManager.Detail = CustomNavigationPage.NewNavigationPage(dashboardScreen);
                }
                else
                {
                    await Navigation.PushAsync(dashboardScreen);
                }

                (sender as StackLayout).BackgroundColor = Color.Transparent;
            });
        }

        /// <summary>
        /// The method hides the last child of the last `StackLayout` in `otherRecordsStack`, on the
        /// main thread. It does nothing when `RecordList` is empty or the last child is not a
        /// `StackLayout`.
        /// </summary>
        private void RemoveLastDividerFromList()
        {
            if (RecordList.Any())
            {
                var stack = otherRecordsStack?.Children?.LastOrDefault() as StackLayout;

                if (stack != null)
                {
                    Device.BeginInvokeOnMainThread(() => stack.Children.LastOrDefault().IsVisible = false);
                }
            }
        }

        async Task GetStaticMessagesList()
        {
            // The messages are fetched on a worker thread; the assignment to StaticMessages runs on
            // the main thread, since its change notifications update the bound views.
            await Task.Run(async () =>
            {
                var responseData = await App.DataManager.GetStaticMessages();

                // Only messages whose window includes the current time are kept, with both ends
                // inclusive. The sort below then puts the highest ID first.
                var requestData = responseData.Data.Where(i => i.StartDate <= DateTime.Now && i.EndDate >= DateTime.Now);

                Device.BeginInvokeOnMainThread(() => StaticMessages = requestData.OrderByDescending(i => i.ID).ToList());
            });
        }

        async Task GetArticles()
        {
            // The article fetch is a synchronous call, so it runs on a worker thread. The result
            // is assigned on the main thread because `Articles` raises notifications for bound
            // views.
            await Task.Run(() =>
            {
                var entries = new List<Article>();

                entries = App.DataManager.GetArticles();

                Device.BeginInvokeOnMainThread(() => Articles = entries);
            });
        }

        async void Handle_ArticleClicked(object sender, EventArgs args)
        {
            // The tapped article's ID is added to the article repository before the link opens.
            var Repository = new ArticleRepository(App.manager);

            var tappedArticle = (sender as ArticleView);

            Repository.Add(tappedArticle.ID);
            // `Tapped` stays true for the 100 ms delay plus the browser call and a further 200 ms,
            // then resets.
            tappedArticle.Tapped = true;

            await Task.Delay(100);

            Analytics.TrackEvent("Article Selected: " + tappedArticle.ID);

            var uri = new Uri(tappedArticle.Link);

            var options = new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show
            };

            // `Browser.OpenAsync` returns false when it cannot open the link, and the link is then
            // handed to `Launcher` instead.
            if (!await Xamarin.Essentials.Browser.OpenAsync(uri, options))
            {
                await Launcher.OpenAsync(new Uri(tappedArticle.Link));
            }

            await Task.Delay(200);

            tappedArticle.Tapped = false;
        }

        async void ShowAllRecentArticles_Clicked(object sender, EventArgs args)
        {
            // The full article list is passed, not the two-item `ArticlesLimited`.
            await Navigation.PushAsync(new Views.Main.Articles.ArticlesScreen(Articles));
        }
    }
}
