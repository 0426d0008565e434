using System;

using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling
{
    #region  [ IProtocol ]

    /// <summary>
    /// Interface für die Protokoll-Schicht
    /// </summary>
    public interface IProtocol : IDentifialble
    {
        #region [ Methods ]

        /// <summary>
        /// Decodierung des empfangenen ResponseFrame
        /// </summary>
        /// <param name="receivedData">empfangene Daten</param>
        /// <returns>ResponseFrame</returns>
        ResponseFrame Decode(byte[] receivedData, ref int offset);

        /// <summary>
        /// Decodierung des aktuellen ResponseFrame
        /// </summary>
        /// <param name="received">aktuelles Byte</param>
        /// <returns>ResponseFrame</returns>
        ResponseFrame Decode(byte received);

        /// <summary>
        /// Encodierung des CommandFrame
        /// </summary>
        /// <param name="frame">CommandFrame</param>
        /// <returns>zu sendendes Frame</returns>
        byte[] Encode(CommandFrame frame);

        /// <summary>
        /// The array overload of Decode takes offset by ref, so an implementation may advance it
        /// and callers must keep the updated value. The single-byte overload can only return a
        /// frame after several calls, so protocol state persists between bytes, and this property
        /// reports decoding in progress.
        /// </summary>
        bool IsDecoding { get; }

        #endregion [ Methods ]
    }

    #endregion  [ IProtocol ]
}
