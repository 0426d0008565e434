/*
 * Holds the fixed list of available themes and resolves names against it. The selected theme comes
 * from the settings' ThemeSelected string. It falls back to the first list entry when that string
 * is empty or unknown. SetSelectedTheme applies a named theme to the running application, and for
 * an unknown name it only logs.
 */
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.UserInterface.Utils;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Themes
{
    public class ThemeAdapter
    {
        private readonly ILogger log = Selmetra.TORRAFEN.Logger.Log.ForContext<ThemeAdapter>();

        public readonly Theme[] Themes =
        {
            new Theme("ExpressionDark"),
            new Theme("ExpressionDarkLarge"),
        };

        public Theme GetSelectedTheme() => GetConfiguredThemeOrDefault() ?? Themes.First();

        public void SetSelectedTheme(string name)
        {
            var newTheme = GetThemeByName(name);            
            newTheme?.Apply(Application.Current);            
        }

        private Theme GetConfiguredThemeOrDefault()
        {
            string themeName = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected;
            if (!string.IsNullOrEmpty(themeName))
                return GetThemeByName(themeName);
            return null;
        }

        private Theme GetThemeByName(string name)
        {
            // Names compare case-sensitively, and SingleOrDefault throws if two entries share a
            // name, so names in Themes must be unique.
            var theme = Themes.SingleOrDefault(b => b.FileNameWithoutExtension == name);
            
            if (theme == null)
                log.Error("invalid theme name " + name);
            
            return theme;
        }
    }
}
