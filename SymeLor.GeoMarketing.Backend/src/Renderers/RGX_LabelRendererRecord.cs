using System;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Fixed binary layout with no padding; offsets must match stored files exactly.
    /// </summary>
    [StructLayout(LayoutKind.Explicit,Pack=1)]
    internal struct RGX_LabelRendererRecord
    {
        [FieldOffset(0)]
        public Int32 ObjectKey; // concerns the "back part" of the object, and only for {Onle,}ObeyDuplicates groups

        // selection of colors out of ColorSet-Collection
        [FieldOffset(4)]
        public Int32 FontIndex; // Userdefined index to the attribute value set residing in the PII file

        // Position
        [FieldOffset(8)]
        public Byte Visibility; // individual visibility of label: no|ObeyGroup|SetAlways|Object

        /// <summary>
        /// Byte holding a LabelPositionType value.
        /// </summary>
        [FieldOffset(9)]
        public Byte LabelPositionType;

        // in relation to Anchor
        [FieldOffset(10)]
        public Byte OuterAlignment;
        [FieldOffset(11)]
        public Byte InnerAlignment;

        /// <summary>
        /// Point takes 8 bytes, so the next field starts at 20.
        /// </summary>
        [FieldOffset(12)]
        public Point LabelAnchorPoint;

        [FieldOffset(20)]
        public Single Angle;

        /// <summary>
        /// Control points of a curved label; the gap between 32 and 34 holds LinePenIndex.
        /// </summary>
        [FieldOffset(24)]
        public Point SplineAnchor0;
        /// <summary>
        /// Two-byte field, so SplineAnchor2 starts at 34 and SplineAnchor3 at 42, ending the record
        /// at 50.
        /// </summary>
        [FieldOffset(32)]
        public Int16 LinePenIndex;
        [FieldOffset(34)]
        public Point SplineAnchor2;
        [FieldOffset(42)]
        public Point SplineAnchor3;
    }
}
