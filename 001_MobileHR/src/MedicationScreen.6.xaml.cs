using Xamarin.Forms;
using MobileHR.Controls;
using CDA = MobileHR.CDAPackage;

namespace MobileHR
{
    public partial class MedicationScreen : PatientBaseScreen
    {
        // Item template shared by the medication lists: a list entry followed by a divider.
        private DataTemplate CreateListItemTemplate()
        {
            // The factory runs once per realized cell, so every entry gets its own layout, item,
            // tap recognizer and divider; sharing one instance across cells would fail since a
            // view has one parent.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                item.SetBinding(ListItem.DateProperty, "DateTimeString");
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                // Each cell subscribes the same handler; which entry was tapped comes from the
                // sender, not from list selection.
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                // A dynamic resource, unlike StaticResource, re-applies the divider style if the
                // "ListItemDivider" resource is later replaced.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }
    }
}
