/*
 * Checks that an arbitrary key string fails validation and that, once the settings are
 * initialized, no valid activation key counts as registered.
 */
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Xunit;

namespace TORRAFEN.Tests
{
    public class ActivationKeyTests
    {
        [Fact]
        public void AWrongKeyIsRefusedAndNoValidKeyIsRegistered()
        {
            AppSettings.InitializeSettings();
            Assert.False(ActivationKey.IsActivationKeyValid("11111-22222-33333"));
            Assert.False(ActivationKey.IsValidActivationKeyRegistered());
        }
    }
}
