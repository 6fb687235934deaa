/*
 * Builds the immunisations page in code: a profile header, then a grid cell holding a
 * pull-to-refresh scroll area and a loading panel. The scroll content shows a source document
 * card, two fixed category rows with bound counts, two empty error containers, and immunisations
 * grouped by date period and then by year. A no-immunisations panel appears instead when
 * HasImmunisations is false. CreateCardFrame and AddPeriodSection keep the repeated cards and
 * period sections uniform.
 */
using Microsoft.AppCenter.Analytics;
using MobileHR.Controls;
using MobileHR.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class ImmunisationsScreen : PatientBaseScreen
    {
        /// <summary>
        /// These are assigned once in InitializeComponent and kept as fields rather than locals so
        /// other members of the screen can reach these views later.
        /// </summary>
        private ProfileHeader recordHeader;
        private StackLayout categoriesStack;
        private Label documentSubtitle;
        private StackLayout SourceDocStack;
        /// <summary>
        /// The builder leaves both containers empty after the categories card, so views added to
        /// them later appear at that spot.
        /// </summary>
        private StackLayout DocumentErrors;
        private StackLayout ImmunisationsErrors;
        private StackLayout itemStack;
        private NoItemsView noItemsView;

        /// <summary>
        /// Builds the view tree in code and binds by path strings to the BindingContext; a misspelt
        /// path fails silently and leaves the element at its default. The refresh view and busy
        /// stack share one grid cell, with IsBusy showing exactly one of them.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Immunisations";
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var invertBoolean = (IValueConverter)Application.Current.Resources["InvertBoolean"];

            var rootStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            recordHeader = new ProfileHeader();
            recordHeader.SetBinding(ProfileHeader.TextProperty, "SelectedProfile.Name");
            recordHeader.SetBinding(ProfileHeader.InitialsProperty, "SelectedProfile.Initials");
            recordHeader.SetBinding(ProfileHeader.IsSelfProperty, "SelectedProfile.IsSelf");
            rootStack.Children.Add(recordHeader);

            var mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetDynamicResource(RefreshView.RefreshColorProperty, "SecondaryTextColor");
            refreshView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: invertBoolean));

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var immunisationsStack = new StackLayout { Spacing = 0 };
            immunisationsStack.SetBinding(VisualElement.IsVisibleProperty, "HasImmunisations");

            categoriesStack = new StackLayout { Spacing = 0 };
            categoriesStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");

            var categoriesContent = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 24)
            };

            // Source document heading
            var sourceDocHeading = new StackLayout { Spacing = 0 };

            var sourceDocHeader = new SectionHeader();
            sourceDocHeader.SetValue(SectionHeader.TextProperty, "Source Document");
            sourceDocHeader.SetValue(SectionHeader.ShowDividerProperty, false);
            sourceDocHeader.SetBinding(VisualElement.IsVisibleProperty, "HasSourceDoc");
            sourceDocHeading.Children.Add(sourceDocHeader);

            documentSubtitle = new Label
            {
                Text = "This document was used to retrieve the record's immunisations.",
                Margin = new Thickness(16, 0, 16, 5)
            };
            documentSubtitle.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            documentSubtitle.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            documentSubtitle.SetBinding(VisualElement.IsVisibleProperty, "HasSourceDoc");
            sourceDocHeading.Children.Add(documentSubtitle);

            categoriesContent.Children.Add(sourceDocHeading);

            // Source document
            SourceDocStack = new StackLayout { Spacing = 0 };
            SourceDocStack.SetBinding(VisualElement.IsVisibleProperty, "HasSourceDoc");

            var sourceDocFrame = CreateCardFrame(new Thickness(16, 5, 16, 5));

            var sourceDocItem = new ListItem();
            sourceDocItem.SetBinding(ListItem.TextProperty, "Document.Text");
            sourceDocItem.SetBinding(ListItem.DetailProperty, "Document.Detail");
            sourceDocItem.SetValue(ListItem.CategoryProperty, "Australian Immunisation Register");
            sourceDocItem.SetBinding(ListItem.DateProperty, "Document.Date");
            sourceDocItem.SetValue(ListItem.IconProperty, "AllDocsIcon");
            sourceDocItem.Padding = new Thickness(6, 12, 11, 12);

            var openDocumentTap = new TapGestureRecognizer();
            openDocumentTap.Tapped += ListItemButton_Tapped;
            sourceDocItem.GestureRecognizers.Add(openDocumentTap);

            sourceDocFrame.Content = sourceDocItem;
            SourceDocStack.Children.Add(sourceDocFrame);
            categoriesContent.Children.Add(SourceDocStack);

            // Categories
            var categoriesSection = new StackLayout { Spacing = 0 };

            var categoriesHeader = new SectionHeader();
            categoriesHeader.SetValue(SectionHeader.TextProperty, "Categories");
            categoriesHeader.SetValue(SectionHeader.ShowDividerProperty, false);
            categoriesSection.Children.Add(categoriesHeader);

            var categoriesFrame = CreateCardFrame(new Thickness(16, 5, 16, 0));
            var categoriesList = new StackLayout { Spacing = 0 };

            var confirmedItem = new MyHRListItemView();
            confirmedItem.SetValue(MyHRListItemView.TextProperty, "Confirmed Immunisations");
            confirmedItem.SetBinding(MyHRListItemView.CountProperty, "ConfirmedCount");
            confirmedItem.Padding = new Thickness(16, 14, 11, 14);
            var confirmedTap = new TapGestureRecognizer();
            confirmedTap.Tapped += Confirmed_Clicked;
            confirmedItem.GestureRecognizers.Add(confirmedTap);
            categoriesList.Children.Add(confirmedItem);

            var categoriesDivider = new BoxView { Margin = new Thickness(16, 0, 0, 0) };
            categoriesDivider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");
            categoriesList.Children.Add(categoriesDivider);

            var cancelledItem = new MyHRListItemView();
            cancelledItem.SetValue(MyHRListItemView.TextProperty, "Cancelled Immunisations");
            cancelledItem.SetBinding(MyHRListItemView.CountProperty, "CancelledCount");
            cancelledItem.Padding = new Thickness(16, 14, 11, 14);
            var cancelledTap = new TapGestureRecognizer();
            cancelledTap.Tapped += Cancelled_Clicked;
            cancelledItem.GestureRecognizers.Add(cancelledTap);
            categoriesList.Children.Add(cancelledItem);

            categoriesFrame.Content = categoriesList;
            categoriesSection.Children.Add(categoriesFrame);
            categoriesContent.Children.Add(categoriesSection);

            // Errors
            DocumentErrors = new StackLayout { Spacing = 0 };
            categoriesContent.Children.Add(DocumentErrors);

            ImmunisationsErrors = new StackLayout { Spacing = 0 };
            categoriesContent.Children.Add(ImmunisationsErrors);

            categoriesStack.Children.Add(categoriesContent);
            immunisationsStack.Children.Add(categoriesStack);

            // Immunisations grouped by period
            itemStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 30)
            };

            AddPeriodSection(itemStack, "Future", "HasFuture", "FutureList", CreateListItemTemplate(), false);
            AddPeriodSection(itemStack, "Today", "HasToday", "TodayList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "Yesterday", "HasYesterday", "YesterdayList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "This Week", "HasThisWeek", "ThisWeekList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "Last Week", "HasLastWeek", "LastWeekList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "2 Weeks Ago", "HasTwoWeeksAgo", "TwoWeeksAgoList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "3 Weeks Ago", "HasThreeWeeksAgo", "ThreeWeeksAgoList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "Last Month", "HasLastMonth", "LastMonthList", CreateListItemTemplate(), true);
            AddPeriodSection(itemStack, "This Year", "HasThisYear", "ThisYearList", CreateListItemTemplate(), true);

            var yearsList = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 20)
            };
            yearsList.SetBinding(BindableLayout.ItemsSourceProperty, "Years");
            BindableLayout.SetItemTemplate(yearsList, CreateImmunisationGroupTemplate());
            itemStack.Children.Add(yearsList);

            immunisationsStack.Children.Add(itemStack);
            contentGrid.Children.Add(immunisationsStack);

            // Empty state
            noItemsView = new NoItemsView();
            noItemsView.SetValue(NoItemsView.TitleProperty, "No Immunisations Found");
            noItemsView.SetValue(NoItemsView.DescriptionProperty, "We could not find an Australian Immunisation Register (AIR) document. Learn more about how to add or modify an AIR document below.");
            noItemsView.SetBinding(NoItemsView.LinkProperty, "UpdateImmunisationsLink");
            noItemsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasImmunisations", converter: invertBoolean));
            contentGrid.Children.Add(noItemsView);

            scrollView.Content = contentGrid;
            refreshView.Content = scrollView;
            mainGrid.Children.Add(refreshView);

            // Loading indicator
            var busyStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            busyStack.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            activityIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "SecondaryTextColor");
            busyStack.Children.Add(activityIndicator);

            var loadingLabel = new Label
            {
                Text = "Loading",
                HorizontalOptions = LayoutOptions.Center
            };
            loadingLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            loadingLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            busyStack.Children.Add(loadingLabel);

            mainGrid.Children.Add(busyStack);
            rootStack.Children.Add(mainGrid);

            Content = rootStack;
        }

        /// <summary>
        /// Gives every card the same flat, unpadded frame with platform-specific rounding: 10 on
        /// iOS, 4 on Android and square elsewhere. Only the margin differs per caller, such as a
        /// bottom margin of 5 for the source document card and 0 for the categories card.
        /// </summary>
        private static Frame CreateCardFrame(Thickness margin)
        {
            var frame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = margin,
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 10f
                    : Device.RuntimePlatform == Device.Android ? 4f
                    : 0f
            };
            // The colour is a dynamic resource, so each card follows theme changes.
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");
            return frame;
        }

        /// <summary>
        /// Appends a period's header, an optional divider and its item list to parent, in that
        /// order. The list has no visibility binding and renders whatever the list path holds.
        /// </summary>
        private static void AddPeriodSection(StackLayout parent, string title, string visibilityPath, string listPath, DataTemplate itemTemplate, bool showDivider)
        {
            var header = new SectionHeader();
            header.SetValue(SectionHeader.TextProperty, title);
            // The header's own divider is always off; when showDivider is true, a separate themed
            // BoxView is drawn instead.
            header.SetValue(SectionHeader.ShowDividerProperty, false);
            header.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            parent.Children.Add(header);

            // Only the first period section, "Future", is built without a divider.
            if (showDivider)
            {
                var divider = new BoxView();
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");
                // The divider follows the header's visibility so empty periods leave no stray
                // line.
                divider.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
                parent.Children.Add(divider);
            }

            // The caller builds a fresh DataTemplate for each call, so no two sections share a
            // template instance.
            var list = new StackLayout { Spacing = 0 };
            list.SetBinding(BindableLayout.ItemsSourceProperty, listPath);
            BindableLayout.SetItemTemplate(list, itemTemplate);
            parent.Children.Add(list);
        }
    }
}
