/*
 * Holds a waveform together with its spectrum form; both are set once in the constructor and
 * exposed only through read-only properties.
 */
using Selmetra.TORRAFEN.BuildingBlocks.FFT;
using Selmetra.TORRAFEN.DatabaseControl;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciSpectrumFormItem
    {
        private SpectrumForm fftform;
        private Waveform waveform;

        public SpectrumForm FFTForm
        {
            get
            {
                return fftform;
            }
        }

        public Waveform WaveForm
        {
            get
            {
                return waveform;
            }
        }

        /// <summary>
        /// Neither argument is checked, so either property may be null.
        /// </summary>
        public SciSpectrumFormItem(Waveform waveForm, SpectrumForm fftForm)
        {
            this.waveform = waveForm;
            this.fftform = fftForm;
        }
    }
}
