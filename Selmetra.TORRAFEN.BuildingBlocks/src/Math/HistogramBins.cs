using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Represents a collection of y-axis bins
    /// </summary>
    public class HistogramBins
    {
        private readonly int[] binYData;
        private readonly double[] binXData;
        private readonly int binCount;
        private readonly double width;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramBins"/> class.
        /// </summary>
        /// <param name="count">Count</param>
        /// <param name="width">Width</param>
        public HistogramBins(int count, double width)
        {
            Assert.IsPositive(count, null);
            Assert.IsPositive(width, null);

            // Forces an odd bin count so that one bin sits centred on the mean. Example: a count
            // of 4 or 5 both give 5 bins.
            this.binCount = (2 * (count / 2)) + 1;
            this.binYData = new int[this.binCount];
            this.binXData = new double[this.binCount];
            this.width = width;
        }

        /// <summary>
        /// Gets X axis values
        /// </summary>
        public double[] BinXData
        {
            get
            {
                return this.binXData;
            }
        }

        /// <summary>
        /// Gets Y axis values
        /// </summary>
        public int[] BinYData
        {
            get
            {
                return this.binYData;
            }
        }

        /// <summary>
        /// Fills the bins
        /// </summary>
        /// <param name="data">Data source</param>
        /// <returns>Bin count</returns>
        public int FillBins(double[] data)
        {
            Assert.NotNull(data, null);
            Assert.IsPositive(data.Length, null);
            Assert.IsTrue(this.binCount != int.MinValue, null);

            // Integer division, so with 5 bins the first centre is 2 widths below the mean.
            double minBinValue = -this.binCount / 2;
            int inBinCount = 0;
            double average = CalcMean(data);

            // Fills X data depending of the mean
            for (int i = 0; i < this.binCount; i++)
            {
                // Example: mean 10, width 2 and 5 bins give centres 6, 8, 10, 12, 14.
                this.binXData[i] = average + (minBinValue * this.width);
                minBinValue += 1;
            }

            // Fills Y data 
            foreach (double value in data)
            {
                for (int i = 0; i < this.binCount; i++)
                {
                    double lowerEdge = this.binXData[i] - (0.5 * this.width);
                    double upperEdge = this.binXData[i] + (0.5 * this.width);

                    // Bins cover (lower, upper], so a value exactly on an edge falls in the lower
                    // bin.
                    if (value > lowerEdge && value <= upperEdge)
                    {
                        // Counts are never cleared, so repeated calls add up in BinYData while
                        // BinXData is recomputed from the new mean.
                        this.binYData[i]++;
                        inBinCount++;
                        break;
                    }
                }
            }

            // Values outside every bin are not counted, so the result can be less than
            // data.Length.
            return inBinCount;
        }

        /// <summary>
        /// Calculates the mean
        /// </summary>
        /// <param name="data">Data</param>
        /// <returns>Mean</returns>
        private double CalcMean(double[] data)
        {
            Assert.NotNull(data, null);
            Assert.IsPositive(data.Length, null);
            double sum = 0.0;

            foreach (double element in data)
            {
                sum += element;
            }

            return sum / data.Length;
        }
    }
}
