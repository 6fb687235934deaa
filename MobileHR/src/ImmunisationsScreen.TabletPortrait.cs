/*
 * On large portrait screens running on a tablet or desktop, widens the immunisation list, category
 * list and empty-list view with side padding from App.TabletHorizontalMargin.
 */
using MobileHR.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class ImmunisationsScreen
    {
        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Top padding stays 0 and bottom is a quarter of the margin, so a margin of 40
                // gives 40 on each side and 10 below.
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }
    }
}
