/*
 * Pairs a Waveform with a SpectrumForm in one read-only item. Both are fixed at construction and
 * exposed through getters.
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
            get { return fftform; }
        }

        public Waveform WaveForm
        {
            get { return waveform; }
        }

        /// <summary>
        /// Neither argument is checked, so either property can return null.
        /// </summary>
        public SciSpectrumFormItem(Waveform waveForm, SpectrumForm fftForm)
        {
            waveform = waveForm;
            fftform = fftForm;
        }
    }
}
