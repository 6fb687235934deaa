/*
 * Fetches prescription and dispense records, attaches each dispense to the prescription whose id
 * it carries, and appends the merged entries to ItemList for display. Fetching and grouping run in
 * a background task, and the list update then runs on the main thread. The click handlers each
 * push a screen showing the entries of one category from ItemList, passing that category's issue
 * list along. Item selection opens a modal details screen chosen by the runtime type of the tapped
 * item, and the orientation overrides adjust padding.
 */
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using MobileHR.Helpers;
using MobileHR.Views;

namespace MobileHR
{
	public partial class MedicationScreen : PatientBaseScreen
	{
		/// <summary>
		/// Results are appended to ItemList and are never cleared here, so calling this twice adds
		/// every entry twice.
		/// </summary>
		private async Task LoadPrescriptionDispense()
		{
			var loadedPrescriptions = new List<MedicationOrder>();
			var loadedDispenses = new List<MedicationDispense>();
			var loadedDispensesPres = new List<MedicationOrder>();

			var prescriptions = new Dictionary<string, PrescriptionModel>();
			var unlinkedDispenseItems = new List<PrescriptionModel>();

			// The locals above are reassigned inside this task and read after it completes, so the
			// main-thread step only sees finished data.
			await Task.Run(async () =>
			{
				{
					// Get the records for the requested date range
					loadedPrescriptions = await GetPrescriptionsByDate(DateTime.Now.AddYears(-30), DateTime.Now.AddYears(1));
					// Item1 holds the dispenses, and Item2 holds orders that are used below as
					// fallback prescriptions for dispenses whose id is not among the main
					// prescriptions.
					ValueTuple<List<MedicationDispense>, List<MedicationOrder>> result = await GetDispensesByDate(DateTime.Now.AddYears(-30), DateTime.Now.AddYears(1));
					loadedDispenses = result.Item1;
					loadedDispensesPres = result.Item2;
				}

				{
					// Process/group the loaded records.
					foreach (var group in loadedPrescriptions.GroupBy(order => order.Id))
					{
						// The break means only one warning is added, however many ids are
						// duplicated.
						if (group.Count() > 1)
						{
							PaDIssues.Add(new IssueModel(new Issue(IssueSeverity.Warning, "Duplicate prescription items were returned from the My Health Record system. (Only the first will be shown)"), null));
							break;
						}
					}
					// Keeps the first order per id, so two orders with id "A" give one entry built
					// from the first.
					prescriptions = loadedPrescriptions.GroupBy(order => order.Id).ToDictionary(order => order.Key, order => new PrescriptionModel(order.First()));
					unlinkedDispenseItems = new List<PrescriptionModel>();

					// Dispenses with no prescription id are grouped under the empty string and
					// become unlinked items below.
					var dispensesGrouped = loadedDispenses.GroupBy(dispense => PBSItemsConverter.GetPrescriptionId(dispense) ?? string.Empty);

					var prescriptionsMissingAuthorisedBy = loadedDispensesPres.GroupBy(order => order.Id).ToDictionary(order => order.Key, order => order.First());


					var hasDispensesWithNoMatchingScript = false;
					foreach (var dispenseGroup in dispensesGrouped)
					{
						// Each unlinked dispense becomes its own model rather than one model for
						// the whole group.
						if (dispenseGroup.Key == string.Empty)
						{
							unlinkedDispenseItems.AddRange(dispenseGroup.Select(item => new PrescriptionModel(new[] { item })));
							hasDispensesWithNoMatchingScript = true;
						}
						else
						{
							// Lookup order for an id is the main prescriptions first, then the
							// fallback orders, and otherwise a model built from the dispenses
							// alone.
							if (!prescriptions.ContainsKey(dispenseGroup.Key))
							{
								if (prescriptionsMissingAuthorisedBy.ContainsKey(dispenseGroup.Key))
								{
									prescriptions[dispenseGroup.Key] = new PrescriptionModel(prescriptionsMissingAuthorisedBy[dispenseGroup.Key]);
								}
								else
								{
									// The group is given to the constructor here, and continue
									// skips the AddRange so the group is not also appended to
									// Dispenses.
									prescriptions[dispenseGroup.Key] = new PrescriptionModel(dispenseGroup);
									hasDispensesWithNoMatchingScript = true;
									continue;
								}
							}

							prescriptions[dispenseGroup.Key].Dispenses.AddRange(dispenseGroup);
						}
					}

					if (hasDispensesWithNoMatchingScript)
					{
						PaDIssues.Add(new IssueModel(new Issue(IssueSeverity.Warning, "One or more dispense items are missing corresponding prescriptions."), null));
					}
				}
			});

			await Device.InvokeOnMainThreadAsync(() =>
			{
				var allItems = prescriptions.Values.Concat(unlinkedDispenseItems);
				// LINQ ordering is stable, so OrderByDescending re-sorts by DateWritten and ties
				// keep their GenericName order, giving newest first and then alphabetical.
				var list = allItems
				.OrderBy(entry => entry.GenericName)
				.OrderByDescending(entry => entry.DateWritten)
				.Select((i) => new GeneralListEntryModel(i));

				ItemList.AddRange(list);

				// Raised explicitly because AddRange on the list is not relied on to notify
				// bindings.
				OnPropertyChanged(nameof(ItemList));
			});
		}


