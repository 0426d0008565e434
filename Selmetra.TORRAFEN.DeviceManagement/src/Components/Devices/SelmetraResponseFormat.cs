/*
 * Body layouts a response can have: none, ASCII, key-value array or blocks.
 */
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices {
    public enum SelmetraResponseFormat {
        NoData,
        Ascii,
        QrArray,
        BlockVarLength,
        BlockFixedLength,
        BlockDirty,
        BlockVarLengthNoTerminator,
    }
}
