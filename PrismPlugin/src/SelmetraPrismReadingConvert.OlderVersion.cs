/*
 * Two static switch lookups translate reading IDs in each direction. Each starts from None and
 * overwrites it only when the input matches one of the listed cases, so an unlisted value falls
 * through without an exception.
 */
namespace PrismPlugin
{
    /// <summary>
    /// Maps between the plugin's reading IDs and the shared SelmetraReadingID. Only the four scope
    /// readings have a counterpart. The two methods undo each other for those four.
    /// </summary>
    public static class SelmetraPrismReadingConvert
    {
        /// <summary>
        /// Returns ScopeReadingN for ScopeMeasurementReadingN with the same N. For example,
        /// ScopeMeasurementReading3 hits the third case and yields ScopeReading3.
        /// </summary>
        public static Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID GetFromPrismReadingID(SelmetraPrismReadingIDs id)
        {
            // Any other ID, including None, maps to SelmetraReadingID.None.
            var result = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.None;

            switch (id)
            {
                case SelmetraPrismReadingIDs.ScopeMeasurementReading1:
                    result = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading1;
                    break;

                case SelmetraPrismReadingIDs.ScopeMeasurementReading2:
                    result = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading2;
                    break;

                case SelmetraPrismReadingIDs.ScopeMeasurementReading3:
                    result = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading3;
                    break;

                case SelmetraPrismReadingIDs.ScopeMeasurementReading4:
                    result = Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading4;
                    break;
            }

            // Only one case can assign per call because each case ends with break.
            return result;
        }

        /// <summary>
        /// Reverse lookup: ScopeReading2 gives ScopeMeasurementReading2. Any other shared ID,
        /// including an integer cast to the enum outside its named members, leaves the result at
        /// None.
        /// </summary>
        public static SelmetraPrismReadingIDs GetFromReadingID(Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID id)
        {
            // Because unmatched input starts and ends at None, a non-scope ID does not survive a
            // round trip through both methods. It comes back as None on both sides.
            var result = SelmetraPrismReadingIDs.None;

            switch (id)
            {
                case Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading1:
                    result = SelmetraPrismReadingIDs.ScopeMeasurementReading1;
                    break;
                case Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading2:
                    result = SelmetraPrismReadingIDs.ScopeMeasurementReading2;
                    break;
                case Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading3:
                    result = SelmetraPrismReadingIDs.ScopeMeasurementReading3;
                    break;
                case Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraReadingID.ScopeReading4:
                    result = SelmetraPrismReadingIDs.ScopeMeasurementReading4;
                    break;
            }

            return result;
        }
    }

}
