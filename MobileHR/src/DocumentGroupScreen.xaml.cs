/*
 * Groups the document list three ways: by category with counts, by organisation with counts, and
 * by year with the documents themselves. It then raises property-changed notices so the bound
 * views refresh. Each tap handler rebuilds the same grouping key to choose documents and pushes an
 * ItemListScreen; another handler opens one document's first attachment. The layout overrides set
 * padding for each orientation, using iOS safe-area insets on phones and a fixed tablet margin on
 * large screens. The fallback keys ("Unknown type", "Unknown organisation") must match between
 * SetDocumentTypes and the click handlers, or a tapped row would filter to nothing.
 */
using MobileHR.Controls;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using MobileHR.Views;
using MobileHR.Views.Main.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
    {
        /// <summary>
        /// Adds entries to the existing Categories, Organisations and Years collections and does
        /// not clear them first.
        /// </summary>
        void SetDocumentTypes()
        {
            if (documentListNew.Any())
            {
                // A null or empty Category falls under "Unknown type". For example, categories
                // "Lab", "" and null give the keys "Lab" with count 1 and "Unknown type" with
                // count 2.
                var categoriesNew = documentListNew?.GroupBy(document => {
                    if(string.IsNullOrEmpty(document?.Category)){
                        return "Unknown type";
                    }
                        return document.Category;
                    }).ToDictionary(d => d.Key, d => d?.ToList());

                // Sorting the keys alphabetically makes the row order independent of the order of
                // the documents.
                var sortedCategories = categoriesNew?.Keys.OrderBy(i => i);

                foreach (string category in sortedCategories)
                {
                    Categories.Add(new KeyValuePair<string, int>(category, categoriesNew[category].Count));
                }

                OnPropertyChanged(nameof(Categories));

                // The organisation name comes from DocumentReferenceConverter only when SourceItem
                // is a DocumentReference; any other source item, or a null name, goes under
                // "Unknown organisation".
                var organisationsNew = documentListNew?.GroupBy(document => {
                    var documentSource = document?.SourceItem as DocumentReference;
                    var result = documentSource != null ? DocumentReferenceConverter.OrganizationName(documentSource) : null;
                    if (result == null)
                    {
                        return "Unknown organisation";
                    }

                    return result;

                }).ToDictionary(d => d.Key, d => d?.ToList());

                var sortedOrganisations = organisationsNew?.Keys.OrderBy(i => i);

                foreach (string organisation in sortedOrganisations)
                {
                    Organisations.Add(new KeyValuePair<string, int>(organisation, organisationsNew[organisation].Count));
                }

                OnPropertyChanged(nameof(Organisations));

                // Unlike the other two groupings, only documents with a SourceItem are counted
                // here; documents with no Date are grouped under "Unavailable Date".
                var yearsNew = documentListNew?.Where(i => i.SourceItem != null).ToList().GroupBy(document => 
                {
                    if(document.Date == null){
                        return "Unavailable Date";
                    }else{
                        return ((DateTime)document.Date).Year.ToString();
                    }

                }).ToDictionary(d => d.Key, d => d?.ToList());

                // Sorting the strings in descending order puts the larger four-digit years first.
                var yearsResult = yearsNew?.Keys.OrderByDescending(i => i);

                foreach (string i in yearsResult)
                {
                    // Each Years row keeps the document list itself rather than a count, so
                    // Year_ItemClicked can read it back from the row's BindingContext instead of
                    // filtering again.
                    Years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(i, yearsNew[i]));
                }

                OnPropertyChanged(nameof(Years));
            }
        }


        private async void Category_ItemClicked(object sender, EventArgs args)
        {
            if (sender != null)
            {
                // Tapped stays true while the push is awaited and is reset once PushAsync
                // completes.
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;

                    var category = (sender as MyHRListItemView)?.Text;

                    // Repeats the "Unknown type" substitution so that tapping that row finds the
                    // documents whose category was empty or null.
                    await Navigation.PushAsync(new ItemListScreen(documentListNew.Where(i => (string.IsNullOrEmpty(i.Category) ? "Unknown type" : i.Category) == category)?.ToList(), category, ItemListEnum.Category));

                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }

        private async void Organisation_ItemClicked(object sender, EventArgs args)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;

                    var organisation = (sender as MyHRListItemView)?.Text;

                    // Uses the same DocumentReference-or-"Unknown organisation" key as
                    // SetDocumentTypes, so each row's text matches its group.
                    await Navigation.PushAsync(new ItemListScreen(documentListNew.Where(i => (((i.SourceItem as DocumentReference) != null ? DocumentReferenceConverter.OrganizationName(i.SourceItem as DocumentReference) : null) ?? "Unknown organisation") == organisation).ToList(), organisation, ItemListEnum.Organisation));

                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }

        private async void Year_ItemClicked(object sender, EventArgs args)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;

                    var year = (sender as MyHRListItemView)?.Text;

                    // Takes the documents from the row's bound key/value pair; ToList hands the
                    // pushed screen a new list.
                    await Navigation.PushAsync(new ItemListScreen(((KeyValuePair<string, List<GeneralListEntryModel>>)(sender as MyHRListItemView).BindingContext).Value.ToList(), year, ItemListEnum.Year));

                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }


        void CheckForNewContent()
		{
			var repo = new UnseenContentRepository(App.manager);

			// Marks the dashboard when any document's date counts as unseen for the record index
			// in Settings.LastUsedRecordIndex.
			if (documentListNew.Any(i => repo.IsUnseenDocument(Settings.LastUsedRecordIndex, i.Date)))
			{
				// Searches only the main page's navigation stack; if it holds no
				// RecordDashboardScreen, nothing is flagged.
				var homeScreen = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>().FirstOrDefault();
				if (homeScreen != null)
				{
					Device.BeginInvokeOnMainThread(() => {
                        homeScreen.DocsHasUnseenContent = true;
					});
				}
			}
		}

        async void Handle_ItemSelected(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                (sender as ListItem).Tapped = true;

                // Shows the first attachment URL of the selected document, or an empty string when
                // there is none.
                var documentResource = (sender as ListItem).SourceItem as DocumentReference;

                await ShowDocument(DocumentReferenceConverter.GetDescription(documentResource), DocumentReferenceConverter.GetAttachmentUrlList(documentResource).FirstOrDefault() ?? "");

                // Holds the tapped state for 300 ms after ShowDocument returns before clearing it.
                await Task.Delay(300);

                (sender as ListItem).Tapped = false;
            });
        }

        async void ShowAllCategories_Clicked(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                await Navigation.PushAsync(new DocumentCategoriesScreen(documentListNew));
            });
        }

        public override void OnLandscape()
        {
            // In landscape the left inset is used as padding on both sides, so the content stays
            // symmetric; the item list also gets the bottom inset.
            var sa = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            categoriesStack.Padding = new Thickness(sa.Left, 0);
            itemStack.Padding = new Thickness(sa.Left, 0, sa.Left, sa.Bottom);
            noItemsView.Padding = new Thickness(sa.Left, 0, sa.Left, sa.Bottom);
        }

        public override void OnPortrait()
        {
            var sa = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            categoriesStack.Padding = new Thickness(0);
            itemStack.Padding = new Thickness(0, 0, 0, sa.Bottom);
            noItemsView.Padding = new Thickness(0);
        }
        public override void OnLandscapeLargeScreen()
        {
            // Only tablet and desktop idioms get these paddings. The bottom padding is a quarter
            // of the margin: a margin of 40 gives 10.
            if(Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                itemStack.Padding= new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin /4);
                noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Unlike the landscape phone layout, this ignores safe-area insets and uses only
                // App.TabletHorizontalMargin.
                itemStack.Padding= new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin /4);
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }
    }
}
