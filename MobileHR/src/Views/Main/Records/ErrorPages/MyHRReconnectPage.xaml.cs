/*
 * Error page whose button opens MyGovPermissionsScreen as a modal wrapped in a new navigation
 * page, and which exposes the app name and an Evtezo flag.
 */
using MobileHR.Controls;
using System;
using Xamarin.Forms;

namespace MobileHR.Views.Main.Records.ErrorPages
{
    public partial class MyHRReconnectPage : PatientBaseScreen
    {
        public bool IsEvtezo => App.AppName == "Evtezo";
        public string AppName => App.AppName;
        public MyHRReconnectPage()
        {
            InitializeComponent();
        }

        private async void UpdateMyGov_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                // Wrapping the screen in its own navigation page gives the modal a separate
                // navigation stack.
                await Navigation.PushModalAsync(MobileHR.CustomNavigationPage.NewNavigationPage(new MyGovPermissionsScreen(0)));
            });
        }
    }
}
