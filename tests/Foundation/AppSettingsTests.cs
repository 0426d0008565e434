/*
 * Checks that a changed grid mode persists: it is set through the shared settings entries, read
 * back by a freshly constructed entries object for the same version, and then restored.
 */
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Xunit;

namespace TORRAFEN.Tests
{
    public class AppSettingsTests
    {
        [Fact]
        public void SettingsAreStoredInTheRegistryAndReadBack()
        {
            AppSettings.InitializeSettings();
            var entries = AppSettings.AppRegistryEntries;
            var before = entries.GridMode;
            try
            {
                entries.GridMode = before.GetNext();
                var reopened = new AppRegistryEntries(AppSettings.SelmetraViewVersion);
                Assert.Equal(before.GetNext(), reopened.GridMode);
            }
            finally
            {
                // Restoring in finally keeps the stored setting as it was, even when the assertion
                // fails.
                entries.GridMode = before;
            }
        }
    }
}
