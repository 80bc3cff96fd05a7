/*
 * Defines an exception type that adds no state and passes an optional message and inner exception
 * to Exception.
 */
using System;

namespace FatturaArubaLogic
{
    public class ArubaWSInvalidGrantException : Exception
    {
        public ArubaWSInvalidGrantException()
        {
        }

        public ArubaWSInvalidGrantException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its details stay available.
        /// </summary>
        public ArubaWSInvalidGrantException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
