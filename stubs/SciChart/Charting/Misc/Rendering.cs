// Stand-in for the SciChart charting library (render surfaces, engine and theme settings), written for TORRAFEN.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Drawing.HighQualityRasterizer
{
    /// <summary>Names the high-quality software renderer, e.g. as the fallback engine.</summary>
    public class HighQualityRenderSurface : Control
    {
    }
}

namespace SciChart.Drawing.HighSpeedRasterizer
{
    /// <summary>Names the high-speed software renderer, e.g. as the fallback engine.</summary>
    public class HighSpeedRenderSurface : Control
    {
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// Attached settings of the hardware-accelerated renderer. They are stored on the chart and
    /// have no further effect here, as nothing is drawn.
    /// </summary>
    public static class VisualXcceleratorEngine
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(false));
        public static readonly DependencyProperty FallbackTypeProperty = DependencyProperty.RegisterAttached(
            "FallbackType", typeof(Type), typeof(VisualXcceleratorEngine), new PropertyMetadata(null));
        public static readonly DependencyProperty DowngradeWithoutExceptionProperty = DependencyProperty.RegisterAttached(
            "DowngradeWithoutException", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableImpossibleModeProperty = DependencyProperty.RegisterAttached(
            "EnableImpossibleMode", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(false));

        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

        public static void SetFallbackType(DependencyObject element, Type value) => element.SetValue(FallbackTypeProperty, value);

        public static Type GetFallbackType(DependencyObject element) => (Type)element.GetValue(FallbackTypeProperty);

        public static void SetDowngradeWithoutException(DependencyObject element, bool value) => element.SetValue(DowngradeWithoutExceptionProperty, value);

        public static bool GetDowngradeWithoutException(DependencyObject element) => (bool)element.GetValue(DowngradeWithoutExceptionProperty);

        public static void SetEnableImpossibleMode(DependencyObject element, bool value) => element.SetValue(EnableImpossibleModeProperty, value);

        public static bool GetEnableImpossibleMode(DependencyObject element) => (bool)element.GetValue(EnableImpossibleModeProperty);
    }
}

namespace SciChart.Charting
{
    /// <summary>Attached theme name of a chart, e.g. "BrightSpark"; stored only.</summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(string), typeof(ThemeManager), new PropertyMetadata(null));

        public static void SetTheme(DependencyObject element, string value) => element.SetValue(ThemeProperty, value);

        public static string GetTheme(DependencyObject element) => (string)element.GetValue(ThemeProperty);
    }
}

namespace SciChart.Charting.Common.MarkupExtensions
{
    /// <summary>Global switch for drop shadows on chart elements; stored only.</summary>
    public static class EffectManager
    {
        public static bool EnableDropShadows { get; set; } = true;
    }
}
