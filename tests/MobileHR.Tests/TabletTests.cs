/*
 * Runs tablet-mode PhoneTest sessions and checks which screen lands in which pane. The printed
 * output shows the master screen's text followed by the detail screen's. The sessions cover the
 * records list with the news after onboarding and after a PIN login, record dashboards and
 * allergies, articles with their browser links, and every settings action down to logging out and
 * wiping all content. Tests use the shared onboarding prefix from Then and read output after a
 * chosen command through After, or from its first screen header onward through ScreenAfter.
 */
using System.Linq;
using Xunit;
using static MobileHR.Tests.NewsAndErrorTests;

namespace MobileHR.Tests
{
    /// <summary>The tablet layout: the records and settings in the master pane, the rest in the detail pane.</summary>
    public class TabletTests
    {
        static string[] Then(params string[] commands) => PhoneTest.Onboarding().Concat(commands).ToArray();

        /// <summary>The screen the phone printed after the last time it was given the command.</summary>
        static string ScreenAfter(PhoneTest phone, string command)
        {
            var text = After(phone, command);
            // IndexOf finds the first screen header that follows a newline, and adding 1 starts
            // the result just past that newline. If no such header exists, IndexOf gives -1, the
            // start becomes 0 and the whole text comes back.
            return text.Substring(text.IndexOf("\n== ") + 1);
        }

        [Fact]
        public void OnboardingAndALoginEndInTheRecordsAndNewsBesideTheArticles()
        {
            using (var phone = new PhoneTest(tablet: true))
            {
                var home = phone.Run(PhoneTest.Onboarding());
                Assert.StartsWith("== RecordSelectionTabletScreen: Records ==\nYour Records\nST\nMs Samantha Jane Taylor\nYour Record\nImmunisations:\nInfluenza (Fluad Quad): 15/04/2026\n", home);
                Assert.Contains("Riley James Taylor\nParental Responsibility\nImmunisations:\nInfluenza (Vaxigrip Tetra): 01/05/2026\nNews and Events\n", home);
                // The news item must come before the articles header, in the master pane, and the
                // article title must come after it, in the detail pane.
                Assert.Contains("Flu season is here", home.Substring(0, home.IndexOf("Latest News and Articles\nSettings\n== ArticlesScreen: Latest News and Articles ==\n")));
                Assert.Contains("Five things to check in your record before the holidays", home.Substring(home.IndexOf("== ArticlesScreen")));

                // This second run starts the app again, so the six PIN keys log in and the same
                // two panes return.
                var login = phone.Run(PhoneTest.Keys("135792"));
                Assert.StartsWith("== RecordSelectionTabletScreen: Records ==\nYour Records\nST\nMs Samantha Jane Taylor", login);
                Assert.Contains("== ArticlesScreen: Latest News and Articles ==\n", login);
            }
        }

        [Fact]
        public void ARecordOpensItsDashboardInTheDetailPaneAndTappedAgainKeepsIt()
        {
            using (var phone = new PhoneTest(tablet: true))
            {
                // Allergies is opened twice with back in between. The record that is already open
                // is then tapped again from its allergies, and finally the other record is tapped.
                var riley = phone.Run(Then("tap Ms Samantha Jane Taylor", "tap Allergies", "back", "tap Allergies", "tap Ms Samantha Jane Taylor", "tap Riley James Taylor"));

                // The last tap is the same record again, from its allergies: its dashboard comes back to the front.
                Assert.Contains("Settings\n== RecordDashboardScreen: Record Overview ==\nST\nMs Samantha Jane Taylor\nYour Record\nPersonal Details", After(phone, "tap Ms Samantha Jane Taylor"));
                Assert.Contains("== AllergiesScreen: Allergies ==\nST\nMs Samantha Jane Taylor", After(phone, "tap Allergies"));
                Assert.Contains("Peanut", After(phone, "tap Allergies"));
                // ScreenAfter starts at the first header, so StartsWith sees the master pane,
                // while the full output after back still holds the dashboard in the detail pane.
                Assert.StartsWith("== RecordSelectionTabletScreen: Records ==", ScreenAfter(phone, "back"));
                Assert.Contains("== RecordDashboardScreen: Record Overview ==", After(phone, "back"));
                Assert.Contains("== RecordDashboardScreen: Record Overview ==\nRT\nRiley James Taylor\nParental Responsibility", riley);
            }
        }

