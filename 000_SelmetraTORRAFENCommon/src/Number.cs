namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A value with its unit and the metric prefix it is shown with.
    /// </summary>
    public class Number
    {
        public Number(double value, SelmetraUnit unit, UnitPrefix prefix)
        {
            Value = value;
            Unit = unit;
            Prefix = prefix;
        }

        public double Value { get; }
        public SelmetraUnit Unit { get; }
        public UnitPrefix Prefix { get; }
    }
}
