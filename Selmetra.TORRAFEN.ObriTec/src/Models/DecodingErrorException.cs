/*
 * Exception type that forwards a message, and optionally an inner cause, to the base Exception
 * constructors.
 */
using System;

namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public class DecodingErrorException : Exception
    {
        
        public DecodingErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DecodingErrorException(string message) : base(message)
        {
        }
    }
}
