using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Interfaces
{
    public class GenericGeoIndexTests
    {
        // A box across the 180 meridian is kept in the back root; a query box across it whose
        // front bounds end short of 180 (merged from a box east and one west of the meridian)
        // must still find it.
        [Fact]
        public void GetContainedFindsABoxAcrossThe180Meridian()
        {
            GenericGeoIndex<int> index = new GenericGeoIndex<int>();
            index.Add(new BoundingBox(175000000, 1000000, -175000000, 2000000), 1);
            BoundingBox query = new BoundingBox(170000000, 0, 179000000, 3000000);
            query.Merge(new BoundingBox(-179000000, 0, -170000000, 3000000));
            Assert.True(query.SmallerFromBack);

            List<int> found = new List<int>();
            index.GetContained(query, found);

            Assert.Equal(new[] { 1 }, found);
        }
    }
}
