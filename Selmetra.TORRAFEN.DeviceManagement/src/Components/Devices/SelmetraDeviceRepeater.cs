/*
 * Polls a Selmetra device on a timer in one of three modes (remote screen mirroring, value logging
 * or waveform snapshot logging) and publishes results through EventControl. Each Start method sets
 * the mode, clears the failure count and starts the inherited timer. On each Execute call, pending
 * key presses are uploaded first, then the handler for the current mode runs. The handlers share
 * numFails: a success clears it, a failure raises it, and once it passes 1 the matching Stop
 * method returns to Idle, stops the timer and calls the device's Cancel.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    public class SelmetraDeviceRepeater : DeviceRepeater, ISelmetraDeviceRepeater
    {
        
        
        /// <summary>
        /// Selects which handler Execute runs; Idle runs none, so queued key presses are still
        /// uploaded while no polling is active.
        /// </summary>
        private enum Mode
        {
            Idle,
            RemoteControl,
            DataLogging,
            WaveformLogging,
        }

        private readonly ILogger log = Log.ForContext<SelmetraDeviceRepeater>();
        /// <summary>
        /// Counts consecutive failed polls; the handlers increment it and Execute clears it on
        /// success. Example: 0, a failure gives 1 and polling continues, a second failure gives 2
        /// and the mode stops.
        /// </summary>
        private int numFails;
        private Mode mode;
        private readonly EventControl eventControl;
        /// <summary>
        /// Readings requested while data logging; DownloadValues results are matched to them by
        /// index.
        /// </summary>
        private SelmetraReadingID[] parameters;
        private ValueMap<SelmetraReadingID, double> valueMap;
        /// <summary>
        /// Each sample's AbsoluteTime is measured from this moment.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Starts at -1 and is pre-decremented on each poll, so successive polls request snapshots
        /// -2, -3, -4 and so on.
        /// </summary>
        private int sequenceNumber;

        public SelmetraDeviceRepeater(ISelmetraDevice selmetraDevice, EventControl eventControl) : base("SelmetraDeviceRepeater", selmetraDevice)
        {
            this.eventControl = eventControl;
        }
        
        public void StartRemoteControl(int intervalTime)  // interval in [ms].
        {
            Assert.IsTrue(intervalTime>0, "IntervalTime out of range");
            mode = Mode.RemoteControl;
            numFails = 0;
            // Fetches the first screen at once rather than after one interval. Its result is not
            // checked, but a failure leaves numFails at 1, so one more failure stops the mode.
            HandleRemoteControl();
            base.Start(intervalTime);
        }

        public void StopRemoteControl()
        {
            // Acts only while remote control is running, so calling it in another mode leaves that
            // mode alone; the other Stop methods follow the same rule.
            if (mode == Mode.RemoteControl)
            {
                mode = Mode.Idle;
                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters)   // interval in [ms].
        {
            Assert.IsTrue(intervalTime>0, "IntervalTime out of range");
            Assert.NotNull(parameters, "Parameters not specified");
            mode = Mode.DataLogging;
            numFails = 0;
            this.parameters = parameters;
            startTime = DateTime.Now;
            base.Start(intervalTime);
        }

        public void StopDataLogging()
        {
            if (mode == Mode.DataLogging)
            {
                mode = Mode.Idle;
                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }

        public void StartWaveformLogging(int intervalTime)   // interval in [ms].
        {
            Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
            mode = Mode.WaveformLogging;
            numFails = 0;
            sequenceNumber = -1;
            base.Start(intervalTime);
        }

        public void StopWaveformLogging()
        {
            if (mode == Mode.WaveformLogging)
            {
                mode = Mode.Idle;
                Stop();
                ((ISelmetraDevice)Device).Cancel();
            }
        }


        /// <summary>
        /// Hides rather than overrides the base Dispose, so the timer is stopped first only when
        /// this is called through this type; the mode is left unchanged.
        /// </summary>
        public new void Dispose()
        {
            Stop();
            base.Dispose();
        }

        /// <summary>
        /// Runs on each timer call with the key presses to post. Each key is uploaded in its own
        /// try, so one failure is logged and the remaining keys still go out before the mode is
        /// polled.
        /// </summary>
        protected override void Execute(IReadOnlyCollection<SelmetraKeyID> keys)
        {
            foreach (var keyId in keys)
            {
                try
                {
                    ((ISelmetraDevice)Device).UploadKeyPress(keyId);
                }
                catch (Exception exc)
                {
                    log.Error(exc, $"posting {keyId} in {"Execute"} failed");
                }
            }

            switch (mode)
            {
                case Mode.RemoteControl:
                    // The handlers increment numFails themselves on failure, so this check sees
                    // the updated count.
                    if (HandleRemoteControl())
                        numFails = 0;
                    else if (numFails > 1)
                        StopRemoteControl();
                    break;
                case Mode.DataLogging:
                    if (HandleDataLogging())
                        numFails = 0;
                    else if (numFails > 1)
                        StopDataLogging();
                    break;
                case Mode.WaveformLogging:
                    if (HandleWaveformLogging())
                        numFails = 0;
                    else if (numFails > 1)
                        StopWaveformLogging();
                    break;
                // Catches a Mode value outside the enum; Idle, listed after it, only skips
                // polling.
                default:
                    throw new ArgumentOutOfRangeException($"{mode}");
                case Mode.Idle:
                    break;
            }
        }

        /// <summary>
        /// Returns true after publishing the active screen. The port check runs only after an
        /// earlier failure; before that, a closed port shows up as a failed download.
        /// </summary>
        private bool HandleRemoteControl()
        {
            // check the connectivity
            if (numFails > 0)
                if (Device.Port != null && !Device.Port.IsOpen())
                {
                    numFails++;
                    return false;
                }

            // A failed download and a null screen each count as one failure.
            if (!((ISelmetraDevice)Device).DownloadActiveScreen(null, out var screen) || screen == null)
            {
                numFails++;
                return false;
            }

            var args = new ParameterEventArgs(screen);
            eventControl.TriggerEvent($"{EventID.UpdateRemoteScreenEvent}", "DeviceManagementSubsystem", args);

            return true;
        }
        
        private bool HandleDataLogging()
        {
            // check the connectivity
            if (Device.Port != null && !Device.Port.IsOpen() && numFails > 0 ) 
            {
                numFails++;
                return false;
            }

            // A new map is built for each sample, so each event carries its own instance rather
            // than one that later samples overwrite.
            valueMap = new ValueMap<SelmetraReadingID, double>("LoggingData", 0);

            if (!((ISelmetraDevice)Device).DownloadValues(parameters, out var values) || values == null)
            {
                numFails++;
                return false;
            }

            // values[i] is stored under parameters[i], so values must have at least as many
            // entries as parameters.
            for (var i = 0; i < parameters.Length; i++)
                valueMap.AddOrReplace(parameters[i], values[i]);

            // Elapsed seconds since StartDataLogging; for example, a sample taken 2500 ms after
            // the start is stored as 2.5.
            var age = DateTime.Now -  startTime;
            valueMap.AddOrReplace(SelmetraReadingID.AbsoluteTime, age.TotalSeconds);

            var args = new ParameterEventArgs(valueMap);

            eventControl.TriggerEvent($"{EventID.UpdateDataLoggingEvent}", "DeviceManagementSubsystem", args);
            return true;
        }

        /// <summary>
        /// Requests the next snapshot and judges success only by whether the port is still open
        /// afterwards; the download's return value is not used.
        /// </summary>
        private bool HandleWaveformLogging()
        {
            // check the connectivity
            if (Device.Port != null && !Device.Port.IsOpen() && numFails > 0) 
            {
                numFails++;
                return false;
            }

            ((ISelmetraDevice)Device).DownloadWaveformLoggingSnapshot(--sequenceNumber, -1);
            
            // check the connectivity
            if (Device.Port != null && !Device.Port.IsOpen())
            {
                numFails++;
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Explicit interface member that forwards to the inherited ScheduleKeyPress.
        /// </summary>
        void ISelmetraDeviceRepeater.ScheduleKeyPress(SelmetraKeyID keyId)
        {
            ScheduleKeyPress(keyId);
        }
    }
}
