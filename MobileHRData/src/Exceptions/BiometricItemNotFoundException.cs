/*
 * Message-only exception type; catch blocks distinguish it by its type alone.
 */
using System;

namespace MobileHR.Data.Exceptions {
    public class BiometricItemNotFoundException : Exception {
        public BiometricItemNotFoundException() { }
        public BiometricItemNotFoundException(string message) : base(message) { }
    }
}
