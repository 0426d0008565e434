/*
 * Checks TORRAFEN_SettingControl against a temporary data folder, disposed after each test.
 * Settings saved by one instance are loaded by a new one. A Settings.xml that cannot be read gives
 * defaults, and those defaults are written back.
 */
using System;
using System.IO;
using Selmetra.TORRAFEN.SubsystemControl.Control;
using Xunit;

namespace TORRAFEN.Tests
{
    public class SettingControlTests : IDisposable
    {
        private readonly TempDataDir data = new TempDataDir();

        public void Dispose() => data.Dispose();

        [Fact]
        public void SettingsSavedInTheDataFolderAreLoadedByANewInstance()
        {
            var settings = new TORRAFEN_SettingControl();
            settings.LoadSettings();
            // LoadSettings on its own writes Settings.xml when the folder has none.
            Assert.True(File.Exists(Path.Combine(data.Folder, "Settings.xml")));
            settings.LanguageIdSelected = "GER";
            settings.ScreensPerPageValue = "6";
            settings.SaveSettings();

            var reloaded = new TORRAFEN_SettingControl();
            reloaded.LoadSettings();
            Assert.Equal("GER", reloaded.LanguageIdSelected);
            Assert.Equal("6", reloaded.ScreensPerPageValue);
        }

        [Fact]
        public void ACorruptSettingsFileIsReplacedByTheDefaults()
        {
            File.WriteAllText(Path.Combine(data.Folder, "Settings.xml"), "not a settings file");
            var settings = new TORRAFEN_SettingControl();
            settings.LoadSettings();
            // The defaults are the languages ENU, FRA and GER and 3 screens per page. The
            // rewritten file then contains ScreensPerPageValue.
            Assert.Equal("ENU,FRA,GER", settings.LanguageIDs);
            Assert.Equal("3", settings.ScreensPerPageValue);
            Assert.Contains("ScreensPerPageValue", File.ReadAllText(Path.Combine(data.Folder, "Settings.xml")));
        }
    }
}
