namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The vertical scale of a trace: the size of one division in a unit.
    /// </summary>
    public class YScale
    {
        private readonly double divSize;
        private readonly SelmetraUnitId unit;

        private YScale(double divSize, SelmetraUnitId unit)
        {
            this.divSize = divSize;
            this.unit = unit;
        }

        public static YScale FromDivSize(double divSize, SelmetraUnitId unit)
        {
            return new YScale(divSize, unit);
        }
    }
}
