/*
 * Implements the instrument device interface for a T190 reached over HTTP, turning each supported
 * operation into calls on a SelmetraHttpClient. The members for serial ports and command frames
 * throw ForbiddenException, and most other unsupported ones throw NotImplementedException. The
 * supported operations are ping, identification, the stored-setup list, live screen, active
 * snapshot and key press. Most of them block on the async client call through Result or Wait, log
 * any exception and return false, and many then call CheckConnection, which broadcasts
 * DeviceDisconnectedMsg when a ping fails. GetIdentification caches the identification that
 * snapshot setup decoding later reads. A snapshot adds its screen, setup, waveforms and info to
 * the data collector and then dispatches them as one packet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.BuildingBlocks.DataCollection;
using Selmetra.BuildingBlocks.Report;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.Messages;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.ObriTec;
using Selmetra.TORRAFEN.ObriTec.BinaryElements;
using static Selmetra.TORRAFEN.ObriTec.BinaryElements.Decoders;
using Selmetra.TORRAFEN.ObriTec.Models;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraWaveformID = Selmetra.TORRAFEN.DatabaseControl.SelmetraWaveformID;
using CommunityToolkit.Mvvm.Messaging;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    public class T190DeviceHttp : ISelmetraDevice
    {
        private readonly ILogger log =
            Selmetra.TORRAFEN.Logger.Log.ForContext<T190DeviceHttp>();

        private readonly IDataCollector<object> dataCollector;
        /// <summary>
        /// Shared by the client calls through cancel.Token. Cancel and Stop call Cancel and then
        /// Reset on it.
        /// </summary>
        private readonly ManualResetCancellationTokenSource cancel =
            new ManualResetCancellationTokenSource();

        /// <summary>
        /// Built once per instance, from the instrument URL in the registry settings read when the
        /// object is constructed.
        /// </summary>
        private readonly SelmetraHttpClient client = new SelmetraHttpClient(AppSettings.AppSettings.AppRegistryEntries.InstrumentHttpUrl);

        /// <summary>
        /// Set by GetIdentification, and cleared to null when that call fails.
        /// </summary>
        private SelmetraIdentification selmetraIdentification;
        private readonly IControlCenter controlCenter;

        public bool Flawless { get; set; } = true;

        public T190DeviceHttp(IDataCollector<object> dataCollector, IControlCenter controlCenter)
        {
            this.dataCollector = dataCollector;
            this.controlCenter = controlCenter;
        }

        public bool IsRunning { get => true; }

        public void Dispose()
        {
            cancel.Dispose();
        }

        public SelmetraDeviceKeyMode KeyMode
        {
            get => SelmetraDeviceKeyMode.Synchronized;
        }

        public DeviceIdLegacy IdentificationEnum
        {
            get => DeviceIdLegacy.T190Http;
        }

        public string Identification
        {
            get => IdentificationEnum.ToString();
        }

        public IPort Port
        {
            // Has no serial port. T190DetectorHttp passes this null into the DeviceConnectedEvent
            // arguments.
            get => null;
        }

        public void Attach(IPort port)
        {
            throw new ForbiddenException();
        }

        public void Detach()
        {
            throw new ForbiddenException();
        }

        public void Start()
        {
        }

        public void Stop()
        {
            cancel.Cancel();
            cancel.Reset();
        }

        private void CheckConnection()
        {
            // Sends the message only when the ping fails; a reachable device produces no message.
            if (!IsConnected(false))
            {
                // Broadcast through the default WeakReferenceMessenger to whatever recipients
                // registered for DeviceDisconnectedMsg.
                WeakReferenceMessenger.Default.Send(new DeviceDisconnectedMsg(this));
            }
        }

        public void SendCommand(CommandFrame command, bool waitForResponse = true)
        {
            throw new ForbiddenException();
        }

        public TAcknowledgeType HandleCommand(CommandFrame command)
        {
            throw new ForbiddenException();
        }

        public void CancelCommand()
        {
            throw new NotImplementedException();
        }

        public CommandInfo GetCommand(long commandId)
        {
            throw new ForbiddenException();
        }

        public ResponseInfo GetResponse(long responseId)
        {
            throw new ForbiddenException();
        }

        public DetectedDeviceInfo Info { get; set; }

        public bool IsConnected(bool retry)
        {
            try
            {
                // Result blocks for up to the 2000 passed to the client ping. A failure arrives
                // wrapped in an AggregateException and yields false.
                var ping = client.Ping(2000);
                return ping.Result.Status == IPStatus.Success;
            }
            catch (Exception excp)
            {
                log.Error(excp, null);
                return false;
            }
        }

        public void SwitchOn()
        {
            throw new NotImplementedException();
        }

        public void Cancel()
        {
            cancel.Cancel();
            cancel.Reset();
        }

        public bool GetIdentification(out SelmetraIdentification selmetraId)
        {
            try
            {
                // Blocks on discovery. A cancellation through cancel.Token also lands in the catch
                // below, so it returns false rather than propagating.
                var response = client.DiscoverDevice(cancel.Token).Result;
                // The name gets the "SELMETRA " prefix, presumably so that IsT190 recognises
                // HTTP-discovered devices the same way as serial ones.
                selmetraId = new SelmetraIdentification($"SELMETRA {response.Name}", response.Version, default, null, response.SerialNumber);
                // The assignment both caches the identification and yields the result, which is
                // true whenever construction succeeds.
                return (selmetraIdentification = selmetraId) != null;
            }
            catch (Exception excp)
            {
                log.Error(excp, "GetIdentification failed");
                // Clears the cached value and the out value together, so a later snapshot cannot
                // decode with a stale model.
                return (selmetraIdentification = selmetraId = null) != null;
            }
        }

        public string GetDownloadInterface()
        {
            throw new NotImplementedException();
        }

        public bool GetInstrumentMode(out SelmetraInstrumentModeID instrumentMode, bool external = true)
        {
            log.Warning($"GetInstrumentMode DUMMY returning {instrumentMode = SelmetraInstrumentModeID.ScopeMode}");
            instrumentMode = SelmetraInstrumentModeID.ScopeMode;
            return true;
        }

        public bool GetMeasurementInfo(out SelmetraMeasurementInfo info)
        {
            throw new NotImplementedException();
        }

        public bool GetSetupInfo(out SelmetraSetupStoreInfo info)
        {
            try
            {
                // Blocks on the async version. Failures are logged, the connection is checked, and
                // the method returns false with info null.
                info = GetSetupInfoAsync(cancel.Token).Result;
                return true;
            }
            catch (Exception excp)
            {
                log.Error(excp, "GetSetupInfo failed");
                CheckConnection();
                info = null;
                return false;
            }
        }

        private async Task<SelmetraSetupStoreInfo> GetSetupInfoAsync(CancellationToken cancellationToken)
        {
            // These two flags are fixed for every HTTP device and do not depend on the drive
            // listing.
            SelmetraSetupStoreInfo info = new SelmetraSetupStoreInfo
            {
                CanOpenAllStored = true,
                ShowTimestampsInCombo = false,
            };

            var drive = await client.GetDriveInfo(DriveType.Internal, cancellationToken);
            // Setups are numbered by their position in the internal drive listing. For example,
            // three entries give setups 0, 1 and 2, each with the entry's name and encoded type.
            info.SetupsUsed = drive.Entries.Length;
            for (int i = 0; i < drive.Entries.Length; i++)
            {
                var s = drive.Entries[i];
                info.AddSetup(i, new SelmetraSetup
                {
                    Number = i,
                    Description = s.Name,
                    InstrumentType = s.TypeEncoded,
                });
            }

            return info;
        }

        public bool GetChannelInfo(out SelmetraChannelInfo info)
        {
            throw new NotImplementedException();
        }

        public bool StartWaveformLogging()
        {
            throw new NotImplementedException();
        }

        public bool StartDataLogging()
        {
            throw new NotImplementedException();
        }

        public QrReport[] DownloadReportList()
        {
            throw new NotImplementedException();
        }

        public bool DownloadReportFiles(QrReport report)
        {
            throw new NotImplementedException();
        }

        public bool DownloadActiveSnapshot()
        {
            try
            {
                // Wait takes the token as well, so a cancellation ends the wait with
                // OperationCanceledException, which the catch turns into false.
                DownloadActiveSnapshotAsync(cancel.Token).Wait(cancel.Token);
                return true;
            }
            catch (Exception excp)
            {
                log.Error(excp, "DownloadActiveSnapshot failed");
                CheckConnection();
                return false;
            }
        }

        private async Task<SelmetraScreen> GetSnapshotScreen(TriggerResponse trigger)
        {
            // The snapshot image is addressed by the trigger's encoded timestamp, and the screen
            // takes the trigger's timestamp rather than the current time.
            var png = await client.GetSnapshotScreen(trigger.TimestampEncoded);
            var screen = new SelmetraScreen(null) { TimeStamp = trigger.Timestamp };
            screen.AddBlock(png);
            if (!screen.DecodePng())
                throw new Exception("invalid snapshot screen png");
            return screen;
        }

        private async Task<SelmetraSetup> GetSnapshotSetup(TriggerResponse trigger)
        {
            var data = await client.GetSnapshotSetup(trigger.TimestampEncoded);
            // The level check skips building the hex dump when verbose logging is off. The bytes
            // {0x0A, 0xFF} are logged as "0A FF".
            if (log.IsEnabled(LogEventLevel.Verbose))
            {
                log.Verbose("setup " + string.Join(" ", data.Select(e => $@"{e:X2}")));
            }
            // Needs selmetraIdentification set by an earlier successful GetIdentification.
            // Otherwise Model throws a NullReferenceException.
            SelmetraSetup setup = new SelmetraSetupHttp(0, selmetraIdentification.Model);
            // Storing and decoding the raw block must both succeed; either failure aborts the
            // whole snapshot download.
            if (!setup.SetValueBlock(data))
                throw new Exception("setup SetValueBlock failed");
            if (!setup.DecodeValueBlock())
                throw new Exception("setup DecodeValueBlock failed");
            return setup;
        }

        /// <summary>
        /// The order must match GetSelmetraWaveformIds exactly, because both are indexed by the same
        /// position w when the waveforms are stored.
        /// </summary>
        private IEnumerable<string> GetWaveformIds(SnapshotActiveChannelsResponse channels)
        {
            if (channels.IsActiveA)
                yield return "WaveformA";
            if (channels.IsActiveB)
                yield return "WaveformB";
            if (channels.IsActiveC)
                yield return "WaveformC";
            if (channels.IsActiveD)
                yield return "WaveformD";
        }

        /// <summary>
        /// Yields channels in the same A to D order as GetWaveformIds.
        /// </summary>
        private IEnumerable<SelmetraWaveformID> GetSelmetraWaveformIds(SnapshotActiveChannelsResponse channels)
        {
            if (channels.IsActiveA)
                yield return SelmetraWaveformID.ScopeTraceA;
            if (channels.IsActiveB)
                yield return SelmetraWaveformID.ScopeTraceB;
            if (channels.IsActiveC)
                yield return SelmetraWaveformID.ScopeTraceC;
            if (channels.IsActiveD)
                yield return SelmetraWaveformID.ScopeTraceD;
        }

        private async Task DownloadActiveSnapshotAsync(CancellationToken cancellationToken)
        {
            using ProgressMonitor progress = ProgressMonitor.Start(new ProgressBarSetter(controlCenter.EventControl, 5000));
            // The token is passed to Task.Run, so a token already cancelled before the delegate
            // starts ends the await with TaskCanceledException. The progress monitor is disposed
            // when the method leaves its scope.
            await Task.Run(async () =>
            {
                // Segments are added in the order the steps below run. Trigger, screen and
                // waveforms carry explicit sizes of 0.2, 0.4 and 0.3; the others use the default.
                var iTrigger = progress.AddSegment(TimeSpan.FromSeconds(2.0), new ProgressSegmentSize(0.2f));
                var iScreen = progress.AddSegment(TimeSpan.FromSeconds(2.0), new ProgressSegmentSize(0.4f));
                var iSetup = progress.AddSegment();
                var iChannels = progress.AddSegment();
                var iWaveforms = progress.AddSegment(TimeSpan.FromSeconds(2.0), new ProgressSegmentSize(0.3f));
                var iFinished = progress.AddSegment(); // 100%

                iTrigger.Start();
                TriggerResponse trigger = await client.Trigger(cancellationToken);
                // A trigger the device reports as failed aborts the download, and the serialized
                // response goes into the exception message.
                if (!trigger.Status)
                {
                    throw new Exception("trigger status false in " + System.Text.Json.JsonSerializer.Serialize(trigger));
                }
                iTrigger.Complete();

                SelmetraSnapShotInfo info = new SelmetraSnapShotInfo(Info);
                // Info is the value T190DetectorHttp stored on detection.
                info.TimeStamp.AddTrigger(trigger.Timestamp);

                iScreen.Start();
                var screen = await GetSnapshotScreen(trigger);
                iScreen.Complete();
                // Values go into the collector step by step. If a later step throws,
                // DispatchDataPacket below is never reached for them.
                dataCollector.AddDataValue("Screen", screen);

                // The ?? guard turns a null setup into an exception, just as a failed decode
                // inside GetSnapshotSetup does.
                var setup = await GetSnapshotSetup(trigger) ?? throw new Exception("GetSnapshotSetup");
                iSetup.SetProgress(1f);
                dataCollector.AddDataValue("Setup", setup);

                var channels = await client.GetSnapshotActiveChannels(trigger.TimestampEncoded, cancel.Token);
                iChannels.SetProgress(1f);
                iWaveforms.Start();
                var bytes = new ByteArrayReader (await client.GetSnapshotWave(trigger.TimestampEncoded));
                iWaveforms.Complete();
                var waves = Decoders.SnapshotWaveDecoder.Get(bytes);

                SelmetraWaveformID[] ids = GetSelmetraWaveformIds (channels).ToArray();
                string[] labels = GetWaveformIds (channels).ToArray ();
                // Pairs decoded waves with active channels by position and stops at the shorter
                // list. With channels A and C active, ids are [ScopeTraceA, ScopeTraceC] and
                // labels are ["WaveformA", "WaveformC"], and a third decoded wave is ignored.
                int n = Math.Min (waves.Count, labels.Length);
                for (int w = 0; w < n; w++)
                {
                    var wave = waves[w];
                    var waveform = new SelmetraWaveform (ids[w]);
                    waveform.AddBlock (wave.TraceAdministration.ToArray (), wave.TraceSamples.ToArray ());
                    // One wave that fails to decode throws DecodingErrorException and ends the
                    // whole download, including waves not yet processed.
                    if (!waveform.Decode ())
                        throw new DecodingErrorException(
                            $"failed to decode {nameof(SelmetraWaveform)} #{w}");
                    dataCollector.AddDataValue(labels[w], waveform);
                }

                // The snapshot info is added last, and dispatch then sends everything collected as
                // one packet.
                dataCollector.AddDataValue("SnapShotInfo", info);
                dataCollector.DispatchDataPacket();
            }, cancellationToken);
        }

        public bool DownloadReplaySnapshot()
        {
            throw new NotImplementedException();
        }

        public bool DownloadStoredSnapshot(int snapshotNumber, string recommendedTitle)
        {
            throw new NotImplementedException();
        }

        public bool DownloadWaveformLoggingSnapshot(int index, int count)
        {
            throw new NotImplementedException();
        }

        public bool DownloadValues(SelmetraReadingID[] readingId, out double[] readingValue)
        {
            throw new NotImplementedException();
        }

        public bool DownloadActiveScreen(IProgressSet progress, out SelmetraScreen screen)
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                log.Verbose("download active screen started");
                // Blocks on the live-screen request. A null result is turned into an exception so
                // it takes the same failure path.
                screen = DownloadActiveScreenAsync().Result;
                if (screen == null)
                    throw new Exception("response is null");
                log.Verbose($"download active screen finished in {sw.Elapsed}");
                return true;
            }
            catch (Exception excp)
            {
                log.Error(excp, "download active screen failed");
                CheckConnection();
                screen = null;
                return false;
            }
        }

        private async Task<SelmetraScreen> DownloadActiveScreenAsync()
        {
            var png = await client.GetLiveScreen();
            // Stamped with the current UTC time on this machine, because the live screen has no
            // device timestamp.
            var screen = new SelmetraScreen(null) { TimeStamp = DateTime.UtcNow };
            screen.AddBlock(png);
            if (!screen.DecodePng())
                throw new Exception("invalid png");
            return screen;
        }

        public YesNoCancel UploadReferenceWaveform(SelmetraWaveformID waveformId, SelmetraWaveform waveform)
        {
            throw new NotImplementedException();
        }

        public bool UploadSetup(int setupNumber, SelmetraSetup setup)
        {
            throw new NotImplementedException();
        }

        public bool UploadKeyPress(SelmetraKeyID keyId)
        {
            try
            {
                log.Verbose($"posting key {SelmetraKeyIdTranslator.ToSeries3(keyId)} ({keyId})");
                // The key is translated to its Series3 code and posted as an int, and the call
                // blocks on the response.
                var response = client.PostKey((int)SelmetraKeyIdTranslator.ToSeries3(keyId), cancel.Token).Result;
                // A failed status throws so it goes through the catch, which also checks the
                // connection. As a result the status returned below is always true.
                if (!response.Status)
                    throw new Exception($"key {keyId} press failed with {System.Text.Json.JsonSerializer.Serialize(response)}");
                log.Verbose(System.Text.Json.JsonSerializer.Serialize(response));
                return response.Status;
            }
            catch (Exception excp)
            {
                log.Error(excp, $"{nameof(UploadKeyPress)} {keyId} failed");
                CheckConnection();
                return false;
            }
        }

        public ISelmetraDeviceRepeater Repeater { get; set; }
        public string InstrumentTypeName { get; set; }
        /// <summary>
        /// Get-only with no initializer, so both division counts stay 0.
        /// </summary>
        public int DeviceScreenXDivisions { get; }
        public int DeviceScreenYDivisions { get; }
    }
}
