namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Metric prefixes in steps of three decades, from FemtoYocto (10^-39) to PetaYotta (10^39).
    /// </summary>
    public enum UnitPrefixId
    {
        FemtoYocto,
        PicoYocto,
        NanoYocto,
        MicroYocto,
        MilliYocto,
        Yocto,
        Zepto,
        Atto,
        Femto,
        Piko,
        Nano,
        Micro,
        Milli,
        None,
        Kilo,
        Mega,
        Giga,
        Tera,
        Peta,
        Exa,
        Zetta,
        Yotta,
        KiloYotta,
        MegaYotta,
        GigaYotta,
        TeraYotta,
        PetaYotta
    }
}
