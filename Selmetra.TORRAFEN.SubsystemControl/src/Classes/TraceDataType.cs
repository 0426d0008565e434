using System.Linq;
using System.Security.Cryptography;
using Selmetra.TORRAFEN.DatabaseControl;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public struct TraceDataType
    {
        public SampleFormat SampleFormat;
        public int OverLoad;
        public int UnderLoad;
        public int Invalid;
        public long NumberOfSamples;
        public int[] Samples;

        public override string ToString()
        {
            // Min and Max throw on an empty array, so null and empty Samples arrays are handled here.
            var minmax = Samples == null ? "null" : Samples.Length == 0 ? "empty" : $"min={Samples.Min()} max={Samples.Max()}";
            return $"SampleFormat={SampleFormat} NumberOfSamples={NumberOfSamples} OverLoad={OverLoad} UnderLoad={UnderLoad} Invalid={Invalid} Samples={minmax}";
        }
    }
}
