/*
 * Key-press modes a device reports through ISelmetraDevice.KeyMode.
 */
namespace Selmetra.TORRAFEN.DeviceManagement;

public enum SelmetraDeviceKeyMode {
    Synchronized,
    Concurrent
}
