using System;
using System.Xml.Serialization;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.BuildingBlocks.Ports;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl;
using Selmetra.TORRAFEN.DeviceDriver.LayerHandling;
using Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.DeviceDriver.DeviceHandling;

using System.Threading;

namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    #region InterfaceIDevice

    /// <summary>
    /// Contract for a device on a port. It repeats the send, handle and cancel members of
    /// ICommandHandler without inheriting it, so a change to one signature has to be made in both
    /// places.
    /// </summary>
    public interface IDevice : IDisposable, IDentifialble
    {
        #region [ Properties ]

        IPort Port { get;  }
        DeviceIdLegacy IdentificationEnum { get; }

        /// <summary>
        /// Attach sets the port that Port returns, so it is expected to come before Start.
        /// </summary>
        void Attach( IPort port );

        void Start();
        void Stop();

        bool IsRunning { get; }

        /// <summary>
        /// The default of true is compiled into each calling assembly, so changing it here only
        /// affects callers once they are rebuilt.
        /// </summary>
        void SendCommand(CommandFrame command, bool waitForResponse = true);
        /// <summary>
        /// Unlike SendCommand, this returns the outcome as a TAcknowledgeType instead of leaving it
        /// to a later response.
        /// </summary>
        TAcknowledgeType HandleCommand(CommandFrame command);


        void CancelCommand();
        /// <summary>
        /// Commands and responses are looked up by long IDs, the same kind of ID passed to
        /// OnCommandResponse and OnCommandError.
        /// </summary>
        CommandInfo GetCommand( long commandID );
        ResponseInfo GetResponse( long responseID );

        DetectedDeviceInfo Info { set; get; }

        #endregion [ Properties ]
    }
}
#endregion InterfaceIDevice

#region InterfaceIDeviceDetector
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    /// <summary>
    /// Interface, die jeder Device Detector implementieren muss.
    /// </summary>
    public interface IDeviceDetector
    {
        /// <summary>
        /// Nullable, so a detector can exist without having any DeviceIdLegacy value.
        /// </summary>
        DeviceIdLegacy? DeviceId { get; }
        DeviceDetectorId DetectorId { get; }

        void Disconnect();
        bool IsRunning { get; }
        bool Flawless { get; }
        void Stop();
        int Start();
    }
}
#endregion InterfaceIDeviceDetector

#region InterfaceIDeviceRepeater
namespace Selmetra.TORRAFEN.DeviceDriver.DeviceHandling
{
    /// <summary>
    /// Device Repeater to perform repeated tasks
    /// </summary>
    public interface IDeviceRepeater :IDentifialble, IDisposable
    {
        /// <summary>
        /// The unit of intervalTime is not fixed by this contract, so implementations and callers
        /// must agree on it.
        /// </summary>
        void Start(int intervalTime);
        void Stop();
    }
}
#endregion InterfaceIDeviceRepeater

#region CommandHandler.cs
namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    #region  [ Enum ]
    /// <summary>
    /// Antwortmöglichkeiten auf ein Anfrage
    /// </summary>
    public enum TAcknowledgeType
    {
        /// <summary>
        /// Senden nicht erfolgt
        /// </summary>
        FailedToSend = -2,

        /// <summary>
        /// Sende-Anforderung ist ohne Antwort ist erledigt. 
        /// </summary>
        NoResponseExpected = -1,

        /// <summary>
        /// Es wurde kein Timeout vorgegeben
        /// </summary>
        NoTimeOutSpecified = 0,

        /// <summary>
        /// Die Anfrage nicht bestätigt
        /// </summary>
        NotAcknowledge,

        /// <summary>
        /// Die Anfrage wurde bestätigt
        /// </summary>
        Acknowledge,

        /// <summary>
        /// Das Senden wurde abgebrochen
        /// </summary>
        Canceled,

        /// <summary>
        /// Das Timout ist abgelaufen
        /// </summary>
        TimeOut,

        /// <summary>
        /// Fehler beim Senden / Empfangen
        /// </summary>
        Error,
    }
    #endregion [ Enum ]

    /// <summary>
    /// Returns bool so the handler can tell the caller whether the parameters were accepted.
    /// </summary>
    public delegate bool ResponseCallback(Params parameters);
    
    /// <summary>
    /// Interface zum Senden/Empfangen
    /// </summary>
    public interface ICommandHandler
    {
        #region  [ Methods ]

        /// <summary>
        /// Senden eines Command
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="waitForResponse">Auf die Response warten</param>
        void SendCommand(CommandFrame command, bool waitForResponse = true);

        /// <summary>
        /// Negative results mean no answer was awaited: FailedToSend is -2 and NoResponseExpected
        /// is -1. The members after NoTimeOutSpecified (0) are numbered implicitly: NotAcknowledge
        /// 1, Acknowledge 2, Canceled 3, TimeOut 4, Error 5. Inserting a member shifts every later
        /// value, and default(TAcknowledgeType) is NoTimeOutSpecified.
        /// </summary>
        TAcknowledgeType HandleCommand(CommandFrame command);

        /// <summary>
        /// Response als fehlerhaft melden
        /// </summary>
        /// <param name="errorID">Fehler-ID</param>
        void OnCommandError(long errorID);

        /// <summary>
        /// Response registrieren als aktuellstes Response
        /// </summary>
        /// <param name="responseID">Response-ID</param>
        void OnCommandResponse(long responseID);

        void CancelCommand();

        #endregion [ Methods ]
    }
    #endregion [CommandHandler.cs]
}
