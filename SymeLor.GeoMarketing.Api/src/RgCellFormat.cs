/*
 * Converts table formats between the backend shared CellFormat and TOCFormat, which size fonts and
 * pens in layout units, and API objects that use points for font sizes and millimetres for pen
 * widths. RgCellFormat holds a cell's six border pens, background, font and alignment, with arrays
 * and flags that mark which parts are valid. It offers a copy constructor, DeepClone, a loose
 * Equals and a strict MembersEqual. RgTocFormat builds its line pens and two sets of
 * RgTocCellFormat entries from a TOCFormat, converting units on the way in. GetTOCFormat converts
 * them back.
 */
using System;
using System.Drawing;
namespace SymeLor.GeoMarketing.Api
{
	#region RgCellFormat
	/// <summary>
	/// Description of a table cell format.
	/// </summary>
	[Serializable]
	public class RgCellFormat
	{
		#region Fields

		///<summary>The top cell border.</summary>
		public RgPen TopBorder;
		///<summary>The bottom cell border.</summary>
		public RgPen BottomBorder;
		///<summary>The left cell border.</summary>
		public RgPen LeftBorder;
		///<summary>The right cell border.</summary>
		public RgPen RightBorder;
		///<summary>The row separator borders.</summary>
		public RgPen RowBorder;
		///<summary>The column separator borders.</summary>
		public RgPen ColumnBorder;
		///<summary>Cell background area.</summary>
		public RgBrush Background;
		///<summary>Text font.</summary>
		public RgFont Font;
		///<summary>Text alignment.</summary>
		public ContentAlignment Alignment;
		///<summary>Border pens validity info.</summary>
		public bool[] PensValid = new bool[6] {true,true,true,true,true,true};
		///<summary>Border pens validity info.</summary>
		public bool[] PensSet = new bool[6] { true, true, true, true, true, true };
		///<summary>Format components validity info.</summary>
		public SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags FormatValid = unchecked((SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags)(-1));

		#endregion

		#region Constructors


		///<summary>Copy Constructor</summary>
		public RgCellFormat(RgCellFormat format)
		{
			// Each border, the background and the font get a new wrapper object built from the
			// source's member, so replacing a member on the copy leaves the source unchanged.
			TopBorder = new RgPen(format.TopBorder);
			BottomBorder = new RgPen(format.BottomBorder);
			LeftBorder = new RgPen(format.LeftBorder);
			RightBorder = new RgPen(format.RightBorder);
			RowBorder = new RgPen(format.RowBorder);
			ColumnBorder = new RgPen(format.ColumnBorder);
			Background = new RgBrush(format.Background);
			Font = new RgFont(format.Font);
			Alignment = format.Alignment;
			// PensValid and PensSet are copied into new arrays, so the copy and the source do not
			// share validity state.
			PensValid = format.PensValid == null ? null : (bool[])format.PensValid.Clone();
			PensSet = format.PensSet == null ? null : (bool[])format.PensSet.Clone();
			FormatValid = format.FormatValid;
		}

