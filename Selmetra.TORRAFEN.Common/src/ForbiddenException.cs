using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Thrown by a member that may not be used on the object at hand.
    /// </summary>
    public class ForbiddenException : Exception
    {
        public ForbiddenException()
        {
        }

        public ForbiddenException(string message) : base(message)
        {
        }
    }
}
