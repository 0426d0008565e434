/*
 * A blocking queue built on WaitHandling's handle list. Producers enqueue under a lock and set an
 * auto-reset element event, and consumers wait on that event with a timeout before dequeuing under
 * the same lock. The event resets when one waiter wakes, so any pull that leaves elements behind
 * sets it again for the next waiter. A separate cancel handle lets another thread wake a waiting
 * pull, which then returns nothing.
 */
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.WaitHandling
{
    public class WaitQueue<TYPE> : WaitHandling
    {
        /// <summary>
        /// Index of the auto-reset handle set whenever elements are queued. It is created first, so
        /// it is index 0.
        /// </summary>
        private readonly int elementHandle;
        /// <summary>
        /// Index of the auto-reset handle that CancelPull sets. When WaitAny returns it,
        /// WaitforQueueElement reports false.
        /// </summary>
        private readonly int cancelPullHandle;
        private Queue<TYPE>  queue = new Queue<TYPE>();
        private readonly object mutex = new object();

        #region Constructors

        public WaitQueue()
        {
            var handleIndex = AddHandle(false, false);
            Assert.IsPositiveOrZero(handleIndex, "Unable to create the element handle");
            elementHandle = handleIndex;

            handleIndex = AddHandle(false, false);
            Assert.IsPositiveOrZero(handleIndex, "Unable to create the cancel pull handle");
            cancelPullHandle = handleIndex;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides WaitHandling.Count. Through this type Count is the queue length; through the base
        /// type it is the number of handles, which is 2.
        /// </summary>
        public int Count { get { return queue.Count; } }
        public bool Empty { get { return queue.Count == 0; } }

        #endregion

        #region Methods

        public void PushBuffer(TYPE[] elements, int numElements)
        {
            lock (mutex)
            {
                for (var i = 0; i < numElements; i++)
                {
                    queue.Enqueue(elements[i]);
                }

                this.Signalelement();
            }
        }

        /// <summary>
        /// Pull multiple elements (optionally)
        /// </summary>
        /// <param name="elements">pulled elements</param>
        /// <param name="numElements">Number of elements to pull</param>
        /// <param name="timeOut">Time out in msec</param>
        /// <returns>Number of elements pulled</returns>
        public int PullBuffer(TYPE[] elements, int numElements, int timeOut)
        {
            int numElementsCopied = 0;

            // Only one signal is consumed even when many elements are requested. The loop then
            // copies the smaller of numElements and queue.Count, so asking for 10 with 4 queued
            // copies 4.
            if (WaitforQueueElement(timeOut) == true)
            {
                lock (mutex)
                {
                    var elementsToBeCopied = numElements;
                    while (this.queue.Count > 0 && elementsToBeCopied > 0)
                    {
                        elements[numElementsCopied] = this.queue.Dequeue();
                        ++numElementsCopied;
                        --elementsToBeCopied;
                    }

                    // Signal event if there are elements left in the queue
                    if (this.queue.Count > 0)
                    {
                        Signalelement();
                    }
                }    
            }

            return numElementsCopied;
        }

        public void Push(TYPE element)
        {
            lock (mutex)
            {
                queue.Enqueue(element);
                Signalelement();
            }
        }

        public bool Pull(out TYPE element, int timeOut)
        {
            Assert.IsPositive(timeOut);

            element = default (TYPE);
            if (WaitforQueueElement(timeOut) == true)
            {
                lock (mutex)
                {
                    Assert.NotNull(queue);
                    // The element event can still be set while the queue is empty, for example
                    // after Clear, so a woken pull may find nothing and return false.
                    if (queue.Count > 0)
                    {
                        element = queue.Dequeue();

                        if (this.queue.Count > 0)
                        {
                            Signalelement();
                        }

                        return true;
                    }
                }
            }
            return false;
        }

        public void CancelPull()
        {
            // Because the handle auto-resets, one CancelPull wakes only one waiting pull. If no
            // pull is waiting, the handle stays set and ends a later wait that finds no element
            // signalled.
            SetHandle(cancelPullHandle);
        }

        public void Clear()
        {
            queue.Clear();
        }

        #endregion

        #region Private Methods
        private bool WaitforQueueElement(int timeOut)
        {
            Assert.IsPositive(timeOut);

            var waitIndex = WaitForAnyHandle(timeOut);

            // WaitAny reports the lowest signalled index, so a set element handle wins over a
            // pending cancel. Both a timeout (-1) and a cancel give false.
            if (waitIndex != elementHandle)
            {
                return false;
            }
            return true;
        }

        private void Signalelement()
        {
            SetHandle(elementHandle);
        }

        #endregion
    }
}
