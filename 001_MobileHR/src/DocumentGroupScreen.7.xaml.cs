using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        /// <summary>
        /// Document Load data template
        /// </summary>
        /// <returns></returns>
        private object LoadDataTemplate()
        {
            // THIS is used to layout each data item
            var listItem = new Controls.ListItem();
            listItem.SetBinding(Controls.ListItem.TextProperty, "Title");
            listItem.SetBinding(Controls.ListItem.CategoryProperty, "Category");
            listItem.SetBinding(Controls.ListItem.DetailProperty, "Description");
            // Dates show day first, e.g. 5 March 2024 renders as 05/03/2024, regardless of device
            // culture.
            listItem.SetBinding(Controls.ListItem.DateProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
            listItem.SetBinding(Controls.ListItem.IconProperty, "IconSource");
            // SourceItem carries the entry itself so the tap handler can open it.
            listItem.SetBinding(Controls.ListItem.SourceItemProperty, "SourceItem");

            // One tap recognizer is created per templated item, so each row's tap reaches
            // Handle_ItemSelected.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Handle_ItemSelected;
            listItem.GestureRecognizers.Add(tapGesture);

            var divider = new BoxView();
            // A dynamic resource lets the divider restyle if the "ListItemDivider" style is
            // replaced at runtime.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

            var datatemplate = new StackLayout()
            {
                Children = {
                    listItem,
                    divider
                },
                Spacing = 0,
            };

            return datatemplate;
        }
    }
}
