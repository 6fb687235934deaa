/*
 * Loads a person's immunisation history for a record list entry and publishes a filtered subset to
 * the entry's properties. The immunisation configuration is requested once per loader instance.
 * The person's documents of one type are then searched, the first match is downloaded and its CDA
 * XML is unpacked, and each substanceAdministration element becomes an Immunisation. Only entries
 * that match an enabled configured condition are kept, newest first. Every write to the entry is
 * posted to the main thread, and when the configuration is enabled the loading flag is set before
 * the search and cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using MobileHR.Data;
using MobileHR.Data.Cda;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using MobileHR.Model;
using Xamarin.Forms;

namespace MobileHR.Helpers
{
    public class ImmunisationLoader
    {
        /// <summary>
        /// Runs the whole load on a background thread. The returned task completes once the final
        /// property writes have been queued to the main thread, not once they have been applied.
        /// </summary>
        public async Task LoadImmunisations(RecordListEntryModel recordListEntry)
        {
            await Task.Run(async () =>
            {
                // Only a caller that finds the field empty starts the configuration request; later
                // calls await the stored task instead of requesting it again.
                if (_currentImmunisationConfigurationTask == null)
                {
                    _currentImmunisationConfigurationTask = Task.Run(async () => await App.DataManager.GetImmunisationConfiguration());
                }

                var configResponse = await _currentImmunisationConfigurationTask;
                if (!configResponse.WasSuccess)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Shows the first issue's friendly text, or a fixed message when there are
                        // no issues. The loading flag is not touched on this path.
                        recordListEntry.ImmunisationsDescription = configResponse.Issues?.FirstOrDefault()?.FriendlyDescription() ?? "There was a problem loading the configuration";
                    });

                    return;
                }

                var config = configResponse.Data;
                // A disabled configuration leaves the entry's properties exactly as they were.
                if (!config.Enabled)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    recordListEntry.IsLoadingImmunisations = true;
                });

                var immunisations = new List<Immunisation>();
                var highlightedImmunisations = new List<Immunisation>();
                // Two created filters limit the search to the window from thirty years before to
                // one year after the current local date, formatted yyyy-MM-dd with ge and le
                // prefixes.
                var searchParams = new KeyValuePair<string, string>[]{
                    new KeyValuePair<string, string>("created", $"ge{(DateTime.Now.AddYears(-30)).ToString("yyyy-MM-dd")}"),
                    new KeyValuePair<string, string>("created", $"le{(DateTime.Now.AddYears(1)).ToString("yyyy-MM-dd")}")
                };
                // Without a matching document type no search is made, the list stays empty, and
                // control goes straight to the final update.
                var tempType = MyHealthRecordApi.DocumentTypes?.FirstOrDefault(i => i.Code == "100.17042");
                var documentList = new List<DocumentReference>();

                if (tempType != null)
                {
                    var response = await App.Authenticator.AuthenticatedTask(async accessToken => await App.DataManager.SearchDocumentList(accessToken, recordListEntry?.RelatedPerson?.Id, searchParams, tempType));
                    if(response.WasSuccess)
                    {
                        // Data or its entries can be null, so documentList may become null here;
                        // the check below handles that case.
                        documentList = response.Data?.EntriesOfType<DocumentReference>()?.ToList();
                    }
                }

                if (documentList != null && documentList.Any())
                {
                    try
                    {
                        var documentReferenceModel = new DocumentReferenceModel(documentList?.FirstOrDefault());
                        // Only the first document reference and its first attachment URL are used.
                        // GetDocument receives the URL-encoded text after the URL's last slash as
                        // the document id.
                        var documentUrl = documentList?.FirstOrDefault()?.GetAttachmentUrlList()?.FirstOrDefault();
                        var immunisationDocumentResponse = await App.Authenticator.AuthenticatedTask(async (token) =>
                      await App.DataManager.GetDocument(token, WebUtility.UrlEncode(documentUrl.Substring(documentUrl.LastIndexOf("/", StringComparison.CurrentCulture) + 1)), recordListEntry.RelatedPerson?.Id));
                        if (immunisationDocumentResponse.WasSuccess && immunisationDocumentResponse.Data != null)
                        {
                            // The package's CDA root file bytes are parsed as XML from memory.
                            using (var stream = new MemoryStream(DocumentLoader.LoadPackage(immunisationDocumentResponse.Data).CDADocumentRoot.FileContent))
                            {
                                var doc = XDocument.Load(stream);
                                XNamespace hl7v3 = "urn:hl7-org:v3";
                                XNamespace ext = "http://ns.electronichealth.net.au/Ci/Cda/Extensions/3.0";

                                // Missing elements or attributes give null fields instead of an
                                // error, because each lookup uses FirstOrDefault with
                                // null-conditional access. Date goes through GetDate.
                                immunisations = doc.Descendants(hl7v3 + "substanceAdministration").Select(a =>
                                new Immunisation()
                                {
                                    Date = GetDate(a.Descendants(hl7v3 + "effectiveTime").FirstOrDefault()?.Attributes("value")?.FirstOrDefault()?.Value),
                                    Name = a.Descendants(hl7v3 + "code").FirstOrDefault()?.Attributes("displayName")?.FirstOrDefault()?.Value,
                                    Code = a.Descendants(hl7v3 + "code").FirstOrDefault()?.Attributes("code")?.FirstOrDefault()?.Value,
                                    Against = a.Descendants(ext + "ingredientManufacturedMaterial").FirstOrDefault()?.Descendants(hl7v3 + "originalText")?.FirstOrDefault()?.Value,
                                    StatusCode = a.Descendants(hl7v3 + "statusCode").FirstOrDefault()?.Attributes("code")?.FirstOrDefault()?.Value,
                                    Reason = a.Descendants(hl7v3 + "entryRelationship")?.Descendants(hl7v3 + "act")?.Descendants(hl7v3 + "text")?.FirstOrDefault()?.Value,
                                }).ToList();
                            }
                        }

                        // An immunisation is kept when any enabled condition equals its Against
                        // text or lists its Name among the vaccine names, compared
                        // case-insensitively. Sorting by Date descending places null dates last.
                        highlightedImmunisations = immunisations.Where(i => config.Conditions.Any(c => c.Enabled && (c.Condition.Equals(i.Against, StringComparison.InvariantCultureIgnoreCase)
                                                                       || c.VaccineNames.Any(vn => vn.Equals(i.Name, StringComparison.InvariantCultureIgnoreCase))))).OrderByDescending(i => i.Date).ToList();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            recordListEntry.Immunisations = highlightedImmunisations;
                            if (highlightedImmunisations.Any())
                            {
                                recordListEntry.ImmunisationsDescription = "Immunisations:";
                            }
                            else
                            {
                                recordListEntry.ImmunisationsDescription = config.NoneMessage;
                            }
                        });
                    }
                    catch (Exception) { }
                }

                // This update runs whether no document was found, the document failed to load, or
                // the try block threw. It clears the loading flag and reassigns the description
                // and list, so the entry ends in a consistent state.
                Device.BeginInvokeOnMainThread(() =>
                {

                    recordListEntry.IsLoadingImmunisations = false;
                    if (highlightedImmunisations.Any())
                    {
                        recordListEntry.ImmunisationsDescription = "Immunisations:";
                    }
                    else
                    {
                        recordListEntry.ImmunisationsDescription = config.NoneMessage;
                    }
                    recordListEntry.Immunisations = highlightedImmunisations;
                });
            });
        }

        /// <summary>
        /// Converts the leading part of a CDA timestamp to a date, trying day, then month, then
        /// year precision. A value in yyyyMMddHHmmss form keeps only its first eight characters. A
        /// six-character yyyyMM value fails the length test for eight and becomes the first day of
        /// that month. Time and zone parts are dropped, and text that fits none of the patterns
        /// returns null.
        /// </summary>
        private DateTime? GetDate(string cdaTimestamp)
        {
            if (string.IsNullOrEmpty(cdaTimestamp))
            {
                return null;
            }

            if (cdaTimestamp.Length >= 8 && DateTime.TryParseExact(cdaTimestamp.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date8))
            {
                return date8;
            }

            if (cdaTimestamp.Length >= 6 && DateTime.TryParseExact(cdaTimestamp.Substring(0, 6), "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date6))
            {
                return date6;
            }

            if (cdaTimestamp.Length >= 4 && DateTime.TryParseExact(cdaTimestamp.Substring(0, 4), "yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date4))
            {
                return date4;
            }

            return null;
        }

        /// <summary>
        /// Holds the shared configuration request for this instance. Once it is set nothing here
        /// resets it, so later loads reuse its result.
        /// </summary>
        private Task<ServiceResponse<ImmunisationConfiguration>> _currentImmunisationConfigurationTask;
    }
}
