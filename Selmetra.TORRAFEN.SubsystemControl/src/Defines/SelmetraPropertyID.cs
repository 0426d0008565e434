/*
 * Explicit, non-contiguous property numbers, e.g. 11 for SerialNumber and 65 to 67 for the three
 * setup stores.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraPropertyID
    {
        SerialNumber = 11,
        InstrumentMode = 50,
        InstrumentMDAMode = 51,
        SetupStoresNormal = 65,
        SetupStoresRecord = 66,
        SetupStoresImage  = 67
    }
}
