/*
 * Translates reading identifiers in both directions between the Prism-specific enum and the
 * generic SelmetraReadingID enum, and returns None for anything without a counterpart.
 */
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
            // Starting at None lets the default branch return None without assigning anything.
            SelmetraReadingID readingId = SelmetraReadingID.None;
            // The four scope readings map in order to measurement readings 1 to 4;
            // GetFromReadingID is the exact inverse.
            switch (id)
            {
                case SelmetraPrismReadingIDs.ScopeMeasurementReading1:
                    // The first Prism scope reading maps to the shared
                    // MeasurementReading1OrMeterAbsoluteReading value rather than to a scope-named
                    // one, and the reverse lookup maps that value back.
                    readingId = SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading2:
                    readingId = SelmetraReadingID.ScopeMeasurementReading2;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading3:
                    readingId = SelmetraReadingID.ScopeMeasurementReading3;
                    break;
                case SelmetraPrismReadingIDs.ScopeMeasurementReading4:
                    readingId = SelmetraReadingID.ScopeMeasurementReading4;
                    break;
                // Every other Prism reading yields None.
                default:
                    break;
            }
            return readingId;
        }

        /// <summary>
        /// Only the four generic values handled below yield a Prism ID, so a round trip through
        /// both methods keeps the four scope readings and turns every other Prism reading into
        /// None.
        /// </summary>
        public static SelmetraPrismReadingIDs GetFromReadingID(SelmetraReadingID id)
        {
            SelmetraPrismReadingIDs prismReadingId = SelmetraPrismReadingIDs.None;
            switch (id)
            {
                case SelmetraReadingID.MeasurementReading1OrMeterAbsoluteReading:
                    prismReadingId = SelmetraPrismReadingIDs.ScopeMeasurementReading1;
                    break;
                case SelmetraReadingID.ScopeMeasurementReading2:
                    prismReadingId = SelmetraPrismReadingIDs.ScopeMeasurementReading2;
                    break;
                case SelmetraReadingID.ScopeMeasurementReading3:
                    prismReadingId = SelmetraPrismReadingIDs.ScopeMeasurementReading3;
                    break;
                case SelmetraReadingID.ScopeMeasurementReading4:
                    prismReadingId = SelmetraPrismReadingIDs.ScopeMeasurementReading4;
                    break;
                // This branch also catches SelmetraReadingID.None, so None maps to None in both
                // directions.
                default:
                    break;
            }
            return prismReadingId;
        }
    }
}
