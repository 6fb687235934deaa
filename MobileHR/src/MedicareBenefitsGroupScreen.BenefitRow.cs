/*
 * Builds the row shown for each benefit: a ListItem bound to the row's data, with a styled divider
 * below it. Taps on the item go to Handle_ItemSelected.
 */
using MobileHR.Controls;
using Xamarin.Forms;

namespace MobileHR
{
	public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
	{
		object LoadDataTemplate()
		{
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += Handle_ItemSelected;

			var listItem = new ListItem();
			listItem.SetBinding(ListItem.TextProperty, "Title");
			listItem.SetBinding(ListItem.CategoryProperty, "Category");
			listItem.SetBinding(ListItem.DetailProperty, "Description");
			// Dates appear day first, as dd/MM/yyyy.
			listItem.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
			listItem.SetBinding(ListItem.IconProperty, "IconSource");
			listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");
			listItem.GestureRecognizers.Add(tapGesture);

			var divider = new BoxView();
			// A dynamic resource lets the divider's style follow runtime changes to
			// "ListItemDivider".
			divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

			// Zero spacing keeps the divider flush under the item.
			var layout = new StackLayout { Spacing = 0 };
			layout.Children.Add(listItem);
			layout.Children.Add(divider);
			return layout;
		}
	}
}
