/*
 * Image helpers for the UI. ApplyWatermarkBs draws a copy of a System.Drawing image with the logo
 * bitmap from the project resources blended on top. It then converts the result into a WPF
 * BitmapSource through a temporary GDI bitmap handle, which the gdi32 DeleteObject import
 * releases.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selmetra.TORRAFEN.UserInterface.Properties;

namespace Selmetra.TORRAFEN.UserInterface.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// GDI handles from Bitmap.GetHbitmap are not reclaimed by the garbage collector, so each
        /// one must be passed here after use.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// LEGACY METHOD
        /// </summary>
        /// <param name="pngStream"></param>
        /// <returns></returns>
        public static System.Drawing.Image GetImageFromPngStream(byte[] pngStream)
        {
            return null;

        }

        /// <summary>
        /// LEGACY METHOD
        /// </summary>
        /// <param name="source">the bitmap</param>
        /// <param name="xPos">X position of the watermark</param>
        /// <param name="yPos">Y position of the watermark</param>
        /// <param name="sizeMultiplier">size multiplier of the watermark</param>
        /// <param name="opacity">opacity of the watermark</param>
        /// <returns></returns>
        public static bool ApplyWatermarkToImage(System.Drawing.Image source, int xPos, int yPos, float sizeMultiplier, float opacity)
        {
            
            return true;

        }

        /// <summary>
        /// The result keeps the source's pixel size. xPos and yPos are the watermark's top-left
        /// corner in source pixels, and sizeMultiplier scales the logo. opacity multiplies the
        /// logo's alpha, so 1 keeps it as drawn and 0 hides it.
        /// </summary>
        public static BitmapSource ApplyWatermarkBs(System.Drawing.Image source, int xPos, int yPos, float sizeMultiplier, float opacity)
        {
            
            using (System.Drawing.Bitmap watermark = Selmetra.TORRAFEN.UserInterface.Properties.Resources.SELMETRA_logo)
            {
                
                // A fresh canvas the size of the source, so the source is copied and never drawn
                // on.
                using (Bitmap image = new Bitmap(source.Width, source.Height))
                {

                    using (Graphics g = Graphics.FromImage(image))
                    {
                        //here is the full modified image

                        Rectangle irect = new Rectangle(0, 0, source.Width, source.Height);
                        // Using the same rectangle as source and destination copies the picture
                        // 1:1 with no scaling.
                        g.DrawImage(source, irect, irect, System.Drawing.GraphicsUnit.Pixel);

                        //create a color matrix object  
                        ColorMatrix matrix = new ColorMatrix();

                        //set the opacity  
                        matrix.Matrix33 = opacity;

                        //create image attributes  
                        ImageAttributes attributes = new ImageAttributes();

                        //set the color(opacity) of the image  
                        attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                        // Example: a 200 by 80 logo with sizeMultiplier 0.5 gives a 100 by 40
                        // destination. The int casts below truncate, so a width of 7.5 becomes 7.
                        float width = watermark.Width * sizeMultiplier;
                        float height = watermark.Height * sizeMultiplier;
                        float positionX = xPos;
                        float positionY = yPos;
                        

                        Rectangle wrect = new Rectangle((int) positionX, (int) positionY, (int) width, (int) height);


                        // The whole logo is scaled into wrect through the attributes carrying the
                        // alpha matrix; any part outside the canvas is clipped.
                        g.DrawImage(watermark, wrect, 0, 0, watermark.Width, watermark.Height, GraphicsUnit.Pixel, attributes);
                        g.Save();



                        
                    }

                    
                    // The Graphics block has ended by here, so all drawing is in image before the
                    // handle is taken.
                    IntPtr hBitmap = image.GetHbitmap();
                    try
                    {
                        // Int32Rect.Empty converts the whole bitmap and FromEmptyOptions keeps its
                        // size; the finally deletes the handle whether or not the conversion
                        // throws.
                        return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(hBitmap);
                    }
                }
                
                
                
            }

        }
    }
}
