/*
 * Builds the documents page entirely in code: a profile header, then one grid cell holding a
 * pull-to-refresh scroll area and a loading panel, with IsBusy showing one and hiding the other.
 * Inside the scroll area, category and organisation lists sit above documents grouped into fixed
 * date periods and then by year, each section bound by path. A no-documents panel replaces them
 * all when HasDocuments is false.
 */
using MobileHR.Controls;
using Microsoft.AppCenter.Analytics;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        /// <summary>
        /// Builds the whole page in code; the constructor runs it, and all bindings resolve
        /// against the page.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Documents";
            SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var invertBoolean = (IValueConverter)Application.Current.Resources["InvertBoolean"];
            float frameCornerRadius = Device.RuntimePlatform == Device.iOS ? 10f
                : Device.RuntimePlatform == Device.Android ? 4f : 0f;

            var mainStack = new StackLayout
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
            mainStack.Children.Add(recordHeader);

            var outerGrid = new Grid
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

            var documentsStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            documentsStack.SetBinding(VisualElement.IsVisibleProperty, "HasDocuments");

            categoriesStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };
            categoriesStack.SetDynamicResource(VisualElement.BackgroundColorProperty, "HighlightBackgroundColor");

            var sectionsStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 28)
            };

            // Categories
            var categoriesSection = new StackLayout { Spacing = 0 };
            var categoriesHeader = new SectionHeader
            {
                Text = "Categories",
                ShowDivider = false,
                ShowEdit = true,
                EditText = "Show All"
            };
            var showAllTap = new TapGestureRecognizer();
            showAllTap.Tapped += ShowAllCategories_Clicked;
            categoriesHeader.GestureRecognizers.Add(showAllTap);
            categoriesSection.Children.Add(categoriesHeader);

            var categoriesFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 5, 16, 0),
                CornerRadius = frameCornerRadius
            };
            categoriesFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var categoriesFrameStack = new StackLayout { Spacing = 0 };
            categoriesView = new StackLayout { Spacing = 0 };
            categoriesView.SetBinding(BindableLayout.ItemsSourceProperty, "Categories");
            SetupCategoryDataTemplate();
            categoriesFrameStack.Children.Add(categoriesView);
            categoriesFrame.Content = categoriesFrameStack;
            categoriesSection.Children.Add(categoriesFrame);
            sectionsStack.Children.Add(categoriesSection);

            // Organisations
            var organisationsSection = new StackLayout { Spacing = 0 };
            organisationsSection.Children.Add(new SectionHeader
            {
                Text = "Organisations",
                ShowDivider = false
            });

            var organisationsFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 5, 16, 0),
                CornerRadius = frameCornerRadius
            };
            organisationsFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "FrameButtonColor");

            var organisationsFrameStack = new StackLayout { Spacing = 0 };
            organisationsView = new StackLayout { Spacing = 0 };
            organisationsView.SetBinding(BindableLayout.ItemsSourceProperty, "Organisations");
            SetupOrganisationDataTemplate();
            organisationsFrameStack.Children.Add(organisationsView);
            organisationsFrame.Content = organisationsFrameStack;
            organisationsSection.Children.Add(organisationsFrame);
            sectionsStack.Children.Add(organisationsSection);

            categoriesStack.Children.Add(sectionsStack);
            documentsStack.Children.Add(categoriesStack);

            // Documents grouped by date
            itemStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 30)
            };

            void AddGroup(string title, string visiblePath, string listPath, Func<object> template)
            {
                var header = new SectionHeader
                {
                    Text = title,
                    ShowDivider = false
                };
                header.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                itemStack.Children.Add(header);

                var list = new StackLayout { Spacing = 0 };
                list.SetBinding(BindableLayout.ItemsSourceProperty, listPath);
                BindableLayout.SetItemTemplate(list, new DataTemplate(template));
                itemStack.Children.Add(list);
            }

            AddGroup("Future", "HasFuture", "FutureList", CreateFutureTemplate);
            AddGroup("Today", "HasToday", "TodayList", CreateTodayTemplate);
            AddGroup("Yesterday", "HasYesterday", "YesterdayList", CreateYesterdayTemplate);
            AddGroup("This Week", "HasThisWeek", "ThisWeekList", CreateThisWeekTemplate);
            AddGroup("Last Week", "HasLastWeek", "LastWeekList", CreateLastWeekTemplate);
            AddGroup("2 Weeks Ago", "HasTwoWeeksAgo", "TwoWeeksAgoList", CreateTwoWeeksAgoTemplate);
            AddGroup("3 Weeks Ago", "HasThreeWeeksAgo", "ThreeWeeksAgoList", CreateThreeWeeksAgoTemplate);
            AddGroup("Last Month", "HasLastMonth", "LastMonthList", CreateLastMonthTemplate);
            AddGroup("This Year", "HasThisYear", "ThisYearList", CreateThisYearTemplate);

            var yearsView = new StackLayout { Spacing = 0 };
            yearsView.SetBinding(BindableLayout.ItemsSourceProperty, "Years");
            BindableLayout.SetItemTemplate(yearsView, new DataTemplate(CreateYearTemplate));
            itemStack.Children.Add(yearsView);

            documentsStack.Children.Add(itemStack);
            contentGrid.Children.Add(documentsStack);

            noItemsView = new NoItemsView
            {
                Title = "No Documents Found",
                Description = "We could not find any documents for this record. Learn how to add Personal Health Notes below."
            };
            noItemsView.SetBinding(NoItemsView.LinkProperty, "UpdateDocumentsLink");
            noItemsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDocuments", converter: invertBoolean));
            contentGrid.Children.Add(noItemsView);

            scrollView.Content = contentGrid;
            refreshView.Content = scrollView;
            outerGrid.Children.Add(refreshView);

            // Loading indicator
            var loadingStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            loadingStack.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            activityIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "SecondaryTextColor");
            loadingStack.Children.Add(activityIndicator);

            var loadingLabel = new Label
            {
                Text = "Loading",
                HorizontalOptions = LayoutOptions.Center
            };
            loadingLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemDetailTextStyle");
            loadingLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            loadingStack.Children.Add(loadingLabel);

            outerGrid.Children.Add(loadingStack);
            mainStack.Children.Add(outerGrid);

            Content = mainStack;
        }

        /// <summary>
        /// Each date group has its own factory, but all of them produce the same document item
        /// view, so every group looks alike. The layout builds one view per item from its factory.
        /// </summary>
        object CreateFutureTemplate() => CreateDocumentItemView();
        object CreateTodayTemplate() => CreateDocumentItemView();
        object CreateYesterdayTemplate() => CreateDocumentItemView();
        object CreateThisWeekTemplate() => CreateDocumentItemView();
        object CreateLastWeekTemplate() => CreateDocumentItemView();
        object CreateTwoWeeksAgoTemplate() => CreateDocumentItemView();
        object CreateThreeWeeksAgoTemplate() => CreateDocumentItemView();
        object CreateLastMonthTemplate() => CreateDocumentItemView();
        object CreateThisYearTemplate() => CreateDocumentItemView();

        /// <summary>
        /// A year row: the year and its number of documents; a tap lists that year's documents.
        /// </summary>
        object CreateYearTemplate()
        {
            // Each year item is read as a key/value pair: Key is the year shown, and Value is a
            // collection whose Count becomes the badge. For example, a value holding five
            // documents shows 5.
            var view = new MyHRListItemView
            {
                Padding = new Thickness(16, 14, 11, 14)
            };
            view.SetBinding(MyHRListItemView.TextProperty, new Binding("Key"));
            view.SetBinding(MyHRListItemView.CountProperty, new Binding("Value.Count"));

            // Each year row gets its own recognizer. The sender is the tapped row, whose binding
            // context is that year's pair.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Year_ItemClicked;
            view.GestureRecognizers.Add(tapGestureRecognizer);
            return view;
        }
    }
}
