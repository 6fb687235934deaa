/*
 * Builds the Xamarin.Forms templates for the medication lists in code. A year template binds a
 * header to each group's Key and a bindable layout to its Value, then draws every entry of that
 * Value with the item template. Bound items must expose the six property names used in the item
 * bindings, or those fields stay empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Controls;

namespace MobileHR
{
    public partial class MedicationScreen : PatientBaseScreen
    {
        // Item layout shared by the medication lists: a bound list item followed by a divider.
        private DataTemplate CreateMedicationItemTemplate()
        {
            // The factory method is passed, not a view, so each item gets its own new layout.
            return new DataTemplate(CreateMedicationItem);
        }

        private object CreateMedicationItem()
        {
            var layout = new StackLayout { Spacing = 0 };

            var listItem = new ListItem();
            listItem.SetBinding(ListItem.TextProperty, "Title");
            listItem.SetBinding(ListItem.CategoryProperty, "Category");
            listItem.SetBinding(ListItem.DetailProperty, "Description");
            listItem.SetBinding(ListItem.DateProperty, "DateTimeString");
            listItem.SetBinding(ListItem.IconProperty, "IconSource");
            listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");

            var tapGesture = new TapGestureRecognizer();
            // Each built item gets its own recognizer that calls the screen's handler.
            tapGesture.Tapped += Handle_ItemSelected;
            listItem.GestureRecognizers.Add(tapGesture);
            layout.Children.Add(listItem);

            var divider = new BoxView();
            // A dynamic resource lets the divider's style follow later changes to the resource
            // dictionary.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
            layout.Children.Add(divider);

            return layout;
        }

        // A year's group: the year as a header, then that year's items.
        private DataTemplate CreateMedicationYearTemplate()
        {
            return new DataTemplate(() =>
            {
                var header = new SectionHeader { ShowDivider = false };
                header.SetBinding(SectionHeader.TextProperty, "Key");

                var list = new StackLayout { Spacing = 0 };
                list.SetBinding(BindableLayout.ItemsSourceProperty, "Value");
                // Each year group builds its own item template.
                BindableLayout.SetItemTemplate(list, CreateMedicationItemTemplate());

                return new StackLayout { Spacing = 0, Children = { header, list } };
            });
        }
    }
}
