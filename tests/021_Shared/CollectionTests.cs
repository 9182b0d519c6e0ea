using System;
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
            Assert.Equal(new[] { 0, 1, 2 }, d);
            Assert.Equal(0, d.DequeueFront());
            Assert.Equal(2, d.DequeueBack());
            Assert.Equal(1, d.Count);
        }
    }
}
