namespace Selmetra.TORRAFEN.BuildingBlocks.Identification
{
    /// <summary>
    /// Defines an interface for an identifiable entity.
    /// </summary>
    /// <MetaDataID>{d813d7bd-abaf-444b-a839-b3d33bd4002f}</MetaDataID>
    public interface IDentifialble
    {
        /// <summary>
        /// Reads-only identification property.
        /// </summary>
        /// <MetaDataID>{e763a319-6bd7-498c-b6cc-75afd720379f}</MetaDataID>
        string Identification { get; }
        /// <summary>
        /// Gets or sets a value indicating if there are hard program errors in this instance.
        /// </summary>
        /// <value>
        /// True if the instance is without errors.
        /// </value>
        bool Flawless { get; set; }
    }
}
