/*
 * Identifies one name of one object part by three indexes, and orders identifiers so that every
 * name of the same object part sorts together, with the primary name first.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct NameId : IComparable<NameId>, IEquatable<NameId>
    {
        [FieldOffset(0)]
        public Int32 ObjectIndex;
        [FieldOffset(4)]
        public Int32 PartIndex;
        [FieldOffset(8)]
        public Byte AlternativeNameIndex;

        /// <summary>
        /// The primary name (alternative name index 0) of an object part.
        /// </summary>
        public NameId(Int32 objIdx, Int32 partIdx)
            : this(objIdx, partIdx, 0)
        {
        }

        public NameId(Int32 objIdx, Int32 partIdx, Int32 altIdx)
        {
            ObjectIndex = objIdx;
            PartIndex = partIdx;
            // The cast keeps only the low byte in an unchecked context, so an index of 256 is
            // stored as 0.
            AlternativeNameIndex = (Byte)altIdx;
        }

        public Int32 CompareTo(NameId other)
        {
            // Orders by object, then part, then alternative name: (1, 5, 0) sorts before (1, 5,
            // 1), and both sort before (2, 0, 0).
            if (this.ObjectIndex != other.ObjectIndex)
                return this.ObjectIndex.CompareTo(other.ObjectIndex);
            if (this.PartIndex != other.PartIndex)
                return this.PartIndex.CompareTo(other.PartIndex);
            return this.AlternativeNameIndex.CompareTo(other.AlternativeNameIndex);
        }

        public Boolean Equals(NameId other)
        {
            return this.ObjectIndex == other.ObjectIndex && this.PartIndex == other.PartIndex && this.AlternativeNameIndex == other.AlternativeNameIndex;
        }
    }
}
