/*
 * Chooses whether a chart shows both signs, only positive or only negative values.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum ChartView
    {
        PositiveAndNegative = 0,
        OnlyPositive = 1,
        OnlyNegative = 2
    }
}
