using MobileHR.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR {
    [XamlFilePath("Views/Main/Immunisations/ImmunisationsScreen.xaml")]
    public partial class ImmunisationsScreen : PatientBaseScreen {
        /// <summary>
        /// Builds the row template shared by both immunisation lists. Each row is a ListItem with a
        /// divider BoxView stacked below it.
        /// </summary>
        private DataTemplate CreateItemTemplate() {
            return new DataTemplate(() => {
                var layout = new StackLayout { Spacing = 0d };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                // The date is shown day-first, so 3 March 2021 appears as 03/03/2021.
                item.SetBinding(ListItem.DateProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                // A tap on the row itself opens the immunisation through Handle_ItemSelected.
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                // A dynamic resource lets the divider pick up later changes to the ListItemDivider
                // style.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }
    }
}
