/*
 * How a reading's value is presented, 0 to 5. MeasurementReadingType.Presentation holds one.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraPresentationID
    {
        Absolute = 0,
        Relative = 1,
        Logarithmic = 2,
        Linear = 3,
        Fahrenheit = 4,
        Celcius = 5
    }
}
