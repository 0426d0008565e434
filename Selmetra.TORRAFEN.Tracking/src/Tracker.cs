/*
 * Collects usage events into a local database and drives an uploader according to the user's
 * consent. StartAsync must run first: it opens the DatabaseConnection that StoreEvent writes to,
 * and it starts the uploader only when consent is Yes. Each On... method builds a TrackEvent of
 * its own property type and stamps time, tracking id and token through FillProperties. It then
 * serializes the event to JSON and hands it to StoreEvent, which keeps it only while CanCollect
 * allows. ChangeConsent starts or stops the uploader as consent moves between states. StartAsync,
 * ChangeConsent, StopAsync and StoreEvent log exceptions instead of passing them on.
 */
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.Management;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.Tracking.Database;
using Selmetra.TORRAFEN.Tracking.Events;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking
{
    /// <summary>
    /// tracking agent main object
    /// </summary>
    public class Tracker : ITrackingEventConsumer, ITrackingConsentConsumer, IDisposable
    {
        /// <summary>
        /// tracker default file
        /// </summary>
        private DatabaseConnection db;

        /// <summary>
        /// consent of the user
        /// </summary>
        private TrackingConsent consent;

        /// <summary>
        /// uploader for the track
        /// </summary>
        private readonly Uploader uploader;

        /// <summary>
        /// unqiue id for the installation
        /// </summary>
        private readonly string trackingId;

        /// <summary>
        /// Logger for this class. OnAppOpen reaches it as this.log because its local variable
        /// holding the event is also named log.
        /// </summary>
        private readonly ILogger log = Log.ForContext<Tracker>();

        /// <summary>
        /// track constructor
        /// </summary>
        /// <param name="trackingId">unique id</param>
        /// <param name="consent">consent from the user</param>
        /// <param name="trackUrl">address of the tracking service; null keeps the uploader's default</param>
        public Tracker(string trackingId, TrackingConsent consent, string trackUrl = null)
        {
            // The uploader is created here whatever the consent, so ChangeConsent and StopAsync
            // can call it even if StartAsync never ran. A null trackUrl is passed straight
            // through.
            this.uploader = new Uploader(trackUrl);
            // A null id throws ArgumentNullException. Otherwise the id becomes distinct_id in
            // every event through FillProperties.
            this.trackingId = trackingId ?? throw new ArgumentNullException();
            // Consent is only recorded here. Its effect on the uploader begins in StartAsync.
            this.consent = consent;
        }

        /// <summary>
        /// helper function to generate new tracking id
        /// </summary>
        /// <returns></returns>
        public static string GenerateTrackingId()
        {
            // Each call returns a new random GUID in its hyphenated string form, so a caller must
            // keep the value to reuse one id across runs.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// start tracking
        /// </summary>
        /// <returns></returns>
        public async Task StartAsync(CancellationToken cancel)
        {
            try
            {
                log.Debug($"tracker id={trackingId} consent={consent}");
                // The database is opened before the consent check, for every consent value.
                // StoreEvent writes through this field, so events are stored only after this await
                // has completed; before that, the failed store is only logged.
                db = await DatabaseConnection.OpenAsync(cancel);

                // Unknown and No return with the uploader not started, and Yes starts it. An
                // undefined enum value throws, which the catch below logs.
                switch (consent)
                {
                    case TrackingConsent.Unknown:
                    case TrackingConsent.No:
                        return;
                    case TrackingConsent.Yes:
                        uploader.Start();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from opening the database, is logged and swallowed,
                // so the returned task completes normally and db may stay null.
                log.Error(ex, nameof(StartAsync));
            }
        }

        /// <summary>
        /// consent was changed
        /// </summary>
        /// <param name="change"></param>
        public async Task ChangeConsent(TrackingConsent change)
        {
            try
            {
                // Setting the same value again does nothing, not even a log entry.
                if (change != consent)
                {
                    // Only three transitions act: Unknown to Yes, Unknown to No, and Yes to No.
                    // Each one assigns consent before calling the uploader, so CanCollect follows
                    // the new value even if that call throws.
                    if (consent == TrackingConsent.Unknown && change == TrackingConsent.Yes)
                    {
                        log.Debug("user agreed");
                        consent = change;
                        uploader.Start();
                    }
                    else if (consent == TrackingConsent.Unknown && change == TrackingConsent.No)
                    {
                        log.Debug("user disagreed");
                        consent = change;
                        // This passes false, while the Yes-to-No change and StopAsync pass true.
                        await uploader.StopAsync(false);
                    }
                    else if (consent == TrackingConsent.Yes && change == TrackingConsent.No)
                    {
                        log.Debug("user changed decision and disagreed");
                        consent = change;
                        await uploader.StopAsync(true);
                    }
                    else
                    {
                        // Any other change, such as No to Yes or Yes to Unknown, only logs a
                        // warning and leaves consent as it was. After No, events stay blocked for
                        // the life of this object.
                        log.Warning($"Unsupported consent change from {consent} to {change}");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(ChangeConsent));
            }
        }

        /// <summary>
        /// stop the tracking
        /// </summary>
        /// <returns></returns>
        public async Task StopAsync()
        {
            try
            {
                log.Debug($"stopping...");
                // ConfigureAwait(false) lets the remaining logging run off the caller's
                // synchronization context. The database stays open and consent is unchanged;
                // Dispose releases the database.
                await uploader.StopAsync(true).ConfigureAwait(false);
                log.Debug($"stopped");
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(StopAsync));
            }
        }

        /// <summary>
        /// helper function to fill all properties that are common for all events
        /// </summary>
        /// <param name="properties"></param>
        private void FillProperties(TrackProperties properties)
        {
            // Time is stored in UTC and written through UtcDateTimeConverter. Each event is
            // stamped when its On... method builds it, not when it is stored.
            properties.Time = DateTime.UtcNow;
            properties.DistinctId = trackingId;
            // Every event carries this same fixed token string.
            properties.Token = "YOUR_ANALYTICS_TOKEN";
        }

        /// <summary>
        /// store the event
        /// </summary>
        /// <param name="json"></param>
        private async Task StoreEvent(string json)
        {
            try
            {
                // Events are kept locally while consent is Unknown or Yes, and dropped without a
                // log entry once it is No.
                if (CanCollect)
                {
                    await db.AddEventAsync(json);
                }
            }
            catch (Exception ex)
            {
                // The error log includes the full JSON of the event that could not be stored. The
                // exception is not rethrown, so callers never see the failure.
                log.Error(ex, "StoreEvent " + json);
            }
        }

        /// <summary>
        /// event tracker
        /// </summary>
        /// <param name="uptime"></param>
        public async Task OnAppClose(TimeSpan uptime)
        {
            // Uptime is truncated to whole seconds by the long cast, e.g. 90.7 seconds becomes 90.
            var log = new TrackEvent<AppCloseProperties>
            {
                Id = EventId.AppClose,
                Properties = new AppCloseProperties
                {
                    Uptime = (long)uptime.TotalSeconds,
                }
            };
            // FillProperties runs after the event-specific fields are set and writes only the
            // common time, id and token.
            FillProperties(log.Properties);

            // The default serializer options are used; the event id still comes out as its enum
            // name because of the converter on TrackEvent.Id.
            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracker
        /// </summary>
        /// <param name="model"></param>
        /// <param name="softwareVersion"></param>
        /// <param name="connection"></param>
        public async Task OnInstrumentConnected(string model, string softwareVersion, ConnectionType connection)
        {
            // The arguments are copied as given, so a null model or version is serialized as JSON
            // null.
            var log = new TrackEvent<InstrumentConnectedProperties>
            {
                Id = EventId.Instrument,
                Properties = new InstrumentConnectedProperties
                {
                    Model = model,
                    SoftwareVersion = softwareVersion,
                    Connection = connection,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracker for application start up
        /// </summary>
        public async Task OnAppOpen(string version, bool activated, string language)
        {
            // Runtime and culture values are read directly here. The screen, CPU, computer and OS
            // lookups below each sit in their own try block, so one failing lookup leaves only its
            // fields null and the event is still stored.
            var log = new TrackEvent<AppOpenProperties>
            {
                Id = EventId.AppOpen,
                Properties = new AppOpenProperties
                {
                    Activated = activated,
                    OsVersionNet = Environment.OSVersion.VersionString,
                    ServicePackNet = Environment.OSVersion.ServicePack,
                    Version = version,
                    CurrentCulture = CultureInfo.CurrentCulture.ToString(),
                    CurrentUiCulture = CultureInfo.CurrentUICulture.ToString(),
                    InstalledUICulture = CultureInfo.InstalledUICulture.ToString(),
                    Language = language,
                },
            };

            try
            {
                // SystemParameters reports doubles in device-independent units. The int casts drop
                // fractions, e.g. 1536.0 by 864.0 gives "1536x864".
                log.Properties.ScreenSize = $"{(int)SystemParameters.FullPrimaryScreenWidth}x{(int)SystemParameters.FullPrimaryScreenHeight}";
                log.Properties.ScreenSizeVirtual = $"{(int)SystemParameters.VirtualScreenWidth}x{(int)SystemParameters.VirtualScreenHeight}";
            }
            catch (Exception ex)
            {
                // this.log is the logger field; the local log holds the event being built.
                this.log.Error(ex, "failed to get screen info");
            }

            try
            {
                // Only the Name of the CPU info is recorded.
                var cpuInfo = CpuInfo.Get();
                log.Properties.Cpu = cpuInfo.Name;
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "failed to get cpu info");
            }

            try
            {
                var computerInfo = ComputerInfo.Get();
                log.Properties.ComputerManufacturer = computerInfo.Manufacturer;
                log.Properties.ComputerModel = computerInfo.Model;
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "failed to get computer info");
            }

            try
            {
                var osInfo = OsInfo.Get();
                log.Properties.Os = osInfo.Os;
                log.Properties.OsVersion = osInfo.Version;
                log.Properties.OsBuild = osInfo.Build;
                log.Properties.OsArchitecture = osInfo.Architecture;
                log.Properties.RamTotal = osInfo.RamTotal.ToString();
                log.Properties.RamFree = osInfo.RamFree.ToString();
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "failed to get os info");
            }

            // The common fields are filled last, after all hardware lookups, so Time marks when
            // the event was finished rather than started.
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracker for print
        /// </summary>
        /// <param name="type"></param>
        /// <param name="paper"></param>
        /// <param name="pages"></param>
        public async Task OnPrint(PrintType type, PaperKind paper, int pages)
        {
            // Type and paper are serialized as enum member names. A PaperKind value with no
            // defined name is written as its number by JsonStringEnumConverter.
            var log = new TrackEvent<PrintProperties>
            {
                Id = EventId.Print,
                Properties = new PrintProperties
                {
                    Type = type,
                    Paper = paper,
                    Pages = pages,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for file save
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="snapshots"></param>
        public async Task OnSaveFile(string ext, int snapshots)
        {
            // ext is stored unchanged, including an empty string.
            var log = new TrackEvent<SaveFileProperties>
            {
                Id = EventId.SaveFile,
                Properties = new SaveFileProperties
                {
                    Ext = ext,
                    Snapshots = snapshots,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for file open
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="size"></param>
        /// <param name="multi"></param>
        public async Task OnOpenFile(string ext, long size, int multi)
        {
            // size and multi are passed through without any range check, so zero or negative
            // values are stored as given.
            var log = new TrackEvent<OpenFileProperties>
            {
                Id = EventId.OpenFile,
                Properties = new OpenFileProperties
                {
                    Ext = ext,
                    Size = size,
                    Multi = multi,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for FFT
        /// </summary>
        /// <param name="samples"></param>
        public async Task OnFft(int samples)
        {
            // The int sample count widens to the long Samples property without loss.
            var log = new TrackEvent<FftProperties>
            {
                Id = EventId.Fft,
                Properties = new FftProperties
                {
                    Samples = samples,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for analyze waveforms
        /// </summary>
        /// <param name="snapshots"></param>
        /// <param name="isReplay"></param>
        public async Task OnAnalyzeWaveform(int snapshots, bool isReplay)
        {
            var log = new TrackEvent<AnalyzeWaveformProperties>
            {
                Id = EventId.AnalyzeWaveform,
                Properties = new AnalyzeWaveformProperties
                {
                    Snapshots = snapshots,
                    IsReplay = isReplay
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for log reading
        /// </summary>
        /// <param name="finished"></param>
        /// <param name="span"></param>
        public async Task OnLogReading(bool finished, TimeSpan span)
        {
            // The span is stored in whole seconds, truncated like uptime in OnAppClose, e.g. 2
            // minutes 59.9 seconds becomes 179.
            var log = new TrackEvent<LogReadingProperties>
            {
                Id = EventId.LogReading,
                Properties = new LogReadingProperties
                {
                    Finished = finished,
                    Span = (long)span.TotalSeconds,
                }
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event tracking for remote control
        /// </summary>
        public async Task OnRemoteControl()
        {
            // This event carries only the common properties filled by FillProperties.
            var log = new TrackEvent<RemoteControlProperties>
            {
                Id = EventId.RemoteControl,
                Properties = new RemoteControlProperties(),
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// event on user opt out from the tracking
        /// </summary>
        public async Task OnOptOut()
        {
            // StoreEvent keeps this event only while CanCollect is true. It therefore has to be
            // raised before consent becomes No; once it is No, the event is dropped.
            var log = new TrackEvent<OptOutProperties>
            {
                Id = EventId.OptOut,
                Properties = new OptOutProperties(),
            };
            FillProperties(log.Properties);

            await StoreEvent(JsonSerializer.Serialize(log));
        }

        /// <summary>
        /// dispose all internal resources
        /// </summary>
        public void Dispose()
        {
            // db stays null if StartAsync never ran or its open failed, which is what the
            // null-conditional call handles.
            uploader?.Dispose();
            db?.Dispose();
        }

        /// <summary>
        /// True if events could be collected locally
        /// </summary>
        private bool CanCollect
        {
            get
            {
                // Unknown counts as collectable, so events raised before the user decides are kept
                // locally. An undefined value throws, and StoreEvent's catch logs that.
                switch (consent)
                {
                    case TrackingConsent.Unknown:
                    case TrackingConsent.Yes:
                        return true;
                    case TrackingConsent.No:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
