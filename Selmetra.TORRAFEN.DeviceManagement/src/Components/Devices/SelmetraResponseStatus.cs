/*
 * Status byte values 0x30 to 0x36 cover one acknowledge and six failure kinds; StatusDecoder
 * rejects any other byte.
 */
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices {
    public enum SelmetraResponseStatus : byte {
        SelmetraAck = 0x30,
        SelmetraNackSyntaxError = 0x31,
        SelmetraNackExecutionError = 0x32,
        SelmetraNackSyncError = 0x33,
        SelmetraNackCommError = 0x34,
        SelmetraNackUnknown = 0x35,
        SelmetraNackTestFailed = 0x36,
    }
}
