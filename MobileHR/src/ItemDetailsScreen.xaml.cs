/*
 * Shows one list entry on a modal page. It picks a title from the entry's underlying type and, for
 * prescriptions, builds a stack of dispense rows. The constructor sets Item and the title before
 * InitializeComponent, then clears the error box and fills the dispenses. The bound flags are
 * refreshed by hand after filling. Dismiss pops the modal page on the main thread, and the
 * orientation overrides adjust the grid padding for iOS safe areas.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using MobileHR.Controls;
using MobileHR.Data.Model;
using MobileHR.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using static Plugin.Settings.CrossSettings;
using MobileHR.Data;

namespace MobileHR
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ItemDetailsScreen : PatientBaseScreen, IModalPage
   {
      public GeneralListEntryModel Item { get; set; }

      public ObservableCollection<DispenseModel> Dispenses { get; set; } = new ObservableCollection<DispenseModel>();

      /// <summary>
      /// Computed on each read rather than stored, so bound views only see a new value when
      /// OnPropertyChanged is raised for it, as FillDispenses does.
      /// </summary>
      public bool HasNoDispenses => !Dispenses.Any();

      public bool IsPrescription => Item?.TypeOfItem == typeof(PrescriptionModel);

      public bool ShowDismissButton { get; set; } = true;

      public String DismissText { get; set; } = "Close";

      public ItemDetailsScreen(GeneralListEntryModel item)
      {
         this.Item = item;
         // The item's type is formatted into the brackets, so a prescription entry gives the class
         // name followed by the PrescriptionModel type name.
         InternalPageName = string.Format("{0} [{1}]", this.GetType().Name, item.TypeOfItem);
         
         //.Category isn't relevant
         if(item.TypeOfItem == typeof(ExplanationOfBenefitItemModel))
         {
            // This writes to the passed-in entry object itself, so anything else holding the same
            // entry also sees the changed Title.
            Item.Title = item.Category;
         }
         // SetTitle reads only Item, so it can run before InitializeComponent.
         Title = SetTitle();

         InitializeComponent();
         
         //clear as we don't do this on designer
         errorMessageBox.Children.Clear();

         if (item.TypeOfItem == typeof(PrescriptionModel))
         {
            FillDispenses();
         }

         IsBusy = false;
      }

      protected override async void OnDisappearing()
      {
         base.OnDisappearing();
      }

      /// <summary>
      /// Types are compared for exact equality, so a subclass of a listed type falls through to
      /// "Item".
      /// </summary>
      private string SetTitle()
      {
         if (Item.TypeOfItem == typeof(DocumentReference))
            return "Document";
         if (Item.TypeOfItem == typeof(MedicationStatementModel))
            return "PHS Medication";
         if (Item.TypeOfItem == typeof(AllergyModel))
            return "Allergy";
         if (Item.TypeOfItem == typeof(Immunisation))
            return "Immunisation";
         if (Item.TypeOfItem == typeof(ExplanationOfBenefitItemModel))
            return "Medicare Benefit";
         if (Item.TypeOfItem == typeof(PrescriptionModel))
            return "Prescription/Dispenses";
         if (Item.TypeOfItem == typeof(PBSItemsModel))
            return "PBS Item";

         return "Item";
      }

      private void FillDispenses()
      {
         // Dispenses are listed newest handover first. The constructor only calls this when
         // TypeOfItem is PrescriptionModel.
         foreach (var dispense in (Item.SourceItem as PrescriptionModel).Dispenses.OrderByDescending(dispense => dispense.WhenHandedOver))
         {
            Dispenses.Add(new DispenseModel(dispense));
         }
         OnPropertyChanged(nameof(Dispenses));
         OnPropertyChanged(nameof(IsPrescription));
         OnPropertyChanged(nameof(HasNoDispenses));

         //show message if this is a fake prescription
         if((Item.SourceItem as PrescriptionModel).FakePrescription)
            DisplayIssue(errorMessageBox, new Issue(IssueSeverity.Warning, "This dispense record does not have a matching prescription. Some information might be unavailable."), null);

         //actually fill stack
         int i = 0;
         // Each dispense adds five rows, with a divider only between dispenses, so three dispenses
         // give fifteen rows and two dividers.
         foreach (var dispense in Dispenses)
         {
            DispensesStack.Children.Add(new TwoColumnView() { Text = "Repeat", Detail = dispense.DispenseSeqNum });
            DispensesStack.Children.Add(new TwoColumnView() { Text = "Supplied Date", Detail = dispense.WhenHandedOver });
            DispensesStack.Children.Add(new TwoColumnView() { Text = "Quantity", Detail = dispense.Supply });
            DispensesStack.Children.Add(new TwoColumnView() { Text = "Form", Detail = dispense.Form });
            DispensesStack.Children.Add(new TwoColumnView() { Text = "Strength", Detail = dispense.Strength });

            //Don't add if this is the last one
            if (i != Dispenses.Count() - 1)
               DispensesStack.Children.Add(new BoxView() { Style = (Style)Application.Current.Resources["ListEndDivider"] });

            i += 1;
         }
      }

      public void Dismiss()
      {
         Device.BeginInvokeOnMainThread(() =>
         {
            // The pop is not awaited, so Dismiss returns before the page has closed.
            Navigation.PopModalAsync();
         });
      }

      public override void OnLandscape()
      {
         var safeArea = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
         // The left inset pads both sides, the bottom inset pads the bottom, and the top stays at
         // zero.
         containingGrid.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, safeArea.Bottom);
      }

      public override void OnPortrait()
      {
         containingGrid.Padding = new Thickness(0);
      }
   }
}
