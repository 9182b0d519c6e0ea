/*
 * Holds a numbered range, with start and end letters and order info, on one side of an object.
 */
using System;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    public struct SectionData : IComparable<SectionData>, IEquatable<SectionData>
    {
        public Int64 ObjectId;
        public Boolean IsRightSide;
        public Int32 StartNumber;
        public Int32 EndNumber;
        public Char StartLetter;
        public Char EndLetter;
        public HouseNumberOrder OrderInfo;

        public Int32 CompareTo(SectionData other)
        {
            // Only object id and side are compared, so Equals treats sections with different
            // ranges as equal; false sorts before true.
            if (this.ObjectId != other.ObjectId)
                return this.ObjectId.CompareTo(other.ObjectId);
            return this.IsRightSide.CompareTo(other.IsRightSide);
        }

        public Boolean Equals(SectionData other)
        {
            return this.CompareTo(other) == 0;
        }
    }
}
