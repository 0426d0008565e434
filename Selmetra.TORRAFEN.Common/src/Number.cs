using System;
using System.Globalization;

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

        /// <summary>
        /// The value in its prefix, e.g. 2.5 for 0.0025 V shown in mV.
        /// </summary>
        public double PrefixedValue => Prefix == null ? Value : Value / Math.Pow(10, Prefix.Exponent);

        /// <summary>
        /// The prefixed value with up to three decimals, in the current culture (the edit boxes
        /// parse it back the same way).
        /// </summary>
        public string PrefixedValueString => PrefixedValue.ToString("0.###", CultureInfo.CurrentCulture);

        /// <summary>
        /// Prefix and unit symbol, e.g. "mV".
        /// </summary>
        public string PrefixedUnit => $"{Prefix}{Unit}";

        /// <summary>
        /// The value with the prefix that suits it best, e.g. 0.0025 V as 2.5 mV.
        /// </summary>
        public static Number Beauty(double value, SelmetraUnit unit)
        {
            var prefix = value == 0 || double.IsNaN(value) || double.IsInfinity(value)
                ? UnitPrefix.For(UnitPrefixId.None)
                : UnitPrefix.BestForExponent((int)Math.Floor(Math.Log10(Math.Abs(value))));
            return new Number(value, unit, prefix);
        }

        public static Number FromPrefixedValue(double prefixedValue, SelmetraUnit unit, UnitPrefix prefix)
        {
            return new Number(prefix == null ? prefixedValue : prefix.GetNumber(prefixedValue), unit, prefix);
        }

        /// <summary>
        /// Another value in the same unit and prefix, given in that prefix.
        /// </summary>
        public Number SetPrefixedValue(double prefixedValue) => FromPrefixedValue(prefixedValue, Unit, Prefix);

        /// <summary>
        /// e.g. "2.5 mV".
        /// </summary>
        public override string ToString() => $"{PrefixedValueString} {PrefixedUnit}";
    }
}
