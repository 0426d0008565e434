using System.Drawing.Imaging;
using System.IO;

namespace Selmetra.TORRAFEN.StorageControl
{
    /// <summary>
    /// The image format a file name's extension stands for.
    /// </summary>
    internal static class ImageFormatExtension
    {
        /// <summary>
        /// E.g. "shot.PNG" gives Png; false for an extension that names no image format.
        /// </summary>
        public static bool TryGetFormatFromFileName(string fileName, out ImageFormat format)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png":
                    format = ImageFormat.Png;
                    return true;
                case ".bmp":
                    format = ImageFormat.Bmp;
                    return true;
                case ".jpg":
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    return true;
                case ".gif":
                    format = ImageFormat.Gif;
                    return true;
                case ".tif":
                case ".tiff":
                    format = ImageFormat.Tiff;
                    return true;
                default:
                    format = null;
                    return false;
            }
        }
    }
}
