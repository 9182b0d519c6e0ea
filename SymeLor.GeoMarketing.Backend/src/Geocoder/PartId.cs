/*
 * Pairs a city index with a part index and orders pairs by city first, so all parts of one city
 * sit together when sorted.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct PartId : IComparable<PartId>
    {
        [FieldOffset(0)]
        public Int32 CityIndex;
        [FieldOffset(4)]
        public Int32 PartIndex;

        public PartId(Int32 cityIndex, Int32 partIndex)
        {
            this.CityIndex = cityIndex;
            this.PartIndex = partIndex;
        }

        public Int32 CompareTo(PartId other)
        {
            // The part index only decides within the same city: (2, 0) sorts after (1, 9).
            if (this.CityIndex != other.CityIndex)
                return this.CityIndex.CompareTo(other.CityIndex);
            return this.PartIndex.CompareTo(other.PartIndex);
        }

        public bool Equals(PartId other)
        {
            return this.CityIndex == other.CityIndex && this.PartIndex == other.PartIndex;
        }
    }
}
