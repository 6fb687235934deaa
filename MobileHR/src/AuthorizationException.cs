/*
 * Declares an exception type that carries a message and its causing exception.
 */
using System;

namespace MobileHR
{
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
