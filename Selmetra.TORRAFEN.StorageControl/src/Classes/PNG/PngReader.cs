using System.IO;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PNG
{
    /// <summary>
    /// Reads a PNG image and its metadata (text chunks such as "Creation Time"); the work is done
    /// by the pngcs library's reader.
    /// </summary>
    public class PngReader : Hjg.Pngcs.PngReader
    {
        public PngReader(Stream inputStream) : base(inputStream)
        {
        }

        public PngReader(Stream inputStream, string filename) : base(inputStream, filename)
        {
        }
    }
}
