using System;
using System.IO;
using System.Linq;
using Xunit;
using static MobileHR.Tests.NewsAndErrorTests;

namespace MobileHR.Tests
{
    /// <summary>Documents: the grouped list, ShowDocumentScreen (HTML, attachments, choice of file) and printing.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// First-run onboarding in the demo environment (PIN 84848484 answered "Yes", the demo
        /// sign-in), then the first record's dashboard once the demo files have loaded (each
        /// `wait` runs at most 5 s of real time, and the demo API pauses 0.8 s per file).
        /// </summary>
        internal static string[] DemoRecord() =>
            PhoneTest.DemoOnboarding().Concat(new[] { "tap Ms Samantha Jane Taylor", "wait 5", "wait 5" }).ToArray();

        /// <summary>Production onboarding, then the first record's dashboard.</summary>
        internal static string[] Record(bool demo) => demo ? DemoRecord() : PhoneTest.Onboarding().Concat(new[] { "tap Ms Samantha Jane Taylor", "wait 2" }).ToArray();

        /// <summary>
        /// Puts the phone's calendar on 15 December 2026, the day the server's data is dated
        /// against (its clock keeps the time of day), so the period sections are fixed.
        /// </summary>
        internal static void DataDay(PhoneTest phone) =>
            File.WriteAllText(Path.Combine(phone.Data, "clock"), (new DateTime(2026, 12, 15) - DateTime.Today).TotalSeconds.ToString("+0;-0") + "s");

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DocumentsGroupAndOneOpensWithItsAttachmentSwitchesAndPrints(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                if (!demo)
                    DataDay(phone);
                phone.Run(Record(demo).Concat(new[] { "tap Documents", "tap 2025", "tap Discharge Summary", "wait 2", "tap Attachment (1 of 1)", "answer Document Overview", "tap Print" }).ToArray());

                var documents = After(phone, "tap Documents");
                Assert.Contains("Categories\nShow All\nAustralian Immunisation Register\n1\nAustralian Organ Donor Register\n1\nDischarge Summary\n1\nPathology Report\n2\nShared Health Summary\n1\nSpecialist Letter\n1\n", documents);
                Assert.Contains("Organisations\nAustralian Immunisation Register\n1\nAustralian Organ Donor Register\n1\nCoastal Pathology\n2\nEastside Heart Clinic\n1\nHarbour Street Medical Centre\n1\nRiverside Public Hospital\n1\n", documents);
                Assert.Contains("\n2026\n3\n2025\n1\n2024\n2\n2023\n1", documents);
                if (!demo)
                    Assert.Contains("Last Week\n[AllDocsIcon]\nAustralian Immunisation Register\n01/12/2026\nAustralian Immunisation Register\nBy Australian Immunisation Register\n" +
                        "3 Weeks Ago\n[AllDocsIcon]\nShared Health Summary\n20/11/2026\nShared Health Summary\nBy Dr Priya Natarajan [Harbour Street Medical Centre]\n" +
                        "Last Month\n[AllDocsIcon]\nLipid studies\n28/10/2026\nPathology Report\nBy Dr Wei Chen [Coastal Pathology]\n2026", documents);
                Assert.Contains("== ItemListScreen: 2025 ==", After(phone, "tap 2025"));

                // The package's attachment is shown first; the switcher lists the overview the stylesheet made from the CDA root.
                Assert.Contains("== ShowDocumentScreen: Discharge Summary ==\n[Print]\nAttachment (1 of 1)\n[ArrowDown]\nweb: file://" + phone.Data + "/cache/discharge-instructions.html \"Discharge instructions\"", After(phone, "wait 2"));
                Assert.Contains("ALERT Switch Document: [Document Overview] [Attachment (1 of 1)] [Cancel]", After(phone, "tap Attachment (1 of 1)"));
                Assert.Contains("Document Overview\n[ArrowDown]\nweb: file://" + phone.Data + "/cache/document.html \"Discharge Summary\"", After(phone, "answer Document Overview"));

                Assert.Contains("log: printed 'Clinical Documents' (Discharge Summary.html", After(phone, "tap Print"));
                var printed = File.ReadAllText(Directory.GetFiles(Path.Combine(phone.Data, "Prints")).Single());
                Assert.Contains("<h1>Discharge Summary</h1>", printed);
                Assert.Contains("Admitted 1 June 2025 for elective knee arthroscopy (left).", printed);
            }
        }

        /// <summary>
        /// The demo's list files reach the app unfiltered, so one document can lack its type's name,
        /// its organisation, its date and its class coding: each group that collects it lists it,
        /// and Show All opens and filters past it.
        /// </summary>
        [Fact]
        public void ADocumentWithoutTypeNameOrganisationDateOrClassCodingOpensFromItsGroupsAndTheCategoriesList()
        {
            var data = CopyServerData();
            var types = Path.Combine(data, "content", "DocumentTypesSVT.json");
            File.WriteAllText(types, File.ReadAllText(types).Replace("\"Description\": \"Specialist Letter\"", "\"Description\": \"\""));
            var list = Path.Combine(data, "DemoData", "7000000001", "DocumentLists", "51852-2^^2.16.840.1.113883.6.1.json");
            File.WriteAllText(list, File.ReadAllText(list).Replace(", {\"resourceType\": \"Organization\", \"id\": \"organisation\", \"name\": \"Eastside Heart Clinic\"}", "")
                .Replace("\"class\": {\"coding\": [{\"system\": \"2.16.840.1.113883.6.1\", \"code\": \"51852-2\", \"display\": \"Specialist Letter\"}]}", "\"class\": {\"coding\": []}")
                .Replace("\"created\": \"2024-09-15T11:00:00\", ", ""));
            try
            {
                using (var phone = new PhoneTest(data))
                {
                    phone.Run(DemoRecord().Concat(new[] { "tap Documents", "tap Unknown type", "back", "tap Unknown organisation", "back", "tap Unavailable Date", "back", "tap Show All", "tap Pathology Report" }).ToArray());

                    // The groups that collect what has no name or date list the document they count.
                    foreach (var group in new[] { "Unknown type", "Unknown organisation", "Unavailable Date" })
                        Assert.Contains("Cardiology consultation", After(phone, "tap " + group));
                    Assert.Contains("== ItemListScreen: Pathology Report ==", After(phone, "tap Pathology Report"));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void ShowDocumentOpensOnTheOverviewWithoutAttachmentsOrForAViewTitleAndInTheDarkThemeOnItsDarkPage()
        {
            var data = CopyServerData();
            var list = Path.Combine(data, "DemoData", "7000000001", "DocumentLists", "18842-5^^2.16.840.1.113883.6.1.json");
            File.WriteAllText(list, File.ReadAllText(list).Replace("\"description\": \"Discharge Summary\"", "\"description\": \"Discharge Summary Overview\""));
            try
            {
                using (var phone = new PhoneTest(data))
                {
                    phone.Run(PhoneTest.Onboarding().Concat(new[] { "theme dark", "tap Ms Samantha Jane Taylor", "tap Documents", "tap Shared Health Summary", "tap Shared Health Summary", "wait 1",
                        "back", "back", "tap 2025", "tap Discharge Summary Overview", "wait 2" }).ToArray());

                    var single = After(phone, "wait 1");
                    Assert.Contains("== ShowDocumentScreen: Shared Health Summary ==\n[Print]\nweb: file://" + phone.Data + "/cache/documentdark.html \"Shared Health Summary\"", single);
                    Assert.DoesNotContain("Attachment", single);

                    Assert.Contains("== ShowDocumentScreen: Discharge Summary Overview ==\n[Print]\nDocument Overview\n[ArrowDown]\nweb: file://" + phone.Data + "/cache/documentdark.html \"Discharge Summary\"", After(phone, "wait 2"));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
