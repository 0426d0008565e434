using System.IO;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PNG
{
    /// <summary>
    /// Opens PNG data, from a file or from memory, for reading.
    /// </summary>
    public static class FileHelper
    {
        public static PngReader CreatePngReader(string fileName)
        {
            return new PngReader(Hjg.Pngcs.FileHelper.OpenFileForReading(fileName), fileName);
        }

        public static PngReader CreatePngReader(Stream stream)
        {
            return new PngReader(stream);
        }
    }
}
