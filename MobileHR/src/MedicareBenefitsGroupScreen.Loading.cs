/*
 * Loads a person's Medicare benefit items for a date range and defines the row layout for
 * practitioner entries. LoadBenefits sends an authenticated request for the selected profile's
 * related person. When the service answers with an error asking to narrow the range, it splits the
 * range at its midpoint and loads each half recursively, joining the results. Each successful
 * response is flattened into items sorted newest service date first. Practitioner rows bind each
 * item's Key and Value and pass taps to Practitioner_ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Helpers;
using MobileHR.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicareBenefitsGroupScreen : PatientBaseScreen
    {
        /// <summary>
        /// Results are appended in request order: each successful response adds its items newest
        /// first, and a split range adds the earlier half's items before the later half's.
        /// </summary>
        async Task<List<GeneralListEntryModel>> LoadBenefits(DateTime? startDate, DateTime? endDate)
        {
            var listOfBenefits = new List<GeneralListEntryModel>();

            async Task LoadBenefitsList()
            {
                var response = await App.Authenticator.AuthenticatedTask(async accessToken =>
                    await App.DataManager.GetMbsItems(accessToken, SelectedProfile?.RelatedPerson?.Id, startDate, endDate));

                if (response.WasSuccess)
                {
                    var entries = response.Data?.EntriesOfType<ExplanationOfBenefit>()
                        ?.SelectMany(entry => entry == null ? null : ExplanationOfBenefitConverter.ItemsWithSource(entry));
                    // Each item is ordered by its service date and wrapped twice, first as an item
                    // model and then as a general list entry.
                    listOfBenefits?.AddRange(entries?.OrderByDescending(i => ExplanationOfBenefitConverter.ServiceDate(i.Item)).Select(i => new GeneralListEntryModel(new ExplanationOfBenefitItemModel(i))).ToList());
                }
                else
                {
                    // A range within one day is not split again: both its halves would be that day.
                    if (!(startDate?.Date >= endDate?.Date) && response.Issues.Any(i => i.Severity == IssueSeverity.Error && i.Description.Contains("Please narrow")))
                    {
                        // Open bounds get defaults before splitting so a midpoint can be computed:
                        // the start goes back two years and the end is now.
                        if (startDate==null)
                            startDate = DateTime.Now.AddYears(-2);
                        if (endDate == null)
                            endDate = DateTime.Now;
                        // Averaging ticks gives the midpoint, for example Jan 1 and Jan 31 at
                        // midnight give Jan 16, so the halves are Jan 1 to Jan 16 and Jan 17 to
                        // Jan 31.
                        var midDate = new DateTime((((DateTime)startDate).Ticks + ((DateTime)endDate).Ticks) / 2);
                        listOfBenefits.AddRange(await LoadBenefits(startDate, midDate));
                        // The request sends whole days, both bounds included, so the second half
                        // starts on the day after the midpoint's and every day is asked once.
                        listOfBenefits.AddRange(await LoadBenefits(midDate.AddDays(1), endDate));
                    }
                    else
                    {
                        // Other errors, or a one-day range that still fails, are shown in
                        // errorMessageBox, and that range adds nothing.
                        DisplayIssues(errorMessageBox, response.Issues);
                    }
                }
            }

            await LoadBenefitsList();
            return listOfBenefits;
        }

        #region practitioner rows

        DataTemplate practitionerTemplate;
        /// <summary>
        /// The template is built on first use and cached in practitionerTemplate, so every row
        /// shares one template.
        /// </summary>
        DataTemplate PractitionerTemplate => practitionerTemplate ??
                (practitionerTemplate = new DataTemplate(() =>
                {
                    var divider = new BoxView { Margin = new Thickness(16, 0, 0, 0) };
                    divider.SetDynamicResource(VisualElement.StyleProperty, "ListEndDivider");

                    var listItem = new MyHRListItemView
                    {
                        Padding = new Thickness(16, 14, 11, 14)
                    };
                    listItem.SetBinding(MyHRListItemView.TextProperty, "Key");
                    listItem.SetBinding(MyHRListItemView.CountProperty, "Value");
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // Each row created from the template gets its own tap recognizer.
                    tapGestureRecognizer.Tapped += Practitioner_ItemClicked;
                    listItem.GestureRecognizers.Add(tapGestureRecognizer);

                    var stack = new StackLayout
                    {
                        Spacing = 0,
                        Children =
                    {
                        divider,
                        listItem
                    }
                    };
                // The divider is hidden after layout on the main thread, so practitioner rows show
                // without the divider line.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The divider is the only BoxView in the stack, so the first BoxView found is
                    // the divider.
                    var boxView = stack.Children?.OfType<BoxView>()?.FirstOrDefault();
                    if (boxView != null)
                        boxView.IsVisible = false;
                    });
                    return stack;
                }));
        #endregion

    }
}
