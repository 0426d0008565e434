using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface
{
    public static class BrushExtension
    {
        /// <summary>
        /// The colour of a solid brush (the channel colour the data log paints an axis with);
        /// transparent for any other brush.
        /// </summary>
        public static Color ExtractColor(this Brush brush)
        {
            return (brush as SolidColorBrush)?.Color ?? Colors.Transparent;
        }
    }
}
