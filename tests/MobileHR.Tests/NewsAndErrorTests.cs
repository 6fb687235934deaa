/*
 * Runs the app on a simulated phone and checks the home page's news and articles, the full article
 * list, and the pages shown when the records cannot be loaded. A test that changes server files
 * first copies the data folder with CopyServerData, hands the copy to PhoneTest, and deletes it in
 * a finally block. After cuts one command's printed block out of the phone's accumulated output,
 * so each assertion looks at a single step.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MobileHR.Tests
{
    /// <summary>Articles and news, and the error pages the records' loading leads to.</summary>
    public class NewsAndErrorTests
    {
        /// <summary>
        /// A FHIR OperationOutcome with one security error. Tests replace TEXT with the message
        /// whose wording decides which error page the app opens.
        /// </summary>
        const string Outcome = "{\"resourceType\":\"OperationOutcome\",\"issue\":[{\"severity\":\"error\",\"code\":\"security\",\"details\":{\"text\":\"TEXT\"}}]}";

        /// <summary>A copy of the server's data folder that a test may change.</summary>
        internal static string CopyServerData()
        {
            // The data folder beside the test binaries is the template. Each call makes its own
            // temp copy, so edits made by one test never reach another.
            var from = Path.Combine(AppContext.BaseDirectory, "Data");
            var to = Directory.CreateTempSubdirectory("serverdata").FullName;
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                // File.Copy does not create folders, so each file's relative subfolder is made
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return to;
        }

        /// <summary>What the phone printed after the last time it was given the command.</summary>
        internal static string After(PhoneTest phone, string command)
        {
            // LastIndexOf picks the most recent run of the command. The trailing newline stops
            // "tap OK" from matching a longer command that begins with it.
            var start = phone.Output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "no command " + command);
            // The block ends at the next prompt, or at the end of the output for the last command.
            // Example: output "> a\nX\n> b\nY" with command "a" gives start 0 and end 5, so the
            // result is "> a\nX".
            var end = phone.Output.IndexOf("\n> ", start, StringComparison.Ordinal);
            return end < 0 ? phone.Output.Substring(start) : phone.Output.Substring(start, end - start);
        }

        [Fact]
        public void NewsInItsWindowAndTheFeedsArticlesShowAndAnArticleOpensInTheBrowser()
        {
            var data = CopyServerData();
            var now = DateTime.Now;
            // The first notice ended two days ago and must not show. The second runs from
            // yesterday to tomorrow and has an event date three days ahead, which the home page
            // prints in long form.
            File.WriteAllText(Path.Combine(data, "content", "StaticMessagesToUsers.json"),
                $"[{{\"ID\": 1, \"Title\": \"Past notice\", \"Message\": \"Gone.\", \"StartDate\": \"{now.AddDays(-9):s}\", \"EndDate\": \"{now.AddDays(-2):s}\"}}," +
                $" {{\"ID\": 2, \"Title\": \"Current notice\", \"Message\": \"Still here.\", \"EventDate\": \"{now.AddDays(3):yyyy-MM-dd}\", \"URL\": \"https://news.example/now\", \"StartDate\": \"{now.AddDays(-1):s}\", \"EndDate\": \"{now.AddDays(1):s}\"}}]");
            try
            {
                using (var phone = new PhoneTest(data))
                {
                    // After onboarding, the run taps an article on the home page, opens the full
                    // list, then taps another article from that list. The text the run returns is
                    // expected to start with the article list.
                    var all = phone.Run(PhoneTest.Onboarding().Concat(new[] { "tap Pathology results", "tap Show More", "tap Managing a child" }).ToArray());

                    // The home page is what the last "tap OK" printed; that step ends onboarding
                    // in this run.
                    var home = After(phone, "tap OK");
                    Assert.Contains("News and Events\nCurrent notice\n" + now.AddDays(3).ToString("dd MMMM yyyy") + "\nStill here.", home);
                    Assert.DoesNotContain("Past notice", home);
                    // The newest two articles, each with the feed's date and its summary without the link.
                    Assert.Contains("Latest Articles\nShow More\n[https://blog.content.example/images/holiday.png]\nNew\nFive things to check in your record before the holidays\n01 December 2026\n" +
                        "Travelling this summer? Make sure your allergies and medicines are up to date.\n[https://blog.content.example/images/pathology.png]\nNew\nPathology results now appear sooner\n14 October 2026", home);
                    Assert.DoesNotContain("Flu vaccines", home);
                    // Tapping an article's title opens its link in the browser, which the phone
                    // only logs.
                    Assert.Contains("log: browser opened https://blog.content.example/pathology-sooner/", After(phone, "tap Pathology results"));

                    Assert.StartsWith("== ArticlesScreen: All Articles ==", all);
                    // An opened article loses its unseen mark.
                    Assert.Contains("New\nFlu vaccines for the whole family\n16 March 2026", all);
                    Assert.Contains("Pathology results now appear sooner", all);
                    // This article was opened from the home page before the list was shown, so it
                    // appears without its New mark.
                    Assert.DoesNotContain("New\nPathology results now appear sooner", all);
                    Assert.Contains("Managing a child's record\n20 November 2025\nParents can view their children's records until they turn 14.", all);
                    Assert.Contains("log: browser opened https://blog.content.example/child-records/", After(phone, "tap Managing a child"));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void OfflineTheNoInternetPageShowsAndTryAgainLoadsTheRecordsOnceOnline()
        {
            using (var phone = new PhoneTest())
            {
                // SkipLast(1) drops onboarding's final step. The network is cut before that "tap
                // OK", the step that loads the records.
                var records = phone.Run(PhoneTest.Onboarding().SkipLast(1)
                    .Concat(new[] { "network off", "tap OK", "tap Try again", "network on", "tap Try again" }).ToArray());

                Assert.Contains("== NoInternetConnectionPage ==\n[MoreIcon]\nOh no!\nWe couldn't retrieve your records from the network.", After(phone, "tap OK"));
                // Turning the network back on changes nothing by itself. Only the second Try again
                // reloads the records.
                Assert.Contains("== NoInternetConnectionPage ==", After(phone, "network on"));
                Assert.StartsWith("== RecordSelectionScreen: Home ==", records);
                Assert.Contains("Ms Samantha Jane Taylor\nYour Record", records);
            }
        }

        [Fact]
        public void RecordSystemErrorsOpenTheReconnectOrUpdatedPageAndEachLeadsBackToSignIn()
        {
            var data = CopyServerData();
            // The record list file the server answers with. The test rewrites it between runs
            // while the same phone keeps running.
            var recordList = Path.Combine(data, "DemoData", "RecordList.json");
            try
            {
                using (var phone = new PhoneTest(data))
                {
                    // Written after the phone starts but before onboarding, so the very first
                    // record load gets the expired-token outcome.
                    File.WriteAllText(recordList, Outcome.Replace("TEXT", "The access token provided is invalid or expired"));
                    var permissions = phone.Run(PhoneTest.Onboarding().Append("tap Reconnect to myGov").ToArray());
                    // "tap OK" is onboarding's last step, so its block shows the page the failed
                    // record load opened.
                    Assert.Contains("== MyHRReconnectPage ==\n[MoreIcon]\nSorry!\nThe My Health Record system has requested that you reconnect Evtezo to your myGov account.", After(phone, "tap OK"));
                    Assert.StartsWith("== MyGovPermissionsScreen: Connect ==\nEvtezo wants to access your My Health Record", permissions);

                    File.WriteAllText(recordList, Outcome.Replace("TEXT", "System authorisation denied"));
                    // The keys unlock with the PIN. The rest repeats the myGov sign-in and consent
                    // steps, starting from the Updated page's button.
                    var again = phone.Run(PhoneTest.Keys("135792").Concat(new[] { "tap Update your myGov login", "tap Continue", "tap Continue", "tap Continue",
                        "tap Yes, I Accept", "tap I Agree", "answer OK", "tap Done" }).ToArray());
                    // "key 2" is the PIN's last digit, so its block is the first screen after
                    // unlocking, when the records load again.
                    Assert.Contains("== MyHRUpdatedPage ==\n[MoreIcon]\nSorry!\nThe My Health Record system has been updated.", After(phone, "key 2"));
                    Assert.Contains("== MyGovPermissionsScreen: Connect ==", After(phone, "tap Update your myGov login"));
                    Assert.Contains("== AuthorizationCompleteScreen: Connect to myGov ==", After(phone, "answer OK"));
                    // Signed in again, the records load again, and the record system still refuses them.
                    Assert.StartsWith("== MyHRUpdatedPage ==", again);

                    // An error the app does not know leads to the page that tries again.
                    File.WriteAllText(recordList, Outcome.Replace("TEXT", "The service is temporarily unavailable"));
                    // Unlocking with the PIN alone is enough to load the records again and reach
                    // the page for the unknown error.
                    Assert.StartsWith("== NoInternetConnectionPage ==", phone.Run(PhoneTest.Keys("135792")));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void AnAccountWithoutRecordsShowsConnectedButNoRecords()
        {
            var data = CopyServerData();
            // A search bundle with no entries and total 0, the answer for an account that has no
            // records linked.
            File.WriteAllText(Path.Combine(data, "DemoData", "RecordList.json"), "{\"resourceType\":\"Bundle\",\"type\":\"searchset\",\"total\":0,\"entry\":[]}");
            try
            {
                using (var phone = new PhoneTest(data))
                {
                    var page = phone.Run(PhoneTest.Onboarding().Concat(new[] { "tap Visit My Health Record", "tap Try again" }).ToArray());

                    Assert.StartsWith("== ConnectedButNoRecordsPage ==\n[MoreIcon]\nWe have not found any records.\nWe've connected to your account but there are no health records linked to this account.", page);
                    Assert.Contains("log: browser opened ", After(phone, "tap Visit My Health Record"));
                    // Try again loads the list again. It is still empty, so the same page is
                    // reported to analytics again.
                    Assert.Contains("log: analytics ConnectedButNoRecordsPage", After(phone, "tap Try again"));
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
