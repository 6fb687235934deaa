/*
 * Runs a step-by-step consent flow before linking the user's My Health Record, with numbered steps
 * 0 to 4. The confirm and cancel handlers move the integer Page forward or back and call
 * SetUpPage, which fades the title and description areas out, raises change notifications for the
 * bindable text, tick and colour properties, and fades them back in. On the last step, confirming
 * asks for OK in an alert and then pushes either the real or the demo myGov sign-in screen,
 * depending on the data manager's demo flag. A help button opens a registration help page in a
 * browser, and the layout overrides switch the arrangement between portrait and landscape.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Data;
using MobileHR.Model;
using MobileHR.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Application = Xamarin.Forms.Application;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGovPermissionsScreen : BaseScreen, IModalPage
    {
        const string REGISTER_HELP_URL = "https://myhealthrecord.gov.au/internet/mhr/publishing.nsf/Content/before_you_register_yourself_or_your_child";

        /// <summary>
        /// The requested step is only stored in NewPage here. OnAppearing applies it, because
        /// SetUpPage animates named XAML elements and needs the page to be shown.
        /// </summary>
        public MyGovPermissionsScreen(int page = 0)
        {
            InternalPageName = $"MyGovPermissionsScreen[{page}]";
            NewPage = page;
            InitializeComponent();
        }

        /// <summary>
        /// Each appearance sets App.ShouldPushModal back to true, undoing the false set by
        /// NextButton_Clicked before the browser opens.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            App.ShouldPushModal = true;

            // Page starts at 0, so a screen built with page 0 skips SetUpPage on first show and
            // keeps the initial property values. Its confirm button therefore reads "Continue"
            // rather than the "Begin" that SetUpPage uses for step 0. The handlers keep NewPage
            // equal to Page, so returning from a pushed screen does not replay the fade animation.
            if (NewPage != Page)
            {
                Page = NewPage;
                await SetUpPage(Page);
            }
        }

        public int NewPage;

        // The screen we are up to
        public int Page { get; set; }

        public string AppName
        {
            get
            {
                return App.AppName;
            }
        }

        public string TitleText { get; set; } = $"{App.AppName} wants to access your My Health Record";

        public string DescriptionText { get; set; } = $"Connecting your My Health Record to {App.AppName} will allow you to access your My Health Record on your mobile device.";

        public string ConfirmButtonText { get; set; } = "Continue";

        public string CancelButtonText { get; set; } = "Cancel";

        public bool ShowDismissButton { get; set; } = true;

        public string DismissText { get; set; } = "Close";

        #region Circle Colour properties

        /// <summary>
        /// Step indicator colours: the circle for the current step uses the app's
        /// PrimaryAccentColor resource, and every other circle uses a fixed hex colour. Circle N
        /// matches Page N-1. None of these getters raise notifications themselves, so
        /// ChangeDescriptionText must raise them after Page changes.
        /// </summary>
        public Color Page1CircleColor
        {
            get
            {
                if (Page == 0)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        public Color Page2CircleColor
        {
            get
            {
                if (Page == 1)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        public Color Page3CircleColor
        {
            get
            {
                if (Page == 2)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        public Color Page4CircleColor
        {
            get
            {
                if (Page == 3)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        public Color Page5CircleColor
        {
            get
            {
                if (Page == 4)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        public Color Page6CircleColor
        {
            get
            {
                if (Page == 5)
                {
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                }
                else
                {
                    return Color.FromHex("#40808080");
                }
            }
        }

        /// <summary>
        /// A step is ticked once Page has moved past it. For example, Page 2 ticks steps 1 and 2
        /// and highlights circle 3. The confirm handler stops at Page 4, so steps 5 and 6 tick only
        /// if the screen is built with a higher page.
        /// </summary>
        public bool Page1IsTicked => Page > 0;
        public bool Page2IsTicked => Page > 1;
        public bool Page3IsTicked => Page > 2;
        public bool Page4IsTicked => Page > 3;
        public bool Page5IsTicked => Page > 4;
        public bool Page6IsTicked => Page > 5;

        #endregion

        #region Private Behaviours

        private async void ExitButton_Clicked(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                await Navigation.PopAsync();
            });
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {

            // Cancel works as a back button. Page and NewPage are both lowered so OnAppearing
            // stays idle, and only step 0 closes the modal.
            await SingleRunAsync(async () =>
            {
                // If not on the first screen, go back one screen, otherwise dismiss the modal
                if (Page > 0)
                {
                    Page -= 1;
                    NewPage = Page;
                    await DependencyService.Get<IFeedbackService>().PerformLight();
                    await SetUpPage(Page);
                }
                else
                {
                    await DependencyService.Get<IFeedbackService>().PerformLight();
                    await Navigation.PopModalAsync();
                }
            });

        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {

            await SingleRunAsync(async () =>
            {
                // Steps 0 to 3 advance by one. At step 4 the page stays at 4, and choosing Cancel
                // in the alert simply leaves the user on the last step.
                if (Page < 4)
                {
                    Page += 1;
                    NewPage = Page;
                    await DependencyService.Get<IFeedbackService>().PerformLight();
                    await SetUpPage(Page);
                }
                else
                {
                    await DependencyService.Get<IFeedbackService>().PerformLight();

                    var choice = await DisplayAlert("Complete authorisation", $"You are about to be directed to a page from the Australian Government's myGov site to authorise {AppName} to access your My Health Record", "OK", "Cancel");

                    if (choice)
                    {
                        // The real sign-in screen is used unless the data manager reports a demo
                        // environment.
                        if (!App.DataManager.IsDemoEnvironment)
                        {
                            await Navigation.PushAsync(new MyGovSignInScreen());
                        }
                        else
                        {
                            await Navigation.PushAsync(new MyGovSignInDemoScreen());
                        }

                    }
                }
            });

        }

        /// <summary>
        /// Chooses the title and button labels for the given step, then runs the title and
        /// description transitions together. Both fade for 200 ms out and 200 ms in, so a step
        /// change takes about 400 ms in total. For any page outside 0 to 4, the default case leaves
        /// all three strings empty.
        /// </summary>
        private async Task SetUpPage(int page)
        {
            string NewTitle = "";
            string newConfirmButtonText = "";
            string newCancelButtonText = "";

            switch (page)
            {
                case 0:
                    NewTitle = $"{App.AppName} wants to access your My Health Record";
                    newConfirmButtonText = "Begin";
                    newCancelButtonText = "Cancel";
                    break;
                case 1:
                    NewTitle = $"To connect your My Health Record you will need:";
                    newConfirmButtonText = "Continue";
                    newCancelButtonText = "Go Back";
                    break;
                case 2:
                    NewTitle = $"Just a few questions...";
                    newConfirmButtonText = "Continue";
                    newCancelButtonText = "Go Back";
                    break;
                case 3:
                    NewTitle = $"{App.AppName} wants to... ";
                    newConfirmButtonText = "Yes, I Accept";
                    newCancelButtonText = "No, Go Back";
                    break;
                case 4:
                    NewTitle = $"You allow {App.AppName} to:";
                    newConfirmButtonText = "I Agree";
                    newCancelButtonText = "Cancel";
                    break;
                default:
                    break;
            }

            await Task.WhenAll(new Task[] {
                 ChangeTitleText(NewTitle, newConfirmButtonText, newCancelButtonText),
                 ChangeDescriptionText()
             });
        }


        /// <summary>
        /// These properties are plain auto-properties, so the bindings only see the new values
        /// through the explicit OnPropertyChanged calls. The calls happen while the label is faded
        /// out, so the text swap is not visible.
        /// </summary>
        private async Task ChangeTitleText(string text, string confirmButtonText, string cancelButtonText)
        {
            await titleLabel.FadeTo(0, 200);
            TitleText = text;
            OnPropertyChanged("TitleText");
            ConfirmButtonText = confirmButtonText;
            OnPropertyChanged("ConfirmButtonText");
            CancelButtonText = cancelButtonText;
            OnPropertyChanged("CancelButtonText");
            await titleLabel.FadeTo(1, 200);
        }

        /// <summary>
        /// The description area's content is expected to bind to Page and the derived tick and
        /// colour properties, so each of them is re-announced here while the grid is hidden.
        /// </summary>
        private async Task ChangeDescriptionText()
        {
            await descriptionGrid.FadeTo(0, 200);
            OnPropertyChanged("Page");
            OnPropertyChanged("Page1IsTicked");
            OnPropertyChanged("Page1CircleColor");
            OnPropertyChanged("Page2IsTicked");
            OnPropertyChanged("Page2CircleColor");
            OnPropertyChanged("Page3IsTicked");
            OnPropertyChanged("Page3CircleColor");
            OnPropertyChanged("Page4IsTicked");
            OnPropertyChanged("Page4CircleColor");
            OnPropertyChanged("Page5IsTicked");
            OnPropertyChanged("Page5CircleColor");
            OnPropertyChanged("Page6IsTicked");
            OnPropertyChanged("Page6CircleColor");
            await descriptionGrid.FadeTo(1, 200);
        }

        private async void ConsentInformation_Clicked(object sender, EventArgs e)
        {
            await SingleRunAsync(async () =>
            {
                await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(new ConsentInformationScreen(true)));
            });
        }

        /// <summary>
        /// ShouldPushModal is cleared before leaving for the browser, and OnAppearing sets it back
        /// when this screen shows again.
        /// </summary>
        async void NextButton_Clicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Help with myGov Selected");
            App.ShouldPushModal = false;
            var uri = new Uri(REGISTER_HELP_URL);
            var success = await Browser.OpenAsync(uri, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                PreferredToolbarColor = (Color)Application.Current.Resources["NavBarColor"],
                PreferredControlColor = Color.White,
                TitleMode = BrowserTitleMode.Show,
            });
            // If Browser.OpenAsync reports failure, the same address is handed to the Launcher so
            // the system can open it some other way.
            if (!success)
            {
                await Launcher.OpenAsync(new Uri(REGISTER_HELP_URL));
            }
        }

        #endregion

        #region Dismiss

        /// <summary>
        /// Dismiss can be called from any thread because the pop is queued onto the main thread.
        /// The pop is started but not awaited, so Dismiss returns before the modal has closed.
        /// </summary>
        public void Dismiss()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
            });
        }

        #endregion

        #region Layout Handling

        /// <summary>
        /// In landscape the main content and buttons sit side by side, with the buttons centred
        /// vertically.
        /// </summary>
        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();

            On<iOS>().SetUseSafeArea(true);

            containingView.Orientation = StackOrientation.Horizontal;
            buttonStack.VerticalOptions = LayoutOptions.Center;
        }

        /// <summary>
        /// In portrait the content stacks vertically, with the buttons pushed to the bottom.
        /// </summary>
        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();

            On<iOS>().SetUseSafeArea(true);

            containingView.Orientation = StackOrientation.Vertical;
            buttonStack.VerticalOptions = LayoutOptions.End;
        }

        /// <summary>
        /// Tablet and desktop idioms get wide side padding and a bottom padding of a quarter of
        /// that margin. For example, a margin of 80 gives padding of 80, 0, 80, 20. On other idioms
        /// the padding is left unchanged.
        /// </summary>
        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                containingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                containingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }
        #endregion
    }
}
