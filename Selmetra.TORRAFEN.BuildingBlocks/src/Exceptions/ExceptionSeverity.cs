namespace Selmetra.TORRAFEN.BuildingBlocks.Exceptions
{
    /// <summary>
    /// Enumeration of possible Exception severities
    /// </summary>
    /// 
    /// <MetaDataID>{d3abb127-49bb-487b-b470-54c8554de46e}</MetaDataID>
    public enum ExceptionSeverity
    {
        /// <summary>
        /// Enumeration indicating that the severity is fatal
        /// </summary>
        Fatal,
        /// <summary>
        /// Enumeration indicating that the severity is error
        /// </summary>
        Error,
        /// <summary>
        /// Enumeration indicating that the severity is warning
        /// </summary>
        Warning
    }
}
