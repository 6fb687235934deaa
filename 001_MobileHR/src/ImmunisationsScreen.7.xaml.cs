using MobileHR.Controls;
using MobileHR.Immunisations.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
	public partial class ImmunisationsScreen : PatientBaseScreen
	{
		public ImmunisationsScreen ()
		{
			InitializeComponent ();

			Title = "IMMUNISATIONS";
			// Bindings in the XAML resolve against this screen itself.
			BindingContext = this;
		}

		DataTemplate CreateItemTemplate ()
		{
			return new DataTemplate (CreateItemView);
		}

		object CreateItemView ()
		{
			var layout = new StackLayout { Spacing = 0 };

			var item = new ListItem ();
			item.SetBinding (ListItem.TextProperty, "Title");
			item.SetBinding (ListItem.CategoryProperty, "Category");
			item.SetBinding (ListItem.DetailProperty, "Description");
			// Formats the bound Date day-first with a four-digit year, e.g. 3 March 2021 shows as
			// 03/03/2021.
			item.SetBinding (ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
			item.SetBinding (ListItem.IconProperty, "IconSource");
			item.SetBinding (ListItem.SourceItemProperty, "SourceItem");

			var tap = new TapGestureRecognizer ();
			// Each row carries its own tap handler, so the row opens its record on a tap.
			tap.Tapped += Handle_ItemSelected;
			item.GestureRecognizers.Add (tap);
			layout.Children.Add (item);

			var divider = new BoxView ();
			// A dynamic resource lets the divider pick up later changes to the style.
			divider.SetDynamicResource (VisualElement.StyleProperty, "ListItemDivider");
			layout.Children.Add (divider);

			return layout;
		}
	}
}
