/*
 * Shows the last onboarding screen, where two status icons are turned into tinted ticks one after
 * the other once the page appears, and a button ends onboarding by replacing the app's main page.
 * The loading screen used as the new root is created along with this screen. Orientation overrides
 * switch the success stack between horizontal and vertical layouts, and tablets and desktops get
 * extra padding.
 */
using MobileHR.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace MobileHR
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnBoardingCompleteScreen : BaseScreen
	{
		public string ErrorMessage { get; set; }
		/// <summary>
		/// True only while ErrorMessage is null, so setting any message marks the result as failed.
		/// </summary>
		public bool WasSuccess => ErrorMessage == null;
		public string AppName => App.AppName;

		private Views.Main.Records.LoadingScreen homeScreen { get; set; } = new Views.Main.Records.LoadingScreen();

		public OnBoardingCompleteScreen()
		{
			// Hides the navigation bar's back button, so users cannot step back into earlier
			// onboarding pages from here.
			NavigationPage.SetHasBackButton(this, false);
			InitializeComponent();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Staggers the ticks: the first icon changes about 0.5 s after appearing, the second
			// about 0.8 s after the first finishes fading in.
			await Task.Delay(500);
			await pinCodeIcon.FadeTo(0, 100);
			pinCodeIcon.Source = "Tick";
			pinCodeIcon.TintColor = (Color)Application.Current.Resources["PrimaryAccentColor"];
			await pinCodeIcon.FadeTo(1, 100);
			await Task.Delay(800);
			await loginIcon.FadeTo(0, 100);
			loginIcon.Source = "Tick";
			loginIcon.TintColor = (Color)Application.Current.Resources["PrimaryAccentColor"];
			await loginIcon.FadeTo(1, 100);
		}

		private async void CompleteButton_Clicked(object sender, EventArgs e)
		{
			App.InSettingsModal = false;
			App.IsDoingOnBoarding = false;
			// Awaited before the page swap, so this call completes while the screen is still
			// shown.
			await DependencyService.Get<MobileHR.Data.IFeedbackService>().PerformLight();
			// Assigning MainPage replaces the whole navigation stack, leaving no onboarding page
			// to return to.
			Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(homeScreen);
		}

		public override void OnLandscapeAllDevices()
		{
			On<iOS>().SetUseSafeArea(true);
			successStack.Orientation = StackOrientation.Horizontal;
			endStack.VerticalOptions = LayoutOptions.Center;
			endStack.HorizontalOptions = LayoutOptions.End;
		}

		public override void OnPortraitAllDevices()
		{
			On<iOS>().SetUseSafeArea(true);
			successStack.Orientation = StackOrientation.Vertical;
			endStack.VerticalOptions = LayoutOptions.End;
			endStack.HorizontalOptions = LayoutOptions.FillAndExpand;
		}

		public override void OnLandscapeLargeScreen()
		{
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				// With a TabletHorizontalMargin of 80, the padding is 80 on the left and right, 0
				// on top and 20 on the bottom.
				this.successStack.Padding = new Thickness(App.TabletHorizontalMargin, 0.0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
			}
		}

		public override void OnPortraitLargeScreen()
		{
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				this.successStack.Padding = new Thickness(App.TabletHorizontalMargin, 0.0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
			}
		}
	}
}
