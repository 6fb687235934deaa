using MobileHR.Controls;
using MobileHR.Controls.HorizontalList;
using MobileHR.Data.Model;
using MobileHR.Data.Navigation;
using MobileHR.Data.Repositories;
using MobileHR.Extensions;
using MobileHR.Graph.Animation.HarmonicOscillator;
using MobileHR.Messages;
using MobileHR.Model;
using MobileHR.Models;
using MobileHR.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileHR.Data;
using MobileHR.Data.Converter;
using Microsoft.AppCenter.Analytics;
using MobileHR.Controls.CustomDateRangePicker;
using MobileHR.Treatments.ViewModel;
using MobileHR.Models.WebModels;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationScreen : PatientBaseScreen
    {
        #region Methods

        private async Task LoadPrescriptions()
        {
            var response = await App.Authenticator.AuthenticatedTask(async accessToken =>
                await App.DataManager.GetMedicationOrderList(accessToken, ready: true, SelectedProfile?.RelatedPerson?.Id, startDate: startDate, endDate: endDate, includeMedication: true));

            if (response.WasSuccess)
            {
                var unseenContentRepo = new UnseenContentRepository(App.manager);
                listOfPrescriptions.AddRange(response.Data.EntriesOfType<MedicationOrder>().ToList());
            }
            else
            {
                // The range is split only on a Fatal issue whose text contains "Please narrow".
                // Any other failure falls through to the issue list below, so this depends on that
                // exact server wording.
                if (response.Issues.Any(i => i.Severity == IssueSeverity.Fatal && i.Description.Contains("Please narrow")))
                {
                    // An open range is closed to the last two years up to now before splitting.
                    // Because these assignments write the shared fields, the dispense load sees
                    // the same bounds afterwards.
                    if (startDate == null)
                    {
                        startDate = DateTime.Now.AddYears(-2);
                    }

                    if (endDate == null)
                    {
                        endDate = DateTime.Now;
                    }

                    // Midpoint of the range by averaging ticks, e.g. 1 Jan to 31 Dec gives about 1
                    // Jul at noon. The result is Unspecified kind, whatever kinds the two bounds
                    // had.
                    var halfTime = new DateTime( (startDate.Value.Ticks + endDate.Value.Ticks) / 2, DateTimeKind.Unspecified);

                    listOfPrescriptions.AddRange(await GetPrescriptionsByDate(startDate, halfTime));

                    // The second half starts one day after the midpoint, so the two halves do not
                    // overlap. Any records in the day after the midpoint fall in neither half.
                    listOfPrescriptions.AddRange(await GetPrescriptionsByDate(halfTime.AddDays(1), endDate));
                }
                else if(response.Issues.Any())
                {
                    // Any issue of any severity is collected here when the response failed. A
                    // failure with no issues adds nothing.
                    PaDIssues.AddRange(response.Issues.Select(i => new IssueModel(i)).ToList());
                }
            }
        }


        
        private async Task LoadDispenses()
        {
            var response = await App.Authenticator.AuthenticatedTask(async accessToken =>
                await App.DataManager.GetDispenseList(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate: startDate, endDate: endDate));

            if (response.WasSuccess)
            {
                var unseenContentRepo = new UnseenContentRepository(App.manager);
                listOfDispenses.AddRange(response.Data.EntriesOfType<MedicationDispense>().ToList());
                listOfDispensePres.AddRange(response.Data.EntriesOfType<MedicationOrder>().ToList());
            }
            else
            {
                // Same split rule as for prescriptions: only a Fatal "Please narrow" issue narrows
                // the range.
                if (response.Issues.Any(i => i.Severity == IssueSeverity.Fatal && i.Description.Contains("Please narrow")))
                {
                    if (startDate == null)
                    {
                        startDate = DateTime.Now.AddYears(-2);
                    }

                    if (endDate == null)
                    {
                        endDate = DateTime.Now;
                    }

                    var halfTime = new DateTime((startDate.Value.Ticks + endDate.Value.Ticks) / 2, DateTimeKind.Unspecified);

                    (var dispenses, var prescriptions) = await GetDispensesByDate(startDate, halfTime);
                    listOfDispenses.AddRange(dispenses);
                    listOfDispensePres.AddRange(prescriptions);


                    (var dispenses2, var prescriptions2) = await GetDispensesByDate(halfTime.AddDays(1), endDate);
                    listOfDispenses.AddRange(dispenses2);
                    listOfDispensePres.AddRange(prescriptions2);
                }
                else if (response.Issues.Any(i => i.Severity == IssueSeverity.Error))
                {
                    PaDIssues.AddRange(response.Issues
                         .Select(i => new IssueModel(i))
                         .ToList());
                }
            }
        }

        /// <summary>
        /// Each row binds to the item's Title, Category, Description, DateTimeString, IconSource
        /// and SourceItem properties, so those names must exist on the bound records.
        /// </summary>
        private DataTemplate CreateRecordItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var listItem = new ListItem();
                listItem.SetBinding(ListItem.TextProperty, "Title");
                listItem.SetBinding(ListItem.CategoryProperty, "Category");
                listItem.SetBinding(ListItem.DetailProperty, "Description");
                listItem.SetBinding(ListItem.DateProperty, "DateTimeString");
                listItem.SetBinding(ListItem.IconProperty, "IconSource");
                listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");

                // Taps are handled per row through a gesture recognizer, and every row is routed
                // to Handle_ItemSelected.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += Handle_ItemSelected;
                listItem.GestureRecognizers.Add(tapGesture);

                var divider = new BoxView();
                divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

                var layout = new StackLayout { Spacing = 0 };
                layout.Children.Add(listItem);
                layout.Children.Add(divider);
                return layout;
            });
        }

        #endregion Methods


    }
}
