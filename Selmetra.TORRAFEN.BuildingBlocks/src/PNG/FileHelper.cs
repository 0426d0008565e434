using System.IO;
using Hjg.Pngcs;

namespace Selmetra.TORRAFEN.BuildingBlocks.PNG
{
    /// <summary>
    /// Opens PNG data for reading with the pngcs library.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// A reader over the stream, e.g. to read the image's metadata.
        /// </summary>
        public static PngReader CreatePngReader(Stream stream)
        {
            return new PngReader(stream);
        }
    }
}
