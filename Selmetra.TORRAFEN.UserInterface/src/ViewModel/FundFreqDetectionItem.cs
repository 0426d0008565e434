/*
 * Wraps a FundFreqDetectionMode value so a list can show it by its translated name.
 */
using System;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class FundFreqDetectionItem
    {
        public FundFreqDetectionItem(FundFreqDetectionMode mode)
        {
            Mode = mode;
        }

        public FundFreqDetectionMode Mode { get; }

        /// <summary>
        /// Each of the three known modes maps to its own translation key, and any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public override string ToString() => Mode switch
        {
            FundFreqDetectionMode.PeriodDetection => ViewModelLocator.TranslationControl.Translate("FftFundFreqPeriod"),
            FundFreqDetectionMode.Spectrum => ViewModelLocator.TranslationControl.Translate("FftFundFreqSpectrum"),
            FundFreqDetectionMode.Custom => ViewModelLocator.TranslationControl.Translate("FftFundFreqCustom"),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
