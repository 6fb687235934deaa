/*
 * Builds the item-list page entirely in code: a profile header bound to SelectedProfile, then a
 * scroll view holding an About card with an optional Read More link, an Issues block, and a
 * header-plus-list pair for each time period from Future to This Year, ending with a headerless
 * Years list and a "No items to display" label. Every visibility flag and list source is a binding
 * by name, so whatever object becomes the BindingContext must expose those Has… and …List
 * properties; a misspelt name raises no error and just leaves that part hidden or empty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileHR.Controls;

namespace MobileHR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListScreen : PatientBaseScreen
    {
        private ProfileHeader recordHeader;
        private ScrollView contentStack;
        private StackLayout aboutStack;
        private StackLayout issueStack;
        private StackLayout itemStack;

        /// <summary>
        /// Builds the whole view tree in code, so the fields are null until this has run.
        /// </summary>
        private void InitializeComponent()
        {
            SetDynamicResource(BackgroundColorProperty, "FrameButtonColor");

            var rootLayout = new StackLayout { Spacing = 0 };

            recordHeader = new ProfileHeader { StyleId = "recordHeader" };
            recordHeader.SetBinding(ProfileHeader.TextProperty, "SelectedProfile.Name");
            recordHeader.SetBinding(ProfileHeader.InitialsProperty, "SelectedProfile.Initials");
            recordHeader.SetBinding(ProfileHeader.IsSelfProperty, "SelectedProfile.IsSelf");
            rootLayout.Children.Add(recordHeader);

            contentStack = new ScrollView
            {
                StyleId = "contentStack",
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var scrollContent = new StackLayout { Spacing = 0 };

            aboutStack = new StackLayout { StyleId = "aboutStack", Spacing = 0 };
            aboutStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");

            var aboutContent = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 28)
            };
            aboutContent.Children.Add(CreateSectionHeader("About"));

            var infoFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 5, 16, 0),
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 10f
                    : Device.RuntimePlatform == Device.Android ? 4f
                    : 0f
            };
            infoFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var infoStack = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(16, 16)
            };

            var infoLabel = new Label();
            infoLabel.SetBinding(Label.TextProperty, "InfoText");
            infoLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            infoLabel.SetBinding(VisualElement.IsVisibleProperty, "HasInfoText");
            infoStack.Children.Add(infoLabel);

            var readMoreStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            readMoreStack.SetBinding(VisualElement.IsVisibleProperty, "HasReadMoreLink");
            var readMoreTap = new TapGestureRecognizer();
            readMoreTap.Tapped += OnOpenLinkButtonTapped;
            readMoreStack.GestureRecognizers.Add(readMoreTap);

            var readMoreLabel = new Label
            {
                Text = "Read More",
                FontAttributes = FontAttributes.Bold
            };
            readMoreLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
            readMoreLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryAccentColor");
            readMoreStack.Children.Add(readMoreLabel);

            var readMoreArrow = new TintedCachedImage();
            readMoreArrow.SetValue(Image.SourceProperty,
                new ImageSourceConverter().ConvertFromInvariantString("ArrowDown"));
            readMoreArrow.SetDynamicResource(TintedCachedImage.TintColorProperty, "PrimaryAccentColor");
            readMoreArrow.Rotation = 270;
            readMoreArrow.HeightRequest = 14;
            readMoreStack.Children.Add(readMoreArrow);

            infoStack.Children.Add(readMoreStack);
            infoFrame.Content = infoStack;
            aboutContent.Children.Add(infoFrame);

            var issuesContainer = new StackLayout { Spacing = 0 };
            issuesContainer.SetBinding(VisualElement.IsVisibleProperty, "HasIssues");
            issuesContainer.Children.Add(CreateSectionHeader("Issues"));
            issueStack = new StackLayout { StyleId = "issueStack", Spacing = 0 };
            issuesContainer.Children.Add(issueStack);
            aboutContent.Children.Add(issuesContainer);

            aboutStack.Children.Add(aboutContent);
            scrollContent.Children.Add(aboutStack);

            itemStack = new StackLayout
            {
                StyleId = "itemStack",
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 30)
            };

            AddPeriodSection("Future", "HasFuture", "FutureList", CreateFutureTemplate);
            AddPeriodSection("Today", "HasToday", "TodayList", CreateTodayTemplate);
            AddPeriodSection("Yesterday", "HasYesterday", "YesterdayList", CreateYesterdayTemplate);
            AddPeriodSection("This Week", "HasThisWeek", "ThisWeekList", CreateThisWeekTemplate);
            AddPeriodSection("Last Week", "HasLastWeek", "LastWeekList", CreateLastWeekTemplate);
            AddPeriodSection("2 Weeks Ago", "HasTwoWeeksAgo", "TwoWeeksAgoList", CreateTwoWeeksAgoTemplate);
            AddPeriodSection("3 Weeks Ago", "HasThreeWeeksAgo", "ThreeWeeksAgoList", CreateThreeWeeksAgoTemplate);
            AddPeriodSection("Last Month", "HasLastMonth", "LastMonthList", CreateLastMonthTemplate);
            AddPeriodSection("This Year", "HasThisYear", "ThisYearList", CreateThisYearTemplate);
            itemStack.Children.Add(CreateItemList("Years", CreateYearsTemplate));

            var noItemsLabel = new Label
            {
                Text = "No items to display",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(20)
            };
            noItemsLabel.SetBinding(VisualElement.IsVisibleProperty, "HasNoItems");
            itemStack.Children.Add(noItemsLabel);

            scrollContent.Children.Add(itemStack);
            contentStack.Content = scrollContent;
            rootLayout.Children.Add(contentStack);

            Content = rootLayout;
        }

        /// <summary>
        /// Every section header is created without a divider.
        /// </summary>
        private static SectionHeader CreateSectionHeader(string title)
        {
            var header = new SectionHeader();
            header.SetValue(SectionHeader.TextProperty, title);
            header.SetValue(SectionHeader.ShowDividerProperty, false);
            return header;
        }

        /// <summary>
        /// The header and its list are added as a pair, so the header's visibility comes from its
        /// own Has… property, while the list simply renders nothing when its source is empty.
        /// </summary>
        private void AddPeriodSection(string title, string visibleProperty, string listProperty, Func<object> loadTemplate)
        {
            var header = CreateSectionHeader(title);
            header.SetBinding(VisualElement.IsVisibleProperty, visibleProperty);
            // The header is added before its list, so the order of the AddPeriodSection calls sets
            // the on-screen order of the periods.
            itemStack.Children.Add(header);
            itemStack.Children.Add(CreateItemList(listProperty, loadTemplate));
        }

        /// <summary>
        /// The template factory is passed through uncalled; the DataTemplate invokes it once per
        /// bound item.
        /// </summary>
        private static StackLayout CreateItemList(string listProperty, Func<object> loadTemplate)
        {
            var list = new StackLayout { Spacing = 0 };
            list.SetBinding(BindableLayout.ItemsSourceProperty, listProperty);
            BindableLayout.SetItemTemplate(list, new DataTemplate(loadTemplate));
            return list;
        }
    }
}
