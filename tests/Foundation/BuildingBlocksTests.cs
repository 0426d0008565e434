/*
 * xUnit tests for several building blocks: a spectrum computed from a sampled sine, events
 * delivered to a direct observer and to one queued through a dispatcher, a settings file written
 * and read back, a custom thread restarted during its pause, a limited thread loop suspended
 * mid-run, and a repository that replaces values under the same id. Two nested subclasses act as
 * probes. SleepingThread records which thread ran each Execute and counts runs on a retired
 * thread. GatedLoop signals each entry and then blocks on a gate that CancelExecute opens.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.FFT;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Xunit;

namespace TORRAFEN.Tests
{
    public class BuildingBlocksTests
    {
        [Fact]
        public void SpectrumOfASineHasItsPeakAtTheSineFrequency()
        {
            // 8 periods in 64 samples over 1 s: 8 Hz, amplitude 2. The spectrum leaves out bin 0, so 8 Hz is value 7.
            var samples = Enumerable.Range(0, 64).Select(i => 2 * Math.Sin(2 * Math.PI * 8 * i / 64)).ToArray();
            var spectrum = new SpectrumForm();

            // The call must succeed for 64 samples; the remaining arguments are passed as they
            // stand.
            Assert.True(spectrum.InitFromValues(samples, 1.0, 0, 1.0, 1.0, 10));

            // 64 input samples give 32 spectrum values, half the input length.
            Assert.Equal(32, spectrum.NumberOfSamples);
            Assert.Equal(7, Array.IndexOf(spectrum.YValues, spectrum.YValues.Max()));
            // The peak equals the sine's amplitude of 2 to six decimal places, so the values are
            // scaled to amplitude.
            Assert.Equal(2.0, spectrum.YValues[7], 6);
            // The frequency of value i is Xat0 + i·XResolution, so value 7 must come out at 8.
            Assert.Equal(8.0, spectrum.Xat0 + 7 * spectrum.XResolution, 6); // shown at 8 Hz
            // A whole number of periods (8) in the window leaves no leakage into the other values,
            // so each stays below 1e-4.
            Assert.True(spectrum.YValues.Where((v, i) => i != 7).All(v => v < 1e-4));
        }

        [Fact]
        public void SpectrumRefusesEmptyAndTooLongSignals()
        {
            var spectrum = new SpectrumForm();
            Assert.False(spectrum.InitFromValues(new double[0], 1.0, 0, 1.0, 1.0, 10));
            // 32769 samples, one more than 32768, are refused just like an empty signal.
            Assert.False(spectrum.InitFromValues(new double[32769], 1.0, 0, 1.0, 1.0, 10));
        }

        [Fact]
        public void EventsReachTheirObserversDirectlyAndThroughTheDispatcher()
        {
            var events = new EventControl("events");
            events.CreateEvent("Connected");
            object direct = null;
            object queued = null;
            var done = new ManualResetEventSlim();
            var dispatcher = new EventDispatcher("dispatcher", new MessageControl());
            // Parameters are read by position in the order given to ParameterEventArgs: index 0 is
            // "scope" and index 1 is 42.
            events.CreateObserver("direct", "Connected", (s, e) => direct = e.Parameters.GetObject(0));
            events.CreateObserver("queued", "Connected", (s, e) => { queued = e.Parameters.GetInt(1); done.Set(); }, dispatcher);
            // Observers and dispatcher are both started before the first trigger so that neither
            // delivery path is missed.
            events.StartObservers();
            dispatcher.Start();
            try
            {
                events.TriggerEvent("Connected", "test", new ParameterEventArgs("scope", 42));

                // The direct observer is checked right after the trigger without waiting, so it
                // must run before TriggerEvent returns; the queued one is awaited through done.
                Assert.Equal("scope", direct);
                Assert.True(done.Wait(5000));
                Assert.Equal(42, queued);
                // An event name that was never created throws a SmartException.
                Assert.Throws<SmartException>(() => events.TriggerEvent("Unknown", "test", new ParameterEventArgs()));
            }
            finally
            {
                // The dispatcher is stopped in finally, so it is stopped even when an assertion
                // fails.
                dispatcher.Stop();
            }
        }

        [Fact]
        public void SettingsFileIsSavedAndLoaded()
        {
            // The GUID gives each run its own file in the temp folder.
            var file = Path.Combine(Path.GetTempPath(), "torrafen-settings-" + Guid.NewGuid() + ".xml");
            var settings = new SettingControl();
            settings.AddOrReplaceSetting("Language", "German");
            settings.SaveSettings(5, file);

            var loaded = new SettingControl();
            loaded.LoadSettings(file);

            Assert.Equal(5, loaded.Version);
            Assert.Equal("German", loaded.GetSetting("Language").Value);
            // From version 5 on, a file without it gets the screens per page.
            Assert.Equal("3", loaded.GetSetting("ScreensPerPageValue").Value);
            File.Delete(file);
        }

        [Fact]
        public void AThreadRestartedWhileSleepingLeavesNoOldWorkerRunning()
        {
            var worker = new SleepingThread();
            worker.Start();
            Assert.True(worker.Executed.Wait(5000));
            // From here on, any Execute on the first worker's thread counts as a call on a retired
            // worker.
            worker.Retired = worker.Last;
            Thread.Sleep(50); // the worker now sleeps its 300 ms, so Stop doesn't join it
            worker.Stop();
            // The restart happens while the first worker is still inside its pause.
            worker.Start();
            // 1000 ms lets the new worker run several 300 ms cycles, giving a lingering old worker
            // time to show up.
            Thread.Sleep(1000);
            worker.Stop();

            Assert.Equal(0, worker.CallsOnRetired);
        }

        [Fact]
        public void ALimitedLoopRunsEveryExecutionAlthoughSuspendedMeanwhile()
        {
            var loop = new GatedLoop();
            // The loop is limited to two executions.
            loop.Start(2);
            try
            {
                Assert.True(loop.Entered.Wait(5000));
                loop.Suspend();
                // The gate stays set once released, so the first Execute returns and any later one
                // passes straight through while the loop is suspended.
                loop.Gate.Set();
                Thread.Sleep(1500); // one or two suspended passes
                loop.Resume();

                // The second execution must still come after Resume, even though the loop was
                // suspended in between.
                Assert.True(loop.Entered.Wait(5000));
            }
            finally
            {
                loop.Stop();
            }
        }

        [Fact]
        public void AValueAddedAgainUnderItsIdReplacesTheOldOne()
        {
            var repository = new Repository<string, int>("readings", false);
            repository.AddValue("volts", 1);
            repository.AddValue("volts", 2);

            // 0 is the default, so 2 proves the second AddValue replaced the first value rather
            // than being ignored.
            Assert.Equal(2, repository.GetValue("volts", 0));
        }

        private sealed class SleepingThread : CustomThread
        {
            public readonly ManualResetEventSlim Executed = new ManualResetEventSlim();
            /// <summary>
            /// The worker writes these fields and the test thread reads them, so they are volatile.
            /// </summary>
            public volatile Thread Last;
            public volatile Thread Retired;
            /// <summary>
            /// The count is raised with Interlocked because the worker thread raises it while the
            /// test thread reads it.
            /// </summary>
            public int CallsOnRetired;

            public SleepingThread() : base("sleeping", ThreadPriority.Normal) { }

            protected override int Execute()
            {
                Last = Thread.CurrentThread;
                if (Last == Retired)
                {
                    Interlocked.Increment(ref CallsOnRetired);
                }
                Executed.Set();
                // The 300 ms returned here is the pause during which the test stops and restarts
                // the thread.
                return 300;
            }

            protected override void CancelExecute() { }
        }

        private sealed class GatedLoop : ThreadLoop
        {
            /// <summary>
            /// The semaphore counts every entry, so the test can wait for each execution
            /// separately.
            /// </summary>
            public readonly SemaphoreSlim Entered = new SemaphoreSlim(0);
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();

            public GatedLoop() : base("gated", ThreadPriority.Normal) { }

            protected override int Execute()
            {
                Entered.Release();
                Gate.Wait();
                // Returning 0 asks for no pause before the next execution.
                return 0;
            }

            protected override void CancelExecute()
            {
                // Opening the gate lets an Execute that is blocked in Gate.Wait return when the
                // loop is stopped.
                Gate.Set();
            }
        }
    }
}
