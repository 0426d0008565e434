using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A metric prefix: its id, its power of ten and its symbol (ToString).
    /// </summary>
    public class UnitPrefix
    {
        private static readonly string[] Symbols =
        {
            "fy", "py", "ny", "µy", "my", "y", "z", "a", "f", "p", "n", "µ", "m", "",
            "k", "M", "G", "T", "P", "E", "Z", "Y", "kY", "MY", "GY", "TY", "PY"
        };

        private static readonly UnitPrefix[] All = CreateAll();

        private readonly string symbol;

        private UnitPrefix(UnitPrefixId id)
        {
            Id = id;
            Exponent = 3 * ((int)id - (int)UnitPrefixId.None);
            symbol = Symbols[(int)id];
        }

        public UnitPrefixId Id { get; }

        public int Exponent { get; }

        public static UnitPrefix For(UnitPrefixId id) => All[(int)id];

        /// <summary>
        /// The prefix of the three-decade band that holds the exponent: 4 gives kilo, -1 milli.
        /// Exponents beyond the range get the outermost prefix.
        /// </summary>
        public static UnitPrefix BestForExponent(int exponent)
        {
            int index = (int)Math.Floor(exponent / 3.0) + (int)UnitPrefixId.None;
            index = Math.Max(0, Math.Min(All.Length - 1, index));
            return All[index];
        }

        /// <summary>
        /// The value of a number given in this prefix, e.g. 2.5 kilo gives 2500.
        /// </summary>
        public double GetNumber(double prefixedValue) => prefixedValue * Math.Pow(10, Exponent);

        public override string ToString() => symbol;

        private static UnitPrefix[] CreateAll()
        {
            var values = (UnitPrefixId[])Enum.GetValues(typeof(UnitPrefixId));
            var all = new UnitPrefix[values.Length];
            foreach (var id in values)
            {
                all[(int)id] = new UnitPrefix(id);
            }
            return all;
        }
    }
}
