/*
 * Extends IComponentContainer with a device configuration, a data collector and observer, and
 * calls to start detection and disconnect. The Active-prefixed properties are settable
 * counterparts holding a configuration, collector, observer, detector and repeater, while
 * DeviceConfiguration and DataCollector are read-only.
 */
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;

namespace Selmetra.TORRAFEN.DeviceManagement.Interfaces {
    public interface DM_IComponentContainer : IComponentContainer {
        DeviceConfiguration DeviceConfiguration { get; }
        IDataCollector<object> DataCollector { get; }
        IEventObserver DataCollectorObserver { get; set; }

        void StartDetection();

        void Disconnect();

        DeviceConfiguration ActiveDeviceConfiguration { get; set; }
        IDataCollector<object> ActiveDataCollector { get; set; }
        IEventObserver ActiveDataCollectorObserver { get; set; }
        DeviceDetector ActiveDeviceDetector { get; set; }
        ISelmetraDeviceRepeater ActiveDeviceRepeater { get; set; }
    }
}
