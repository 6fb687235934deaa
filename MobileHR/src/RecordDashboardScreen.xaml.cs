/*
 * Builds the dashboard for the selected profile's health record. On construction it creates one
 * instance of each of seven detail screens and keeps them in pageCache, keyed by type, so every
 * tap pushes the same instance. The first appearance, the refresh command and a change of profile
 * all run RefreshContent. It clears every cached screen on a background task, then loads patient
 * details and all seven screens at the same time, raising busy and unseen-content notifications
 * for each category. PageOpenLock blocks navigation while the screens are built, and tempRecord
 * and IsBusy decide on each appearance whether to reload, go to login or check the rating prompt.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileHR.Controls;
using MobileHR.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Data;
using MobileHR.Data.Model;

namespace MobileHR
{
    ///<summary>
    ///The Record Dashboard screen
    ///Displays and houses links for further detail about an individual's medical record
    ///</summary>
    public partial class RecordDashboardScreen : PatientBaseScreen
    {
        /// <summary>
        /// Backing field for IsRefreshing; it starts false, so a bound refresh indicator starts
        /// hidden.
        /// </summary>
        bool isRefreshing = false;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                // Returning early on an unchanged value means PropertyChanged is raised only on a
                // real change.
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// Created on first read and then reused, so every binding that reads RefreshCommand gets
        /// the same Command instance.
        /// </summary>
        ICommand refreshCommand;
        public ICommand RefreshCommand =>
            refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// Sets IsRefreshing around RefreshContent, so a bound indicator stays on for the whole
        /// clear-and-load and turns off only after it completes.
        /// </summary>
        async Task ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            await RefreshContent();
            IsRefreshing = false;
        }
        /// <summary>
        /// Profile whose record was last loaded; OnAppearing compares its IHI with
        /// App.SelectedProfile to detect that another profile was chosen.
        /// </summary>
        private RecordListEntryModel tempRecord { get; set; }
        /// <summary>
        /// False until the first OnAppearing, which always runs a full refresh.
        /// </summary>
        bool HasDoneFirstLoad = false;
        /// <summary>
        /// Holds one screen per type. Dictionary.Add throws on a duplicate key, so screens are
        /// added only through CreatePageInstance, either from LoadPages or after a ContainsKey
        /// check in AddOrGetScreenFromCache.
        /// </summary>
        Dictionary<Type, PatientBaseScreen> pageCache = new Dictionary<Type, PatientBaseScreen>();
        /// <summary>
        /// Records the profile and builds the detail screens before the page appears, so the
        /// per-screen loaders can index pageCache directly.
        /// </summary>
        public RecordDashboardScreen()
        {
            InitializeComponent();
            tempRecord = App.SelectedProfile;
            LoadPages();
            IsBusy = false;
        }
        /// <summary>
        /// While true, OpenPage and OpenModalPage do nothing and LoadPages returns without
        /// building.
        /// </summary>
        public bool PageOpenLock { get; set; } = false;
        /// <summary>
        /// Stops CheckAppRatingProgress from opening a second rating alert while one is already
        /// shown.
        /// </summary>
        bool DialogueLock = false;
        /// <summary>
        /// Builds the seven detail screens in a fixed order while holding PageOpenLock, which is
        /// released only after the last one is cached.
        /// </summary>
        public void LoadPages()
        {
            if (!PageOpenLock)
            {
                PageOpenLock = true;
                try
                {
                    CreatePageInstance(typeof(DocumentGroupScreen));
                    CreatePageInstance(typeof(MedicationScreen));
                    CreatePageInstance(typeof(AllergiesScreen));
                    CreatePageInstance(typeof(MedicareBenefitsGroupScreen));
                    CreatePageInstance(typeof(ImmunisationsScreen));
                    CreatePageInstance(typeof(OrganDonorScreen));
                    CreatePageInstance(typeof(SummaryScreen));
                    PageOpenLock = false;

                }
                catch
                {
                    // Removes the screens created before the failure, so pageCache is not left
                    // with a partial set.
                    pageCache.Clear();
                    LoadPages();
                }
            }
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor; the as cast yields
        /// null for a type that is not a PatientBaseScreen, and that null is then stored and
        /// returned.
        /// </summary>
        PatientBaseScreen CreatePageInstance(Type pageType)
        {
            var screen = Activator.CreateInstance(pageType) as PatientBaseScreen;
            pageCache.Add(pageType, screen);
            return screen;
        }

        /// <summary>
        /// Uses the accent colour when the selected profile is the user's own, and the highlight
        /// colour otherwise, including when no profile is selected, because the null-conditional
        /// falls back to false.
        /// </summary>
        public Color RecordColor
        {
            get
            {
                if (App.SelectedProfile?.IsSelf ?? false)
                    return (Color)Application.Current.Resources["PrimaryAccentColor"];
                else
                    return (Color)Application.Current.Resources["PrimaryHighlightColor"];
            }
        }

        /// <summary>
        /// Set by LoadPatientDetails and kept at its last value when a response is null; it is null
        /// before the first load.
        /// </summary>
        public PatientDetailsModel PatientDetails { get; set; }

        /// <summary>
        /// Handles three cases: the first appearance always refreshes, a changed IHI refreshes for
        /// the new profile, and otherwise, when no load is running, it returns to login if no
        /// profile is selected or runs the rating check. Apart from the login case, the seven
        /// unseen-content flags are raised again at the end, so bindings re-read values that
        /// changed while a detail screen was open.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!HasDoneFirstLoad)
            {
                HasDoneFirstLoad = true;
                tempRecord = App.SelectedProfile;
                
                await RefreshContent();
            }
            else if (tempRecord?.IHI != App.SelectedProfile?.IHI)
            {
                // Reached when another profile was selected since the last load; the IHI
                // comparison treats two missing profiles as equal, so that case does not reload.
                tempRecord = App.SelectedProfile;
                await RefreshContent();
            }
            else if (!IsBusy)
            {
                if (SelectedProfile == null)
                {
                    Application.Current.MainPage = CustomNavigationPage.NewNavigationPage(new LoginScreen());
                    return;
                }
                // The rating check runs on the thread pool, and CheckAppRatingProgress moves its
                // alert back to the main thread.
                await Task.Run(async () => { await CheckAppRatingProgress(); });
            }
            OnPropertyChanged("PDHasUnseenContent");
            OnPropertyChanged("MedsHasUnseenContent");
            OnPropertyChanged("DocsHasUnseenContent");
            OnPropertyChanged("AllergiesHasUnseenContent");
            OnPropertyChanged("BenefitsHasUnseenContent");
            OnPropertyChanged("OrgansHasUnseenContent");
            OnPropertyChanged("ImmsHasUnseenContent");
        }

        /// <summary>
        /// Resets and raises all seven unseen flags, then clears every detail screen.
        /// RefreshContent runs this on its background task, right before LoadContent.
        /// </summary>
        public override void ClearContent()
        {
            PDHasUnseenContent = false;
            DocsHasUnseenContent = false;
            MedsHasUnseenContent = false;
            AllergiesHasUnseenContent = false;
            BenefitsHasUnseenContent = false;
            OrgansHasUnseenContent = false;
            ImmsHasUnseenContent = false;
            
            OnPropertyChanged("PDHasUnseenContent");
            OnPropertyChanged("MedsHasUnseenContent");
            OnPropertyChanged("DocsHasUnseenContent");
            OnPropertyChanged("AllergiesHasUnseenContent");
            OnPropertyChanged("BenefitsHasUnseenContent");
            OnPropertyChanged("OrgansHasUnseenContent");
            OnPropertyChanged("ImmsHasUnseenContent");
            // Every detail screen is cleared at once. Going through AddOrGetScreenFromCache
            // guarantees that each of the seven types is in pageCache afterwards.
            Parallel.Invoke(
                () => { AddOrGetScreenFromCache(typeof(DocumentGroupScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(MedicationScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(AllergiesScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(ImmunisationsScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(MedicareBenefitsGroupScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(OrganDonorScreen)).ClearContent(); },
                () => { AddOrGetScreenFromCache(typeof(SummaryScreen)).ClearContent(); }
            );
        }

        /// <summary>
        /// The per-screen loaders index pageCache without checking, so they rely on ClearContent or
        /// LoadPages having created every screen type first.
        /// </summary>
        public async override Task LoadContent()
        {
            await CatchExceptions(async () =>
            {
                // All eight loads run concurrently, and CatchExceptions wraps the whole group.
                // IsBusy is cleared afterwards whether or not a load failed inside the wrapper.
                await Task.WhenAll(
                    LoadPatientDetails(),
                    LoadDocumentsScreen(),
                    LoadMedicationsScreen(),
                    LoadAllergiesScreen(),
                    LoadImmunisationsScreen(),
                    LoadMedicareScreen(),
                    LoadOrganDonorScreen(),
                    LoadPersonalDetailsScreen());
            });
            
            IsBusy = false;
        }

        /// <summary>
        /// Returns the cached screen, creating and caching it first when its type is missing, for
        /// example after a failed LoadPages emptied the cache.
        /// </summary>
        PatientBaseScreen AddOrGetScreenFromCache(Type pageType)
        {   
            if (!pageCache.ContainsKey(pageType))
                CreatePageInstance(pageType);
            
            return pageCache[pageType];
        }

        /// <summary>
        /// Shared by every refresh. Its token reaches only Task.Run, so cancelling it stops a
        /// refresh that has not yet started; a load already running is interrupted only through
        /// DataManager.CancelRequests.
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Marks the page busy and raises SelectedProfile so profile bindings update, then clears
        /// and reloads everything off the UI thread.
        /// </summary>
        public async Task RefreshContent()
        {
            IsBusy = true;
            OnPropertyChanged("SelectedProfile");
            
            await Task.Run(async () =>
            {
                ClearContent();
                await LoadContent();

            }, tokenSource.Token);

            IsBusy = false;
        }

        /// <summary>
        /// Cancels pending data requests first, then the token that RefreshContent passes to
        /// Task.Run.
        /// </summary>
        public void CancelContentRefresh()
        {
            App.DataManager.CancelRequests();
            tokenSource.Cancel();
        }

        /// <summary>
        /// Fetches the patient through Authenticator, which supplies the access token; the related
        /// person's id is passed, or null when the profile or person is missing. The notification
        /// is posted to the main thread because this runs on RefreshContent's background task.
        /// </summary>
        async Task LoadPatientDetails()
        {
            var response = await App.Authenticator.AuthenticatedTask<Patient>(async (accessToken) =>
            {
                return await App.DataManager.GetPatientDetails(accessToken, SelectedProfile?.RelatedPerson?.Id);
            });

            if (response != null)
                PatientDetails = new PatientDetailsModel(response.Data);

            Device.BeginInvokeOnMainThread(() => { OnPropertyChanged("PatientDetails"); });
        }

        /// <summary>
        /// Every loader follows this pattern: raise its category's busy flag, await the cached
        /// screen's LoadContent, clear the flag, then raise the category's unseen flag so the
        /// dashboard row reflects the result. A missing screen type throws KeyNotFoundException
        /// here.
        /// </summary>
        async Task LoadDocumentsScreen()
        {
            DocumentsIsBusy = true;
            OnPropertyChanged("DocumentsIsBusy");
            await pageCache[typeof(DocumentGroupScreen)].LoadContent();
            DocumentsIsBusy = false;
            OnPropertyChanged("DocumentsIsBusy");
            OnPropertyChanged("DocsHasUnseenContent");
        }

        async Task LoadMedicationsScreen()
        {
            MedicationsIsBusy = true;
            OnPropertyChanged("MedicationsIsBusy");
            await pageCache[typeof(MedicationScreen)].LoadContent();
            MedicationsIsBusy = false;
            OnPropertyChanged("MedicationsIsBusy");
            OnPropertyChanged("MedsHasUnseenContent");
        }

        async Task LoadAllergiesScreen()
        {
            AllergiesIsBusy = true;
            OnPropertyChanged("AllergiesIsBusy");
            await pageCache[typeof(AllergiesScreen)].LoadContent();
            AllergiesIsBusy = false;
            OnPropertyChanged("AllergiesIsBusy");
            OnPropertyChanged("AllergiesHasUnseenContent");
        }

        async Task LoadImmunisationsScreen()
        {
            ImmunisationsIsBusy = true;
            OnPropertyChanged("ImmunisationsIsBusy");
            await pageCache[typeof(ImmunisationsScreen)].LoadContent();
            ImmunisationsIsBusy = false;
            OnPropertyChanged("ImmunisationsIsBusy");
            OnPropertyChanged("ImmsHasUnseenContent");
        }

        async Task LoadMedicareScreen()
        {
            MedicareIsBusy = true;
            OnPropertyChanged("MedicareIsBusy");
            await pageCache[typeof(MedicareBenefitsGroupScreen)].LoadContent();
            MedicareIsBusy = false;
            OnPropertyChanged("MedicareIsBusy");
            OnPropertyChanged("BenefitsHasUnseenContent");
        }

        async Task LoadOrganDonorScreen()
        {
            OrganDonorIsBusy = true;
            OnPropertyChanged("OrganDonorIsBusy");
            await pageCache[typeof(OrganDonorScreen)].LoadContent();
            OrganDonorIsBusy = false;
            OnPropertyChanged("OrganDonorIsBusy");
            OnPropertyChanged("OrgansHasUnseenContent");
        }

        async Task LoadPersonalDetailsScreen()
        {
            PersonalDetailsIsBusy = true;
            OnPropertyChanged("PersonalDetailsIsBusy");
            await pageCache[typeof(SummaryScreen)].LoadContent();
            PersonalDetailsIsBusy = false;
            OnPropertyChanged("PersonalDetailsIsBusy");
            OnPropertyChanged("PDHasUnseenContent");
        }

        
        /// <summary>
        /// Pushes the cached instance rather than a new page; does nothing while PageOpenLock is
        /// held or when the type is not cached. Any exception from PushAsync is caught and ignored.
        /// </summary>
        async Task OpenPage(Type pageType)
        {
            if (!PageOpenLock)
            {
                if (pageCache.ContainsKey(pageType))
                {
                    try
                    {
                        await Navigation.PushAsync(pageCache[pageType]);
                        
                    }
                    catch (Exception)
                    {

                    }

                }
            }
        }

        /// <summary>
        /// While a load is running it waits a single 100 ms, not until IsBusy clears. It then
        /// clears the file cache through IFileManager and presents the cached screen modally,
        /// wrapped in a new navigation page, through SingleRunAsync.
        /// </summary>
        async Task OpenModalPage(Type pageType)
        {
            if (IsBusy)
                await Task.Delay(100);
            
            await DependencyService.Get<IFileManager>().ClearCache();
            if (!PageOpenLock)
            {
                if (pageCache.ContainsKey(pageType))
                {
                    try
                    {
                        await SingleRunAsync(async () =>
                        {
                           await Navigation.PushModalAsync(CustomNavigationPage.NewNavigationPage(pageCache[pageType]));
                        });
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Each row handler follows this pattern: mark the tapped row, open its cached screen, wait
        /// 300 ms, then clear the mark. The sender must be a MyHRListItemView for the cast to work.
        /// </summary>
        async void OpenPatientDetailsPage(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(SummaryScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenDocumentsPage(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(DocumentGroupScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenOrganDonorRegisterPage(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(OrganDonorScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenAllergies(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(AllergiesScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenMedications(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(MedicationScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenMedicareBenefitsPage(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(MedicareBenefitsGroupScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        async void OpenImmunisationsPage(object sender, EventArgs args)
        {
            (sender as MyHRListItemView).Tapped = true;
            await OpenPage(typeof(ImmunisationsScreen));
            await Task.Delay(300);//Wait until screen has loaded if needed
            (sender as MyHRListItemView).Tapped = false;
        }

        /// <summary>
        /// Opens the store listing: the iOS store on iOS, and the Android store on every other
        /// platform.
        /// </summary>
        public async void OpenStorePage(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
                await Launcher.OpenAsync(new Uri("https://itunes.apple.com/au/app/healthi/idYOUR_APP_STORE_ID?mt=8"));
            else
                await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID"));
        }

        /// <summary>
        /// Flips the persisted date-of-birth display setting and raises UsesDOBAlt so its binding
        /// re-reads it.
        /// </summary>
        void DOB_Clicked(object sender, EventArgs args)
        {
            Settings.UsesDOBAlt = !Settings.UsesDOBAlt;
            OnPropertyChanged("UsesDOBAlt");
        }

        /// <summary>
        /// Read directly from Settings with no backing field, so bindings see a change only through
        /// the notification raised in DOB_Clicked.
        /// </summary>
        public bool UsesDOBAlt
        {
            get { return Settings.UsesDOBAlt; }
        }

        /// <summary>
        /// The busy flags are plain auto-properties; the Load...Screen methods raise their
        /// notifications by name.
        /// </summary>
        public bool PersonalDetailsIsBusy { get; set; }

        public bool DocumentsIsBusy { get; set; }

        public bool MedicationsIsBusy { get; set; }

        public bool AllergiesIsBusy { get; set; }

        public bool ImmunisationsIsBusy { get; set; }

        public bool MedicareIsBusy { get; set; }

        public bool OrganDonorIsBusy { get; set; }

        // The category screens set these flags from their new-content checks, so each change is raised.
        bool pdHasUnseenContent;
        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged, unlike IsRefreshing.
        /// </summary>
        public bool PDHasUnseenContent { get => pdHasUnseenContent; set { pdHasUnseenContent = value; OnPropertyChanged(); } }

        bool docsHasUnseenContent;
        public bool DocsHasUnseenContent { get => docsHasUnseenContent; set { docsHasUnseenContent = value; OnPropertyChanged(); } }

        bool medsHasUnseenContent;
        public bool MedsHasUnseenContent { get => medsHasUnseenContent; set { medsHasUnseenContent = value; OnPropertyChanged(); } }

        bool allergiesHasUnseenContent;
        public bool AllergiesHasUnseenContent { get => allergiesHasUnseenContent; set { allergiesHasUnseenContent = value; OnPropertyChanged(); } }

        bool immsHasUnseenContent;
        public bool ImmsHasUnseenContent { get => immsHasUnseenContent; set { immsHasUnseenContent = value; OnPropertyChanged(); } }

        bool benefitsHasUnseenContent;
        public bool BenefitsHasUnseenContent { get => benefitsHasUnseenContent; set { benefitsHasUnseenContent = value; OnPropertyChanged(); } }

        bool organsHasUnseenContent;
        public bool OrgansHasUnseenContent { get => organsHasUnseenContent; set { organsHasUnseenContent = value; OnPropertyChanged(); } }

        /// <summary>
        /// Copies the selected profile's IHI. If the clipboard then reports text, it swaps IHILabel
        /// for copiedLabel for 2000 ms and then swaps them back.
        /// </summary>
        async void CopyIHIToClipboard(object sender, EventArgs args)
        {
            if (SelectedProfile != null)
            {
                await Clipboard.SetTextAsync(SelectedProfile.IHI);
                if (Clipboard.HasText)
                {
                    IHILabel.IsVisible = false;
                    copiedLabel.IsVisible = true;

                    await Task.Delay(2000);
                    copiedLabel.IsVisible = false;
                    IHILabel.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Returns "Play Store" on Android and "App Store" on every other platform.
        /// </summary>
        public string StoreName
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                    return "Play Store";
                else
                    return "App Store";
            }
        }

        /// <summary>
        /// Shows the prompt only when RateAppAsked is below 1, RateAppProgress is exactly 6 and no
        /// prompt is already open. Accepting sets RateAppAsked to 1, so the prompt never returns,
        /// and opens the store; on iOS it tries IStoreRatings first. Declining resets
        /// RateAppProgress to 0, so the count must reach 6 again.
        /// </summary>
        async Task CheckAppRatingProgress()
        {
            if (Settings.RateAppAsked < 1 && Settings.RateAppProgress == 6 && !DialogueLock)
            {
                DialogueLock = true;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (await DisplayAlert("Rate " + App.AppName, "Love being able to view your My Health Record on the go? Would you mind taking a moment to rate " + App.AppName + " for us?", "Sure!", "Not now"))
                    {
                        Settings.RateAppAsked = 1;
                        if (Device.RuntimePlatform == "iOS")
                        {
                            if (!DependencyService.Get<IStoreRatings>().LaunchMarket())
                                await Launcher.OpenAsync(new Uri("https://itunes.apple.com/au/app/healthi/idYOUR_APP_STORE_ID?mt=8"));
                        }
                        else
                            await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID"));
                    }
                    else
                        Settings.RateAppProgress = 0;

                });
                // Released only after the alert and any store launch have completed on the main
                // thread.
                DialogueLock = false;
            }
        }

        /// <summary>
        /// On phones in landscape, applies the iOS safe-area left inset to both sides and the
        /// bottom inset at the bottom.
        /// </summary>
        public override void OnLandscape()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                var padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                RecordsAvailableView.Padding = new Thickness(padding.Left, 0, padding.Left, padding.Bottom);
                profileViewContainer.Padding = new Thickness(padding.Left, 0);
            }
        }

        /// <summary>
        /// Removes the landscape insets on phones.
        /// </summary>
        public override void OnPortrait()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                RecordsAvailableView.Padding = 0;
                profileViewContainer.Padding = 0;
            }
        }

        /// <summary>
        /// Tablets and desktops get App.TabletHorizontalMargin on both sides and a quarter of it
        /// below; a margin of 80 gives 20 bottom padding. Portrait uses the same values.
        /// </summary>
        public override void OnLandscapeLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                RecordsAvailableView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                profileViewContainer.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }

        public override void OnPortraitLargeScreen()
        {
            if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
            {
                RecordsAvailableView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
                profileViewContainer.Padding = new Thickness(App.TabletHorizontalMargin, 0);
            }
        }

        /// <summary>
        /// Reads false until patient details have loaded.
        /// </summary>
        public bool IsDeceased
        {
            get
            {
                return PatientDetails?.IsDeceased ?? false;
            }
        }
    }
}
