/*
 * Describes a drop shadow as a color plus an offset with minimum, maximum and size-fixation
 * settings, and supports merging and value comparison. CreateDefault gives the starting values,
 * and Update builds a new value that takes selected groups from another shadow. The equality
 * operators, Equals and GetHashCode all use the same five fields, so they agree.
 */
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
    [Serializable]
    public struct ShadowDescription
    {
        /// <summary>
        /// The default is black at alpha 128 (half opaque), a zero offset, a MinOffset of 0 and a
        /// MaxOffset of positive infinity.
        /// </summary>
        public static ShadowDescription CreateDefault()
        {
            ShadowDescription sds;
            sds.ShadowColor = Color.FromArgb(128, Color.Black);
            sds.Offset = new PointF(0, 0);
            sds.MinOffset = 0;
            sds.MaxOffset = float.PositiveInfinity;
            sds.Fixation = SizeFixationType.Layout;
            return sds;
        }

        [Flags]
        [Serializable]
        public enum UpdateFlags
        {
            None = 0,
            Color = 1,
            Offset = 2,
            All = unchecked((int)0xffffffff)
        }

        /// <summary>
        /// The Offset flag moves Offset, MinOffset, MaxOffset and Fixation together, while Color
        /// moves ShadowColor alone. Example: flags Offset keep this color but take all four offset
        /// fields from newShadow.
        /// </summary>
        public ShadowDescription Update(ShadowDescription newShadow, UpdateFlags flags)
        {
            ShadowDescription target;
            if ((flags & UpdateFlags.Color) != 0)
            {
                target.ShadowColor = newShadow.ShadowColor;
            }
            else
            {
                target.ShadowColor = ShadowColor;
            }              
            if ((flags & UpdateFlags.Offset) != 0)
            {
                target.Offset = newShadow.Offset;
                target.MinOffset = newShadow.MinOffset;
                target.MaxOffset = newShadow.MaxOffset;
                target.Fixation = newShadow.Fixation;                
            }
            else
            {
                target.Offset = Offset;
                target.MinOffset = MinOffset;
                target.MaxOffset = MaxOffset;
                target.Fixation = Fixation;
            }            
            return target;
        }

        public static bool operator == (ShadowDescription a, ShadowDescription b)
        {            
            // Floats are compared exactly; positive infinity equals itself, so two default shadows
            // compare equal.
            return ( a.ShadowColor == b.ShadowColor &&
                a.Offset == b.Offset && 
                a.MinOffset == b.MinOffset && 
                a.MaxOffset == b.MaxOffset &&
                a.Fixation == b.Fixation );
        }

        public static bool operator !=(ShadowDescription a, ShadowDescription b)
        {
            return !(a == b);
        }
        public override int GetHashCode()
        {
            // XOR of the same fields that == compares, so equal shadows get equal hashes.
            return ShadowColor.GetHashCode() ^
                Offset.GetHashCode() ^
                MinOffset.GetHashCode() ^
                MaxOffset.GetHashCode() ^
                Fixation.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is ShadowDescription)
            {
                return this == (ShadowDescription)obj;
            }
            else
                return false;
        }


        public Color ShadowColor;

        public PointF Offset;
        public float MinOffset;
        public float MaxOffset;   
        public SizeFixationType Fixation;  // set to ZoomIndependent, zoom in and zoom out uses the same image size
    }
}
