/*
 * Hosts the storage subsystem the way the program's container loads it, over a temporary data
 * folder, and records every event raised and every message shown so tests can assert on them. Load
 * tears down any previous instance and builds a new event control, message control and container
 * each time, so only what is in the database survives a reload. Because events and messages may
 * arrive on other threads, they go into concurrent queues, and tests poll them with WaitFor. The
 * static helpers build images, sine samples and waveforms, and AddSnapshot stores a fixed
 * snapshot, optionally with one replay child.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Ioc;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.StorageControl;
using Selmetra.TORRAFEN.StorageControl.Components;
using Selmetra.TORRAFEN.SubsystemControl.Control;
using EventID = Selmetra.TORRAFEN.SubsystemControl.Defines.EventID;
using Selmetra.TORRAFEN.SubsystemControl.PluginSystem;
using Xunit;
using TranslationControl = Selmetra.TORRAFEN.TranslationControl.TranslationControl;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The storage subsystem as the program loads it, over a database in a temporary DataDir; it records
    /// the events raised and the messages shown. Files of a test go in <see cref="Folder"/>.
    /// </summary>
    internal sealed class StorageControlHost : IDisposable, IMessageUserInterface
    {
        /// <summary>
        /// Owns the temporary data folder; it is disposed last in Dispose, after the subsystem has
        /// stopped using the database.
        /// </summary>
        private readonly TempDataDir data = new TempDataDir();
        private TORRAFEN_SubsystemContainer container;
        private MessageControl messages;

        /// <summary>
        /// The test file folder is created before the subsystem loads.
        /// </summary>
        public StorageControlHost()
        {
            Directory.CreateDirectory(Folder);
            Load();
        }

        /// <summary>
        /// A subfolder of the temporary data folder, so it is deleted with it.
        /// </summary>
        public string Folder => Path.Combine(data.Folder, "files");
        /// <summary>
        /// Events and Control are replaced on each Load, so references taken before a reload point
        /// to the stopped instance.
        /// </summary>
        public EventControl Events { get; private set; }
        public SC_Control Control { get; private set; }
        /// <summary>
        /// Read through Control, so it follows each reload.
        /// </summary>
        public SC_DataStorage Storage => Control.SC_ComponentContainer.DataStorage;
        /// <summary>
        /// Holds every event name raised since construction, across reloads; nothing here ever
        /// clears it, so an event raised before a Load is still found afterwards.
        /// </summary>
        public ConcurrentQueue<string> Raised { get; } = new ConcurrentQueue<string>();
        /// <summary>The messages shown (on the message control's own thread).</summary>
        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        /// <summary>Loads the subsystem again, over the same database.</summary>
        public void Load()
        {
            Unload();
            // Drops the database context registered by the previous instance, so the subsystem
            // loaded next does not pick it up from the static container.
            SimpleIoc.Default.Unregister<selmetraEntities>();
            Events = new EventControl("test");
            // One event and one observer per EventID value; each observer appends its id's name to
            // Raised, and foreach gives every lambda its own copy of id.
            foreach (EventID id in Enum.GetValues(typeof(EventID)))
            {
                Events.CreateEvent(id.ToString());
                Events.CreateObserver("test::" + id, id.ToString(), (s, e) => Raised.Enqueue(id.ToString()));
            }

            // Pointing the message control at this host routes every message to ShowMessage below.
            messages = new MessageControl { MessageUserInterface = this };
            container = new TORRAFEN_SubsystemContainer(new TORRAFEN_ControlCenter(new DefaultPluginSystem(), Events,
                messages, new TORRAFEN_SettingControl(), new TranslationControl()));
            container.LoadSubsystem("StorageControlSubsystem", "Selmetra.TORRAFEN.StorageControl");
            Control = (SC_Control)container.StorageControlSubsystem;
            container.StartSubsystems();
            Events.StartObservers();
        }

        private void Unload()
        {
            // On the first Load there is nothing to unload.
            if (container != null)
            {
                // Subsystems stop before the observers and both before disposal, so nothing still
                // running raises into disposed objects.
                container.StopSubsystems();
                Events.StopObservers();
                container.Dispose();
                messages.Dispose();
                // The database answers sample requests from the messenger as long as it lives; a
                // disposed one must not answer those of the next.
                WeakReferenceMessenger.Default.Reset();
            }
        }

        public void Dispose()
        {
            Unload();
            // Unregistered again so this host's database context does not reach the next test's
            // host through the static SimpleIoc.Default.
            SimpleIoc.Default.Unregister<selmetraEntities>();
            data.Dispose();
        }

        /// <summary>
        /// Always answers Yes, so any question the subsystem asks proceeds without a user; only the
        /// message text is kept.
        /// </summary>
        public MessageResult ShowMessage(string caption, string message, MessageButtons messageButtons, MessageIcon messageIcon)
        {
            Messages.Enqueue(message);
            return MessageResult.Yes;
        }

        /// <summary>Waits until <paramref name="condition"/> holds, at most 20 s.</summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            // The condition is checked before the deadline, so a condition that already holds
            // returns at once; otherwise it is polled every 20 ms until the 20 s deadline fails
            // the test.
            var end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The full DateTime range lists every snapshot GetSnapshots returns, whatever its time
        /// stamp.
        /// </summary>
        public SlimSnapshot[] All() => Storage.GetSnapshots(DateTime.MinValue, DateTime.MaxValue);

        /// <summary>Opens the files through the subsystem and returns the snapshots that came of it.</summary>
        public SlimSnapshot[] Open(params string[] files)
        {
            // Ids present before opening; the result is every snapshot not in this list, sorted by
            // SnapshotId ascending.
            var before = All().Select(s => s.SnapshotId).ToList();
            // Called directly; only snapshots stored by the time it returns are picked up.
            Control.OnOpenFromFile(null, new ParameterEventArgs(files.ToList()));
            return All().Where(s => !before.Contains(s.SnapshotId)).OrderBy(s => s.SnapshotId).ToArray();
        }

        public string Save(SlimSnapshot snapshot, string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            // The path is returned even when no file is written under that exact name, as happens
            // with an unknown extension.
            Control.OnSaveToFile(null, new ParameterEventArgs(snapshot, path));
            return path;
        }

        /// <summary>
        /// A 320 by 240 image filled with one color, returned as encoded bytes; tests compare these
        /// bytes with screens stored and read back.
        /// </summary>
        public static byte[] Image(Color color, ImageFormat format)
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var stream = new MemoryStream())
            {
                // The Graphics is disposed before Save, so the fill is on the bitmap when it is
                // encoded.
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }

                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A sine over i/10 radians, scaled by factor; for count 3 and factor 2 that is 0, about
        /// 0.1997 and about 0.3973.
        /// </summary>
        public static float[] Samples(int count, float factor) =>
            Enumerable.Range(0, count).Select(i => factor * (float)Math.Sin(i / 10.0)).ToArray();

        /// <summary>
        /// Only the time and the samples vary; channel, trace, units, scales and limits are the
        /// same for every waveform built here.
        /// </summary>
        public static Waveform NewWaveform(DateTime time, float[] samples)
        {
            var waveform = new Waveform();
            waveform.Initialize();
            waveform.SetChannel(SelmetraSourceChannelID.InputA);
            waveform.SetTraceId(SelmetraWaveformID.ScopeTraceA);
            waveform.TimeStamp = time;
            waveform.TraceType = (short)TraceType.Waveform;
            waveform.SampleFormat = 1;
            waveform.XUnit = 1;
            waveform.YUnit = 3;
            waveform.XDivisions = 10;
            waveform.YDivisions = 8;
            waveform.XScale = 0.02;
            waveform.YScale = 0.5;
            waveform.XResolution = 0.001;
            waveform.YResolution = 1;
            waveform.XZero = 0;
            waveform.YZero = 0;
            waveform.Invalid = int.MaxValue;
            waveform.OverLoad = int.MaxValue;
            waveform.UnderLoad = int.MinValue;
            // Set from the same array as the byte buffer, so the count and the stored samples
            // agree.
            waveform.NumberOfSamples = samples.Length;
            waveform.SetSamples(DbConverter.FloatToByteArray(samples));
            return waveform;
        }

        /// <summary>
        /// Stores a snapshot "motor" with a red screen and a sine, and, with <paramref name="replay"/>, one
        /// replay (index 1) with a blue screen and the sine doubled; returns the snapshot.
        /// </summary>
        public SlimSnapshot AddSnapshot(bool replay)
        {
            // A fixed time inside the day the browsing tests list, so every snapshot added here
            // appears in that list.
            var time = new DateTime(2024, 5, 6, 7, 8, 9);
            var snapshot = new Snapshot
            {
                TimeStamp = time, Title = "motor", Comments = "check", New = true, HasScreen = true,
                Screen = Image(Color.Red, ImageFormat.Png), IsReplay = replay, ReplayIndex = 0, ReplayId = 0
            };
            snapshot.SetInstrument(new DetectedDeviceInfo(null, null, DeviceIdLegacy.NULL));
            snapshot.Waveforms.Add(NewWaveform(time, Samples(200, 1)));
            // Saved before the child is built, because the child's ReplayId takes
            // snapshot.SnapshotId.
            Storage.AddSnapshot(snapshot, false);
            Storage.SaveChanges();
            if (replay)
            {
                // Same time and title, but a blue screen and the sine doubled, so tests can tell
                // the replay from the master.
                var child = new Snapshot
                {
                    TimeStamp = time, Title = "motor", New = true, HasScreen = true, Screen = Image(Color.Blue, ImageFormat.Png),
                    IsReplay = true, ReplayIndex = 1, ReplayId = snapshot.SnapshotId
                };
                child.Waveforms.Add(NewWaveform(time, Samples(200, 2)));
                Storage.AddSnapshot(child, false);
                Storage.SaveChanges();
            }

            // Returns what storage reads back, not the Snapshot object built here.
            return Storage.GetSnapshot(snapshot.SnapshotId);
        }

        public static float[] SamplesOf(SlimSnapshot snapshot) =>
            DbConverter.ByteArrayToFloatArray(snapshot.Waveforms.Single().GetDecompressedSamples());

        /// <summary>The snapshot's one waveform holds the samples, to the precision of a text file.</summary>
        public static void AssertSamples(float[] expected, SlimSnapshot snapshot)
        {
            // The lengths are compared first because Zip would otherwise drop extra values
            // silently; 1e-6 absorbs the rounding of values written as text.
            var actual = SamplesOf(snapshot);
            Assert.Equal(expected.Length, actual.Length);
            Assert.All(expected.Zip(actual, (e, a) => Math.Abs(e - a)), d => Assert.True(d < 1e-6));
        }
    }
}
