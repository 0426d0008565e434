using System.Drawing.Imaging;
using System.Linq;

namespace Selmetra.TORRAFEN.UserInterface
{
    public static class ImageFormatExtension
    {
        /// <summary>
        /// The usual file name extension of an image format, e.g. ".png" (the first one its
        /// encoder names, in lower case).
        /// </summary>
        public static string GetFileNameExtension(this ImageFormat format)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(b => b.FormatID == format.Guid);
            return codec.FilenameExtension.Split(';')[0].TrimStart('*').ToLowerInvariant();
        }
    }
}
