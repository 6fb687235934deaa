/*
 * Runs the app's login flows through PhoneTest scripts: PIN entry, the counting and locking of
 * wrong PINs, fingerprint login, logout, sleep and idle timeout, token refresh, and the rating
 * prompt. Most tests first set up the app and a PIN with Onboarding, then append key, tap, answer
 * and wait commands; waits move the phone's clock on by the given number of seconds. State is
 * checked in the screen text and also in the app's Settings.json, which Setting reads from the
 * phone's data folder. AssertInOrder checks that messages appear in sequence across the whole
 * output of a run.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MobileHR.Tests
{
    public class LoginTests
    {
        const string PIN = "135792";
        /// <summary>
        /// Any six digits other than the PIN count as a wrong attempt.
        /// </summary>
        static readonly string[] Wrong = PhoneTest.Keys("111111");

        static string[] Login => PhoneTest.Keys(PIN);

        /// <summary>
        /// Every setting is read back as text, so counters are compared with strings such as "0"
        /// and "1"; a missing key gives null.
        /// </summary>
        static string Setting(PhoneTest phone, string name) =>
            Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(phone.Data, "Settings.json")))[name]?.ToString();

        /// <summary>Each part appears in text after the one before it.</summary>
        static void AssertInOrder(string text, params string[] parts)
        {
            var at = 0;
            foreach (var part in parts)
            {
                // The search starts where the previous part ended, so a part listed twice must
                // occur twice. For example, Try again in 15 minutes must appear both before and
                // after the key 1 step.
                var found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "missing, in order: " + part);
                at = found + part.Length;
            }
        }

        static void CopyFolder(string from, string to)
        {
            // Folders are created before any file is copied into them, and existing files are
            // overwritten.
            Directory.CreateDirectory(to);
            foreach (var directory in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(directory.Replace(from, to));
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to), true);
        }

        [Fact]
        public void AfterARestartAWrongPinIsRefusedAndCountedAndTheRightPinOpensTheRecords()
        {
            using (var phone = new PhoneTest())
            {
                phone.Run(PhoneTest.Onboarding(PIN));

                var refused = phone.Run(Wrong);
                Assert.StartsWith("== LoginScreen", refused);
                Assert.Contains("Enter your PIN", refused);
                // One wrong PIN is stored as one failed attempt.
                Assert.Equal("1", Setting(phone, "failed_login_attempts"));

                // The phone's numeric keypad keys (Numpad0-9) enter digits as the number row does.
                var records = phone.Run(PIN.Select(digit => "key Numpad" + digit).ToArray());
                Assert.StartsWith("== RecordSelectionScreen", records);
                Assert.Contains("Ms Samantha Jane Taylor", records);
                Assert.Contains("Riley James Taylor", records);
                // The right PIN sets the failed-attempt count back to 0.
                Assert.Equal("0", Setting(phone, "failed_login_attempts"));
                Assert.Contains("[MoreIcon]", records);
            }
        }

        [Fact]
        public void WrongPinsWarnAtFourAndNineLockAtFiveAndTenAndResetAtEleven()
        {
            using (var phone = new PhoneTest())
            {
                // This onboarding is written out by hand: the PIN is entered, confirmed with
                // Enter, entered again, and fingerprint login is declined with Not now.
                phone.Run(new[] { "tap Get Started", "tap Make a PIN" }.Concat(Login).Append("key Enter").Concat(Login).Append("tap Not now").ToArray());

                var four = Wrong.Concat(Wrong).Concat(Wrong).Concat(Wrong);
                // After the fourth miss, a warning must be acknowledged. The fifth miss locks
                // login for 15 minutes, a key press during the lock changes nothing, and 60
                // seconds later the count reads 14 minutes.
                phone.Run(four.Append("answer OK, I understand").Concat(Wrong).Concat(new[] { "key 1", "wait 60" }).ToArray());
                AssertInOrder(phone.Output,
                    "ALERT Warning: You've entered your PIN incorrectly 4 times. If your next attempt is also incorrect we will disable login to Evtezo for 15 minutes.",
                    "Login is disabled", "Try again in 15 minutes", "> key 1", "Try again in 15 minutes", "> wait 60", "Try again in 14 minutes");

                // The lock is kept across a restart and lifted once its time has passed.
                var reset = phone.Run(new[] { "wait 900" }.Concat(four).Append("answer OK, I understand").Concat(Wrong)
                    .Concat(new[] { "wait 3600", "wait 82800" }).Concat(Wrong).Append("answer OK").ToArray());
                // Once wait 900 ends the 15-minute lock, four more misses make nine, which warns
                // of a 24-hour lock, and the tenth sets it. Waiting 3600 s shows 1380 minutes. A
                // further 82800 s brings the total to 86400 s, that is 1440 minutes, and the PIN
                // pad returns. The eleventh miss then resets the app.
                AssertInOrder(phone.Output,
                    "== LoginScreen ==\nLogin is disabled", "> wait 900", "Enter your PIN",
                    "ALERT Warning: You've entered your PIN incorrectly 9 times. If your next attempt is also incorrect we will disable login to Evtezo for 24 hours.",
                    "Try again in 1440 minutes", "> wait 3600", "Try again in 1380 minutes", "> wait 82800", "Enter your PIN",
                    "ALERT Hello? Is that really you?");
                Assert.StartsWith("== WelcomeScreen", reset);
                // After the reset, no PIN is set.
                Assert.Equal("0", Setting(phone, "digits_in_pin"));
            }
        }

        [Fact]
        public void FingerprintOkLogsInFailIsCountedAndCancelReturnsToThePinPad()
        {
            using (var phone = new PhoneTest())
            {
                // The same onboarding, but with fingerprint login enabled instead of declined.
                phone.Run(PhoneTest.Onboarding(PIN).SelectMany(command => command == "tap Not now" ? new[] { "tap OK", "finger ok" } : new[] { command }).ToArray());

                // The system prompt stays open after a miss; after its fifth it gives up, and the app counts one failure.
                var failed = phone.Run("finger fail", "finger fail", "finger fail", "finger fail", "finger fail");
                AssertInOrder(phone.Output, "== LoginScreen ==\nFINGERPRINT Log in: Log in with your fingerprint [Login with PIN]", "> finger fail", "FINGERPRINT Log in");
                Assert.StartsWith("== LoginScreen", failed);
                Assert.Contains("Enter your PIN", failed);
                // Five misses inside one system prompt count as one failure.
                Assert.Equal("1", Setting(phone, "failed_fingerprint_login_attempts"));

                var cancelled = phone.Run("finger cancel");
                Assert.Contains("FINGERPRINT Log in", phone.Output);
                Assert.StartsWith("== LoginScreen", cancelled);
                // Cancelling the prompt returns to the PIN pad without a further failure being
                // checked.
                Assert.Contains("Enter your PIN", cancelled);

                var records = phone.Run("finger ok");
                Assert.StartsWith("== RecordSelectionScreen", records);
                Assert.Contains("Riley James Taylor", records);
                // A successful fingerprint sets its failure count back to 0.
                Assert.Equal("0", Setting(phone, "failed_fingerprint_login_attempts"));
            }
        }

        [Fact]
        public void LogoutSleepAndIdleTimeoutEndTheSession()
        {
            using (var phone = new PhoneTest())
            {
                phone.Run(PhoneTest.Onboarding(PIN));

                // The first sleep lasts 240 s and the session survives it; the second lasts 301 s
                // and ends with the login screen, so the sleep limit lies between those two
                // values.
                var timedOut = phone.Run(Login.Concat(new[] { "tap MoreIcon", "tap Log out", "answer Yes", "tap Log in" }).Concat(Login)
                    .Concat(new[] { "sleep", "wait 240", "resume", "sleep", "wait 301", "resume" }).Concat(Login)
                    .Concat(new[] { "wait 1000", "tap MoreIcon", "wait 1000", "wait 900" }).ToArray());
                AssertInOrder(phone.Output,
                    "ALERT Log out: Are you sure you want to log out? [No] [Yes]",
                    "== LoggedOutScreen ==\nLogged out\nYou have been logged out securely.",
                    "> tap Log in\n== LoginScreen",
                    "== RecordSelectionScreen", "> resume\n== RecordSelectionScreen",
                    "> resume\n== LoginScreen", "== RecordSelectionScreen",
                    // A touch 1000 s in resets the 30-minute idle timer: 2000 s in, the session holds; 1900 s after the touch, it ends.
                    "> wait 1000\n== SettingsModal", "> wait 900\n== LoggedOutScreen");
                Assert.Contains("Your session has timed out.", timedOut);
            }
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedOnceAndARefusedRefreshAsksForANewSignIn()
        {
            using (var phone = new PhoneTest())
            {
                phone.Run(PhoneTest.Onboarding(PIN));
                // The signed-in data, with its refresh token, is saved so that it can be put back
                // after the first refresh has used that token.
                var signedIn = Directory.CreateTempSubdirectory("signedin").FullName;
                try
                {
                    CopyFolder(phone.Data, signedIn);

                    // The token lasts the server's expires_in (3600 s): past it, the records still load.
                    var records = phone.Run(new[] { "wait 3601" }.Concat(Login).ToArray());
                    Assert.StartsWith("== RecordSelectionScreen", records);
                    Assert.Contains("Riley James Taylor", records);

                    // The same refresh token again: the server issued a new one above and refuses this one.
                    Directory.Delete(phone.Data, true);
                    // The data is replaced wholesale, so the app starts again with the refresh
                    // token that was already used.
                    CopyFolder(signedIn, phone.Data);
                    var refused = phone.Run(new[] { "wait 3601" }.Concat(Login).ToArray());
                    Assert.StartsWith("== MyHRUpdatedPage", refused);
                    Assert.Contains("[Update your myGov login]", refused);
                }
                finally
                {
                    // The snapshot is removed even when an assertion fails.
                    Directory.Delete(signedIn, true);
                }
            }
        }

        [Fact]
        public void FiveLoginsAndACategoryVisitAskForARatingUntilItIsAccepted()
        {
            using (var phone = new PhoneTest())
            {
                phone.Run(PhoneTest.Onboarding(PIN));
                var logout = new[] { "tap MoreIcon", "tap Log out", "answer Yes", "tap Log in" };
                var visit = new[] { "tap Ms Samantha Jane Taylor", "tap Allergies", "back" };

                // One login plus four logout-and-login rounds makes five logins; a category visit
                // after them brings up the rating prompt.
                var asked = phone.Run(Login.Concat(Enumerable.Repeat(logout.Concat(Login), 4).SelectMany(l => l)).Concat(visit).ToArray());
                Assert.Contains("ALERT Rate Evtezo: Love being able to view your My Health Record on the go?", asked);
                var declined = phone.Run(Login.Concat(visit).Append("answer Not now").Concat(new[] { "tap Allergies", "back" }).ToArray());
                // Declining the prompt sets the rating progress back to 0, so a further visit in
                // the same session shows no alert.
                Assert.Equal("0", Setting(phone, "rate_app_progress"));
                Assert.StartsWith("== RecordDashboardScreen", declined);
                Assert.DoesNotContain("ALERT", declined);

                // Five more logins and a visit bring the prompt back; accepting it opens the store
                // page.
                phone.Run(Login.Concat(Enumerable.Repeat(logout.Concat(Login), 4).SelectMany(l => l)).Concat(visit).Append("answer Sure!").Concat(new[] { "tap Allergies", "back" }).ToArray());
                Assert.Contains("log: browser opened https://play.google.com/store/apps/details", phone.Output);
                // Only the output after the store page opens is checked, so the earlier prompts do
                // not count, and no alert may follow even on the next visit.
                Assert.DoesNotContain("ALERT", phone.Output.Substring(phone.Output.IndexOf("log: browser opened https://play.google.com", StringComparison.Ordinal)));
            }
        }
    }
}
