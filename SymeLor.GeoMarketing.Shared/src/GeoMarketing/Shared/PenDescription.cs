/*
 * Describes how lines are stroked. A PenDescription combines an outer size with its bounds,
 * arrowheads at both ends, a position relative to polygons, and three PenPartDescription layers,
 * each with its own colors, dash style and width as a percentage of the total. The Parts setter
 * accepts only null or three elements, and CreateDefault, CreateInvisible and Update each build
 * three. Update merges a new pen into the current one by flag groups, NormalizeSize rescales
 * widths so the widest visible part becomes 100 percent, and MainColor and IsInvisible summarise
 * the parts. Copies of a PenDescription share the parts array until Clone gives one its own.
 */
using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// One layer of a pen. MainColor and NormalizeSize treat a part as visible only when its
	/// Foreground alpha is nonzero, while IsInvisible also looks at Background.
	/// </summary>
	[Serializable]
	public struct PenPartDescription
	{
		/// <summary>
		/// The foreground color to be used for rendering
		/// </summary>
		public Color      Foreground;
		/// <summary>
		/// The background color to be used for rendering
		/// </summary>
		public Color      Background;
		/// <summary>
		/// Length of the dashes to use
		/// </summary>
		public RegioDashStyle DashStyle;
		/// <summary>
		/// Width relative to the total width in percent
		/// </summary>
		public float PercentWidth;

		#region routines for easy creation of default objects

		/// <summary>
		/// Creates a PenPartDescription that contains reasonable default values.
		/// </summary>
		/// <returns>Default descriptor as specified.</returns>
		public static PenPartDescription CreateDefault()
		{
			PenPartDescription def = new PenPartDescription();

			def.Foreground  = Color.Black;
			def.Background  = Color.Transparent;
			def.DashStyle   = RegioDashStyle.Solid;
			// 100 percent: the part spans the pen's full width.
			def.PercentWidth= 100;

			return def;
		}

		/// <summary>
		/// Same as CreateDefault except for a transparent foreground, so MainColor and
		/// NormalizeSize skip this part.
		/// </summary>
		public static PenPartDescription CreateInvisible()
		{
			PenPartDescription def = new PenPartDescription();

			def.Foreground  = Color.Transparent;
			def.Background  = Color.Transparent;
			def.DashStyle   = RegioDashStyle.Solid;
			def.PercentWidth= 100;

			return def;
		}

		#endregion
		#region overridden methods to allow using of the "==" operator

		/// <summary>
		/// Compares two PenPartDescription to see if they are the same.
		/// </summary>
		/// <param name="a">first operand</param>
		/// <param name="b">second operand</param>
		/// <returns>true if equal, false otherwise</returns>
		public static bool operator==(PenPartDescription a, PenPartDescription b)
		{
			// Exact comparison, including the float PercentWidth, so 50 and 50.0001 count as
			// different.
			return (   a.Foreground   == b.Foreground
					&& a.Background   == b.Background
					&& a.DashStyle     == b.DashStyle
					&& a.PercentWidth  == b.PercentWidth
				   );
		}

		public static bool operator!=(PenPartDescription a, PenPartDescription b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			return Foreground.GetHashCode() ^ Background.GetHashCode()
				 ^ DashStyle.GetHashCode() ^ PercentWidth.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is PenPartDescription) && (this == (PenPartDescription)obj);
		}

		#endregion
	}

	[Serializable]
	public struct ArrowDescription
	{
		public ArrowStyle   Style;
		public float        Width;
		public float		Length;

		/// <summary>
		/// No arrowhead, with width and length both 1.
		/// </summary>
		public static ArrowDescription CreateDefault()
		{
			ArrowDescription def = new ArrowDescription();

			def.Style = ArrowStyle.None;
			def.Length = def.Width = 1f;

			return def;
		}

		public static bool operator==(ArrowDescription a, ArrowDescription b)
		{
			return  ((a.Style == b.Style)
					&& (a.Width == b.Width)
					&& (a.Length == b.Length)
				   );
		}

		public static bool operator!=(ArrowDescription a, ArrowDescription b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			return Style.GetHashCode() ^ Width.GetHashCode() ^ Length.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is ArrowDescription) && (this == (ArrowDescription)obj);
		}
	}

	[Serializable]
	public struct PenDescription
	{
		public PolygonPenPosition PolygonPosition;
		public ArrowDescription	  StartArrow;
		public ArrowDescription	  EndArrow;
		public SizeFixationType   Fixation;
		public float              Size;
		public float              MinSize;
		public float              MaxSize;
		/// <summary>
		/// A PenDescription created with new PenDescription() has null here until Parts is
		/// assigned. IsInvisible and GetHashCode check for null.
		/// </summary>
		private PenPartDescription[]  _parts;

		#region routines for easy creation of default objects

		/// <summary>
		/// Creates a PenDescription that contains reasonable default values.
		/// </summary>
		/// <returns>Default descriptor as specified.</returns>
		public static PenDescription CreateDefault()
		{
			PenDescription def = new PenDescription();

			// new PenDescription() leaves Parts null, so the factory assigns a fresh three-element
			// array.
			def.Parts = new PenPartDescription[3];
			def.Parts[0] = PenPartDescription.CreateDefault();
			// Only part 0 is visible, so MainColor of the default pen is black.
			def.Parts[1] = PenPartDescription.CreateInvisible();
			def.Parts[2] = PenPartDescription.CreateInvisible();

			def.Size = 0;
			def.MinSize = 0;
			def.MaxSize = float.PositiveInfinity;
			def.PolygonPosition = PolygonPenPosition.OnPolygon;
			def.Fixation = SizeFixationType.Layout;
			def.StartArrow = def.EndArrow = ArrowDescription.CreateDefault();

			return def;
		}

		/// <summary>
		/// Every part has transparent foreground and background, so IsInvisible returns true.
		/// </summary>
		public static PenDescription CreateInvisible()
		{
			PenDescription def = new PenDescription();

			def.Parts = new PenPartDescription[3];
			def.Parts[0] = PenPartDescription.CreateInvisible();
			def.Parts[1] = PenPartDescription.CreateInvisible();
			def.Parts[2] = PenPartDescription.CreateInvisible();

			def.Size = 0;
			def.MinSize = 0;
			def.MaxSize = float.PositiveInfinity;
			def.PolygonPosition = PolygonPenPosition.OnPolygon;
			def.Fixation = SizeFixationType.Layout;
			def.StartArrow = def.EndArrow = ArrowDescription.CreateDefault();

			return def;
		}

		#endregion

		#region utility methods to update parts of the PenDescription

		/// <summary>
		/// Style bundles part widths, dashes and both colors but not OuterSize, so the pen's size
		/// and its bounds stay with the current pen.
		/// </summary>
		[Serializable]
		[Flags]
		public enum UpdateFlags
		{
			None            = 0x00,
			SizePercentages = 0x01,
			OuterSize       = 0x02,
			TotalSize       = SizePercentages | OuterSize,
			StartArrow      = 0x04,
			EndArrow        = 0x08,
			Arrows          = StartArrow | EndArrow,
			DashStyle       = 0x10,
			ForeColor       = 0x20,
			BackColor       = 0x40,
			Color           = ForeColor | BackColor,
			Style           = SizePercentages | DashStyle | Color,

			All             = ~None
		}

		/// <summary>
		/// Starts from a new array holding copies of this pen's three parts, so the result never
		/// shares an array with either input. It then overwrites per-part fields from newPen for
		/// each set flag. This pen's Parts must be non-null, and newPen.Parts must hold three
		/// entries when any per-part flag is set. For example, flags = ForeColor gives newPen's
		/// three foregrounds with this pen's widths, dashes, backgrounds, size and arrows.
		/// </summary>
		public PenDescription Update(PenDescription newPen, UpdateFlags flags)
		{
			PenDescription res = new PenDescription();

			res.Parts = new PenPartDescription[3];
			res.Parts[0] = Parts[0];
			res.Parts[1] = Parts[1];
			res.Parts[2] = Parts[2];

			if ((flags & UpdateFlags.SizePercentages) != 0)
			{
				for (int i = 0; i < 3; ++i)
					res.Parts[i].PercentWidth = newPen.Parts[i].PercentWidth;
			}

			if ((flags & UpdateFlags.OuterSize) != 0)
			{
				res.Size     = newPen.Size;
				res.MinSize  = newPen.MinSize;
				res.MaxSize  = newPen.MaxSize;
				res.Fixation = newPen.Fixation;
			}
			else
			{
				res.Size     = Size;
				res.MinSize  = MinSize;
				res.MaxSize  = MaxSize;
				res.Fixation = Fixation;
			}

			if ((flags & UpdateFlags.ForeColor) != 0)
			{
				for (int i = 0; i < 3; ++i)
					res.Parts[i].Foreground = newPen.Parts[i].Foreground;
			}

			if ((flags & UpdateFlags.BackColor) != 0)
			{
				for (int i = 0; i < 3; ++i)
					res.Parts[i].Background = newPen.Parts[i].Background;
			}

			if ((flags & UpdateFlags.DashStyle) != 0)
			{
				for (int i = 0; i < 3; ++i)
					res.Parts[i].DashStyle = newPen.Parts[i].DashStyle;
				// The DashStyle flag also carries PolygonPosition; no separate flag exists for it.
				res.PolygonPosition = newPen.PolygonPosition;
			}
			else
			{
				res.PolygonPosition = PolygonPosition;
			}

			if ((flags & UpdateFlags.StartArrow) != 0)	res.StartArrow = newPen.StartArrow;
			else res.StartArrow = StartArrow;

			if ((flags & UpdateFlags.EndArrow) != 0)	res.EndArrow = newPen.EndArrow;
			else res.EndArrow = EndArrow;

			return res;
		}

		/// <summary>
		/// Copies the struct and gives the copy its own array. Because the elements are structs,
		/// Array.Clone copies their values, so editing the clone's parts leaves this pen unchanged.
		/// A plain assignment would share _parts instead.
		/// </summary>
		public PenDescription Clone()
		{
			PenDescription pen = this;
			pen._parts = (PenPartDescription[])_parts.Clone();
			return pen;
		}

		#endregion

		#region overridden methods to allow using of the "==" operator

		/// <summary>
		/// Compares two PenDescription to see if they are the same.
		/// </summary>
		/// <param name="a">first operand</param>
		/// <param name="b">second operand</param>
		/// <returns>true if equal, false otherwise</returns>
		public static bool operator==(PenDescription a, PenDescription b)
		{
			// Iterates over a.Parts.Length, so both pens need non-null parts of the same length,
			// which the three-element rule gives.
			for (int i = 0; i < a.Parts.Length; ++i)
				if (a.Parts[i] != b.Parts[i]) return false;

			return (   a.Size            == b.Size
					&& a.MinSize         == b.MinSize
					&& a.MaxSize         == b.MaxSize
					&& a.PolygonPosition == b.PolygonPosition
					&& a.Fixation        == b.Fixation
					&& a.StartArrow      == b.StartArrow
					&& a.EndArrow        == b.EndArrow
				   );
		}

		public static bool operator!=(PenDescription a, PenDescription b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			int res = Size.GetHashCode() ^ MinSize.GetHashCode() ^ MaxSize.GetHashCode()
				    ^ PolygonPosition.GetHashCode() ^ Fixation.GetHashCode()
                    ^ StartArrow.GetHashCode() ^ EndArrow.GetHashCode();
			// Null parts add nothing to the hash, leaving only the scalar fields.
			if (Parts != null) for (int i = 0; i < Parts.Length; ++i) res ^= Parts[i].GetHashCode();
			return res;
		}

		public override bool Equals(object obj)
		{
			return (obj is PenDescription) && (this == (PenDescription)obj);
		}

		#endregion

		/// <summary>
		/// Scans parts from index 2 down to 0 and picks the visible part whose width exceeds that
		/// of the previous visible part by the most. With widths 100, 60 and 20 all visible: part 2
		/// gives 20; part 1 gives 60 − 20 = 40 and wins; part 0 gives 100 − 60 = 40, which does not
		/// beat 40, so part 1's color is returned. Ties go to the higher index. With no visible
		/// part the result is Transparent.
		/// </summary>
		public Color MainColor
		{
			get
			{
				Color  clRes  = Color.Transparent;
				float fMaxPercentDiffInLine = -1;
				float fAlreadyUsedWidth = 0;
				for (int i = _parts.Length - 1; i >= 0; --i)
				{
					Color cl = _parts[i].Foreground;
					if (cl.A != 0)
					{
						float fPercentDiffInLine = _parts[i].PercentWidth - fAlreadyUsedWidth;
						if (fPercentDiffInLine > fMaxPercentDiffInLine)
						{
							clRes = cl;
							fMaxPercentDiffInLine = fPercentDiffInLine;
						}
						fAlreadyUsedWidth = _parts[i].PercentWidth;
					}
				}
				return clRes;
			}
		}

		public PenPartDescription[] Parts
		{
			get { return _parts; }
			set 
			{ 
				// Null is accepted; any other length than three throws, which keeps the fixed
				// indexing in Update and the factories in range.
				if (value != null && value.Length != 3)
					throw new ArgumentException();
				_parts = value; 
			}
		}

		/// <summary>
		/// Rescales so the widest visible part is 100 percent and shrinks the outer sizes to match.
		/// For example, visible widths 50 and 25 with Size 10 become 100 and 50 with Size 5.
		/// Invisible parts are reset to 100. The parts array is changed in place, so any copy of
		/// this pen that shares it sees the new widths.
		/// </summary>
		public void NormalizeSize()
		{
			if (this.Parts == null) return;

			float MaxVisiblePenWidthPercent = 0;
			for (int i = 0; i < this.Parts.Length; i++)
			{
				if (this.Parts[i].Foreground.A == 0) continue;
				if (this.Parts[i].PercentWidth > MaxVisiblePenWidthPercent)
					MaxVisiblePenWidthPercent = this.Parts[i].PercentWidth;
			}

			// No visible part: widths reset to 100 and sizes to 0.
			if (MaxVisiblePenWidthPercent == 0)
			{
				for (int i = 0; i < this.Parts.Length; i++)
					this.Parts[i].PercentWidth = 100;
				this.Size = 0;
				this.MinSize = 0;
				// An infinite MaxSize means no upper bound and is kept.
				if (!float.IsInfinity(this.MaxSize))
				{
					this.MaxSize = 0;
				}
				return;
			}

			// if maximum is correctly 100%, no need to recalc
			if (MaxVisiblePenWidthPercent == 100) return;

			// correct all values, which are included for  calculation
			this.Parts[0].PercentWidth = (this.Parts[0].Foreground.A == 0) ? 100
				: this.Parts[0].PercentWidth * (100 / MaxVisiblePenWidthPercent);
			this.Parts[1].PercentWidth = (this.Parts[1].Foreground.A == 0) ? 100
				: this.Parts[1].PercentWidth * (100 / MaxVisiblePenWidthPercent);
			this.Parts[2].PercentWidth = (this.Parts[2].Foreground.A == 0) ? 100
				: this.Parts[2].PercentWidth * (100 / MaxVisiblePenWidthPercent);

			// The sizes scale by max/100 while the widths scale by 100/max, so a part's absolute
			// width stays the same. An infinite MaxSize stays infinite.
			this.Size     = this.Size     * (MaxVisiblePenWidthPercent / 100);
			this.MinSize  = this.MinSize  * (MaxVisiblePenWidthPercent / 100);
			this.MaxSize  = this.MaxSize  * (MaxVisiblePenWidthPercent / 100);
		}

		/// <summary>
		/// A pen is invisible only when every part has both colors fully transparent. A null parts
		/// array also counts as invisible.
		/// </summary>
		public bool IsInvisible
		{
			get
			{
				if (this._parts == null) return true;
				for (int i = 0; i < this._parts.Length; ++i)
				{
					if (this._parts[i].Foreground.A != 0 || this._parts[i].Background.A != 0) return false;
				}
				return true;
			}
		}
	}
}
