/*
 * Detects a T190 reached over HTTP by running one background scan that pings the device, asks for
 * its identification and checks that it is a T190. The scan then raises DeviceConnectedEvent or
 * NoDeviceDetectedByDetectorEvent through the control center's event control. Start stops any scan
 * still running and launches a new one. StopTask cancels the device's pending requests, waits up
 * to Timeout milliseconds and disposes the task. taskLock guards activeTask, and because C#
 * Monitor locks are reentrant, Start can call StopTask and StartTask while already holding it.
 */
using Selmetra.TORRAFEN.Logger;
using System;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using TORRAFEN_IControlCenter = Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common.TORRAFEN_IControlCenter;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    public class T190DetectorHttp : IDeviceDetector
    {
        static readonly Uri Uri = new Uri("http://192.168.80.1");
        /// <summary>
        /// Milliseconds that StopTask waits for the scan to finish after cancelling it.
        /// </summary>
        const int Timeout = 5000;

        private readonly ILogger log =
            Selmetra.TORRAFEN.Logger.Log.ForContext<T190DetectorHttp>();

        private readonly T190DeviceHttp device;
        private readonly TORRAFEN_IControlCenter controlCenter;
        /// <summary>
        /// Null when no scan has been started or after StopTask. A completed scan stays referenced,
        /// so IsRunning still reports true until StopTask runs.
        /// </summary>
        private Task activeTask;
        private readonly object taskLock = new object();

        public bool Flawless { get; set; } = true;

        public T190DetectorHttp(T190DeviceHttp device, TORRAFEN_IControlCenter controlCenter)
        {
            this.device = device;
            this.controlCenter = controlCenter;
        }

        public string Identification
        {
            get => "T190DetectorHttp";
        }

        public void StartTask()
        {
            log.Verbose("StartTask");
            lock (taskLock)
            {
                // The unstarted Task wraps the synchronous ScanAsync method, and Start queues it
                // on the default scheduler, so the caller does not block on network calls.
                activeTask = new Task(ScanAsync);
                activeTask.Start();
            }
        }

        private void StopTask()
        {
            log.Verbose("StopTask");
            lock (taskLock)
            {
                try
                {
                    // Cancelling the device's token first lets blocking client calls inside the
                    // scan end, so the Wait below can finish before its timeout.
                    device.Cancel();
                    // Wait with a timeout returns false after 5000 ms without throwing, so the
                    // scan may still be running when the code below runs. An exception thrown out
                    // of the wait is logged.
                    activeTask?.Wait(Timeout);
                }
                catch (Exception excp)
                {
                    log.Error(excp, "stop failed");
                }
                finally
                {
                    // Task.Dispose throws InvalidOperationException for a task that has not
                    // completed, which can happen after the wait timed out. The reference is still
                    // cleared either way.
                    CatchException.Invoke(() =>
                                   {
                                       activeTask?.Dispose();
                                   });
                    activeTask = null;
                }
            }
        }

        private void ScanAsync()
        {
            log.Verbose($"scan for http device on {Uri}");
            try
            {
                // The conditions short-circuit, so identification is requested only after a
                // successful ping, and the event fires only when the identification is a T190.
                if (device.IsConnected(false) &&
                    device.GetIdentification(out var selmetraId) &&
                    selmetraId.IsT190(out _))
                {
                    FireDeviceDetectedEvent(selmetraId);
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled scan returns without raising either event.
                log.Debug("scan canceled");
                return;
            }
            catch (Exception excp)
            {
                log.Error(excp, "scan failed");
            }
            // Reached when any check returns false or a non-cancellation exception occurs.
            FireDeviceNotDetectedEvent();
        }

        private void FireDeviceDetectedEvent(SelmetraIdentification selmetraId)
        {
            // Records HTTP as the preferred detector in the application registry settings.
            AppSettings.AppSettings.AppRegistryEntries.PreferredDeviceDetector = DetectorId;

            var detectedDeviceInfo = new DetectedDeviceInfo(selmetraId, null, device.IdentificationEnum);
            // Stores the detection result on the device, where
            // T190DeviceHttp.DownloadActiveSnapshotAsync reads it to build its snapshot info.
            device.Info = detectedDeviceInfo;
            controlCenter.EventControl.TriggerEvent(EventID.DeviceConnectedEvent.ToString(),
                                                    "DeviceManagementSubsystem",
                                                    new ParameterEventArgs(detectedDeviceInfo, device?.Port, device));
        }

        private void FireDeviceNotDetectedEvent()
        {
            controlCenter.EventControl.TriggerEvent(EventID.NoDeviceDetectedByDetectorEvent.ToString(),
                                                    "DeviceManagementSubsystem",
                                                    new ParameterEventArgs(this));
        }

        DeviceIdLegacy? IDeviceDetector.DeviceId => device.IdentificationEnum;

        public DeviceDetectorId DetectorId
        {
            get => DeviceDetectorId.Http;
        }

        int IDeviceDetector.Start()
        {
            log.Verbose("Start");
            lock (taskLock)
            {
                if (activeTask != null && !activeTask.IsCompleted)
                {
                    log.Warning("task already running, try to stop it");
                    StopTask();
                }
                try
                {
                    StartTask();
                    // Every path reports Detecting. The actual outcome arrives later through the
                    // events raised by the scan.
                    return (int)DeviceId3Status.Detecting;
                }
                catch (OperationCanceledException)
                {
                    log.Debug("start canceled");
                    return (int)DeviceId3Status.Detecting;
                }
                catch (Exception excp)
                {
                    log.Error(excp, "failed to start task");
                    return (int)DeviceId3Status.Detecting;
                }
            }
        }

        void IDeviceDetector.Disconnect()
        {
            log.Verbose("Disconnect");
            StopTask();
        }

        public void Stop()
        {
            StopTask();
        }

        public bool IsRunning
        {
            get => activeTask != null;
        }
    }
}
