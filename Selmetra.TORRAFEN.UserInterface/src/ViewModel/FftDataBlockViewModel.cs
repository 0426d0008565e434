/*
 * Holds the scalar results of one FFT run for display: frequency resolution, fundamental
 * frequency, sample rate, sample count, and the DC value with its unit, each next to a translated
 * label. FftChartViewModel writes these values, and each setter raises a change event through Set.
 */
using GalaSoft.MvvmLight;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class FftDataBlockViewModel : ViewModel
    {
        private double freqResolution;
        private SelmetraUnit dcSelmetraUnit;
        private double fundFreq;
        private double sampleRate;
        private int numberOfSamples;
        private double dc;

        public string DataBlock => Translate(nameof(DataBlock));
        public string FftFrequencyResolution => Translate(nameof(FftFrequencyResolution));
        public double FreqResolution
        {
            get => freqResolution;
            set => Set(ref freqResolution, value);
        }
        
        public string FftFundFreq => Translate(nameof(FftFundFreq));
        public double FundFreq
        {
            get => fundFreq;
            set => Set(ref fundFreq, value);
        }
        
        public string FftSampleRate => Translate(nameof(FftSampleRate));
        public double SampleRate
        {
            get => sampleRate;
            set => Set(ref sampleRate, value);
        }
        
        public string FftNumberOfSamples => Translate(nameof(FftNumberOfSamples));
        public int NumberOfSamples
        {
            get => numberOfSamples;
            set => Set(ref numberOfSamples, value);
        }
        
        public string FftDc => Translate(nameof(FftDc));
        public double Dc
        {
            get => dc;
            // DcNumber is computed from dc and dcSelmetraUnit and has no backing field, so this
            // setter and the DcUnit setter also raise its change event.
            set { Set(ref dc, value); RaisePropertyChanged(nameof(DcNumber)); }
        }

        public SelmetraUnit DcUnit
        {
            get => dcSelmetraUnit;
            set { Set(ref dcSelmetraUnit, value); RaisePropertyChanged(nameof(DcNumber)); }
        }
        public Number DcNumber => Number.Beauty(dc, dcSelmetraUnit);
    }
}
