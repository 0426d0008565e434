/*
 * Holds trace information for four channels, A to D, and works out for each channel whether it is
 * enabled from that channel's timestamp.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// channel info block class
    /// </summary>
    public class SelmetraChannelInfo
    {
        // constructors
        public SelmetraChannelInfo()
        {
        }

        // properties
        public TraceInfoType ChannelA { get; set; }

        public TraceInfoType ChannelB { get; set; }

        public TraceInfoType ChannelC { get; set; }

        public TraceInfoType ChannelD { get; set; }

        /// <summary>
        /// A channel counts as enabled when its TimeStamp year is anything but 1, so a TimeStamp
        /// left at the default DateTime value marks it disabled; the B, C and D properties apply
        /// the same test.
        /// </summary>
        public bool ChannelAEnabled
        {
            get
            {
                var infoTypeA = ChannelA;
                return infoTypeA.TimeStamp.Year != 1;
            }
        }

        public bool ChannelBEnabled
        {
            get
            {
                var infoTypeB = ChannelB;
                return infoTypeB.TimeStamp.Year != 1;
            }
        }

        public bool ChannelCEnabled
        {
            get
            {
                var infoTypeC = ChannelC;
                return infoTypeC.TimeStamp.Year != 1;
            }
        }

        public bool ChannelDEnabled
        {
            get
            {
                var infoTypeD = ChannelD;
                return infoTypeD.TimeStamp.Year != 1;
            }
        }
    }
}
