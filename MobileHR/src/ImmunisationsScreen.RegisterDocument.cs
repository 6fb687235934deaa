/*
 * Fetches a patient's immunisation history from My Health Record and keeps a link to the document
 * it came from. LoadImmunisationsDocument searches the record's document list for the document
 * type with a fixed code and takes the first match. It downloads that match through
 * App.Authenticator, unpacks the CDA package and turns each substanceAdministration entry into an
 * Immunisation. The chosen reference is stored in Document, which ListItemButton_Tapped later
 * reads to open the same document. Labels are updated through Device.BeginInvokeOnMainThread
 * because the loading runs on a background task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using MobileHR.Controls;
using MobileHR.Data;
using MobileHR.Data.Cda;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImmunisationsScreen : PatientBaseScreen
    {
        /// <summary>
        /// Reads the immunisations from the record's Australian Immunisation Register document,
        /// and sets Document to that document's reference.
        /// </summary>
        private async Task<List<Immunisation>> LoadImmunisationsDocument()
        {
            // Declared outside Task.Run so the background work can fill it, and an early return or
            // a swallowed exception still yields an empty list rather than null.
            List<Immunisation> tempimmunisations = new List<Immunisation>();

            await Task.Run(async () =>
            {
                // Both entries use the key created, with ge and le prefixes giving lower and upper
                // bounds: 30 years before today and one year after, each formatted yyyy-MM-dd.
                KeyValuePair<string, string>[] searchParams = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("created", "ge" + DateTime.Now.AddYears(-30).ToString("yyyy-MM-dd")),
                    new KeyValuePair<string, string>("created", "le" + DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"))
                };

                // If DocumentTypes is null or has no entry with this code, tempType stays null, no
                // search runs and the method returns an empty list.
                DocumentType tempType = MyHealthRecordApi.DocumentTypes?.FirstOrDefault(i => i.Code == "100.17042");

                List<DocumentReference> foundDocuments = new List<DocumentReference>();

                if (tempType != null)
                {
                    var searchResponse = await App.Authenticator.AuthenticatedTask(async (string accessToken) =>
                    {
                        return await App.DataManager.SearchDocumentList(accessToken, SelectedProfile?.RelatedPerson?.Id, searchParams, tempType);
                    });

                    if (searchResponse.WasSuccess)
                    {
                        // Only DocumentReference entries are kept; a null Data leaves
                        // foundDocuments null, which the next check treats the same as no results.
                        foundDocuments = searchResponse.Data?.EntriesOfType<DocumentReference>()?.ToList();
                    }
                }

                if (foundDocuments == null || !foundDocuments.Any())
                {
                    return;
                }

                try
                {
                    // Document is set before the download, so a failed or throwing download leaves
                    // Document non-null with an empty list, which selects the could-not-retrieve
                    // message below.
                    Document = new DocumentReferenceModel(foundDocuments?.FirstOrDefault());

                    string documentUrl = foundDocuments?.FirstOrDefault()?.GetAttachmentUrlList()?.FirstOrDefault();

                    var documentResponse = await App.Authenticator.AuthenticatedTask(async (string token) =>
                    {
                        return await GetDocument(token, documentUrl);
                    });

                    if (documentResponse.WasSuccess && documentResponse.Data != null)
                    {
                        if (!string.IsNullOrEmpty(App.UserGivenNames) && !string.IsNullOrEmpty(App.CurrentUserProfile?.Name))
                        {
                            // Possessive suffix from the last letter of App.UserGivenNames: a
                            // trailing s in any case gives an empty suffix, so the apostrophe
                            // stands alone; any other letter gives 's.
                            string s = App.UserGivenNames.Substring(App.UserGivenNames.Length - 1, 1).ToLower() == "s" ? "" : "s";

                            string patientDescription = SelectedProfile.Name == App.CurrentUserProfile.Name ? "your" : $"{SelectedProfile?.GivenNames}'{s}";

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                documentSubtitle.Text = $"This document was used to retrieve {patientDescription} immunisations.";
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                documentSubtitle.Text = "This document was used to retrieve this record's immunisations.";
                            });
                        }

                        // Any failure while unpacking or parsing the package lands in the catch
                        // below and leaves the list empty.
                        var document = XDocument.Load(new MemoryStream(DocumentLoader.LoadPackage(documentResponse.Data).CDADocumentRoot.FileContent));

                        XNamespace hl7v3 = "urn:hl7-org:v3";
                        XNamespace ext = "http://ns.electronichealth.net.au/Ci/Cda/Extensions/3.0";

                        // Each substanceAdministration element becomes one Immunisation; a missing
                        // code, ingredient, status or reason element leaves that property null.
                        tempimmunisations = document.Descendants(hl7v3 + "substanceAdministration").Select(sa =>
                        {
                            var imm = new Immunisation();

                            imm.Name = sa.Descendants(hl7v3 + "code").FirstOrDefault()?.Attribute("displayName")?.Value;
                            imm.Code = sa.Descendants(hl7v3 + "code").FirstOrDefault()?.Attribute("code")?.Value;
                            imm.Against = sa.Descendants(ext + "ingredientManufacturedMaterial").FirstOrDefault()?.Descendants(hl7v3 + "originalText").FirstOrDefault()?.Value;

                            string effective = sa.Element(hl7v3 + "effectiveTime")?.Attribute("value")?.Value ?? "";
                            // Only the first eight characters are parsed, so a value like
                            // 20190315103000+1000 becomes 15 March 2019; shorter or unparsable
                            // values leave Date at its default.
                            if (effective.Length >= 8 && DateTime.TryParseExact(effective.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                            {
                                imm.Date = date;
                            }

                            imm.StatusCode = sa.Element(hl7v3 + "statusCode")?.Attribute("code")?.Value;
                            imm.Reason = sa.Descendants(hl7v3 + "entryRelationship").Descendants(hl7v3 + "act").Descendants(hl7v3 + "text").FirstOrDefault()?.Value;

                            return imm;
                        }).ToList();
                    }
                }
                catch
                {
                    // ignored
                }
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs after the background task has finished, so Document and tempimmunisations
                // hold their final values when choosing between the found-but-not-retrieved
                // message and the not-found message.
                noItemsView.Description = Document != null && !tempimmunisations.Any() ? "An Australian Immunisation Register document was found, but we could not retrieve the document from My Health Record. Please try again later." : "We could not find an Australian Immunisation Register (AIR) document. Learn more about how to add or modify an AIR document below.";
            });

            return tempimmunisations;
        }

        /// <summary>
        /// Marks the item as tapped, opens the stored document by its description and first
        /// attachment URL, then holds the tapped state for a further 300 ms before clearing it.
        /// </summary>
        async void ListItemButton_Tapped(object sender, EventArgs e)
        {
            (sender as ListItem).Tapped = true;

            await ShowDocument(Document?.SourceDocument?.GetDescription(), Document?.SourceDocument?.GetAttachmentUrlList()?.FirstOrDefault() ?? "");

            await Task.Delay(300);

            (sender as ListItem).Tapped = false;
        }
    }
}
