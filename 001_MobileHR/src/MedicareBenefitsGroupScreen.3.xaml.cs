using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.FHIR;
using MobileHR.Data.Model;
using MobileHR.Helpers;
using MobileHR.Model;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {
        public MedicareBenefitsGroupScreen()
        {
            Analytics.TrackEvent("MBS  List Screen");
            Title = "Medicare Benefits";

            InitializeComponent();

            BackImage = "header_mbs.png";
            recordHeader.Heading = Title;
            recordHeader.BackImage = BackImage;

            // The error box's divider starts hidden; only the message shows when an error appears.
            errorMessageBox.Children.OfType<BoxView>().FirstOrDefault().IsVisible = false;
        }

        /// <summary>
        /// Fetches claims for the range; when the server rejects the range as too large, splits it
        /// in half and recurses, so one call can issue many requests. Null bounds mean an unbounded
        /// search on the first try.
        /// </summary>
        async Task<List<GeneralListEntryModel>> LoadBenefits(DateTime? startDate, DateTime? endDate)
        {
            var listOfBenefits = new List<GeneralListEntryModel>();

            async Task LoadBenefitsList()
            {
                var response = await App.Authenticator.AuthenticatedTask(async accessToken =>
                    await App.DataManager.GetMbsItems(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate));

                if (response.WasSuccess)
                {
                    // Each benefit can yield several items; each item keeps its source benefit for
                    // display.
                    var entries = response.Data?.EntriesOfType<ExplanationOfBenefit>()
                        ?.SelectMany(entry => entry == null ? null : ExplanationOfBenefitConverter.ItemsWithSource(entry));
                    // Newest service date first within this fetch. Across split ranges the lists
                    // are concatenated, not sorted again.
                    listOfBenefits?.AddRange(entries?.OrderByDescending(i => ExplanationOfBenefitConverter.ServiceDate(i.Item)).Select(i => new GeneralListEntryModel(new ExplanationOfBenefitItemModel(i))).ToList());
                }
                else
                {
                    if (response.Issues.Any(i => i.Severity == IssueSeverity.Error && i.Description.Contains("Please narrow")))
                    {
                        // Open-ended bounds cannot be halved, so they are pinned to the last two
                        // years before splitting.
                        if (startDate==null)
                            startDate = DateTime.Now.AddYears(-2);
                        if (endDate == null)
                            endDate = DateTime.Now;
                        // Midpoint by averaging ticks, e.g. 1 Jan and 31 Dec give about 1 Jul
                        // 00:00 (exactly 2 Jul 00:00 in a leap year).
                        var midDate = new DateTime((((DateTime)startDate).Ticks + ((DateTime)endDate).Ticks) / 2);
                        // Both halves append to the same list as this call, so results stay in one
                        // list in order from earliest to latest range.
                        var listTemp1 = listOfBenefits;
                        listTemp1.AddRange(await LoadBenefits(startDate, midDate));
                        var listTemp2 = listOfBenefits;
                        // The second half starts one day after the midpoint, so the day between
                        // them is in neither request.
                        listTemp2.AddRange(await LoadBenefits(midDate.AddDays(1), endDate));
                    }
                }
            }

            await LoadBenefitsList();
            return listOfBenefits;
        }

        bool mbsLoaded = false;

        List<GeneralListEntryModel> listOfBenefits;

        #region overridden methods

        protected override async Task LoadDataAsync()
        {
            // Starting with null bounds lets the first request cover all dates; the split happens
            // only if the server refuses.
            listOfBenefits = await LoadBenefits(null, null);

            ResetAccordion();
            // Diagnostic Pathology is loaded first so it appears as the first accordion group;
            // everything else follows in a second pass.
            await LoadItemsAsync(listOfBenefits
                .Where(item => (item?.Attributes?.FirstOrDefault(i => i.Key == "Practitioner").Value ?? "Unknown Author") == "Diagnostic Pathology"),
                strings => StringHelper.SortBaseOnService(DateHelper.Parse(strings), ShowWhenOver.years02),
                item => item?.Attributes?.FirstOrDefault(i => i.Key == "Practitioner").Value ?? "Unknown Author");

            await LoadItemsAsync(listOfBenefits
                .Where(item => (item?.Attributes?.FirstOrDefault(i => i.Key == "Practitioner").Value ?? "Unknown Author") != "Diagnostic Pathology"),
                strings => StringHelper.SortBaseOnService(DateHelper.Parse(strings), ShowWhenOver.years02),
                item => item?.Attributes?.FirstOrDefault(i => i.Key == "Practitioner").Value ?? "Unknown Author");

            ExpandAccordion();

            mbsLoaded = true;
            noItemsView.Message = "No Medicare Benefits";
        }

        async Task LoadItemsAsync(IEnumerable<GeneralListEntryModel> items, Func<string, string> keySelector, Func<GeneralListEntryModel, string> groupKeySelector)
        {
            // The header count is set on each call, so after both passes it shows only the second
            // (non-pathology) count.
            recordHeader.Count = items.Count();
            var sortedItems = items.GroupBy(groupKeySelector).Select(test => new StackSource<GeneralListEntryModel>
            {
                Items = test.ToList(),
                Key = groupKeySelector(test.FirstOrDefault()),
                HeaderHeight = 54,
                Row1Height = (ItemResuableEnabled) ? 64 : (double)Application.Current.Resources["MBSListItemHeight"],
                ItemHeight = (ItemResuableEnabled) ? 64 : (double)Application.Current.Resources["MBSListItemHeight"],
                EmptyView = NoItemsTemplate
            }).ToList();

            practitionersView.BindingContext = App.UserProfile.SelectedProfile;

            AddAccordionItem(sortedItems);
        }
        #endregion

        protected override void LocalizeScreen() { }

        #region header

        DataTemplate headerTemplate;
        public override  DataTemplate _headerTemplate=> headerTemplate ??
                (headerTemplate = new DataTemplate(() =>
                {
                    var divider = new BoxView { Margin = new Thickness(16, 0, 0, 0) };
                    divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");

                    var listItem = new MyHRListItemView
                    {
                        Padding = new Thickness(16, 14, 11, 14)
                    };
                    listItem.SetBinding(MyHRListItemView.TextProperty, "Key");
                    listItem.SetBinding(MyHRListItemView.CountProperty, "Value");
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += Practitioner_ItemClicked;
                    listItem.GestureRecognizers.Add(tapGestureRecognizer);

                    var stack = new StackLayout
                    {
                        Spacing = 0,
                        Children =
                    {
                        divider,
                        listItem
                    }
                    };
                // The divider is hidden after layout on the main thread, so headers show without
                // the divider line.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var boxView = stack.Children?.OfType<BoxView>()?.FirstOrDefault();
                    if (boxView != null)
                        boxView.IsVisible = false;
                    });
                    return stack;
                }));
        #endregion

        #region item stack
        protected override View _footerTemplate => null;
        protected override View _nodataView => itemStack;
        protected override View _errorView { get => errorMessageBox; set => base._errorView = value; }
        Style listItemStyle = Application.Current.Resources["ListItemView"] as Style;
        #endregion
    }
}
