using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class ColorContainer
    {
        public string Name;
        public Color MyColor;

        public ColorContainer(string aName, Color aColor)
        {
            Name = aName;
            MyColor = aColor;
        }
    }

    /// <summary>
    /// The ColorCombinationPalette class is a container class
    /// that holds RgColorRamp and RgColorCombination objects.
    /// The instances of this class can be used in different 
    /// places. For example to display color swatches in various
    /// controls.
    /// </summary>
    public class ColorCombinationPalette
    {
        ArrayList _palette;
        private static int _defCountForColorRampDisplay = 20;
        /// <summary>
        /// Raised when the content of the palette changes.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="palette">An <bold>ArrayList</bold> that contains
        /// <bold>RgColorCombination</bold> or <bold>RgColorRamp</bold> instances.</param>
        public ColorCombinationPalette(ArrayList palette)
        {
            SetContent(palette);
        }

        /// <summary>
        /// Replaces the content of the palette with copies of the given
        /// <bold>RgColorCombination</bold> and <bold>RgColorRamp</bold> instances.
        /// </summary>
        public void SetContent(ArrayList palette)
        {
            // A new list is built rather than cleared, so an index taken before this call refers
            // to the old content; a null palette throws before anything changes.
            _palette = new ArrayList();

            for (int i = 0; i < palette.Count; i++)
            {
                if (palette[i] is RgColorRamp)
                {
                    // Each entry is stored as a copy, so later edits to the caller's objects do
                    // not change the palette; entries of any other type are silently dropped.
                    _palette.Add(((RgColorRamp)palette[i]).CreateCopy());
                }
                else if (palette[i] is RgColorCombination)
                {
                    _palette.Add(((RgColorCombination)palette[i]).CreateCopy());
                }
            }
            // Fires even when the new content equals the old or is empty.
            this.raise_Changed();
        }

        public int Count
        {
            get { return _palette.Count; }
        }
        public object this[int index]
        {
            get { return _palette[index]; }
        }

        /// <summary>
        /// Returns the index of the new entry; any type other than a ramp or a combination throws
        /// and leaves the palette unchanged.
        /// </summary>
        public int Add(object colorCombi)
        {
            if ((colorCombi is RgColorRamp) || (colorCombi is RgColorCombination))
            {
                // Unlike SetContent, the instance itself is stored, not a copy, so the caller
                // still shares it with the palette.
                int retVal = _palette.Add(colorCombi);
                this.raise_Changed();
                return retVal;
            }
            else
                throw new Exception("Invalid type");
        }

        /// <summary>
        /// Static, so a change applies to every palette in the process.
        /// </summary>
        public static int DefaultCountForColorRampDisplay
        {
            get
            {
                return _defCountForColorRampDisplay;
            }
            set
            {
                _defCountForColorRampDisplay = value;
            }
        }

        // gets the colors of the first color ramp of the given type from the
        // palette of the PaletteManager; falls back to a default ramp
        public static Color[] GetDefaultColorRampColors(int count, ColorRampType rampType)
        {
            ColorCombinationPalette palette = PaletteManager.GetManager().ColorCombinationPalette;
            for (int i = 0; i < palette.Count; i++)
            {
                RgColorRamp colorRamp = palette[i] as RgColorRamp;
                        
                // Only the first ramp of the requested type is used; later ramps of the same type
                // are never reached.
                if (colorRamp != null && colorRamp.ColorRampType == rampType)
                {
                    return colorRamp.GetColors(count, false);
                }
            }
            RgColorRamp defColorRamp = new RgColorRamp();
            defColorRamp.ColorRampType = rampType;
            defColorRamp.Colors = new Color[3] { 
                Color.DarkGreen,
                Color.Yellow,
                Color.Red };
            return defColorRamp.GetColors(count, false);
        }
        private void raise_Changed()
        {
            if (Changed != null)
            {
                // Passes null instead of EventArgs.Empty, so handlers must not read the event
                // arguments.
                Changed(this, null);
            }
        }
    }
}
