using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Waveform;

namespace PrismPlugin
{
    /// <summary>
    /// Runs one polling mode at a time on the base timer and reports each result through the event
    /// control. A failed update raises numFails, and a failed tick with numFails above one stops
    /// the active mode.
    /// </summary>
    public class SelmetraPrismDeviceRepeater : DeviceRepeater<byte>, ISelmetraDeviceRepeater
    {
        /// <summary>
        /// Failed updates, cleared when a mode starts or updates successfully. Once it is above
        /// zero, a tick with a closed port fails without contacting the device.
        /// </summary>
        private int numFails;
        private enum RepeaterMode { Idle, RemoteControl, DataLogging, WaveformLogging};
        private RepeaterMode repeaterMode;

        private readonly IEventControl eventControl;
        private SelmetraReadingID[] parameters;
        private ValueMap<SelmetraReadingID, double> valueMap;
        private DateTime startTime;
        private int sequenceNumber;

        /// <summary>
        /// Constructor for the device repeater.
        /// </summary>
        /// <param name="selmetraDevice">Device, which stores and carries out the repeat service.</param>
        /// <param name="eventControl">Eventhandler to which the repeated readings are reported.</param>
        public SelmetraPrismDeviceRepeater(ISelmetraDevice selmetraDevice, IEventControl eventControl) : base("SelmetraPrismDeviceRepeater", (IDevice<byte>)selmetraDevice)
        {
            this.eventControl = eventControl;
        }

        /// <summary>
        /// Start the device repeater for remote control.
        /// </summary>
        /// <param name="intervalTime">Time between remote control update requests in [ms].</param>
        public void StartRemoteControl(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");

            repeaterMode = RepeaterMode.RemoteControl;
            numFails = 0;
            // A failure here only raises numFails. The mode keeps running until a later tick fails
            // with numFails above one.
            HandleRemoteControl(); // Don't wait for first timeout to occur.
            Start(intervalTime);
        }

        /// <summary>Stop the device repeater for remote control.</summary>
        public void StopRemoteControl()
        {
            // Acts only when remote control is the running mode, so calling it during another mode
            // changes nothing.
            if (repeaterMode == RepeaterMode.RemoteControl)
            {
                repeaterMode = RepeaterMode.Idle;
                Stop();
                // Cancel calibration on the device before changing the device port state to Idle
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Start the device repeater for data logging.
        /// </summary>
        /// <param name="intervalTime">Time between data logging update requests in [ms].</param>
        /// <param name="parametersParam">The parameters, which have to be updated on the screen.</param>
        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parametersParam)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            Assert.NotNull(parametersParam, "Parameters not specified");

            repeaterMode = RepeaterMode.DataLogging;
            numFails = 0;
            // The caller's array is kept by reference, not copied. Each tick reads its current
            // contents and length.
            parameters = parametersParam;
            // TotalTime is measured from here, not from the first tick.
            startTime = DateTime.Now;
            Start(intervalTime);
        }

