using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using System.Collections;
using System.Collections.Generic;

namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// A deque (double ended queue) container for objects.
    /// </summary>
    /// <typeparam name="T">The container type.</typeparam>
    public class Deque<T> : IDeque<T>
    {
        /// <summary>
        /// Clone the deque with it's content.
        /// </summary>
        /// <returns></returns>
        public IDeque<T> Clone()
        {
            // ArrayList.Clone is shallow: the clone has its own order and count but shares the
            // element objects.
            return new Deque<T>()
            {
                elementArray = (ArrayList)elementArray.Clone()
            };
        }

        /// <summary>
        /// Gets the container size.
        /// </summary>
        public int Count
        {
            get
            {
                return elementArray.Count;
            }
        }

        /// <summary>
        /// Get/Set a given element.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                // Uses the project's range check instead of relying on ArrayList's own exception.
                Assert.IsWithinRange(index, 0, Count - 1);
                
                return (T)elementArray[index];
            }

            set
            {
                Assert.IsWithinRange(index, 0, Count - 1);

                elementArray[index] = value;
            }
        }

        /// <summary>
        /// Enumeration support.
        /// </summary>
        /// <returns>The dequeue.</returns>
        public IEnumerable<T> Enumerate()
        {
            int i;

            // Count is re-read on each pass, so changing the deque while enumerating changes what
            // is yielded.
            for (i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        /// <summary>
        /// Pushes an element to the front of the queue.
        /// </summary>
        /// <param name="element"></param>
        public void PushFront(T element)
        {
            // Nulls are rejected here, which is why the peek and pop checks for null only fail if
            // a null was written through the indexer.
            Assert.NotNull(element);

            // Inserting at the front shifts every element, so the cost grows with the size of the
            // deque.
            elementArray.Insert(0, element);
        }

        /// <summary>
        /// Peeks an element at the front of the queue.
        /// </summary>
        /// <returns></returns>
        public T PeekFront()
        {
            // An empty deque fails this check, so peeking never returns a default value.
            Assert.IsPositive(Count);
            Assert.NotNull(this[0]);

            return (T)elementArray[0];
        }

        /// <summary>
        /// Pops the front of the queue.
        /// </summary>
        /// <returns></returns>
        public T PopFront()
        {
            Assert.IsPositive(Count);
            Assert.NotNull(this[0]);

            T element = (T)elementArray[0];

            elementArray.RemoveAt(0);

            return element;
        }

        /// <summary>
        /// Pushes an element to the back of the queue.
        /// </summary>
        /// <param name="element"></param>
        public void PushBack(T element)
        {
            Assert.NotNull(element);

            elementArray.Add(element);
        }

        /// <summary>
        /// Peekss an element at the back.
        /// </summary>
        /// <returns></returns>
        public T PeekBack()
        {
            Assert.IsPositive(Count);
            Assert.NotNull(this[Count - 1]);

            return (T)elementArray[Count - 1];
        }

        /// <summary>
        /// Pops the back of the queue.
        /// </summary>
        /// <returns></returns>
        public T PopBack()
        {
            Assert.IsPositive(Count);
            Assert.NotNull(this[Count - 1]);

            T element = (T)elementArray[Count - 1];

            elementArray.RemoveAt(Count - 1);

            return element;
        }

        /// <summary>
        /// Pushes an array of elements to the back of the queue.
        /// </summary>
        /// <param name="elements"></param>
        public void PushArray(T[] elements)
        {
            Assert.NotNull(elements);
            // All elements are checked before any are added, so a null anywhere leaves the deque
            // unchanged.
            foreach (T element in elements)
            {
                Assert.NotNull(element);
            }

            foreach (T element in elements)
            {
                elementArray.Add(element);
            }
        }

        /// <summary>
        /// Pushes an array of element to the front of the queue.
        /// </summary>
        /// <param name="elements"></param>
        public void PushArrayFront(T[] elements)
        {
            Assert.NotNull(elements);
            foreach (T element in elements)
            {
                Assert.NotNull(element);
            }

            // Inserting from last to first keeps the array's order at the front, e.g. [1,2] pushed
            // before [3] gives [1,2,3].
            for (int i = elements.Length - 1; i >= 0; i--)
            {
                elementArray.Insert(0, elements[i]);
            }
        }

        /// <summary>
        /// Pops the queue as an array.
        /// </summary>
        /// <returns></returns>
        public T[] PopArray()
        {
            // An empty deque fails here instead of returning an empty array.
            Assert.IsPositive(Count);

            // Length of the queue.

            int length = Count;

            // Prepare the output array.

            T[] result = new T[length];

            // Pop the queue into the aray.

            for (int i = 0; i < length; i++)
            {
                // Popping from the front gives the array in front-to-back order and leaves the
                // deque empty.
                result[i] = PopFront();
            }
            
            // We're done.

            return result;
        }

        /// <summary>
        /// Empties the container.
        /// </summary>
        public void Clear()
        {
            elementArray.Clear();
        }

        // **** THE DATA ****

        // The raw underly container.

        private ArrayList elementArray = new ArrayList();

    }
}
