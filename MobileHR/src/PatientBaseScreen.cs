/*
 * Base for patient-record screens. Each screen starts busy, and phone screens outside a fixed
 * exclusion list get a settings toolbar button. Derived screens override LoadContent and
 * ClearContent, whose base versions only clear the busy flag. Opening an item pushes a full-screen
 * modal: a document reference goes to a document viewer named after its first attachment URL, and
 * other records are wrapped in a GeneralListEntryModel for the item details screen. The settings
 * button pushes the settings modal from the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using MobileHR.Views.Main.Documents;
using MobileHR.Views.Main.Records;
using MobileHR.Views.Main.Records.ErrorPages;
using Xamarin.Forms;

namespace MobileHR
{
    public class PatientBaseScreen : BaseScreen
    {
        public RecordListEntryModel SelectedProfile => App.SelectedProfile;

        public bool LightThemeEnabled => !App.ShouldSetDarkMode();

        public PatientBaseScreen()
        {
            // Stays busy until LoadContent or ClearContent, or an override of them, resets the
            // flag.
            IsBusy = true;

            // The is-checks also match subclasses, so any screen derived from a listed type gets
            // no settings button either.
            if (Device.Idiom == TargetIdiom.Phone && !(this is ItemDetailsScreen) && !(this is RecordSelectionScreen) &&
                !(this is ConnectedButNoRecordsPage) && !(this is MyHRReconnectPage) &&
                !(this is MyHRUpdatedPage) && !(this is NoInternetConnectionPage) &&
                !(this is LoadingScreen) && !(this is ShowDocumentScreen))
            {
                var settingsButton = new ToolbarItem
                {
                    Text = "Settings",
                    IconImageSource = "MoreIcon",
                    Order = ToolbarItemOrder.Default,
                    Priority = 0,
                    StyleId = "Settings"
                };
                settingsButton.Clicked += Menu_Clicked;
                ToolbarItems.Add(settingsButton);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // SelectedProfile is computed and raises no change itself, so bindings are refreshed
            // here to pick up a profile chosen while this screen was hidden.
            OnPropertyChanged(nameof(SelectedProfile));
        }

        public async Task ShowDocument(string title, string documentUrl)
        {
            // Keeps only the text after the last slash, e.g. "a/b/report.pdf" gives "report.pdf".
            // With no slash, LastIndexOf returns -1 and the whole string is used, so an empty URL
            // yields an empty name.
            var showDocumentScreen = new ShowDocumentScreen(documentUrl.Substring(documentUrl.LastIndexOf("/", StringComparison.CurrentCulture) + 1))
            {
                Title = title
            };
            await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(showDocumentScreen));
        }

        public virtual Task LoadContent()
        {
            IsBusy = false;
            // Returns an already completed task, so callers can await any override the same way.
            return Task.FromResult(0);
        }

        public virtual void ClearContent()
        {
            IsBusy = false;
        }

        protected async Task OpenItem(GeneralListEntryModel item)
        {
            // Routing here uses the entry's recorded type rather than the runtime type of the
            // entry itself.
            if (item.TypeOfItem == typeof(DocumentReference))
            {
                var doc = item.SourceItem as DocumentReference;
                // Only the first attachment is shown; with none, an empty string reaches
                // ShowDocument and becomes an empty document name.
                await ShowDocument(DocumentReferenceConverter.GetDescription(doc), DocumentReferenceConverter.GetAttachmentUrlList(doc).FirstOrDefault() ?? "");
            }      
            else
            {
                await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(item)));
            }
        }

        protected async Task OpenItem(object item)
        {
            // This is an exact type match, so a subclass of DocumentReference takes the else
            // branch.
            if (item.GetType() == typeof(DocumentReference))
            {
                var doc = item as DocumentReference;
                await ShowDocument(DocumentReferenceConverter.GetDescription(doc), DocumentReferenceConverter.GetAttachmentUrlList(doc).FirstOrDefault() ?? "");
            }
            else
            {
                // Types not matched below keep this parameterless model, and the details screen
                // still opens with it.
                GeneralListEntryModel model = new GeneralListEntryModel();
                // Each branch also compares exact runtime types, so derived types fall through to
                // the default model.
                if (item.GetType() == typeof(MedicationStatementModel))
                {
                    model = new GeneralListEntryModel(item as MedicationStatementModel);
                }
                else if (item.GetType() == typeof(AllergyModel))
                {
                    // Allergies need a second string argument, passed empty here.
                    model = new GeneralListEntryModel(item as AllergyModel, "");
                }
                else if (item.GetType() == typeof(Immunisation))
                {
                    model = new GeneralListEntryModel(item as Immunisation);
                }
                else if (item.GetType() == typeof(ExplanationOfBenefitItemModel))
                {
                    model = new GeneralListEntryModel(item as ExplanationOfBenefitItemModel);
                }
                else if (item.GetType() == typeof(PrescriptionModel))
                {
                    model = new GeneralListEntryModel(item as PrescriptionModel);
                }
                else if (item.GetType() == typeof(PBSItemsModel))
                {
                    model = new GeneralListEntryModel(item as PBSItemsModel);
                }

                NavigationPage itemPageNavigation = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(model));
                await Navigation.PushModalAsync(itemPageNavigation);
            }
        }

        public async void Menu_Clicked(object sender, EventArgs e)
        {
            // The modal push is wrapped in a hop to the main thread, because navigation changes
            // the UI.
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await SingleRunAsync(async () =>
                {
                    await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new SettingsModal(0)));
                });
            });
        }
    }
}