        [Fact]
        public void AllArticlesShowInTheDetailPaneAndAnArticleOpensInTheBrowser()
        {
            using (var phone = new PhoneTest(tablet: true))
            {
                var articles = phone.Run(Then("tap Ms Samantha Jane Taylor", "tap Latest News and Articles", "tap Managing a child"));

                Assert.Contains("== ArticlesScreen: Latest News and Articles ==", After(phone, "tap Latest News and Articles"));
                Assert.Contains("Managing a child's record\n20 November 2025", articles);
                // The article is tapped by a prefix of its title, and the browser gets that
                // article's link.
                Assert.Contains("log: browser opened https://blog.content.example/child-records/", After(phone, "tap Managing a child"));
            }
        }

        [Fact]
        public void SettingsInTheMasterPaneTurnFingerprintLoginOnAndOffAndOpenHelpTermsAndPrivacy()
        {
            using (var phone = new PhoneTest(tablet: true))
            {
                // On the tablet the settings stay in the master pane, so after the fingerprint
                // they already read On. The second tap on Login to turns the switch off without
                // asking for the PIN.
                var privacy = phone.Run(Then(new[] { "tap Settings", "tap Fingerprint Login", "tap Login to" }.Concat(PhoneTest.Keys("135792"))
                    .Concat(new[] { "finger ok", "tap Login to", "tap Help & Feedback", "tap Terms & Conditions", "tap Privacy and Security" }).ToArray()));

                Assert.StartsWith("== SettingsTabletScreen: Settings ==\nYour Account\nMs Samantha Jane Taylor\n2 records\n", ScreenAfter(phone, "tap Settings"));
                Assert.Contains("Fingerprint Login\nOff\n", After(phone, "tap Settings"));
                Assert.Contains("== BiometricEnrolmentLoginScreen: Fingerprint Login ==\n[Cancel]\nConfirm your PIN", After(phone, "key 1"));
                Assert.Contains("Fingerprint Login\nOn\n", After(phone, "finger ok"));
                Assert.Contains("== BiometricEnrolmentScreen: Fingerprint Login ==\nLogin to Evtezo with Fingerprint\n(on)", After(phone, "finger ok"));
                // After reads the output following the last time a command was given, so this
                // checks the second tap on Login to, which turns the switch off.
                Assert.Contains("== BiometricEnrolmentScreen: Fingerprint Login ==\nLogin to Evtezo with Fingerprint\n(off)", After(phone, "tap Login to"));
                Assert.Contains("log: browser opened https://healthapp.example/help.html", After(phone, "tap Help & Feedback"));
                Assert.Contains("log: browser opened https://healthapp.example/terms.html", After(phone, "tap Terms & Conditions"));
                Assert.StartsWith("== SettingsTabletScreen: Settings ==", privacy);
                Assert.Contains("== ConsentInformationScreen: Privacy ==\nWhat is My Health Record?", privacy);
            }
        }

        [Fact]
        public void SettingsUpdateTheMyGovLoginLogOutAndRemoveAllContent()
        {
            using (var phone = new PhoneTest(tablet: true))
            {
                // One session redoes the consent, logs out with a confirmation, logs in again with
                // the PIN, and then wipes everything.
                var welcome = phone.Run(Then(new[] { "tap Settings", "tap Update your myGov login", "tap Continue", "tap Continue", "tap Continue", "tap Yes, I Accept", "tap I Agree", "answer OK", "tap Done",
                    "tap Settings", "tap Log out", "answer Yes", "tap Log in" }.Concat(PhoneTest.Keys("135792"))
                    .Concat(new[] { "tap Settings", "tap Remove all content and settings", "answer Yes", "answer Yes" }).ToArray()));

                Assert.StartsWith("== MyGovPermissionsScreen: Connect ==", ScreenAfter(phone, "tap Update your myGov login"));
                Assert.Contains("== RecordSelectionTabletScreen: Records ==\nYour Records\nST\nMs Samantha Jane Taylor", After(phone, "tap Done"));
                // The whole output is searched because the logged-out screen and the reset alert
                // each appear only once in the session.
                Assert.Contains("== LoggedOutScreen ==\nLogged out", phone.Output);
                // Key 2 is the PIN's last key, and its last use is the login after logging out, so
                // the records list must follow it.
                Assert.Contains("== RecordSelectionTabletScreen: Records ==", After(phone, "key 2"));
                Assert.Contains("ALERT Reset all content and settings?: Are you sure? [No] [Yes]", phone.Output);
                Assert.StartsWith("== WelcomeScreen ==\nWelcome to\nEvtezo", welcome);
            }
        }
    }
}
