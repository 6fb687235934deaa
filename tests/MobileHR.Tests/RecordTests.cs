/*
 * Runs each record screen end to end on a simulated phone against the server data. Most tests run
 * twice, once through the production path and once through the demo path. Commands builds the
 * command list from the matching onboarding plus the test's own steps. After and HeadingOf then
 * cut the output into one command's block and find which heading an item sits under. Tests that
 * need other data copy the data folder with CopyData, rewrite files in the own record's folder
 * through SelfFile, and delete the copy at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MobileHR.Tests
{
    /// <summary>
    /// The record list, the dashboard and the allergy, medication and immunisation screens, on the
    /// phone with the server, in the production environment (FHIR API) and the demo one (demo files).
    /// </summary>
    public class RecordTests
    {
        /// <summary>
        /// The display name of the signed-in person's own record; tapping it opens that record.
        /// </summary>
        const string Self = "Ms Samantha Jane Taylor";

        /// <summary>
        /// The period headings the list screens print. HeadingOf treats these, and any four-digit
        /// year, as headings.
        /// </summary>
        static readonly string[] Periods = { "Future", "Today", "Yesterday", "This Week", "Last Week", "2 Weeks Ago", "3 Weeks Ago", "Last Month", "This Year" };

        /// <summary>First run up to the records list: production (PIN 135792) or demo (PIN 84848484, "Yes", the demo sign-in).</summary>
        static IEnumerable<string> Onboarding(bool demo) => (demo ? PhoneTest.DemoOnboarding() : PhoneTest.Onboarding()).Append("wait 2");

        /// <summary>Lets a record's content load (the demo files come slower).</summary>
        static string Loaded(bool demo) => demo ? "wait 5" : "wait 2";

        /// <summary>
        /// Every test starts with a fresh onboarding, so its steps always begin on the records
        /// list, after the closing "wait 2".
        /// </summary>
        static string[] Commands(bool demo, params string[] steps) => Onboarding(demo).Concat(steps).ToArray();

        /// <summary>What the phone printed after the n-th typed command equal to command (its log lines and screen).</summary>
        static string After(string output, string command, int nth = 1)
        {
            // Carriage returns are dropped and the text is split at each new prompt. The piece
            // before the first "\n> " is discarded, and each block keeps its command line but not
            // the "> ". Example: "> a\nX\n> b\nY\n> b\nZ" with command "b" and nth 2 gives "b\nZ".
            var blocks = output.Replace("\r", "").Split("\n> ").Skip(1).Where(b => b.StartsWith(command + "\n")).ToList();
            // nth counts from 1 among the blocks whose command matches exactly.
            Assert.True(blocks.Count >= nth, $"'{command}' #{nth} not found");
            return blocks[nth - 1];
        }

        /// <summary>The period or year heading printed nearest above the first line equal to item.</summary>
        static string HeadingOf(string screen, string item)
        {
            var lines = screen.Split('\n').ToList();
            // IndexOf finds only the first line equal to the item, so a later duplicate is never
            // looked up.
            var index = lines.IndexOf(item);
            Assert.True(index >= 0, $"'{item}' not on the screen");
            // Walks upward from the item to the nearest heading, and gives null if none comes
            // before it. Example: the lines "2023", "[AllMedsIcon]", "Salbutamol (2 of 1)" give
            // "2023" for the last one.
            return lines.Take(index).Reverse().FirstOrDefault(l => Periods.Contains(l) || Regex.IsMatch(l, "^[0-9]{4}$"));
        }

        /// <summary>A copy of the server's data to change for one test.</summary>
        static string CopyData()
        {
            // Each call makes a new temp folder that the test may edit freely. The caller deletes
            // it.
            var target = Directory.CreateTempSubdirectory("serverdata").FullName;
            var source = Path.Combine(AppContext.BaseDirectory, "Data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return target;
        }

        /// <summary>
        /// The own record's files live under DemoData, in a folder named by the same patient id
        /// that the statements below reference.
        /// </summary>
        static string SelfFile(string data, string name) => Path.Combine(data, "DemoData", "7000000001", name);

        /// <summary>
        /// Builds one bundle entry. The id is the name with spaces turned into hyphens ("Taken
        /// today" becomes "Taken-today"), and only the day is kept, as yyyy-MM-dd.
        /// </summary>
        static string Statement(string name, DateTime date) =>
            "{\"resource\": {\"resourceType\": \"MedicationStatement\", \"id\": \"" + name.Replace(' ', '-') + "\", \"patient\": {\"reference\": \"Patient/7000000001\"}, \"informationSource\": {\"reference\": \"Patient/7000000001\"}, " +
            "\"medicationCodeableConcept\": {\"text\": \"" + name + "\"}, \"dateAsserted\": \"" + date.ToString("yyyy-MM-dd") + "\", \"status\": \"active\"}}";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RecordListShowsRecordsWithHighlightedImmunisationsNewsAndArticles(bool demo)
        {
            var data = CopyData();
            var now = DateTime.Now;
            // Each message runs from start to end, with EventDate set to the start day.
            string Message(int id, string title, DateTime start, DateTime end) =>
                $"{{\"ID\": {id}, \"Title\": \"{title}\", \"Message\": \"Text {id}\", \"EventDate\": \"{start:yyyy-MM-dd}\", \"URL\": \"https://example.org/{id}\", \"Emoji\": \":sunny:\", \"StartDate\": \"{start:s}\", \"EndDate\": \"{end:s}\"}}";
            // Of the four messages, only 2 and 3 run today: 1 ended yesterday and 4 starts
            // tomorrow. The home page must list 3 first because it started later.
            File.WriteAllText(Path.Combine(data, "content", "StaticMessagesToUsers.json"), "[" + string.Join(",",
                Message(1, "Ended message", now.AddDays(-20), now.AddDays(-1)),
                Message(2, "Older message", now.AddDays(-10), now.AddDays(10)),
                Message(3, "Newer message", now.AddDays(-5), now.AddDays(5)),
                Message(4, "Coming message", now.AddDays(1), now.AddDays(20))) + "]");

            using (var phone = new PhoneTest(data))
            {
                var dashboard = phone.Run(Commands(demo, "tap " + Self));
                // The home page block follows the "wait 2" that ends onboarding. The test takes
                // the first one in production and the second in demo.
                var home = After(phone.Output, "wait 2", demo ? 2 : 1);

                // Each record with the immunisations of the enabled conditions (not Boostrix, nor
                // Riley's measles vaccine Priorix, whose condition is disabled), from its AIR document.
                Assert.Contains("ST\n" + Self + "\nYour Record\n[ArrowDown]\nImmunisations:\nInfluenza (Fluad Quad): 15/04/2026\nInfluenza (Vaxigrip Tetra): 22/04/2025\n" +
                    "Influenza (Afluria Quad): 02/05/2024\nCOVID-19 (Comirnaty): 08/11/2023\nCOVID-19 (Comirnaty): 10/03/2023\n" +
                    "RT\nRiley James Taylor\nParental Responsibility\n[ArrowDown]\nImmunisations:\nInfluenza (Vaxigrip Tetra): 01/05/2026\nNews and Events", home);
                Assert.DoesNotContain("Boostrix", home);
                Assert.DoesNotContain("Priorix", home);
                // Only the messages running now, newest first; the first two articles of the feed.
                Assert.Matches("News and Events\n:sunny:\nNewer message\n.*\nText 3\nLearn More\n:sunny:\nOlder message\n.*\nText 2\nLearn More\nLatest Articles\nShow More\n" +
                    "\\[https://blog.content.example/images/holiday.png\\]\n(New\n)?Five things to check in your record before the holidays\n.*\n.*\n\\[https://blog.content.example/images/pathology.png\\]\n(New\n)?Pathology results now appear sooner\n", home);
                Assert.DoesNotContain("Ended message", home);
                Assert.DoesNotContain("Coming message", home);
                Assert.DoesNotContain("Flu vaccines for the whole family", home);

                Assert.StartsWith("== RecordDashboardScreen: Record Overview ==", dashboard);
                Assert.Contains("ST\n" + Self + "\nYour Record\n", dashboard);
            }
            Directory.Delete(data, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DashboardShowsPersonalDetailsAndCategoriesAndOpensPersonalDetails(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // Born switches the date format, IHI copies the number, pull refreshes, and
                // Personal Details opens the summary screen.
                var summary = phone.Run(Commands(demo, "tap " + Self, Loaded(demo), "tap Born", "tap IHI", "pull", Loaded(demo), "tap Personal Details"));

                // In production Loaded is also "wait 2", so the first such block is onboarding's
                // and the dashboard is the second. In demo, "wait 5" first occurs after the tap.
                var dashboard = After(phone.Output, Loaded(demo), demo ? 1 : 2);
                Assert.Contains("Gender\nFemale\nBorn\n12 March 1984\nAge\n", dashboard);
                Assert.Contains("IHI\n8003 6088 3335 7361\nPersonal Details\nHealth Categories\n[AllAllergiesIcon.png]\nAllergies\n[AllDocsIcon.png]\nDocuments\n", dashboard);
                Assert.Contains("\n[AllImmIcon.png]\nImmunisations\n[AllBenefitsIcon.png]\nMedicare Benefits\n[AllMedsIcon.png]\nMedications\n[OrganDonorIcon.png]\nOrgan Donor Register", dashboard);
                // After tapping Born, the birth date shows in short numeric form.
                Assert.Contains("Born\n12/03/1984\nAge\n", After(phone.Output, "tap Born"));
                // The IHI goes to the clipboard with its spaces kept.
                Assert.Contains("log: clipboard set: 8003 6088 3335 7361\n", After(phone.Output, "tap IHI"));
                // A refresh reloads every category, as slowly as the first load.
                Assert.Contains("\n[AllImmIcon.png]\nImmunisations\n[AllBenefitsIcon.png]\nMedicare Benefits\n[AllMedsIcon.png]\nMedications\n[OrganDonorIcon.png]\nOrgan Donor Register", After(phone.Output, Loaded(demo), demo ? 2 : 3));

                Assert.StartsWith("== SummaryScreen: Personal Details ==", summary);
                Assert.Contains(Self + "\nDate of Birth\n12 March 1984 (", summary);
                Assert.Contains("Gender\nFemale\nIHI\n8003 6088 3335 7361", summary);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AllergiesShowPersonalAndSharedHealthSummaryAllergies(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // "back" returns to the allergy screen, so the shared list is opened from the same
                // categories.
                var shared = phone.Run(Commands(demo, "tap " + Self, Loaded(demo), "tap Allergies", "tap Personal Health Summary Allergies", "back", "tap Shared Health Summary Allergies"));

                // Each category shows its count. All Allergies lists both kinds in substance-name
                // order (Cat dander, Latex, Peanut, Penicillin), not in date order.
                Assert.Contains("Categories\nPersonal Health Summary Allergies\n2\nShared Health Summary Allergies\n2\nAll Allergies\n" +
                    "[AllAllergiesIcon]\nCat dander\n02/11/2026\nPHS Allergy\nReactions: Sneezing, Itchy eyes\n[AllAllergiesIcon]\nLatex\n19/05/2022\nSHS Allergy\nReaction: Contact dermatitis\n" +
                    "[AllAllergiesIcon]\nPeanut\n02/03/2024\nPHS Allergy\nReactions: Anaphylaxis, Swelling of the throat\n[AllAllergiesIcon]\nPenicillin\n11/03/2025\nSHS Allergy\nReaction: Urticaria", After(phone.Output, "tap Allergies"));

                var personal = After(phone.Output, "tap Personal Health Summary Allergies");
                Assert.Contains("== ItemListScreen: PHS Allergies ==", personal);
                Assert.Contains("Cat dander\n", personal);
                Assert.Contains("Peanut\n", personal);
                Assert.DoesNotContain("Latex", personal);
                Assert.DoesNotContain("Penicillin", personal);

                Assert.StartsWith("== ItemListScreen: SHS Allergies ==", shared);
                // A single-category list groups its items under year headings, newest year first.
                Assert.Contains("2025\n[AllAllergiesIcon]\nPenicillin\n11/03/2025\nSHS Allergy\nReaction: Urticaria\n2022\n[AllAllergiesIcon]\nLatex\n", shared);
                Assert.DoesNotContain("Peanut", shared);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MedicationsShowStatementsPrescriptionsWithDispensesAndPbsItems(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // "Atorvastatin (3 of 5)" is the full label of the prescription row that is tapped
                // to open its details.
                var details = phone.Run(Commands(demo, "tap " + Self, Loaded(demo), "tap Medications", "tap Prescriptions/Dispenses", "back", "tap Pharmaceutical Benefit Scheme (PBS) Items", "back", "tap Atorvastatin (3 of 5)"));

                var medications = After(phone.Output, "tap Medications");
                // The counts per category: 3 personal, 3 prescriptions and 6 PBS items.
                Assert.Contains("Categories\nPersonal Health Summary Medications\n3\nPrescriptions/Dispenses\n3\nPharmaceutical Benefit Scheme (PBS) Items\n6\n", medications);
                // The combined list groups by year, and each item sits under the year of its own
                // date.
                Assert.Equal("2023", HeadingOf(medications, "Salbutamol (2 of 1)"));
                Assert.Equal("2023", HeadingOf(medications, "Fish oil 1000 mg capsule"));
                Assert.Equal("2024", HeadingOf(medications, "Ibuprofen 200 mg tablet"));
                Assert.Equal("2025", HeadingOf(medications, "Amoxicillin (1 of ?)"));
                Assert.Contains("Amoxicillin (1 of ?)\n14/02/2025\nPrescription/Dispense\nTake one capsule three times a day until finished", medications);

                var prescriptions = After(phone.Output, "tap Prescriptions/Dispenses");
                // Only prescription rows contain " of ", so this picks them out in screen order.
                // That order must be newest first.
                Assert.Equal(new[] { "Atorvastatin (3 of 5)", "Amoxicillin (1 of ?)", "Salbutamol (2 of 1)" }, prescriptions.Split('\n').Where(l => l.Contains(" of ")).ToArray());
                Assert.DoesNotContain("PBS Item", prescriptions);

                var pbs = After(phone.Output, "tap Pharmaceutical Benefit Scheme (PBS) Items");
                // Every row on the PBS list is a PBS item, six in all, matching the category
                // count.
                Assert.Equal(6, pbs.Split('\n').Count(l => l == "PBS Item"));
                Assert.Contains("2024\n[AllMedsIcon]\nVentolin\n15/03/2024\nPBS Item\nPressurised inhalation 100 micrograms/dose, 200 doses\n2023\n[AllMedsIcon]\nVentolin\n03/11/2023\n", pbs);

                // The prescription with its three dispenses, newest first.
                Assert.StartsWith("== ItemDetailsScreen: Prescription/Dispenses ==", details);
                // Dispenses are listed newest first. The first supply is labelled Original
                // Dispense and the later ones by repeat number.
                Assert.Contains("Dispense Entries\nRepeat\nRepeat 2\nSupplied Date\n12/11/2026\n", details);
                Assert.Contains("Repeat\nRepeat 1\nSupplied Date\n12/10/2026\n", details);
                Assert.Contains("Repeat\nOriginal Dispense\nSupplied Date\n11/09/2026\n", details);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ImmunisationsComeFromTheImmunisationHistoryAndItsDocumentOpens(bool demo)
        {
            using (var phone = new PhoneTest())
            {
                // Two content waits come before Immunisations is opened, and a final wait comes
                // before the document screen is read.
                var document = phone.Run(Commands(demo, "tap " + Self, Loaded(demo), Loaded(demo), "tap Immunisations", "tap Cancelled Immunisations", "back", "tap Australian Immunisation Register", "wait 2"));

                var immunisations = After(phone.Output, "tap Immunisations");
                // The immunisation list names its register document as the source and shows that
                // document's date.
                Assert.Contains("Source Document\nThis document was used to retrieve your immunisations.\n[AllDocsIcon]\nAustralian Immunisation Register\n01/12/2026\n", immunisations);
                // 5 confirmed and 1 cancelled. The combined list keeps the cancelled entry next to
                // the confirmed one from the same year.
                Assert.Contains("Categories\nConfirmed Immunisations\n5\nCancelled Immunisations\n1\n", immunisations);
                Assert.Contains("2023\n[AllImmIcon]\nComirnaty\n08/11/2023\nConfirmed Immunisation\nCOVID-19\n[AllImmIcon]\nComirnaty\n10/03/2023\nCancelled Immunisation\nCOVID-19\n", immunisations);
                Assert.Contains("2022\n[AllImmIcon]\nBoostrix\n01/08/2022\nConfirmed Immunisation\nDiphtheria, tetanus and pertussis", immunisations);

                var cancelled = After(phone.Output, "tap Cancelled Immunisations");
                Assert.Contains("== ItemListScreen: Cancelled Immunisations ==", cancelled);
                Assert.Contains("2023\n[AllImmIcon]\nComirnaty\n10/03/2023\nCancelled Immunisation\n", cancelled);
                Assert.DoesNotContain("Confirmed Immunisation\n", cancelled);

                Assert.StartsWith("== ShowDocumentScreen: Australian Immunisation Register ==", document);
                // The document screen prints its HTML file and the document's title.
                Assert.Contains("document.html \"Immunisation History Statement\"", document);
            }
        }

        /// <summary>
        /// Which list an item lands in: the period lists by calendar day (each bound inclusive as the
        /// screens set it), the year lists for earlier years only, each year with its own items.
        /// </summary>
        [Fact]
        public void ItemsAreGroupedByPeriodAndYear()
        {
            var data = CopyData();
            // Dates start at midnight today, so each case falls on a whole calendar day back or
            // ahead.
            var today = DateTime.Now.Date;
            // The cases sit on both sides of each bound: 7 and 8 days back, 14 and 15, 28 and 29,
            // 56 and 57.
            var cases = new Dictionary<string, DateTime>
            {
                ["Taken in three days"] = today.AddDays(3), ["Taken today"] = today, ["Taken one day ago"] = today.AddDays(-1),
                ["Taken two days ago"] = today.AddDays(-2), ["Taken seven days ago"] = today.AddDays(-7), ["Taken eight days ago"] = today.AddDays(-8),
                ["Taken fourteen days ago"] = today.AddDays(-14), ["Taken fifteen days ago"] = today.AddDays(-15), ["Taken twenty-eight days ago"] = today.AddDays(-28),
                ["Taken twenty-nine days ago"] = today.AddDays(-29), ["Taken fifty-six days ago"] = today.AddDays(-56), ["Taken fifty-seven days ago"] = today.AddDays(-57),
                ["Taken two years ago"] = today.AddYears(-2),
            };
            // Replaces the own record's personal medication bundle with one statement per case, so
            // every case appears in the medication list.
            File.WriteAllText(SelfFile(data, "PHSMeds.json"), "{\"resourceType\": \"Bundle\", \"type\": \"searchset\", \"entry\": [" +
                string.Join(",", cases.Select(c => Statement(c.Key, c.Value))) + "]}");
            // The latest influenza vaccine of the immunisation history is given today.
            var history = Path.Combine(SelfFile(data, "Documents"), "DOC-5006", "CDA_ROOT.XML");
            // The register document's latest flu vaccine date is rewritten to today, in the
            // yyyyMMdd form the document uses, so it must show under Today.
            File.WriteAllText(history, File.ReadAllText(history).Replace("20260415", today.ToString("yyyyMMdd")));

            using (var phone = new PhoneTest(data))
            {
                // Production only: the record is opened, medications are viewed and left, then
                // immunisations are opened.
                var immunisations = phone.Run(Commands(false, "tap " + Self, "wait 2", "tap Medications", "back", "tap Immunisations"));

                var medications = After(phone.Output, "tap Medications");
                // The tested days map as follows. 1 back is Yesterday, 2 and 7 are This Week, 8
                // and 14 are Last Week, 15 is 2 Weeks Ago, 28 is 3 Weeks Ago, and 29 and 56 are
                // Last Month. 57 back goes under This Year, unless that day falls in last year,
                // when it goes under the year number.
                var expected = new Dictionary<string, string>
                {
                    ["Taken in three days"] = "Future", ["Taken today"] = "Today", ["Taken one day ago"] = "Yesterday",
                    ["Taken two days ago"] = "This Week", ["Taken seven days ago"] = "This Week", ["Taken eight days ago"] = "Last Week",
                    ["Taken fourteen days ago"] = "Last Week", ["Taken fifteen days ago"] = "2 Weeks Ago", ["Taken twenty-eight days ago"] = "3 Weeks Ago",
                    ["Taken twenty-nine days ago"] = "Last Month", ["Taken fifty-six days ago"] = "Last Month",
                    ["Taken fifty-seven days ago"] = today.AddDays(-57).Year == today.Year ? "This Year" : today.AddDays(-57).Year.ToString(),
                    ["Taken two years ago"] = today.AddYears(-2).Year.ToString(),
                };
                foreach (var item in expected)
                    Assert.True(item.Value == HeadingOf(medications, item.Key), $"{item.Key}: {HeadingOf(medications, item.Key)}, expected {item.Value}");
                // The current year never appears as a heading; this year's older items go under
                // This Year instead.
                Assert.DoesNotContain("\n" + today.Year + "\n", medications);

                Assert.StartsWith("== ImmunisationsScreen: Immunisations ==", immunisations);
                Assert.Equal("Today", HeadingOf(immunisations, "Fluad Quad"));
                // The rewritten vaccine appears only once, under Today, and not again under a
                // year.
                Assert.Single(immunisations.Split('\n'), "Fluad Quad");
                Assert.DoesNotContain("\n" + today.Year + "\n", immunisations);
                Assert.Contains("\n2025\n[AllImmIcon]\nVaxigrip Tetra\n22/04/2025\n", immunisations);
                Assert.Contains("\n2023\n[AllImmIcon]\nComirnaty\n08/11/2023\nConfirmed Immunisation\nCOVID-19\n[AllImmIcon]\nComirnaty\n10/03/2023\n", immunisations);
            }
            Directory.Delete(data, true);
        }

        /// <summary>
        /// A category's tile is marked while it holds content dated after the record's last visit to
        /// it; visiting it clears the mark; pull-to-refresh checks again. A fresh install counts as a
        /// visit, so older content is never marked.
        /// </summary>
        [Fact]
        public void NewContentIsMarkedUntilVisited()
        {
            var data = CopyData();
            var allergies = SelfFile(data, "PHSAllergies.json");
            // The new allergy is dated ten minutes ahead, so it is newer than the install and than
            // the first visit. The string ends with the start of the entry it is placed before.
            var added = "{\"resource\": {\"resourceType\": \"AllergyIntolerance\", \"id\": \"ALG-NEW\", \"patient\": {\"reference\": \"Patient/7000000001\"}, \"reporter\": {\"reference\": \"Patient/7000000001\"}, " +
                "\"substance\": {\"text\": \"Bee venom\"}, \"status\": \"confirmed\", \"recordedDate\": \"" + DateTime.Now.AddMinutes(10).ToString("s") + "\"}},\n  {\"resource\": {\"resourceType\": \"AllergyIntolerance\", \"id\": \"ALG-1001\"";
            // Swapping the start of the ALG-1001 entry for the new entry plus that same start
            // inserts the allergy in front of it and keeps the JSON valid.
            File.WriteAllText(allergies, File.ReadAllText(allergies).Replace("{\"resource\": {\"resourceType\": \"AllergyIntolerance\", \"id\": \"ALG-1001\"", added));

            using (var phone = new PhoneTest(data))
            {
                // Visit, leave and refresh, wait, then visit, leave and refresh again. The last
                // refresh's screen is returned.
                var last = phone.Run(Commands(false, "tap " + Self, "wait 2", "tap Allergies", "back", "pull", "wait 900", "tap Allergies", "back", "pull"));

                // Only allergies hold content newer than the install.
                var first = After(phone.Output, "wait 2", 2);
                Assert.Contains("Health Categories\n[AllAllergiesIcon.png]\nAllergies\n•\n[AllDocsIcon.png]\nDocuments\n", first);
                // The bullet is the mark, and only the Allergies tile has one.
                Assert.Single(first.Split('\n'), "•");
                Assert.Contains("Bee venom", After(phone.Output, "tap Allergies"));
                Assert.DoesNotContain("•", After(phone.Output, "back"));
                // Still newer than that visit.
                Assert.Contains("Allergies\n•\n[AllDocsIcon.png]\nDocuments\n", After(phone.Output, "pull"));
                // Visited after it.
                Assert.DoesNotContain("•", After(phone.Output, "back", 2));
                // After the second visit, the final refresh finds nothing newer than that visit,
                // so no tile keeps a mark.
                Assert.DoesNotContain("•", last);
            }
            Directory.Delete(data, true);
        }
    }
}
