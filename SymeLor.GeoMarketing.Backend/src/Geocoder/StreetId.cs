/*
 * Key of postcode, city, part and street-name indexes, compared field by field so that sorting
 * groups streets by postcode, then city, then part.
 */
using System.Runtime.InteropServices;
using System;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct StreetId : IComparable<StreetId>
    {
        [FieldOffset(0)]
        public Int32 PostcodeIndex;
        [FieldOffset(4)]
        public Int32 CityIndex;
        [FieldOffset(8)]
        public Int32 PartIndex;
        [FieldOffset(12)]
        public Int32 StreetNameIndex;

        public StreetId(Int32 postcodeIndex, Int32 cityIndex, Int32 partIndex, Int32 streetNameIndex)
        {
            this.PostcodeIndex = postcodeIndex;
            this.CityIndex = cityIndex;
            this.PartIndex = partIndex;
            this.StreetNameIndex = streetNameIndex;
        }

        public Int32 CompareTo(StreetId other)
        {
            // The leading order matches PG, so (1, 2, 3, 4) sorts before (1, 2, 3, 5) but after
            // (1, 2, 2, 9).
            if (this.PostcodeIndex != other.PostcodeIndex)
                return this.PostcodeIndex.CompareTo(other.PostcodeIndex);
            if (this.CityIndex != other.CityIndex)
                return this.CityIndex.CompareTo(other.CityIndex);
            if (this.PartIndex != other.PartIndex)
                return this.PartIndex.CompareTo(other.PartIndex);
            return this.StreetNameIndex.CompareTo(other.StreetNameIndex);
        }
    }
}
