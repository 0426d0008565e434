// Stand-in for the ComponentOne WPF theming library (C1.WPF.Theming), written for TORRAFEN.
using System.Windows;

namespace C1.WPF.Theming
{
    /// <summary>
    /// A named theme holding a resource dictionary. The stand-in themes carry no styles of their
    /// own, so their dictionaries are empty; the program's own style files give the look.
    /// </summary>
    public abstract class C1Theme
    {
        private readonly ResourceDictionary resources = new ResourceDictionary();

        /// <summary>The resources of theme, to be merged into an application's resources.</summary>
        public static ResourceDictionary GetCurrentThemeResources(C1Theme theme)
        {
            return theme?.resources;
        }
    }
}
