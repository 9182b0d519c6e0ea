/*
 * Holds one font description (family, size, style flags, color and display name) and turns it into
 * either an Infragistics text style or a System.Drawing font. The RgFont constructor copies the
 * settings font field by field. GetStyle maps the System.Drawing style flags onto the Infragistics
 * FontStyle flags and pairs the font with a solid brush in the stored color.
 */
using System.Drawing;
using Infragistics.Documents.Graphics;
using Infragistics.Documents.Report.Text;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Reporting
{
    struct TextFormat
    {
        public string FamilyName;
        public float Size;
        public System.Drawing.FontStyle Style;
        public System.Drawing.Color Color;
        public string Name;
        
        public TextFormat(string familyName, float size, System.Drawing.FontStyle style, System.Drawing.Color color, string name)
        {
            this.FamilyName = familyName;
            this.Size = size;
            this.Style = style;
            this.Color = color;
            this.Name = name;
        }

        public TextFormat(RgFont font, string name)
        {
            this.FamilyName = font.FontFamily;
            this.Size = font.Size;
            this.Style = font.Style;
            this.Color = font.ForeColor;
            this.Name = name;
        }

        public Style GetStyle()
        {
            return new Style(new Infragistics.Documents.Graphics.Font(this.FamilyName, this.Size,
            this.GetFontStyle(this.Style)), new SolidColorBrush(new Infragistics.Documents.Graphics.Color(this.Color)));
        }

        /// <summary>
        /// Each of the four flags is tested and set on its own, so combinations carry over.
        /// Strikeout maps to Strikethrough, and Regular, which has no bits set, yields Normal.
        /// </summary>
        private Infragistics.Documents.Graphics.FontStyle GetFontStyle(System.Drawing.FontStyle Style)
        {
            Infragistics.Documents.Graphics.FontStyle result = Infragistics.Documents.Graphics.FontStyle.Normal;

            if ((Style & System.Drawing.FontStyle.Bold) != 0)
                result |= Infragistics.Documents.Graphics.FontStyle.Bold;
            if ((Style & System.Drawing.FontStyle.Italic) != 0)
                result |= Infragistics.Documents.Graphics.FontStyle.Italic;
            if ((Style & System.Drawing.FontStyle.Strikeout) != 0)
                result |= Infragistics.Documents.Graphics.FontStyle.Strikethrough;
            if ((Style & System.Drawing.FontStyle.Underline) != 0)
                result |= Infragistics.Documents.Graphics.FontStyle.Underline;
            return result;
        }
        
        /// <summary>
        /// Returns the display name, so a TextFormat shows its label wherever it is turned into
        /// text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Passes the System.Drawing style flags directly, without the mapping, and returns a new
        /// Font that the caller owns and is responsible for disposing.
        /// </summary>
        internal System.Drawing.Font GetFont()
        {
            return new System.Drawing.Font(this.FamilyName, this.Size, this.Style);
        }
    }
}
