/*
 * Extends ISettingControl with typed int and string properties for the application's settings,
 * most named like the SettingId keys. ResaveSettings is its only method.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Settings;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common
{
    public interface TORRAFEN_ISettingControl : ISettingControl
    {
        int FilterFieldIndex { get; set; }
        int DefaultCountOfHarm { get; set; }
        string Languages { get; set; }
        string LanguageIDs { get; set; }
        string LanguageIdSelected { get; set; }
        string ScreensPerPageValue { get; set; }
        int SnapshotScreenWidthHome { get; set; }
        string ThemeSelected { get; set; }
        string PrintHeaderText { get; set; }
        string PrintFooterText { get; set; }
        string CustomLogoImagePath { get; set; }
        void ResaveSettings();
    }
}