		/// <summary>
		/// The pens array is read by position: 0 row, 1 column, 2 top, 3 bottom, 4 left, 5 right.
		/// It must therefore hold at least six entries. PensSet is not taken from the arguments and
		/// keeps its all-true initializer.
		/// </summary>
		internal RgCellFormat(SymeLor.GeoMarketing.Shared.CellFormat cf, SymeLor.GeoMarketing.Shared.PenDescription[] pens, bool[] pensValid, SymeLor.GeoMarketing.Shared.CellFormat.UpdateFlags FormatValid)
		{
			this.Alignment = cf.alignment;
			this.Background = new RgBrush(cf.brush);
			this.Font = new RgFont(cf.font);
			// The backend stores the font size in layout units; the API exposes it in points.
			this.Font.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToPoint((double)(this.Font.Size));

			this.RowBorder = new RgPen(pens[0]);
			// Border widths arrive in layout units and are exposed in millimetres. Each of the six
			// pens gets the same conversion.
			this.RowBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.RowBorder.Size));
			this.ColumnBorder = new RgPen(pens[1]);
			this.ColumnBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.ColumnBorder.Size));
			this.TopBorder = new RgPen(pens[2]);
			this.TopBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.TopBorder.Size));
			this.BottomBorder = new RgPen(pens[3]);
			this.BottomBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.BottomBorder.Size));
			this.LeftBorder = new RgPen(pens[4]);
			this.LeftBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.LeftBorder.Size));
			this.RightBorder = new RgPen(pens[5]);
			this.RightBorder.Size = (float)SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)(this.RightBorder.Size));
			// The caller's pensValid array is stored by reference, not copied, so later changes to
			// either side are seen by both.
			this.PensValid = pensValid;
			this.FormatValid = FormatValid;
		}

		///<summary>Default constructor</summary>
		public RgCellFormat()
		{
		}

		#endregion

		#region Methods

		///<summary>Creates a set of defaults.</summary>
		public static RgCellFormat CreateDefault()
		{
			// The default constructor leaves every border, Background and Font null. Equals,
			// GetHashCode, DeepClone and MembersEqual dereference all of them, so an instance must
			// have them set, as this method does. PensValid, PensSet and FormatValid keep their
			// field initializers: six trues each and every flag bit set.
			RgCellFormat format = new RgCellFormat();
			format.TopBorder = new RgPen(Color.Gray);
			format.BottomBorder = new RgPen(Color.Gray);
			format.RightBorder = new RgPen(Color.Gray);
			format.LeftBorder = new RgPen(Color.Gray);
			format.RowBorder = new RgPen(Color.Gray);
			format.ColumnBorder = new RgPen(Color.Gray);
			format.Background = new RgBrush(Color.FromArgb(240, 240, 255));
			format.Font = new RgFont(new Font("Arial Unicode MS", 8f), Color.DarkGray, Color.Transparent);
			format.Alignment = ContentAlignment.MiddleLeft;

			return format;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Clone copies the validity arrays into new arrays, as the copy constructor does.
			return new RgCellFormat(this);
		}

		/// <summary>
		/// Performs a deep clone (reference members are cloned as well).
		/// </summary>
		/// <returns></returns>
		public RgCellFormat DeepClone()
		{
			// Each reference member is replaced by its own DeepClone, so the result shares no pen,
			// brush or font object with this instance.
			RgCellFormat result = new RgCellFormat();

			result.TopBorder = this.TopBorder.DeepClone();
			result.BottomBorder = this.BottomBorder.DeepClone();
			result.LeftBorder = this.LeftBorder.DeepClone();
			result.RightBorder = this.RightBorder.DeepClone();
			result.RowBorder = this.RowBorder.DeepClone();
			result.ColumnBorder = this.ColumnBorder.DeepClone();
			result.Background = this.Background.DeepClone();
			result.Font = this.Font.DeepClone();
			result.Alignment = this.Alignment;
			result.FormatValid = this.FormatValid;

			// When PensValid or PensSet is null here, the result keeps the six-true array from its
			// field initializer rather than null.
			if (PensValid != null)
			{
				result.PensValid = new bool[PensValid.Length];

				for (int i = 0; i < PensValid.Length; i++)
				{
					result.PensValid[i] = PensValid[i];
				}

			}
			if (PensSet != null)
			{
				result.PensSet = new bool[PensSet.Length];

				for (int i = 0; i < PensSet.Length; i++)
				{
					result.PensSet[i] = PensSet[i];
				}

			}

			return result;
		}

		#endregion

		#region object Members

		/// <summary>
		/// Compare this object with an other for equality.
		/// </summary>
		/// <param name="obj">The other object to compare to.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Only alignment, background, font and the six borders are compared. PensValid,
			// PensSet and FormatValid are ignored, so two formats that differ only in validity
			// data count as equal. A null or non-RgCellFormat argument falls through to false.
			if (obj is RgCellFormat)
			{
				RgCellFormat rcf = (RgCellFormat)obj;

				if (rcf.Alignment == this.Alignment
					&& rcf.Background.Equals(this.Background)
					&& rcf.BottomBorder.Equals(this.BottomBorder)
					&& rcf.ColumnBorder.Equals(this.ColumnBorder)
					&& rcf.Font.Equals(this.Font)
					&& rcf.LeftBorder.Equals(this.LeftBorder)
					&& rcf.RightBorder.Equals(this.RightBorder)
					&& rcf.RowBorder.Equals(this.RowBorder)
					&& rcf.TopBorder.Equals(this.TopBorder)
					)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// The hash combines exactly the members Equals compares, so equal formats give equal
			// hash codes. Validity data does not affect it.
			return this.TopBorder.GetHashCode()
				^ this.BottomBorder.GetHashCode()
				^ this.LeftBorder.GetHashCode()
				^ this.RightBorder.GetHashCode()
				^ this.RowBorder.GetHashCode()
				^ this.ColumnBorder.GetHashCode()
				^ this.Background.GetHashCode()
				^ this.Font.GetHashCode()
				^ this.Alignment.GetHashCode();
		}

		/// <summary>
		/// Compar this object with an other by comparing all the members.
		/// </summary>
		/// <param name="other">The instance to compare to.</param>
		/// <param name="checkPensSet">if true also check PensSet</param>
		/// <returns></returns>
		public bool MembersEqual(RgCellFormat other, bool checkPensSet)
		{
			// The members are compared through their own MembersEqual rather than Equals. This is
			// the strict comparison that also includes FormatValid and the validity arrays. A null
			// other throws on the first line.
			if (!this.TopBorder.MembersEqual(other.TopBorder)) return false;
			if (!this.BottomBorder.MembersEqual(other.BottomBorder)) return false;
			if (!this.LeftBorder.MembersEqual(other.LeftBorder)) return false;
			if (!this.RightBorder.MembersEqual(other.RightBorder)) return false;
			if (!this.RowBorder.MembersEqual(other.RowBorder)) return false;
			if (!this.ColumnBorder.MembersEqual(other.ColumnBorder)) return false;
			if (!this.Background.MembersEqual(other.Background)) return false;
			if (!this.Font.MembersEqual(other.Font)) return false;
			if (this.Alignment != other.Alignment) return false;
			if (this.FormatValid != other.FormatValid) return false;

			// A null array matches only another null array. For example, a six-entry PensValid
			// against a five-entry one returns false at the length check before any element is
			// read.
			if (this.PensValid != null && other.PensValid == null) return false;
			if (this.PensValid == null && other.PensValid != null) return false;
			if (this.PensValid != null && other.PensValid != null)
			{
				if (this.PensValid.Length != other.PensValid.Length) return false;
				for (int i = 0; i < this.PensValid.Length; i++)
				{
					if (this.PensValid[i] != other.PensValid[i]) return false;
				}
			}
			// PensSet takes part only when the caller asks for it, so callers can compare formats
			// whose set-state differs.
			if (checkPensSet)
			{
				if (this.PensSet != null && other.PensSet == null) return false;
				if (this.PensSet == null && other.PensSet != null) return false;
				if (this.PensSet != null && other.PensSet != null)
				{
					if (this.PensSet.Length != other.PensSet.Length) return false;
					for (int i = 0; i < this.PensSet.Length; i++)
					{
						if (this.PensSet[i] != other.PensSet[i]) return false;
					}
				}
			}

			return true;
		}

		#endregion
	}
	#endregion

	#region RgTocCellFormat
	///<summary>Subset of RgCellFormat used for TOC tables.</summary>
	public class RgTocCellFormat
	{
		#region Fields
		private RgFont _font;
		private RgBrush _brush;
		/// <summary>
		/// The default constructor assigns MiddleCenter again, so both paths start centred.
		/// </summary>
		private ContentAlignment _alignment = ContentAlignment.MiddleCenter;
		#endregion

		#region Constructors
		///<summary>Default constructor.</summary>
		public RgTocCellFormat()
		{
			_font = new RgFont();
			_brush = new RgBrush();
			_alignment = ContentAlignment.MiddleCenter;
		}

		///<summary>Constructor initializing the parameters.</summary>
		public RgTocCellFormat(RgFont font, RgBrush brush, ContentAlignment alignment)
		{
			// Clones of the font and brush are stored rather than the passed objects. The property
			// setters below, by contrast, store the given reference as is.
			_font = (RgFont)font.Clone();
			_brush = (RgBrush)brush.Clone();
			_alignment = alignment;
		}
		#endregion

		#region Properties
		///<summary>Text font.</summary>
		public RgFont Font
		{
			get { return _font; }
			set { _font = value; }
		}

		///<summary>Text brush.</summary>
		public RgBrush Brush
		{
			get { return _brush; }
			set { _brush = value; }
		}

		///<summary>Text alignment</summary>
		public ContentAlignment Alignment
		{
			get { return _alignment; }
			set { _alignment = value; }
		}
		#endregion

		internal RgTocCellFormat(SymeLor.GeoMarketing.Shared.CellFormat cf)
		{
			// No unit conversion happens here. RgTocFormat converts the font size from layout
			// units to points after calling this constructor.
			_font = new RgFont(cf.font);
			_brush = new RgBrush(cf.brush);
			_alignment = cf.alignment;
		}
	}
	#endregion

	#region RgTocFormat
	///<summary>Mirrors SymeLor.GeoMarketing.Shared.TOCFormat</summary>
	public class RgTocFormat
	{
		#region Fields
		/// <summary>
		/// These fixed counts drive every loop in this class. The TOCFormat passed in must supply
		/// at least this many line pens and level formats, or indexing throws.
		/// </summary>
		const int LINE_FORMAT_COUNT = (6);
		const int CELL_FORMAT_COUNT = (5);

		private RgPen[] _lineFormats;
		private RgTocCellFormat[] _contentFormats;
		private RgTocCellFormat[] _pageNoFormats;
		private bool _autoNumerate = true;
		private RgBrush _background;
		private float[] _columnWidths;

		#endregion

		#region Propeties

		///<summary>Line formats.  There are 6 lines: top, row delimiters, bottom, left, each column delimiter, right.</summary>
		public RgPen[] LineFormats
		{
			get { return _lineFormats; }
			// The setters store a shallow copy of the array: later resizing or replacing slots in
			// the caller's array has no effect, but the element objects are shared. The getters
			// return the live array, so edits through it change this format.
			set { _lineFormats = (RgPen[])value.Clone(); }
		}

		///<summary>Table cell formats for the Contents column.</summary>
		public RgTocCellFormat[] ContentFormats
		{
			get { return _contentFormats; }
			set { _contentFormats = (RgTocCellFormat[])value.Clone(); }
		}

		///<summary>Table cell formats for the Page column.</summary>
		public RgTocCellFormat[] PageNoFormats
		{
			get { return _pageNoFormats; }
			set { _pageNoFormats = (RgTocCellFormat[])value.Clone(); }
		}

		///<summary>Whether to automatically number entries.</summary>
		public bool AutoNumerate
		{
			get { return _autoNumerate; }
			set { _autoNumerate = value; }
		}

		///<summary>The background brush for the table area.</summary>
		public RgBrush Background
		{
			get { return _background; }
			set { _background = (RgBrush)value.Clone(); }
		}
		#endregion

		/// <summary>
		/// Pen widths become millimetres and font sizes become points, the same conversions
		/// RgCellFormat applies. GetTOCFormat reverses them.
		/// </summary>
		internal RgTocFormat(SymeLor.GeoMarketing.Shared.TOCFormat tf)
		{
			_lineFormats = new RgPen[LINE_FORMAT_COUNT];
			for (int i = 0; i < LINE_FORMAT_COUNT; i++)
			{
				_lineFormats[i] = new RgPen(tf.LineFormats[i]);
				_lineFormats[i].Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToMm((double)_lineFormats[i].Size));
			}

			_contentFormats = new RgTocCellFormat[CELL_FORMAT_COUNT];
			for (int i = 0; i < CELL_FORMAT_COUNT; i++)
			{
				_contentFormats[i] = new RgTocCellFormat(tf.ContentLevelFormats[i]);
				_contentFormats[i].Font.Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToPoint((double)_contentFormats[i].Font.Size));
			}

			_pageNoFormats = new RgTocCellFormat[CELL_FORMAT_COUNT];
			for (int i = 0; i < CELL_FORMAT_COUNT; i++)
			{
				_pageNoFormats[i] = new RgTocCellFormat(tf.PageLevelFormats[i]);
				_pageNoFormats[i].Font.Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.LayoutUnitsToPoint((double)_pageNoFormats[i].Font.Size));
			}

			_autoNumerate = tf.AutoNumerate;
			_background = new RgBrush(tf.Background);
			// Column widths have no public property. They are only carried through so GetTOCFormat
			// can hand them back.
			_columnWidths = (float[])tf.ColumnWidths.Clone();
		}

		/// <summary>
		/// Builds a fresh backend TOCFormat from the current API state. Font sizes go back from
		/// points to layout units and pen widths from millimetres to layout units, inverting the
		/// constructor. A value read in and written back unchanged therefore returns to its
		/// original size, up to float rounding.
		/// </summary>
		internal SymeLor.GeoMarketing.Shared.TOCFormat GetTOCFormat()
		{
			SymeLor.GeoMarketing.Shared.CellFormat[] bcf = new SymeLor.GeoMarketing.Shared.CellFormat[CELL_FORMAT_COUNT];
			for (int i = 0; i < CELL_FORMAT_COUNT; i++)
			{
				bcf[i] = new SymeLor.GeoMarketing.Shared.CellFormat(_contentFormats[i].Font.InternalFont, _contentFormats[i].Brush.InternalBrush, _contentFormats[i].Alignment);
				bcf[i].font.Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.PointToLayoutUnits((double)(bcf[i].font.Size)));
			}

			SymeLor.GeoMarketing.Shared.CellFormat[] pcf = new SymeLor.GeoMarketing.Shared.CellFormat[CELL_FORMAT_COUNT];
			for (int i = 0; i < CELL_FORMAT_COUNT; i++)
			{
				pcf[i] = new SymeLor.GeoMarketing.Shared.CellFormat(_pageNoFormats[i].Font.InternalFont, _pageNoFormats[i].Brush.InternalBrush, _pageNoFormats[i].Alignment);
				pcf[i].font.Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.PointToLayoutUnits((double)(pcf[i].font.Size)));
			}

			SymeLor.GeoMarketing.Shared.PenDescription[] linePens = new SymeLor.GeoMarketing.Shared.PenDescription[LINE_FORMAT_COUNT];
			for (int i = 0; i < LINE_FORMAT_COUNT; i++)
			{
				// The pen is taken from InternalPen and its width converted in place before it
				// goes into the result array.
				linePens[i] = _lineFormats[i].InternalPen;
				linePens[i].Size = (float)(SymeLor.GeoMarketing.Shared.UnitConverter.MmToLayoutUnits((double)linePens[i].Size));
			}

			// The widths are cloned again so the returned TOCFormat and this object do not share
			// one array.
			return new SymeLor.GeoMarketing.Shared.TOCFormat(bcf, pcf, linePens, this._autoNumerate, this._background.InternalBrush, (float[])this._columnWidths.Clone());
		}


	}
	#endregion
}
