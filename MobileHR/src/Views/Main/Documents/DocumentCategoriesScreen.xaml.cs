/*
 * Lists every known document type with how many of the given documents carry its code, and opens a
 * filtered list when a row is tapped. The constructor groups the items by the first class coding
 * code of each DocumentReference and fills the bound Categories collection before the XAML is
 * built. A tapped row's text is mapped back to a type code, and the matching items go to
 * ItemListScreen. The orientation overrides set the stack padding from iOS safe-area insets or the
 * tablet margin.
 */
using MobileHR.Controls;
using MobileHR.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MobileHR.Data;
using MobileHR.Data.Model;

namespace MobileHR.Views.Main.Documents
{
    public partial class DocumentCategoriesScreen : PatientBaseScreen
    {
        private List<GeneralListEntryModel> ItemList { get; set; } = new List<GeneralListEntryModel>();
        public ObservableCollection<KeyValuePair<string, int>> Categories { get; set; } = new ObservableCollection<KeyValuePair<string, int>>();

        public DocumentCategoriesScreen( List<GeneralListEntryModel> itemList)
        {
            ItemList = itemList;

            SetCategories();

            InitializeComponent();

            // Runs after InitializeComponent because categoriesView exists only then; it hides the
            // first child of the first stack when there is at least one category.
            RemoveFirstLineInStack();
        }

        private void SetCategories()
        {
            // Items whose class has no coding are grouped under "Unknown type", which only gets a
            // row if DocumentTypes has that code.
            var categories = ItemList.GroupBy(item => (item.SourceItem as DocumentReference).Class?.Coding?.FirstOrDefault()?.Code ?? "Unknown type").ToDictionary(d => d.Key, d => d.ToList());

            // Each document type gets one row, sorted by description, so codes not in
            // DocumentTypes never show. For example, three items with one type's code and none
            // with another's gives rows of 3 and 0.
            foreach(var category in MyHealthRecordApi.DocumentTypes.OrderBy(i => i.Description))
            {
                if (categories.ContainsKey(category.Code))
                {
                    Categories.Add(new KeyValuePair<string, int>(category.Description, categories[category.Code].Count()));

                }
                else
                {
                    Categories.Add(new KeyValuePair<string, int>(category.Description, 0));
                }
            }

            OnPropertyChanged(nameof(Categories));
        }

        async void Category_ItemClicked(object sender, EventArgs args)
        {
            if(sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;

                    var category = (sender as MyHRListItemView)?.Text;

                    // Filters by the code found from the row text, so two types with the same
                    // Description would both resolve to the first.
                    await Navigation.PushAsync(new ItemListScreen(ItemList.Where(i => (i.SourceItem as DocumentReference).Class?.Coding?.FirstOrDefault()?.Code == getDocumentCode(category)).ToList(), category, ItemListEnum.Category, null));
                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }

        private string getDocumentCode(string documentTypeName)
        {
            return MyHealthRecordApi.DocumentTypes.Where(i => i.Description == documentTypeName)?.FirstOrDefault().Code ?? "";
        }

        private void RemoveFirstLineInStack()
        {
            if (Categories.Any())
            {
                if (categoriesView?.Children?.FirstOrDefault() is StackLayout stack)
                {
                    stack.Children.FirstOrDefault().IsVisible = false;
                }
            }
        }


        public override void OnLandscape()
        {
            Thickness safeArea = this.On<iOS>().SafeAreaInsets();

            // Landscape uses the left inset on both sides, plus the bottom inset.
            categoriesStack.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, safeArea.Bottom);
        }

        public override void OnPortrait()
        {
            Thickness safeArea = this.On<iOS>().SafeAreaInsets();

            categoriesStack.Padding = new Thickness(0, 0, 0, safeArea.Bottom);
        }

        public override void OnLandscapeLargeScreen()
        {
            Thickness safeArea = this.On<iOS>().SafeAreaInsets();
            
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // With a margin of 80, the sides get 80 and the bottom gets 20.
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin,  App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
        
    }
}
