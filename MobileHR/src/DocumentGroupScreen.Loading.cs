namespace MobileHR {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AppCenter.Analytics;
    using MobileHR.Controls;
    using MobileHR.Data;
    using MobileHR.Data.Converter;
    using MobileHR.Data.Model;
    using MobileHR.Data.Repositories;
    using MobileHR.Model;
    using Plugin.Settings;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class DocumentGroupScreen : MobileHR.PatientBaseScreen {
        
        private bool isRefreshing;
        
        private System.Windows.Input.ICommand refreshCommand;
        
        private MobileHR.Controls.ProfileHeader recordHeader;
        
        private Xamarin.Forms.StackLayout categoriesStack;
        
        private Xamarin.Forms.StackLayout categoriesView;
        
        private Xamarin.Forms.StackLayout organisationsView;
        
        private Xamarin.Forms.StackLayout itemStack;
        
        private MobileHR.Controls.NoItemsView noItemsView;
        
        public DocumentGroupScreen() {
            this.InitializeComponent();
        }
        
        public bool IsRefreshing {
            get {
                return this.isRefreshing;
            }
            set {
                if ((this.isRefreshing == value)) {
                    return;
                }
                this.isRefreshing = value;
                this.OnPropertyChanged("IsRefreshing");
            }
        }
        
        public global::System.Windows.Input.ICommand RefreshCommand {
            get {
                return this.refreshCommand ?? (this.refreshCommand = new global::Xamarin.Forms.Command(async () => await this.ExecuteRefreshCommand()));
            }
        }
        
        private async global::System.Threading.Tasks.Task ExecuteRefreshCommand() {
            this.IsRefreshing = true;
            await this.RefreshContent();
            this.IsRefreshing = false;
        }
        
        /// <summary>
        /// Returns all documents where date is later than today.
        /// </summary>
        public List<GeneralListEntryModel> FutureList {
            get {
                return this.documentListNew?.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date > (DateTime.Now).Date))?.ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents where the day is equal to today.
        /// </summary>
        public List<GeneralListEntryModel> TodayList {
            get {
                return this.documentListNew?.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date == (DateTime.Now).Date))?.ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents where the day is equal to yesterday.
        /// </summary>
        public List<GeneralListEntryModel> YesterdayList {
            get {
                return this.documentListNew?.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date == (DateTime.Now).AddDays((-1)).Date))?.ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents which are older than yesterday and not older than one week.
        /// </summary>
        public List<GeneralListEntryModel> ThisWeekList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-1)).Date && (i).Date.GetValueOrDefault().Date >= (DateTime.Now).AddDays((-7)).Date)).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents which are older than a week and not older than two weeks.
        /// </summary>
        public List<GeneralListEntryModel> LastWeekList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-7)).Date && (i).Date.GetValueOrDefault().Date >= (DateTime.Now).AddDays((-14)).Date)).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents which are older than two weeks and not older than three weeks.
        /// </summary>
        public List<GeneralListEntryModel> TwoWeeksAgoList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-14)).Date && (i).Date.GetValueOrDefault().Date >= (DateTime.Now).AddDays((-21)).Date)).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents which are older than three weeks and not older than four weeks.
        /// </summary>
        public List<GeneralListEntryModel> ThreeWeeksAgoList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-21)).Date && (i).Date.GetValueOrDefault().Date >= (DateTime.Now).AddDays((-28)).Date)).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents which are older than four weeks and not older than eight weeks.
        /// </summary>
        public List<GeneralListEntryModel> LastMonthList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-28)).Date && (i).Date.GetValueOrDefault().Date >= (DateTime.Now).AddDays((-56)).Date)).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents in the current year and that are older than eight weeks.
        /// </summary>
        public List<GeneralListEntryModel> ThisYearList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date < (DateTime.Now).AddDays((-56)).Date && (i).Date.GetValueOrDefault().Date.Year == ((DateTime.Now).Date.Year))).ToList();
            }
        }
        
        /// <summary>
        /// Returns all documents that are from a year before the current year.
        /// </summary>
        public List<GeneralListEntryModel> OlderList {
            get {
                return this.documentListNew.Where((global::MobileHR.Model.GeneralListEntryModel i) => ((i).Date.GetValueOrDefault().Date.Year < ((DateTime.Now).Date.Year))).ToList();
            }
        }
        
        /// <summary>
        /// Does FutureList contain documents?
        /// </summary>
        public bool HasFuture {
            get {
                return FutureList.Any();
            }
        }
        
        /// <summary>
        /// Does TodayList contain documents?
        /// </summary>
        public bool HasToday {
            get {
                return TodayList.Any();
            }
        }
        
        /// <summary>
        /// Does YesterdayList contain documents?
        /// </summary>
        public bool HasYesterday {
            get {
                return YesterdayList.Any();
            }
        }
        
        /// <summary>
        /// Does ThisWeekList contain documents?
        /// </summary>
        public bool HasThisWeek {
            get {
                return ThisWeekList.Any();
            }
        }
        
        /// <summary>
        /// Does LastWeekList contain documents?
        /// </summary>
        public bool HasLastWeek {
            get {
                return LastWeekList.Any();
            }
        }
        
        /// <summary>
        /// Does TwoWeeksAgoList contain documents?
        /// </summary>
        public bool HasTwoWeeksAgo {
            get {
                return TwoWeeksAgoList.Any();
            }
        }
        
        /// <summary>
        /// Does ThreeWeeksAgoList contain documents?
        /// </summary>
        public bool HasThreeWeeksAgo {
            get {
                return ThreeWeeksAgoList.Any();
            }
        }
        
        /// <summary>
        /// Does LastMonthList contain documents?
        /// </summary>
        public bool HasLastMonth {
            get {
                return LastMonthList.Any();
            }
        }
        
        /// <summary>
        /// Does ThisYearList contain documents?
        /// </summary>
        public bool HasThisYear {
            get {
                return ThisYearList.Any();
            }
        }
        
        /// <summary>
        /// Does OlderList contain documents?
        /// </summary>
        public bool HasOlder {
            get {
                return OlderList.Any();
            }
        }
        
        /// <summary>
        /// Does documentListNew contain documents?
        /// </summary>
        public bool HasDocuments {
            get {
                return documentListNew.Any();
            }
        }
        
        public string UpdateDocumentsLink {
            get;
            set;
        } = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";
        
        public System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, int>> Categories {
            get;
            set;
        } = new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, int>>();
        
        public System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, int>> Organisations {
            get;
            set;
        } = new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, int>>();
        
        public System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<GeneralListEntryModel>>> Years {
            get;
            set;
        } = new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<GeneralListEntryModel>>>();
        
        private System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<Issue>>> issueList = new System.Collections.ObjectModel.ObservableCollection<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<Issue>>>();
        
        public List<GeneralListEntryModel> documentListNew = new List<GeneralListEntryModel>();
        
        public override async System.Threading.Tasks.Task LoadContent() {
            this.IsBusy = true;
            
            // Notify the screen about the selected profile name.
            OnPropertyChanged(nameof(SelectedProfile));
            
            // Load the documents
            await CatchExceptions(LoadDocuments);
            
            // Only run CheckForNewContent if there actually are documents.
            if (documentListNew.Any())
            {
                await Task.Run(() =>
                {
                    CheckForNewContent();
                });
            }
            
            // Notify all data bindings that they need to update their values.
            OnPropertyChanged(nameof(HasDocuments));

            OnPropertyChanged(nameof(FutureList));
            OnPropertyChanged(nameof(HasFuture));

            OnPropertyChanged(nameof(TodayList));
            OnPropertyChanged(nameof(HasToday));

            OnPropertyChanged(nameof(YesterdayList));
            OnPropertyChanged(nameof(HasYesterday));

            OnPropertyChanged(nameof(ThisWeekList));
            OnPropertyChanged(nameof(HasThisWeek));

            OnPropertyChanged(nameof(LastWeekList));
            OnPropertyChanged(nameof(HasLastWeek));

            OnPropertyChanged(nameof(TwoWeeksAgoList));
            OnPropertyChanged(nameof(HasTwoWeeksAgo));

            OnPropertyChanged(nameof(ThreeWeeksAgoList));
            OnPropertyChanged(nameof(HasThreeWeeksAgo));

            OnPropertyChanged(nameof(LastMonthList));
            OnPropertyChanged(nameof(HasLastMonth));

            OnPropertyChanged(nameof(ThisYearList));
            OnPropertyChanged(nameof(HasThisYear));

            OnPropertyChanged(nameof(OlderList));
            OnPropertyChanged(nameof(HasOlder));

            Device.BeginInvokeOnMainThread(SetDocumentTypes);

            // Remove the first line for all stacklayouts
            Device.BeginInvokeOnMainThread(RemoveFirstLineInStack);
            
            this.IsBusy = false;
            OnPropertyChanged(nameof(HasDocuments));
        }
        
        public override void ClearContent() {
            // Need to clear the data in case the current record's data is alreay filled
            documentListNew.Clear();
            
            // Notify all data bindings that they need to update their values.
            OnPropertyChanged(nameof(HasDocuments));

            Categories.Clear();
            Organisations.Clear();
            Years.Clear();

            // Notify all data bindings that they need to update their values.
            OnPropertyChanged(nameof(SelectedProfile));

            OnPropertyChanged(nameof(Categories));
            OnPropertyChanged(nameof(Organisations));
            OnPropertyChanged(nameof(Years));

            OnPropertyChanged(nameof(FutureList));
            OnPropertyChanged(nameof(HasFuture));

            OnPropertyChanged(nameof(TodayList));
            OnPropertyChanged(nameof(HasToday));

            OnPropertyChanged(nameof(YesterdayList));
            OnPropertyChanged(nameof(HasYesterday));

            OnPropertyChanged(nameof(ThisWeekList));
            OnPropertyChanged(nameof(HasThisWeek));

            OnPropertyChanged(nameof(LastWeekList));
            OnPropertyChanged(nameof(HasLastWeek));

            OnPropertyChanged(nameof(TwoWeeksAgoList));
            OnPropertyChanged(nameof(HasTwoWeeksAgo));

            OnPropertyChanged(nameof(ThreeWeeksAgoList));
            OnPropertyChanged(nameof(HasThreeWeeksAgo));

            OnPropertyChanged(nameof(LastMonthList));
            OnPropertyChanged(nameof(HasLastMonth));

            OnPropertyChanged(nameof(ThisYearList));
            OnPropertyChanged(nameof(HasThisYear));

            OnPropertyChanged(nameof(OlderList));
            OnPropertyChanged(nameof(HasOlder));
        }
        
        public async System.Threading.Tasks.Task RefreshContent() {
            this.IsBusy = true;
            ClearContent();
            
            await Task.Run(async () =>
            {
                await LoadContent();
            });
            
            this.IsBusy = false;
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();

            Task.Run(() =>
            {
                // The this page will be the first whence the app is reviewed,
                // so terminate the review process.
                if (Settings.RateAppProgress == 5)
                {
                    Settings.RateAppProgress = 6;
                }

                new UnseenContentRepository(App.manager)
                    .SetDocumentsLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);

                RecordDashboardScreen homeScreen = Application.Current.MainPage.Navigation.NavigationStack
                    .OfType<RecordDashboardScreen>()
                    .FirstOrDefault();
                
                if (homeScreen != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        homeScreen.DocsHasUnseenContent = false;
                    });
                }
            });
        }
        
        private void RemoveFirstLineInStack()
        {
            // If there are documents, remove the first line of the visible stack
            // layouts, as they'll move out of view anyways due to the header.
            if (Categories.Any())
            {
                StackLayout firstCategoryRow = (categoriesView?.Children?.FirstOrDefault() as StackLayout);
                if (firstCategoryRow != null)
                {
                    firstCategoryRow.Children.FirstOrDefault().IsVisible = false;
                }
            }

            if (Organisations.Any())
            {
                StackLayout firstOrganisationRow = (organisationsView?.Children?.FirstOrDefault() as StackLayout);
                if (firstOrganisationRow != null)
                {
                    firstOrganisationRow.Children.FirstOrDefault().IsVisible = false;
                }
            }
        }
        
        private async Task LoadDocuments()
        {
            List<GeneralListEntryModel> docList = new List<GeneralListEntryModel>();
            await Task.Run(async () =>
            {
                foreach (DocumentType documentType in await App.DataManager.GetCachedDocumentTypes())
                {
                    // Load documents from the first 8 weeks.
                    docList.AddRange(await GetDocumentsFromType(
                        documentType,
                        DateTime.Now.AddDays(-56),
                        DateTime.Now.AddDays(7)));
            
                    // Load the documents older than the first 8 weeks. The demo files ignore the
                    // dates, so there the first call has already returned them all.
                    if (!App.DataManager.IsDemoEnvironment)
                        docList.AddRange(await GetDocumentsFromType(
                            documentType,
                            new DateTime(1900, 1, 1),
                            DateTime.Now.AddDays(-57)));
                }
            });

            if (docList.Any())
            {
                documentListNew = docList;
            }
        }
        
        private async Task<List<GeneralListEntryModel>> GetDocumentsFromType(DocumentType documentType, DateTime startDate, DateTime endDate)
        {
            KeyValuePair<string, string>[] searchParams =
            {
                new KeyValuePair<string, string>("created", $"ge{startDate.ToString("yyyy-MM-dd")}"),
                new KeyValuePair<string, string>("created", $"le{endDate.ToString("yyyy-MM-dd")}")
            };

            List<GeneralListEntryModel> listOfDocs = new List<GeneralListEntryModel>();

            // Retrieve documents from this page.
            ServiceResponse<Bundle> documentsResponse = await App.Authenticator.AuthenticatedTask(async accessToken =>
            {
                return await App.DataManager.SearchDocumentList(
                    accessToken,
                    SelectedProfile?.RelatedPerson?.Id,
                    searchParams,
                    documentType);
            });

            if (documentsResponse.WasSuccess == true)
            {
                List<GeneralListEntryModel> documents = documentsResponse
                    .Data
                    .EntriesOfType<DocumentReference>()
                    .OrderByDescending(i => i.Created)
                    .ToList()
                    .Select(i => new GeneralListEntryModel(i)).ToList();
                
                foreach (GeneralListEntryModel doc in documents)
                {
                    doc.Category = documentType.Description;
                }
                
                listOfDocs.AddRange(documents);
            }
            // If the user has too many results, the server will throw an error.
            // If so, divide the search request time in two and run this again. The bounds are
            // whole days, both included, so the halves meet without sharing a day, and a single
            // day is not divided further.
            else if (startDate.Date < endDate.Date && documentsResponse.Issues.Any(i =>
                         i.Severity == IssueSeverity.Fatal && i.Description.Contains("Please narrow")))
            {
                DateTime middleDate = new DateTime((startDate.Date.Ticks + endDate.Date.Ticks) / 2).Date;
                listOfDocs.AddRange(
                    await GetDocumentsFromType(documentType, startDate, middleDate)
                );
                listOfDocs.AddRange(
                    await GetDocumentsFromType(documentType, middleDate.AddDays(1), endDate)
                );
            }
            
            return listOfDocs;
        }
    }
}
