/*
 * Storage subsystem contract: exposes the IDataStorage read-only and the IPreviewData preview
 * generator as a settable property that callers can replace.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.DataStorage;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.UserInterface;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces
{
    public interface IStorageControlSubsystem : ISubsystem
    {
        IDataStorage DataStorage { get; }
        IPreviewData PreviewGenerator { get; set; }
    }
}
