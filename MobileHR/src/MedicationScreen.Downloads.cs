using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationScreen : PatientBaseScreen
    {
        /// <summary>
        /// Processes the response from the PBS service
        /// </summary>
        /// <param name="listOfPBS">List the PBS items are added to</param>
        /// <param name="response">Response</param>
        private async Task ProcessPBSResponse(List<GeneralListEntryModel> listOfPBS, ServiceResponse<Bundle> response = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            // Only three outcomes are handled here. A failed response with no issues adds nothing
            // and records nothing.
            if (response.WasSuccess)
            {
                // Each ExplanationOfBenefit entry in the bundle becomes one list entry. A
                // successful response with no such entries adds nothing.
                listOfPBS.AddRange(BundleConverter.EntriesOfType<ExplanationOfBenefit>(response.Data).Select(i => new GeneralListEntryModel(new PBSItemsModel(i))).ToList());
            }
            // A range within one day is not split again: both its halves would be that day.
            else if (!(startDate?.Date >= endDate?.Date) && response.Issues.Any(i => i.Severity == IssueSeverity.Information && i.Description.Contains("Please narrow")))
            {
                // too many results, request each half of the date range separately
                await GetPBSInHalves(listOfPBS, startDate, endDate);
            }
            else if (response.Issues.Any())
            {
                // just add the issues occurred
                PBSIssues.AddRange(response.Issues.Select(i => new IssueModel(i)).ToList());
            }
        }
     
        /// <summary>
        /// Gets the PBS items of both halves of the given date range.
        /// </summary>
        private async Task GetPBSInHalves(List<GeneralListEntryModel> listOfPBS, DateTime? startDate, DateTime? endDate)
        {
            // go back 2 years from current date
            if (!startDate.HasValue)
                startDate = DateTime.Now.AddYears(-2);

            // A missing end means "now". Together with the 2-year default start, a request with no
            // dates is split into two roughly one-year halves.
            if (!endDate.HasValue)
                endDate = DateTime.Now;

            // Midpoint of the two tick counts. For a default range of 2 years back to now, this
            // lands about 1 year back, with the time of day kept.
            var halfWay = new DateTime((startDate.Value.Ticks + endDate.Value.Ticks) / 2);

            listOfPBS.AddRange(await GetPBSItemsForDates(startDate, halfWay));

            // The request sends whole days, both bounds included, so the second half starts on the
            // day after halfWay's and every day is asked once. Each half's result is added after the
            // other in order, older half first.
            listOfPBS.AddRange(await GetPBSItemsForDates(halfWay.AddDays(1), endDate));
        }

        /// <summary>
        /// Gets the PBS items.
        /// </summary>
        /// <param name="listOfPBS">List the PBS Item Claims for the logged in patient are added to</param>
        private async Task DownloadPBSHistory(List<GeneralListEntryModel> listOfPBS, DateTime? startDate = null, DateTime? endDate = null)
        {
            // Any exception from the download or from processing its response leads to a split
            // retry of the same range. If the halves keep failing, the range keeps halving with no
            // lower bound.
            try
            {
                var response = await App.Authenticator.AuthenticatedTask(async (accessToken) =>
                {
                    return await App.DataManager.GetPbsItems(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate);
                });

                //If Item carried in Response, add them to the PBSRecords, otherwise Add Issue to Issue List.
                await ProcessPBSResponse(listOfPBS, response, startDate, endDate);
            }
            catch
            {
                // Error downloading item list - try again with half the date range
                await GetPBSInHalves(listOfPBS, startDate, endDate);
            }
        }

        /// <summary>
        /// Processes the response from the Prescription service.
        /// </summary>
        /// <param name="listOfPrescriptions">List the prescriptions are added to</param>
        /// <param name="response">Response</param>
        private async Task ProcessPrescriptionResponse(List<MedicationOrder> listOfPrescriptions, ServiceResponse<Bundle> response = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            // Only issues with Error severity are recorded here. Other non-success responses
            // without a "Please narrow" notice are ignored.
            if (response.WasSuccess)
            {
                listOfPrescriptions.AddRange(response.Data.EntriesOfType<MedicationOrder>());
            }
            // A range within one day is not split again: both its halves would be that day.
            else if (!(startDate?.Date >= endDate?.Date) && response.Issues.Any(i => i.Severity == IssueSeverity.Information && i.Description.Contains("Please narrow")))
            {
                // too many results, request each half of the date range separately
                await GetPrescriptionsInHalves(listOfPrescriptions, startDate, endDate);
            }
            else if (response.Issues.Any(i => i.Severity == IssueSeverity.Error))
            {
                //Just add Issues to PaDIssues which will check status and handle and messages that are returned properly.
                PaDIssues.AddRange(response.Issues.Select(a => new IssueModel(a)).ToList());
            }
        }

        /// <summary>
        /// Gets the prescriptions of both halves of the given date range.
        /// </summary>
        private async Task GetPrescriptionsInHalves(List<MedicationOrder> listOfPrescriptions, DateTime? startDate, DateTime? endDate)
        {
            // Any exception while fetching either half ends the fetch. Items already added stay in
            // the list, and the failure is recorded as an issue.
            try
            {
                // go back 2 years from current date
                if (!startDate.HasValue)
                    startDate = DateTime.Now.AddYears(-2);

                if (!endDate.HasValue)
                    endDate = DateTime.Now;

                var halfWay = new DateTime((startDate.Value.Ticks + endDate.Value.Ticks) / 2);

                listOfPrescriptions.AddRange(await GetPrescriptionsByDate(startDate, halfWay));

                listOfPrescriptions.AddRange(await GetPrescriptionsByDate(halfWay.AddDays(1), endDate));
            }
            catch 
            {
                PaDIssues.Add(new IssueModel(new Issue(IssueSeverity.Error, "An unknown error has occurred.")));
            }
        }

        /// <summary>
        /// Gets the Prescriptions.
        /// </summary>
        /// <param name="listOfPrescriptions">List the Prescriptions for the logged in patient are added to</param>
        private async Task DownloadPrescriptions(List<MedicationOrder> listOfPrescriptions, DateTime? startDate = null, DateTime? endDate = null)
        {
            // Unlike the PBS download, this call has no catch, so an exception here goes to the
            // caller instead of triggering a split retry.
            var response = await App.Authenticator.AuthenticatedTask(async (accessToken) =>
            {
                return await App.DataManager.GetPrescriptionList(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate);
            });

            //If Item carried in Response, add them to the Prescriptions, otherwise Add Issue to Prescription Issue List.
            await ProcessPrescriptionResponse(listOfPrescriptions, response, startDate, endDate);
        }

    }
}
