namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Public interface for an x-y coordinate description.
    /// </summary>
    public interface IXyCoordinate
    {
        /// <summary>
        /// Gets or sets the x coordinate.
        /// </summary>
        /// <value>
        /// The x coordinate.
        /// </value>
        double XCoordinate { get; set; }
        /// <summary>
        /// Gets or sets the y coordinate.
        /// </summary>
        /// <value>
        /// The y coordinate.
        /// </value>
        double YCoordinate { get; set; }
    }
}
