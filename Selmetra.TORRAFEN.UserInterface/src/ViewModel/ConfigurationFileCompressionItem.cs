/*
 * Pairs a compression level with its translated label, looked up once at construction from a
 * translation key chosen per level; a level other than None, BestSpeed or BestCompression throws
 * ArgumentOutOfRangeException.
 */
using Selmetra.TORRAFEN.AppSettings;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class ConfigurationFileCompressionItem
    {
        public ConfigurationFileCompressionItem(CompressionLevel compressionLevel)
        {
            CompressionLevel = compressionLevel;
            var key = compressionLevel switch
            {
                CompressionLevel.None => "FileCompressionNone",
                CompressionLevel.BestSpeed => "FileCompressionBestSpeed",
                CompressionLevel.BestCompression => "FileCompressionBestCompression",
                _ => throw new System.ArgumentOutOfRangeException()
            };
            Label = ViewModelLocator.TranslationControl.Translate(key);
        }
        
        public CompressionLevel CompressionLevel { get; }
        public string Label { get;  }
    }
}
