using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface
{
    public static class ColorExtension
    {
        /// <summary>
        /// The same colour half see-through (its alpha halved), as traces are drawn when
        /// transparency is on and as the line of a referencing trace.
        /// </summary>
        public static Color Transparent(this Color color)
        {
            return Color.FromArgb((byte)(color.A / 2), color.R, color.G, color.B);
        }
    }
}
