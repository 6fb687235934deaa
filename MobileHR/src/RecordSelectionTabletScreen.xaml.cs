/*
 * Home screen for tablets: it lists the user's records, previews up to two articles, shows static
 * messages that are currently active, and opens a record's dashboard in the navigation manager's
 * detail pane. The constructor binds the record list and starts immunisation loading and the
 * static-message fetch. On first appearance it checks the app's blacklist entry and may show the
 * outdated-version screen. Record taps reuse one dashboard while the same IHI stays selected and
 * build a new one when a different record is chosen. Selection highlighting is reset through
 * DeselectAllSelectableItems before the tapped item is coloured.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Model;
using MobileHR.Helpers;
using MobileHR.Model;
using MobileHR.Views.Login;
using MobileHR.Views.Main.Articles;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;

namespace MobileHR
{
    public partial class RecordSelectionTabletScreen : PatientBaseScreen
    {
        private List<RecordListEntryModel> recordList = new List<RecordListEntryModel>();
        
        public List<RecordListEntryModel> RecordList
        {
            get => recordList;
            set
            {
                recordList = value;
                // The view binds to this property, so the change must be announced after the field
                // is replaced.
                OnPropertyChanged(nameof(RecordList));
            }
        }

        private List<Article> articles = new List<Article>();

        public List<Article> Articles
        {
            get => articles;
            set
            {
                // ArticlesLimited, HasRecentArticles and HasTooManyArticles are computed from this
                // list, so each needs its own notification for bound views to refresh.
                articles = value;
                OnPropertyChanged(nameof(Articles));
                OnPropertyChanged(nameof(ArticlesLimited));
                OnPropertyChanged(nameof(HasRecentArticles));
                OnPropertyChanged(nameof(HasTooManyArticles));
            }
        }

        /// <summary>
        /// Preview of the first two articles, recomputed on each read.
        /// </summary>
        public List<Article> ArticlesLimited => Articles.Take(2).ToList();
        public bool HasRecentArticles => Articles.Any();
        /// <summary>
        /// True from three articles upward, when more articles exist than the two previewed.
        /// </summary>
        public bool HasTooManyArticles => Articles.Any() && Articles.Count() > 2;

        private List<StaticMessageEntry> staticMessages = new List<StaticMessageEntry>();
        public List<StaticMessageEntry> StaticMessages
        {
            get => staticMessages;
            set
            {
                staticMessages = value;
                OnPropertyChanged(nameof(StaticMessages));
                OnPropertyChanged(nameof(StaticMessageFrameIsVisible));
            }
        }

        /// <summary>
        /// Null-checked because the setter accepts any list reference, including null.
        /// </summary>
        public bool StaticMessageFrameIsVisible => StaticMessages != null && StaticMessages.Any();

        public string WelcomeBackText
        {
            get {
                string greetingText = "";

                // Hours 0–11 give morning, 12–17 afternoon and 18–23 evening; for example, at hour
                // 14 with no given names the result is "Good Afternoon!".
                int hour = DateTime.Now.Hour;
                if (hour >= 0 && hour < 12)
                {
                    greetingText = "Good Morning";
                }
                else if (hour >= 12 && hour < 18)
                {
                    greetingText  = "Good Afternoon";
                }
                else if (hour >= 18)
                {
                    greetingText  = "Good Evening";
                }

                if (!string.IsNullOrEmpty(App.UserGivenNames))
                {
                    // Convert to title case. ToTitleCase leaves fully uppercase words unchanged, so lower the text first.
                    greetingText += ", " + new CultureInfo("en-US", false).TextInfo.ToTitleCase(App.UserGivenNames?.ToLower());
                }
                
                greetingText += "!";
                return greetingText;
            }
        }

        /// <summary>
        /// Makes the outdated-version check in OnAppearing run once per instance, not on every
        /// return to this page.
        /// </summary>
        private bool FirstTimeRun = true;
        /// <summary>
        /// Kept between taps so reselecting the same record reuses its dashboard instead of
        /// rebuilding it.
        /// </summary>
        private RecordDashboardScreen dashboardScreen;
        private MobileHR.Views.Navigation.NavigationManager navigationManager;

        public RecordSelectionTabletScreen(List<RecordListEntryModel> recordList, MobileHR.Views.Navigation.NavigationManager navigationManager)
        {
            RecordList = recordList;
            this.navigationManager = navigationManager;
            Title = "Home";
            InitializeComponent();

            // Articles starts out highlighted as the selected item.
            articlesStack.BackgroundColor = (Color) Application.Current.Resources["SelectionColor"];
            
            ImmunisationLoader loader = new ImmunisationLoader();
            
            // Builds one immunisation-load task per record plus the static-message task; the tasks
            // start when created, and the constructor does not await the combined task.
            Task.WhenAll(new List<Task>(recordList.Select(record => loader.LoadImmunisations(record))) { GetStaticMessagesList() });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // Fades the content in only when it is not already fully opaque.
            if(contentView.Opacity < 1)
                await contentView.FadeTo(1, 200);
            
            if (FirstTimeRun)
            {
                FirstTimeRun = false;
                await CheckIfOutdated();
            }
            
            navigationManager.IsPresented = true;
        }

        async Task CheckIfOutdated()
        {
            
            // No entry means the app version is not listed, so nothing is shown.
            if(App.blackListEntry != null) {
                if (App.blackListEntry.AllowLogin)
                {
                    // When login is still allowed the outdated screen is pushed modally over this
                    // page, leaving the existing navigation stack in place.
                    await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new VersionOutdatedScreen(App.blackListEntry.AllowLogin)));
                }
                else
                {
                    // Otherwise the main page is replaced, which discards the current navigation
                    // stack.
                    Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new VersionOutdatedScreen(App.blackListEntry.AllowLogin));
                }
            }
        }

        async void OpenRecord_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                RelatedPerson person = (sender as ProfileView).SourceItem as RelatedPerson;
                RecordListEntryModel record = new RecordListEntryModel(person);

                // Looks up the tapped person's record by IHI; if none matches, existing is null
                // and IndexOf stores -1.
                var existing = recordList.FirstOrDefault(i => i.IHI == record.IHI);
                Settings.LastUsedRecordIndex = recordList.IndexOf(existing);
                
                DeselectAllSelectableItems();
                (sender as StackLayout).BackgroundColor = (Color) Application.Current.Resources["SelectionColor"];

                bool userOpenedRecordDashboardScreen = false;
                
                // Same IHI as the current selection: the profile object is replaced with the fresh
                // record, but an existing dashboard is kept.
                if (App.SelectedProfile?.IHI == record.IHI)
                {
                    App.SelectedProfile = record;
                    if (dashboardScreen == null)
                    {
                        dashboardScreen = new RecordDashboardScreen();
                    }

                    userOpenedRecordDashboardScreen = true;
                }
                else
                {
                    App.SelectedProfile = record;
                    if (dashboardScreen != null)
                    {
                        // Stops the old dashboard's refresh before it is replaced by one for the
                        // newly selected record.
                        dashboardScreen.CancelContentRefresh();
                    }
                    dashboardScreen = new RecordDashboardScreen();
                }


                if (navigationManager != null)
                {
                    // If the detail pane already shows a navigation page rooted at a dashboard,
                    // popping to root returns to it without rebuilding; otherwise the dashboard is
                    // set as a new detail page.
                    if (userOpenedRecordDashboardScreen && navigationManager.Detail is NavigationPage currentDetail && currentDetail.RootPage is RecordDashboardScreen)
                    {
                        await navigationManager.Detail.Navigation.PopToRootAsync();
                    }
                    else
                    {
                        navigationManager.Detail = CustomNavigationPage.NewNavigationPage(dashboardScreen);
                    }
                    
                    return;
                }

                // Without a navigation manager, the dashboard is pushed onto this page's own
                // stack.
                await Navigation.PushAsync(dashboardScreen);
            });
        }

        public void DeselectAllSelectableItems()
        {
            // Clears only StackLayouts that are direct children of Frames in the records stack;
            // other nesting keeps its colour.
            foreach (var child in otherRecordsStack.Children)
            {
                if (child as Frame != null)
                {
                    foreach (var frameChild in (child as Frame)!.Children)
                    {
                        var stackLayout = (frameChild as StackLayout);
                        if (frameChild as StackLayout != null)
                        {
                            (stackLayout!).BackgroundColor = Color.Transparent;
                        }
                    }
                }
            }

            // Also clears the two fixed menu items so only the next highlighted item stays
            // coloured.
            articlesStack.BackgroundColor = Color.Transparent;
            settingsStack.BackgroundColor = Color.Transparent;
        }

        void RemoveLastDividerFromList()
        {
            // With no records, the stack is left untouched.
            if (RecordList.Any())
            {
                // Hide the last divider
                if (otherRecordsStack?.Children?.LastOrDefault() is StackLayout stack)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Hides the last child of the last StackLayout, run on the main thread
                        // because it changes the view tree.
                        stack.Children.LastOrDefault().IsVisible = false;
                    });
                    
                }
            }
        }

        async Task GetStaticMessagesList()
        {

            // The messages are fetched on a background thread; the setter runs on the main thread,
            // since its change notifications update the bound views.
            await Task.Run(async () =>
            {
                // Keeps messages whose StartDate ≤ now ≤ EndDate, both bounds inclusive; the Where
                // is deferred, so it runs when ToList executes on the main thread.
                var array = (await App.DataManager.GetStaticMessages()).Data.Where(i => i.StartDate <= DateTime.Now && i.EndDate >= DateTime.Now);
                // Newest messages, by descending ID, appear first.
                Device.BeginInvokeOnMainThread(() => StaticMessages = array.OrderByDescending(i => i.ID).ToList());
            });
        }

        void OpenNewsArticlesScreen(object sender, EventArgs args)
        {
            DeselectAllSelectableItems();
            // Highlights the articles item after clearing every other selection.
            articlesStack.BackgroundColor = (Color) Application.Current.Resources["SelectionColor"];
            navigationManager.OpenArticlesScreen();
        }

        async void ShowAllRecentArticles_Clicked(object sender, EventArgs args)
        {
            // Opens the full list with the same Articles collection that fills the preview.
            await Navigation.PushAsync(new ArticlesScreen(Articles));
        }

        async void OpenSettings_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                await Navigation.PushAsync(new SettingsTabletScreen(navigationManager));
                return;
            });
        }

        /// <summary>
        /// Uses the iOS safe-area left inset as the padding on both sides, with no vertical
        /// padding.
        /// </summary>
        public override void OnLandscape()
        {
            var padding = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            containingView.Padding = new Thickness(padding.Left, 0, padding.Left, 0);
        }

        public override void OnPortrait()
        {
            // Portrait removes all padding set by OnLandscape.
            containingView.Padding = new Thickness(0);
        }
    }
}
