using SymeLor.GeoMarketing.Api;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Entry in the font effect combo box.
    /// </summary>
    internal class FontEffectComboEntry
    {
        /// <summary>
        /// Set only in the constructor; an entry always stands for one effect.
        /// </summary>
        private RegioFontEffect _effect;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="effect">Font effect.</param>
        public FontEffectComboEntry(RegioFontEffect effect)
        {
            _effect = effect;
        }

        /// <summary>
        /// The font effect this entry represents.
        /// </summary>
        public RegioFontEffect Effect
        {
            get { return _effect; }
        }

        /// <summary>
        /// Draws the combo entry by using the specified font effect
        /// to the specified graphics surface.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        /// <param name="rectangle">Drawing area.</param>
        /// <param name="foreColor">Foreground color.</param>
        /// <param name="backColor">Background color.</param>
        public void DrawTo(Graphics graphics, Rectangle rectangle, Color foreColor, Color backColor)
        {
            // A new font based on the menu font is built on each call, so the preview is drawn at
            // menu size with this entry's effect and colors.
            RgFont font = new RgFont(SystemFonts.MenuFont);
            font.Effect = _effect;
            font.ForeColor = foreColor;
            font.BackColor = backColor;
            // Clip to the entry's rectangle so the effect's outline or box cannot draw over
            // neighbouring entries. Any clip the caller had set is replaced here and is not
            // restored afterwards.
            graphics.SetClip(rectangle);
            font.DrawTo(graphics, Text, PreviewBackground.None, ContentAlignment.MiddleLeft);
            graphics.ResetClip();
        }

        private string Text
        {
            get
            {
                switch (_effect)
                {
                    case RegioFontEffect.None:
                        return GuiStrings.FontEffect_None;
                    case RegioFontEffect.Rectangle:
                        return GuiStrings.FontEffect_Rectangle;
                    case RegioFontEffect.Contour:
                        return GuiStrings.FontEffect_Contour;

                    // Any effect value not listed above is labelled as "none", so every entry
                    // always gets a name.
                    default:
                        return GuiStrings.FontEffect_None;
                }
            }
        }
    }
}
