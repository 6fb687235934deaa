using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using MobileHR.Views.Main;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileHR
{
	public partial class MedicationScreen : PatientBaseScreen
	{
		public MedicationScreen()
		{
			InitializeComponent();

			foreach (StackLayout list in new[] { futureView, todayView, yesterdayView, thisWeekView, lastWeekView, twoWeeksAgoView, threeWeeksAgoView, lastMonthView, thisYearView })
			{
				BindableLayout.SetItemTemplate(list, CreateMedicationItemTemplate());
			}
			BindableLayout.SetItemTemplate(yearsView, CreateMedicationYearTemplate());
		}

		#region PagePropertiesAndCommands

		// This is the list that will be bound to the collectionview
		public ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>> Years { get; set; } = new ObservableCollection<KeyValuePair<string, List<GeneralListEntryModel>>>();
		// This list is the one that will get all the data entered on it, because it was easier to first store everything in that list and access all data from there
		public List<GeneralListEntryModel> ItemList = new List<GeneralListEntryModel>();

		private bool isRefreshing;
		/// <summary>
		/// The IsRefreshing state of the RefreshView is bound to this property. 
		/// </summary>
		public bool IsRefreshing
		{
			get => isRefreshing;
			set
			{
				// Setting the same value again raises no change notification, which keeps the
				// RefreshView from getting redundant updates.
				if (isRefreshing == value)
				{
					return;
				}

				isRefreshing = value;
				OnPropertyChanged(nameof(IsRefreshing));
			}
		}

		private System.Windows.Input.ICommand refreshCommand;
		/// <summary>
		/// The RefreshCommand is executed when the RefreshView signals a refresh action.
		/// </summary>
		public System.Windows.Input.ICommand RefreshCommand => refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

		// Executes refresh action and resets refresh state
		private async System.Threading.Tasks.Task ExecuteRefreshCommand()
		{
			IsRefreshing = true;
			await RefreshContent();

			// The command reaches this line only if RefreshContent does not throw; otherwise
			// IsRefreshing stays true.
			IsRefreshing = false;
		}

		// Getter to count PHS medication items from the list
		public int PHSMedicationCount
		{
			get { return ItemList.Count(i => i.Category == "PHS Medication"); }
		}

		// Getter to count prescription/dispense items from the list
		public int PrescriptionCount
		{
			get { return ItemList.Count(i => i.Category == "Prescription/Dispense"); }
		}

		// Getter to count PBS items from the list
		public int PBSItemCount
		{
			get { return ItemList.Count(i => i.Category == "PBS Item"); }
		}

		// Gets a list with every date in the future from the main list
		public List<GeneralListEntryModel> FutureList
		{
			// A null Date becomes DateTime.MinValue here, so undated entries never land in the
			// recent-period lists and only ever show up in OlderList.
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date > System.DateTime.Now.Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is from the day right now
		public List<GeneralListEntryModel> TodayList
		{
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date == System.DateTime.Now.Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is from the day before
		public List<GeneralListEntryModel> YesterdayList
		{
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date == System.DateTime.Now.AddDays(-1).Date).ToList(); }
		}

		// Gets a list with every entry from the main lists that is between 2 days ago and 1 week ago
		public List<GeneralListEntryModel> ThisWeekList
		{
			// Example: if today is the 10th, this covers the 3rd through the 8th. The 9th belongs
			// to YesterdayList and the 2nd belongs to LastWeekList.
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date <= System.DateTime.Now.AddDays(-2).Date && i.Date.GetValueOrDefault().Date >= System.DateTime.Now.AddDays(-7).Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is between 1 week and 2 weeks ago
		public List<GeneralListEntryModel> LastWeekList
		{
			// The ranges are closed at the older end and open at the newer end (days 8 to 14 ago),
			// so a day that sits on a boundary falls into only one of the weekly lists.
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date < System.DateTime.Now.AddDays(-7).Date && i.Date.GetValueOrDefault().Date >= System.DateTime.Now.AddDays(-14).Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is between 2 weeks and 3 weeks ago
		public List<GeneralListEntryModel> TwoWeeksAgoList
		{
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date < System.DateTime.Now.AddDays(-14).Date && i.Date.GetValueOrDefault().Date >= System.DateTime.Now.AddDays(-21).Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is between 3 weeks and 4 weeks ago
		public List<GeneralListEntryModel> ThreeWeeksAgoList
		{
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date < System.DateTime.Now.AddDays(-21).Date && i.Date.GetValueOrDefault().Date >= System.DateTime.Now.AddDays(-28).Date).ToList(); }
		}

		// Gets a list with every entry from the main list that is between 4 weeks and 8 weeks ago
		public List<GeneralListEntryModel> LastMonthList
		{
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date < System.DateTime.Now.AddDays(-28).Date && i.Date.GetValueOrDefault().Date >= System.DateTime.Now.AddDays(-56).Date).ToList(); }
		}

		// Gets a list with every entry from the main list that happened in this year
		public List<GeneralListEntryModel> ThisYearList
		{
			// Only entries older than 56 days fall in here, so it never repeats an entry already
			// shown in LastMonthList or any newer period.
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date < System.DateTime.Now.AddDays(-56).Date && i.Date.GetValueOrDefault().Date.Year == System.DateTime.Now.Date.Year).ToList(); }
		}

		// Gets a list with every entry from the main list that happened in other and older years
		public List<GeneralListEntryModel> OlderList
		{
			// This matches on year alone, so it includes future-dated entries from later years as
			// well as undated ones, whose year is 1.
			get { return ItemList.Where(i => i.Date.GetValueOrDefault().Date.Year != System.DateTime.Now.Date.Year).ToList(); }
		}

		// All these methods are needed for the collectionview to distinguish if there are entries from the different time periods
		public bool HasFuture
		{
			get { return FutureList.Any(); }
		}

		public bool HasToday
		{
			get { return TodayList.Any(); }
		}

		public bool HasYesterday
		{
			get { return YesterdayList.Any(); }
		}

		public bool HasThisWeek
		{
			get { return ThisWeekList.Any(); }
		}

		public bool HasLastWeek
		{
			get { return LastWeekList.Any(); }
		}

		public bool HasTwoWeeksAgo
		{
			get { return TwoWeeksAgoList.Any(); }
		}

		public bool HasThreeWeeksAgo
		{
			get { return ThreeWeeksAgoList.Any(); }
		}

		public bool HasLastMonth
		{
			get { return LastMonthList.Any(); }
		}

		public bool HasThisYear
		{
			get { return ThisYearList.Any(); }
		}

		public bool HasOlder
		{
			get { return OlderList.Any(); }
		}

		public bool HasMedications
		{
			get { return ItemList.Any(); }
		}

		// Link to the MHR guide on updating personal information
		public string UpdateMedicationsLink { get; set; } = "https://www.myhealthrecord.gov.au/for-you-your-family/howtos/add-or-update-personal-information";

		// Failed requests to mhr
		private List<IssueModel> PHSIssues = new List<IssueModel>();
		private List<IssueModel> PaDIssues = new List<IssueModel>();
		private List<IssueModel> PBSIssues = new List<IssueModel>();

		#endregion

		/// <summary>
		/// Every derived list, flag and count is computed from ItemList, so each one is notified
		/// again so that bindings show the emptied state.
		/// </summary>
		public override void ClearContent()
		{
			base.ClearContent();
			ItemList.Clear();
			OnPropertyChanged(nameof(ItemList));
			PHSIssues.Clear();
			PaDIssues.Clear();
			PBSIssues.Clear();
			Years.Clear();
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
			OnPropertyChanged(nameof(PHSMedicationCount));
			OnPropertyChanged(nameof(PrescriptionCount));
			OnPropertyChanged(nameof(PBSItemCount));
			OnPropertyChanged(nameof(HasMedications));
		}

		public override async Task LoadContent()
		{
			IsBusy = true;

			OnPropertyChanged(nameof(SelectedProfile));

			// A try/catch block to catch all Exceptions on the background thread to prevent a crash
			await CatchExceptions(async () =>
			{
				// The three sources load at the same time, and each one appends to the shared
				// ItemList. A source that fails records its issues instead of throwing, so the
				// other sources still show.
				await Task.WhenAll(LoadPersonalHealthSummaryMedications(), LoadPharmaceuticalBenefitsItems(), LoadPrescriptionDispense());
			});

			// Sorting the items by descending, so the newest item is on top
			ItemList = ItemList?.OrderByDescending(i => i.Date)?.ToList();

			// Removes the current year
			var tempMedList = ItemList?.Where(i => (i.Date.HasValue ? i.Date.Value.Year.ToString() : "Unknown Year") != System.DateTime.Now.Year.ToString()).ToList()
				// Groups the entries by year
				.GroupBy(i =>
				{
					if (!i.Date.HasValue)
					{
						return "Unknown Year";
					}

					return i.Date.Value.Year.ToString();
				}).ToDictionary(d => d.Key, d => d.ToList());

			// Puts the last year on top of the list and adds all entries to a list, that is bound to the collectionview
			foreach (string year in tempMedList.Keys.OrderByDescending(i => i))
			{
				// Years is bound to the collection view, so it is only changed on the main thread.
				// Each iteration captures its own copy of year, so every queued add uses the right
				// key.
				Device.BeginInvokeOnMainThread(() =>
				{
					Years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(year, tempMedList[year]));
				});
			}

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
			OnPropertyChanged(nameof(PHSMedicationCount));
			OnPropertyChanged(nameof(PrescriptionCount));
			OnPropertyChanged(nameof(PBSItemCount));

			IsBusy = false;

			RemoveFirstLineInStack();

			OnPropertyChanged(nameof(HasMedications));

			// The new-content check runs off the UI thread, and it starts only after all the lists
			// have been notified.
			await Task.Run(() =>
			{
				CheckForNewContent();
			});
		}

		private async Task RefreshContent()
		{
			IsBusy = true;

			// The loaders only append to ItemList and the issue lists, so these must be emptied
			// first or a refresh would show every entry twice.
			ClearContent();
			await LoadContent();

			IsBusy = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_ = Task.Run(() =>
			{
				// This only moves the counter forward from 5 to 6 and leaves every other value as
				// it is.
				if (Settings.RateAppProgress == 5)
				{
					Settings.RateAppProgress = 6;
				}

				// Storing the visit time per record index means content loaded before now counts
				// as seen for that record only.
				new Data.Repositories.UnseenContentRepository(App.manager).SetMedicationsLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);

				// Updates the homescreen, that the unseen content of this screen is already seen
				RecordDashboardScreen homeScreen = ((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack.OfType<RecordDashboardScreen>().FirstOrDefault();
				if (homeScreen != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						homeScreen.MedsHasUnseenContent = false;
					});
				}
			});
		}

		private async Task LoadPharmaceuticalBenefitsItems()
		{
			// The window runs from 30 years back to one year ahead, which lets future-dated items
			// reach FutureList.
			ItemList.AddRange(await GetPBSItemsForDates(DateTime.Now.AddYears(-30), DateTime.Now.AddYears(1)));
			OnPropertyChanged(nameof(ItemList));
		}

		// Searches the Pharmaceutical Benefit API for dispensed items
		private async Task<List<GeneralListEntryModel>> GetPBSItemsForDates(DateTime? startDate, DateTime? endDate)
		{
			var listOfPBS = new List<GeneralListEntryModel>();

			await Task.Run(async () =>
			{
				await DownloadPBSHistory(listOfPBS, startDate, endDate);
			});

			return listOfPBS;
		}

		private async Task LoadPersonalHealthSummaryMedications()
		{
			await Task.Run(async () =>
			{
				// If no profile or related person is selected, a null id is passed to the request.
				ServiceResponse<Bundle> response = await App.Authenticator.AuthenticatedTask((string accessToken) => App.DataManager.GetMedicationStatement(accessToken, SelectedProfile?.RelatedPerson?.Id));

				if (!response.WasSuccess)
				{
					PHSIssues.AddRange(response.Issues.Select(i => new IssueModel(i)).ToList());
					return;
				}

				var unseenContentRepo = new Data.Repositories.UnseenContentRepository(App.manager);
				await Device.InvokeOnMainThreadAsync(() =>
				{
					foreach (MedicationStatement med in response.Data.EntriesOfType<MedicationStatement>().ToList())
					{
						// Entries are added on the main thread, while the PBS results are appended
						// from the continuation after their await.
						ItemList.Add(new GeneralListEntryModel(new MedicationStatementModel(med)));
					}
				});
			});
		}

		// Gets prescriptions from PaD API by date
		private async Task<List<MedicationOrder>> GetPrescriptionsByDate(DateTime? startDate, DateTime? endDate)
		{
			var listOfPrescriptions = new List<MedicationOrder>();

			await Task.Run(async () =>
			{
				ServiceResponse<Bundle> orderResponse = await App.Authenticator.AuthenticatedTask((string accessToken) => App.DataManager.GetPrescriptionList(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate));
				if (!orderResponse.WasSuccess)
				{
					PaDIssues.AddRange(orderResponse.Issues.Select(i => new IssueModel(i)).ToList());
					return;
				}

				listOfPrescriptions.AddRange(orderResponse.Data.EntriesOfType<MedicationOrder>().ToList());
			});

			return listOfPrescriptions;
		}

		// Gets dispenses from PaD API by date
		private async Task<(List<MedicationDispense>, List<MedicationOrder>)> GetDispensesByDate(DateTime? startDate, DateTime? endDate)
		{
			var listOfDispenses = new List<MedicationDispense>();
			var listOfDispensePres = new List<MedicationOrder>();

			await Task.Run(async () =>
			{
				ServiceResponse<Bundle> dispenseResponse = await App.Authenticator.AuthenticatedTask((string accessToken) => App.DataManager.GetDispenseList(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate));
				if (!dispenseResponse.WasSuccess)
				{
					PaDIssues.AddRange(dispenseResponse.Issues.Select(i => new IssueModel(i)).ToList());
					return;
				}

				listOfDispenses.AddRange(dispenseResponse.Data.EntriesOfType<MedicationDispense>().ToList());

				// The prescriptions behind the dispenses come in the same bundle (the dispense
				// search includes each dispense's authorizing prescription).
				listOfDispensePres.AddRange(dispenseResponse.Data.EntriesOfType<MedicationOrder>().ToList());
			});

			return (listOfDispenses, listOfDispensePres);
		}
	}
}
