/*
 * Buffers key presses scheduled from any thread and hands them in batches to a subclass at a fixed
 * interval. ScheduleKeyPress appends to a locked list, and on each timer tick OnTimer snapshots
 * and clears that list and passes the snapshot to Execute. Start and Stop drive the timer and are
 * rejected once the repeater is disposed.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    public abstract class DeviceRepeater : IDeviceRepeater
    {
        private readonly ILogger log = Log.ForContext<DeviceRepeater>();
        private readonly CustomTimer timer = new CustomTimer(nameof(DeviceRepeater), false);
        private readonly List<SelmetraKeyID> scheduledKeys = new List<SelmetraKeyID>();
        /// <summary>
        /// Flawless reports false if either this flag or the timer's own flag is false, so setting
        /// it true cannot hide a timer fault.
        /// </summary>
        private bool flawless = true;
        private bool isDisposed;

        protected DeviceRepeater(string identification, IDevice device)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Assert.NotNull(device, "Device not specified");
            Identification = identification;
            this.Device = device;
            timer.Attach(OnTimer);
        }

        ~DeviceRepeater()
        {
            Dispose(false);
        }

        public string Identification { get; }
        public bool Flawless { get => flawless && timer.Flawless; set => flawless = value; }

        protected IDevice Device { get; }

        public void Start(int intervalTime)
        {
            Assert.IsFalse(isDisposed, "Repeater already disposed");
            Assert.IsPositive(intervalTime, "IntervalTime out of range");

            timer.Start(intervalTime);
            log.Debug("Repeater started with interval of: " + intervalTime.ToString(CustomFormatProvider.CultureInfo) + " ms");
        }

        public void Stop()
        {
            Assert.IsFalse(isDisposed, "Repeater already disposed");

            timer.Stop();
            log.Debug("Repeater stopped");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void OnTimer(object sender, ParameterEventArgs eventArgs)
        {
            SelmetraKeyID[] copyKeys;
            lock (scheduledKeys)
            {
                // The list is copied and cleared under one lock, so no key is lost or delivered
                // twice. Execute runs outside the lock, so scheduling is not blocked while it
                // runs. With nothing scheduled, Execute still gets an empty array.
                copyKeys = scheduledKeys.ToArray();
                scheduledKeys.Clear();
            }

            Execute(copyKeys);
        }

        public void ScheduleKeyPress(SelmetraKeyID keyId)
        {
            lock (scheduledKeys)
            {
                // Duplicates are kept, so a key scheduled twice before a tick appears twice in the
                // batch.
                scheduledKeys.Add(keyId);
            }
        }

        protected abstract void Execute(IReadOnlyCollection<SelmetraKeyID> keys);

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                // From the finalizer the timer is left alone, since it may already have been
                // finalized.
                if (disposing)
                {
                    timer.Dispose();
                }
                log.Debug($"Repeater disposed ({disposing})");
            }
            isDisposed = true;
        }
    }
}
