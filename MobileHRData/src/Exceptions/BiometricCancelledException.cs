/*
 * Exception type carrying only an optional message; handlers tell it apart by type.
 */
using System;

namespace MobileHR.Data.Exceptions {
    public class BiometricCancelledException : Exception {
        public BiometricCancelledException() { }
        public BiometricCancelledException(string message) : base(message) { }
    }
}
