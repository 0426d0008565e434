namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Delegate for an observer event handler.
    /// </summary>
    /// <param name="sender"> The event sender.</param>
    /// <param name="eventArgs">The event arguments.</param>
    /// <MetaDataID>{ccb6c3a4-fe34-4faf-ad3f-fb29024e0cce}</MetaDataID>
    public delegate void ParameterEventHandler(object sender, ParameterEventArgs eventArgs = null);
}
