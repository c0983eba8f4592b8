/*
 * Implements a min-priority queue as a binary heap stored in a list, so the lowest priority under
 * the comparer comes out first. Enqueue appends and sifts up. Dequeue swaps the root with the last
 * item, removes it and sifts down. Equal priorities come out in no guaranteed order.
 */
using System;
using System.Collections.Generic;

namespace DarkMachine.Collections
{
    public class PriorityQueue<TElement, TPriority>
    {
        private readonly List<(TElement Element, TPriority Priority)> _heap;
        private readonly IComparer<TPriority> _comparer;

        public PriorityQueue() : this(null) { }

        public PriorityQueue(IComparer<TPriority> comparer)
        {
            // A null comparer falls back to the default ordering for the priority type.
            _comparer = comparer ?? Comparer<TPriority>.Default;
            _heap = new List<(TElement Element, TPriority Priority)>();
        }

        public int Count => _heap.Count;

        public void Enqueue(TElement element, TPriority priority)
        {
            _heap.Add((element, priority));
            HeapifyUp(_heap.Count - 1);
        }

        public TElement Dequeue()
        {
            if (_heap.Count == 0)
                throw new InvalidOperationException("The priority queue is empty.");

            var top = _heap[0].Element;
            Swap(0, _heap.Count - 1);
            _heap.RemoveAt(_heap.Count - 1);
            if (_heap.Count > 0)
                HeapifyDown(0);
            return top;
        }

        public TElement Peek()
        {
            if (_heap.Count == 0)
                throw new InvalidOperationException("The priority queue is empty.");

            return _heap[0].Element;
        }

        private void HeapifyUp(int index)
        {
            if (index == 0) return;

            // The parent of index i is (i-1)/2, so indices 1 and 2 both map to 0.
            var parentIndex = (index - 1) / 2;

            if (_comparer.Compare(_heap[index].Priority, _heap[parentIndex].Priority) < 0)
            {
                Swap(index, parentIndex);
                HeapifyUp(parentIndex);
            }
        }

        private void HeapifyDown(int index)
        {
            var smallestIndex = index;
            var leftChildIndex = 2 * index + 1;
            var rightChildIndex = 2 * index + 2;

            // The children of index i sit at 2i+1 and 2i+2; index 1, for example, checks 3 and 4.
            // The smallest of the node and its existing children is moved up, and the sift
            // continues from that child.
            if (leftChildIndex < _heap.Count && _comparer.Compare(_heap[leftChildIndex].Priority, _heap[smallestIndex].Priority) < 0)
                smallestIndex = leftChildIndex;

            if (rightChildIndex < _heap.Count && _comparer.Compare(_heap[rightChildIndex].Priority, _heap[smallestIndex].Priority) < 0)
                smallestIndex = rightChildIndex;

            if (smallestIndex != index)
            {
                Swap(index, smallestIndex);
                HeapifyDown(smallestIndex);
            }
        }

        private void Swap(int i, int j)
        {
            var temp = _heap[i];
            _heap[i] = _heap[j];
            _heap[j] = temp;
        }
    }
}
