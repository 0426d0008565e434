namespace Selmetra.BuildingBlocks.Customization
{
    /// <summary>
    /// Defines the possible states of a thread loop.
    /// </summary>
    public enum ThreadLoopState
    {
        /// <summary>
        /// Idle is the first member and therefore the default value of the enum.
        /// </summary>
        Idle,
        Suspended,
        Running
    }
}
