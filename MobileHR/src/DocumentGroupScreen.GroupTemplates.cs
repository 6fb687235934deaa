/*
 * Builds the row templates for two bindable lists on this screen, one for categories and one for
 * organisations. Each row is a styled divider above a list item view whose text and count bind to
 * the Key and Value properties of the item it shows. Taps on a row go to a handler specific to
 * that list. The two methods differ only in the target layout and the tap handler.
 */
using MobileHR.Controls;
using Xamarin.Forms;

namespace MobileHR
{
	public partial class DocumentGroupScreen : PatientBaseScreen
	{
        private void SetupCategoryDataTemplate()
        {
            // The factory runs once for each bound item, so every row gets its own divider, item
            // view and tap recognizer.
            BindableLayout.SetItemTemplate(categoriesView, new DataTemplate(() =>
            {
                StackLayout layout = new StackLayout
                {
                    Spacing = 0
                };

                var divider = new BoxView
                {
                    Margin = new Thickness(16, 0, 0, 0)
                };
                // A dynamic resource keeps the divider's style in step with runtime changes to the
                // "ListEndDivider" resource.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");
                layout.Children.Add(divider);

                var view = new MyHRListItemView
                {
                    Padding = new Thickness(16, 14, 11, 14)
                };

                // Each row's binding context is its bound item, so Key supplies the label and
                // Value supplies the count.
                view.SetBinding(MyHRListItemView.TextProperty, new Binding("Key"));
                view.SetBinding(MyHRListItemView.CountProperty, new Binding("Value"));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The sender passed to the handler is the tapped item view, not the outer stack
                // layout.
                tapGestureRecognizer.Tapped += Category_ItemClicked;
                view.GestureRecognizers.Add(tapGestureRecognizer);

                layout.Children.Add(view);

                return layout;
            }));
        }

        private void SetupOrganisationDataTemplate()
        {
            // This layout mirrors the category template, so a visual change made to one template
            // must also be made to the other.
            BindableLayout.SetItemTemplate(organisationsView, new DataTemplate(() =>
            {
                StackLayout layout = new StackLayout
                {
                    Spacing = 0
                };

                var divider = new BoxView
                {
                    Margin = new Thickness(16, 0, 0, 0)
                };
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");
                layout.Children.Add(divider);

                var view = new MyHRListItemView
                {
                    Padding = new Thickness(16, 14, 11, 14)
                };

                view.SetBinding(MyHRListItemView.TextProperty, new Binding("Key"));
                view.SetBinding(MyHRListItemView.CountProperty, new Binding("Value"));

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += Organisation_ItemClicked;
                view.GestureRecognizers.Add(tapGestureRecognizer);

                layout.Children.Add(view);

                return layout;
            }));
        }
    }
}
