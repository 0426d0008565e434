/*
 * Sets up the device-management components: one shared data collector, and a device configuration
 * holding an HTTP T190 device and a serial T190 device. Each device gets its own detector and
 * repeater. Detection runs one detector at a time, taking them in the order of the detectors list,
 * and StartDetection first moves the preferred detector to the front. When a detector reports that
 * it found no device, OnNoDeviceDetectedByDetector disconnects it and starts the next one in the
 * list. Once the list is used up, it fires NoDeviceDetectedEvent. DataCollectorObserver is not
 * created here, so it must be assigned before StartComponents or StopComponents is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmetra.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;

namespace Selmetra.TORRAFEN.DeviceManagement.Components
{
    public class DM_ComponentContainer : DM_IComponentContainer
    {
        private readonly ILogger Log = Logger.Log.ForContext<DM_ComponentContainer>();

        public TORRAFEN_IControlCenter ControlCenter { get; }

        /// <summary>
        /// The container's own health flag. Flawless ANDs it with the data collector, the device
        /// configuration and every detector, so setting it to true cannot hide a fault reported by
        /// one of those.
        /// </summary>
        private bool flawless = true;
        private readonly ILogger log = Logger.Log.ForContext<DM_ComponentContainer>();

        /// <summary>
        /// The order of this list is the fallback order. StartDetection reorders it in place, and
        /// the no-device handler moves through it by index.
        /// </summary>
        private readonly List<IDeviceDetector> detectors = new List<IDeviceDetector>();
        private readonly List<ISelmetraDeviceRepeater> deviceRepeaters = new List<ISelmetraDeviceRepeater>();

        /// <summary>
        /// The observer is registered before any device exists, and its name is prefixed with
        /// Identification so that it is unique to this container.
        /// </summary>
        public DM_ComponentContainer(TORRAFEN_ISubsystemContainer subsystemContainer, TORRAFEN_IControlCenter controlCenter)
        {
            Selmetra.TORRAFEN.BuildingBlocks.Assertion.Assert.NotNull(subsystemContainer, "SubsystemContainer not specified");
            Selmetra.TORRAFEN.BuildingBlocks.Assertion.Assert.NotNull(controlCenter, "ControlCenter not specified");

            ControlCenter = controlCenter;

            ((IControlCenter)ControlCenter).EventControl.CreateObserver(
                Identification + ":NoDeviceDetectedByDetectorEvent",
                EventID.NoDeviceDetectedByDetectorEvent.ToString(),
                OnNoDeviceDetectedByDetector, null);

            // data collector
            DataCollector = new DataCollector<object>("Selmetra.TORRAFEN.DeviceManagement.Components.DataCollector", "Snapshots");

            // device configuration
            DeviceConfiguration = new DeviceConfiguration("Selmetra.TORRAFEN.DeviceManagement.Components.DeviceConfiguration");

            // If either check fails, construction stops with an ArgumentException, and no devices,
            // detectors or repeaters are registered.
            if (DeviceConfiguration != null && ((IControlCenter)controlCenter).EventControl != null)
            {
                // create T190DeviceHttps and add to device configuration
                T190DeviceHttp t190DeviceHttp = new T190DeviceHttp(DataCollector, controlCenter);
                // create T190DeviceHttp detector and add it to the list of detectors
                AddDeviceDetector(new T190DetectorHttp(t190DeviceHttp, controlCenter));

                // The HTTP detector is added before the serial one, so when no preference matches,
                // the HTTP device is tried first and the serial device is the fallback.
                DeviceConfiguration.AddDevice(DeviceIdLegacy.T190Http, t190DeviceHttp);

                // repeater
                t190DeviceHttp.Repeater = new SelmetraDeviceRepeater(t190DeviceHttp, ((IControlCenter)controlCenter).EventControl);
                AddDeviceRepeater(t190DeviceHttp.Repeater);

                // create T190Devices and add to device configuration
                T190Device t190Device = new T190Device(DataCollector, new T190Protocol(), controlCenter);

                // The port and the device are registered under keys, and Attach then links them by
                // those keys, so both Add calls must come before Attach.
                DeviceConfiguration.AddPort("SelmetraPort", new SelmetraSerialPort());
                DeviceConfiguration.AddDevice(DeviceIdLegacy.T190, t190Device);
                DeviceConfiguration.Attach(DeviceIdLegacy.T190, "SelmetraPort");

                // create T190 detector and add it to the list of detectors
                AddDeviceDetector(new T190Detector(t190Device, controlCenter));

                // repeater
                t190Device.Repeater = new SelmetraDeviceRepeater(t190Device, ((IControlCenter)controlCenter).EventControl);
                // AddDeviceRepeater compares by reference, so adding the same repeater instance a
                // second time has no effect.
                AddDeviceRepeater(t190Device.Repeater);
            }
            else
            {
                throw new ArgumentException("Not all parameters are available");
            }
        }

        /// <summary>
        /// Parameter 0 of the event is the detector that gave up. For example, with [HTTP, serial],
        /// a failure of HTTP at index 0 starts serial at index 1. A failure of serial gives
        /// nextIndex 2, which is at least Count 2, so NoDeviceDetectedEvent is fired instead.
        /// </summary>
        private void OnNoDeviceDetectedByDetector(object sender, ParameterEventArgs e)
        {
            void FireNoDeviceDetected()
            {
                ((IControlCenter)ControlCenter).EventControl.TriggerEvent(
                    EventID.NoDeviceDetectedEvent.ToString(),
                    "DeviceManagementSubsystem",
                    null);
            }

            var detector = (IDeviceDetector)e.Parameters.GetObject(0);

            // The detector is disconnected before the lookup, so it is released even when it is
            // not found in the list.
            detector.Disconnect();

            var indexOf = detectors.IndexOf(detector);

            if (indexOf < 0)
            {
                log.Error($"index not found for detector {detector.DeviceId}, don't know how to continue");
                FireNoDeviceDetected();
                return;
            }

            var nextIndex = indexOf + 1;

            if (nextIndex >= detectors.Count)
            {
                log.Debug("no more detectors to try");
                FireNoDeviceDetected();
                return;
            }

            var nextDetector = detectors[nextIndex];

            // If the next device does not start, StartDetector does nothing, and no event is fired
            // from this path.
            StartDetector(nextDetector);
        }

        public string Identification => "DM_ComponentContainer";

        public bool Flawless
        {
            get
            {
                // True only if every part reports true. An empty detectors list adds no condition,
                // because All returns true for an empty sequence.
                return flawless && DataCollector.Flawless && DeviceConfiguration.Flawless &&
                       detectors.All(e => e.Flawless);
            }
            set { flawless = value; }
        }

        public IDataCollector<object> DataCollector { get; }
        public DeviceConfiguration DeviceConfiguration { get; }
        private ISelmetraDeviceRepeater activeDeviceRepeater;

        public IEventObserver DataCollectorObserver { get; set; }

        public DeviceConfiguration ActiveDeviceConfiguration
        {
            // Always reads through to DeviceConfiguration.
            get { return DeviceConfiguration; }
            set { }
        }

        public IDataCollector<object> ActiveDataCollector { get; set; }

        public IEventObserver
            ActiveDataCollectorObserver
        {
            get { return DataCollectorObserver; }
            set { }
        }

        public DeviceDetector ActiveDeviceDetector { get; set; }

        public ISelmetraDeviceRepeater ActiveDeviceRepeater
        {
            get => activeDeviceRepeater;
            set => activeDeviceRepeater = value;
        }

        /// <summary>
        /// A linear scan that matches by reference identity and ignores any Equals override. It
        /// returns -1 when the repeater is absent.
        /// </summary>
        public int GetDeviceRepeaterIndex(ISelmetraDeviceRepeater repeater)
        {
            var index = 0;

            foreach (var rep in deviceRepeaters)
            {
                if (ReferenceEquals(rep, repeater)) return index;
                index++;
            }

            return -1;
        }

        public void AddDeviceRepeater(ISelmetraDeviceRepeater repeater)
        {
            if (GetDeviceRepeaterIndex(repeater) == -1)
            {
                deviceRepeaters.Add(repeater);
            }
        }

        public void AddDeviceDetector(IDeviceDetector detector)
        {
            // Unlike repeaters, detectors are deduplicated with Contains, which uses Equals.
            if (!detectors.Contains(detector))
            {
                detectors.Add(detector);
            }
        }

        /// <summary>
        /// The device is stopped only when DeviceId is a DeviceIdLegacy. For any other ID type,
        /// only the detector is stopped.
        /// </summary>
        private void StopDetector(IDeviceDetector detector)
        {
            detector.Stop();

            if (detector.DeviceId is DeviceIdLegacy deviceId)
            {
                DeviceConfiguration.StopDevice(deviceId);
            }
        }

        /// <summary>
        /// The device is started first, and the detector thread is started only if StartDevice
        /// returns true. Detectors whose ID is not a DeviceIdLegacy are skipped.
        /// </summary>
        private void StartDetector(IDeviceDetector detector)
        {
            if (detector.DeviceId is DeviceIdLegacy deviceId)
            {
                if (DeviceConfiguration.StartDevice(deviceId))
                {
                    var threadId = detector.Start();

                    log.Information($"detector for {detector.DeviceId} started in thread [{threadId}]");
                }
            }
        }


        public void StartComponents()
        {
            DataCollectorObserver.Start();
        }

        /// <summary>
        /// Fails with an exception if any detector is already running. The boolean sort key puts
        /// true first under descending order, and OrderByDescending is stable. For example, [HTTP,
        /// serial] with a preference equal to serial's DetectorId becomes [serial, HTTP], while a
        /// preference that matches neither keeps the original order.
        /// </summary>
        public void StartDetection()
        {
            if (detectors.Any(e => e.IsRunning))
            {
                throw new Exception("can't start detection, already running");
            }

            var preferred = AppSettings.AppSettings.AppRegistryEntries.PreferredDeviceDetector;
            var sortedDetectors = detectors
                .OrderByDescending(e => e.DetectorId == preferred)
                .ToList();

            // The list is refilled in place, so that later index lookups in the no-device handler
            // follow the new order.
            detectors.Clear();
            detectors.AddRange(sortedDetectors);

            var detector = detectors.FirstOrDefault();

            if (detector != null)
            {
                StartDetector(detector);
            }
            else
            {
                // With no detectors, only a warning is logged, and NoDeviceDetectedEvent is not
                // fired.
                Log.Warning("can't start detection, no detector found");
            }
        }

        public void Disconnect()
        {
            // Stops each detector and its device, but leaves the device configuration and the data
            // collector observer running.
            foreach (var detector in detectors)
            {
                StopDetector(detector);
            }
        }

        public void ActivateComponents(object mode)
        {
        }

        public void StopComponents()
        {
            // Stops the detectors directly, without stopping their devices one by one. The whole
            // configuration is then stopped, and the observer last.
            detectors.ForEach(e => e.Stop());
            DeviceConfiguration.Stop();
            DataCollectorObserver.Stop();
        }

        public void ErrorComponents()
        {
            return;
        }

        public bool CanExitComponents()
        {
            return true;
        }

        public void Dispose()
        {
        }
    }
}
