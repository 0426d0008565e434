/*
 * Turns a block of time samples into spectrum display settings. InitFromValues cuts the input down
 * to the largest supported power-of-two length and runs FFTProcessor on that many samples. It
 * keeps at most the first 256 bins of the result, then derives the X axis from the scaled total
 * time and copies the Y settings from the caller. NumberOfSamples is zero, or its earlier value,
 * whenever the call returns false.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    public class SpectrumForm
    {
        private double[] yValues;
        public long NumberOfSamples { get; set; }
        public double TotalTime { get; set; }
        public double Xat0 { get; set; }
        public int XUnit { get; set; }
        public double XResolution { get; set; }
        public double XScale { get; set; }
        public double Yat0 { get; set; }
        public int YUnit { get; set; }
        public double YResolution { get; set; }
        public double YScale { get; set; }
        public double[] YValues { get => this.yValues; }
        public int XDivisions { get; set; }
        public int YDivisions { get; set; }

        /// <summary>
        /// Walks down the table from 32768 to the largest size not above numberOfSamples; 1000
        /// gives 512 and 32768 gives 32768.
        /// </summary>
        private FFTProcessorBufferSize FindFirstLowerFFTBufferSize(long numberOfSamples)
        {
            var availableBufferSizes = new long[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768 };
            var index = availableBufferSizes.Length - 1;

            while ((index >= 0) && (numberOfSamples < availableBufferSizes[index]))
            {
                index--;
            }

            return (FFTProcessorBufferSize)availableBufferSizes[index];
        }

        private FFTProcessorBufferSize FindFirstHigherFFTBufferSize(long numberOfSamples)
        {
            var availableBufferSizes = new long[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768 };
            var index = availableBufferSizes.Length - 1;

            while ((index >= 0) && (numberOfSamples < availableBufferSizes[index]))
            {
                index--;
            }

            return (FFTProcessorBufferSize)availableBufferSizes[index];
        }

        public static void RecommendBufferSize(long numberOfSamples, out FFTProcessorBufferSize minSize, out FFTProcessorBufferSize optimalSize)
        {
            minSize = optimalSize = FFTProcessorBufferSize.Fft1;
        }

        /// <summary>
        /// Default grid of 12 by 10 divisions until InitFromValues replaces both.
        /// </summary>
        public SpectrumForm()
        {
            this.XDivisions = 12;
            this.YDivisions = 10;
        }

        public bool InitFromValues(double[] fvalues, double totalTimeInSecs, int yunit, double yscale, double yresolution, int ydivisions)
        {
            // A null or empty input returns false before any state changes.
            if ((fvalues == null) || (fvalues.Length == 0))
            {
                return false;
            }

            this.NumberOfSamples = 0;

            // Inputs above the largest table size are refused, with NumberOfSamples already reset
            // to 0.
            if (fvalues.Length > 32768)
            {
                return false;
            }

            // Samples past the power-of-two length are dropped, and TotalTime shrinks in
            // proportion: 3000 samples over 1.5 s become 2048 samples over 1.024 s.
            var size = this.FindFirstLowerFFTBufferSize(fvalues.Length);
            var index = (long)size;
            var skip = 1L;
            var t = index * skip;

            this.TotalTime = totalTimeInSecs * ((double)t / fvalues.Length);

            var processor = new FFTProcessor(1, size);

            for (var i = 0;i < t;i++)
            {
                processor.Add((float)fvalues[i]);
            }

            this.yValues = new double[t];

            // If the transform fails, yValues is cleared so no stale spectrum stays readable.
            if (!processor.GetFftData(this.yValues))
            {
                this.yValues = null;
                return false;
            }

            var maximum = double.MinValue;

            // Keeps at most half the bins, capped at 256: 2048 samples keep 256 values, 64 samples
            // keep 32.
            t = System.Math.Min(256, this.yValues.Length / 2);

            var temp = this.yValues;

            this.yValues = new double[t];

            for (var i = 0;i < t;i++)
            {
                this.yValues[i] = temp[i];
                maximum = System.Math.Max(maximum, this.yValues[i]);
            }

            this.YScale = yscale;
            this.YResolution = yresolution;

            this.NumberOfSamples = this.yValues.Length;

            // Bin spacing is 1/TotalTime; 1.024 s of data gives about 0.977 per bin, and the first
            // bin sits at that same value.
            this.Xat0 = 1.0 / this.TotalTime;
            this.XResolution = 1.0 / this.TotalTime;
            this.XUnit = 10;
            this.XScale = this.XResolution;
            // One X division per kept bin.
            this.XDivisions = (int)this.NumberOfSamples;
            this.Yat0 = 0.0;
            this.YUnit = yunit;
            this.YScale = yscale;
            this.YResolution = yresolution;
            this.YDivisions = ydivisions;

            return true;
        }
    }
}
