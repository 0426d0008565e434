using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class WaveformData
    {
        /// <summary>
        /// Counts become yZero + count × yResolution. Invalid, underload and overload counts become
        /// NaN. An empty sample array returns null, not an empty array.
        /// </summary>
        public static float[] ConvertAdCtoUnit(SelmetraWaveform selmetraWaveform)
        {
            var adcSamples = selmetraWaveform.TraceData.Samples;
            if (adcSamples.Length > 0)
            {
                var unitSamples = new float[adcSamples.Length];
                var yZero = selmetraWaveform.TraceInfo.YZero;
                var yResolution = selmetraWaveform.TraceInfo.YResolution;

                var i = 0;
                foreach (var adc in adcSamples)
                {
                    if (DataExceptions.CheckValidData(adc, selmetraWaveform.TraceData.Invalid, selmetraWaveform.TraceData.UnderLoad, selmetraWaveform.TraceData.OverLoad))
                        unitSamples[i++] = yZero + (adc * yResolution);
                    else
                        unitSamples[i++] = float.NaN;
                }

                return unitSamples;
            }
            return null;
        }

        /// <summary>
        /// The stored samples of a waveform as x values (from xZero, one XResolution apart) and y
        /// values: yMax and yMin are the second and third value of a sample and stay empty for
        /// traces with fewer values. Stored samples are unit values, invalid ones NaN, so the
        /// overload, underload and invalid counts are not needed to read them.
        /// </summary>
        public static void GetXandYvalues(Waveform waveform, double xZero, out double[] xValues, out double[] yValues,
            out double[] yMaxValues, out double[] yMinValues, out long numberOfSamples, int overLoad, int underLoad, int invalid)
        {
            var samples = SamplesXYy.FromWaveform(SlimWaveform.FromWaveform(waveform), xZero);
            xValues = samples.XValues;
            yValues = samples.YValues[0];
            yMaxValues = samples.YSeriesCount > 1 ? samples.YValues[1] : new double[0];
            yMinValues = samples.YSeriesCount > 2 ? samples.YValues[2] : new double[0];
            numberOfSamples = samples.NumberOfSamples;
        }

        /// <summary>
        /// Convert Unit samples into Adc samples
        /// </summary>
        /// <param name="unitValues">Unit samples</param>
        /// <param name="yZero">Vertical offset</param>
        /// <param name="yResolution">Vertical resolution</param>
        /// <param name="invalidAdcSample">Invalid sample value</param>
        /// <returns>Converted ADC samples</returns>
        public static int[] ConvertUniTtoAdc(float[] unitValues, float yZero, float yResolution, int invalidAdcSample)
        {
            Assert.IsPositive(unitValues.Length, "Unit values not specified");
            Assert.NotZero(yResolution, "yResolution not specified");

            var adcSamples = new int[unitValues.Length];

            var i = 0;
            foreach (var unitSample in unitValues)
            {
                if (DataExceptions.CheckValidData(unitSample))
                    adcSamples[i++] = (int)(((unitSample) - yZero) / yResolution);
                else
                    adcSamples[i++] = invalidAdcSample;
            }

            return adcSamples;
        }
    }
}
