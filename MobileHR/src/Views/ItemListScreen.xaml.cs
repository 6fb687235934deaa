/*
 * Shows a titled list of entries, optionally with issue cards, and exposes bindable groupings of
 * those entries by how far their date lies from today. The constructor stores the entries and
 * issues, loads the XAML, then fills the issue stack and the per-year collection. The date bucket
 * properties are recomputed from Items and the current clock on every read. Tapping an entry marks
 * its row as tapped, opens the entry, and clears the mark after a short pause.
 */
using MobileHR.Controls;
using MobileHR.Model;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MobileHR.Data;
using MobileHR.Template;

namespace MobileHR.Views
{
    public partial class ItemListScreen : PatientBaseScreen
    {
        #region Properties

        ItemListEnum PageType;
        string ReadMoreLink { get; set; }
        public bool HasReadMoreLink { get { return ! string.IsNullOrEmpty(ReadMoreLink); } }
        public bool HasInfoText { get { return !string.IsNullOrEmpty(InfoText); } }
        public bool HasSourceText { get { return !string.IsNullOrEmpty(SourceText); } }
        /// <summary>
        /// Null and empty Items are treated the same here.
        /// </summary>
        public bool HasNoItems { get { return Items == null || Items.Count < 1; } }
        public bool HasIssues { get { return Issues != null && Issues.Any(); } }

        public List<GeneralListEntryModel> Items { get; set; } = new List<GeneralListEntryModel>();
        public string InfoText { get; set; } = "";
        public string SourceText { get; set; } = "";
        List<IssueModel> Issues { get; set; } = new List<IssueModel>();


        /// <summary>
        /// Each bucket filters Items against DateTime.Now on every read, so results shift when the
        /// day rolls over. A null Date becomes DateTime.MinValue through GetValueOrDefault. Its
        /// year is 1, so among these buckets such entries land only in OlderList.
        /// </summary>
        public List<GeneralListEntryModel> FutureList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date > DateTime.Now.Date).ToList(); } }
        public List<GeneralListEntryModel> TodayList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date == DateTime.Now.Date).ToList(); } }
        public List<GeneralListEntryModel> YesterdayList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date == DateTime.Now.AddDays(-1).Date).ToList(); } }
        /// <summary>
        /// Windows count back from today: this week is 2 to 7 days ago, last week 8 to 14, then 15
        /// to 21, 22 to 28, and last month 29 to 56.
        /// </summary>
        public List<GeneralListEntryModel> ThisWeekList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date <= DateTime.Now.AddDays(-2).Date && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-7).Date).ToList(); } }
        public List<GeneralListEntryModel> LastWeekList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-7).Date && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-14).Date).ToList(); } }
        public List<GeneralListEntryModel> TwoWeeksAgoList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-14).Date && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-21).Date).ToList(); } }
        public List<GeneralListEntryModel> ThreeWeeksAgoList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-21).Date && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-28).Date).ToList(); } }
        public List<GeneralListEntryModel> LastMonthList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-28).Date && i.Date.GetValueOrDefault().Date >= DateTime.Now.AddDays(-56).Date).ToList(); } }
        /// <summary>
        /// ThisYear takes entries older than 56 days that are still in the current calendar year.
        /// OlderList tests only the year, so on 3 January an entry dated 31 December of the prior
        /// year appears in both ThisWeekList and OlderList.
        /// </summary>
        public List<GeneralListEntryModel> ThisYearList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date < DateTime.Now.AddDays(-56).Date && i.Date.GetValueOrDefault().Date.Year == DateTime.Now.Date.Year).ToList(); } }
        public List<GeneralListEntryModel> OlderList { get { return Items.Where(i => i.Date.GetValueOrDefault().Date.Year != DateTime.Now.Date.Year).ToList(); } }

        public bool HasFuture { get { return FutureList.Any(); } }
        public bool HasToday { get { return TodayList.Any(); } }
        public bool HasYesterday { get { return YesterdayList.Any(); } }
        public bool HasThisWeek { get { return ThisWeekList.Any(); } }
        public bool HasLastWeek { get { return LastWeekList.Any(); } }
        public bool HasTwoWeeksAgo { get { return TwoWeeksAgoList.Any(); } }
        public bool HasThreeWeeksAgo { get { return ThreeWeeksAgoList.Any(); } }
        public bool HasLastMonth { get { return LastMonthList.Any(); } }
        public bool HasThisYear { get { return ThisYearList.Any(); } }
        public bool HasOlder { get { return OlderList.Any(); } }

        /// <summary>
        /// Holds entries from years other than the current one, keyed by year text and filled by
        /// SetPreviousYears.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>> Years { get; set; } = new ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>>();
        #endregion

        #region Constructor
        public ItemListScreen(List<GeneralListEntryModel> items, string groupName, ItemListEnum pageType, List<IssueModel> issues = null)
        {
            PageType = pageType;
            // For example, Other with groupName "Lab" gives "ItemListScreen [Lab]"; any other page
            // type uses the enum name instead.
            InternalPageName = this.GetType().Name + " [" + (pageType == ItemListEnum.Other ? groupName : pageType.ToString()) + "]";
            Items = items;
            // A null issues argument keeps the empty default list, so SetIssues and HasIssues
            // never see null.
            if (issues != null)
                Issues = issues;

            // This must run before the Set calls, because SetIssues adds to issueStack, which
            // comes from the XAML.
            InitializeComponent();

            Title = groupName;

            SetInfoLabel();
            SetIssues();
            SetPreviousYears();

            IsBusy = false;
        }
        #endregion

        #region Events
        async void Handle_ItemSelected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    // The sender is taken to be the tapped ListItem row, and its SourceItem is the
                    // entry to open.
                    var itemView = (sender as ListItem);
                    itemView.Tapped = true;
                    await OpenItem(itemView.SourceItem);
                    // The 300 ms pause keeps the tapped look visible briefly after OpenItem
                    // returns, before it is cleared.
                    await Task.Delay(300);
                    itemView.Tapped = false;
                });
            }
        }
        #endregion

        #region Help Methods
        void SetIssues()
        {
            foreach (IssueModel issueModel in Issues)
            {
                issueStack.Children.Add(new IssueTemplate(issueModel));
            }
        }
        private void SetPreviousYears()
        {
            // Drops current-year entries and groups entries without a Date under "Unknown Year",
            // unlike the date buckets, where they count as year 1. Keys are sorted as strings,
            // which matches numeric order for four-digit years.
            Dictionary<string, List<GeneralListEntryModel>> dict = Items
                .ToList()
                .Where(i => (i.Date.HasValue ? i.Date.Value.Year.ToString() : "Unknown Year") != DateTime.Now.Year.ToString())
                .GroupBy(i => i.Date.HasValue ? i.Date.Value.Year.ToString() : "Unknown Year")
                .ToDictionary(d => d.Key, d => d.Select(s => s).ToList());

            // Order Descending
            foreach (var key in dict.Keys.OrderByDescending(i => i))
                Years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(key, dict[key]));

            // Years is appended to without being cleared, so this runs once, from the constructor.
            // The notification refreshes views bound to Years.
            OnPropertyChanged(nameof(Years));
        }
        #endregion
    }
}
