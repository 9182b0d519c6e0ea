/*
 * Holds the font, brush and alignment that format one table cell, and supports copying, comparing
 * and selective merging. Clone and Update both start from fresh defaults and then overwrite every
 * field, so neither returns or changes this instance. Font and brush merging is delegated to their
 * own Update methods with separate sub-flags, while alignment is copied whole.
 */
using System;
using System.Drawing;
using System.Drawing.Design;

namespace SymeLor.GeoMarketing.Shared
{
    [Serializable]
    public class CellFormat
    {
        public FontDescription font;
        public BrushDescription brush;
        public ContentAlignment alignment;

        public CellFormat(FontDescription font, BrushDescription brush, ContentAlignment alignment)
        {
            this.font = font;
            this.brush = brush;
            this.alignment = alignment;
        }

        /// <summary>
        /// Applies this format's font and brush onto new defaults with every update flag set, so
        /// the copy takes all its values from this instance.
        /// </summary>
        public CellFormat Clone()
        {
            FontDescription tmp_font = FontDescription.CreateDefault();
            tmp_font = tmp_font.Update(font, FontDescription.UpdateFlags.All);

            BrushDescription tmp_brush = BrushDescription.CreateDefault();
            tmp_brush = tmp_brush.Update(brush, BrushDescription.UpdateFlags.All);

            return new CellFormat(tmp_font, tmp_brush, alignment);
       }

        public bool IsEqual(CellFormat format)
        {
            // format must not be null; font and brush are compared through their Equals overrides.
            if (format.font.Equals(font) && format.brush.Equals(brush) && format.alignment.Equals(alignment))
                return true;
            return false;
        }

        [Flags]
        [Serializable]
        public enum UpdateFlags
        {
            None = 0,
            Brush = 1,
            Font = 2,
            Alignment = 4,
            All = unchecked((int)0xffffffff)
        }

        /// <summary>
        /// Each flag takes its group from templateFormat, and a clear flag keeps this format's
        /// value; sub-flags are ignored for a group whose flag is clear. Example: flags Font with
        /// fontFlags All merge templateFormat's font over this font, and keep this brush and
        /// alignment.
        /// </summary>
        public CellFormat Update(CellFormat templateFormat, UpdateFlags flags, FontDescription.UpdateFlags fontFlags,
            BrushDescription.UpdateFlags brushFlags)
        {
            CellFormat targetFormat = 
                new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleCenter);

            if ((flags & UpdateFlags.Brush) != 0)
            {
                targetFormat.brush = brush.Update(templateFormat.brush, brushFlags);
            }
            else
            {
                targetFormat.brush = brush;
            }

            if ((flags & UpdateFlags.Font) != 0)
            {
                targetFormat.font = font.Update(templateFormat.font, fontFlags);
            }
            else
            {
                targetFormat.font = font;
            }

            if ((flags & UpdateFlags.Alignment) != 0)
            {
                targetFormat.alignment = templateFormat.alignment;
            }
            else
            {
                targetFormat.alignment = alignment;
            }
            return targetFormat;        
        }
    }
}
