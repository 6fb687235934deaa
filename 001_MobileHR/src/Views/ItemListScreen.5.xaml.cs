using MobileHR.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Controls;
using MobileHR.Controls.Binding;

namespace MobileHR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListScreen : PatientBaseScreen
    {
        // Row template shared by the item lists: a list item followed by a divider.
        private DataTemplate CreateListItemTemplate()
        {
            // The factory runs once per realized row, so each row gets its own layout, bindings
            // and tap handler rather than sharing one view.
            return new DataTemplate(BuildListItemView);
        }

        private object BuildListItemView()
        {
            // Zero spacing keeps the divider flush against the list item.
            var layout = new StackLayout { Spacing = 0 };

            var listItem = new ListItem();
            listItem.SetBinding(ListItem.TextProperty, "Title");
            listItem.SetBinding(ListItem.CategoryProperty, "Category");
            listItem.SetBinding(ListItem.DetailProperty, "Description");
            listItem.SetBinding(ListItem.DateProperty, "DateTimeString");
            listItem.SetBinding(ListItem.IconProperty, "IconSource");
            listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");

            var tapGesture = new TapGestureRecognizer();
            // Each row's handler is the same screen method, so the tapped row must be identified
            // from the sender.
            tapGesture.Tapped += Handle_ItemSelected;
            listItem.GestureRecognizers.Add(tapGesture);
            layout.Children.Add(listItem);

            var divider = new BoxView();
            // A dynamic resource lets the divider pick up a restyled ListItemDivider without
            // rebuilding rows.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
            layout.Children.Add(divider);

            return layout;
        }
    }
}
