/*
 * Exception type carrying only a message, with no extra data.
 */
using System;

namespace FogProModule.Exceptions
{
    internal class ProjectUpdateException : Exception
    {
        public ProjectUpdateException(string message)
            : base(message)
        {
        }
    }
}
