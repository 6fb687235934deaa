/*
 * Builds the Xamarin.Forms templates for a grouped immunisation list. Each group shows a header
 * bound to its Key, visible only when HasOlder is true, followed by a stack of rows generated from
 * its Value. Each row is a ListItem with a divider below it, and tapping a row calls
 * Handle_ItemSelected.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using MobileHR.Controls;

namespace MobileHR {
    public partial class ImmunisationsScreen : PatientBaseScreen {

        DataTemplate CreateImmunisationItemTemplate ()
        {
            // The factory runs once per generated row, so each ListItem gets its own tap
            // recognizer.
            return new DataTemplate (() => {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem ();
                item.SetBinding (ListItem.TextProperty, "Title");
                item.SetBinding (ListItem.CategoryProperty, "Category");
                item.SetBinding (ListItem.DetailProperty, "Description");
                // Dates render as a two-digit day, a two-digit month and a four-digit year,
                // separated by slashes.
                item.SetBinding (ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
                item.SetBinding (ListItem.IconProperty, "IconSource");
                item.SetBinding (ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer ();
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add (tap);
                layout.Children.Add (item);

                var divider = new BoxView ();
                // A dynamic resource keeps the divider following later changes to the
                // ListItemDivider style.
                divider.SetDynamicResource (VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add (divider);

                return layout;
            });
        }

        DataTemplate CreateImmunisationGroupTemplate ()
        {
            return new DataTemplate (() => {
                var layout = new StackLayout { Spacing = 0 };

                var header = new SectionHeader ();
                header.SetBinding (SectionHeader.TextProperty, "Key");
                header.SetValue (SectionHeader.ShowDividerProperty, false);
                // Only the header is hidden when HasOlder is false; the group's rows still render.
                header.SetBinding (VisualElement.IsVisibleProperty, "HasOlder");
                layout.Children.Add (header);

                var items = new StackLayout ();
                // BindableLayout creates a child for every element of Value at once, with no
                // virtualization.
                items.SetBinding (BindableLayout.ItemsSourceProperty, "Value");
                items.Spacing = 0;
                BindableLayout.SetItemTemplate (items, CreateImmunisationItemTemplate ());
                layout.Children.Add (items);

                return layout;
            });
        }
    }
}
