/*
 * Lists the response encodings, numbered 0 to 8 with NoData as the default value.
 */
namespace PrismPlugin
{
    public enum SelmetraWPrismResponseFormat
    {
        NoData = 0,
        JsonAscii = 1,
        BinaryData = 2,
        Ascii = 3,
        Ascii1 = 4,
        BlockVarLength = 5,
        BlockFixedLength = 6,
        BlockFixedLength1 = 7,
        BlockDirty = 8,
    }
}
