/*
 * Fetches an immunisation document and turns its HL7 v3 XML into list entries grouped by year, and
 * builds the list-item templates that show entries. GetDocument takes the last path segment of a
 * document URL and requests it through App.DataManager for the selected profile's related person.
 * ReadImmunisationsDoc loads a saved XML file, sets the subtitle and appends the year groups to
 * Years, doing both UI updates on the main thread. Both templates share BuildListItem and differ
 * only in how the date is bound.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Model;
using MobileHR.Model;
using Xamarin.Forms;

namespace MobileHR
{
    public partial class ImmunisationsScreen
    {
        private async Task<ServiceResponse<Binary>> GetDocument(string token, string documentUrl)
        {
            // Keeps only the text after the last slash, so "a/b/doc 1" becomes "doc+1". With no
            // slash, LastIndexOf returns -1 and the whole string is used.
            var documentID = WebUtility.UrlEncode(documentUrl.Substring(documentUrl.LastIndexOf(@"/", StringComparison.CurrentCulture) + 1));
            // Passes null as the person id when there is no selected profile or no related person.
            return await App.DataManager.GetDocument(token, documentID, SelectedProfile?.RelatedPerson?.Id);
        }

        /// <summary>
        /// Reads an XML document containing a patients immunisations
        /// </summary>
        /// <param name="immunisationsDocPath">The filepath to the document</param>
        private void ReadImmunisationsDoc(string immunisationsDocPath)
        {
            var xDoc = XDocument.Load(immunisationsDocPath);
            var hl7v3 = XNamespace.Get("urn:hl7-org:v3");
            var ext = XNamespace.Get("urn:hl7-org:v3/meta/ext");

            // Uses the first desc element anywhere in the document. If there is none, the value is
            // null and the subtitle reads with an empty gap.
            var patientDescription = xDoc.Root.Descendants(hl7v3 + "desc").FirstOrDefault()?.Value;

            // UI changes are sent to the main thread, so this method can be called from a
            // background thread.
            Device.BeginInvokeOnMainThread(() =>
                documentSubtitle.Text = "This document was used to retrieve " + patientDescription + " immunisations.");

            // Each substanceAdministration element yields one Immunisation. A missing element or
            // attribute leaves that field null, and Reason takes the first text found under any
            // entryRelationship act. The query is lazy and runs only when GroupBy enumerates it
            // below.
            var content = from eElement in xDoc.Descendants(hl7v3 + "substanceAdministration")

            select new Immunisation()
            {
                Date = GetDate(eElement.Descendants(hl7v3 + "effectiveTime").FirstOrDefault()?.Attributes("value")
                    .FirstOrDefault()?.Value),
                Name = eElement.Descendants(hl7v3 + "code").FirstOrDefault()?.Attributes("displayName")
                    .FirstOrDefault()?.Value,
                Code = eElement.Descendants(hl7v3 + "code").FirstOrDefault()?.Attributes("code").FirstOrDefault()
                    ?.Value,
                Against = eElement.Descendants(ext + "ingredientManufacturedMaterial").FirstOrDefault()
                    ?.Descendants(hl7v3 + "originalText").FirstOrDefault()?.Value,
                StatusCode = eElement.Descendants(hl7v3 + "statusCode").FirstOrDefault()?.Attributes("code")
                    .FirstOrDefault()?.Value,
                Reason = eElement.Descendants(hl7v3 + "entryRelationship")?.Descendants(hl7v3 + "act")
                    ?.Descendants(hl7v3 + "text")
                    .FirstOrDefault()?.Value
            };

            // Groups entries by their year as a string, for example "2021", and turns each group
            // into a list of entries that wrap the Immunisation as SourceItem.
            var tempImmsList =
                content.GroupBy(l => l.Date.Value.Year.ToString())
                    .ToDictionary(d => d.Key, d => d.Select(i => new GeneralListEntryModel { SourceItem = i }).ToList());

            Device.BeginInvokeOnMainThread(() =>
            {
                // Sorts the keys as strings in descending order. For four-digit years this matches
                // numeric order, so "2021" comes before "2019".
                foreach (var yearList in tempImmsList?.Keys?.OrderByDescending(i => i))
                {
                    // Appends to Years without clearing it first, so calling this again adds the
                    // groups a second time.
                    Years.Add(new System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<GeneralListEntryModel>>(yearList,
                        tempImmsList[yearList]));
                }
            });
        }

        /// <summary>
        /// Item template showing the entry's date text
        /// </summary>
        private DataTemplate CreateListItemTemplate()
        {
            // Binds the date to DateTimeString, which is shown as the text it already holds.
            return new DataTemplate(() => BuildListItem(item => item.SetBinding(ListItem.DateProperty, "DateTimeString")));
        }

        /// <summary>
        /// Item template showing the entry's date as day/month/year
        /// </summary>
        private DataTemplate CreateDatedListItemTemplate()
        {
            // Formats Date as day/month/year, so 5 March 2021 shows as "05/03/2021".
            return new DataTemplate(() => BuildListItem(item => item.SetBinding(ListItem.DateProperty, "Date", stringFormat: "{0:dd/MM/yyyy}")));
        }

        private StackLayout BuildListItem(Action<ListItem> bindDate)
        {
            var listItem = new ListItem();
            listItem.SetBinding(ListItem.TextProperty, "Title");
            listItem.SetBinding(ListItem.CategoryProperty, "Category");
            listItem.SetBinding(ListItem.DetailProperty, "Description");
            // The caller's date binding is applied in the middle of the other property bindings.
            bindDate(listItem);
            listItem.SetBinding(ListItem.IconProperty, "IconSource");
            listItem.SetBinding(ListItem.SourceItemProperty, "SourceItem");

            var tapGesture = new TapGestureRecognizer();
            // Each item gets its own tap recognizer, and each tap goes to Handle_ItemSelected.
            tapGesture.Tapped += Handle_ItemSelected;
            listItem.GestureRecognizers.Add(tapGesture);

            var divider = new BoxView();
            // A dynamic resource is used so that the divider picks up any later change to the
            // ListItemDivider style.
            divider.SetDynamicResource(VisualElement.StyleProperty, "ListItemDivider");

            // With zero spacing the divider sits directly under the item.
            return new StackLayout
            {
                Spacing = 0,
                Children = { listItem, divider }
            };
        }
    }
}
