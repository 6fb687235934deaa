/*
 * Page with two actions: open a registration web page for a national health record in a browser,
 * or retry by replacing the app's main page with a fresh navigation stack rooted at a loading
 * screen.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Views.Main.Records.ErrorPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConnectedButNoRecordsPage : PatientBaseScreen
	{
		/// <summary>
		/// True only when App.AppName exactly equals "Healthi", since string equality is ordinal
		/// and case-sensitive.
		/// </summary>
		public bool IsHealthi => App.AppName == "Healthi";
		public ConnectedButNoRecordsPage()
		{
			InitializeComponent();
		}

		async void VisitMyGov_Clicked(object sender, EventArgs args)
		{
			App.ShouldPushModal = false;
			var uri = new System.Uri("https://www.myhealthrecord.gov.au/for-you-your-family/before-you-register");
			var openResult = await Xamarin.Essentials.Browser.OpenAsync(uri, new BrowserLaunchOptions
			{
				LaunchMode = BrowserLaunchMode.SystemPreferred,
				PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
				PreferredControlColor = Color.White,
				TitleMode = BrowserTitleMode.Show
			});
			// If the in-app browser reports failure, the same URI is handed to the system launcher
			// instead.
			if (!openResult)
			{
				await Launcher.OpenAsync(uri);
			}
		}

		async void Retry_Clicked(object sender, EventArgs args)
		{
			await SingleRunAsync(async () =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Setting MainPage discards the current navigation stack, and the change is
					// marshalled to the main thread.
					Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new LoadingScreen());
				});
			});
		}
	}
}
