/*
 * Defines a communication layer that checks buffered input bytes, fills a response frame from them
 * and writes a command frame into an output byte deque.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Collections;

using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.DeviceDriver.LayerHandling
{
    /// <summary>
    /// Interface zur Kommunikations-Schicht ( Layer )
    /// </summary>
    public interface ILayer
    {
        #region  [ Properties ]

        int Length { get; }

        #endregion [ Properties ]
        #region  [ Methods ]

        int CheckInputData(IDeque<byte> inputData );
        /// <summary>
        /// Both directions work on deques the caller passes in and return nothing, so the caller
        /// owns the buffers.
        /// </summary>
        void ReceiveFrame(ResponseFrame receivedFrame, IDeque<byte> inputData );
        void TransmitFrame(CommandFrame frameToSend, IDeque<byte> outputData );

        #endregion [ Methods ]

    }
}
