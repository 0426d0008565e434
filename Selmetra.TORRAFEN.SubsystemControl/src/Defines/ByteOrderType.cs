/*
 * Names the two byte orders: little-endian is 0 and big-endian is 1.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum ByteOrderType
    {
        LittleEndian = 0,
        BigEndian = 1
    }
}
