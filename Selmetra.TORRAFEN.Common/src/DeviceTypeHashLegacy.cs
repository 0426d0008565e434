namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The kind of instrument the screens are set up for: none, unknown, a plug-in's instrument
    /// (Model), or one of the T190 models (T190Spec.DeviceType). The dialogs name the first T190s
    /// (Series 2: XX2, XX4 and the MDA) F190...
    /// </summary>
    public enum DeviceTypeHashLegacy
    {
        Unknown,
        NoDevice,
        Model,
        Selmetra190_VoltScope_2X2,
        Selmetra190_VoltScope_2X4,
        Selmetra190_XXII_AD2,
        Selmetra190_XXIV_AD6,
        Selmetra190_MDA_AD5,
        F190XX2 = Selmetra190_VoltScope_2X2,
        F190XX4 = Selmetra190_VoltScope_2X4,
        F190XX4MDA = Selmetra190_MDA_AD5
    }
}
