/*
 * Holds separate width and height factors for resizing a System.Drawing.Size: Mul multiplies by
 * them and Div divides by them.
 */
using System.Drawing;

namespace Selmetra.TORRAFEN.UserInterface
{
    public class Scale
    {
        public readonly double WidthMultiplier;
        public readonly double HeightMultiplier;

        public Scale(double widthMultiplier, double heightMultiplier)
        {
            this.HeightMultiplier = heightMultiplier;
            this.WidthMultiplier = widthMultiplier;
        }

        public Size Mul(Size size)
        {
            // The cast to int drops the fraction, e.g. width 101 times 1.5 gives 151.5, stored as
            // 151.
            return new Size((int)(size.Width * this.WidthMultiplier), (int)(size.Height * this.HeightMultiplier));
        }

        public Size Div(Size size)
        {
            // Because both methods drop fractions, Div(Mul(size)) can differ from size: 151 / 1.5
            // gives 100, not 101.
            return new Size((int)(size.Width / this.WidthMultiplier), (int)(size.Height / this.HeightMultiplier));
        }
    }
}
