using System;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;

namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    /// <summary>
    /// Interface for every port protocol
    /// </summary>
    public interface IPort<DATAWORD> : IDisposable, IDentifialble
    {
        #region properties
        /// <summary>
        /// Number of channels. A channelID passed to ReceiveData or SendData selects one of them.
        /// </summary>
        long NrOfChannels { get; }
        #endregion

        #region functions
        /// <summary>
        /// Open the connection
        /// </summary>
        bool Open();
        /// <summary>
        /// Close the connection
        /// </summary>
        void Close();
        /// <summary>
        /// Read data from the connection
        /// </summary>
        bool ReceiveData(long channelID, int count, int timeOut, out DATAWORD[] data);
        /// <summary>
        /// Return the position in the message that was send.
        /// </summary>
        int ReadPosition();
        /// <summary>
        /// Length of the message
        /// </summary>
        int ReadLength();
        /// <summary>
        /// Reports whether the port currently accepts a SendData call.
        /// </summary>
        bool CanSendData();
        /// <summary>
        /// Releases the sending lock so that CanSendData can report true again.
        /// </summary>
        bool UnlockSending();
        /// <summary>
        /// send data to the connection
        /// </summary>
        void SendData(long channelID, int timeout, params DATAWORD[] data);
        /// <summary>
        /// Applies new settings, given as a single string, to the port.
        /// </summary>
        void ChangeSettings(string portSettings);
        bool IsOpen();
        void Reset();
        /// <summary>
        /// Interrupts a ReceiveData call that is waiting on its timeout.
        /// </summary>
        void CancelReceive();
        /// <summary>
        /// Interrupts a SendData call that is waiting on its timeout.
        /// </summary>
        void CancelSend();
        #endregion
    }
}
