using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Value type whose fields are all values or an immutable string, so a copy never shares state
	/// with the original.
	/// </summary>
	[Serializable]
	public struct FontDescription
	{
		/// <summary>
		/// Name of the font family to use
		/// </summary>
		public String     FontFamily;
		/// <summary>
		/// Whether to use bold, italic, underlined and/or strikeout
		/// </summary>
		public FontStyle  Style;
		/// <summary>
		/// The size to be used, in layout units
		/// </summary>
		public float      Size;
		/// <summary>
		/// The maximum permissible font size, in layout units (can be PositiveInfinity)
		/// </summary>
		public float      MaxSize;
		/// <summary>
		/// The minimum permissible font size, in layout units
		/// </summary>
		public float      MinSize;
		/// <summary>
		/// Defines how the size is fixed
		/// </summary>
		public SizeFixationType Fixation;
		/// <summary>
		/// The foreground color to be used for rendering
		/// </summary>
		public Color      Foreground;
		/// <summary>
		/// The background color to be used for rendering
		/// </summary>
		public Color      Background;
		/// <summary>
		/// What effect to use to enhance the look of the text
		/// </summary>
		public FontEffect Effect;

		#region routines for easy creation of default objects

		/// <summary>
		/// Creates a FontDesctiption that contains reasonable default values.
		/// </summary>
		/// <returns>Default descriptor as specified.</returns>
		public static FontDescription CreateDefault()
		{
			FontDescription def = new FontDescription();

			def.FontFamily  = "Arial";
			def.Style       = FontStyle.Regular;
			// Size is kept in layout units, so the default of 12 points is converted on the way
			// in; GetFont converts it back.
			def.Size        = (float)UnitConverter.PointToLayoutUnits(12);
			def.MinSize     = 0;
			def.MaxSize     = float.PositiveInfinity;
			def.Fixation    = SizeFixationType.Layout;
			def.Foreground  = Color.Black;
			def.Background  = Color.White;
			def.Effect      = FontEffect.None;

			return def;
		}

		#endregion

		#region utility methods to update parts of the FontDescription

		[Flags]
		[Serializable]
		public enum UpdateFlags
		{
			None       = 0,
			FontFamily = 0x01,
			Bold       = 0x02,
			Italic     = 0x04,
			Underline  = 0x08,
			Strikeout  = 0x10,
			FontStyle  = Bold | Italic | Underline | Strikeout,
			FontFace   = FontFamily | FontStyle,
			Size       = 0x20,
			ForeColor  = 0x40,
			BackColor  = 0x80,
			Color      = ForeColor | BackColor,
			Effect	   = 0x100,
			
			/// <summary>
			/// Setting every bit means that All also covers any flag added later.
			/// </summary>
			All        = ~None
		}

		/// <summary>
		/// Updates a font description based on the specified flags.
		/// </summary>
		/// <param name="newFont">the new values to use from</param>
		/// <param name="flags">define which settings to use from the new font (others are taken from the current font)</param>
		/// <returns>The updated font description.</returns>
		public FontDescription Update(FontDescription newFont, UpdateFlags flags)
		{
			FontDescription res = new FontDescription();

			if ((flags & UpdateFlags.FontFamily) != 0) res.FontFamily = newFont.FontFamily;
			else res.FontFamily = this.FontFamily;

			// The style is rebuilt one bit at a time from Regular (zero), so each style bit comes
			// from newFont or from this independently. For example, with only Bold set, this =
			// Italic and newFont = Bold, the result is Bold | Italic.
			FontStyle newStyle = FontStyle.Regular;
			if ((flags & UpdateFlags.Bold) != 0)      newStyle |= (newFont.Style & FontStyle.Bold);
			else                                      newStyle |= (Style & FontStyle.Bold);
			if ((flags & UpdateFlags.Italic) != 0)    newStyle |= (newFont.Style & FontStyle.Italic);
			else                                      newStyle |= (Style & FontStyle.Italic);
			if ((flags & UpdateFlags.Underline) != 0) newStyle |= (newFont.Style & FontStyle.Underline);
			else                                      newStyle |= (Style & FontStyle.Underline);
			if ((flags & UpdateFlags.Strikeout) != 0) newStyle |= (newFont.Style & FontStyle.Strikeout);
			else                                      newStyle |= (Style & FontStyle.Strikeout);
			res.Style = newStyle;

			// Size and its limits and fixation move together under one flag, so the limits always
			// stay paired with the size they bound.
			if ((flags & UpdateFlags.Size) != 0)
			{
				res.Size     = newFont.Size;
				res.MinSize  = newFont.MinSize;
				res.MaxSize  = newFont.MaxSize;
				res.Fixation = newFont.Fixation;
			}
			else
			{
				res.Size     = Size;
				res.MinSize  = MinSize;
				res.MaxSize  = MaxSize;
				res.Fixation = Fixation;
			}

			if ((flags & UpdateFlags.ForeColor) != 0) res.Foreground = newFont.Foreground;
			else res.Foreground = Foreground;

			if ((flags & UpdateFlags.BackColor) != 0) res.Background = newFont.Background;
			else res.Background = Background;

			if ((flags & UpdateFlags.Effect) != 0) res.Effect = newFont.Effect;
			else res.Effect = Effect;

			return res;
		}

		#endregion

		#region overridden methods to allow using of the "==" operator

		/// <summary>
		/// Compares two FontDescription to see if they are the same.
		/// </summary>
		/// <param name="a">first operand</param>
		/// <param name="b">second operand</param>
		/// <returns>true if equal, false otherwise</returns>
		/// <remarks>Note that this implementation performs an exact match on every
		/// field contained in the FontDescription. This means that for instance
		/// layout, normal and zoomed fonts are all considered to be different, as
		/// are fonts with identical size but with differing zoom factors.</remarks>
		public static bool operator==(FontDescription a, FontDescription b)
		{
			// A null family equals only another null family. Otherwise String.Equals compares
			// ordinally, so family names differing only in case are unequal.
			return (   ((a.FontFamily == null) ? (b.FontFamily == null) : a.FontFamily.Equals(b.FontFamily))
				    && a.Style      == b.Style
					&& a.Size       == b.Size
					&& a.MinSize    == b.MinSize
					&& a.MaxSize    == b.MaxSize
					&& a.Fixation   == b.Fixation
					&& a.Foreground == b.Foreground
					&& a.Background == b.Background
					&& a.Effect     == b.Effect
				   );
		}

		public static bool operator!=(FontDescription a, FontDescription b)
		{
			return !(a == b);
		}

		public override int GetHashCode()
		{
			// Every field compared by == goes into the hash, so equal descriptions hash equal. A
			// null family adds nothing.
			int res = Style.GetHashCode() ^ Size.GetHashCode() ^ MinSize.GetHashCode()
				    ^ MaxSize.GetHashCode() ^ Fixation.GetHashCode()
                    ^ Foreground.GetHashCode() ^ Background.GetHashCode()
                    ^ Effect.GetHashCode();
			if (FontFamily != null) res ^= FontFamily.GetHashCode();
			return res;
		}

		public override bool Equals(object obj)
		{
			return (obj is FontDescription) && (this == (FontDescription)obj);
		}

		#endregion

		#region methods to interface with System.Drawing.Font

		/// <summary>
		/// Retrieve the <see cref="System.Drawing.Font"/> respresented by this
		/// <see cref="FontDescription"/>.
		/// </summary>
		public Font GetFont()
		{
			// The font is built in points, so the layout-unit size is converted back first.
			return new Font(this.FontFamily, (float)UnitConverter.LayoutUnitsToPoint(this.Size), this.Style, GraphicsUnit.Point);
		}

		/// <summary>
		/// Replace the contents of this <see cref="FontDescription"/> with a new
		/// <see cref="System.Drawing.Font"/> object.
		/// </summary>
		/// <param name="font">The new font.</param>
		public void ChangeFontTo(Font font)
		{
			this.FontFamily  = font.FontFamily.Name;
			this.Style       = font.Style;
			// Minimum and maximum are pinned to the new size, which fixes the size. Colors and
			// effect are left unchanged.
			this.MinSize = this.MaxSize = this.Size = (float)UnitConverter.PointToLayoutUnits(font.SizeInPoints);
			this.Fixation    = SizeFixationType.Layout;
		}

		#endregion
	}
}
