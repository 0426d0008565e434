using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace PrismPlugin
{
    /// <summary>
    /// Class used to convert SelmetraPrismReadingID of type <see cref="SelmetraPrismReadingIDs"/>
    /// to <see cref="SelmetraReadingID"/>
    /// and vice versa.
    /// </summary>
    public static class SelmetraPrismReadingConvert
    {
        /// <summary>
        /// Gets the reading identifier.
        /// </summary>
        /// <param name="id">The reading identifier.</param>
        /// <returns><see cref="SelmetraReadingID"/></returns>
        public static SelmetraReadingID GetFromPrismReadingID(SelmetraPrismReadingIDs id)
        {
            SelmetraReadingID flid = SelmetraReadingID.NoReading;
            // The four scope readings map in order to the main reading and sub readings 1 to 3;
            // GetFromReadingID is the exact inverse.
            switch (id)
            {
                case SelmetraPrismReadingIDs.ScopeMeasurementReading1:
                    flid = SelmetraReadingID.MainReading;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading2:
                    flid = SelmetraReadingID.SubReading1;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading3:
                    flid = SelmetraReadingID.SubReading2;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading4:
                    flid = SelmetraReadingID.SubReading3;
                    break;
                // Every other Prism reading yields NoReading.
                default:
                    break;
            }
            return flid;
        }

        /// <summary>
        /// Inverse of GetFromPrismReadingID; any reading other than main or sub 1 to 3 yields None.
        /// </summary>
        public static SelmetraPrismReadingIDs GetFromReadingID(SelmetraReadingID id)
        {
            SelmetraPrismReadingIDs prid = SelmetraPrismReadingIDs.None;
            switch (id)
            {
                case SelmetraReadingID.MainReading:
                    prid = SelmetraPrismReadingIDs.ScopeMeasurementReading1;
                    break;
                case SelmetraReadingID.SubReading1:
                    prid = SelmetraPrismReadingIDs.ScopeMeasurementReading2;
                    break;
                case SelmetraReadingID.SubReading2:
                    prid = SelmetraPrismReadingIDs.ScopeMeasurementReading3;
                    break;
                case SelmetraReadingID.SubReading3:
                    prid = SelmetraPrismReadingIDs.ScopeMeasurementReading4;
                    break;
                default:
                    break;
            }
            return prid;
        }
    }
}
