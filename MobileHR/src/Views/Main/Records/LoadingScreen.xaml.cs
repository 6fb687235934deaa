/*
 * Decides where the app goes when this screen appears. It first requires an access token or a demo
 * sign-in, then internet access, and fetches the record list on a background task only when both
 * hold. A successful fetch sets the current user profile, the given names and the unseen-content
 * profile count, then shows record selection on phones and a master-detail view on other devices.
 * A failed fetch goes to an error page chosen by matching text in the first issue's description.
 */
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using MobileHR.Views.Main.Records;
using MobileHR.Views.Main.Records.ErrorPages;
using MobileHR.Views.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileHR.Views.Main.Records
{
    public partial class LoadingScreen : PatientBaseScreen
    {
        public LoadingScreen()
        {
            // Set before the XAML loads and cleared only in OpenPage and OpenMasterDetailPage,
            // after the fade-out.
            IsBusy = true;
            this.InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            bool isAuthenticated = await CheckIfIsAuthenticated();

            bool connected = await CheckIfConnectedToInternet();

            if (isAuthenticated && connected)
            {
                // The fetch runs off the UI thread, so every page change after it is marshalled
                // back to the main thread.
                await Task.Run(async () =>
                {
                    await GetRecordList();
                });
            }
        }

        private async Task<bool> CheckIfIsAuthenticated()
        {
            // A null Authenticator counts as signed out, because the null-conditional call yields
            // null and null == true is false.
            if (App.Authenticator?.HasAccessToken() == true|| Settings.DemoAccountSignedIn)
            {
                return true;
            }
            else
            {
                // The flag is set before the login info screen replaces the main page.
                App.IsDoingOnBoarding = true;
                await OpenPage(new OnBoarding.MyHRLogin.MyHrLoginInfoScreen());

                return false;
            }
        }

        public async Task<bool> CheckIfConnectedToInternet()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await OpenPage(new NoInternetConnectionPage());
                return false;
            }
            return true;
        }

        public async Task GetRecordList()
        {
            // The fetch goes through the authenticator's AuthenticatedTask. A failed response is
            // routed below by issues.ElementAt(0), so it relies on carrying at least one issue.
            var response = await App.Authenticator.AuthenticatedTask(App.DataManager.GetRecordList);

            if (response.WasSuccess && response.Data != null)
            {
                // Record has no entries.
                if (response.Data?.Entry?.Any() != true)
                {
                    // This path sets MainPage directly, with no fade, and leaves IsBusy unchanged.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new ConnectedButNoRecordsPage());
                    });
                    return;
                }

                // Takes the first RelatedPerson whose lower-cased relationship type contains
                // "self", so "Self" matches. A null anywhere in the chain counts as no match, and
                // the name then falls back to the default text.
                var userRecord = response.Data?.EntriesOfType<RelatedPerson>().FirstOrDefault(i => i.Relationship?.Extension?.RelationshipType()?.ToLower()?.Contains("self") == true);

                App.CurrentUserProfile = new UserRecordModel()
                {
                    Name = userRecord?.Name?.FullName() ?? "My Health Record user",
                    RecordCount = response.Data.Entry.Count()
                };

                App.UserGivenNames = userRecord?.Name?.GivenNames();

                UnseenContentRepository unseenContentRepository = new UnseenContentRepository(App.manager);
                // Passes the count of all entries, not only the RelatedPerson entries used below.
                unseenContentRepository.CheckNumberOfProfiles(response.Data.Entry.Count());

                var records = response.Data.EntriesOfType<RelatedPerson>().Select(i => new RecordListEntryModel(i)).ToList();

                // Display the Record Selection screen on a phone, otherwise the Master-Detail screen.
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    await OpenPage(new RecordSelectionScreen(records, null));
                }
                else
                {
                    // The outdated-version list is fetched only on this non-phone path, before the
                    // master-detail view opens.
                    App.blackListEntry = await RecordSelectionScreen.GetOutdatedVersionNumbers();
                    await OpenMasterDetailPage(records);
                }

            }
            else if (!response.WasSuccess)
            {
                // Issue #2
                if (response.Issues.ElementAt(0).Description.Contains("System authorisation denied"))
                {
                    await OpenPage(new MyHRUpdatedPage());
                }
                // Issue #1
                else if (response.Issues.ElementAt(0).Description.Contains("The Internet connection appears to be offline") || response.Issues.ElementAt(0).Description.Contains("Error connecting"))
                {
                    await OpenPage(new NoInternetConnectionPage());
                }
                // Issue #4
                else if (response.Issues.ElementAt(0).Description.Contains("returned an error") || response.Issues.ElementAt(0).Description.Contains("The access token provided is invalid or expired"))
                {
                    await OpenPage(new MyHRReconnectPage());
                }
                else if (response.Issues.ElementAt(0).Description.Contains("No items found") || response.Issues.ElementAt(0).Description.StartsWith("No matching", StringComparison.CurrentCulture))
                {
                    // StartsWith uses the current culture's comparison rules.
                    await OpenPage(new ConnectedButNoRecordsPage());
                }
                else if (response.Issues.ElementAt(0).Description.Contains("App-Id"))
                {
                    await OpenPage(new MyHRUpdatedPage());
                }
                // Issue #5
                else if (response.Issues.ElementAt(0).Description.ToLower().Contains("token"))
                {
                    // Checked last, so a description such as "The access token provided is invalid
                    // or expired" has already gone to the reconnect page above.
                    await OpenPage(new MyHRUpdatedPage());
                }
                // Any other description: the records could not be retrieved, and that page offers
                // to try again.
                else
                {
                    await OpenPage(new NoInternetConnectionPage());
                }
            }
            else
            {
                // Issue #3
                if (response.Data == null)
                {
                    // This branch is reached only when WasSuccess is true but Data is null, so
                    // this check always passes here.
                    await OpenPage(new ConnectedButNoRecordsPage());
                    // No Records are shown due to invalid / incomplete AAR response.
                }
            }
        }

        async Task OpenPage(Page navigationpage)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // The page fades to transparent over 100 ms before it is swapped out.
                await containingView.FadeTo(0, 100);
                IsBusy = false;
                Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(navigationpage);
            });
        }

        async Task OpenMasterDetailPage(List<RecordListEntryModel> records)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await containingView.FadeTo(0, 100);
                IsBusy = false;
                // Replaces the whole main page with a NavigationManager built from the record
                // entries, titled "Home".
                Application.Current.MainPage = new NavigationManager(records)
                {
                    Title = "Home"
                };
            });
        }
    }
}
