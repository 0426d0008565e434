/*
 * Resends a set of registered command frames to one device on each tick of a CustomTimer. Commands
 * are kept by ID, and AddCommand and RemoveCommand change the set under the same lock that OnTimer
 * holds while it sends, so the set does not change during a pass. Start begins the ticks at a
 * positive interval, Hold pauses them for a while on the calling thread, and Stop ends them. After
 * Dispose, assertions refuse these calls.
 */
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
    using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
    using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Identification;
    using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
    using Selmetra.TORRAFEN.BuildingBlocks.Logging;
    using Selmetra.TORRAFEN.BuildingBlocks;
    using Selmetra.TORRAFEN.BuildingBlocks.Customization;


    public class DeviceRepeater<DATAWORD> : IDeviceRepeater {
        private static ILogger log = Logger.GetLogger();

        private CustomTimer timer = new CustomTimer("DeviceRepeater",false);
        private Dictionary<long, CommandFrame> commandMap = new Dictionary<long, CommandFrame>();
        private int intervalTime = 10000;
        /// <summary>
        /// Pause after each sent command; a value of 0 or less means no pause.
        /// </summary>
        private int waitTime;
        private bool flawless = true;
        private bool isDisposed = false;


        public DeviceRepeater(string identification, IDevice<DATAWORD> device) {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Assert.NotNull(device, "Device not specified");

            Identification = identification;
            this.Device = device;

            timer.Attach(OnTimer);
        }


        ~DeviceRepeater() {
            Dispose(false);
        }


        public string Identification { get; private set; }
        public bool Flawless {
            get {
                // Reports false when the own flag or the timer reports a flaw; setting the flag to
                // true cannot clear a flaw in the timer.
                if (!flawless) {
                    return false;
                }
                if (timer.Flawless == false) {
                    return false;
                }
                return true;
            }
            set {
                this.flawless = value;
            }
        }

        protected IDevice<DATAWORD> Device { get; private set; }


        public void AddCommand(CommandFrame command) {
            Assert.IsFalse(isDisposed, "Repeater already disposed");
            Assert.NotNull(command, "Commando not specified");

            // Adding a command ID that is already registered throws. Calls take the same lock as
            // OnTimer, which enumerates the same map.
            lock(this) {
                commandMap.Add(command.ID, command);
            }
            
            if(log.IsDebugEnabled) {
                log.Debug(string .Format( CustomFormatProvider.CultureInfo, 
                                          "Added command to repeat {0:D}", 
                                          command.ID));
            }
        }

        public void RemoveCommand(long commandID) {
            Assert.IsFalse(isDisposed, "Repeater already disposed");

            lock(this) {
                // Removing an ID that is not registered does nothing, because Dictionary.Remove
                // then returns false.
                commandMap.Remove(commandID);
            }
            
            if (log.IsDebugEnabled) {
                log.Debug("Removed command to repeat: " + commandID.ToString(CustomFormatProvider.CultureInfo));
            }
        }


        public void SetWaitTime(int waitTime) {
            Assert.IsFalse(isDisposed, "Repeater already disposed");

            // The value is not checked and takes effect on the next OnTimer pass.
            this.waitTime = waitTime;

            if (log.IsDebugEnabled) {
                log.Debug("Wait time set to: " + waitTime.ToString(CustomFormatProvider.CultureInfo) + " ms");
            }
        }


        public void Start(int intervalTime) {
            Assert.IsFalse(isDisposed, "Repeater already disposed");
            Assert.IsPositive(intervalTime, "IntervalTime out of range");

            this.intervalTime = intervalTime;

            timer.Start(intervalTime);

            log.Debug("Repeater started with interval of: " + intervalTime.ToString(CustomFormatProvider.CultureInfo) + " ms");
        }


        public void Hold(int holdTime) {
            Assert.IsFalse(isDisposed, "Repeater already disposed");

            // The calling thread sleeps for holdTime, so Hold blocks its caller until the timer is
            // resumed.
            timer.Suspend();
            System.Threading.Thread.Sleep(holdTime);
            timer.Resume();
            if (log.IsDebugEnabled) {
                log.Debug("Repeater holded for " + holdTime.ToString(CustomFormatProvider.CultureInfo) + " ms");
            }
        }


        public void Stop() {
            Assert.IsFalse(isDisposed, "Repeater already disposed");

            timer.Stop();
            if (log.IsDebugEnabled) {
                log.Debug("Repeater stopped");
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void OnTimer(object sender, ParameterEventArgs eventArgs) {
            Assert.IsFalse(isDisposed);

            // The lock is held for the whole pass, pauses included, so AddCommand and
            // RemoveCommand wait until it ends; three commands with a wait time of 200 keep the
            // lock through 600 of sleep, because a pause also follows the last command.
            lock(this) {
                bool isOK = true;
                foreach (KeyValuePair<long, CommandFrame> pair in commandMap) {
                    // Commands go out one after another in the dictionary's enumeration order;
                    // isOK becomes false once any reply is not TAcknowledgeType.Acknowledge.
                    isOK &= (Device.HandleCommand( pair.Value) == TAcknowledgeType.Acknowledge);
                    // additional wait time between two consequetive commands
                    if (waitTime > 0) {
                        System.Threading.Thread.Sleep(waitTime);
                    }
                }
            }
        }


        protected virtual void Dispose(bool disposing) {
            if (!isDisposed) {
                if (disposing) {
                    // Only the explicit Dispose path disposes the timer; the finalizer path just
                    // logs.
                    timer.Dispose();
                }
                log.Debug("Repeater disposed (" + disposing.ToString() + ")");
            }
            isDisposed = true;
        }

    }
}
