/*
 * Exception type carrying only a message, with no extra data.
 */
using System;

namespace FogProModule.Exceptions
{
    internal class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
