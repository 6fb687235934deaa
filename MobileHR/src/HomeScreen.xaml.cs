/*
 * Code-behind for a Xamarin.Forms page that loads its XAML-declared layout, then starts with its
 * busy flag cleared.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class HomeScreen : PatientBaseScreen
    {
        public HomeScreen()
        {
            // Must run first, because named XAML controls are unset until it runs.
            InitializeComponent();
            // Clears the busy flag so the screen opens idle.
            this.IsBusy = false;
        }

        async void OpenRecordsListPage(object sender, EventArgs args)
        {

        }

        void OpenDiaryPage(object sender, EventArgs args)
        {

        }

        void OpenDetailsPage(object sender, EventArgs args)
        {

        }
    }
}
