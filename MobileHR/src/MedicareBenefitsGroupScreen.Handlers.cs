/*
 * Handles taps and orientation layout for a screen that groups Medicare benefit items. Tapping an
 * item opens its details modally, while tapping a practitioner or year row filters BenefitsList
 * and pushes an ItemListScreen. Each tap handler runs its work inside SingleRunAsync and sets the
 * sender's Tapped flag while navigating. CheckForNewContent compares item dates with the stored
 * last-visit time and marks the dashboard screen as having unseen benefits. The orientation
 * overrides set padding from iOS safe-area insets, or from a fixed margin on tablets and desktops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Data.Repositories;
using MobileHR.Model;

using MobileHR.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace MobileHR
{
	public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
	{
		void RemoveFirstLineInStack()
		{
			// Hides the first divider BoxView in the first StackLayout of practitionersView, but
			// only when there are practitioners.
			if (Practitioners.Any())
			{
				var stack = practitionersView?.Children?.OfType<StackLayout>().FirstOrDefault();

				if (stack != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						BoxView firstDivider =
							stack.Children?.OfType<BoxView>().FirstOrDefault();
						if (firstDivider != null)
							firstDivider.IsVisible = false;
					});
				}
			}
		}

		async void Handle_ItemSelected(object sender, EventArgs e)
		{
			await SingleRunAsync(async () =>
			{
				(sender as ListItem).Tapped = true;

				ListItem selectedItem = sender as ListItem;
				var item = selectedItem.SourceItem as ExplanationOfBenefitItemModel;
				var newNavPage = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel(item)));
				await Navigation.PushModalAsync(newNavPage);

				// Tapped stays true for 300 ms after the modal push completes, then is cleared.
				await Task.Delay(300);
				(sender as ListItem).Tapped = false;
			});
		}

		async void Practitioner_ItemClicked(System.Object sender, System.EventArgs args)
		{
			if (sender != null)
			{
				await SingleRunAsync(async () =>
				{
					(sender as MyHRListItemView).Tapped = true;

					var name = (sender as MyHRListItemView)?.Text;
					// Matches items whose Description is "By " followed by the tapped row's text,
					// so a row reading "Clinic" lists items described as "By Clinic".
					await Navigation.PushAsync(
						new ItemListScreen(BenefitsList.Where(i => i.Description == "By " + name).ToList(), name, ItemListEnum.Organisation));

					(sender as MyHRListItemView).Tapped = false;
				});
			}
		}

		async void Year_ItemClicked(System.Object sender, System.EventArgs args)
		{
			if (sender != null)
			{
				await SingleRunAsync(async () =>
				{
					(sender as MyHRListItemView).Tapped = true;
					var year = (sender as MyHRListItemView)?.Text;
					// Items without a date are the "Unavailable Date" group, as GroupBenefits keys them.
					await Navigation.PushAsync(
						new ItemListScreen(BenefitsList.Where(i => (i.Date.HasValue ? i.Date.Value.Year.ToString() : "Unavailable Date") == year).ToList(), year, ItemListEnum.Year));

					(sender as MyHRListItemView).Tapped = false;
				});
			}
		}

		void CheckForNewContent() 
		{
			UnseenContentRepository repo = new UnseenContentRepository(App.manager);

			// GetValueOrDefault turns an undated item into DateTime.MinValue, so undated items
			// never count as newer than the last visit.
			if (BenefitsList.Any(i => i.Date.GetValueOrDefault() > repo.GetMedicareBenefitsLastTimeVisited(Settings.LastUsedRecordIndex)))
			{
				// The flag is set only if a RecordDashboardScreen is in the main page's navigation
				// stack; otherwise nothing is marked.
				var homeScreen = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>().FirstOrDefault();

				if (homeScreen != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					   {
						   homeScreen.BenefitsHasUnseenContent = true;
					   });
				}
			}
		}

		#region Landscape and Portrait functions

		public override void OnLandscape()
		{
			Thickness safeArea = On<iOS>().SafeAreaInsets();
			// A Thickness made from two values uses the first for both left and right, so the left
			// inset pads both sides.
			categoriesStack.Padding = new Thickness(safeArea.Left, 0);
			itemStack.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, safeArea.Bottom);
		}

		public override void OnPortrait()
		{
			Thickness safeArea = On<iOS>().SafeAreaInsets();
			categoriesStack.Padding = new Thickness(0, 0, 0, 0);
			itemStack.Padding = new Thickness(0, 0, 0, safeArea.Bottom);
		}

		public override void OnLandscapeLargeScreen()
		{
			// On phones the large-screen overrides change nothing.
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
				// Bottom padding is a quarter of the margin, so a margin of 40 gives 10.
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

		#endregion
	}
}
