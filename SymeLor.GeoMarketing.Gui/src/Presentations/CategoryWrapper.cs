using System;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// One chosen category (a layer column) of a CategoryControl: its display name, column key,
    /// its styles and its Position, the running index of the column in the list it came from.
    /// </summary>
    internal class CategoryWrapper
    {
        /// <summary>
        /// Null brush, symbol and pen are replaced by fresh defaults, so readers never see null.
        /// </summary>
        public CategoryWrapper(string name, string key, RgBrush brush, RgSymbol symbol, RgPen pen, string position)
        {
            Name = name;
            Key = key;
            Brush = brush != null ? brush : new RgBrush();
            Symbol = symbol != null ? symbol : new RgSymbol();
            Pen = pen != null ? pen : new RgPen();
            Position = position;
        }

        public string Name;
        public string Key;
        public RgBrush Brush;
        public RgSymbol Symbol;
        public RgPen Pen;
        public string Position;
    }
}
