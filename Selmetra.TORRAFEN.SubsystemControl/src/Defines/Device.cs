/*
 * Lists the device models and measurement units as integer-backed enums whose explicit values stay
 * fixed if members are reordered.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum DeviceType
    {
        /// <summary>
        /// Zero is the default of any DeviceType field, so an unset one reads as Undefined.
        /// </summary>
        Undefined = 0,
        Selmetra190_XX2 = 1,
        Selmetra190_XX4 = 2,
        Selmetra190_XX4_MDA = 3,
        Selmetra_UserDefined = 4
    }

    public enum SelmetraUnitID
    {
        None = 0,
        Volt = 1, 
        Ampere = 2,
	    Ohm = 3,
        Watt = 4,
        Farad = 5,
        Kelvin = 6,
        Seconds = 7,
        Hours = 8,
        Days = 9,
        Hertz = 10,
        Degrees = 11,
        Celcius = 12,
        Fahrenheit = 13,
        Percentage = 14,
        DBm50Ohm = 15, 
        DBm600Ohm = 16,
        DBVolt = 17, 
        DBAmpere = 18, 
        DBWatt = 19, 
        VoltAmpereReactive = 20, 
        VoltAmpere = 21
    }
}
