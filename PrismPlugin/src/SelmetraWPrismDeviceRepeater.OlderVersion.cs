using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using System;
using Selmetra.TORRAFEN.SubsystemControl.Classes;


namespace PrismPlugin
{
    /// <summary>
    /// Polls the device on the base timer in one mode at a time; each Start call switches the mode
    /// and resets the failure count.
    /// </summary>
    public class SelmetraWPrismDeviceRepeater : DeviceRepeater<byte>, ISelmetraDeviceRepeater
    {
        /// <summary>
        /// Counts failures in a row since the current mode started; a success resets it. OnTimer
        /// stops the mode once a failed tick leaves it above 1, so the second failure ends polling.
        /// </summary>
        private int numFails;
		private enum RepeaterMode { Idle, RemoteControl, DataLogging, WaveformLogging };
		private RepeaterMode repeaterMode;

        private IEventControl eventControl;

        // Members used in DataLogging mode
        private SelmetraReadingID[] parameters;
        private ValueMap<SelmetraReadingID, double> valueMap;
        private DateTime startTime;

        // Member used in WaveformLogging mode
        private int sequenceNumber;

        public SelmetraWPrismDeviceRepeater(ISelmetraDevice selmetraDevice, IEventControl eventControl) : base("SelmetraWPrismDeviceRepeater", (IDevice<byte>)selmetraDevice)
        {
            this.eventControl = eventControl;
        }

        /// <summary>
        /// Start sampling the screen data for remote control
        /// </summary>
        /// <param name="intervalTime"></param>
		public void StartRemoteControl(int intervalTime)
		{
			Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
			repeaterMode = RepeaterMode.RemoteControl;
			numFails = 0;

			// The first screen is fetched at once, before the first tick. A failure here already
			// counts toward numFails.
			HandleRemoteControl();
			Start(intervalTime);
		}

        /// <summary>
        /// Stop sampling the screen data for remote control
        /// </summary>
		public void StopRemoteControl()
		{
			// Each Stop method acts only in its own mode, so it never cancels a transfer that
			// belongs to another mode.
			if (repeaterMode == RepeaterMode.RemoteControl)
			{
				repeaterMode = RepeaterMode.Idle;
				Stop();
				((ISelmetraDevice)Device).Cancel();
			}
		}
        
        /// <summary>
        /// Start sampling the typical meter readings for logging
        /// </summary>
        /// <param name="intervalTime">rate of parameter updates</param>
        /// <param name="parameters">typical meter measurements</param>
        public void StartDataLogging(int intervalTime, SelmetraReadingID[] parameters)
        {
			Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
			Assert.NotNull(parameters, "Parameters not specified");

			repeaterMode = RepeaterMode.DataLogging;
            numFails = 0;
			this.parameters = parameters;
		    startTime = DateTime.Now;

			Start(intervalTime);
        }

        /// <summary>
        /// Stop sampling the typical meter readings for logging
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
        /// Start capturing device waveform snapshots
        /// </summary>
        /// <param name="intervalTime"></param>
		public void StartWaveformLogging(int intervalTime)
		{
			Assert.IsTrue(intervalTime > 0, "IntervalTime out of range");
			repeaterMode = RepeaterMode.WaveformLogging;
			numFails = 0;
		    // Pre-decremented before each request, so the first snapshot asks for -2, then -3, -4
		    // and so on.
		    sequenceNumber = -1;

			Start(intervalTime);
		}

        /// <summary>
        /// Stop capturing device waveform snapshots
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

        public void Dispose()
        {
            // The timer is stopped before the base releases its resources.
            Stop();

            base.Dispose();
        }

        /// <summary>
        /// Timer tick - go process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        protected override void OnTimer(object sender, ParameterEventArgs eventArgs)
        {
            switch (repeaterMode)
            {
                case RepeaterMode.Idle:
                    break;

                case RepeaterMode.RemoteControl:
                    // A failure stops this mode only when it is at least the second in a row.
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
		#region REMOTE CONTROL
		// Retrieve the screen and return True is successful	
		private bool HandleRemoteControl()
		{
			SelmetraScreen selmetraScreen;

			// Don't try if we are already having issues communicating with the device
			if (numFails > 0 && !Device.Port.IsOpen())
			{
				numFails++;
				return false;
			}

			((ISelmetraDevice)Device).DownloadActiveScreen(out selmetraScreen);
			if (selmetraScreen == null)
			{
				numFails++;
				return false;
			}

            ParameterEventArgs args = new ParameterEventArgs(new object[] { selmetraScreen });
            eventControl.TriggerEvent(EventID.SelmetraScreen_Updated.ToString(), "DeviceManagementSubsystem", args);
			numFails = 0;
			return true;
		}
		#endregion

        #region DATA LOGGING
        // Retrieve parameters and return True is successful	
        private bool HandleDataLogging()
		{
			double[] values;

		    // Don't try if we are already having issues communicating with the device
			if (numFails > 0 && !Device.Port.IsOpen())
			{
				numFails++;
				return false;
			}

		    // A new map is made each tick, so each published event carries its own map.
		    valueMap = new ValueMap<SelmetraReadingID, double>("LoggingData", 0);

			((ISelmetraDevice)Device).DownloadValues(parameters, out values);
			if (values == null)
			{
				numFails++;
				return false;
			}

            // values[i] is paired with parameters[i], so the device must return one value per
            // requested reading, in order.
            for (int i = 0; i < parameters.Length; i++)
            {
                valueMap.AddOrReplace(parameters[i], values[i]);
            }

            // Seconds since StartDataLogging; for example, 90 seconds in gives a Relative_Time of
            // 90.0.
            TimeSpan span = DateTime.Now - startTime;
            valueMap.AddOrReplace(SelmetraReadingID.Relative_Time, span.TotalSeconds);

            ParameterEventArgs args = new ParameterEventArgs(new object[] { valueMap });
            eventControl.TriggerEvent(EventID.LoggingData_Updated.ToString(), "DeviceManagementSubsystem", args);
            numFails = 0;
            return true;
		}
		#endregion

		#region WAVEFORM LOGGING
		// Retrieve a snapshot and return True is successful	
		private bool HandleWaveformLogging()
		{
            // Don't try if we are already having issues communicating with the device
			if (numFails > 0 && !Device.Port.IsOpen())
			{
				numFails++;
				return false;
			}

            ((ISelmetraDevice)Device).DownloadWaveformLoggingSnapshot(--sequenceNumber, -1);
            // Success is judged only by the port still being open after the request.
            if (!Device.Port.IsOpen())
			{
				numFails++;
				return false;
			}

			numFails = 0;
			return true;
		}
        #endregion
    }
}
