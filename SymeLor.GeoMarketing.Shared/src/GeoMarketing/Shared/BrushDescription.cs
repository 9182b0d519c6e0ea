/*
 * Describes how an area is filled: a brush type, two colors and a 64-bit TextureStyle whose
 * meaning is read through several overlapping property views. Descriptions come from CreateDefault
 * or FromHatch, which uses HatchToPattern to turn a hatch style into a fixed 64-bit pattern.
 * Update merges two descriptions group by group. Field-wise equality with a matching XOR hash lets
 * descriptions be compared and used as keys. GradientType, GradientAngle, BitPattern and
 * InternalTextureID all read and write the same TextureStyle bits, so setting one changes what the
 * others return.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SymeLor.GeoMarketing.Shared
{
	[Serializable]
	public struct BrushDescription
	{
		/// <summary>
		/// Brush type
		/// </summary>
		public BrushType Type;
		/// <summary>
		/// The foreground color or gradient color to be used for rendering
		/// </summary>
		public Color     Foreground;
		/// <summary>
		/// The background color to be used for rendering or gradient color
		/// </summary>
		public Color     Background;
		/// <summary>
		/// Style of gradient or texture
		/// </summary>
		public UInt64    TextureStyle;

		#region routines for easy creation of default objects

		/// <summary>
		/// Creates a BrushDesctiption that contains reasonable default values.
		/// </summary>
		/// <returns>Default descriptor as specified.</returns>
		public static BrushDescription CreateDefault()
		{
			Color invis = Color.Transparent;
			// Both colors are transparent, so the default fill shows nothing until colors are
			// assigned, and TextureStyle 0 makes every texture view read zero.
			return new BrushDescription() { Type = BrushType.Solid, Background = invis, Foreground = invis, TextureStyle = 0 };
		}

		/// <summary>
		/// Keeps the transparent default colors, so callers still have to set Foreground and
		/// Background. A hatch style without a table entry gives a Pattern brush whose TextureStyle
		/// is 0.
		/// </summary>
		public static BrushDescription FromHatch(HatchStyle hatch)
		{
			BrushDescription def = BrushDescription.CreateDefault();
			def.Type = BrushType.Pattern;
			def.TextureStyle = HatchToPattern(hatch);
			return def;
		}

		/// <summary>
		/// Maps each hatch style to a fixed 64-bit constant. BitPattern later splits that constant
		/// into eight bytes, lowest byte first.
		/// </summary>
		public static UInt64 HatchToPattern(HatchStyle hatchStyle)
		{
			switch (hatchStyle)
			{
				case HatchStyle.Horizontal:
					return 0x000000ff00000000;
				case HatchStyle.Vertical:
					return 0x0808080808080808;
				case HatchStyle.ForwardDiagonal:
					return 0x0102040810204080;
				case HatchStyle.BackwardDiagonal:
					return 0x8040201008040201;
				case HatchStyle.Cross:
					return 0x080808ff08080808;
				case HatchStyle.DiagonalCross:
				// DiagonalCross and OutlinedDiamond share one pattern.
				case HatchStyle.OutlinedDiamond:
					return 0x8041221408142241;
				case HatchStyle.Percent05:
					return 0x0000040000004000;
				case HatchStyle.Percent10:
					return 0x0400400004004000;
				case HatchStyle.Percent20:
					return 0x4400110044001100;
				case HatchStyle.Percent25:
					return 0x4411441144114411;
				case HatchStyle.Percent30:
					return 0x5522558855225588;
				case HatchStyle.Percent40:
					return 0xaa552a55aa55a255;
				case HatchStyle.Percent50:
					return 0xaa55aa55aa55aa55;
				case HatchStyle.Percent60:
					return 0x77aaddaa77aaddaa;
				case HatchStyle.Percent70:
					return 0xbbeebbeebbeebbee;
				case HatchStyle.Percent75:
					return 0x77ffddff77ffddff;
				case HatchStyle.Percent80:
					return 0xdffffdffdffffdff;
				case HatchStyle.Percent90:
					return 0xffdffffffffdffff;
				case HatchStyle.LightDownwardDiagonal:
					return 0x1122448811224488;
				case HatchStyle.LightUpwardDiagonal:
					return 0x8844221188442211;
				case HatchStyle.DarkDownwardDiagonal:
					return 0x3366cc993366cc99;
				case HatchStyle.DarkUpwardDiagonal:
					return 0x99cc663399cc6633;
				case HatchStyle.WideDownwardDiagonal:
					return 0x8103060c183060c0;
				case HatchStyle.WideUpwardDiagonal:
					return 0xc06030180c060381;
				case HatchStyle.LightVertical:
					return 0x4444444444444444;
				case HatchStyle.LightHorizontal:
					return 0x0000ff000000ff00;
				case HatchStyle.NarrowVertical:
					return 0x5555555555555555;
				case HatchStyle.NarrowHorizontal:
					return 0xff00ff00ff00ff00;
				case HatchStyle.DarkVertical:
					return 0x6666666666666666;
				case HatchStyle.DarkHorizontal:
					return 0x00ffff0000ffff00;
				case HatchStyle.DashedDownwardDiagonal:
					return 0x0000000011224488;
				case HatchStyle.DashedUpwardDiagonal:
					return 0x0000000088442211;
				case HatchStyle.DashedHorizontal:
					return 0x00000f000000f000;
				case HatchStyle.DashedVertical:
					return 0x2020202002020202;
				case HatchStyle.SmallConfetti:
					return 0x1080080120044002;
				case HatchStyle.LargeConfetti:
					return 0x6c8d8118d8c60660;
				case HatchStyle.ZigZag:
					return 0x0330488403304884;
				case HatchStyle.Wave:
					return 0x0030490600304906;
				case HatchStyle.DiagonalBrick:
					return 0x0402038448301008;
				case HatchStyle.HorizontalBrick:
					return 0x080808ff808080ff;
				case HatchStyle.Weave:
					return 0x110a44a2112a44a8;
				case HatchStyle.Plaid:
					return 0x0f0f0f0f55aa55aa;
				case HatchStyle.Divot:
					return 0x0004080400804080;
				case HatchStyle.DottedGrid:
					return 0x00800080008000aa;
				case HatchStyle.DottedDiamond:
					return 0x8000220008002200;
				case HatchStyle.Shingle:
					return 0xc021120c04040830;
				case HatchStyle.Trellis:
					return 0xff33ffccff33ffcc;
				case HatchStyle.Sphere:
					return 0x8f8f8977f8f89877;
				case HatchStyle.SmallGrid:
					return 0x4444ff444444ff44;
				case HatchStyle.SmallCheckerBoard:
					return 0xcccc3333cccc3333;
				case HatchStyle.LargeCheckerBoard:
					return 0xf0f0f0f00f0f0f0f;
				case HatchStyle.SolidDiamond:
					return 0x80c1e3f7e3c18000;
			}
			// Reached by hatch styles the switch does not list and by undefined enum values.
			return 0;
		}

		#endregion

		#region utility methods to update parts of the BrushDescription

		/// <summary>
		/// Selects which field groups Update takes from the new brush. Type and TextureStyle share
		/// one bit, so they always move together.
		/// </summary>
		[Flags]
		[Serializable]
		public enum UpdateFlags
		{
			None       = 0x0,
			TypeAndStyle    = 0x1,
			ForeColor  = 0x2,
			BackColor  = 0x4,
			Color      = ForeColor | BackColor,

			/// <summary>
			/// ~0 has every bit set, so All tests as set for every flag.
			/// </summary>
			All        = ~None
		}

		/// <summary>
		/// Builds a new description. For each group whose bit is set in preserve, the value comes
		/// from newBrush; otherwise it comes from this instance. For example, preserve = ForeColor
		/// gives newBrush.Foreground together with this brush's Type, TextureStyle and Background.
		/// Neither input is modified.
		/// </summary>
		public BrushDescription Update(BrushDescription newBrush, UpdateFlags preserve)
		{
			BrushDescription res = new BrushDescription();

			if ((preserve & UpdateFlags.TypeAndStyle) != 0)
			{ res.Type = newBrush.Type;
			  res.TextureStyle = newBrush.TextureStyle; }
			else
			{ res.Type = this.Type;
			  res.TextureStyle = this.TextureStyle; }

			if ((preserve & UpdateFlags.ForeColor) != 0)  res.Foreground = newBrush.Foreground;
			else res.Foreground = Foreground;

			if ((preserve & UpdateFlags.BackColor) != 0)  res.Background = newBrush.Background;
			else res.Background = Background;

			return res;
		}

		#endregion

		#region overridden methods to allow using of the "==" operator

		/// <summary>
		/// Compares every field exactly. System.Drawing Color equality also compares named-color
		/// identity, so Color.Red and Color.FromArgb(255, 0, 0) count as different here.
		/// </summary>
		public static bool operator==(BrushDescription a, BrushDescription b)
		{
			return  ((a.Type     == b.Type)
					&& (a.Foreground == b.Foreground)
					&& (a.Background == b.Background)
					&& (a.TextureStyle == b.TextureStyle)
				   );
		}

		public static bool operator!=(BrushDescription a, BrushDescription b)
		{
			return !(a == b);
		}

		/// <summary>
		/// XOR of the same fields that == compares, so equal descriptions always give equal hashes,
		/// as Dictionary and HashSet require.
		/// </summary>
		public override int GetHashCode()
		{
			return Type.GetHashCode() ^ Foreground.GetHashCode()
				 ^ Background.GetHashCode() ^ TextureStyle.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return (obj is BrushDescription) && (this == (BrushDescription)obj);
		}

		#endregion

		#region texture access

		/// <summary>
		/// Kept in the low 16 bits of TextureStyle. The setter clears those bits and ORs in the new
		/// value, leaving the upper 32 bits (GradientAngle) untouched.
		/// </summary>
		public GradientType GradientType
		{
			get { return (GradientType)(TextureStyle & 0xffff); }
			set
			{
				TextureStyle &= ~(UInt64)0xffff;
				TextureStyle |= (UInt32)value;
			}
		}

		/// <summary>
		/// Stores the raw IEEE 754 bits of the float in the upper 32 bits of TextureStyle. The bits
		/// are reinterpreted through a pointer rather than converted numerically, so the angle
		/// round-trips exactly; for example, 1.0f lands as 0x3F800000 in bits 32–63. Needs the
		/// assembly to be compiled with unsafe code allowed.
		/// </summary>
		public unsafe float GradientAngle
		{
			get
			{
				UInt32 i = (UInt32)(TextureStyle >> 32);
				return *(float*)&i;
			}
			set
			{
				UInt32 i = 0;
				*(float*)&i = value;
				// The mask keeps only the low 32 bits, so GradientType survives a change of angle.
				TextureStyle &= 0xffffffff;
				TextureStyle |= ((UInt64)i) << 32;
			}
		}

		/// <summary>
		/// Splits TextureStyle into eight bytes, least significant first: 0x0807060504030201 reads
		/// as {1, 2, 3, 4, 5, 6, 7, 8}. The getter builds a new array on every call, so editing
		/// that array changes nothing until it is assigned back.
		/// </summary>
		public byte[] BitPattern
		{
			get
			{
				UInt64 pat = TextureStyle;
				byte[] re = new byte[8];
				for (int i = 0; i < 8; ++i)
				{
					re[i] = (byte)pat;
					pat >>= 8;
				}
				return re;
			}
			set
			{
				UInt64 pat = 0;
				// Walks from value[7] down to value[0], so value[0] ends up in the lowest byte,
				// which is the inverse of the getter. The array needs at least eight entries, and
				// entries beyond eight are ignored.
				for (int i = 7; i >= 0; --i)
				{
					pat <<= 8;
					pat |= value[i];
				}
				TextureStyle = pat;
			}
		}

		/// <summary>
		/// Reads the low 32 bits as a signed int, so -1 is stored as 0xFFFFFFFF and read back as
		/// -1. The setter replaces the whole TextureStyle, zeroing the upper 32 bits and with them
		/// any GradientAngle.
		/// </summary>
		public int InternalTextureID
		{
			get
			{
				return (int)(UInt32)TextureStyle;
			}
			set
			{
				TextureStyle = (UInt32)value;
			}
		}

		#endregion
	}
}
