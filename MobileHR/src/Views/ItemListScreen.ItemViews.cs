/*
 * Builds in code the row templates for an item list screen, either flat or grouped under section
 * headers. The flat template shows each item with its DateTimeString, while the grouped template
 * shows a header bound to each group's Key and then lays out that group's Value items with a
 * formatted Date. Both paths share CreateItemView, which binds a ListItem, routes taps to
 * Handle_ItemSelected and adds a styled divider below it.
 */
using MobileHR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Views
{
    public partial class ItemListScreen : PatientBaseScreen
    {
        public ItemListScreen()
        {
            InitializeComponent();
        }

        DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() => CreateItemView(new Binding("DateTimeString")));
        }

        DataTemplate CreateGroupedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var header = new SectionHeader();
                header.SetBinding(SectionHeader.TextProperty, "Key");
                header.SetValue(SectionHeader.ShowDividerProperty, false);
                layout.Children.Add(header);

                var items = new StackLayout();
                // BindableLayout creates a child view for every element of the group's Value at
                // once, with no recycling.
                items.SetBinding(BindableLayout.ItemsSourceProperty, "Value");
                items.Spacing = 0;
                BindableLayout.SetItemTemplate(items, new DataTemplate(() =>
                    CreateItemView(new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"))));
                layout.Children.Add(items);

                return layout;
            });
        }

        /// <summary>
        /// The caller supplies the date binding, so the flat and grouped templates share one row
        /// layout but read different date properties.
        /// </summary>
        View CreateItemView(BindingBase dateBinding)
        {
            var layout = new StackLayout { Spacing = 0 };

            var item = new ListItem();
            item.SetBinding(ListItem.TextProperty, "Title");
            item.SetBinding(ListItem.CategoryProperty, "Category");
            item.SetBinding(ListItem.DetailProperty, "Description");
            item.SetBinding(ListItem.DateProperty, dateBinding);
            item.SetBinding(ListItem.IconProperty, "IconSource");
            item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

            var tap = new TapGestureRecognizer();
            // Each row gets its own recognizer, so every tap on a row reaches Handle_ItemSelected.
            tap.Tapped += Handle_ItemSelected;
            item.GestureRecognizers.Add(tap);
            layout.Children.Add(item);

            var divider = new BoxView();
            // A dynamic resource lets the divider pick up a ListItemDivider style that is replaced
            // at runtime.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
            layout.Children.Add(divider);

            return layout;
        }
    }
}
