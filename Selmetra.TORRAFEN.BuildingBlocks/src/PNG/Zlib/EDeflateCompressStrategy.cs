/*
 * Names three deflate compression strategies with explicit integer values zero to two.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.PNG.Zlib
{
    /// <MetaDataID>{8770a96f-4544-46ae-8fc4-029553551150}</MetaDataID>
    public enum EDeflateCompressStrategy
    {
        Filtered = 0,
        Huffman = 1,
        Default = 2
    }
}
