using System;
using System.Drawing;

using SymeLor.GeoMarketing.Api;

using RgFontControl = SymeLor.GeoMarketing.Gui.Properties.FontControl;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Helper object to save contents of a FontControl.
    /// It is needed because ChartFont objects contain proporties with readonly set and are therefore not editable.
    /// </summary>
    internal struct FontControlData
    {
        public RgFont Font;

        public object Alignment;

        public RgFontControl.AlignmentParams AlignmentParams;

        /// <summary>
        /// Hierarchical level of headings.
        /// </summary>
        public TextElementCategory HeadingLevel;

        /// <summary>
        /// Constructs an instance with the specified members.
        /// </summary>
        /// <param name="font">RgFont object.</param>
        /// <param name="alignment">Alignment object.</param>
        /// <param name="alignmentParams">Describes alignment that should be active.</param>
        /// <param name="headingLevel">Hierarchical level of headings.</param>
        public FontControlData(RgFont font, object alignment, RgFontControl.AlignmentParams alignmentParams, TextElementCategory headingLevel)
        {
            // The runtime type of the alignment must match AlignmentParams.Type: StringAlignment
            // or ContentAlignment. A mismatch throws before any member is assigned.
            if (alignmentParams.Type == RgFontControl.AlignmentType.StringAlignment && !(alignment is StringAlignment))
            {
                throw new Exception("Invalid alignment type");
            }

            if (alignmentParams.Type == RgFontControl.AlignmentType.ContentAlignment && !(alignment is ContentAlignment))
            {
                throw new Exception("Invalid alignment type");
            }

            // The font is cloned, so the caller's RgFont is never shared. The font must not be
            // null.
            Font = font.DeepClone();
            AlignmentParams = alignmentParams;
            this.Alignment = alignment;
            this.HeadingLevel = headingLevel;
        }

        /// <summary>
        /// Make a deep clone of this struct.
        /// </summary>
        public FontControlData DeepClone()
        {
            // Cloning goes through the constructor, which repeats the alignment type check and
            // clones the font again. The alignment is a boxed enum, so sharing the box keeps value
            // semantics.
            return new FontControlData(Font, Alignment, AlignmentParams, HeadingLevel);
        }

        /// <summary>
        /// Return true if all members are equal on value-basis.
        /// </summary>
        public bool MembersEqual(FontControlData other)
        {
            if (!Font.MembersEqual(other.Font))
            {
                return false;
            }
            // Alignment counts only when both sides show it. If either hides it, differing
            // alignments still compare equal.
            if (this.AlignmentParams.Visible && other.AlignmentParams.Visible)
            {
                if (this.AlignmentParams.Type != other.AlignmentParams.Type)
                {
                    return false;
                }
                // The casts rely on the constructor check that the boxed type matches
                // AlignmentParams.Type.
                if (this.AlignmentParams.Type == RgFontControl.AlignmentType.StringAlignment)
                {
                    if ((StringAlignment)this.Alignment != (StringAlignment)other.Alignment)
                    {
                        return false;
                    }
                }
                else if (this.AlignmentParams.Type == RgFontControl.AlignmentType.ContentAlignment)
                {
                    if ((ContentAlignment)this.Alignment != (ContentAlignment)other.Alignment)
                    {
                        return false;
                    }
                }
            }
            // The heading level is compared regardless of alignment visibility.
            if (this.HeadingLevel != other.HeadingLevel)
            {
                return false;
            }
            return true;
        }
    }
}
