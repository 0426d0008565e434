using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.StorageControl.Components;

namespace Selmetra.TORRAFEN.StorageControl.Interfaces
{
    /// <summary>
    /// The storage subsystem's component container: the one data storage that SC_Control and the
    /// file openers work on.
    /// </summary>
    public interface SC_IComponentContainer : IComponentContainer
    {
        SC_DataStorage DataStorage { get; }
    }
}
