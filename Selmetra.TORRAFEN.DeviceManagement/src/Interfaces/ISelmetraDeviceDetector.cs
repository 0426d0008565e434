/*
 * Device detector that also runs as a custom thread, is identifiable, and keeps a link to the next
 * detector to inform after it.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
namespace Selmetra.TORRAFEN.DeviceManagement.Interfaces
{
    public interface ISelmetraDeviceDetector : Selmetra.TORRAFEN.DeviceDriver.DeviceHandling.IDeviceDetector, Selmetra.TORRAFEN.BuildingBlocks.Customization.ICustomThread ,Selmetra.TORRAFEN.BuildingBlocks.Identification.IDentifialble
    {
        /// <summary>
        /// Inform next detector after this
        /// </summary>
        ISelmetraDeviceDetector NextDetector { get; set; }
    }
}
