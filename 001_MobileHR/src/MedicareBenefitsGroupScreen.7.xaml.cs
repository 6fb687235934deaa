using MobileHR.Models.MedicareBenefits;
using MobileHR.Services.Client.MedicareBenefits;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ModelMessage = MobileHR.Models.Message;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {

        #region Constructors

        public MedicareBenefitsGroupScreen()
        {
            InitializeComponent();

            Title = Static.Container.GetInstance<Resources>().Get("BenefitsWindowsScreen_Title");
            EmptyMessage.Text = Static.Container.GetInstance<Resources>().Get("BenefitsWindowsScreen_EmptyMessage");

            this.Toolbar.Title = "BenefitsWindowsScreen";


        }

        #endregion


        #region Methods

        #region Events ACtions

        async void Handle_ItemSelected(object sender, EventArgs e)
        {
            // Only taps on a ListItem whose SourceItem is a MedicareBenefitsListItem open details;
            // any other sender or item is ignored.
            if (sender is Controls.ListItem i)
                if (i.SourceItem is MedicareBenefitsListItem item)
                    await Navigation.PushAsync(new MedicareBenefitsGroupDetailScreen(item));
        }
        #endregion

        #region Data Actions

        public override void ReloadEmptyState()
        {
            base.ReloadEmptyState();

            // An unavailable-service failure from the last fetch is shown instead of the list; any
            // other state, including no failure, rebuilds the list.
            if (FetchDataException is UnavailableServiceException ex)
                SetUpService(ex);
            else
                try
                {
                    FeedListView.ItemsSource = Clone(ItemRepositoryService.GetList());
                    FeedListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
                    // A row height of -1 lets each row size itself, since rows hold wrapped text
                    // and a divider; the list height is then recalculated from those rows.
                    FeedListView.RowHeight = -1;
                    FeedListView.UpdateHeight();

                    TextMessage text;

                    // The configuration flag picks which message key is shown, and it defaults to
                    // false when the value is not set, giving "Patient.Care".
                    if (CustomerDefaultConfigurationRepositoryService.GetValue(MedicareBenefitsRepositoryService.VisualizarOficioProperty, false))
                        text = new TextMessage(null, "Patient.CareGeneral", ModelMessage.EmptyMessage);
                    else
                        text = new TextMessage(null, "Patient.Care", ModelMessage.EmptyMessage);

                    // The message is saved before it is read back by its key, so the text shown
                    // comes from the stored message, not from the object built here.
                    TextMessageService.SaveMessage(text);
                    TextMessage.Text = ModelTextMessageRepositoryService.GetMessage(text.Key);
                   

                }
                catch (WebException webEx)
                {
                    SetUpXamarinService(webEx);
                }
                catch (Exception exception)
                {
                    SetUpXamarinService(exception);
                }

        }

        /// <summary>
        /// Each row is built with bindings to the item's properties, a tap handler and a styled
        /// divider beneath it.
        /// </summary>
        private object LoadDataTemplate()
        {
            var listItem = new Controls.ListItem();
            listItem.SetBinding(Controls.ListItem.TextProperty, new Binding("Title"));
            listItem.SetBinding(Controls.ListItem.CategoryProperty, new Binding("Category"));
            listItem.SetBinding(Controls.ListItem.DetailProperty, new Binding("Description"));
            // Dates are shown as day/month/year, for example 05/03/2024.
            listItem.SetBinding(Controls.ListItem.DateProperty, new Binding("Date", stringFormat: "{0:dd/MM/yyyy}"));
            listItem.SetBinding(Controls.ListItem.IconProperty, new Binding("IconSource"));
            listItem.SetBinding(Controls.ListItem.SourceItemProperty, new Binding("SourceItem"));

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += Handle_ItemSelected;
            listItem.GestureRecognizers.Add(tapGesture);

            var divider = new BoxView();
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

            return
                new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        listItem,
                        divider
                    }
                };
        }

        #endregion

        #endregion
    }
}
