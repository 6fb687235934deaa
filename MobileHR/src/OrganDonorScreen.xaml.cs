/*
 * Shows the selected person's organ donation register details, taken from the newest matching
 * clinical document. LoadContent runs LoadOrganDonorDetails, which searches for one document type,
 * downloads the first hit, parses its HL7 v3 XML into a sorted organ list and builds the decision
 * sentence. RefreshContent runs ClearContent and then LoadContent. Changes to named views are
 * queued onto the main thread. OnAppearing and CheckForNewContent share the stored last-visited
 * time, and use it to clear or set the dashboard's unseen-content flag.
 */
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Data.Repositories;
using MobileHR.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using System.Xml.Linq;
using MobileHR.Data.Cda;
using System.IO;
using System.Windows.Input;

namespace MobileHR
{
	public partial class OrganDonorScreen : PatientBaseScreen
	{
		/// <summary>
		/// Backing field for IsRefreshing. The setter raises a change only when the value actually
		/// differs.
		/// </summary>
		bool isRefreshing;
		public bool IsRefreshing
		{
			get { return isRefreshing; }
			set
			{
				if (isRefreshing == value)
					return;

				isRefreshing = value;
				OnPropertyChanged(nameof(IsRefreshing));
			}
		}

		ICommand refreshCommand;

