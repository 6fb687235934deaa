/*
 * Builds the two row templates for this screen's list. Each row is a vertical stack holding a
 * ListItem and then a styled divider. The two templates bind the same title, category,
 * description, icon and source-item properties and send taps to Handle_ItemSelected. They differ
 * only in how the date text is produced.
 */
using MobileHR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {
        private DataTemplate CreateGroupItemTemplate()
        {
            // The factory runs for each row the list creates, so every row gets its own ListItem,
            // tap recognizer and divider instead of sharing one view across rows.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                // DateTimeString is bound as it stands, so the bound object must already supply
                // display-ready text.
                item.SetBinding(ListItem.DateProperty, "DateTimeString");
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                // Taps on the ListItem raise this handler with that ListItem as sender, and its
                // SourceItem carries the row's bound object.
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                // A dynamic resource keeps each divider tied to the "ListItemDivider" style, so
                // replacing that resource restyles rows already shown.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }

        private DataTemplate CreateDatedItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                // Formats the raw Date with the day first, then the month, each padded to two
                // digits, then a four-digit year.
                item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }
    }
}
