// Stand-in for the ComponentOne WPF theming library (C1.WPF.Theming.ExpressionDark), written for TORRAFEN.
namespace C1.WPF.Theming.ExpressionDark
{
    /// <summary>The dark "Expression" theme.</summary>
    public class C1ThemeExpressionDark : C1Theme
    {
    }
}
