/*
 * Drives a segmented progress bar: Start shows 0 through the setter, then a timer re-reads the
 * weighted total every 100 ms until Dispose hides the bar. Each AddSegment call stores a progress
 * function and its size as an Entry; a Segment is both the owner's IProgressSet and that function.
 * A group is a nested monitor with no setter or timer, and its weighted total counts as one entry
 * of its parent. The entry list is shared by adding threads and the timer, so access to it is
 * locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Selmetra.TORRAFEN.Common.ProgressMonitoring
{
    /// <summary>
    /// A progress bar made of segments. Start shows it through the setter and refreshes it
    /// periodically until the monitor is disposed, which hides it. Segment groups are monitors
    /// of their own, without a setter.
    /// </summary>
    public class ProgressMonitor : IProgressConfigurator, IDisposable
    {
        private const int RefreshMilliseconds = 100;

        private readonly object sync = new object();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly IProgressBarSetter setter;
        private Timer timer;

        private ProgressMonitor(IProgressBarSetter setter)
        {
            this.setter = setter;
        }

        public static ProgressMonitor Start(IProgressBarSetter setter)
        {
            var monitor = new ProgressMonitor(setter);
            setter?.Show(0f);
            monitor.timer = new Timer(_ => monitor.Refresh(), null, RefreshMilliseconds, RefreshMilliseconds);
            return monitor;
        }

        /// <summary>
        /// Sized segments count with their size; the unsized ones share the rest equally.
        /// </summary>
        private float Progress
        {
            get
            {
                lock (sync)
                {
                    float sized = entries.Where(e => e.Size.HasSize).Sum(e => e.Size.Size);
                    int unsized = entries.Count(e => !e.Size.HasSize);
                    // Example: one segment sized 0.5 and two unsized ones give each unsized one (1
                    // - 0.5) / 2 = 0.25; with progress 1, 0.4 and 0 the total is 0.5 + 0.1 + 0 =
                    // 0.6. Sizes summing past 1 leave the unsized segments a share of 0.
                    float share = unsized > 0 ? Math.Max(0f, 1f - sized) / unsized : 0f;
                    return entries.Sum(e => (e.Size.HasSize ? e.Size.Size : share) * e.Progress());
                }
            }
        }

        public IProgressSet AddSegment() => AddSegment(null, default);

        public IProgressSet AddSegment(ProgressSegmentSize size) => AddSegment(null, size);

        public IProgressSet AddSegment(Func<float> progressGetter, ProgressSegmentSize size = default)
        {
            var segment = new Segment(progressGetter, TimeSpan.Zero);
            Add(segment.GetProgress, size);
            return segment;
        }

        public IProgressSet AddSegment(TimeSpan expectedDuration, ProgressSegmentSize size)
        {
            var segment = new Segment(null, expectedDuration);
            Add(segment.GetProgress, size);
            return segment;
        }

        public IProgressConfigurator AddSegmentGroup(ProgressSegmentSize size)
        {
            var group = new ProgressMonitor(null);
            // The group's total is read each time the parent's is, so the group needs no timer of
            // its own.
            Add(() => group.Progress, size);
            return group;
        }

        public void Dispose()
        {
            // Only the first Dispose stops the timer and hides the bar; later calls return here,
            // and so does a group, which never has a timer.
            if (timer == null)
                return;

            timer.Dispose();
            timer = null;
            setter?.Hide();
        }

        private void Add(Func<float> progress, ProgressSegmentSize size)
        {
            lock (sync)
            {
                entries.Add(new Entry(progress, size));
            }
        }

        private void Refresh()
        {
            // Runs on a timer thread; an exception from a getter or the setter is swallowed rather
            // than leaving the timer callback.
            CatchException.Invoke(() => setter?.Show(Progress));
        }

        private class Entry
        {
            public Entry(Func<float> progress, ProgressSegmentSize size)
            {
                Progress = progress;
                Size = size;
            }

            public Func<float> Progress { get; }
            public ProgressSegmentSize Size { get; }
        }

        private class Segment : IProgressSet
        {
            private readonly Func<float> getter;
            private readonly TimeSpan expectedDuration;
            private Stopwatch stopwatch;
            private float progress;

            public Segment(Func<float> getter, TimeSpan expectedDuration)
            {
                this.getter = getter;
                this.expectedDuration = expectedDuration;
            }

            public float GetProgress()
            {
                // A getter, when given, takes precedence over both SetProgress and the stopwatch.
                if (getter != null)
                    return getter();

                // Read once into a local, so a Complete that clears the field between the check
                // and the division does not matter.
                var running = stopwatch;
                // Example: 1.5 s elapsed of an expected 3 s reads 0.5, and past 3 s it stays at 1.
                // A segment not yet started, or one with no duration, falls through to the stored
                // value.
                if (running != null && expectedDuration > TimeSpan.Zero)
                    return Math.Min(1f, (float)(running.Elapsed.TotalMilliseconds / expectedDuration.TotalMilliseconds));

                return progress;
            }

            public void SetProgress(float progress)
            {
                this.progress = progress;
            }

            public void Start()
            {
                stopwatch = Stopwatch.StartNew();
            }

            public void Complete()
            {
                // With the stopwatch cleared, GetProgress returns the stored 1 from now on.
                stopwatch = null;
                progress = 1f;
            }
        }
    }
}
