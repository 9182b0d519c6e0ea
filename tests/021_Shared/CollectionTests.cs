/*
 * Tests three collections from Shared: a comparer that orders digit runs by their numeric value, a
 * queue that adds and removes at both ends, and a priority queue whose removal of an item in the
 * middle must keep the dequeue order. The priority test removes one value in two ways and checks
 * both queues against the same order.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    public class CollectionTests
    {
        [Fact]
        public void NaturalStringComparer_SortsNumbersByValue()
        {
            string[] names = { "a10", "a2", "b1", "a1" };
            // Digit runs compare by value, so a2 comes before a10; the letter decides first, so b1
            // is last.
            Array.Sort(names, new NaturalStringComparer());
            Assert.Equal(new[] { "a1", "a2", "a10", "b1" }, names);
        }

        [Fact]
        public void Deque_TakesFromBothEnds()
        {
            Deque<int> d = new Deque<int>();
            d.EnqueueBack(1);
            d.EnqueueBack(2);
            d.EnqueueFront(0);
            // Enumeration runs from front to back.
            Assert.Equal(new[] { 0, 1, 2 }, d);
            Assert.Equal(0, d.DequeueFront());
            Assert.Equal(2, d.DequeueBack());
            Assert.Equal(1, d.Count);
        }

        [Fact]
        public void PriorityQueue_RemovingAnItem_KeepsTheDequeueOrder()
        {
            // Both queues get the same items in the same order; key and value are equal, so
            // dequeued keys can be checked in ascending order.
            PriorityQueue<int, int> byValue = new PriorityQueue<int, int>(true);
            PriorityQueue<int, int> byPredicate = new PriorityQueue<int, int>(true);
            foreach (int i in new[] { 1, 4, 2, 5, 6, 7, 3 })
            {
                byValue.Enqueue(i, i);
                byPredicate.Enqueue(i, i);
            }
            // The last item, 3, fills the hole below 4 and must move above it
            byValue.RemoveValue(5);
            // RemoveIf matches on the item's Value, and both ways of removing must leave the same
            // order.
            byPredicate.RemoveIf(item => item.Value == 5);
            foreach (PriorityQueue<int, int> queue in new[] { byValue, byPredicate })
            {
                List<int> order = new List<int>();
                while (queue.Count > 0)
                    order.Add(queue.Dequeue().Key);
                Assert.Equal(new[] { 1, 2, 3, 4, 6, 7 }, order);
            }
        }
    }
}
