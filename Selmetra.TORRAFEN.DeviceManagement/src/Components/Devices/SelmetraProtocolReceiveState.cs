/*
 * Receive stages of a response, from Idle through block data to Terminator.
 */
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices {
    internal enum SelmetraProtocolReceiveState {
        Idle,
        Status,
        Data,
        BlockHeader,
        BlockData,
        BlockDirtyData,
        Checksum,
        Terminator
    }
}
