/*
 * Polls a Selmetra device in one of three modes while also sending key presses to it. The modes
 * are remote screen mirroring, value logging and waveform snapshots. A Start method sets the mode,
 * clears numFails and starts the base repeater with an interval. Each Execute call first uploads
 * the given keys, then runs the handler for the current mode. Screens and logged values are
 * published as events through the shared EventControl, while waveform polls only request a
 * snapshot. A handler failure increments numFails, and two failed polls in a row stop the mode and
 * cancel the device.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.Logger;

namespace PrismPlugin
{
    public class SelmetraPrismDeviceRepeater
      : DeviceRepeater, ISelmetraDeviceRepeater
    {
        /// <summary>
        /// Chooses which handler Execute runs on each cycle; Idle runs none, and each Stop method
        /// acts only while its own mode is active.
        /// </summary>
        private enum RepeaterMode
        {
            Idle,
            RemoteControl,
            DataLogging,
            WaveformLogging
        }

        private readonly ILogger log = Log.ForContext<SelmetraPrismDeviceRepeater>();
        private readonly EventControl eventControl;
        /// <summary>
        /// Counts failed polls, cleared when a mode starts or polls successfully. Once it is above
        /// zero, a closed port counts as a further failure without contacting the device.
        /// </summary>
        private int numFails = 0;

        private RepeaterMode repeaterMode = RepeaterMode.Idle;

        // data members for DataLogging
        private SelmetraReadingID[] parameters;
        /// <summary>
        /// Rebuilt on every data-logging poll, so each event carries a fresh map holding only that
        /// poll's readings.
        /// </summary>
        private ValueMap<SelmetraReadingID, double> valueMap;
        /// <summary>
        /// Set when data logging starts; every AbsoluteTime entry is the number of seconds elapsed
        /// since this moment.
        /// </summary>
        private DateTime startTime;

        // data members for WaveformLogging
        private int sequenceNumber;

        /// <summary>
        /// The base keeps the device as IDevice, so it is cast back to ISelmetraDevice wherever
        /// Selmetra-specific calls are made.
        /// </summary>
        public SelmetraPrismDeviceRepeater(ISelmetraDevice selmetraDevice, EventControl eventControl)
          : base("SelmetraPrismDeviceRepeater", (IDevice)selmetraDevice)
        {
            this.eventControl = eventControl;
        }

        public void StartRemoteControl(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            repeaterMode = RepeaterMode.RemoteControl;
            numFails = 0;
            // Fetches the first screen at once instead of after one interval. The result is
            // ignored, but a failure here leaves numFails at 1, so a single failed poll afterwards
            // stops the mode.
            HandleRemoteControl();
            base.Start(intervalTime);
        }

        public void StopRemoteControl()
        {
            // Does nothing unless remote control is the active mode, so calling it cannot
            // interrupt a logging run.
            if (repeaterMode == RepeaterMode.RemoteControl)
            {
                repeaterMode = RepeaterMode.Idle;
                base.Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parametersParam)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            Assert.NotNull(parametersParam, "Parameters not specified");
            repeaterMode = RepeaterMode.DataLogging;
            numFails = 0;
            // Kept by reference; on every poll HandleDataLogging requests one value for each entry
            // in this array.
            parameters = parametersParam;
            startTime = DateTime.Now;
            base.Start(intervalTime);
        }

        public void StopDataLogging()
        {
            if (repeaterMode == RepeaterMode.DataLogging)
            {
                repeaterMode = RepeaterMode.Idle;
                base.Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        public void StartWaveformLogging(int intervalTime)
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            repeaterMode = RepeaterMode.WaveformLogging;
            numFails = 0;
            // HandleWaveformLogging pre-decrements this value, so the first snapshot request
            // passes -2, the next -3, and so on.
            sequenceNumber = -1;
            base.Start(intervalTime);
        }

        public void StopWaveformLogging()
        {
            if (repeaterMode == RepeaterMode.WaveformLogging)
            {
                repeaterMode = RepeaterMode.Idle;
                base.Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        /// <summary>
        /// Stops the base repeater whatever the mode is, without cancelling the device or resetting
        /// repeaterMode.
        /// </summary>
        public void Dispose()
        {
            base.Stop();
            base.Dispose();
        }

        void ISelmetraDeviceRepeater.ScheduleKeyPress(SelmetraKeyID keyId)
        {
            base.ScheduleKeyPress(keyId);
        }

        protected override void Execute(IReadOnlyCollection<SelmetraKeyID> keys)
        {
            // Each key is uploaded separately, and a failed upload is only logged, so the
            // remaining keys and this cycle's poll still run.
            foreach (var key in keys)
            {
                try
                {
                    ((ISelmetraDevice)Device).UploadKeyPress(key);
                }
                catch (Exception e)
                {
                    log.Error(e, $"posting {key} in Execute failed");
                }
            }

            switch (repeaterMode)
            {
                case RepeaterMode.RemoteControl:
                    // Stops only after the second failure in a row: the first failure raises
                    // numFails to 1, and a second raises it to 2, which passes the check.
                    if (!HandleRemoteControl() && numFails > 1)
                    {
                        StopRemoteControl();
                    }
                    break;

                case RepeaterMode.DataLogging:
                    if (!HandleDataLogging() && numFails > 1)
                    {
                        StopDataLogging();
                    }
                    break;

                case RepeaterMode.WaveformLogging:
                    if (!HandleWaveformLogging() && numFails > 1)
                    {
                        StopWaveformLogging();
                    }
                    break;
            }
        }

        private bool HandleRemoteControl()
        {
            // After an earlier failure, a closed port counts as one more failure and no download
            // is attempted.
            if ((numFails > 0) && (!Device.Port.IsOpen()))
            {
                numFails++;
                return false;
            }

            SelmetraScreen selmetraScreen;
            ((ISelmetraDevice)Device).DownloadActiveScreen(null, out selmetraScreen);

            // A null screen counts as a failed poll, and no event is raised for it.
            if (selmetraScreen == null)
            {
                numFails++;
                return false;
            } 

            numFails = 0;
            var eventArgs = new ParameterEventArgs(selmetraScreen);
            eventControl.TriggerEvent(EventID.UpdateRemoteScreenEvent.ToString(),
                                      "DeviceManagementSubsystem",
                                      eventArgs);

            return true;
        }

        private bool HandleDataLogging()
        {
            if ((numFails > 0) && (!Device.Port.IsOpen()))
            {
                numFails++;
                return false;
            }

            valueMap = new ValueMap<SelmetraReadingID, double>("LoggingData", 0);
            double[] values;
            ((ISelmetraDevice)Device).DownloadValues(parameters, out values);

            if (values == null)
            {
                numFails++;
                return false;
            }

            // Pairs each requested ID with the value at the same index, replacing any entry the
            // map already holds for that ID.
            for (int i = 0; i < parameters.Length; i++)
            {
                valueMap.AddOrReplace(parameters[i], values[i]);
            }

            TimeSpan timeDifference = DateTime.Now - startTime;
            // Stores the seconds elapsed since StartDataLogging; for example, a poll 90.5 s after
            // the start stores 90.5 under AbsoluteTime.
            valueMap.AddOrReplace(SelmetraReadingID.AbsoluteTime, timeDifference.TotalSeconds);
            numFails = 0;

            var eventArgs = new ParameterEventArgs(valueMap);
            eventControl.TriggerEvent(EventID.UpdateDataLoggingEvent.ToString(),
                                      "DeviceManagementSubsystem",
                                      eventArgs);

            return true;
        }

        private bool HandleWaveformLogging()
        {
            if ((numFails > 0) && (!Device.Port.IsOpen()))
            {
                numFails++;
                return false;
            }

            ((ISelmetraDevice)Device).DownloadWaveformLoggingSnapshot(--sequenceNumber, -1); 

            // The snapshot call's result, if any, is not used, so success is judged only by
            // whether the port is still open afterwards.
            if (!Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }

            numFails = 0;
            return true;
        }
    }
}
