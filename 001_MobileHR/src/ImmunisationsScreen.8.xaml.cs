using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using MobileHR.Controls;

namespace MobileHR
{
    public partial class ImmunisationsScreen : PatientBaseScreen
    {
        /// <summary>
        /// Builds the row template for the immunisation list: the bound item plus a divider beneath
        /// it, stacked with zero spacing so the divider sits flush under each row.
        /// </summary>
        private DataTemplate CreateListItemTemplate()
        {
            // The factory runs once per row created, so every row gets its own item, tap
            // recognizer and divider.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, new Binding("Title"));
                item.SetBinding(ListItem.CategoryProperty, new Binding("Category"));
                item.SetBinding(ListItem.DetailProperty, new Binding("Description"));
                // Formats dates day first, for example 12/03/2021.
                item.SetBinding(ListItem.DateProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
                item.SetBinding(ListItem.IconProperty, new Binding("IconSource"));
                item.SetBinding(ListItem.SourceItemProperty, new Binding("SourceItem"));

                var tap = new TapGestureRecognizer();
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                // A dynamic resource lets the divider restyle when the "ListItemDivider" resource
                // changes at runtime.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }
    }
}
