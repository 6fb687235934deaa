/*
 * Builds the row view for a list of items: a ListItem bound to the row's data, a tap handler, and
 * a styled divider stacked beneath it. Each period factory returns a new copy of that same row,
 * except the Years one, which takes the content created from CreateGroupedItemTemplate.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileHR.Controls;

namespace MobileHR.Views
{
    public partial class ItemListScreen : PatientBaseScreen
    {
        /// <summary>
        /// Binding paths resolve against each row's BindingContext, so they must match that
        /// object's property names.
        /// </summary>
        private object LoadItemTemplate()
        {
            var item = new ListItem();
            item.SetBinding(ListItem.TextProperty, "Title");
            item.SetBinding(ListItem.CategoryProperty, "Category");
            item.SetBinding(ListItem.DetailProperty, "Description");
            item.SetBinding(ListItem.DateProperty, "DateTimeString");
            item.SetBinding(ListItem.IconProperty, "IconSource");
            item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

            // The recognizer sits on the ListItem itself, so a tap on the divider does not raise
            // Handle_ItemSelected.
            var tap = new TapGestureRecognizer();
            tap.Tapped += Handle_ItemSelected;
            item.GestureRecognizers.Add(tap);

            var divider = new BoxView();
            // A dynamic resource lets the divider restyle if the resource changes at runtime.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

            // Zero spacing keeps the divider flush under the item.
            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(item);
            layout.Children.Add(divider);
            return layout;
        }

        object CreateFutureTemplate() => LoadItemTemplate();
        object CreateTodayTemplate() => LoadItemTemplate();
        object CreateYesterdayTemplate() => LoadItemTemplate();
        object CreateThisWeekTemplate() => LoadItemTemplate();
        object CreateLastWeekTemplate() => LoadItemTemplate();
        object CreateTwoWeeksAgoTemplate() => LoadItemTemplate();
        object CreateThreeWeeksAgoTemplate() => LoadItemTemplate();
        object CreateLastMonthTemplate() => LoadItemTemplate();
        object CreateThisYearTemplate() => LoadItemTemplate();
        /// <summary>
        /// Years rows use different content from every other period.
        /// </summary>
        object CreateYearsTemplate() => CreateGroupedItemTemplate().CreateContent();
    }
}
