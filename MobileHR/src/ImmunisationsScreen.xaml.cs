/*
 * Shows one patient's immunisation history, turning a loaded list of records into count tiles,
 * date buckets and groups by earlier year. LoadContent loads the records off the UI thread, builds
 * the Years groups and then raises change notifications, because every count, bucket and Has flag
 * is worked out again from Immunisations each time it is read. RefreshContent runs ClearContent
 * before LoadContent, so each reload starts from empty Years and Immunisations. OnAppearing stores
 * the time of this visit, and CheckForNewContent compares entry dates against the stored visit
 * time to set the dashboard's unseen-content flag. Tap handlers open detail or filtered list
 * screens, and the orientation overrides pad the stacks for safe-area insets.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MobileHR.Model;
using MobileHR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using MobileHR.Views;
using Task = System.Threading.Tasks.Task;
using MobileHR.Data.Repositories;

namespace MobileHR
{
    public partial class ImmunisationsScreen : PatientBaseScreen
    {
        /// <summary>
        /// Backing field for IsRefreshing, the flag that the pull-to-refresh binding reads and
        /// writes.
        /// </summary>
        private bool isRefreshing;
        private ICommand refreshCommand;

        #region Properties
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                // Returning early on an unchanged value means no PropertyChanged event is raised
                // when nothing changed.
                if (isRefreshing == value) return;
                isRefreshing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards, so
        /// the binding always holds one command object.
        /// </summary>
        public ICommand RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
        private async Task ExecuteRefreshCommand()
        {
            // The flag is raised before the reload and lowered only after RefreshContent has
            // finished, so the refresh indicator stays up for the whole reload.
            IsRefreshing = true;
            await RefreshContent();
            IsRefreshing = false;
        }

        /// <summary>
        /// The category is matched against an exact string, and Confirmed_Clicked filters on the
        /// same text. Because the count is recomputed on every read, the view only updates when
        /// PropertyChanged is raised for it.
        /// </summary>
        public int ConfirmedCount => Immunisations.Count(i => i.Category == "Confirmed Immunisation");
        public int CancelledCount => Immunisations.Count(i => i.Category == "Cancelled Immunisation");
        public DocumentReferenceModel Document { get; set; }
        public bool HasSourceDoc => Document != null;
        public string UpdateImmunisationsLink { get; set; } = "https://www.humanservices.gov.au/individuals/services/medicare/australian-immunisation-register";

        /// <summary>
        /// Each bucket list is rebuilt on every read against the current day, and the matching Has
        /// flag reads it again. Entries without a date become DateTime.MinValue through
        /// GetValueOrDefault, so they fail the future test and land in OlderList.
        /// </summary>
        public List<GeneralListEntryModel> FutureList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date > DateTime.Now.Date).ToList();
        public List<GeneralListEntryModel> TodayList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date == DateTime.Now.Date).ToList();
        public List<GeneralListEntryModel> YesterdayList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date == DateTime.Now.AddDays(-1).Date).ToList();
        /// <summary>
        /// Covers entries 2 to 7 days old, counting both ends. An entry 7 days old falls here, and
        /// one 8 days old falls in LastWeekList.
        /// </summary>
        public List<GeneralListEntryModel> ThisWeekList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date <= DateTime.Now.AddDays(-2).Date
                                                                                 && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-7).Date).ToList();
        public List<GeneralListEntryModel> LastWeekList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-7).Date
                                                                                  && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-14).Date).ToList();
        public List<GeneralListEntryModel> TwoWeeksAgoList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-14).Date
                                                                                     && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-21).Date).ToList();
        public List<GeneralListEntryModel> ThreeWeeksAgoList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-21).Date
                                                                                       && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-28).Date).ToList();
        /// <summary>
        /// Covers entries 29 to 56 days old and has no year test. Early in a year, an entry from
        /// last December can therefore match both this list and OlderList.
        /// </summary>
        public List<GeneralListEntryModel> LastMonthList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-28).Date
                                                                                  && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-56).Date).ToList();
        /// <summary>
        /// Covers entries more than 56 days old that are still in the current calendar year.
        /// Earlier years go to OlderList and to the Years groups.
        /// </summary>
        public List<GeneralListEntryModel> ThisYearList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-56).Date
                                                                                 && i.Date.GetValueOrDefault().Date.Year == DateTime.Now.Date.Year).ToList();
        public List<GeneralListEntryModel> OlderList => Immunisations.Where(i => i.Date.GetValueOrDefault().Date.Year < DateTime.Now.Date.Year).ToList();

        public bool HasFuture => FutureList.Any();
        public bool HasToday => TodayList.Any();
        public bool HasYesterday => YesterdayList.Any();
        public bool HasThisWeek => ThisWeekList.Any();
        public bool HasLastWeek => LastWeekList.Any();
        public bool HasTwoWeeksAgo => TwoWeeksAgoList.Any();
        public bool HasThreeWeeksAgo => ThreeWeeksAgoList.Any();
        public bool HasLastMonth => LastMonthList.Any();
        public bool HasThisYear => ThisYearList.Any();
        public bool HasOlder => OlderList.Any();
        public bool HasImmunisations => Immunisations.Any();

        /// <summary>
        /// The list is replaced as a whole in LoadImmunisations and emptied in ClearContent. All
        /// the computed properties above read from it.
        /// </summary>
        private List<GeneralListEntryModel> Immunisations { get; set; } = new List<GeneralListEntryModel>();
        /// <summary>
        /// Each pair holds a year as text and that year's entries, newest first, in the order the
        /// years were first met in Immunisations.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>> Years { get; set; } = new ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>>();
        #endregion

        #region Constructor
        public ImmunisationsScreen()
        {
            InitializeComponent();
        }
        #endregion

        #region Page Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The visit bookkeeping runs on a background task, so the page appears without waiting
            // for the repository write.
            Task.Run(() =>
            {
                App.ShouldPushModal = true;
                // The rating progress moves from 5 to 6 only when it is exactly 5. Any other value
                // is left as it is.
                if (Settings.RateAppProgress == 5)
                    Settings.RateAppProgress = 6;

                // Stores now as the last visit for the current record, which CheckForNewContent
                // later compares entry dates against.
                new UnseenContentRepository(App.manager).SetImmunisationsLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);

                if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>()?.FirstOrDefault() is RecordDashboardScreen homeScreen)
                {
                    // The dashboard flag is a property of another page, so it is set through the
                    // main thread rather than from the background task.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        homeScreen.ImmsHasUnseenContent = false;
                    });
                }
            });
        }

        public override void ClearContent()
        {
            base.ClearContent();

            // Every bound property is notified after clearing, because the counts, buckets and
            // flags are getters over Immunisations. Bindings would otherwise keep their old
            // values.
            DocumentErrors.Children.Clear();
            Years.Clear();
            Immunisations.Clear();
            OnPropertyChanged(nameof(Immunisations));
            OnPropertyChanged(nameof(ConfirmedCount));
            OnPropertyChanged(nameof(CancelledCount));
            OnPropertyChanged(nameof(Years));

            OnPropertyChanged(nameof(FutureList));
            OnPropertyChanged(nameof(HasFuture));

            OnPropertyChanged(nameof(TodayList));
            OnPropertyChanged(nameof(HasToday));

            OnPropertyChanged(nameof(YesterdayList));
            OnPropertyChanged(nameof(HasYesterday));

            OnPropertyChanged(nameof(ThisWeekList));
            OnPropertyChanged(nameof(HasThisWeek));

            OnPropertyChanged(nameof(LastWeekList));
            OnPropertyChanged(nameof(HasLastWeek));

            OnPropertyChanged(nameof(TwoWeeksAgoList));
            OnPropertyChanged(nameof(HasTwoWeeksAgo));

            OnPropertyChanged(nameof(ThreeWeeksAgoList));
            OnPropertyChanged(nameof(HasThreeWeeksAgo));

            OnPropertyChanged(nameof(LastMonthList));
            OnPropertyChanged(nameof(HasLastMonth));

            OnPropertyChanged(nameof(ThisYearList));
            OnPropertyChanged(nameof(HasThisYear));

            OnPropertyChanged(nameof(OlderList));
            OnPropertyChanged(nameof(HasOlder));

            // Clearing Document makes HasSourceDoc false, so the source-document part hides until
            // a reload sets it again.
            Document = null;
            OnPropertyChanged(nameof(HasSourceDoc));
            OnPropertyChanged(nameof(HasImmunisations));
        }

        public override async Task LoadContent()
        {
            IsBusy = true;
            OnPropertyChanged(nameof(SelectedProfile));
            // LoadImmunisations runs inside CatchExceptions. The notifications that follow are
            // raised only after the load has finished.
            await CatchExceptions(LoadImmunisations);
            OnPropertyChanged(nameof(Years));

            OnPropertyChanged(nameof(FutureList));
            OnPropertyChanged(nameof(HasFuture));

            OnPropertyChanged(nameof(TodayList));
            OnPropertyChanged(nameof(HasToday));

            OnPropertyChanged(nameof(YesterdayList));
            OnPropertyChanged(nameof(HasYesterday));

            OnPropertyChanged(nameof(ThisWeekList));
            OnPropertyChanged(nameof(HasThisWeek));

            OnPropertyChanged(nameof(LastWeekList));
            OnPropertyChanged(nameof(HasLastWeek));

            OnPropertyChanged(nameof(TwoWeeksAgoList));
            OnPropertyChanged(nameof(HasTwoWeeksAgo));

            OnPropertyChanged(nameof(ThreeWeeksAgoList));
            OnPropertyChanged(nameof(HasThreeWeeksAgo));

            OnPropertyChanged(nameof(LastMonthList));
            OnPropertyChanged(nameof(HasLastMonth));

            OnPropertyChanged(nameof(ThisYearList));
            OnPropertyChanged(nameof(HasThisYear));

            OnPropertyChanged(nameof(OlderList));
            OnPropertyChanged(nameof(HasOlder));

            OnPropertyChanged(nameof(HasImmunisations));

            // CheckForNewContent runs only after the load, because it needs Immunisations to be
            // filled before it compares dates.
            await Task.Run(() =>
            {
                CheckForNewContent();
            });

            IsBusy = false;
        }

        private async Task RefreshContent()
        {
            IsBusy = true;
            // Clearing first means LoadImmunisations begins from an empty Years list and builds no
            // groups on top of old ones.
            ClearContent();
            await LoadContent();
            IsBusy = false;
        }
        #endregion

        #region Helper Methods
        private async Task LoadImmunisations()
        {
            var tempimmunisations = new List<Data.Model.Immunisation>();

            // Fetching the records and wrapping each Data.Model.Immunisation in a
            // GeneralListEntryModel both happen off the UI thread. When nothing is returned,
            // Immunisations ends up empty and the Years step is skipped.
            await Task.Run(async () =>
            {
                tempimmunisations = await LoadImmunisationsDocument();

                Immunisations = new List<GeneralListEntryModel>();
                foreach (var i in tempimmunisations)
                {
                    Immunisations.Add(new GeneralListEntryModel(i));
                }
            });

            if (Immunisations.Any())
            {
                // The years are grouped off the UI thread in a list of their own: the bound Years is
                // only replaced once they are filled.
                var years = Years.ToList();
                // Any group already in Years is kept, and matching entries are added to its list.
                await Task.Run(() =>
                {
                    foreach (var i in Immunisations)
                    {
                        if (i.Date != null && i.Date.Value.Year < DateTime.Now.Year)
                        {
                            // Only dated entries of earlier years are grouped by year (the period
                            // buckets cover this year). Undated ones still count towards
                            // ConfirmedCount, CancelledCount and the period buckets.
                            if (!years.Any(y => y.Key == i.Date.Value.Year.ToString()))
                                years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(i.Date.Value.Year.ToString(), new List<GeneralListEntryModel>()));
                            // A group for this year was added just above when it was missing, so
                            // this lookup always finds one.
                            years.FirstOrDefault(y => y.Key == i.Date.Value.Year.ToString()).Value.Add(i);
                        }
                    }

                    foreach (var y in years)
                    {
                        // The comparison is reversed, so each year's list is sorted newest first.
                        // A November entry sorts before a May entry of the same year.
                        y.Value.Sort((x, y) => y.Date.GetValueOrDefault().CompareTo(x.Date));
                    }
                });
                // A new collection is assigned and announced, rather than Years being changed item
                // by item.
                Years = new ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>>(years);
                OnPropertyChanged(nameof(Years));
            }

            Device.BeginInvokeOnMainThread(() =>
            {

            });

            OnPropertyChanged(nameof(HasSourceDoc));
            OnPropertyChanged(nameof(Document));
            OnPropertyChanged(nameof(Immunisations));
            OnPropertyChanged(nameof(ConfirmedCount));
            OnPropertyChanged(nameof(CancelledCount));
        }

        /// <summary>
        /// Tries the formats in turn. A plain eight-digit string parses with the first format. A
        /// longer string that fails both formats is cut to its first eight characters and parsed as
        /// a date alone. Strings shorter than eight characters, and null, throw from the last step.
        /// </summary>
        private DateTime? GetDate(string date)
        {
            try
            {
                return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            catch
            {
                try
                {
                    return DateTime.ParseExact(date, "yyyyMMddhhmmss+zzz", CultureInfo.InvariantCulture);
                }
                catch
                {
                    var horribleString = date.Substring(0, 8);
                    return DateTime.ParseExact(horribleString, "yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion

        #region Events
        private async void Handle_ItemSelected(object sender, EventArgs args)
        {
            if (sender != null)
                await SingleRunAsync(async () =>
                    {
                        // The tapped item's SourceItem is cast to the data record and wrapped
                        // again for ItemDetailsScreen. Any sender that is not a ListItem makes the
                        // Tapped assignment throw.
                        var item = (sender as ListItem)?.SourceItem as Data.Model.Immunisation;
                        (sender as ListItem).Tapped = true;
                        // The details screen is pushed modally inside a new navigation page.
                        // Tapped is cleared 300 ms after the push returns.
                        var nav = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel(item)));
                        await Navigation.PushModalAsync(nav);
                        await Task.Delay(300);
                        (sender as ListItem).Tapped = false;
                    });
        }

        private async void Confirmed_Clicked(object sender, EventArgs args)
        {
            if (sender != null)
                await SingleRunAsync(async () =>
                    {
                        (sender as MyHRListItemView).Tapped = true;
                        // Filters on the same category text as ConfirmedCount, so the tile's count
                        // and the list it opens agree.
                        await Navigation.PushAsync(new ItemListScreen(Immunisations.Where(i => i.Category == "Confirmed Immunisation").ToList(), "Confirmed Immunisations", ItemListEnum.Category, null));
                        await Task.Delay(300);
                        (sender as MyHRListItemView).Tapped = false;
                    });
        }


        private async void Cancelled_Clicked(object sender, EventArgs args)
        {
            if (sender != null)
                await SingleRunAsync(async () =>
                    {
                        (sender as MyHRListItemView).Tapped = true;
                        // Filters on the same category text as CancelledCount.
                        await Navigation.PushAsync(new ItemListScreen(Immunisations.Where(i => i.Category == "Cancelled Immunisation").ToList(), "Cancelled Immunisations", ItemListEnum.Category, null));
                        await Task.Delay(300);
                        (sender as MyHRListItemView).Tapped = false;
                    });
        }

        private async void Year_ItemClicked(object sender, EventArgs args)
        {
            if (sender != null)
                await SingleRunAsync(async () =>
                    {
                        (sender as MyHRListItemView).Tapped = true;
                        // The tapped item's text is used as the year and compared with each
                        // entry's Date.Year as a string. Undated entries have year 1 and match
                        // only "1".
                        var year = (sender as MyHRListItemView)?.Text;
                        await Navigation.PushAsync(new ItemListScreen(Immunisations?.Where(i => i.Date.GetValueOrDefault().Year.ToString() == year)?.ToList(), year, ItemListEnum.Year, null));
                        (sender as MyHRListItemView).Tapped = false;
                    });
        }
        #endregion

        #region Methods
        private void CheckForNewContent()
        {
            var repo = new UnseenContentRepository(App.manager);

            // An entry counts as new only if it is dated after the stored last visit. Undated
            // entries become DateTime.MinValue and are never new. This only ever sets the flag to
            // true; OnAppearing clears it.
            if (Immunisations.Any(i => i.Date.GetValueOrDefault() > repo.GetImmunisationsLastTimeVisited(Settings.LastUsedRecordIndex)))
            {
                var homeScreen = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack?.OfType<RecordDashboardScreen>()?.FirstOrDefault();
                if (homeScreen != null)
                {
                    homeScreen.ImmsHasUnseenContent = true;
                }
            }
        }
        #endregion

        #region Overrides
        public override void OnLandscape()
        {
            // In landscape, the left inset pads both sides of the item stack and the left edge of
            // the other stacks. The bottom inset stays on the item stack.
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            categoriesStack.Padding = new Thickness(safeAreaInsets.Left, 0);
            itemStack.Padding = new Thickness(safeAreaInsets.Left, 0, safeAreaInsets.Left, safeAreaInsets.Bottom);
            noItemsView.Padding = new Thickness(safeAreaInsets.Left, 0);
        }

        public override void OnPortrait()
        {
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            // Portrait removes the horizontal padding and keeps only the bottom safe-area inset on
            // the item stack.
            categoriesStack.Padding = 0;
            itemStack.Padding = new Thickness(0, 0, 0, safeAreaInsets.Bottom);
            noItemsView.Padding = 0;
        }


        public override void OnLandscapeLargeScreen()
        {
            // Only tablets and desktops get the wide margins. On phones the padding from the other
            // overrides stays in place.
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                // Uses the tablet margin on both sides and a quarter of it at the bottom, so a
                // margin of 80 gives a bottom padding of 20.
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }

        #endregion
    }
}
