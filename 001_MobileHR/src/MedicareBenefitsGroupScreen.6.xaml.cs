using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Controls;
using MobileHR.Data;

namespace MobileHR {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MedicareBenefitsGroupScreen : PatientBaseScreen {

		/// <summary>
		/// Builds one row: a ListItem bound to the row's data context, with a divider below it.
		/// Because the bindings use no Source, each path is resolved on the BindingContext the list
		/// assigns to the row.
		/// </summary>
		private View CreateBenefitItemCell() {
			var layout = new StackLayout { Spacing = 0 };

			var item = new ListItem();
			item.SetBinding(ListItem.TextProperty, "Title");
			item.SetBinding(ListItem.CategoryProperty, "Category");
			item.SetBinding(ListItem.DetailProperty, "Description");
			// The date shows day first, for example "05/03/2024" for 5 March. The format applies
			// only if Date is a DateTime or another formattable value.
			item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
			item.SetBinding(ListItem.IconProperty, "IconSource");
			item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

			var tap = new TapGestureRecognizer();
			tap.Tapped += Handle_ItemSelected;
			item.GestureRecognizers.Add(tap);
			layout.Children.Add(item);

			var divider = new BoxView();
			// A dynamic resource, so the divider restyles when "ListItemDivider" is replaced at
			// runtime.
			divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
			layout.Children.Add(divider);

			return layout;
		}

		/// <summary>
		/// Produces the same row as CreateBenefitItemCell, so a binding changed in one must be
		/// changed in the other to keep rows identical.
		/// </summary>
		private View CreateSecondBenefitItemCell() {
			var layout = new StackLayout { Spacing = 0 };

			var item = new ListItem();
			item.SetBinding(ListItem.TextProperty, "Title");
			item.SetBinding(ListItem.CategoryProperty, "Category");
			item.SetBinding(ListItem.DetailProperty, "Description");
			item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}");
			item.SetBinding(ListItem.IconProperty, "IconSource");
			item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

			var tap = new TapGestureRecognizer();
			tap.Tapped += Handle_ItemSelected;
			item.GestureRecognizers.Add(tap);
			layout.Children.Add(item);

			var divider = new BoxView();
			divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
			layout.Children.Add(divider);

			return layout;
		}
	}
}
