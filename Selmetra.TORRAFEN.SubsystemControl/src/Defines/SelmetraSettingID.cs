/*
 * Two setting numbers: 200 for channel on/off and 300 for reading on/off.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraSettingID
    {
        ChannelOnOff = 200,
        ReadingOnOff = 300
    }
}
