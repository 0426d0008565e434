using System;
using System.Collections.Generic;
using Selmetra.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;

namespace PrismPlugin
{
    /// <summary>
    /// Timer-driven worker with one active mode at a time. Each tick first posts queued key
    /// presses, then runs the handler of the current mode.
    /// </summary>
    public class SelmetraWPrismDeviceRepeater : DeviceRepeater, ISelmetraDeviceRepeater
    {
        private int numFails;
        private RepeaterMode repeaterMode;
        private ILogger log = Log.ForContext<SelmetraWPrismDeviceRepeater>();
        private readonly EventControl eventControl;
        private SelmetraReadingID[] parameters;
        private ValueMap<SelmetraReadingID, double> valueMap;
        private DateTime startTime;
        private int sequenceNumber;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="selmetraDevice">Reference to Selmetra device.</param>
        /// <param name="eventControl">Event control object.</param>
        public SelmetraWPrismDeviceRepeater(ISelmetraDevice selmetraDevice, EventControl eventControl)
            : base("SelmetraWPrismDeviceRepeater", (IDevice)selmetraDevice)
        {
            this.eventControl = eventControl;
        }

        /// <summary>
        /// Start sending a bit map snapshot at a configured delay.
        /// </summary>
        /// <param name="intervalTime">Sending delay [ms].</param>
        public void StartRemoteControl(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");

            repeaterMode = RepeaterMode.RemoteControl;
            numFails = 0;

            // Fetches the first screen right away so subscribers get an image without waiting one
            // interval. With numFails at 0 the port check is skipped; a failure here leaves
            // numFails at 1 for the first tick.
            HandleRemoteControl();

            Start(intervalTime);
        }

