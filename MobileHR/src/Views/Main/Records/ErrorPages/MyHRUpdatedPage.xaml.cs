/*
 * A Xamarin.Forms page whose button click opens MyGovPermissionsScreen as a modal inside a new
 * navigation page.
 */
using System;
using MobileHR.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Views.Main.Records.ErrorPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyHRUpdatedPage : PatientBaseScreen
	{
		/// <summary>
		/// Ordinal, case-sensitive comparison, so any other casing of the app name yields false.
		/// </summary>
		public bool IsHealthi => App.AppName == "Healthi";

		public MyHRUpdatedPage()
		{
			InitializeComponent();
		}

		async void UpdateMyGov_Clicked(object sender, EventArgs args)
		{
			await SingleRunAsync(async () =>
			{
				await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new MyGovPermissionsScreen()));
			});
		}

	}
}
