#region Using Directives

using System;
using System.Web;

using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// This class represents a renderer range.
    /// </summary>
    [Serializable]
    public class Range : ICloneable
    {
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Range()
        {
            // Init symbol members.
            _Symbol.Size                = 3;
            // Applied to the symbol created by the field initializer, before any Symbol assignment
            // can replace it.
            _Symbol.UsesOriginalColor   = false;
        }


        /// <summary>
        /// Constructor. Creates a new instance with the given ranges.
        /// </summary>
        /// <param name="LowValue">Lower bound of a renderer range</param>
        /// <param name="HighValue">Upper bound</param>
        public Range(decimal LowValue, decimal HighValue)
        {
            _Low    = LowValue;
            _High   = HighValue;

            // Init symbol members.
            _Symbol.Size                = 3;
            _Symbol.UsesOriginalColor   = false;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Lower bound.
        /// </summary>
        public decimal LowValue
        {
            get { return _Low; }
            set { _Low = value; }
        }


        /// <summary>
        /// Upper bound.
        /// </summary>
        public decimal HighValue
        {
            get { return _High; }
            set { _High = value; }
        }

    
        /// <summary>
        /// Brush object of a range.
        /// </summary>
        public RgBrush Brush
        {
            get { return _Brush; }
            // Unlike Pen and Symbol, the brush is stored by reference, so the caller and this
            // range share one brush object.
            set { _Brush = value; }
        }


        /// <summary>
        /// Pen object of a range.
        /// </summary>
        public RgPen Pen
        {
            get { return _Pen; }
            // The setter stores a clone, so later edits to the caller's pen don't reach this
            // range; a null value throws here.
            set { _Pen = (RgPen) value.Clone(); }
        }


        /// <summary>
        /// Symbol of a range.
        /// </summary>
        public RgSymbol Symbol
        {
            get { return _Symbol; }
            // The symbol is stored as a clone, so the caller's symbol stays independent; assigning
            // it replaces the defaults (size 3, original color off) set by the constructors.
            set { _Symbol = (RgSymbol) value.Clone(); }
        }


        /// <summary>
        /// Size of a point symbol.
        /// </summary>
        public float Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        
        /// <summary>
        /// Implementation of ICloneable.
        /// </summary>
        /// <returns>Clone</returns>
        public object Clone()
        {
            // Clone copies the bounds, styling and size into a new range whose brush, pen and
            // symbol are independent of this one.
            Range     b = new Range(_Low, _High);
            b.Brush   = (RgBrush)  _Brush.Clone();
            // The Pen and Symbol setters clone again, so each of these makes two copies; the
            // result is still independent of this range.
            b.Pen     = (RgPen)    _Pen.Clone();
            b.Symbol  = (RgSymbol) _Symbol.Clone();
            
            b.Size    = _Size;
            
            return b;
        }

        /// <summary>
        /// Creates a deep copy of this range, including deep copies
        /// of its brush, pen and symbol.
        /// </summary>
        /// <returns>Deep copy of this range</returns>
        public Range DeepClone() {
          Range     b = new Range(_Low, _High);
          b.Brush   = _Brush.DeepClone();
          b.Pen     = _Pen.DeepClone();
          b.Symbol  = _Symbol.DeepClone();
          b.Size    = _Size;
          return b;
        }

        /// <summary>
        /// Compares the current member values with those of another range,
        /// checking brush, pen and symbol member by member.
        /// </summary>
        public bool MembersEqual(Range r) {
          // Every member must match, in this order; a null argument or a null brush, pen or symbol
          // on either side throws.
          if (this.LowValue != r.LowValue)
            return false;

          if (this.HighValue != r.HighValue)
            return false;

          if (!this.Brush.MembersEqual(r.Brush))
            return false;

          if (!this.Pen.MembersEqual(r.Pen))
            return false;

          if (!this.Symbol.MembersEqual(r.Symbol))
            return false;

          // Exact float comparison: a size of 3 and one of 3.0000001 count as different.
          if (this.Size != r.Size)
            return false;

          return true;
        }

        #endregion


        #region Fields

        private decimal _Low;
        private decimal _High;

        private RgBrush _Brush      = new RgBrush();
        private RgPen _Pen          = new RgPen();
        private RgSymbol _Symbol    = new RgSymbol();

        /// <summary>
        /// The range's own point size, separate from the symbol's Size, although both start at 3.
        /// </summary>
        private float _Size = 3f;

        #endregion

    }
}
