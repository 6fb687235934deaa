/*
 * Checks the first run on a fresh PhoneTest. With no PIN the app opens on Welcome, and entering
 * the PIN twice, separated by Enter, leads to fingerprint onboarding. A later empty run opens the
 * login screen because a PIN now exists.
 */
using System.Linq;
using Xunit;

namespace MobileHR.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshInstallOpensWelcomeAndAPinOpensLogin()
        {
            using (var phone = new PhoneTest())
            {
                Assert.StartsWith("== WelcomeScreen", phone.Run());

                var created = phone.Run(new[] { "tap Get Started", "tap Make a PIN" }
                    .Concat(PhoneTest.Keys("135792")).Append("key Enter").Concat(PhoneTest.Keys("135792")).ToArray());
                Assert.StartsWith("== BiometricsEnrolOnBoardingScreen", created);

                Assert.StartsWith("== LoginScreen", phone.Run());
            }
        }
    }
}