		void RemoveFirstLineInStack()
		{

		}

		/// <summary>
		/// Shows only the entries whose Category exactly matches the string below, together with
		/// PHSIssues.
		/// </summary>
		private async void Medications_Clicked(object sender, EventArgs args)
		{
			if (sender != null)
			{
				await SingleRunAsync(
					async () =>
					{
						(sender as MyHRListItemView).Tapped = true;
						var category = "PHS Medication";
						await Navigation.PushAsync(new ItemListScreen(ItemList.Where(i => i.Category == category).ToList(), "PHS Medications", ItemListEnum.Category, PHSIssues));

						// Tapped is reset after a short pause once navigation has been awaited.
						await Task.Delay(300);
						(sender as MyHRListItemView).Tapped = false;
					});
			}
		}

		/// <summary>
		/// Same pattern for prescriptions and dispenses, paired with the PaDIssues filled by
		/// LoadPrescriptionDispense.
		/// </summary>
		private async void Prescriptions_Clicked(object sender, EventArgs args)
		{
			if (sender != null)
			{
				await SingleRunAsync(
					async () =>
					{
						(sender as MyHRListItemView).Tapped = true;
						var category = "Prescription/Dispense";
						await Navigation.PushAsync(new ItemListScreen(ItemList.Where(i => i.Category == category).ToList(), "Prescriptions/Dispenses", ItemListEnum.Category, PaDIssues));
						await Task.Delay(300);
						(sender as MyHRListItemView).Tapped = false;
					});
			}
		}

		/// <summary>
		/// Same pattern for PBS entries, paired with PBSIssues.
		/// </summary>
		private async void PBS_Clicked(object sender, EventArgs args)
		{
			if (sender != null)
			{
				await SingleRunAsync(
					async () =>
					{
						(sender as MyHRListItemView).Tapped = true;
						var category = "PBS Item";
						await Navigation.PushAsync(new ItemListScreen(ItemList.Where(i => i.Category == category).ToList(), "PBS Items", ItemListEnum.Category, PBSIssues));
						await Task.Delay(300);
						(sender as MyHRListItemView).Tapped = false;
					});
			}
		}


		private async void Handle_ItemSelected(object sender, EventArgs e)
		{
			await SingleRunAsync(
				async () =>
				{
					(sender as ListItem).Tapped = true;
					// Exact type comparison, so subclasses match no branch; any other type opens
					// nothing, but Tapped is still reset.
					if ((sender as ListItem).SourceItem.GetType() == typeof(MedicationStatementModel))
					{
						var page = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel((sender as ListItem).SourceItem as MedicationStatementModel)));
						await Navigation.PushModalAsync(page);
					}
					else if ((sender as ListItem).SourceItem.GetType() == typeof(PrescriptionModel))
					{
						var page = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel((sender as ListItem).SourceItem as PrescriptionModel)));
						await Navigation.PushModalAsync(page);
					}
					else if ((sender as ListItem).SourceItem.GetType() == typeof(PBSItemsModel))
					{
						var page = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel((sender as ListItem).SourceItem as PBSItemsModel)));
						await Navigation.PushModalAsync(page);
					}

					await Task.Delay(300);
					(sender as ListItem).Tapped = false;
				});
		}

		private void CheckForNewContent()
		{
			var repo = new UnseenContentRepository(App.manager);
			// Checks each entry's Date against the current record's unseen state.
			if (ItemList.Any(i => repo.IsUnseenMedication(Settings.LastUsedRecordIndex, i.Date)))
			{
				// If no dashboard is on the main navigation stack, nothing is flagged.
				var homeScreen = Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>()?.FirstOrDefault();
				if (homeScreen != null)
				{
					// The flag is set on the main thread because it may drive UI on the dashboard.
					Device.BeginInvokeOnMainThread(() =>
					{
						homeScreen.MedsHasUnseenContent = true;
					});
				}
			}
		}

		public override void OnLandscape()
		{
			// Uses the iOS safe-area insets, and the left inset is applied to both sides of
			// itemStack so content stays centred.
			var padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
			categoriesStack.Padding = new Thickness(padding.Left, 0);
			itemStack.Padding = new Thickness(padding.Left, 0, padding.Left, padding.Bottom);
			noItemsView.Padding = new Thickness(padding.Left, 0);
		}

		public override void OnPortrait()
		{
			categoriesStack.Padding = new Thickness(0);
			itemStack.Padding = 0;
			noItemsView.Padding = 0;
		}

		public override void OnLandscapeLargeScreen()
		{
			// Phones are skipped, so they keep whatever padding was last set.
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
				// The bottom padding is a quarter of the margin, so a margin of 40 gives 10.
				itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
				noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
			}
		}

		public override void OnPortraitLargeScreen()
		{
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
				categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
				noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
			}
		}
	}
}
