/*
 * Shows the welcome page with the app name, the biometric login option and privacy text, then
 * leads on to PIN creation or to a modal consent screen. On tablets, each change in the allocated
 * size rebuilds the main stack for landscape or portrait.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomeScreen : ContentPage
	{
		/// <summary>
		/// Last allocated size. Starting at zero means the first real allocation always triggers a
		/// layout.
		/// </summary>
		double width = 0;
		double height = 0;

		/// <summary>
		/// This is read from the platform service on each access and is not cached.
		/// </summary>
		public string BiometricAuthType => DependencyService.Get<Data.IEnvironment>().BiometricAuthType();
		public bool IsHealthi => App.AppName == "Healthi";

		public WelcomeScreen()
		{
			InitializeComponent();
			On<iOS>().SetUseSafeArea(true);
			secureDetailsLabel.Text = $"Login securely using {BiometricAuthType} or a 4-8 digit PIN code.";
			AppNameText.Text = App.AppName;

			PrivacyText1.Text = "The protection and security of your personal information is something we take very seriously. The " + App.AppName + " mobile app does not permanently store or share your data.";
			PrivacyText2.Text = App.AppName + " and Privacy";
		}

        async void Continue_Clicked(object sender, System.EventArgs args)
		{
			// The selection feedback is awaited first, so the push only starts after it completes.
			await DependencyService.Get<Data.IFeedbackService>().PerformSelection();
			await Navigation.PushAsync(new Views.Login.CreatePINInfoScreen());
		}

		async void OpenPrivacy_Clicked(object sender, System.EventArgs args)
		{
			// The consent screen is wrapped in its own navigation page, so the modal gets a
			// navigation stack separate from this page's.
			await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new ConsentInformationScreen(true)));
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Size allocation can repeat with the same size, and this guard skips those
				// repeated layouts.
				if (width != this.width || height != this.height)
				{
					this.width = width;
					this.height = height;

					// For example, 1024x768 gives a horizontal 800x600 stack with endStack centred
					// vertically at the end, while 768x1024 gives a vertical 600x800 stack with
					// endStack at the bottom.
					if (width > height)
					{
						containingView.HeightRequest = 600;
						containingView.WidthRequest = 800;
						containingView.Orientation = StackOrientation.Horizontal;
						endStack.VerticalOptions = LayoutOptions.CenterAndExpand;
						endStack.HorizontalOptions = LayoutOptions.End;
					}
					else
					{
						containingView.HeightRequest = 800;
						containingView.WidthRequest = 600;
						containingView.Orientation = StackOrientation.Vertical;
						endStack.VerticalOptions = LayoutOptions.End;
						endStack.HorizontalOptions = LayoutOptions.FillAndExpand;
					}
				}

				// The tablet's side margins, set on every allocation; bottom padding is a quarter
				// of the side margin. Phones keep the layout's own margins.
				containingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
			}
		}
	}
}
