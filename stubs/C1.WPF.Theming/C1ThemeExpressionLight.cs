// Stand-in for the ComponentOne WPF theming library (C1.WPF.Theming.ExpressionLight), written for TORRAFEN.
namespace C1.WPF.Theming.ExpressionLight
{
    /// <summary>The light "Expression" theme.</summary>
    public class C1ThemeExpressionLight : C1Theme
    {
    }
}
