/*
 * Lists news articles and time-limited static messages on a screen whose layout depends on device
 * type. The constructor either takes a supplied article list or fetches articles, and on tablets
 * also fetches static messages; each fetch runs off the main thread, assigns the bound property on
 * the main thread, then lays views into a two-column grid. Tapping a tablet article view records
 * it, logs an analytics event and opens its link. Orientation hooks adjust padding for the iOS
 * safe area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Views.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileHR.Views.Main.Articles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlesScreen : BaseScreen
    {
        /// <summary>
        /// Backing field also read directly by GetArticles once the fetch has replaced it through
        /// the Articles setter.
        /// </summary>
        List<Data.Model.Article> articles = new List<Data.Model.Article>();
        public List<Data.Model.Article> Articles
        {
            get { return articles; }
            set { articles = value; OnPropertyChanged(nameof(Articles)); }
        }

        List<Data.StaticMessageEntry> staticMessages = new List<Data.StaticMessageEntry>();
        public List<Data.StaticMessageEntry> StaticMessages
        {
            get { return staticMessages; }
            // StaticMessageFrameIsVisible is derived from this list, so its change is raised here
            // too, keeping the frame binding in step.
            set { staticMessages = value; OnPropertyChanged(nameof(StaticMessages)); OnPropertyChanged(nameof(StaticMessageFrameIsVisible)); }
        }

        public bool StaticMessageFrameIsVisible
        {
            // False for both a null list and an empty one.
            get { return StaticMessages != null && StaticMessages.Any(); }
        }

        public bool IsPhone => Device.Idiom == TargetIdiom.Phone;


        public ArticlesScreen(List<Data.Model.Article> articles)
        {
            InitializeComponent();
            // A non-empty supplied list skips the title, both fetches and the tablet grid
            // building, so only bindings to Articles show it.
            if (articles != null && articles.Any())
            {
                Articles = articles;
                return;
            }
            Title = "Latest News and Articles";
            Device.InvokeOnMainThreadAsync(async () => await GetArticles());
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Static messages are fetched only on tablets; on other idioms StaticMessages
                // stays empty and the frame stays hidden.
                Device.InvokeOnMainThreadAsync(async () => await GetStaticMessagesList());
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only acts when the app's main page is a NavigationManager; otherwise nothing
            // changes.
            if (Xamarin.Forms.Application.Current.MainPage is NavigationManager nm)
            {
                nm.IsPresented = true;
            }
        }

        async Task GetStaticMessagesList()
        {
            await Task.Run(async () =>
            {
                // Only messages whose StartDate..EndDate window contains the current time are
                // kept; both ends are inclusive. The bound list is set on the main thread.
                var staticMessages = (await App.DataManager.GetStaticMessages()).Data.Where(i => i.StartDate <= DateTime.Now && i.EndDate >= DateTime.Now);
                await Device.InvokeOnMainThreadAsync(() => StaticMessages = staticMessages.OrderByDescending(i => i.ID).ToList());
            });
            
            // Messages fill the grid row by row in two columns: index 3 goes to column 1, row 1.
            var index = 0;
            foreach (var item in StaticMessages)
            {
                var messageView = new StaticMessageView
                {
                    Title = item.Title,
                    Description = item.Message,
                    EventDate = item.EventDate?.ToString("dd MMMM yyyy") ?? "",
                    Link = item.URL,
                    SourceImage = item.Image,
                    Emoji = item.Emoji
                };
                // The order comes from the descending ID sort above, so the highest ID sits
                // top-left.
                messagesTabletGrid.Children.Add(messageView, index % 2, index / 2);
                index++;
            }
        }

        async Task GetArticles()
        {
            // The field `articles` is read after this returns; it was replaced inside the lambda
            // through the Articles setter, run on the main thread for the bound list, so the loop
            // sees the fetched list, not the constructor argument.
            await Task.Run(async () => { var articles = App.DataManager.GetArticles(); await Device.InvokeOnMainThreadAsync(() => Articles = articles); });
            var artIndex = 0;

            // Phones get no views built here; they rely on the Articles binding alone.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                foreach (var item in articles)
                {
                    var articleView = new ArticleView
                    {
                        ID = item.ID,
                        Title = item.Title,
                        Description = item.Description,
                        PublishedDate = item.PublishedDate.ToString("dd MMMM yyyy") ?? "",
                        Link = item.Link,
                        SourceImage = item.ImageSource,
                    };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        Handle_ArticleClicked(s, e);
                    };
                    articleView.GestureRecognizers.Add(tapGestureRecognizer);
                    // Same two-column placement as the static messages: index 4 goes to column 0,
                    // row 2.
                    articlesTabletGrid.Children.Add(articleView, artIndex % 2, artIndex / 2);
                    artIndex++;
                }
            }

        }

        /// <summary>
        /// The sender is the ArticleView the tap recognizer was attached to, which supplies the ID
        /// and link.
        /// </summary>
        async void Handle_ArticleClicked(object sender, EventArgs args)
        {

            var article = sender as ArticleView;
            // The article ID is stored through the repository before the link opens.
            new Data.Repositories.ArticleRepository(App.manager).Add(article.ID);
            // Tapped is held true around the open, with short delays, and cleared at the end.
            article.Tapped = true;

            await Task.Delay(100);

            var analyticsDictionary = new System.Collections.Generic.Dictionary<string, string> {
                    {
                        "URL", article.Link
                    }
                };
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Article opened", analyticsDictionary);

            // When the in-app browser call returns false, the link is handed to the system
            // launcher instead.
            if (!await Xamarin.Essentials.Browser.OpenAsync(new Uri(article.Link), new Xamarin.Essentials.BrowserLaunchOptions
            {
                LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,

                PreferredToolbarColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Xamarin.Forms.Color.White,
                TitleMode = Xamarin.Essentials.BrowserTitleMode.Show
            }))
                await Xamarin.Essentials.Launcher.OpenAsync(new Uri(article.Link));

            await Task.Delay(200);
            article.Tapped = false;
        }

        public async void Menu_Clicked(object sender, EventArgs e)
        {
            // Runs through the base screen's SingleRunAsync before logging and showing the
            // settings modal.
            await SingleRunAsync(async () =>
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu opened");
                await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new SettingsModal()));
            });

        }

        public override void OnLandscape()
        {
            // In landscape, the safe area's left inset is used as padding on both left and right
            // sides, with no vertical padding.
            var insets = On<Xamarin.Forms.PlatformConfiguration.iOS>()
            .SafeAreaInsets();
            containingView.Padding = new Thickness(insets.Left, 0);
        }

        public override void OnPortrait()
        {
            // Portrait removes all padding.
            containingView.Padding = new Thickness(0);
        }
    }
}
