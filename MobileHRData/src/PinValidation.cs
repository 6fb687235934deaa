using System;
using System.Linq;

namespace MobileHR.Data
{
    /// <summary>
    /// Rules a new PIN must pass before it is accepted, returning the first failed rule as a user
    /// message.
    /// </summary>
    public static class PinValidation
    {
        /*
         * This table has been generated from https://github.com/danielmiessler/SecLists/tree/master/Passwords/pin
         * It contains a list of commonly chosen PINs that should be avoided. The table is organized as an array
         * where each element of the array contains a list of PINs
         *
         * Array #1 - contains a list of all 4 digit PINs
         * Array #2 - contains a list of all 5 digit PINs
         * Array #3 - contains a list of all 6 digit PINs
         * Array #4 - contains a list of all 7 digit PINs
         * Array #5 - contains a list of all 8 digit PINs
         */
        static string[][] CommonPinTable = new string[][] {
           new string[]
            {
                "1234", "1111", "0000", "1212", "7777", "1004", "2000", "4444", "2222", "6969", "9999",
                "3333", "5555", "6666", "1122", "1313", "8888", "4321", "2001", "1010"
            },

            new string[]
            {
                "12345", "11111", "55555", "00000", "54321", "13579", "77777", "22222", "12321", "99999",
                "33333", "00700", "90210", "88888", "38317", "09876", "44444", "98765", "01234", "42069"
            },

            new string[]
            {
                "123456", "123123", "111111", "121212", "123321", "666666", "000000", "654321", "696969", "112233",
                "159753", "292513", "131313", "123654", "222222", "789456", "999999", "101010", "777777", "007007"
            },

            new string[]
            {
                "1234567", "7777777", "1111111", "8675309", "1234321", "0000000", "4830033", "7654321", "5201314", "0123456",
                "2848048", "7005425", "1080413", "7895123", "1869510", "3223326", "1212123", "1478963", "2222222", "5555555"
            },

            new string[]
            {
                "12345678", "11111111", "88888888", "87654321", "00000000", "12341234", "69696969", "12121212", "11223344", "12344321",
                "77777777", "99999999", "22222222", "55555555", "33333333", "44444444", "66666666", "11112222", "13131313", "10041004"
            }
        };

        /// <summary>
        /// With a value of 2, a run of three equal digits in a row is rejected, since the counter
        /// counts repeats after the first digit.
        /// </summary>
        static int PIN_ALLOWED_REPEATED_NUMBERS = 2;

        // this function will return a bool value and has two input parameters - pin and message
        // this will make sure the PIN set meets the password standard created
        public static bool Validate(string pin, out string message)
        {
            // firstly check pin length
            // we are allowing a precense PIN that is 4-8 digits in length. reject any other pin length
            if (pin.Length < 4 || pin.Length > 8)
            {
                // This bound also keeps the common PIN lookup below in range, since the table is
                // indexed by length minus 4, giving 0 to 4.
                message = "PIN must contain 4-8 digits";
                return false;
            }

            // make sure all characters in the pin are digits from [0-9]
            // this should be automatically covered with our keypad avaliable to the user
            if (!pin.ToCharArray().All(Char.IsDigit))
            {
                // A null pin is not handled; pin.Length above throws before any rule is checked.
                message = "PIN contains invalid characters";
                return false;
            }

            // make sure pin is not:
            // repeated numbers
            // incremental 
            // not a common PIN
            if (HasRepeatedNumbers(pin))
            {
                message = $"The chosen PIN is insecure because it has more than {PIN_ALLOWED_REPEATED_NUMBERS} repeated numbers";
                return false;
            }

            // Order matters only for the message shown: a PIN failing several rules reports the
            // first match, so "1111" reports repeats rather than being common.
            if (IsIncremental(pin))
            {
                message = "The chosen PIN is insecure because it has all numbers in order";
                return false;
            }

            // Lengths 4 to 8 map to the five rows, for example a 6 digit PIN checks row 2.
            if (CommonPinTable[pin.Length - 4].Contains(pin))
            {
                message = "The chosen PIN is insecure";
                return false;
            }

            message = null;
            return true;
        }

        // this function checks if a PIN has repeated numbers
        // so 2 is allowed only twice, but 222 is not allowed
        // 123 is allowed, but 111 is not allowed!
        static bool HasRepeatedNumbers(string pin)
        {
            char[] digits = pin.ToCharArray();
            // Starts at a non-digit so the first digit never counts as a repeat.
            char c = 'a';

            int count = 0;

            for (int i = 0; i < digits.Length; i++)
            {
                char digit = digits[i];

                if (c == digit)
                {
                    count++;

                    if (count >= PIN_ALLOWED_REPEATED_NUMBERS)
                    {
                        return true;
                    }
                } else
                {
                    // Only consecutive runs count: "2122" resets at the 1 and is allowed, while
                    // "1222" reaches a count of 2 on the third 2 and fails.
                    count = 0;
                }

                c = digit;
            }

            return false;
        }

        // this function checks if the PIN is incremental - meaning 
        // the items in the PIN would need to be incremental
        // 1234 would evaulate to "true" as all numbers are incremental
        // 1244 would evaulate to "false" as all numbers are not incremental
        // 321 would evaulate to "false" as it is a decremental PIN as a result of it starting with 3 not 1
        // 012343 would evalulate to "true" as it starts from 0 and then continues
        static bool IsIncremental(string pin)
        {
            char[] digits = pin.ToCharArray();
            // Any value that is not a digit minus one works, so the first digit can never continue
            // a sequence.
            int currentNumber = 100; // initialize with a random number
            int currentCount = 1;

            for (int i = 0; i < digits.Length; i++)
            {
                // convert the pin to a number value
                int digit = (int) Char.GetNumericValue(digits[i]);

                // check if it is currently incremental
                if (digit == currentNumber + 1)
                {
                    // check if the count of numbers incremented successfully
                    // adds up to the length of the PIN - means the PIN is successfully incremental
                    currentCount++;

                    // Needs roughly length minus 1 ascending steps: in "1234" the count goes 1, 2,
                    // 3 with the threshold at 3, so it fails; "1243" never gets there.
                    if (currentCount >= (pin.Length - 1))
                    {
                        return true;
                    }
                } else
                {
                    // Resetting to 0 rather than 1 means a sequence that starts after a break
                    // needs one extra step before it is rejected.
                    currentCount = 0;
                }

                currentNumber = digit;
            }

            return false;
        }
    }
}