        /// <summary>Stop the device repeater for data logging.</summary>
        public void StopDataLogging()
        {
            if (repeaterMode == RepeaterMode.DataLogging)
            {
                repeaterMode = RepeaterMode.Idle;
                Stop();
                // Cancel calibration on the device before changing the device port state to Idle
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Start the device repeater for waveform logging.
        /// </summary>
        /// <param name="intervalTime">Time between remote waveform logging update requests in [ms].</param>
        public void StartWaveformLogging(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");

            repeaterMode = RepeaterMode.WaveformLogging;
            numFails = 0;
            // HandleWaveformLogging pre-decrements, so the first request uses sequence number -2,
            // then -3, -4 and so on.
            sequenceNumber = -1;
            Start(intervalTime);
        }

        /// <summary>Stop the device repeater for waveform logging.</summary>
        public void StopWaveformLogging()
        {
            if (repeaterMode == RepeaterMode.WaveformLogging)
            {
                repeaterMode = RepeaterMode.Idle;
                Stop();
                // Cancel calibration on the device before changing the device port state to Idle
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>Frees all resources used by this object.</summary>
        public void Dispose()
        {
            Stop(); //must stop repeater first before disposing
            base.Dispose();
        }

        /// <summary>Event handler for timer events.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        override protected void OnTimer(object sender, ParameterEventArgs eventArgs)
        {
            switch (repeaterMode)
            {
                case RepeaterMode.RemoteControl:
                    if (!HandleRemoteControl())
                    {
                        // Stopping needs a failed tick and more than one counted failure, so a
                        // single failure alone does not end the mode.
                        if (numFails > 1)
                        {
                            StopRemoteControl();
                        }
                    }
                    break;
                case RepeaterMode.DataLogging:
                    if (!HandleDataLogging())
                    {
                        if (numFails > 1)
                        {
                            StopDataLogging();
                        }
                    }
                    break;
                case RepeaterMode.WaveformLogging:
                    if (!HandleWaveformLogging())
                    {
                        if (numFails > 1)
                        {
                            StopWaveformLogging();
                        }
                    }
                    break;
            }
        }

        /// <summary>Handle update for remote control.</summary>
        /// <returns>True if updates succeed.</returns>
        private bool HandleRemoteControl()
        {
            // After a failure, a closed port fails the tick at once instead of attempting a
            // download. While numFails is zero, the download is always attempted.
            if (numFails > 0 && !Device.Port.IsOpen())
            {
                ++numFails;
                return false;
            }
            SelmetraScreen selmetraScreen;
            ((ISelmetraDevice)Device).DownloadActiveScreen(out selmetraScreen);
            // A null screen means the download failed, and no event is raised for it.
            if (selmetraScreen == null)
            {
                ++numFails;
                return false;
            }
            numFails = 0;
            var eventArgs = new ParameterEventArgs(selmetraScreen);
            eventControl.TriggerEvent(EventID.UpdateScreen.ToString(), "DeviceManagementSubsystem", eventArgs);
            return true;
        }

        /// <summary>Handle update for data logging.</summary>
        /// <returns>True if update succeeds,</returns>
        private bool HandleDataLogging()
        {
            if (numFails > 0 && !Device.Port.IsOpen())
            {
                ++numFails;
                return false;
            }
            // A fresh map is made each tick, so a map already handed to listeners is not refilled
            // by later ticks here.
            valueMap = new ValueMap<SelmetraReadingID, double>("LoggingData");
            double[] values;
            ((ISelmetraDevice)Device).DownloadValues(parameters, out values);
            if (values == null)
            {
                ++numFails;
                return false;
            }
            // values is indexed by position in parameters, so it must hold at least
            // parameters.Length entries.
            for (int i = 0; i < parameters.Length; i++)
            {
                valueMap.AddOrReplace(parameters[i], values[i]);
            }
            TimeSpan timeSpan = DateTime.Now - startTime;
            // Elapsed seconds as a fraction. For example, 2 min 30.5 s gives 150.5.
            valueMap.AddOrReplace(SelmetraReadingID.TotalTime, timeSpan.TotalSeconds);
            numFails = 0;
            var eventArgs = new ParameterEventArgs(valueMap);
            eventControl.TriggerEvent(EventID.UpdatedValues.ToString(), "DeviceManagementSubsystem", eventArgs);
            return true;
        }

        /// <summary>Handle update for waveform logging.</summary>
        /// <returns>True if update succeeds,</returns>
        private bool HandleWaveformLogging()
        {
            if (numFails > 0 && !Device.Port.IsOpen())
            {
                ++numFails;
                return false;
            }
            ((ISelmetraDevice)Device).DownloadWaveformLoggingSnapshot(--sequenceNumber, -1);
            if (!Device.Port.IsOpen()) // device repeater handler cannot access the waveform logging downloaded samples
            {
                ++numFails;
                return false;
            }
            // Success here only means the port is still open after the request. No samples are
            // checked.
            numFails = 0;
            return true;
        }
    }
}
