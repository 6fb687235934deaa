/*
 * Shows the selected profile's patient details and exposes name parts for binding. LoadContent
 * runs LoadProfile inside CatchExceptions, then raises change notifications for every bound
 * property. ClearContent resets the same state on the main thread. LoadProfile either stores the
 * details, along with app-wide given names and gender, or shows the returned issues with itself as
 * the retry action. The orientation overrides set personalInfoView's margin from the iOS safe-area
 * insets.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;

namespace MobileHR
{
	public partial class SummaryScreen : MobileHR.PatientBaseScreen
	{
		public PatientDetailsModel PatientDetails { get; set; }

		/// <summary>
		/// Empty string when no details are loaded, whereas Prefix returns null and HasPrefix
		/// checks for both.
		/// </summary>
		public string GivenNames => PatientDetails?.SourcePatient?.Name?.PrimaryNameGiven() ?? "";
		public string Surname => PatientDetails?.SourcePatient?.Name?.PrimaryNameSurname() ?? "";
		public string Prefix => PatientDetails?.SourcePatient?.Name?.PrimaryNamePrefix();
		public bool HasPrefix => !string.IsNullOrEmpty(Prefix);

		public SummaryScreen()
		{
			InitializeComponent();
		}


		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Progress moves only from 5 to 6; any other value is left alone.
			if (Settings.RateAppProgress == 5)
			{
				Settings.RateAppProgress = 6;
			}
			
			new UnseenContentRepository(App.manager).SetPersonalDetailsLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);
		}

		public override async Task LoadContent()
		{
			IsBusy = true;
			
			// The notifications that follow run even if loading failed, so bindings always
			// refresh.
			await CatchExceptions(async () => { await LoadProfile(); });
			
			OnPropertyChanged(nameof(GivenNames));
			OnPropertyChanged(nameof(Surname));
			OnPropertyChanged(nameof(Prefix));
			OnPropertyChanged(nameof(HasPrefix));
			OnPropertyChanged(nameof(PatientDetails));
			OnPropertyChanged(nameof(SelectedProfile));
			IsBusy = false;
		}

		public override void ClearContent()
		{
			// Runs on the main thread because it clears UI children and raises binding changes.
			Device.InvokeOnMainThreadAsync(() =>
			{
				PatientDetails = null;
				profileInfoErrors.Children.Clear();
				
				OnPropertyChanged(nameof(SelectedProfile));
				OnPropertyChanged(nameof(GivenNames));
				OnPropertyChanged(nameof(Surname));
				OnPropertyChanged(nameof(Prefix));
				OnPropertyChanged(nameof(HasPrefix));
				OnPropertyChanged(nameof(PatientDetails));
			});
		}

		public async Task LoadProfile()
		{
			// The id is null when there is no selected profile or related person.
			ServiceResponse<MobileHR.Data.Model.Patient> response = await App.Authenticator.AuthenticatedTask(async (accessToken) =>  await App.DataManager.GetPatientDetails(accessToken, SelectedProfile?.RelatedPerson?.Id));
			if (response.WasSuccess)
			{
				PatientDetails = new PatientDetailsModel(response.Data);
				App.UserGivenNames = PatientDetails?.SourcePatient?.Name?.PrimaryNameGiven() ??  "";
				if (!string.IsNullOrEmpty(App.UserGivenNames))
				{
					// Lowercasing first gives word-capitalised names, e.g. "MARY ANN" becomes
					// "mary ann" and then "Mary Ann".
					App.UserGivenNames = CapitalizeFirst(App.UserGivenNames.ToLower());
				}
				App.UserGender = PatientDetails?.Gender ?? "";
			}
			else
			{
				DisplayIssues(profileInfoErrors, response.Issues, LoadProfile);
			}
			
			OnPropertyChanged(nameof(PatientDetails));
		}

		/// <summary>
		/// Uppercases the first letter after each space; leading non-letters keep skip set, so
		/// "1abc" becomes "1Abc".
		/// </summary>
		private string CapitalizeFirst(string s)
		{
			bool skip = true;
			StringBuilder sb = new StringBuilder(s.Length);
      
			for (int i = 0; i < s.Length; i++)
			{
				if (skip && char.IsLetter(s[i]))
				{
					sb.Append(char.ToUpper(s[i]));
					skip = false;
				}
				else
				{
					sb.Append(s[i]);
				} 
				
				if (s[i] == ' ')
				{
					skip = true;
				}
			}
			return sb.ToString();
		}

		public override void OnLandscape()
		{
			Thickness padding = On<iOS>().SafeAreaInsets();
			// Left inset on both sides, zero vertically.
			personalInfoView.Margin = new Thickness(padding.Left, 0);
		}

		public override void OnPortrait()
		{
			personalInfoView.Margin = new Thickness(0);
		}
	}
}
