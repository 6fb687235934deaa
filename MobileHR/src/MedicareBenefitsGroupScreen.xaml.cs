/*
 * Loads and shapes the Medicare benefit list for the screen. LoadContent fetches claims through
 * LoadBenefits and sorts them newest first into BenefitsList. It then groups them by practitioner
 * and by earlier years and raises change events, because the date-bucket properties are computed
 * on each read and cannot notify by themselves. ClearContent empties the same state in place, and
 * RefreshContent and RefreshCommand run clear-then-load. OnAppearing separately records the visit
 * time off the main thread and clears the dashboard's unseen flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace MobileHR
{
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {
        private bool isRefreshing;

        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                // The guard skips a change event when the value is unchanged, so repeated sets
                // from a bound refresh control do not re-notify.
                if (isRefreshing == value)
                    return;

                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        private ICommand refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                // The command is built on first read and then reused, so every binding shares one
                // instance.
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        private async Task ExecuteRefreshCommand()
        {
            // IsRefreshing brackets the whole clear-and-load, so a bound refresh indicator stays
            // on until loading finishes.
            IsRefreshing = true;
            await RefreshContent();
            IsRefreshing = false;
        }
        
        /// <summary>
        /// Each bucket re-filters BenefitsList against today's date on every read. Items with no
        /// Date fail these lifted comparisons, so they land in no bucket except OlderList.
        /// </summary>
        public List<GeneralListEntryModel> FutureList => BenefitsList.Where(i => i.Date?.Date > DateTime.Now.Date).ToList();

        public List<GeneralListEntryModel> TodayList => BenefitsList.Where(i => i.Date?.Date == DateTime.Now.Date).ToList();

        public List<GeneralListEntryModel> YesterdayList => BenefitsList.Where(i => i.Date?.Date == DateTime.Now.AddDays(-1).Date).ToList();

        /// <summary>
        /// Covers 2 to 7 days ago, inclusive. For example, on the 20th it takes items from the 13th
        /// through the 18th, and LastWeekList starts at the 12th.
        /// </summary>
        public List<GeneralListEntryModel> ThisWeekList => BenefitsList.Where(i => i.Date?.Date <= DateTime.Now.AddDays(-2).Date && i.Date?.Date >= DateTime.Now.AddDays(-7).Date).ToList();

        public List<GeneralListEntryModel> LastWeekList => BenefitsList.Where(i => i.Date?.Date < DateTime.Now.AddDays(-7).Date && i.Date?.Date >= DateTime.Now.AddDays(-14).Date).ToList();

        public List<GeneralListEntryModel> TwoWeeksAgoList => BenefitsList.Where(i => i.Date?.Date < DateTime.Now.AddDays(-14).Date && i.Date?.Date >= DateTime.Now.AddDays(-21).Date).ToList();

        public List<GeneralListEntryModel> ThreeWeeksAgoList => BenefitsList.Where(i => i.Date?.Date < DateTime.Now.AddDays(-21).Date && i.Date?.Date >= DateTime.Now.AddDays(-28).Date).ToList();

        public List<GeneralListEntryModel> LastMonthList => BenefitsList.Where(i => i.Date?.Date < DateTime.Now.AddDays(-28).Date && i.Date?.Date >= DateTime.Now.AddDays(-56).Date).ToList();

        /// <summary>
        /// Items more than 56 days old but still in the current calendar year; earlier years belong
        /// to OlderList.
        /// </summary>
        public List<GeneralListEntryModel> ThisYearList => BenefitsList.Where(i => i.Date?.Date < DateTime.Now.AddDays(-56).Date && i.Date?.Date.Year == DateTime.Now.Date.Year).ToList();

        /// <summary>
        /// GetValueOrDefault turns a missing Date into year 1, so undated items always fall here.
        /// Early in January, items from late December match both this and a week bucket.
        /// </summary>
        public List<GeneralListEntryModel> OlderList => BenefitsList.Where(i => i.Date.GetValueOrDefault().Date.Year < DateTime.Now.Date.Year).ToList();

        /// <summary>
        /// Each flag re-runs its bucket's filter rather than caching a result.
        /// </summary>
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
        
        public bool HasBenefits => BenefitsList.Any();

        public string UpdateBenefitsLink { get; set; } = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/manage-medicare-information";

        /// <summary>
        /// Source for every bucket and grouping. LoadContent replaces the instance, while
        /// ClearContent empties it in place.
        /// </summary>
        public List<GeneralListEntryModel> BenefitsList = new List<GeneralListEntryModel>();

        /// <summary>
        /// Key is the practitioner name and value is the number of benefit items for that name.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> Practitioners { get; set; } = new ObservableCollection<KeyValuePair<string, int>>();

        /// <summary>
        /// Key is a year string or "Unavailable Date", and value is that group's items.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>> Years { get; set; } = new ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>>();

        public MedicareBenefitsGroupScreen()
        {
            InitializeComponent();

            BindableLayout.SetItemTemplate(practitionersView, PractitionerTemplate);
            // Each of these nine bucket layouts gets its own template instance, since
            // CreateGroupItemTemplate returns a new one per call.
            foreach (StackLayout list in new[] { futureView, todayView, yesterdayView, thisWeekView, lastWeekView, twoWeeksAgoView, threeWeeksAgoView, lastMonthView, thisYearView })
            {
                BindableLayout.SetItemTemplate(list, CreateGroupItemTemplate());
            }
        }

        public override async Task LoadContent()
        {
            IsBusy = true;
            OnPropertyChanged("SelectedProfile");

            // The range runs from 30 years back to one year ahead so future-dated items can
            // appear. LoadBenefits may split it into many requests if the server asks to narrow
            // it.
            BenefitsList = await LoadBenefits(DateTime.Now.AddYears(-30), DateTime.Now.AddYears(1));

            // LoadBenefits concatenates split ranges without re-sorting, so this global sort is
            // needed. Missing dates sort as lowest and end up last.
            BenefitsList = BenefitsList.OrderByDescending(i => i.Date).ToList();

            if (BenefitsList.Any())
            {
                GroupBenefits();

                // CheckForNewContent runs on a pool thread and is awaited before the notifications
                // below.
                await Task.Run(() => CheckForNewContent());
            }

            // These events make bindings re-read the computed lists and flags; without them the
            // sections would keep their old contents.
            IsBusy = false;
            OnPropertyChanged("Practitioners");
            OnPropertyChanged("Years");
            OnPropertyChanged("FutureList");
            OnPropertyChanged("HasFuture");
            OnPropertyChanged("TodayList");
            OnPropertyChanged("HasToday");
            OnPropertyChanged("YesterdayList");
            OnPropertyChanged("HasYesterday");
            OnPropertyChanged("ThisWeekList");
            OnPropertyChanged("HasThisWeek");
            OnPropertyChanged("LastWeekList");
            OnPropertyChanged("HasLastWeek");
            OnPropertyChanged("TwoWeeksAgoList");
            OnPropertyChanged("HasTwoWeeksAgo");
            OnPropertyChanged("ThreeWeeksAgoList");
            OnPropertyChanged("HasThreeWeeksAgo");
            OnPropertyChanged("LastMonthList");
            OnPropertyChanged("HasLastMonth");
            OnPropertyChanged("ThisYearList");
            OnPropertyChanged("HasThisYear");
            OnPropertyChanged("OlderList");
            OnPropertyChanged("HasOlder");
            OnPropertyChanged("HasBenefits");

            // Queued on the main thread, so it runs after the current work there, including the
            // notifications above.
            Device.BeginInvokeOnMainThread(RemoveFirstLineInStack);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The settings, repository write and navigation lookup run off the UI thread. Only the
            // dashboard flag change goes back to the main thread.
            Task.Run(() =>
            {
                // Only a progress of exactly 5 is advanced; any other value is left as it is.
                if (Settings.RateAppProgress == 5)
                {
                    Settings.RateAppProgress = 6;
                }

                var unseenRepo = new UnseenContentRepository(App.manager);
                unseenRepo.SetMedicareBenefitsLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);

                // If no dashboard is on the navigation stack, the visit is still recorded but no
                // flag is cleared.
                var homeScreen = Application.Current.MainPage.Navigation.NavigationStack?.OfType<RecordDashboardScreen>()?.FirstOrDefault();
                if (homeScreen != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        homeScreen.BenefitsHasUnseenContent = false;
                    });
                }
            });
        }

        public override void ClearContent()
        {
            // The lists are cleared in place, and then every dependent property is re-announced so
            // the sections empty at once.
            errorMessageBox.Children.Clear();

            BenefitsList.Clear();
            Practitioners.Clear();
            Years.Clear();
            OnPropertyChanged("Practitioners");
            OnPropertyChanged("Years");
            OnPropertyChanged("HasBenefits");
            OnPropertyChanged("FutureList");
            OnPropertyChanged("HasFuture");
            OnPropertyChanged("TodayList");
            OnPropertyChanged("HasToday");
            OnPropertyChanged("YesterdayList");
            OnPropertyChanged("HasYesterday");
            OnPropertyChanged("ThisWeekList");
            OnPropertyChanged("HasThisWeek");
            OnPropertyChanged("LastWeekList");
            OnPropertyChanged("HasLastWeek");
            OnPropertyChanged("TwoWeeksAgoList");
            OnPropertyChanged("HasTwoWeeksAgo");
            OnPropertyChanged("ThreeWeeksAgoList");
            OnPropertyChanged("HasThreeWeeksAgo");
            OnPropertyChanged("LastMonthList");
            OnPropertyChanged("HasLastMonth");
            OnPropertyChanged("ThisYearList");
            OnPropertyChanged("HasThisYear");
            OnPropertyChanged("OlderList");
            OnPropertyChanged("HasOlder");
        }

        public async Task RefreshContent()
        {
            IsBusy = true;
            ClearContent();

            await LoadContent();
            IsBusy = false;
        }

        private void GroupBenefits()
        {
            try
            {
                if (BenefitsList.Any())
                {
                    // Items whose source is not an ExplanationOfBenefitItemModel are grouped under
                    // a null name.
                    var tempList = BenefitsList?.GroupBy(x => (x.SourceItem as ExplanationOfBenefitItemModel)?.PractitionerName)?.ToDictionary(d => d.Key, d => d?.ToList());
                    // Names are sorted so practitioners appear alphabetically. Each loop iteration
                    // has its own captured variable, so every queued add uses its own name.
                    foreach (string type in tempList.Keys?.OrderBy(i => i))
                    {
                        // Adds are queued on the main thread because the collection's change
                        // events drive the UI. They run after this method returns.
                        Device.BeginInvokeOnMainThread(() => Practitioners.Add(new KeyValuePair<string, int>(type, tempList[type].Count())));
                    }
                    OnPropertyChanged("Practitioners");

                    // A missing Date counts as DateTime.MinValue here, so undated items join this
                    // list and form the "Unavailable Date" group.
                    var olderItemsList = BenefitsList?.Where(i => (i?.Date ?? DateTime.MinValue).Year < DateTime.Now.Year)?.ToList();
                    if (olderItemsList.Any())
                    {
                        var tempItemsList = olderItemsList?.GroupBy(item => !item.Date.HasValue ? "Unavailable Date" : item.Date.Value.Year.ToString())
                            ?.ToDictionary(d => d.Key, d => d?.ToList());
                        // Descending string order puts four-digit years newest first, for example
                        // "2021" before "2019".
                        foreach (string year in tempItemsList?.Keys?.OrderByDescending(i => i))
                        {
                            Device.BeginInvokeOnMainThread(() => Years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(year, tempItemsList[year])));
                        }
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException is reported and swallowed; other exceptions reach
                // LoadContent.
                Crashes.TrackError(e);
            }
            // Raised even after a caught error, so the bound year list still re-reads whatever was
            // queued.
            OnPropertyChanged("Years");
        }
    }
}
