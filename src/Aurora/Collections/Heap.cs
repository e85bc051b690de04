using System;
using UnityEngine;

namespace Aurora.Collections
{
    /// <summary>
    /// Describes a 2-dimensional <see cref="Heap{T, U}"/> or N-ary tree, depending on the dimensions parameter.
    /// </summary>
    /// <typeparam name="T">The type of the keys used for comparison.</typeparam>
    /// <typeparam name="U">The type of the elements to be stored.</typeparam>
    public class Heap<T, U> where T : IComparable
    {
        /// <summary>
        /// Pairs a key with its payload. Ordering uses only the key; two nodes with equal keys keep
        /// no particular order relative to each other.
        /// </summary>
        public struct HeapNode
        {
            private T key;
            private U element;

            public HeapNode(T key, U element)
            {
                this.key = key;
                this.element = element;
            }

            public T Key => key;
            public U Element => element;
        }

        /// <summary>
        /// Constructs a 2-dimensional heap.
        /// </summary>
        /// <param name="dimensions">The amount of children each node can have (must be greater than or equal to 2).</param>
        /// <param name="initialSize">The initial size of the heap (capacity, not the number of elements).</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public Heap(int dimensions = 2, int initialSize = 8)
        {
            // A node needs at least two children for the index math to form a tree; a value below
            // 2 is clamped with a warning rather than rejected.
            if (dimensions < 2)
            {
                dimensions = 2;
                Debug.LogWarning("Argument \"dimensions\" must be greater than or equal to 2! Clamping to 2.");
            }

            this.dimensions = dimensions;

            // Checked after dimensions is stored, so a bad size still throws, and ExpandArray
            // relies on a non-zero starting length.
            if (initialSize < 1)
            {
                throw new ArgumentOutOfRangeException("Argument \"initialSize\" must be greater than or equal to 1!");
            }

            heapArray = new HeapNode[initialSize];
        }

        private HeapNode[] heapArray;
        private int dimensions = 2;

        /// <summary>
        /// Returns the number of the heaps elements.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Pushes an element with a key into the heap.
        /// </summary>
        /// <param name="key">The key of the node to be inserted.</param>
        /// <param name="element">The element to be inserted.</param>
        public void Push(T key, U element)
        {
            // Count is bumped before the capacity check, so the array must hold Count slots once
            // the new node is placed at nodeIndex.
            int nodeIndex = Count++;

            if (heapArray.Length < Count)
            {
                ExpandArray();
            }

            HeapNode node = new(key, element);

            if (nodeIndex == 0)
            {
                heapArray[nodeIndex] = node;
                return;
            }

            bool done = false;

            while (!done)
            {
                // The new node is written into each slot as it climbs; when a parent is larger,
                // the two trade places and the climb goes on from the parent's slot.
                heapArray[nodeIndex] = node;

                int parentIndex = CalculateParentArrayIndex(nodeIndex);
                HeapNode parentNode = heapArray[parentIndex];
                // Strictly greater, so a node never climbs past a parent with an equal key.
                if (parentNode.Key.CompareTo(key) > 0)
                {
                    heapArray[nodeIndex] = parentNode;

                    heapArray[parentIndex] = node;

                    nodeIndex = parentIndex;
                    if (nodeIndex == 0)
                    {
                        done = true;
                    }
                }
                else
                {
                    done = true;
                }
            }
        }

        /// <summary>
        /// Peeks the root node in the heap.
        /// </summary>
        /// <returns>The root node.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public HeapNode Peek()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Heap is empty!");
            }

            return heapArray[0];
        }

        /// <summary>
        /// Pops the root node in the heap.
        /// </summary>
        /// <returns>The root node.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public HeapNode Pop()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("Heap is empty!");
            }

            HeapNode rootNode = heapArray[0];

            int lastIndex = --Count;
            // The last node moves into the root slot and sinks. With one element, Count drops to
            // 0, no child is found, and the loop ends right away.
            var lastNode = heapArray[lastIndex];

            heapArray[0] = lastNode;

            int nodeIndex = 0;

            for (bool done = false; !done;)
            {
                // 0 marks "no smaller child", which is safe because the root is never anyone's
                // child index.
                int smallestIndex = 0;
                HeapNode smallestNode = lastNode;

                for (int i = 0; i < dimensions; i++)
                {
                    int childIndex = CalculateChildArrayIndex(nodeIndex, i);

                    // Children of a node are consecutive, so the first out-of-range one means the
                    // rest are too.
                    if (childIndex < Count)
                    {
                        HeapNode childNode = heapArray[childIndex];

                        if (smallestNode.Key.CompareTo(childNode.Key) > 0)
                        {
                            smallestIndex = childIndex;
                            smallestNode = childNode;
                        }
                    }
                    else { break; }
                }

                if (smallestIndex > 0)
                {
                    heapArray[nodeIndex] = heapArray[smallestIndex];
                    heapArray[smallestIndex] = lastNode;

                    nodeIndex = smallestIndex;
                }
                else 
                { 
                    done = true; 
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Clears this heap.
        /// </summary>
        public void Clear()
        {
            // Old nodes stay in the array and are overwritten by later pushes.
            Count = 0;
        }

        /// <summary>
        /// Walks each subtree recursively and returns false on the first parent whose key is larger
        /// than a child's.
        /// </summary>
        private bool CheckHeapness(int index = 0)
        {
            for (int i = 0; i < dimensions; i++)
            {
                int childIndex = CalculateChildArrayIndex(index, i);

                if (childIndex < Count)
                {
                    if (heapArray[index].Key.CompareTo(heapArray[childIndex].Key) > 0)
                    {
                        return false;
                    }
                    else
                    {
                        if (!CheckHeapness(childIndex))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }

            return true;
        }

        private void ExpandArray()
        {   
            // Called with Count already one past the old length, so capacity grows to about three
            // times that. For example, length 8 with Count 9 gives 27.
            Array.Resize(ref heapArray, Count * 3);
        }

        private int CalculateParentArrayIndex(int index)
        {
            // Inverse of CalculateChildArrayIndex. With dimensions 3, slots 1 to 3 map to 0 and
            // slots 4 to 6 map to 1.
            return (index - 1) / dimensions;
        }

        private int CalculateChildArrayIndex(int index, int childLocalIndex)
        {
            // With dimensions 3, node 1's children sit at slots 4, 5 and 6.
            return dimensions * index + (1 + childLocalIndex);
        }
    }
}
