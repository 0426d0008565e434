using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Thrown by a member whose older implementation is known to be wrong and is not to be used.
    /// </summary>
    public class FaultyLegacyCodeException : Exception
    {
        public FaultyLegacyCodeException()
        {
        }

        public FaultyLegacyCodeException(string message) : base(message)
        {
        }
    }
}
