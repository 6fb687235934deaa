/*
 * Builds the shared row for the screen's document lists: a ListItem bound to each entry's fields
 * and a styled divider, stacked with no gap.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Controls;

namespace MobileHR
{
    public partial class DocumentGroupScreen : PatientBaseScreen
	{
		// Both document lists on this screen use the same row layout.
		private DataTemplate CreateDocumentItemTemplate()
		{
			// The factory runs once per row, so each row gets its own ListItem and tap recognizer.
			return new DataTemplate(CreateDocumentItemView);
		}

		private View CreateDocumentItemView()
		{
			var item = new ListItem();
			item.SetBinding(ListItem.TextProperty, "Title");
			item.SetBinding(ListItem.CategoryProperty, "Category");
			item.SetBinding(ListItem.DetailProperty, "Description");
			// Renders the date as two-digit day and month, then four-digit year.
			item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
			item.SetBinding(ListItem.IconProperty, "IconSource");
			item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

			var tap = new TapGestureRecognizer();
			// Taps from every row go to the same Handle_ItemSelected handler.
			tap.Tapped += Handle_ItemSelected;
			item.GestureRecognizers.Add(tap);

			var divider = new BoxView();
			// A dynamic resource makes the divider pick up later changes to the ListItemDivider
			// style.
			divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

			// Zero spacing keeps the divider flush under the item.
			var layout = new StackLayout
			{
				Spacing = 0
			};
			layout.Children.Add(item);
			layout.Children.Add(divider);
			return layout;
		}
	}
}
