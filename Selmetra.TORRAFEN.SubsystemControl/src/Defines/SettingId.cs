/*
 * Setting keys as string constants whose values equal their own names, so a rename must change
 * both. Most properties of TORRAFEN_ISettingControl share these names, and as consts the strings
 * are compiled into callers.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public static class SettingId
    {
        public const string FilterFieldIndex = "FilterFieldIndex";
        public const string Languages = "Languages";
        public const string LanguageIDs = "LanguageIDs";
        public const string LanguageIDSelected = "LanguageIDSelected";
        public const string ScreensPerPageValue = "ScreensPerPageValue";
        public const string SnapshotScreenWidthHome = "SnapshotScreenWidthHome";
        public const string ThemeSelected = "ThemeSelected";
        public const string PrintHeaderText = "PrintHeaderText";
        public const string PrintFooterText = "PrintFooterText";
        public const string CustomLogoImagePath = "CustomLogoImagePath";
    }
}
