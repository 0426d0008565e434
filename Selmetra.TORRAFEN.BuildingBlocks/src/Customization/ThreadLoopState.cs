namespace Selmetra.TORRAFEN.BuildingBlocks.Customization
{
    /// <summary>
    /// Enumeration of the thread loop loop states.
    /// </summary>
    /// <MetaDataID>{0fccc04d-9666-4a81-9a07-4ce6afca113c}</MetaDataID>
    public enum ThreadLoopState
    {
        /// <summary>
        /// Idle is the first member and therefore the default value of the enum. These members
        /// share names with the ThreadLoopState in the other namespace, but the two types are
        /// distinct and not interchangeable.
        /// </summary>
        Idle,
        Suspended,
        Running
    }
}
