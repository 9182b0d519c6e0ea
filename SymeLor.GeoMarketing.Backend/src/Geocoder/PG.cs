/*
 * Key of postcode, city and part indexes with value equality and a field-by-field ordering, so it
 * can serve as both a sort key and a dictionary key.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    [Serializable]
    public struct PG : IComparable<PG>, IEquatable<PG>
    {
        [FieldOffset(0)]
        public Int32 PostcodeIndex;
        [FieldOffset(4)]
        public Int32 CityIndex;
        [FieldOffset(8)]
        public Int32 PartIndex;

        public PG(Int32 pc, Int32 city, Int32 part)
        {
            PostcodeIndex = pc;
            CityIndex = city;
            PartIndex = part;
        }

        public Int32 CompareTo(PG other)
        {
            if (this.PostcodeIndex != other.PostcodeIndex)
                return this.PostcodeIndex.CompareTo(other.PostcodeIndex);
            if (this.CityIndex != other.CityIndex)
                return this.CityIndex.CompareTo(other.CityIndex);
            return this.PartIndex.CompareTo(other.PartIndex);
        }

        public Boolean Equals(PG other)
        {
            // Equality follows the ordering, so two keys are equal exactly when all three indexes
            // match.
            return this.CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            // XOR of the three indexes, so equal keys hash alike but reordered values collide: (1,
            // 2, 3) and (3, 2, 1) both hash to 0.
            return PostcodeIndex.GetHashCode() ^ CityIndex.GetHashCode() ^ PartIndex.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or a value of any other type yields false.
            return obj is PG && this.Equals((PG)obj);
        }
    }
}
