/*
 * Toggles a TransparencyMode between Disabled and Enabled.
 */
using System;

namespace Selmetra.TORRAFEN.UserInterface
{
    public static class TransparencyModeExtension
    {
        public static TransparencyMode GetNext(this TransparencyMode mode)
        {
            switch (mode)
            {
                case TransparencyMode.Disabled:
                    return TransparencyMode.Enabled;
                case TransparencyMode.Enabled:
                    return TransparencyMode.Disabled;
                default:
                    // Any other value, such as an integer cast to the enum, throws rather than
                    // falling back to a default.
                    throw new ArgumentOutOfRangeException("mode", mode, null);
            }
        }
    }
}
