#if !LINUX || NETCOREAPP3_0

using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Selmetra.BuildingBlocks.Ports
{
    // Thread safe queue that has:
    // Enqueue method to store data
    // Dequeue method to retrieve data
    // Clear method to clear the buffered data
    //
    class SelmetraSerialPortQueue
    {

        #region [Public Methods]

        /// <summary>
        /// Enqueue buffered data in queue
        /// </summary>
        /// <param name="array">buffered data array</param>
        /// <param name="count">number of bytes to enqueue</param>
        public void Enqueue(byte[] array, int count)
        {
            if (count > 0)
            {
                lock (this.queue)
                {
                    // Enqueue all buffered data
                    for (int i = 0; i < count; ++i)
                    {
                        this.queue.Enqueue(array[i]);
                    }
                }

            }
        }

        /// <summary>
        /// Clear queue
        /// </summary>
        /// <returns>number of bytes cleared</returns>
        public int Clear()
        {
            lock (this.queue)
            {
                int bytesCleared = this.queue.Count;
                this.queue.Clear();

                return bytesCleared;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Dequeue(out byte value)
        {
            lock (this.queue)
            {
                if (this.queue.Count > 0)
                {
                    value = this.queue.Dequeue();
                    return true;
                }
            }
            value = default(byte);
            return false;
        }

        #endregion

        #region [Private Fields]

        /// <summary>
        /// Queue with buffered data
        /// </summary>
        readonly Queue<byte> queue = new Queue<byte>(65535);

        #endregion

    }
}
#endif
