/*
 * Detects a Selmetra device on the serial ports by overriding the hooks of DeviceDetector<byte>.
 * It lists ports with SerialPort.GetPortNames, offers one fixed port setting, asks the device to
 * detect itself and then read its capabilities, and accepts it only if its reported model is in a
 * fixed list. The constructor ties the base detector's outcome events to handlers that republish
 * them through the control center's event control as "DeviceManagementSubsystem". NextDetector
 * changes which event the no-device and invalid-device outcomes raise.
 */
namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
#region Usings

using System.IO.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;
using Selmetra.TORRAFEN.DeviceManagement.Interfaces;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;


#endregion // Usings

public class SelmetraDeviceDetector : DeviceDetector<byte>, ISelmetraDeviceDetector
{

    #region Logging

    protected static ILogger log = Logger.GetLogger(LoggerType.SUBSYSTEM);

    #endregion Logging

    private ISelmetraDevice selmetraDevice;
    private TORRAFEN_IControlCenter controlCenter;

    /// <summary>
    /// Accepted models, compared with the reported model once "SELMETRA" has been removed and the
    /// result trimmed.
    /// </summary>
    private string[] validDeviceIds = { "190-060", "190-102", "190-104", "190-202", "190-204", "190-502", "190-504", "MDA-510", "MDA-550", "190-062" };

    public SelmetraDeviceDetector(string identification, ISelmetraDevice device, TORRAFEN_IControlCenter controlCenter) :
        base(identification, device, controlCenter.MessageControl)
    {
        Assert.NotNull(controlCenter, @"ControlCenter not specified");
        selmetraDevice = device;
        this.controlCenter = controlCenter;
        // Each handler is attached once per instance, here, so every outcome raised by the base
        // detector reaches the control center.
        DeviceDetectedEvent.Attach(new ParameterEventHandler(OnDeviceDetected));
        NoDeviceDetectedEvent.Attach(new ParameterEventHandler(OnNoDeviceDetected));
        InvalidDeviceDetectedEvent.Attach(new ParameterEventHandler(OnInvalidDeviceDetected));
        MultipleDevicesDetectedEvent.Attach(new ParameterEventHandler(OnMultipleDevicesDetected));
        DeviceDisconnectedEvent.Attach(new ParameterEventHandler(OnDeviceDisconnected));
    }

    #region PortDetector members

    protected override string[] AvailablePorts()
    {
        return SerialPort.GetPortNames();
    }

    protected override int NumPortSettings()
    {
        // Only setting index 0 exists, and the two hooks below do nothing for it.
        return 1;
    }

    protected override void SetPortSettings(int idx)
    {
    }

    protected override void HandlePortSettingsOnDevice(int idx)
    { }

    protected override string PortSettings(string portID)
    {
        // For example, "COM3" gives "COM3:19200,n,8,1": 19200 baud, no parity, 8 data bits and 1
        // stop bit.
        return portID + @":19200,n,8,1";
    }

    #endregion PortDetector members

    #region DeviceDetector<T> members

    protected override bool DetectDevice()
    {
        log.Debug("SelmetraDeviceDetector - Detect start");
        bool ok = selmetraDevice.Detect();
        if (ok)
        {
            // Capabilities are read only after Detect succeeds, and their result does not affect
            // the value returned.
            selmetraDevice.DetectCapabilities();
        }
        log.Debug("SelmetraDeviceDetector - Detect End. Detection " + (ok ? "succeed" : "failed"));
        return ok;
    }

    protected override string DeviceType()
    {
        SelmetraIdentification id;
        selmetraDevice.GetIdentification(out id);
        // A missing identification gives an empty string, which ValidDevice rejects because no
        // entry in the list is empty.
        return id == null ? string.Empty : id.Model;
    }

    protected override bool ValidDevice(string deviceType)
    {
        // Removes "SELMETRA" wherever it occurs in the reported model, then trims, so "SELMETRA
        // 190-104" matches "190-104". The match is exact and case-sensitive, and a null model
        // would throw here.
        deviceType = deviceType.Replace(@"SELMETRA", string.Empty).Trim();
        return System.Array.IndexOf(validDeviceIds, deviceType) >= 0;
    }

    protected override void SwitchDeviceOn()
    {
        selmetraDevice.SwitchOn();
    }

    #endregion DeviceDetector<T> members


    #region Private member functions

    private void OnDeviceDetected(object sender, ParameterEventArgs eventArgs)
    {
        // DeviceDetected
        controlCenter.EventControl.TriggerEvent(EventID.MM_DEVICE_DETECTED.ToString(), "DeviceManagementSubsystem", eventArgs);
    }
    private void OnNoDeviceDetected(object sender, ParameterEventArgs eventArgs)
    {
        // When another detector is chained, this outcome is raised as SYS_ERROR. Only the last
        // detector in the chain raises MM_NO_DEVICE_DETECTED.
        if (NextDetector != null)
        {
            controlCenter.EventControl.TriggerEvent(EventID.SYS_ERROR.ToString(), "DeviceManagementSubsystem", eventArgs);
        }
        else
        {
            controlCenter.EventControl.TriggerEvent(EventID.MM_NO_DEVICE_DETECTED.ToString(), "DeviceManagementSubsystem", eventArgs);
        }
    }
    private void OnInvalidDeviceDetected(object sender, ParameterEventArgs eventArgs)
    {
        // Same rule as for no device: SYS_ERROR when a detector is chained, and
        // MM_INVALID_DEVICE_DETECTED otherwise.
        if (NextDetector != null)
        {
            controlCenter.EventControl.TriggerEvent(EventID.SYS_ERROR.ToString(), "DeviceManagementSubsystem", eventArgs);
        }
        else
        {
            controlCenter.EventControl.TriggerEvent(EventID.MM_INVALID_DEVICE_DETECTED.ToString(), "DeviceManagementSubsystem", eventArgs);
        }
    }
    private void OnMultipleDevicesDetected(object sender, ParameterEventArgs eventArgs)
    {
        // Unlike the two failure handlers, this one raises the same event whether or not a
        // detector is chained.
        controlCenter.EventControl.TriggerEvent(EventID.MM_MULTIPLE_DEVICES_DETECTED.ToString(), "DeviceManagementSubsystem", eventArgs);
    }

    /// <summary>
    /// A disconnect raises no event to the control center.
    /// </summary>
    private void OnDeviceDisconnected(object sender, ParameterEventArgs eventArgs)
    { }
    #endregion Private member functions

    /// <summary>
    /// Read only by the no-device and invalid-device handlers. Setting it changes those two
    /// outcomes to SYS_ERROR.
    /// </summary>
    public ISelmetraDeviceDetector NextDetector { get; set; }
}
}