		/// <summary>
		/// The command is built on first access and then reused. It sets IsRefreshing around
		/// RefreshContent so a bound refresh indicator shows while the reload runs.
		/// </summary>
		public ICommand RefreshCommand =>
		   refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));

		/// <summary>
		/// Reset data and reload the data
		/// </summary>
		/// <returns></returns>
		async Task ExecuteRefreshCommand()
		{
			IsRefreshing = true;
			await RefreshContent();
			IsRefreshing = false;
		}

		public ObservableCollection<OrganDonorObservation> Organs { get; set; }
		/// <summary>
		/// False both when Organs is null and when it is empty. Bindings only see a new value after
		/// a HasOrgans change is raised.
		/// </summary>
		public bool HasOrgans { get { return Organs != null && Organs.Any(); } }
		public string Decision { get; set; }
		public DocumentReferenceModel Document { get; set; }

		public bool HasSourceDoc { get { return Document != null; } }

		/// <summary>
		/// Both flags depend on IsBusy, so LoadContent raises their changes after setting IsBusy
		/// back to false.
		/// </summary>
		public bool HasNoDecision
		{
			get { return !IsBusy && string.IsNullOrEmpty(Decision); }
		}

		public bool HasDecision
		{
			get { return !IsBusy && !string.IsNullOrEmpty(Decision); }
		}

		public string UpdateDecisionLink { get; set; } = "https://www.humanservices.gov.au/individuals/services/medicare/australian-organ-donor-register";

		public OrganDonorScreen()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Runs on a background task. Only the dashboard flag write is sent back to the main
			// thread.
			Task.Run(() =>
			{
				App.ShouldPushModal = true;

				// The counter is moved from 5 to 6 only when it is exactly 5; any other value is
				// left alone.
				if (Settings.RateAppProgress == 5)
				{
					Settings.RateAppProgress = 6;
				}

				var unSeenContentRepository = new UnseenContentRepository(App.manager);
				// Stores "now" as the last visit. CheckForNewContent later compares this time with
				// the document's Created time.
				unSeenContentRepository.SetOrgansLastTimeVisited(Settings.LastUsedRecordIndex, DateTime.Now);
				var homeScreen = (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack
								  .OfType<RecordDashboardScreen>()?.FirstOrDefault());
				if (homeScreen != null)
					Device.BeginInvokeOnMainThread(() =>
					{
						homeScreen.OrgansHasUnseenContent = false;
					});
			});
		}

		/// <summary>
		/// CheckForNewContent runs only when the load found a document.
		/// </summary>
		public override async Task LoadContent()
		{
			IsBusy = true;
			OnPropertyChanged(nameof(SelectedProfile));
			await CatchExceptions(LoadOrganDonorDetails);
			if (Document != null)
				CheckForNewContent();
			IsBusy = false;
			OnPropertyChanged(nameof(HasDecision));
			OnPropertyChanged(nameof(HasNoDecision));
		}

		public override void ClearContent()
		{
			OnPropertyChanged(nameof(SelectedProfile));
			errorMessageBox.Children.Clear();
			Document = null;
			OnPropertyChanged(nameof(Document));
			OnPropertyChanged(nameof(HasSourceDoc));
			if (HasOrgans)
			{
				Organs.Clear();
				OrgansView.Children.Clear();
				OnPropertyChanged(nameof(Organs));
				OnPropertyChanged(nameof(HasOrgans));
			}

			// Queued onto the main thread because it touches DecisionLabel.
			Device.BeginInvokeOnMainThread(() =>
				{
					Decision = "";
					DecisionLabel.IsVisible = false;
					OnPropertyChanged(nameof(Decision));
				});

			OnPropertyChanged(nameof(HasDecision));
			OnPropertyChanged(nameof(HasNoDecision));
		}

		/// <summary>
		/// LoadContent already sets IsBusy to false, so the last line only repeats it.
		/// </summary>
		async Task RefreshContent()
		{
			IsBusy = true;
			ClearContent();
			await LoadContent();
			IsBusy = false;
		}

		async Task LoadOrganDonorDetails()
		{
			// Both filters use the same "created" key: the lower bound is 30 years before today
			// and the upper bound is one year after, both in yyyy-MM-dd form.
			var searchParams = new KeyValuePair<string, string>[2];
			searchParams[0] = new KeyValuePair<string, string>("created", "ge" + DateTime.Now.AddYears(-30).ToString("yyyy-MM-dd"));
			searchParams[1] = new KeyValuePair<string, string>("created", "le" + DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"));

			// Only the document type with this code is searched. If it is absent, documentList
			// stays empty and only the final change notifications run.
			var tempType = MyHealthRecordApi.DocumentTypes.FirstOrDefault(i => i.Code == "100.16671");
			List<DocumentReference> documentList = new List<DocumentReference>();
			if (tempType != null)
			{
				var documentListResponse =
					await App.Authenticator.AuthenticatedTask(
							accessToken => App.DataManager.SearchDocumentList(
								  accessToken, SelectedProfile?.RelatedPerson?.Id, searchParams, tempType));

				// On failure the list stays empty.
				if (documentListResponse.WasSuccess)
					documentList.AddRange(documentListResponse?.Data?.EntriesOfType<DocumentReference>());
			}

			if (documentList != null && documentList.Any())
			{
				// Only the first document and its first attachment URL are used.
				var documentUrl = DocumentReferenceConverter.GetAttachmentUrlList(documentList[0]).FirstOrDefault();

				Document = new DocumentReferenceModel(documentList?.FirstOrDefault());

				if (!string.IsNullOrEmpty(App.UserGivenNames) && !string.IsNullOrEmpty(App.CurrentUserProfile?.Name))
				{
					// The suffix is an empty string when the selected person's given names end in
					// "s" and "s" otherwise. It is appended after the apostrophe, for example
					// "Chris'" and "Anna's".
					var isPlural = SelectedProfile.GivenNames?.ToLower().EndsWith("s") == true ? "" : "s";
					// Uses "your" when the selected profile's name matches the current user's
					// name, and the possessive given names otherwise.
					var PatientDescription = SelectedProfile.Name == App.CurrentUserProfile?.Name ? "your" : SelectedProfile.GivenNames + "'" + isPlural;
					Device.BeginInvokeOnMainThread(() =>
					{
						documentSubtitle.Text = $"This document was used to retrieve {PatientDescription} organ donation register details.";
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						documentSubtitle.Text = "This document was used to retrieve this person's organ donation register details.";
					});
				}

				OnPropertyChanged(nameof(Document));
				OnPropertyChanged(nameof(HasSourceDoc));

				// The document id is the text after the last "/" of the attachment URL,
				// URL-encoded. For example, "a/b/xyz" gives "xyz".
				var documentResponse = await App.Authenticator.AuthenticatedTask(
										token => App.DataManager.GetDocument(token, WebUtility.UrlEncode(documentUrl.Substring(documentUrl.LastIndexOf("/", StringComparison.CurrentCulture) + 1)), SelectedProfile?.RelatedPerson?.Id));

				if (documentResponse.WasSuccess && documentResponse.Data != null)
				{
					// The downloaded package is unpacked and the bytes of its CDA root file are
					// parsed as XML.
					var doc = XDocument.Load(new MemoryStream(DocumentLoader.LoadPackage(documentResponse?.Data)?.CDADocumentRoot?.FileContent));
					var hl7v3 = (XNamespace)"urn:hl7-org:v3";

					// Each observation under each entryRelationship becomes one item. Name comes
					// from the code's displayName and IsDonating from the value's value attribute.
					// The query is deferred, so every enumeration builds new objects from the XML.
					var observations = doc.Descendants(hl7v3 + "entryRelationship")
						.SelectMany(b => b.Descendants(hl7v3 + "observation"), (b, a) => new OrganDonorObservation()
						{
							Name = a.Descendants(hl7v3 + "code").FirstOrDefault()?.Attributes("displayName").FirstOrDefault()?.Value,
							IsDonating = a.Descendants(hl7v3 + "value").FirstOrDefault()?.Attributes("value").FirstOrDefault()?.Value
						});

					var tempOrganList = new List<OrganDonorObservation>();
					bool hasExcludedOrgan = false;
					// Observations whose name contains "decision", in any case, are kept out of
					// the organ list; they feed the decision sentence instead.
					foreach (var observation in observations.Where(i => !i.Name.ToLower().Contains("decision")))
					{
						// For example, "Heart Indicator" becomes "Heart".
						if (observation.Name.Contains(" Indicator"))
							observation.Name = observation.Name.Replace(" Indicator", "");

						// "true" and "false" are matched in any case; any other value is kept as
						// it is. A single "false" sets hasExcludedOrgan, which changes the
						// sentence wording to "select".
						if (observation.IsDonating.ToLower() == "true")
							observation.IsDonating = "Yes";
						else if (observation.IsDonating.ToLower() == "false")
						{
							observation.IsDonating = "No";
							hasExcludedOrgan = true;
						}

						tempOrganList.Add(observation);
					}
					Organs = new ObservableCollection<OrganDonorObservation>(tempOrganList.OrderBy(i => i.Name));

					int j = 0;
					foreach (var organ in Organs)
					{
						// Copies the position so each queued lambda sees its own index. A divider
						// follows every row except the last, so 3 organs give row, divider, row,
						// divider, row.
						var index = j;
						Device.BeginInvokeOnMainThread(() =>
						{
							OrgansView.Children.Add(new TwoColumnView()
							{
								Text = organ.Name,
								Detail = organ.IsDonating
							});

							if (index != Organs.Count() - 1)
								OrgansView.Children.Add(new BoxView
								{
									Style = (Style)Application.Current.Resources["ListEndDivider"]
								});
						});
						j++;
					}

					var subjectOfCare = new
					{
						Gender = SelectedProfile.Gender
					};

					// Any gender other than "Male" or "Female" gives "their".
					string ownership;
					if (subjectOfCare.Gender == "Male")
					{
						ownership = "his";
					}
					else if (subjectOfCare.Gender == "Female")
					{
						ownership = "her";
					}
					else
					{
						ownership = "their";
					}

					// Re-enumerating the deferred query yields fresh objects whose IsDonating
					// still holds the raw attribute text. That is why the checks below compare
					// with "true" and not "Yes".
					var tempDecision = observations.FirstOrDefault(i => i.Name.ToLower().Contains("decision"));
					// For example, another person who donates with one organ marked "No" gets
					// "<GivenNames> has registered the decision to donate select organs and/or
					// tissue."
					if (SelectedProfile.Name == App.CurrentUserProfile.Name)
					{
						if (tempDecision.IsDonating == "true")
						{
							Decision = $"You have registered the decision to donate {(hasExcludedOrgan? "select" : "your")} organs and/or tissue.";
						}
						else
						{
							Decision = $"You have registered the decision to not donate your organs and/or tissue.";
						}
					}
					else if (tempDecision.IsDonating == "true")
					{
						Decision = $"{SelectedProfile.GivenNames} has registered the decision to donate {(hasExcludedOrgan ? "select" : ownership)} organs and/or tissue.";
					}
					else
					{
						Decision = $"{SelectedProfile.GivenNames} has registered the decision to not donate {ownership} organs and/or tissue.";
					}

					// The label is shown and the binding refreshed on the main thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						DecisionLabel.IsVisible = true;
						OnPropertyChanged(nameof(Decision));
					});
				}
				else
				{
					// Reached when the download fails or returns no data. The pronoun and name
					// here come from App.UserGender and App.UserGivenNames, not from the selected
					// profile.
					string ownership;
					if (App.UserGender == "Male")
					{
						ownership = "his";
					}
					else if (App.UserGender == "Female")
					{
						ownership = "her";
					}
					else
					{
						ownership = "their";
					}

					DisplayIssue(errorMessageBox, new Issue(IssueSeverity.Information, $"{App.UserGivenNames} has not registered {ownership} organ donation decision."));
				}
			}

			// Raised whether or not a document was found.
			OnPropertyChanged(nameof(Organs));
			OnPropertyChanged(nameof(HasOrgans));
			OnPropertyChanged(nameof(HasSourceDoc));
		}

		/// <summary>
		/// Tapped stays true while the document opens and is reset 300 ms after ShowDocument
		/// returns. An empty string is passed when there is no attachment URL.
		/// </summary>
		async void OpenSourceDocument(object sender, EventArgs args)
		{
			(sender as ListItem).Tapped = true;
			await ShowDocument(DocumentReferenceConverter.GetDescription(Document.SourceDocument), DocumentReferenceConverter.GetAttachmentUrlList(Document.SourceDocument).FirstOrDefault() ?? "");
			await Task.Delay(300);
			(sender as ListItem).Tapped = false;
		}

		/// <summary>
		/// ShouldPushModal is cleared before leaving the app; OnAppearing sets it again on return.
		/// If Browser.OpenAsync reports false, the page is opened through Launcher instead.
		/// </summary>
		async void RegisterDecision_Clicked(object sender, EventArgs args)
		{
			App.ShouldPushModal = false;
			if (await Browser.OpenAsync(url: new Uri("https://www.humanservices.gov.au/individuals/services/medicare/australian-organ-donor-register"), new BrowserLaunchOptions
			{
				LaunchMode = BrowserLaunchMode.SystemPreferred,
				PreferredToolbarColor = ((Color)Xamarin.Forms.Application.Current.Resources["NavBarColor"]),
				PreferredControlColor = System.Drawing.Color.White,
				TitleMode = BrowserTitleMode.Show,
			}) == false)
				await Launcher.OpenAsync(new Uri("https://www.humanservices.gov.au/individuals/services/medicare/australian-organ-donor-register"));
		}

		/// <summary>
		/// Same flow as RegisterDecision_Clicked, but with a fragment appended to the URL.
		/// </summary>
		async void OpenEdit_Clicked(object sender, EventArgs args)
		{
			App.ShouldPushModal = false;
			var link = "https://www.humanservices.gov.au/individuals/services/medicare/australian-organ-donor-register" + "#a7";
			if (await Browser.OpenAsync(url: new Uri(link), new BrowserLaunchOptions
			{
				LaunchMode = BrowserLaunchMode.SystemPreferred,
				PreferredToolbarColor = ((Color)Xamarin.Forms.Application.Current.Resources["NavBarColor"]),
				PreferredControlColor = System.Drawing.Color.White,
				TitleMode = BrowserTitleMode.Show,
			}) == false)
				await Launcher.OpenAsync(new Uri(link));
		}

		/// <summary>
		/// Marks the dashboard as having unseen content when the last visit was at or before the
		/// document's Created time. For example, a visit before the document was created sets the
		/// flag.
		/// </summary>
		void CheckForNewContent()
		{
			var unSeenContentRepository = new UnseenContentRepository(App.manager);
			if (Document?.SourceDocument?.Created != null)
			{
				var organsLastTimeVisited = unSeenContentRepository.GetOrgansLastTimeVisited(Settings.LastUsedRecordIndex);
				if (organsLastTimeVisited <= Document?.SourceDocument?.Created.GetValueOrDefault())
				{
					var homeScreen = (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack
									  .OfType<RecordDashboardScreen>()?.FirstOrDefault());
					if (homeScreen != null)
						Device.BeginInvokeOnMainThread(() =>
						{
							homeScreen.OrgansHasUnseenContent = true;
						});
				}
			}
		}

		/// <summary>
		/// Uses the left inset on both sides, no top padding, and the bottom inset.
		/// </summary>
		public override void OnLandscape()
		{
			var safeArea = On<iOS>().SafeAreaInsets();
			contentView.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, safeArea.Bottom);

			noItemsView.Padding = new Thickness(safeArea.Left, 0, safeArea.Left, safeArea.Bottom);
		}

		public override void OnPortrait()
		{
			contentView.Padding = 0;
			noItemsView.Padding = 0;
		}

		/// <summary>
		/// Only tablets and desktops change. The bottom padding is a quarter of the margin, so a
		/// margin of 40 gives 10.
		/// </summary>
		public override void OnLandscapeLargeScreen()
		{
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);

				noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
			}
		}

		public override void OnPortraitLargeScreen()
		{
			if (Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop)
			{
				contentView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);

				noItemsView.Padding = new Thickness(App.TabletHorizontalMargin, 0, App.TabletHorizontalMargin, App.TabletHorizontalMargin / 4);
			}
		}
	}
}
