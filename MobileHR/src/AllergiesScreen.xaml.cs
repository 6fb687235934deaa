/*
 * Shows a patient's allergies from two sources, fetched in parallel through authenticated
 * data-manager calls and merged into one list whose entries are tagged "PHS Allergy" or "SHS
 * Allergy". LoadContent fills that list and sorts it by title. It then raises change notifications
 * for the per-category lists, counts and HasAllergies, which are recomputed on every read.
 * RefreshContent clears the list and loads it again for pull-to-refresh. A failed fetch stores its
 * issues in a per-source list, which is passed to the category screen opened on tap. Opening the
 * screen stamps a last-visited time, and a load flags the dashboard when any entry is dated after
 * that stamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using MobileHR.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    public partial class AllergiesScreen : PatientBaseScreen
    {
        #region Backing Variables

        /// <summary>
        /// Issues reported by a failed fetch, one list per source. They are filled on background
        /// threads and handed to ItemListScreen so that it can show why a category is empty.
        /// </summary>
        List<IssueModel> PHSIssues = new List<IssueModel>();
        List<IssueModel> SHSIssues = new List<IssueModel>();

        bool isRefreshing;
        ICommand refreshCommand;

        public string UpdateAllergiesLink { get; set; } = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";

        /// <summary>
        /// These exact strings tag each entry and are matched by PHSAllergyList and SHSAllergyList,
        /// so a change here must be made to both the tagging and the filtering.
        /// </summary>
        string phsCategoryString = "PHS Allergy";
        string shsCategoryString = "SHS Allergy";
        #endregion

        #region Constructor
        public AllergiesScreen()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Raises a change notification only when the value actually changes, so setting the same
        /// value twice notifies once.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing != value)
                {
                    isRefreshing = value;
                    OnPropertyChanged("IsRefreshing");
                }
            }
        }

        /// <summary>
        /// Holds entries from both sources. ShowAllergies replaces it with a sorted copy, so
        /// bindings learn of the new list only through the OnPropertyChanged("allergyList") calls.
        /// </summary>
        public List<GeneralListEntryModel> allergyList { get; set; } = new List<GeneralListEntryModel>();

        /// <summary>
        /// The command is created lazily on first read and reused afterwards.
        /// </summary>
        public ICommand RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        async Task ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            await RefreshContent();
            IsRefreshing = false;
        }

        /// <summary>
        /// Builds a new filtered list on each read, so calling Clear on the result leaves
        /// allergyList unchanged.
        /// </summary>
        public List<GeneralListEntryModel> PHSAllergyList => allergyList.Where(i => i.Category == phsCategoryString).ToList();
        public List<GeneralListEntryModel> SHSAllergyList => allergyList.Where(i => i.Category == shsCategoryString).ToList();

        /// <summary>
        /// Counts the filtered lists. For example, with two "PHS Allergy" entries and one "SHS
        /// Allergy" entry, PHSAllergyCount is 2 and SHSAllergyCount is 1.
        /// </summary>
        public int PHSAllergyCount => PHSAllergyList.Count();
        public int SHSAllergyCount => SHSAllergyList.Count();

        public bool HasAllergies => allergyList.Any();

        #region Loading Methods
        public override void ClearContent()
        {
            // The clear runs on the main thread because it raises bound property changes, and it is
            // waited for, so that it cannot empty the lists of a load that follows it.
            Device.InvokeOnMainThreadAsync(() =>
            {
                IsBusy = true;
                allergyList.Clear();
                OnPropertyChanged("allergyList");
                PHSAllergyList.Clear();
                SHSAllergyList.Clear();
                PHSIssues.Clear();
                SHSIssues.Clear();
                OnPropertyChanged("PHSAllergyList");
                OnPropertyChanged("PHSAllergyCount");
                OnPropertyChanged("SHSAllergyList");
                OnPropertyChanged("SHSAllergyCount");
                OnPropertyChanged("HasAllergies");
            }).Wait();
        }

        /// <summary>
        /// The notifications are raised only after ShowAllergies has finished, because none of the
        /// derived properties notify by themselves.
        /// </summary>
        public override async Task LoadContent()
        {
            OnPropertyChanged("SelectedProfile");
            await CatchExceptions(ShowAllergies);
            OnPropertyChanged("allergyList");
            OnPropertyChanged("PHSAllergyList");
            OnPropertyChanged("PHSAllergyCount");
            OnPropertyChanged("SHSAllergyList");
            OnPropertyChanged("SHSAllergyCount");
            OnPropertyChanged("HasAllergies");
            IsBusy = false;

            // The unseen-content check runs off the UI thread. It reads the finished list and
            // touches the dashboard only through a main-thread dispatch.
            await Task.Run(() =>
            {
                CheckForNewContent();
            });
        }

        /// <summary>
        /// Clears the list before loading, so entries from an earlier load do not pile up alongside
        /// the new ones.
        /// </summary>
        async Task RefreshContent()
        {
            IsBusy = true;
            ClearContent();
            await LoadContent();
            IsBusy = false;
        }

        /// <summary>
        /// Records this visit as the allergies last-visited time and clears the dashboard's unseen
        /// flag. Both happen in the background, with the flag change sent to the main thread.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Task.Run(() =>
            {
                // Moves RateAppProgress from 5 to 6. Any other value is left as it is.
                if (Settings.RateAppProgress == 5)
                {
                    Settings.RateAppProgress = 6;
                }
                // Set the last time visited to now
                new UnseenContentRepository(App.manager).SetAllergiesLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);

                // Searches the navigation stack for the dashboard. If none is there, nothing is
                // updated.
                var homeScreen = Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>()?.FirstOrDefault();

                if (homeScreen != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        homeScreen.AllergiesHasUnseenContent = false;
                    });
                }
            });
        }

        /// <summary>
        /// Both fetches run at the same time, and both add to allergyList. Sorting happens only
        /// after both have finished.
        /// </summary>
        async Task ShowAllergies()
        {
            await CatchExceptions(async () =>
            {
                await Task.WhenAll(LoadPersonalHealthAllergies(), LoadShsAllergies());
            });

            // Sorts entries from both sources by Title, so entries of the two categories are
            // interleaved in alphabetical order.
            allergyList = allergyList.OrderBy(i => i.Title).ToList();
        }

        /// <summary>
        /// The fetch and mapping run in Task.Run. The shared list is extended afterwards under a
        /// lock on allergyList.
        /// </summary>
        async Task LoadPersonalHealthAllergies()
        {
            List<GeneralListEntryModel> tempList = new List<GeneralListEntryModel>();
            await Task.Run(async () =>
            {
                var dataResponse = await App.Authenticator.AuthenticatedTask<Bundle>(async (accessToken) =>
                {
                    return await App.DataManager.GetPersonalHealthAllergies(accessToken, SelectedProfile?.RelatedPerson?.Id);
                });

                // On failure, any reported issues are recorded and tempList stays empty. A success
                // with null Data also leaves it empty.
                if (!dataResponse.WasSuccess)
                {
                    if (dataResponse.Issues.Any())
                        PHSIssues.AddRange(dataResponse.Issues.Select(i => new IssueModel(i)).ToList());
                    return;
                }

                // Keeps only AllergyIntolerance entries of the returned Bundle and wraps each one
                // with the PHS category tag.
                if (dataResponse.Data != null)
                    tempList = dataResponse.Data.EntriesOfType<AllergyIntolerance>().Select(i => new AllergyModel(i)).Select(j => new GeneralListEntryModel(j, phsCategoryString)).ToList();
            });

            if (tempList.Any())
                lock (allergyList)
                    allergyList.AddRange(tempList);
        }

        async Task LoadShsAllergies()
        {
            List<GeneralListEntryModel> tempList = new List<GeneralListEntryModel>();
            await Task.Run(async () =>
            {
                var dataResponse = await App.Authenticator.AuthenticatedTask<Bundle>(async (accessToken) =>
                {
                    return await App.DataManager.GetAllergies(accessToken, SelectedProfile?.RelatedPerson?.Id);
                });
                // A success with null Data is handled like a failure, so only the issues, if there
                // are any, are recorded.
                if (!dataResponse.WasSuccess || dataResponse.Data == null)
                {
                    if (dataResponse.Issues.Any())
                        SHSIssues.AddRange(dataResponse.Issues.Select(i => new IssueModel(i)).ToList());
                    return;
                }

                if (dataResponse.Data != null)
                    tempList = dataResponse.Data.EntriesOfType<AllergyIntolerance>().Select(i => new AllergyModel(i)).Select(j => new GeneralListEntryModel(j, shsCategoryString)).ToList();
            });

            // The two summaries may complete at once on different threads.
            lock (allergyList)
                allergyList.AddRange(tempList);
        }
        #endregion


        #region UI Events

        /// <summary>
        /// SingleRunAsync wraps the tap handling. The item is marked as tapped during the push and
        /// then reset.
        /// </summary>
        async void OpenPHSAllergies_Clicked(object sender, EventArgs args)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;
                    // Passes the current filtered snapshot and the PHS issues to the category
                    // screen.
                    await Navigation.PushAsync(new ItemListScreen(PHSAllergyList, "PHS Allergies", ItemListEnum.Category, PHSIssues));
                    // After the push completes, the item stays marked as tapped for another 300 ms
                    // before it is reset.
                    await Task.Delay(300);
                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }

        async void OpenSHSAllergies_Clicked(object sender, EventArgs args)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    (sender as MyHRListItemView).Tapped = true;
                    await Navigation.PushAsync(new ItemListScreen(SHSAllergyList, "SHS Allergies", ItemListEnum.Category, SHSIssues));
                    await Task.Delay(300);
                    (sender as MyHRListItemView).Tapped = false;
                });
            }
        }

        async void Handle_ItemSelected(object sender, EventArgs args)
        {
            if (sender != null)
            {
                await SingleRunAsync(async () =>
                {
                    // The tapped ListItem is expected to carry an AllergyModel, whose own Category
                    // becomes the entry's category on the details screen.
                    AllergyModel allergy = (sender as ListItem).SourceItem as AllergyModel;
                    (sender as ListItem).Tapped = true;
                    // Opens the details screen modally inside its own navigation page.
                    var nav = CustomNavigationPage.NewNavigationPage(new ItemDetailsScreen(new GeneralListEntryModel(allergy, allergy.Category)));
                    await Navigation.PushModalAsync(nav);
                    await Task.Delay(300);
                    (sender as ListItem).Tapped = false;
                });
            }
        }
        #endregion

        #endregion

        #region Overrides
        /// <summary>
        /// Reads the stored last-visited time for the current record. If any entry's Date is later,
        /// the dashboard's allergies flag is set on the main thread. For example, a visit stamp of
        /// 9:00 and an entry dated 10:00 sets the flag.
        /// </summary>
        private void CheckForNewContent()
        {
            var repo = new UnseenContentRepository(App.manager);
            if (allergyList.Any(i => i.Date > repo.GetAllergiesLastTimeVisited(Settings.LastUsedRecordIndex)))
            {
                var homeScreen = Application.Current.MainPage.Navigation.NavigationStack.OfType<RecordDashboardScreen>()?.FirstOrDefault();

                if (homeScreen != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        homeScreen.AllergiesHasUnseenContent = true;
                    });
                }
            }
        }

        /// <summary>
        /// Pads by the iOS safe-area insets. With a left inset of 44 and a bottom inset of 21,
        /// categoriesStack gets 44 on both sides and itemStack gets (44, 0, 44, 21).
        /// </summary>
        public override void OnLandscape()
        {
            var iphoneSafeArea = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();

            categoriesStack.Padding = new Thickness(iphoneSafeArea.Left, 0.0);
            itemStack.Padding = new Thickness(iphoneSafeArea.Left, 0.0, iphoneSafeArea.Left, iphoneSafeArea.Bottom);
        }

        /// <summary>
        /// Removes all safe-area padding from both stacks.
        /// </summary>
        public override void OnPortrait()
        {
            categoriesStack.Padding = new Thickness(0);
            itemStack.Padding = 0;
        }

        /// <summary>
        /// Only tablets and desktops get the margin, and its bottom is a quarter of the margin. For
        /// example, a margin of 40 gives itemStack (40, 0, 40, 10). Other devices keep their
        /// current padding.
        /// </summary>
        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
            }
        }

        /// <summary>
        /// Applies the same paddings as OnLandscapeLargeScreen, under the same tablet or desktop
        /// check.
        /// </summary>
        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                itemStack.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                categoriesStack.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }
        #endregion
    }
}
