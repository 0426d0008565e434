/*
 * Device management subsystem contract. Beyond ISubsystem it adds a single action, DownloadCancel.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces
{
    public interface IDeviceManagementSubsystem : ISubsystem
    {
        #region Actions

        void DownloadCancel();

        #endregion Actions
        
    }
}
