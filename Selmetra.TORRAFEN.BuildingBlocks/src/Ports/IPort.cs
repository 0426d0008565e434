using System;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    /// <summary>
    /// Public interface to the Serial port managers. The serial port managers are controlling the connection with
    /// the serial port and transferring the data from the serial port asynchronously to the observable collections. The
    /// latter notifies any listeners about the transfer has been completed.
    /// </summary>
    /// <MetaDataID>{b7d01812-f22f-46f3-8ebe-6af775698eac}</MetaDataID>
    public interface IPort : IDisposable, IDentifialble
    {
        /// <summary>
        /// Make the connection with the serial port.
        /// </summary>
        /// <returns>Return true when open succeeded; false otherwise.</returns>
        bool Open();
        /// <summary>
        /// Close the connection with the serial port.
        /// </summary>
        void Close();
        /// <summary>
        /// Receive a byte from the serial port and return a byte in an out parameter and the result (success or not)
        /// as return value.
        /// </summary>
        /// <param name="word">The word received.</param>
        /// <returns>Return the success of the receive byte function.</returns>
        bool ReceiveByte(out byte word);
        /// <summary>
        /// Sends data to the serial port.
        /// </summary>
        /// <param name="timeout">The timeout to send the data.</param>
        /// <param name="data">The data to be sent.</param>
        /// <returns>Return true if success sending the data; false otherwise.</returns>
        bool SendData(int timeout, params byte[] data);
        /// <summary>
        /// Applies new settings given as a single string; the format is defined by the implementing
        /// port.
        /// </summary>
        void ChangeSettings(string portSettings);
        /// <summary>
        /// Determines whether the port is open or not.
        /// </summary>
        bool IsOpen();

        /// <summary>
        /// Resets the port. The silence threshold is passed as a TimeSpan, so its unit comes with
        /// the value.
        /// </summary>
        void Reset(TimeSpan silenceThreshold);

        /// <summary>
        /// Aborts the ReceiveByte process, if port receive task is still running (signals asynchronous task to cancel).
        /// </summary>
        void CancelReceive();

        /// <summary>
        /// Aborts the SendData process, if port send task is still running (signals asynchronous task to cancel).
        /// </summary>
        void CancelSend();
    }
}
