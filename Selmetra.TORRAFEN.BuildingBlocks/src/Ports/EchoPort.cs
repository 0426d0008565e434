/*
 * Implements IPort entirely in memory as a loopback. SendData pushes words onto the WaitQueue of
 * the given channel, and ReceiveData pulls them back from that same channel's queue, waiting up to
 * the timeout for each word. The constructor creates the channels once, numbered from 0 to
 * NrOfChannels minus 1. Open only sets a flag, and neither send nor receive checks it. Close and
 * Dispose empty every queue through Reset.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;

#endregion

namespace Selmetra.TORRAFEN.BuildingBlocks.Ports
{
    /// <summary>
    /// Loopback port: data sent on a channel can be received on the same channel.
    /// </summary>
    public class EchoPort<TDataword> : IPort<TDataword>
    {
        #region FIELDS

        private static readonly ILogger Log = Logging.Logger.GetLogger(typeof(EchoPort<>));
        /// <summary>
        /// Maps each channel id to its queue. An id that is not a key fails the TryGetValue assert
        /// in SendData and ReceiveData.
        /// </summary>
        private readonly Dictionary<long, WaitQueue<TDataword>> channelMap;

        private bool isOpen;
        private bool isDisposed;




        /// <summary>
        /// The loopback keeps no stream position, so ReadPosition and ReadLength both report 0.
        /// </summary>
        public int ReadPosition()
        {
            return 0;
        }
        public int ReadLength()
        {
            return 0;
        }

        #endregion

        #region CONSTRUCTION

        public EchoPort(string identification, long numberOfChannels)
        {
            Identification = identification;

            Flawless = true;
            NrOfChannels = numberOfChannels;
            channelMap = new Dictionary<long, WaitQueue<TDataword>>();
            // For example, 3 channels gives keys 0, 1 and 2. A count of zero or less creates no
            // channels, and then every send or receive fails its lookup assert.
            for (int i = 0; i < NrOfChannels; i++)
            {
                channelMap.Add(i, new WaitQueue<TDataword>());
            }
        }

        /// <summary>
        /// The finalizer passes false, so Dispose skips Close and only logs and marks the port as
        /// disposed.
        /// </summary>
        ~EchoPort()
        {
            Dispose(false);
        }

        #endregion

        #region PROPERTIES

        public string Identification { get; private set; }

        public bool Flawless { get; set; }

        public long NrOfChannels { get; private set; }

        #endregion

        #region INTERFACE IPort

        /// <summary>
        /// Opens the communication port.
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            Assert.IsFalse(isDisposed);

            // Opening always succeeds and leaves the queues alone, so words sent before Open can
            // still be received.
            isOpen = true;
            return isOpen;
        }

        /// <summary>
        /// Closes the communication port.
        /// </summary>
        public void Close()
        {
            Assert.IsFalse(isDisposed);

            // Close only empties the queues. isOpen is left as it is, so IsOpen still reports true
            // afterwards.
            Reset();
        }

        public bool ReceiveData(long channelId, int count, int timeOut, out TDataword[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.IsPositive(timeOut);

            data = null;

            WaitQueue<TDataword> q;
            Assert.IsTrue(channelMap.TryGetValue(channelId, out q));
            Assert.NotNull(q);

            // A count of -1 means "everything queued right now". If the queue is empty, data stays
            // null and the method returns false at once, without waiting. Any other count of zero
            // or less also returns false with null data.
            if (count == -1)
            {
                if (q.Count > 0)
                {
                    count = q.Count;
                    data = new TDataword[count];
                }
            }
            else if (count > 0)
            {
                data = new TDataword[count];
            }

            if (data != null)
            {
                int index = 0;
                bool ok = true;
                // Pulls one word at a time, each with the full timeout, so one call can wait up to
                // count times timeOut. If a pull fails, the loop stops and returns false, and the
                // slots not yet filled keep their default values.
                while (ok && index < data.Length)
                {
                    ok = q.Pull(out data[index++], timeOut);
                }
                return ok;
            }

            return false;
        }
        /// <summary>
        /// Nothing here can block a send, so sending is always allowed and needs no unlock.
        /// </summary>
        public bool CanSendData()
        {
            return true;
        }

        public bool UnlockSending()
        {
            return true;
        }

        /// <summary>
        /// Queues data on the given channel.
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="timeout"></param>
        /// <param name="data"></param>
        public void SendData(long channelId, int timeout, params TDataword[] data)
        {
            Assert.IsFalse(isDisposed);
            Assert.NotNull(data);
            WaitQueue<TDataword> q;
            Assert.IsTrue(channelMap.TryGetValue(channelId, out q));
            Assert.NotNull(q);

            // Words are pushed in array order, so the receiver gets them first in, first out. The
            // timeout argument is not used.
            foreach (TDataword d in data)
            {
                q.Push(d);
            }
        }

        /// <summary>
        /// change the settings of the communication port.
        /// </summary>
        /// <param name="portSettings"></param>
        public void ChangeSettings(string portSettings)
        {
            Assert.IsFalse(isDisposed);
            // Only the stored text changes; the channels and queued data stay as they are.
            Identification = portSettings;
        }

        /// <summary>
        /// Checks if the communication port is open
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            Assert.IsFalse(isDisposed);
            return isOpen;
        }

        /// <summary>
        /// reset the communication port.
        /// </summary>
        public void Reset()
        {
            Assert.IsFalse(isDisposed);

            foreach (var kvp in channelMap)
            {
                Assert.NotNull(kvp.Value);
                kvp.Value.Clear();
            }
        }

        /// <summary>
        /// cancel receiving from the communication port.
        /// </summary>
        public void CancelReceive()
        {
            Assert.IsFalse(isDisposed);

            foreach (var kvp in channelMap)
            {
                Assert.NotNull(kvp.Value);
                // The interface method takes no channel id, so the cancel is applied to the queue
                // of every channel.
                kvp.Value.CancelPull();
            }
        }

        /// <summary>
        /// cancel sending on the communication port.
        /// </summary>
        public void CancelSend()
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Close runs before isDisposed is set, because Close asserts that the port is not
        /// disposed. A second call only sets the flag again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // dispose managed resources
                    Close();
                }
                Log.Debug("EchoPort disposed (" + disposing + ")");
            }
            isDisposed = true;
        }

        #endregion
    }
}
