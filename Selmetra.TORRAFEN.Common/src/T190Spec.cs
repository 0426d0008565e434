using System;
using System.Linq;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What a T190's model number tells: its generation and its number of input channels.
    /// </summary>
    public class T190Spec
    {
        /// <summary>
        /// The Series 2 models, those the older serial detector accepts.
        /// </summary>
        private static readonly string[] Series2Models =
            { "190-060", "190-102", "190-104", "190-202", "190-204", "190-502", "190-504", "MDA-510", "MDA-550", "190-062" };

        private const string Images = "/Selmetra.TORRAFEN.UserInterface;component/Images/";

        private readonly bool mda;

        private T190Spec(T190Series series, int channels, bool mda)
        {
            Series = series;
            Channels = channels;
            this.mda = mda;
        }

        public T190Series Series { get; }

        public int Channels { get; }

        /// <summary>
        /// Every T190 here reads out its reports (DeviceManagement does so for Series 2 and 3 alike).
        /// </summary>
        public T190Flavor Flavor => T190Flavor.Digital;

        public DeviceTypeHashLegacy DeviceType =>
            mda ? DeviceTypeHashLegacy.Selmetra190_MDA_AD5
            : Series == T190Series.Series3
                ? Channels == 4 ? DeviceTypeHashLegacy.Selmetra190_XXIV_AD6 : DeviceTypeHashLegacy.Selmetra190_XXII_AD2
                : Channels == 4 ? DeviceTypeHashLegacy.Selmetra190_VoltScope_2X4 : DeviceTypeHashLegacy.Selmetra190_VoltScope_2X2;

        /// <summary>
        /// The instrument's picture in the main window's instrument bar (the user interface has one
        /// for all).
        /// </summary>
        public string SmallImageSource => Images + "device_small.png";

        /// <summary>
        /// The instrument's picture in the remote control view (the user interface's picture of the
        /// model).
        /// </summary>
        public string BigImageSource =>
            Images + (mda ? "Selmetra190-2X4-MDA.png"
                : Series == T190Series.Series3 ? (Channels == 4 ? "Selmetra190-XX4-Series3.png" : "Selmetra190-XX2-Series3.png")
                : Channels == 4 ? "Selmetra190-XX4.png" : "Selmetra190-2X2.png");

        /// <summary>
        /// A model number "190-…" or "MDA-…" is a T190: one of the Series 2 models or else a Series 3.
        /// Those ending in 4 and the MDA have four channels, the others two. Anything else gives
        /// false and a null spec.
        /// </summary>
        public static bool TryCreate(string modelNumber, out T190Spec spec)
        {
            spec = null;

            if (modelNumber == null
                || !(modelNumber.StartsWith("190-", StringComparison.Ordinal) || modelNumber.StartsWith("MDA-", StringComparison.Ordinal)))
            {
                return false;
            }

            spec = new T190Spec(
                Series2Models.Contains(modelNumber) ? T190Series.Series2 : T190Series.Series3,
                modelNumber.EndsWith("4", StringComparison.Ordinal) || modelNumber.StartsWith("MDA-", StringComparison.Ordinal) ? 4 : 2,
                modelNumber.StartsWith("MDA-", StringComparison.Ordinal));
            return true;
        }
    }
}
