/*
 * Searches the available ports for a supported device and reports the outcome through
 * control-center events. ScanForDevice walks the candidate port settings in turn. For each one it
 * reopens the device's port via OpenPort, reads the device id and checks support. The first
 * supported match gets its speed raised, is stored in device.Info and is announced with
 * FireDeviceDetectedEvent, which ends the scan. If no candidate matches,
 * FireDeviceNotDetectedEvent is raised instead, while a cancellation or an exception ends the scan
 * with only a log entry.
 */
using System;
using System.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    public abstract partial class DeviceDetector 
    {
        private int ScanForDevice()
        {
            try
            {
                Logger.Debug("scanner started");

                // Each port from AvailablePorts expands into all of its candidate settings, so
                // every setting of one port is tried before the next port.
                foreach (var settings in AvailablePorts().SelectMany(GetPortSettings))
                {
                    // Checked before each candidate, so a cancel takes effect at the next setting;
                    // returning here raises neither the detected nor the not-detected event.
                    if (cancelExecute)
                    {
                        Logger.Debug("scanner canceled");
                        return 0;
                    }

                    Logger.Debug($"scanner scanning on {settings.Settings}");

                    // A port that cannot be opened, or a device that gives no id, just moves the
                    // scan on to the next candidate.
                    if (!OpenPort(settings.Settings))
                    {
                        continue;
                    }

                    if (!GetDeviceId(out var id))
                    {
                        continue;
                    }

                    if (!IsSupported(id))
                    {
                        Logger.Warning($"scanner found unsupported device {id.Model} on {settings.Settings}");
                        continue;
                    }

                    Logger.Debug($"scanner found {id.Model} on {settings.Settings}");

                    var setMaxSpeedResponse = SetMaxSpeed(settings);

                    DetectedDeviceInfo deviceInfo;
                    // The property pattern also covers a null response, which falls through to
                    // keeping the settings the device was found on.
                    if (setMaxSpeedResponse is { ReconnectRequired: true })
                    {
                        Logger.Debug($"scanner reconnecting on {setMaxSpeedResponse.ReconnectPortSettings}");
                        OpenPort(setMaxSpeedResponse.ReconnectPortSettings.Settings);
                        deviceInfo = new DetectedDeviceInfo(id, setMaxSpeedResponse.ReconnectPortSettings,
                            GetDeviceIdLegacy());
                    }
                    else
                    {
                        deviceInfo = new DetectedDeviceInfo(id, settings, GetDeviceIdLegacy());
                    }

                    device.Info = deviceInfo;

                    FireDeviceDetectedEvent(deviceInfo);
                    return 0;
                }

                Logger.Debug("no device detected");
                FireDeviceNotDetectedEvent();
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("scan canceled");
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "scanner failed");
            }
            finally
            {
                Logger.Debug("scanner finished");
            }

            // Every path of the scan returns 0, whether a device was found, none was, or the scan
            // was cancelled or failed.
            return 0;
        }

        private void FireDeviceDetectedEvent(DetectedDeviceInfo deviceInfo)
        {
            // Records this detector as the preferred one in the app registry entries before the
            // connected event goes out.
            AppSettings.AppSettings.AppRegistryEntries.PreferredDeviceDetector = DetectorId;

            controlCenter.EventControl.TriggerEvent(EventID.DeviceConnectedEvent.ToString(),
                "DeviceManagementSubsystem",
                new ParameterEventArgs(deviceInfo, device?.Port, device));
        }

        private void FireDeviceNotDetectedEvent()
        {
            controlCenter.EventControl.TriggerEvent(EventID.NoDeviceDetectedByDetectorEvent.ToString(),
                "DeviceManagementSubsystem", new ParameterEventArgs(this));
        }

        /// <summary>
        /// Stops the device and closes the port before applying the new settings, then restarts the
        /// device only if the port opens; false means the open failed or threw.
        /// </summary>
        private bool OpenPort(string settings)
        {
            try
            {
                Logger.Debug($"stopping device and port");

                device.Stop();
                device.Port.Close();

                device.Port.ChangeSettings(settings);

                Logger.Debug($"starting device and port");

                if (device.Port.Open())
                {
                    device.Start();
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, $"open port {settings} failed");
                return false;
            }

            return false;
        }
    }
}
