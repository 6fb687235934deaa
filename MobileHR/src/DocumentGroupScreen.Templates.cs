/*
 * Builds the row templates for the document group list, where each template produces a list item
 * bound to an entry's title, category, description, date, icon and source item, with a divider
 * beneath. The three templates differ only in how the date is bound.
 */
using MobileHR.Controls;
using Xamarin.Forms;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        private DataTemplate[] CreateTemplatedDataSources()
        {
            // Slot 0 binds the preformatted DateTimeString; slots 1 and 2 bind Date as a
            // day/month/four-digit-year string.
            DataTemplate[] templatedDataSources = new DataTemplate[3];
            // The factory lambda runs once per realized cell, so each row gets its own layout and
            // tap recognizer.
            templatedDataSources[0] = new DataTemplate(() => CreateItemLayout(new Binding("DateTimeString")));
            templatedDataSources[1] = new DataTemplate(() => CreateItemLayout(new Binding("Date", stringFormat: "{0:dd/MM/yyyy}")));
            templatedDataSources[2] = new DataTemplate(() => CreateItemLayout(new Binding("Date", stringFormat: "{0:dd/MM/yyyy}")));
            return templatedDataSources;
        }

        private StackLayout CreateItemLayout(BindingBase dateBinding)
        {
            // Zero spacing keeps the divider flush under the item.
            StackLayout layout = new StackLayout() { Spacing = 0 };

            ListItem item = new ListItem();
            item.SetBinding(ListItem.TextProperty, new Binding("Title"));
            item.SetBinding(ListItem.CategoryProperty, new Binding("Category"));
            item.SetBinding(ListItem.DetailProperty, new Binding("Description"));
            item.SetBinding(ListItem.DateProperty, dateBinding);
            item.SetBinding(ListItem.IconProperty, new Binding("IconSource"));
            item.SetBinding(ListItem.SourceItemProperty, new Binding("SourceItem"));
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Handle_ItemSelected;
            item.GestureRecognizers.Add(tapGesture);
            layout.Children.Add(item);

            BoxView divider = new BoxView();
            // A dynamic resource lets the divider follow later changes to the ListItemDivider
            // style.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
            layout.Children.Add(divider);
            return layout;
        }
    }
}
