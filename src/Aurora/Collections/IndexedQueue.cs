using System;
using System.Collections;
using System.Collections.Generic;

namespace Aurora.Collections
{
    /// <summary>
    /// A circular buffer: the logical element i lives at (firstIndex + i) wrapped by array.Length,
    /// and array.Length is always at least count.
    /// </summary>
    public class IndexedQueue<T> : IEnumerable<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Constructs a new <see cref="IndexedQueue{T}"/>.
        /// </summary>
        public IndexedQueue()
        {
            array = new T[4];
            count = 0;
            firstIndex = 0;
        }

        /// <summary>
        /// Constructs a new <see cref="IndexedQueue{T}"/> from an <see cref="IEnumerable{T}"/> source.
        /// </summary>
        /// <param name="collection">The source <see cref="IEnumerable{T}"/> collection.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public IndexedQueue(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("Argument \"collection\" is null!");
            }

            // The source is enumerated twice, once to count and once to copy, so it has to give
            // the same sequence both times. The index guard stops a longer second pass from
            // overflowing the array.
            count = 0;
            foreach (var element in collection)
            {
                count++;
            }

            firstIndex = 0;
            // Capacity equals count exactly, so the first Enqueue after this resizes. An empty
            // source gives length 0, which Enqueue handles.
            array = new T[count];

            int index = 0;
            foreach (var element in collection)
            {
                if (index >= count)
                {
                    break;
                }

                array[index++] = element;
            }
        }

        /// <summary>
        /// Constructs a new <see cref="IndexedQueue{T}"/> with it's capacity set to <see langword="capacity"/>.
        /// </summary>
        /// <param name="capacity">The desired new capacity.</param>
        /// <exception cref="ArgumentOutOfRangeException">When <see langword="capacity"/> is less than 0.</exception>
        public IndexedQueue(int capacity)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException("Argument \"capacity\" is less than zero!");
            }

            count = 0;
            firstIndex = 0;
            array = new T[capacity];
        }

        private T[] array;
        private int count;
        private int firstIndex;

        public int Count { get { return count; } }
        public T this[int i] 
        {
            get 
            {
                if (i < 0)
                {
                    throw new ArgumentOutOfRangeException("\"index\" is less than zero!");
                }

                if (i >= count)
                {
                    throw new ArgumentOutOfRangeException("\"index\" is equal to or greater than \"Count\"!");
                }

                int indexOffset = i + firstIndex;

                // A single subtraction is enough because both i and firstIndex are below
                // array.Length. For example, length 4, firstIndex 3 and i 2 give slot 1.
                if (indexOffset >= array.Length)
                {
                    indexOffset -= array.Length;
                }

                return array[indexOffset];
            } 
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear()
        {
            // Stored references stay in the array until they are overwritten.
            count = 0;
            firstIndex = 0;
        }

        /// <summary>
        /// Checks if <see langword="element"/> is present in this <see cref="IndexedQueue{T}"/>.
        /// </summary>
        /// <param name="element">The element to look for.</param>
        public bool Contains(T element)
        {
            for (int i = 0; i < count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(this[i], element))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies this <see cref="IndexedQueue{T}"/> to <see langword="array"/> from <see langword="index"/>.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="index">The desired starting index in the destination array.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public void CopyTo(T[] array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("Argument \"array\" is null!");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("Argument \"index\" is less than zero!");
            }

            // For example, a destination of length 5 with index 2 and count 4 is rejected because
            // 6 > 5.
            if (index + count > array.Length)
            {
                throw new ArgumentException("The available space in \"array\" from index \"index\", is less than the number of elements in this IndexedQueue!");
            }

            for (int i = 0; i < count; i++)
            {
                array[i + index] = this[i];
            }
        }

        /// <summary>
        /// Enqueues an element.
        /// </summary>
        /// <param name="element">The element to be enqueued.</param>
        public void Enqueue(T element)
        {
            if (count >= array.Length) 
            {
                // The Math.Max floor covers a zero-length array: capacity 0 grows to 4, and
                // capacity 4 that is full grows to 12.
                Resize(Math.Max(4, count * 3));
            }

            // Resize resets firstIndex to 0, so this wrap only matters when no resize happened.
            int index = firstIndex + count;
            if (index >= array.Length)
            {
                index -= array.Length;
            }

            array[index] = element;
            count++;
        }

        /// <summary>
        /// Dequeues and returns the first element in the queue.
        /// </summary>
        public T Dequeue()
        {
            if (count <= 0)
            {
                throw new InvalidOperationException("Queue is empty!");
            }

            // The dequeued slot is not cleared, so the array still holds a reference to the
            // element.
            T element = array[firstIndex];

            count--;
            firstIndex++;

            if (firstIndex >= array.Length)
            {
                firstIndex = 0;
            }

            return element;
        }

        /// <summary>
        /// Returns an enumerator for this <see cref="IndexedQueue{T}"/>.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        /// <summary>
        /// Returns this <see cref="IndexedQueue{T}"/> as an array.
        /// </summary>
        public T[] ToArray()
        {
            T[] result = new T[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = this[i];
            }
            return result;
        }

        /// <summary>
        /// Trims the excess capacity in this queue, if less than 90% of it is used.
        /// </summary>
        public void TrimExcess()
        {
            // Also trims when the queue is empty, leaving length 0. Enqueue's minimum of 4
            // recovers from that.
            if ((float)count / array.Length < 0.9f)
            {
                Resize(count);
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Resize(int newSize)
        {
            if (newSize < count)
            {
                throw new InvalidOperationException("Argument \"newSize\" is less than member field \"count\"!");
            }

            T[] newArray = new T[newSize];

            for (int i = 0; i < count; i++)
            {
                // Elements are copied in logical order through the indexer, which unwraps the ring
                // so the new array starts at slot 0.
                newArray[i] = this[i];
            }

            array = newArray;
            firstIndex = 0;
        }
    }
}
