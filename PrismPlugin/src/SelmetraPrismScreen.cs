/*
 * Holds one Prism screen capture. The constructor sets up two 256-entry color tables, and
 * DecodePNG turns the PNG bytes popped from blockData into image and a Bitmap copy in bitmap.
 */
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using System;
using System.Drawing;
using System.IO;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    /// <summary>
    /// Screen class for SelmetraPrism screens.
    /// </summary>
    public class SelmetraPrismScreen : SelmetraScreen
    {
        /////////////////////////////////////////////////////
        // Constants

        private const int Width = 640;
        private const int Height = 480;
        private const int NumColours = 4 * 24;
        private const int ColorMapSize = 256;
        private const string SignatureRLE = "FBRLE2D";

        /// <summary>
        /// Kept as a field because an Image created with Image.FromStream needs its stream to stay
        /// open for as long as the image is used.
        /// </summary>
        private MemoryStream imageStream;

        public SelmetraPrismScreen() : base(null)
        {
          bitmap = null;
          colorMap = new Color[ColorMapSize];
          blackwhiteMap = new Color[ColorMapSize];
        }

        public void DecodePNG()
        {
            // Cleared first so that a failed decode, whose exception is swallowed below, leaves
            // image null.
            image = null;
            byte[] imgData = blockData.PopArray();
            // just for debug
            FileUtils.SaveBinaryFile("tmpScreen.png", imgData);

            try
            {
                imageStream = new MemoryStream(imgData);
                image = Image.FromStream(imageStream);
                
                if (image != null)
                {
                    bitmap = new Bitmap(image);
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
