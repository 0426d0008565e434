/*
 * Holds a device screen image. DecodePNG takes the array returned by blockData.PopArray(), saves
 * it to a temporary file, then tries to load it into image and a bitmap copy.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Utils;

namespace PrismPlugin
{
    public class SelmetraPrismScreen : SelmetraScreen
	{
        private const int Width = 640;
        private const int Height = 480;
        private const int NumColours = 96;
        private const int ColorMapSize = 256;
        private const string SignatureRLE = "FBRLE2D";

        private MemoryStream imageStream;

        public SelmetraPrismScreen()
        {
            this.bitmap = null;

            this.colorMap = new Color[ColorMapSize];
            this.blackwhiteMap = new Color[ColorMapSize];
        }

        public void DecodePNG()
        {
            image = null;

            var data = blockData.PopArray();

            // Save the screen image in a temporary file
		    FileUtils.SaveBinaryFile ("tmpScreen.png", data);

            // On a decode failure the exception is swallowed, image stays null and bitmap keeps
            // its earlier value.
            try
            {
                // The stream stays in a field because a GDI+ image read from a stream needs that
                // stream kept open.
                imageStream = new MemoryStream(data);
                image = Image.FromStream(imageStream);
                if (image != null)
                {
                    this.bitmap = new Bitmap(image);
                }
            }
            catch (Exception)
            {
                // Unknown image, ignore
            }
        }
    }
}
