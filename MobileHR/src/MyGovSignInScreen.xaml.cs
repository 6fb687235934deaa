/*
 * Hosts the myGov sign-in page, loading it through the platform IMyGovAuthScreen service when that
 * works and otherwise through the built-in WebView. Either path ends in HandleNavigation, which
 * reads the callback URL's query string for a code or error_description. A code is exchanged for
 * an access token, which is installed on a new Authentication before AuthorizationCompleteScreen
 * is pushed. Any failure hides the web view and shows the troubleshooting view with a header and
 * message. NavigationLock is shared state: it is set once a token is stored, and only the retry
 * handler clears it.
 */
using MobileHR.Data;
using MobileHR.Helpers;
using MobileHR.Model;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace MobileHR
{
    public partial class MyGovSignInScreen : BaseScreen, IModalPage
    {
        /// <summary>
        /// Starts true so the loading state shows until a page load or the auth service reports
        /// back.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// While true, HandleNavigation ignores callback URLs, so one sign-in cannot exchange a
        /// second code.
        /// </summary>
        private bool NavigationLock;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool ShowDismissButton { get; set; } = true;
        public string DismissText { get; set; } = "Close";
        public string AppName => App.AppName;
        /// <summary>
        /// Set when the callback URL is intercepted, so that WebView_Navigated does not then report
        /// the cancelled load as a service failure.
        /// </summary>
        private bool IsNavigatingToTokenCallbackUrl { get; set; }

        /// <summary>
        /// Picks the dark or light error hex constant according to App.ShouldSetDarkMode.
        /// </summary>
        public Xamarin.Forms.Color ErrorTextColor
        {
            get
            {
                if (!App.ShouldSetDarkMode())
                {
                    return Xamarin.Forms.Color.FromHex(GlobalConstants.ERROR_TEXT_COLOR);
                }
                else
                {
                    return Xamarin.Forms.Color.FromHex(GlobalConstants.ERROR_TEXT_COLOR_DARK);
                }
            }
        }

        public MyGovSignInScreen()
        {
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
            // The load is queued on the main thread because it changes view visibility, and this
            // lets the constructor return before the async work runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await LoadMyGovLogin();
            });
        }

        /// <summary>
        /// Falls back to setting the WebView source to the same login URL when the service is
        /// missing, returns false, or throws. That load is then handled by the Navigating and
        /// Navigated handlers.
        /// </summary>
        private async Task LoadMyGovLogin()
        {
            troubleshootingView.IsVisible = false;
            webView.IsVisible = true;
            await Task.Delay(100);
            var authScreenService = DependencyService.Get<IMyGovAuthScreen>();
            try
            {

                if (authScreenService != null)
                {
                    if (await authScreenService.LoadUrl(App.DataManager.MyGovLogin(), HandleNavigation))
                    {
                        // Only the service path clears loading here; on the WebView path,
                        // WebView_Navigated clears it.
                        IsLoading = false;
                        return;
                    }
                }
            }
            catch (Exception) { }
            webView.Source = App.DataManager.MyGovLogin();

        }

        /// <summary>
        /// Retry: gives light haptic feedback, clears NavigationLock so a new code can be
        /// exchanged, then reloads the login.
        /// </summary>
        private async void ReloadMyGovLogin(object sender, EventArgs e)
        {
            await DependencyService.Get<IFeedbackService>().PerformLight();
            NavigationLock = false;
            await LoadMyGovLogin();
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            IsLoading = false;
            OnPropertyChanged(nameof(IsLoading));
            // The prefix test covers both http and https. It leaves out non-web sources such as
            // the blank HtmlWebViewSource set after a token failure.
            if (e.Result != WebNavigationResult.Success && !IsNavigatingToTokenCallbackUrl && e.Url.StartsWith("http"))
            {
                errorHeader.Text = "Failed to load the myGov login service";
                internetErrorStack.IsVisible = true;
                webView.IsVisible = false;
                troubleshootingView.IsVisible = true;

            }
        }

        private async Task HandleNavigation(string url)
        {
            IsLoading = true;
            errorMessageBox.Children.Clear();
            await SingleRunAsync(async () =>
            {
                // A null URL from the service is treated as a failure to load the login page.
                if (url == null)
                {
                    errorHeader.Text = "Failed to load the myGov login service";
                    internetErrorStack.IsVisible = true;
                    webView.IsVisible = false;
                    troubleshootingView.IsVisible = true;
                    IsLoading = false;
                    OnPropertyChanged(nameof(IsLoading));
                    return;
                }
                if (!NavigationLock)
                {
                    // Example: "…/cb?code=abc&state=x" splits into "code=abc" and "state=x", so
                    // auth_code becomes "abc". With no '?', IndexOf gives -1, and the whole URL is
                    // split. SingleOrDefault throws if the code parameter appears twice.
                    string[] paramArr = url.Substring(url.IndexOf('?') + 1).Split('&');
                    string code = paramArr.Where(s => s.StartsWith("code=")).SingleOrDefault();
                    if (string.IsNullOrEmpty(code))
                    {
                        // The value is URL-decoded below, so "User%20cancelled" is shown as "User
                        // cancelled". If no description is present, a generic message is used.
                        string error_message = paramArr.Where(s => s.StartsWith("error_description=")).SingleOrDefault()?.Substring("error_description=".Length) ?? "An unknown error occured.";
                        NavigateError(WebUtility.UrlDecode(error_message));
                        return;
                    }
                    else
                    {
                        var auth_code = code.Substring("code=".Length);
                        var tokenResult = await App.DataManager.GetIndividualAccessToken(auth_code);
                        if (tokenResult.WasSuccess && tokenResult.Data != null)
                        {
                            // The lock is set before navigating, so any callback that follows is
                            // ignored.
                            NavigationLock = true;
                            App.Authenticator = new Authentication(App.manager);
                            App.Authenticator.SetToken(tokenResult.Data);
                            await NavigateSuccess();
                        }
                        else
                        {
                            // The issues are listed with LoadMyGovLogin as the retry action. The
                            // web view is then blanked, and the first issue is shown as the
                            // message.
                            this.DisplayIssues(errorMessageBox, tokenResult.Issues, async () =>
                            {
                                await LoadMyGovLogin();
                            });
                            webView.Source = new HtmlWebViewSource { Html = "" };
                            NavigateError(tokenResult.Issues.FirstOrDefault().Description);
                            IsLoading = false;
                            return;
                        }
                    }
                }
            });
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // The match is a case-sensitive prefix match. Cancelling stops the WebView from
            // loading the callback page itself; the URL is handed to HandleNavigation instead.
            if (e.Url.StartsWith(MyHealthRecordApi.CALLBACK_URL, StringComparison.CurrentCulture))
            {
                IsNavigatingToTokenCallbackUrl = true;
                e.Cancel = true;
                await CatchExceptions(async () =>
                {
                    await HandleNavigation(e.Url);


                });
            }
        }

        /// <summary>
        /// Shows the access-not-granted panel instead of the internet-error panel, with the
        /// provider's message below the header.
        /// </summary>
        private void NavigateError(string errorMessage)
        {
            errorHeader.Text = "You have not allowed " + App.AppName + " access to your My Health Record";
            errorMessageLabel.Text = errorMessage;

            internetErrorStack.IsVisible = false;
            accessNotGrantedStack.IsVisible = true;
            webView.IsVisible = false;
            troubleshootingView.IsVisible = true;
            IsLoading = false;
            OnPropertyChanged(nameof(IsLoading));
        }

        private async Task NavigateSuccess()
        {
            await Navigation.PushAsync(new AuthorizationCompleteScreen());
        }

        /// <summary>
        /// Pops this page without animation after a light haptic tap.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs args)
        {
            await SingleRunAsync(async () =>
            {
                await DependencyService.Get<IFeedbackService>().PerformLight();
                await Navigation.PopAsync(false);
            });
        }

        /// <summary>
        /// The modal pop is queued on the main thread and its task is not awaited.
        /// </summary>
        public void Dismiss()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
            });
        }

        public override void OnLandscape()
        {
            On<iOS>().SetUseSafeArea(true);
        }

        public override void OnPortrait()
        {
            On<iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// In landscape, the troubleshooting content sits side by side, with the buttons centred
        /// vertically.
        /// </summary>
        public override void OnLandscapeAllDevices()
        {
            base.OnLandscapeAllDevices();
            On<iOS>().SetUseSafeArea(true);
            troubleshootingView.Orientation = StackOrientation.Horizontal;
            buttonStack.VerticalOptions = LayoutOptions.Center;
        }

        /// <summary>
        /// In portrait, the content stacks, and the buttons sit at the bottom.
        /// </summary>
        public override void OnPortraitAllDevices()
        {
            base.OnPortraitAllDevices();
            On<iOS>().SetUseSafeArea(true);
            troubleshootingView.Orientation = StackOrientation.Vertical;
            buttonStack.VerticalOptions = LayoutOptions.End;
        }

        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                // Example: a margin of 80 gives padding (80, 0, 80, 20), with the bottom set to a
                // quarter of the margin.
                troubleshootingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin/4);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                troubleshootingView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin/4);
            }
        }
    }
}
