namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    /// <summary>
    /// Containing the supported conversiontypes of the communication
    /// </summary>

    public enum ConversionType
    {
        /// <summary>
        /// no conversion at all
        /// </summary>
        None,
        
        /// <summary>
        /// only conevert to min and max data
        /// </summary>
        MinMax,
        
        /// <summary>
        /// converdt to mi nmax and avg data
        /// </summary>
        MinAvgMax
    }
}
