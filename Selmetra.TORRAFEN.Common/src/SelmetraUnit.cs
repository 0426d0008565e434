using System;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A measuring unit, looked up by its code or by its symbol; ToString gives the symbol.
    /// </summary>
    public class SelmetraUnit
    {
        /// <summary>
        /// Symbols by unit code, codes 0 to 21: none, volt, ampere, ohm, watt, farad, kelvin,
        /// seconds, hours, days, hertz, degrees, Celsius, Fahrenheit, percent, dBm (50 ohm),
        /// dBm (600 ohm), dBV, dBA, dBW, var, VA.
        /// </summary>
        private static readonly string[] Symbols =
        {
            "", "V", "A", "Ω", "W", "F", "K", "s", "h", "d", "Hz",
            "°", "°C", "°F", "%", "dBm", "dBm", "dBV", "dBA", "dBW", "VAR", "VA"
        };

        private SelmetraUnit(SelmetraUnitId id)
        {
            Id = id;
        }

        public SelmetraUnitId Id { get; }

        public static SelmetraUnit For(SelmetraUnitId id)
        {
            return new SelmetraUnit(id);
        }

        /// <summary>
        /// The unit of a symbol as ToString writes it; an unknown symbol gives no unit.
        /// </summary>
        public static SelmetraUnit For(string symbol)
        {
            int code = Array.IndexOf(Symbols, symbol?.Trim());
            return new SelmetraUnit(code < 0 ? SelmetraUnitId.FLUKEUNIT_NONE : (SelmetraUnitId)code);
        }

        public override string ToString()
        {
            int code = (int)Id;
            return code >= 0 && code < Symbols.Length ? Symbols[code] : string.Empty;
        }
    }
}
