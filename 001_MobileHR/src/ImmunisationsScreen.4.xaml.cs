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
        public ImmunisationsScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init clears the previous results first, so calling it again rebuilds the screen from
        /// scratch.
        /// </summary>
        public override async void Init()
        {
            Immunisations = null;
            Years.Clear();

            List<Immunisation> tempimmunisations = new List<Immunisation>();

            await Task.Run(async () =>
            {
                // The search window runs from thirty years ago to one year ahead, using two
                // "created" parameters with the prefixes ge and le.
                KeyValuePair<string, string>[] searchParams = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("created", "ge" + DateTime.Now.AddYears(-30).ToString("yyyy-MM-dd")),
                    new KeyValuePair<string, string>("created", "le" + DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"))
                };

                // The immunisation register document type is looked up by its code. If the types
                // are not loaded or the code is absent, no search is made.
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
                        foundDocuments = searchResponse.Data?.EntriesOfType<DocumentReference>()?.ToList();
                    }
                }

                if (foundDocuments == null || !foundDocuments.Any())
                {
                    return;
                }

                try
                {
                    // Only the first document reference found is used, both for the list and for
                    // the source entry that the user can tap.
                    Document = new DocumentReferenceModel(foundDocuments?.FirstOrDefault());

                    string documentUrl = foundDocuments?.FirstOrDefault()?.GetAttachmentUrlList()?.FirstOrDefault();

                    var documentResponse = await App.Authenticator.AuthenticatedTask(async (string token) =>
                    {
                        return await App.DataManager.GetDocument(token, documentUrl);
                    });

                    if (documentResponse.WasSuccess && documentResponse.Data != null)
                    {
                        if (!string.IsNullOrEmpty(App.UserGivenNames) && !string.IsNullOrEmpty(App.CurrentUserProfile?.Name))
                        {
                            // This adds "s" after the apostrophe unless the user's given names end
                            // in "s". For example, "Ann" becomes "Ann's" and "James" becomes
                            // "James'". Note that it tests App.UserGivenNames, but the text uses
                            // SelectedProfile.GivenNames.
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

                        // This unpacks the downloaded package and parses only its root CDA XML
                        // file. Any failure in loading or parsing is swallowed by the catch below.
                        var document = XDocument.Load(new MemoryStream(DocumentLoader.LoadPackage(documentResponse.Data).CDADocumentRoot.FileContent));

                        XNamespace hl7v3 = "urn:hl7-org:v3";
                        XNamespace ext = "http://ns.electronichealth.net.au/Ci/Cda/Extensions/3.0";

                        // Each substanceAdministration element becomes one entry. A missing child
                        // element leaves the matching field null, because the lookups use
                        // null-conditional access.
                        tempimmunisations = document.Descendants(hl7v3 + "substanceAdministration").Select(sa =>
                        {
                            var imm = new Immunisation();

                            var material = sa.Descendants(hl7v3 + "manufacturedMaterial").FirstOrDefault();
                            string lotnum = material?.Element(hl7v3 + "lotNumberText")?.Value ?? "";
                            // A missing or empty lot number is shown as "Unknown Number" and is
                            // never left blank.
                            imm.VaccineBatchNumber = lotnum != "" ? lotnum : "Unknown Number";
                            imm.TargetDisease = material?.Element(hl7v3 + "code")?.Attribute("displayName")?.Value;
                            imm.Description = imm.TargetDisease;

                            string effective = sa.Element(hl7v3 + "effectiveTime")?.Attribute("value")?.Value ?? "";
                            // Only the first eight characters are parsed, so a value such as
                            // "20190315103000+1000" gives 15 March 2019. Values that are shorter
                            // or invalid leave Date unset.
                            if (effective.Length >= 8 && DateTime.TryParseExact(effective.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                            {
                                imm.Date = date;
                            }

                            // The status is compared without regard to case. Any value other than
                            // ACTIVE or COMPLETED leaves the default Status unchanged.
                            string status = sa.Element(hl7v3 + "statusCode")?.Attribute("code")?.Value?.ToUpper();
                            if (status == "ACTIVE")
                            {
                                imm.Status = Immunisation.ImmunisationStatus.Active;
                            }
                            if (status == "COMPLETED")
                            {
                                imm.Status = Immunisation.ImmunisationStatus.Completed;
                            }

                            var entity = sa.Descendants(hl7v3 + "assignedEntity").FirstOrDefault();
                            imm.Administrator = entity?.Element(hl7v3 + "assignedPerson")?.Element(hl7v3 + "name")?.Value;
                            imm.AdministratingOrganisation = entity?.Element(hl7v3 + "representedOrganization")?.Element(hl7v3 + "name")?.Value;

                            return imm;
                        }).ToList();
                    }

                    // Immunisations stays null when no document was found, because of the early
                    // return above. It also stays null when anything in this block throws. The
                    // later grouping step and the message both allow for that null.
                    Immunisations = tempimmunisations?.OrderByDescending(i => i.Date)?.Select(i => new GeneralListEntryModel(i))?.ToList();
                }
                catch
                {
                    // ignored
                }
            });

            await Task.Run(() =>
            {
                // Immunisations dated in the current year are left out of the year groups, and so
                // are entries with no parsed date. The Year comparison is lifted to null, so it is
                // false in both cases.
                var temp = Immunisations?.Where(i => (i.SourceItem as Immunisation)?.Date.Value.Year < DateTime.Now.Year)?.ToList();
                var tempImmsList = temp?.GroupBy(imm => (imm.SourceItem as Immunisation)?.Date.Value.Year.ToString() ?? "Unknown Year")?.ToDictionary(d => d.Key, d => d.ToList());

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The year keys are strings, so they sort as text. This matches numeric order
                    // for four-digit years.
                    foreach (var year in tempImmsList?.Keys?.OrderByDescending(i => i) ?? Enumerable.Empty<string>())
                    {
                        Years.Add(new KeyValuePair<string, List<GeneralListEntryModel>>(year, tempImmsList[year]));
                    }
                });
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                // This message depends on whether a document reference was found. If one was found
                // but produced no entries, the message says retrieval failed. If none was found,
                // the message explains how to add an AIR document.
                noItemsView.Description = Document != null && !(Immunisations?.Any() ?? false) ? "An Australian Immunisation Register document was found, but we could not retrieve the document from My Health Record. Please try again later." : "We could not find an Australian Immunisation Register (AIR) document. Learn more about how to add or modify an AIR document below.";
            });
        }

        async void ListItemButton_Tapped(object sender, EventArgs e)
        {
            (sender as ListItem).Tapped = true;

            await ShowDocument(Document?.SourceDocument?.GetDescription(), Document?.SourceDocument?.GetAttachmentUrlList()?.FirstOrDefault() ?? "");

            // The tapped highlight is kept briefly after the document view returns, and then
            // cleared.
            await Task.Delay(300);

            (sender as ListItem).Tapped = false;
        }
    }
}
