/*
 * Runs scripted sessions on a PhoneTest after the shared onboarding commands and checks the
 * screens printed by the settings menu. The menu turns fingerprint login on with the PIN and off
 * again, redoes the myGov consent, opens help, terms and privacy in the browser, wipes all
 * content, and shows the outdated-version screen. Each test runs one command list and then uses
 * After to read the output that follows a chosen command, while the returned text is the final
 * screen. The version test works on a copied data folder so that it can rewrite Versions.json
 * between runs.
 */
using System.IO;
using System.Linq;
using Xunit;
using static MobileHR.Tests.NewsAndErrorTests;

namespace MobileHR.Tests
{
    /// <summary>The settings opened from the records' menu, and the version check.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Puts the onboarding commands before the given ones, so every scripted session starts
        /// from a signed-in phone.
        /// </summary>
        static string[] Then(params string[] commands) => PhoneTest.Onboarding().Concat(commands).ToArray();

        [Fact]
        public void FingerprintLoginTurnsOnWithThePinAndOffAgain()
        {
            using (var phone = new PhoneTest())
            {
                // The first tap on the switch asks for the PIN, and the six keys and a good finger
                // turn it on. Back returns to settings, and the second tap turns it off without a
                // PIN, which is why the returned screen starts with (off).
                var off = phone.Run(Then(new[] { "tap MoreIcon", "tap Fingerprint Login", "tap Login to" }.Concat(PhoneTest.Keys("135792"))
                    .Concat(new[] { "finger ok", "back", "tap Fingerprint Login", "tap Login to" }).ToArray()));

                Assert.Contains("== SettingsModal: Settings ==\nYour Account\nMs Samantha Jane Taylor\n2 records\n", After(phone, "tap MoreIcon"));
                Assert.Contains("Fingerprint Login\nOff\n", After(phone, "tap MoreIcon"));
                Assert.Contains("Version 4.0.0", After(phone, "tap MoreIcon"));
                // The PIN 135792 starts with 1 and ends with 2. The output after key 1 still shows
                // the PIN confirmation, and the output after key 2, once the PIN is complete,
                // shows the fingerprint prompt.
                Assert.Contains("== BiometricEnrolmentLoginScreen: Fingerprint Login ==\n[Cancel]\nConfirm your PIN", After(phone, "key 1"));
                Assert.Contains("Log in with your fingerprint", After(phone, "key 2"));
                Assert.Contains("== BiometricEnrolmentScreen: Fingerprint Login ==\nLogin to Evtezo with Fingerprint\n(on)", After(phone, "finger ok"));
                Assert.Contains("Fingerprint Login\nOn\n", After(phone, "back"));
                Assert.StartsWith("== BiometricEnrolmentScreen: Fingerprint Login ==\nLogin to Evtezo with Fingerprint\n(off)", off);
            }
        }

        [Fact]
        public void UpdatingTheMyGovLoginSignsInAgainAndLoadsTheRecords()
        {
            using (var phone = new PhoneTest())
            {
                // Three Continue taps walk the consent pages, answer OK dismisses an alert before
                // the completion screen, and Done loads the records again.
                var records = phone.Run(Then("tap MoreIcon", "tap Update your myGov login", "tap Continue", "tap Continue", "tap Continue",
                    "tap Yes, I Accept", "tap I Agree", "answer OK", "tap Done"));

                Assert.Contains("== MyGovPermissionsScreen: Connect ==\nEvtezo wants to access your My Health Record", After(phone, "tap Update your myGov login"));
                Assert.Contains("== AuthorizationCompleteScreen: Connect to myGov ==\nYou have allowed Evtezo access to your My Health Record", After(phone, "answer OK"));
                Assert.StartsWith("== RecordSelectionScreen: Home ==\n[MoreIcon]\nYour Records\nST\nMs Samantha Jane Taylor", records);
            }
        }

        [Fact]
        public void HelpTermsAndPrivacyOpenInTheBrowser()
        {
            using (var phone = new PhoneTest())
            {
                var privacy = phone.Run(Then("tap MoreIcon", "tap Help & Feedback", "tap Terms & Conditions", "tap Privacy and Security", "tap View the Evtezo privacy policy"));

                Assert.Contains("log: browser opened https://app.example/help.html", After(phone, "tap Help & Feedback"));
                Assert.Contains("log: browser opened https://app.example/terms.html", After(phone, "tap Terms & Conditions"));
                // Only the log prefix is checked here, so any privacy policy address passes.
                Assert.Contains("log: browser opened ", After(phone, "tap View the Evtezo privacy policy"));
                Assert.StartsWith("== ConsentInformationScreen: Privacy ==\nWhat is My Health Record?", privacy);
            }
        }

        [Fact]
        public void RemovingAllContentTakesTwoConfirmationsAndStartsOverAtWelcome()
        {
            using (var phone = new PhoneTest())
            {
                // The first removal is confirmed once and then declined, and the second is
                // confirmed twice, which wipes everything.
                var welcome = phone.Run(Then("tap MoreIcon", "tap Remove all content and settings", "answer Yes", "answer No",
                    "tap Remove all content and settings", "answer Yes", "answer Yes"));

                // Declining the second confirmation leaves the settings as they were.
                Assert.Contains("== SettingsModal: Settings ==\nYour Account\nMs Samantha Jane Taylor", After(phone, "answer No"));
                Assert.StartsWith("== WelcomeScreen ==\nWelcome to\nEvtezo", welcome);
                // No PIN is left: the next start is a first run.
                Assert.StartsWith("== WelcomeScreen ==", phone.Run());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AListedVersionShowsTheOutdatedScreenWithOrWithoutLogin(bool tablet)
        {
            // The session reads from a copy that is deleted in finally, so rewriting Versions.json
            // leaves the shared server data untouched.
            var data = CopyServerData();
            var versions = Path.Combine(data, "content", "Versions.json");
            try
            {
                using (var phone = new PhoneTest(data, tablet))
                {
                    // The app's version is the manifest's 4.0.0; an entry is a prefix of it.
                    File.WriteAllText(versions, "[{\"Version\": \"4.0\", \"Message\": \"\", \"AllowLogin\": true}]");
                    // The outdated screen already appears during onboarding, after its OK tap.
                    // Because AllowLogin is true, the screen has a Close button and the session
                    // carries on to the records.
                    var records = phone.Run(Then("tap Close"));
                    Assert.Contains("== VersionOutdatedScreen: Update ==\n[Close]\nNew version available\nYou have an outdated version of Evtezo installed.", After(phone, "tap OK"));
                    // A tablet reads the entry that LoadingScreen keeps for it.
                    Assert.StartsWith(tablet ? "== RecordSelectionTabletScreen: Records ==" : "== RecordSelectionScreen: Home ==", records);

                    // The shorter prefix 4. also matches 4.0.0, but with AllowLogin false the
                    // screen offers only the store button. After the PIN login the Close tap
                    // changes nothing, and the session ends on that screen.
                    File.WriteAllText(versions, "[{\"Version\": \"4.\", \"Message\": \"\", \"AllowLogin\": false}]");
                    var outdated = phone.Run(PhoneTest.Keys("135792").Append("tap Close").ToArray());
                    Assert.StartsWith("== VersionOutdatedScreen: Update ==\nNew Version Available\nYou have an outdated version of Evtezo installed.\n" +
                        "To get the latest features and security patches, we need you to install the latest update.\n[Go to the Play Store]", outdated);
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
