using System.Collections.Generic;

namespace Selmetra.TORRAFEN.BuildingBlocks.Collections
{
    /// <summary>
    /// Public interface for a double ended queue.
    /// </summary>
    /// <MetaDataID>{33f57c50-3f8d-4bfd-bcdb-72db75ec7c11}</MetaDataID>
    public interface IDeque<T>
    {
        /// <summary>
        /// Returns a new deque through the interface; whether the elements themselves are copied is
        /// left to the implementation.
        /// </summary>
        IDeque<T> Clone();
        int Count { get; }

        /// <summary>
        /// Get or set an element at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The element at the specified index.</returns>
        T this[int index] { get; set; }

        /// <summary>
        /// Enumerates over the queue elements.
        /// </summary>
        IEnumerable<T> Enumerate();

        /// <summary>
        /// Adds the element to the front of the queue.
        /// </summary>
        /// <param name="element">The element.</param>
        void PushFront(T element);

        /// <summary>
        /// Peeks the element in the front of the queue.
        /// </summary>
        /// <returns>The element at the front of the queue.</returns>
        T PeekFront();

        /// <summary>
        /// Removes and returns the element in the front of the queue.
        /// </summary>
        /// <returns>The element at the front of the queue.</returns>
        T PopFront();

        /// <summary>
        /// Adds the element to the back of the queue.
        /// </summary>
        /// <param name="element">The element.</param>
        void PushBack(T element);

        /// <summary>
        /// Peeks the element in the back of the queue.
        /// </summary>
        /// <returns>The element at the back of the queue.</returns>
        T PeekBack();

        /// <summary>
        /// Removes and returns the element in the back of the queue.
        /// </summary>
        /// <returns>The element at the back of the queue.</returns>
        T PopBack();

        /// <summary>
        /// Adds a part of a one-dimensional array to the queue.
        /// </summary>
        /// <param name="elements">The one dimensional array of elements.</param>
        void PushArray(T[] elements);

        /// <summary>
        /// Counterpart of PushArray that adds the elements at the front of the queue instead of the
        /// back.
        /// </summary>
        void PushArrayFront(T[] elements);

        /// <summary>
        /// Removes a part of a one-dimensional array from the queue.
        /// </summary>
        /// <returns>The array containing the elements removed from the queue.</returns>
        T[] PopArray();

        /// <summary>
        /// Clears the queue.
        /// </summary>
        void Clear();
    }
}
