/*
 * Draws a logo resource over a copy of a GDI+ image at a chosen position, scale and opacity, then
 * hands the result to WPF as a BitmapSource. The GDI bitmap handle made for that conversion is
 * released through the imported DeleteObject once WPF has built its source.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Selmetra.TORRAFEN.UserInterface.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Bitmap.GetHbitmap creates a GDI handle that garbage collection does not track, so each
        /// handle made below must be released through this call.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static Image GetImageFromPngStream(byte[] pngStream)
        {
            Image retVal = null;
            return retVal;
        }

        public static bool ApplyWatermarkToImage(Image source, int xPos, int yPos, float sizeMultiplier, float opacity)
        {
            return true;
        }

        public static System.Windows.Media.Imaging.BitmapSource ApplyWatermarkBs(Image source, int xPos, int yPos, float sizeMultiplier, float opacity)
        {
            System.Windows.Media.Imaging.BitmapSource retVal;

            using (Bitmap watermark = Properties.Resources.SELMETRA_logo)
            {
                using (Bitmap newImage = new Bitmap(source.Width, source.Height))
                {
                    using (Graphics g = Graphics.FromImage(newImage))
                    {
                        Rectangle destRect = new Rectangle(0, 0, source.Width, source.Height);
                        // Source and destination rectangles are the same, so the source is copied
                        // pixel for pixel with no scaling.
                        g.DrawImage(source, destRect, destRect, GraphicsUnit.Pixel);

                        // A new ColorMatrix is the identity, so only the alpha factor changes.
                        // Example: opacity 0.5 halves the alpha of every logo pixel.
                        ColorMatrix colorMatrix = new ColorMatrix();
                        colorMatrix.Matrix33 = opacity;

                        ImageAttributes imageAttributes = new ImageAttributes();
                        imageAttributes.SetColorMatrix(colorMatrix,
                        ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                        // The logo is scaled by sizeMultiplier and the result is cut to whole
                        // pixels. Example: a 200x80 logo with multiplier 0.5 becomes a 100x40 box
                        // at (xPos, yPos).
                        Rectangle rectAdjusted = new Rectangle(xPos, yPos, (int)(watermark.Width * sizeMultiplier), (int)(watermark.Height * sizeMultiplier));

                        g.DrawImage(watermark, rectAdjusted, 0, 0, watermark.Width, watermark.Height, GraphicsUnit.Pixel, imageAttributes);
                        g.Save();
                    }

                    IntPtr hBitmap = newImage.GetHbitmap();
                    // The finally block frees the handle even if the conversion throws.
                    try
                    {
                        retVal = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
            }

            return retVal;
        }
    }
}
