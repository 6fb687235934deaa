/*
 * Checks PinValidation.Validate against one PIN per rule, expecting that rule's exact message, or
 * null for an accepted PIN.
 */
using MobileHR.Data;
using Xunit;

namespace MobileHR.Tests
{
    public class PinValidationTests
    {
        [Theory]
        [InlineData("123", "PIN must contain 4-8 digits")]
        [InlineData("123456789", "PIN must contain 4-8 digits")]
        [InlineData("12a4", "PIN contains invalid characters")]
        [InlineData("1222", "The chosen PIN is insecure because it has more than 2 repeated numbers")]
        [InlineData("3456", "The chosen PIN is insecure because it has all numbers in order")]
        [InlineData("4321", "The chosen PIN is insecure")]
        [InlineData("90210", "The chosen PIN is insecure")]
        [InlineData("2122", null)]
        [InlineData("84848484", null)]
        public void EachRuleGivesItsMessage(string pin, string expected)
        {
            // Validate must return true exactly when no message is expected. 1222 fails with three
            // 2s in a row, while 2122 passes although it holds three 2s that are apart.
            Assert.Equal(expected == null, PinValidation.Validate(pin, out var message));
            Assert.Equal(expected, message);
        }
    }
}
