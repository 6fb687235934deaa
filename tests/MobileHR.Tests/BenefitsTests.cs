/*
 * Drives the app through PhoneTest command scripts and checks the text it shows for Medicare
 * benefits, the organ donor register, and each category's item list and item details. Most tests
 * are theories that run once with demo false and once with demo true. The flag goes to Record,
 * whose commands open a record, and each test appends its own steps to those. Each assertion reads
 * the text After gives for one command of the script, so it is tied to one step. The test that
 * needs changed data works on a copy made by CopyServerData and deletes it in finally.
 */
using System.IO;
using System.Linq;
using Xunit;
using static MobileHR.Tests.DocumentTests;
using static MobileHR.Tests.NewsAndErrorTests;

namespace MobileHR.Tests
{
    /// <summary>Medicare benefits, organ donor status, and the item list and item details of each category screen.</summary>
    public class BenefitsTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MedicareBenefitsGroupByPractitionerPeriodAndYearAndAnUndatedItemIsListedUnderItsYearRow(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // DataDay is called only in the non-demo run, and only that run asserts the
                // relative headings such as 3 Weeks Ago and Last Month, which depend on what the
                // app takes as today.
                if (!demo)
                    DataDay(phone);
                phone.Run(Record(demo).Concat(new[] { "tap Medicare Benefits", "tap Unavailable Date", "tap Pre-anaesthesia consultation" }).ToArray());

                var benefits = After(phone, "tap Medicare Benefits");
                // The practitioner counts, 1 + 3 + 4 + 2, give ten benefits in all. The names come
                // in order of their full display text (Helen, Omar, Priya, Wei), not of surname.
                Assert.Contains("Practitioners\nDr Helen Brooks\n1\nDr Omar Haddad\n3\nDr Priya Natarajan\n4\nDr Wei Chen\n2\n", benefits);
                // The three dated rows here plus the year rows (Unavailable Date 1, 2025 1, 2024
                // 3, 2023 1, 2022 1, so seven) also make ten, which matches the practitioner
                // total.
                if (!demo)
                    Assert.Contains("3 Weeks Ago\n[AllBenefitsIcon]\nProfessional attendance by a general practitioner, Level B\n20/11/2026\nMedicare/DVA Funded Service\nBy Dr Priya Natarajan\n" +
                        "Last Month\n[AllBenefitsIcon]\nQuantitation of serum lipids and glucose\n28/10/2026\nMedicare/DVA Funded Service\nBy Dr Wei Chen\n" +
                        "This Year\n[AllBenefitsIcon]\nProfessional attendance by a general practitioner, Level B\n03/06/2026\nMedicare/DVA Funded Service\nBy Dr Priya Natarajan\n" +
                        "Unavailable Date\n1\n2025\n1\n2024\n3\n2023\n1\n2022\n1", benefits);

                // The one benefit with a service period instead of a date.
                Assert.Contains("Unknown Year\n[AllBenefitsIcon]\nPre-anaesthesia consultation\nMedicare/DVA Funded Service\nBy Dr Helen Brooks", After(phone, "tap Unavailable Date"));
                // Both this check and the next read the output of the same tap: the details screen
                // title, then its fields with the date shown as Unavailable.
                Assert.Contains("== ItemDetailsScreen: Medicare Benefit ==", After(phone, "tap Pre-anaesthesia consultation"));
                Assert.Contains("Date\nUnavailable\nPractitioner\nDr Helen Brooks\nDescription\nPre-anaesthesia consultation", After(phone, "tap Pre-anaesthesia consultation"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OrganDonorStatusComesFromTheRegisterDocumentAndARecordWithoutOneHasNone(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // After the statement opens, the three backs leave the document, the donor screen
                // and the dashboard so that Riley's record can be chosen, and the two waits let it
                // load before its register screen is opened.
                phone.Run(Record(demo).Concat(new[] { "tap Organ Donor Register", "screen", "tap Australian Organ Donor Register", "wait 2", "back", "back", "back",
                    "tap Riley James Taylor", "wait 5", "wait 5", "tap Organ Donor Register" }).ToArray());

                // The output of the screen step must hold the source document, the register status
                // and every organ with its Yes or No, in this order.
                Assert.Contains("Source Document\nThis document was used to retrieve your organ donation register details.\n[AllDocsIcon]\nAustralian Organ Donor Register\n14/02/2024\n" +
                    "Australian Organ Donor Register\nBy Australian Organ Donor Register\nRegister Status\nYou have registered the decision to donate select organs and/or tissue.\n" +
                    "Donation Details\nBone Tissue\nYes\nEye Tissue\nYes\nHeart\nYes\nHeart Valves\nYes\nKidneys\nYes\nLiver\nYes\nLungs\nNo\nPancreas\nYes\nSkin Tissue\nYes",
                    After(phone, "screen"));
                // The statement opens as cache/document.html in the phone's data folder, with the
                // statement's name as its title.
                Assert.Contains("web: file://" + phone.Data + "/cache/document.html \"Australian Organ Donor Register Statement\"", After(phone, "wait 2"));
                // Riley's record has no register document in the default data, so his screen must
                // report that no details were found.
                Assert.Contains("== OrganDonorScreen: Organ Donor Register ==\n[Settings]\nRT\nRiley James Taylor\nNo Organ Donation Details Found", After(phone, "tap Organ Donor Register"));
            }
        }

        [Fact]
        public void AnotherPersonsDecisionNotToDonateNamesTheirOrgans()
        {
            var data = CopyServerData();
            // Riley's register document: Samantha's, with the decision not to donate (her lungs stay marked false).
            string Riley(string path) => Path.Combine(data, "DemoData", "7000000002", path);
            var list = "DocumentLists/100.16671^^1.2.36.1.2001.1006.1.220.4.json";
            var document = "Documents/DOC-5007/CDA_ROOT.XML";
            // Samantha's document list is copied into Riley's folder with every 7000000001
            // rewritten to 7000000002, so its entries name his record rather than hers.
            File.WriteAllText(Riley(list), File.ReadAllText(Path.Combine(data, "DemoData", "7000000001", list)).Replace("7000000001", "7000000002"));
            // WriteAllText does not create folders, so Riley's DOC-5007 folder is made first; this
            // does nothing if the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(Riley(document)));
            // The search text includes the CDA's exact line break and indentation, so it must
            // match the source file character for character. If it did not, Replace would leave
            // the decision true and the final assertion would fail.
            File.WriteAllText(Riley(document), File.ReadAllText(Path.Combine(data, "DemoData", "7000000001", document))
                .Replace("\"Organ Donation Decision\"/>\n                  <value xsi:type=\"BL\" value=\"true\"", "\"Organ Donation Decision\"/>\n                  <value xsi:type=\"BL\" value=\"false\""));
            try
            {
                // The phone runs against the edited copy, so the default data the other tests use
                // is left as it was.
                using (var phone = new PhoneTest(data))
                {
                    var organs = phone.Run(PhoneTest.Onboarding().Concat(new[] { "tap Riley James Taylor", "wait 2", "tap Organ Donor Register" }).ToArray());
                    // With the decision false, the status sentence names Riley and speaks of not
                    // donating, instead of the first-person wording of the default data.
                    Assert.Contains("Register Status\nRiley James has registered the decision to not donate his organs and/or tissue.\n", organs);
                }
            }
            finally
            {
                // The copy is deleted even when an assertion fails.
                Directory.Delete(data, true);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EachCategoryScreenListsItemsAndOpensTheirDetails(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // Each group opens a category, one list in it and one item, then backs out three
                // times to the dashboard so the next tap finds the next category. The Documents
                // group ends with wait 2 instead of backs, and the last assertion reads that step.
                phone.Run(Record(demo).Concat(new[] {
                    "tap Allergies", "tap Personal Health Summary Allergies", "tap Peanut", "back", "back", "back",
                    "tap Medications", "tap Prescriptions/Dispenses", "tap Atorvastatin (3 of 5)", "back", "back", "back",
                    "tap Immunisations", "tap Cancelled Immunisations", "tap Comirnaty", "back", "back", "back",
                    "tap Medicare Benefits", "tap Dr Omar Haddad", "tap Twelve-lead electrocardiography", "back", "back", "back",
                    "tap Documents", "tap Coastal Pathology", "tap Full blood count", "wait 2" }).ToArray());

                var allergies = After(phone, "tap Personal Health Summary Allergies");
                Assert.Contains("== ItemListScreen: PHS Allergies ==", allergies);
                Assert.Contains("Cat dander\n02/11/2026\nPHS Allergy", allergies);
                // Penicillin must be missing, so the PHS list shows only the items of the list
                // that was tapped, not every allergy of the record.
                Assert.DoesNotContain("Penicillin", allergies);
                Assert.Contains("== ItemDetailsScreen: Allergy ==\nST\nMs Samantha Jane Taylor\nPeanut\nAllergy\nReactions\nAnaphylaxis Swelling of the throat", After(phone, "tap Peanut"));

                var prescriptions = After(phone, "tap Prescriptions/Dispenses");
                Assert.Contains("== ItemListScreen: Prescriptions/Dispenses ==", prescriptions);
                Assert.Contains("Salbutamol", prescriptions);
                // No PBS Item row may appear among the prescriptions and dispenses.
                Assert.DoesNotContain("PBS Item\n", prescriptions);
                var prescription = After(phone, "tap Atorvastatin (3 of 5)");
                Assert.Contains("== ItemDetailsScreen: Prescription/Dispenses ==", prescription);
                // The details list each dispense entry; here the entry Repeat 2 was supplied on
                // 12/11/2026.
                Assert.Contains("Dispense Entries\nRepeat\nRepeat 2\nSupplied Date\n12/11/2026", prescription);

                var cancelled = After(phone, "tap Cancelled Immunisations");
                Assert.Contains("== ItemListScreen: Cancelled Immunisations ==", cancelled);
                Assert.Contains("Comirnaty\n10/03/2023\nCancelled Immunisation", cancelled);
                Assert.DoesNotContain("Fluad Quad", cancelled);
                Assert.Contains("Cancelled\nVaccination Date\n10/03/2023\nVaccinates Against\nCOVID-19", After(phone, "tap Comirnaty"));

                var practitioner = After(phone, "tap Dr Omar Haddad");
                // The practitioner's list is headed by its filter and holds only that
                // practitioner's items, which is why another practitioner's name must be absent.
                Assert.Contains("Showing all items uploaded by 'Dr Omar Haddad'", practitioner);
                Assert.Contains("Specialist, subsequent attendance\n20/10/2024", practitioner);
                Assert.DoesNotContain("Dr Priya Natarajan", practitioner);
                Assert.Contains("Date\n15/09/2024\nPractitioner\nDr Omar Haddad\nDescription\nTwelve-lead electrocardiography", After(phone, "tap Twelve-lead electrocardiography"));

                // The organisation's list mixes items from different years, here 2026 and 2023.
                var organisation = After(phone, "tap Coastal Pathology");
                Assert.Contains("Lipid studies\n28/10/2026\nPathology Report", organisation);
                Assert.Contains("Full blood count\n10/02/2023\nPathology Report", organisation);
                // A document in a list opens in the document viewer rather than in item details.
                Assert.Contains("== ShowDocumentScreen: Full blood count ==", After(phone, "wait 2"));
            }
        }
    }
}
