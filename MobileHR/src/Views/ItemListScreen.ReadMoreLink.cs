/*
 * Opens the screen's read-more link and builds the template for its list rows. The link handler
 * first tries a browser styled with the app's navigation bar colour. If that reports failure, it
 * hands the same address to the system launcher. Each row is a ListItem bound to the item's
 * fields, with taps sent to Handle_ItemSelected, followed by a divider.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Xamarin.Forms.Shapes;

using MobileHR.Data;
using System.ComponentModel;
using System.Net.Http;

using Microsoft.AppCenter.Crashes;

using MobileHR.Controls;
using Xamarin.Essentials;

namespace MobileHR.Views
{
    public partial class ItemListScreen : PatientBaseScreen
    {
        private async void OnOpenLinkButtonTapped(object sender, EventArgs e)
        {
            // An empty or null link makes the tap do nothing.
            if (!string.IsNullOrEmpty(ReadMoreLink))
            {
                var url = new Uri(ReadMoreLink);

                var options = new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                    PreferredControlColor = Color.White,
                    TitleMode = BrowserTitleMode.Show,
                };

                // OpenAsync returns false when no browser could be opened, and only then is the
                // launcher tried.
                if (await Browser.OpenAsync(url, options))
                    return;

                await Launcher.OpenAsync(new Uri(ReadMoreLink));
            }
        }

        private DataTemplate CreateListItemTemplate()
        {
            // The factory runs for every row the list creates, so each row gets its own ListItem
            // and tap recognizer.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var item = new ListItem();
                item.SetBinding(ListItem.TextProperty, "Title");
                item.SetBinding(ListItem.CategoryProperty, "Category");
                item.SetBinding(ListItem.DetailProperty, "Description");
                item.SetBinding(ListItem.DateProperty, "DateTimeString");
                item.SetBinding(ListItem.IconProperty, "IconSource");
                item.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                var tap = new TapGestureRecognizer();
                tap.Tapped += Handle_ItemSelected;
                item.GestureRecognizers.Add(tap);
                layout.Children.Add(item);

                var divider = new BoxView();
                // A dynamic resource lets later changes to "ListItemDivider" reach rows already
                // built.
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");
                layout.Children.Add(divider);

                return layout;
            });
        }
    }
}
