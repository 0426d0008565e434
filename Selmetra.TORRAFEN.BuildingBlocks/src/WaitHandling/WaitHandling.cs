using System;
using System.Threading;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.WaitHandling
{
    /// <summary>
    /// Keeps event handles in a list. An index is the handle's position and stays valid because
    /// handles are never removed.
    /// </summary>
    public class WaitHandling
    {
        private readonly List<EventWaitHandle> waitHandles = new List<EventWaitHandle>();

        #region Properties

        public int Count { get { return waitHandles.Count; } }

        #endregion
    
        #region Methods

        /// <summary>
        /// Adds a wait handle
        /// </summary>
        /// <param name="manualReset">Indicates if you must manually reset the event</param>
        /// <param name="initialState">Indicates the initial state of the event</param>
        /// <returns>A wait handle index</returns>
        public int AddHandle(bool manualReset, bool initialState)
        {
            // The new handle is appended, so IndexOf finds it at the end; indexes run 0, 1, 2 in
            // order of adding.
            if (manualReset)
            {
                var handle = new ManualResetEvent(initialState);
                waitHandles.Add(handle);
                return waitHandles.IndexOf(handle);
            }

            var autoHandle = new AutoResetEvent(initialState);
            waitHandles.Add(autoHandle);
            return waitHandles.IndexOf(autoHandle);
        }

        /// <summary>
        /// Wait for any of the registered handles to become signalled
        /// </summary>
        /// <param name="timeOut">Time out in msec</param>
        /// <returns>The index of a signalled handle or -1 if a time out has occurred</returns>
        public int WaitForAnyHandle(int timeOut)
        {
            Assert.IsTrue(timeOut >= 0);
            Assert.IsTrue(waitHandles != null);

            int index;
            // WaitAny takes an array, and when several handles are set it returns the lowest
            // index. More than 64 handles makes it throw.
            var handles = waitHandles.ToArray();
            index = WaitHandle.WaitAny(handles, timeOut, false);
            // Maps WaitHandle.WaitTimeout to -1 so callers test one sentinel.
            index = (index == WaitHandle.WaitTimeout) ? -1 : index;

            return index;
        }

        /// <summary>
        /// Indicates if an event handle is signalled/set or not signalled/reset
        /// </summary>
        /// <param name="index">The index of the handle</param>
        /// <returns>True if signalled/set; False if not</returns>
        public bool IsHandleSet(int index)
        {
            // WaitOne(0) does not block, but on an auto-reset handle a true result also clears it.
            return waitHandles[index].WaitOne(0);
        }

        /// <summary>
        /// Sets the handle
        /// </summary>
        /// <param name="index">The index of the handle</param>
        public void SetHandle(int index)
        {
            Assert.IsTrue(index >= 0);
            Assert.IsLess(index, waitHandles.Count);
            Assert.NotNull(waitHandles[index]);

            waitHandles[index].Set();
        }

        /// <summary>
        /// Resets the handle
        /// </summary>
        /// <param name="index">The index of the handle</param>
        public void ResetHandle(int index)
        {
            Assert.IsTrue(index >= 0);
            Assert.IsLess(index, waitHandles.Count);
            Assert.NotNull(waitHandles[index]);

            waitHandles[index].Reset();
        }

        public void ResetAllHandles()
        {
            foreach (var waitHandle in this.waitHandles)
            {
                waitHandle.Reset();
            }
        }

        #endregion
    }
}
