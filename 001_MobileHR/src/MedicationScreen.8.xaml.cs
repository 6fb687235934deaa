using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileHR.Controls;
using MobileHR.Data;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationScreen : PatientBaseScreen
    {
        #region Constructors

        /// <summary>
        /// Screen for one patient's medications. The patient is set before InitializeComponent so
        /// that anything the XAML or base screen reads during setup already sees it.
        /// </summary>
        public MedicationScreen(Person patient)
        {
            Patient = patient;
            InitializeComponent();
        }

        #endregion

        #region Templates

        private DataTemplate CreateMedicationItemTemplate()
        {
            // The factory runs once per rendered row, so each row gets its own ListItem, tap
            // handler and divider.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                // The date is shown day first, so 3 March 2024 appears as 03/03/2024.
                item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                // Handle_ItemSelected receives the tapped ListItem as sender, and its SourceItem
                // binding carries the entry to open.
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }

        #endregion
    }
}
