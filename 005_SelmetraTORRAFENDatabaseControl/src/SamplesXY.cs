namespace Selmetra.TORRAFEN.DatabaseControl
{
    /// <summary>
    /// One y series over its x values, as SamplesXYy.MergeY makes it.
    /// </summary>
    public class SamplesXY
    {
        public readonly double[] XValues;

        public readonly double[] YValues;

        public SamplesXY(double[] xValues, double[] yValues)
        {
            this.XValues = xValues;
            this.YValues = yValues;
        }
    }
}
