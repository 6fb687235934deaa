/*
 * Drives the first-run flow on a simulated phone: creating the PIN and its checks, fingerprint
 * enrolment, the myGov consent screens, sign-in, the first record load, and the PIN reset. Each
 * test splices together the shared command lists from CreatePin and Permissions. The PIN chosen at
 * creation also decides which API environment the app uses.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MobileHR.Tests
{
    public class OnboardingTests
    {
        /// <summary>
        /// The consent steps, from the sign-in button through to OK on the system dialog, shared by
        /// every test that reaches the records.
        /// </summary>
        static readonly string[] Permissions = { "tap Sign in", "tap Continue", "tap Continue", "tap Continue", "tap Yes, I Accept", "tap I Agree", "answer OK" };

        /// <summary>
        /// The PIN is typed, confirmed with Enter, then typed again with no Enter. The refusal test
        /// shows that a confirmation is judged as soon as its digits are in.
        /// </summary>
        static string[] CreatePin(string pin) =>
            new[] { "tap Get Started", "tap Make a PIN" }.Concat(PhoneTest.Keys(pin)).Append("key Enter").Concat(PhoneTest.Keys(pin)).ToArray();

        /// <summary>
        /// The presence of a file named KeyVaultStorage anywhere under the phone's data folder is
        /// taken as secure storage existing.
        /// </summary>
        static bool SecureStorageExists(PhoneTest phone) =>
            Directory.EnumerateFiles(phone.Data, "KeyVaultStorage", SearchOption.AllDirectories).Any();

        [Fact]
        public void FirstRunSetsAPinAndFingerprintThenSignsInAndLoadsTheRecords()
        {
            using (var phone = new PhoneTest())
            {
                // The system prompt gives up after five misses: enrolment opens it again.
                var records = phone.Run(CreatePin("135792").Append("tap OK").Concat(Enumerable.Repeat("finger fail", 5)).Append("finger ok").Concat(Permissions)
                    .Concat(new[] { "tap Done", "tap OK" }).ToArray());

                // After the fifth failure, the last "finger fail" block still shows the
                // fingerprint prompt.
                Assert.Contains("FINGERPRINT Log in", NewsAndErrorTests.After(phone, "finger fail"));
                Assert.Contains("== AuthorizationCompleteScreen", phone.Output);
                Assert.Contains("== OnBoardingCompleteScreen", phone.Output);
                // The FHIR API answers only with the token that the sign-in's code was exchanged for.
                Assert.StartsWith("== RecordSelectionScreen", records);
                Assert.Contains("Ms Samantha Jane Taylor", records);
                Assert.Contains("Riley James Taylor", records);
                Assert.Contains("Influenza (Fluad Quad): 15/04/2026", records);
            }
        }

        [Fact]
        public void CreatePinRefusesAWeakPinAndAConfirmationThatDoesNotMatch()
        {
            using (var phone = new PhoneTest())
            {
                // 1234 is refused with an alert that OK dismisses. 2468 is accepted, 2469 fails to
                // confirm it, and typing 2468 again succeeds without another Enter.
                var screen = phone.Run(new[] { "tap Get Started", "tap Make a PIN" }.Concat(PhoneTest.Keys("1234")).Concat(new[] { "key Enter", "answer OK" })
                    .Concat(PhoneTest.Keys("2468")).Append("key Enter").Concat(PhoneTest.Keys("2469")).Concat(PhoneTest.Keys("2468")).ToArray());

                Assert.Contains("ALERT Please enter a different PIN: The chosen PIN is insecure because it has all numbers in order", phone.Output);
                Assert.Contains("The entered PINs do not match. Please try again.", phone.Output);
                Assert.StartsWith("== BiometricsEnrolOnBoardingScreen", screen);
            }
        }

        [Fact]
        public void EnvironmentPinsSwitchToTheDemoAndTestApis()
        {
            // The demo sign-in takes the test user the screen compares against.
            var password = (string)typeof(MobileHR.Views.MyGovSignInDemoScreen).GetField("TestPassword", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            using (var phone = new PhoneTest())
            {
                // 84848484 selects the demo API. "answer Yes" accepts the prompt that follows the
                // PIN, "tap Not now" skips fingerprints, and a wrong password is tried first to
                // see the refusal.
                var settings = phone.Run(CreatePin("84848484").Concat(new[] { "answer Yes", "tap Not now" }).Concat(Permissions)
                    .Concat(new[] { "type usernameEntry AB123456", "type passwordEntry wrong", "tap Sign in", "answer OK", "type passwordEntry " + password, "tap Sign in", "tap Done", "tap OK", "tap MoreIcon" }).ToArray());

                Assert.Contains("ALERT Please try again: The username or password entered was incorrect.", phone.Output);
                Assert.Contains("Riley James Taylor", phone.Output);
                Assert.Contains("Environment: Demo", settings);
                Assert.Contains("2 records", settings);
            }
            using (var phone = new PhoneTest())
            {
                // 42424242 selects the test environment, which reaches the records without the
                // demo sign-in fields.
                var settings = phone.Run(CreatePin("42424242").Concat(new[] { "answer Yes", "tap Not now" }).Concat(Permissions)
                    .Concat(new[] { "tap Done", "tap OK", "tap MoreIcon" }).ToArray());

                Assert.Contains("Riley James Taylor", phone.Output);
                Assert.Contains("Environment: Test", settings);
                Assert.Contains("2 records", settings);
            }
        }

        [Fact]
        public void ForgotPinWipesSecureStorageAndSettingsAfterTwoConfirmations()
        {
            using (var phone = new PhoneTest())
            {
                phone.Run(CreatePin("135792").Append("tap Not now").ToArray());
                Assert.True(SecureStorageExists(phone));

                // The first confirmation is cancelled, to show that nothing is wiped until "Yes,
                // Reset" is chosen.
                var welcome = phone.Run("tap Forgot your PIN?", "tap Reset all content", "answer Cancel", "tap Reset all content", "answer Yes, Reset");
                Assert.Contains("ALERT Reset all content and settings?", phone.Output);
                Assert.StartsWith("== WelcomeScreen", welcome);
                Assert.False(SecureStorageExists(phone));

                // A run with no commands still lands on the welcome screen, so the reset lasts.
                Assert.StartsWith("== WelcomeScreen", phone.Run());
            }
        }
    }
}
