/*
 * Numbers the measurement characteristics a reading can have, with explicit values so order
 * doesn't matter. MeasurementReadingType.Characteristic holds one.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum SelmetraCharacteristicID
    {
        None = 0,
        Mean = 1,
        Rms = 2,
        TrueRms = 3,
        PeakPeak = 4,
        PeakMaximum = 5,
        PeakMinimum = 6,
        CrestFactor = 7,
        Period = 8,
        DutyCycleNegative = 9,
        DutyCyclePositive = 10,
        Frequency = 11,
        PulseWidthNegative = 12,
        PulseWidthPositive = 13,
        Phase = 14,
        Diode = 15,
        Continuity = 16,
        /// <summary>
        /// No member has value 17. Casting 17 gives an unnamed value for which Enum.IsDefined
        /// returns false.
        /// </summary>
        ReactivePower = 18,
        ApparentPower = 19,
        RealPower = 20,
        HarmonicReactivePower = 21,
        HarmonicApparentPower = 22,
        HarmonicRealPower = 23,
        HarmonicRms = 24,
        DisplacementPowerFactor = 25,
        TotalPowerFactor = 26,
        TotalHarmonicDistortion = 27,
        TotalHarmonicDistortionWrtFundamental = 28,
        KfactorEur = 29,
        KfactorUS = 30,
        LineFrequency = 31,
        ACAverage = 32,
        /// <summary>
        /// Values 33 to 35 are unused as well. TotalHarmonicDistortion (27) and THD (47) are
        /// separate values, not aliases.
        /// </summary>
        DeltaV = 36,
        DeltaT1 = 37,
        DeltaT2 = 38,
        Events1 = 39,
        Events2 = 40,
        Events3 = 41,
        Overshoot = 42,
        VLevel = 43,
        CrestMax = 44,
        CurrentUnbalance = 45,
        Fundamental = 46,
        THD = 47,
        TDD = 48,
        Risetime = 49
    }
}