        /// <summary>
        /// Stop sending bit map snapshots.
        /// </summary>
        public void StopRemoteControl()
        {
            // Acts only in its own mode, so calling it while another mode is active leaves the
            // timer running.
            if (repeaterMode == RepeaterMode.RemoteControl)
            {
                repeaterMode = RepeaterMode.Idle;

                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Start data logging.
        /// </summary>
        /// <param name="intervalTime">Interval time [ms].</param>
        /// <param name="parameters">Parameter IDs to send.</param>
        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            Assert.NotNull(parameters, "Parameters not specified");

            repeaterMode = RepeaterMode.DataLogging;
            numFails = 0;
            this.parameters = parameters;

            // Base for the TimeOffset value sent with every sample.
            startTime = DateTime.Now;

            Start(intervalTime);
        }

        /// <summary>
        /// Stop data logging.
        /// </summary>
        public void StopDataLogging()
        {
            if (repeaterMode == RepeaterMode.DataLogging)
            {
                repeaterMode = RepeaterMode.Idle;

                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Start waveform logging.
        /// </summary>
        /// <param name="intervalTime">Interval time [ms].</param>
        public void StartWaveformLogging(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");

            repeaterMode = RepeaterMode.WaveformLogging;
            numFails = 0;
            // HandleWaveformLogging pre-decrements this, so requests use -2, -3, -4 and so on.
            sequenceNumber = -1;

            Start(intervalTime);
        }

        /// <summary>
        /// Stop waveform logging.
        /// </summary>
        public void StopWaveformLogging()
        {
            if (repeaterMode == RepeaterMode.WaveformLogging)
            {
                repeaterMode = RepeaterMode.Idle;

                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Stop the repeater and release its resources.
        /// </summary>
        public void Dispose()
        {
            Stop();
            base.Dispose();
        }

        /// <summary>
        /// Execute a timer trigger to send a key.
        /// </summary>
        /// <param name="keys">
        /// The keys to simulate
        /// </param>
        protected override void Execute(IReadOnlyCollection<SelmetraKeyID> keys)
        {
            // Post key presses
            foreach (SelmetraKeyID keyId in keys)
            {
                // A failing key is logged and skipped so the remaining keys and the mode handler
                // still run.
                try
                {
                    ((ISelmetraDevice)Device).UploadKeyPress(keyId);
                }
                catch (Exception ex)
                {
                    log.Error(ex, $"posting {keyId} in {nameof(Execute)} failed");
                }
            }

            // Handle the active repeater mode
            switch (repeaterMode)
            {
                case RepeaterMode.RemoteControl:
                    // numFails is reset when a mode starts and on success, so the mode stops at
                    // its second failure in a row.
                    if (!HandleRemoteControl() && (numFails > 1))
                    {
                        StopRemoteControl();
                    }
                    break;

                case RepeaterMode.DataLogging:
                    if (!HandleDataLogging() && (numFails > 1))
                    {
                        StopDataLogging();
                    }
                    break;

                case RepeaterMode.WaveformLogging:
                    if (!HandleWaveformLogging() && (numFails > 1))
                    {
                        StopWaveformLogging();
                    }
                    break;
            }
        }

        /// <summary>
        /// Handle remote control streaming.
        /// </summary>
        /// <returns>True on success.</returns>
        private bool HandleRemoteControl()
        {
            // After a failure, a closed port counts as another failure without contacting the
            // device.
            if ((numFails > 0) && !Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }

            // Get screen and broadcast it to subscribers
            SelmetraScreen selmetraScreen;
            ((ISelmetraDevice)Device).DownloadActiveScreen(null, out selmetraScreen);
            if (selmetraScreen == null)
            {
                numFails++;
                return false;
            }

            ParameterEventArgs args = new ParameterEventArgs(new object[] { selmetraScreen });
            eventControl.TriggerEvent(EventID.UpdateRemoteScreenEvent.ToString(), "DeviceManagementSubsystem", args);

            numFails = 0;
            return true;
        }

        /// <summary>
        /// Handle data logging.
        /// </summary>
        /// <returns>True on success.</returns>
        private bool HandleDataLogging()
        {
            if ((numFails > 0) && !Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }

            // Get reading values
            valueMap = new ValueMap<SelmetraReadingID,double>("LoggingData", 0);
            double[] values;
            ((ISelmetraDevice)Device).DownloadValues(parameters, out values);
            if (values == null)
            {
                numFails++;
                return false;
            }

            // values is read by position in parameters, so it must hold at least parameters.Length
            // entries.
            for (int index = 0; index < parameters.Length; index++)
            {
                valueMap.AddOrReplace(parameters[index], values[index]);
            }

            // Estimate time offset
            TimeSpan timeOffset = (DateTime.Now - startTime);
            // Seconds since StartDataLogging, e.g. 90.5 for a sample taken 1 min 30.5 s after
            // start. Written after the readings, so it replaces any TimeOffset requested in
            // parameters.
            valueMap.AddOrReplace(SelmetraReadingID.AbsoluteTime, timeOffset.TotalSeconds);

            // Signal new data has arrived
            ParameterEventArgs args = new ParameterEventArgs(new object[] { valueMap });
            // valueMap is a new instance each tick, so a map already sent is not changed by later
            // ticks.
            eventControl.TriggerEvent(EventID.UpdateDataLoggingEvent.ToString(), "DeviceManagementSubsystem", args);

            numFails = 0;
            return true;
        }

        /// <summary>
        /// Handle waveform logging.
        /// </summary>
        /// <returns>True on success.</returns>
        private bool HandleWaveformLogging()
        {
            if ((numFails > 0) && !Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }

            ((ISelmetraDevice)Device).DownloadWaveformLoggingSnapshot(--sequenceNumber, -1);

            // Success is judged only by the port still being open after the snapshot request.
            if (!Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }

            numFails = 0;
            return true;
        }

        /// <summary>
        /// ISelmetraDeviceRepeater implementation: Adding key to key queue.
        /// </summary>
        /// <param name="keyId">The key ID to add to the queue.</param>
        void ISelmetraDeviceRepeater.ScheduleKeyPress(Selmetra.TORRAFEN.SubsystemControl.Defines.SelmetraKeyID keyId)
        {
            // Queued keys are posted on the next Execute tick.
            base.ScheduleKeyPress(keyId);
        }

        #region Types

        /// <summary>
        /// Repeat operation modes.
        /// </summary>
        private enum RepeaterMode
        {
            /// <summary>
            /// Repeater is inactive
            /// </summary>
            Idle,

            /// <summary>
            /// Remote Control operation is active
            /// </summary>
            RemoteControl,

            /// <summary>
            /// Data Logging operation is active
            /// </summary>
            DataLogging,

            /// <summary>
            /// Waveform Logging operation is active
            /// </summary>
            WaveformLogging,
        }
        #endregion
    }
}
