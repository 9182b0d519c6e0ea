using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class is a data container for values in a column.
    /// It wraps a value together with its
    /// a. RgSymbol
    /// b. RgBrush
    /// c. RgPen
    /// d. size
    /// and also stores some optional attributes that can be used further for rendering.
    /// </summary>
    internal class CharacteristicWrapper
    {
        /// <summary>
        /// Null symbol, brush and pen are replaced by fresh defaults, so readers of these fields
        /// never see null. A NaN size becomes 0. The position argument is not stored.
        /// </summary>
        public CharacteristicWrapper(object val, RgBrush brush, RgSymbol symbol, RgPen pen, float size, string position)
        {
            Symbol = symbol;
            if (Symbol == null)
                Symbol = new RgSymbol();
            Brush = brush;
            if (Brush == null)
                Brush = new RgBrush();
            Pen = pen;
            if (Pen == null)
                Pen = new RgPen();
            Size = size;
            if (Single.IsNaN(Size))
                Size = 0f;
            Value = val;
            Frequency = 0;
            IsVisible = true;
        }

        /// <summary>
        /// Same defaults as the other constructor, except frequency and visibility come from the
        /// caller instead of 0 and true.
        /// </summary>
        public CharacteristicWrapper(object val, RgBrush brush, RgSymbol symbol, RgPen pen, float size, string position, int frequency, bool visibility)
        {
            Symbol = symbol;
            if (Symbol == null)
                Symbol = new RgSymbol();
            Brush = brush;
            if (Brush == null)
                Brush = new RgBrush();
            Pen = pen;
            if (Pen == null)
                Pen = new RgPen();
            Size = size;
            if (Single.IsNaN(Size))
                Size = 0f;
            Value = val;
            Frequency = frequency;
            IsVisible = visibility;
        }

        public RgSymbol Symbol;
        public RgBrush Brush;
        public RgPen Pen;
        public float Size;
        public object Value;
        public int Frequency;
        public bool IsVisible;
    }
}
