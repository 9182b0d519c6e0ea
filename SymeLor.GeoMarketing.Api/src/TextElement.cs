/*
 * Passes text properties straight to the backend text element. The heading level is converted
 * between the API enum and the backend enum through ApiTools, both when read and when written.
 * When the layout changes size, the base class moves and scales the rectangle, and then the font
 * size is scaled by the same factor, so the text keeps its size relative to the box.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS Text
    public class TextElement : LayoutElement
    {
        public TextElementCategory HeadingLevel
        {
            // Each read and each write converts the value through ApiTools, so the API and backend
            // enums never mix.
            get { return ApiTools.ToApiTextElementCategory((InternalLayoutElement as ITextElement).HeadingLevel); }
            set { (InternalLayoutElement as ITextElement).HeadingLevel = ApiTools.ToBackendTextElementCategory(value); }
        }

        public string Text
        {
            set { (InternalLayoutElement as ITextElement).Text = value; }
            get { return (InternalLayoutElement as ITextElement).Text; }
        }
        public ContentAlignment Alignment
        {
            set { (InternalLayoutElement as ITextElement).Alignment = value; }
            get { return (InternalLayoutElement as ITextElement).Alignment; }
        }

        public bool AutoWrap
        {
            set { (InternalLayoutElement as ITextElement).AutoWrap = value; }
            get { return (InternalLayoutElement as ITextElement).AutoWrap; }
        }

        public void OptimizeSize(ContentAlignment changeableEdge)
        {
            (InternalLayoutElement as ITextElement).OptimizeSize(changeableEdge);
        }


        #region CONSTRUCTORS
        internal TextElement(ITextElement ite, ProjectResource resource)
            : base(ite, resource)
        {
            InitType(RgLayoutElementType.Text); 
        }
        #endregion

        internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
        {
            // do base: rearrange rectangle
            base.ReArrange_LayoutSizeChanged(size, centerOld, centerNew, dScale);

            // resize font
            RgFont rgf = this.Font;
            // The font size is scaled and rounded to a whole number. Math.Round rounds halves to
            // even, so 10 at a scale of 0.85 gives 8.5 and then 8, while 11 at the same scale
            // gives 9.35 and then 9.
            rgf.Size = (float)Math.Round(rgf.Size * dScale);
            // The changed font is written back through the Font setter.
            this.Font = rgf;
            return;
        }
    }
    #endregion
}
