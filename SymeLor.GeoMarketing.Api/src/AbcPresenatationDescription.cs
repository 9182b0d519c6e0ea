/*
 * Defines five serializable value types, each describing a range-based map presentation: one or
 * more source keys, a RangeBoundsMode, an ordered Range array and legend text settings. Every
 * struct follows the same pattern. CreateDefault returns an instance with empty legend strings and
 * empty arrays instead of nulls, and DeepClone starts from that default and overwrites it with
 * copies of the current values. The == and != operators and Equals(object) all route into a typed
 * Equals that checks fields one by one and stops at the first difference. The Get methods turn the
 * Range array into index-aligned arrays of cloned drawing objects.
 */
using System;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.Api
{
       #region AbcPresentationDescription
		/// <summary>
		/// Being a struct, an assignment copies every field, but Ranges and LegendRangeStrings are
		/// arrays, so both copies keep pointing at the same array objects until DeepClone replaces
		/// them.
		/// </summary>
		[Serializable]
		public struct AbcPresentationDescription
		{
			/// <summary>
			/// Compared as text with string equality in Equals, so two keys that differ only in
			/// whitespace or formatting count as different.
			/// </summary>
			public string ColumnKey;
			/// <summary>
			/// Defaults to RangeBoundsMode.SmallerA in CreateDefault and takes part in Equals.
			/// </summary>
			public RangeBoundsMode RangeBoundsMode;
			/// <summary>
			/// Order is significant: Equals compares Ranges[i] with the other description's
			/// Ranges[i], and GetBrushes, GetPens and GetSymbols return arrays whose index i
			/// belongs to Ranges[i].
			/// </summary>
			public Range[] Ranges;
            [Obsolete("This parameter is now used in the AttributeSizingInfo structure")]
			public bool UseIndividualLineWidths;
			public string LegendTitle;
			public string LegendSubtitle;
			/// <summary>
			/// Nothing in this struct ties the length of this array to Ranges; Equals and DeepClone
			/// treat the two arrays independently.
			/// </summary>
			public string[] LegendRangeStrings;
			public bool UseDefaultLegendText;
			public bool ShowLegendObjectCounts;
			/// <summary>
			/// Set to 1 by CreateDefault; no range check is made here, so zero or negative values
			/// are stored and compared as given.
			/// </summary>
			public int LegendColumns;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendTitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendSubtitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendRangeStringsFont;

			/// <summary>
			/// Starts from new AbcPresentationDescription(), which zero-initialises every field,
			/// then fills strings and arrays so later loops see Length 0 instead of null. Any field
			/// not assigned below keeps its zero value, for example UseIndividualLineWidths stays
			/// false.
			/// </summary>
			public static AbcPresentationDescription CreateDefault()
			{
				AbcPresentationDescription description = new AbcPresentationDescription();

				// Equals compares this exact text, so an instance whose key was written as a
				// different string for the same number would not compare equal to a default one.
				description.ColumnKey = "-2147483648";
				description.RangeBoundsMode = RangeBoundsMode.SmallerA;

				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

                // Title, subtitle and range-string fonts get sizes 12, 10 and 8; these fonts are
                // only created here, as DeepClone and Equals never read them.
                description.LegendTitleFont.Size = 12F;
                description.LegendSubtitleFont.Size = 10F;
                description.LegendRangeStringsFont.Size = 8F;

				description.LegendTitle = "";
				description.LegendSubtitle = "";
				// An empty array instead of null means GetBrushes, GetPens and GetSymbols loop
				// zero times and return empty arrays, and two fresh defaults pass the Ranges
				// length check in Equals (0 == 0).
				description.Ranges = new Range[0];
				description.LegendColumns = 1;
				description.LegendRangeStrings = new string[0];
				description.ShowLegendObjectCounts = false;
				// Default text is on and object counts are off for a new description.
				description.UseDefaultLegendText = true;

				return description;
			}

			/// <summary>
			/// Returns a copy whose Ranges and LegendRangeStrings are new arrays, so changing an
			/// element of the clone's arrays does not change this instance. Each Range is copied
			/// through Range.DeepClone. If a source array is null, the clone keeps the empty array
			/// it got from CreateDefault, so a null Ranges comes back with Length 0.
			/// </summary>
			public AbcPresentationDescription DeepClone()
			{
				// Starting from the default means every field that is not copied below still has
				// its CreateDefault value in the result.
				AbcPresentationDescription clonedObject = AbcPresentationDescription.CreateDefault();

				clonedObject.ColumnKey = ColumnKey;
				clonedObject.RangeBoundsMode = RangeBoundsMode;

				// Skipping the loop on null leaves the CreateDefault empty array in place rather
				// than copying the null.
				if (this.Ranges != null)
				{
					clonedObject.Ranges = new Range[Ranges.Length];

					for (int i = 0; i < clonedObject.Ranges.Length; i++)
					{
						clonedObject.Ranges[i] = Ranges[i].DeepClone();
					}
				}

				clonedObject.LegendTitle = LegendTitle;
				clonedObject.LegendSubtitle = LegendSubtitle;
				
				// Strings are immutable, so copying the references into a new array is enough to
				// make the clone's array independent of this one.
				if (LegendRangeStrings != null)
				{
					clonedObject.LegendRangeStrings = new string[LegendRangeStrings.Length];

					for (int i = 0; i < clonedObject.LegendRangeStrings.Length; i++)
					{
						clonedObject.LegendRangeStrings[i] = LegendRangeStrings[i];
					}
				}
				
				clonedObject.UseDefaultLegendText = UseDefaultLegendText;
				clonedObject.ShowLegendObjectCounts = ShowLegendObjectCounts;
				clonedObject.LegendColumns = LegendColumns;
				return clonedObject;
			}

			/// <summary>
			/// Both operands arrive as copies and are compared with the typed Equals overload, so
			/// no boxing takes place.
			/// </summary>
			public static bool operator==(AbcPresentationDescription left, AbcPresentationDescription right)
			{
				return left.Equals(right);
			}

			/// <summary>
			/// Defined as the negation of ==, so the two operators cannot disagree.
			/// </summary>
			public static bool operator!=(AbcPresentationDescription left, AbcPresentationDescription right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// The is check returns false for null and for boxed values of any other type; a boxed
			/// AbcPresentationDescription is unboxed and handed to the typed overload.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (!(obj is AbcPresentationDescription))
				{
					return false;
				}

				return Equals((AbcPresentationDescription)obj);
			}

			/// <summary>
			/// Checks run in a fixed order and return false at the first mismatch: keys and bounds
			/// mode, then Ranges, then legend text, then the count flag and column count. String
			/// fields use value equality, so null and "" are unequal.
			/// </summary>
			public bool Equals(AbcPresentationDescription other)
			{
				if (this.ColumnKey != other.ColumnKey)
				{
					return false;
				}
				if (this.RangeBoundsMode != other.RangeBoundsMode)
				{
					return false;
				}
				// The two one-sided null checks return false when exactly one array is null; when
				// both are null, the block below is skipped and comparison continues with the
				// legend fields.
				if (this.Ranges == null && other.Ranges != null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges == null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges != null)
				{
					// Length is checked before the loop so indexing other.Ranges[i] stays inside
					// its bounds.
					if (this.Ranges.Length != other.Ranges.Length)
					{
						return false;
					}
					for (int i = 0; i < this.Ranges.Length; i++)
					{
						// Element comparison relies on Range.MembersEqual and is order-sensitive:
						// ranges {A, B} against {B, A} return false at i = 0 even though both hold
						// the same entries.
						if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
						{
							return false;
						}
					}
				}
				if (this.LegendTitle != other.LegendTitle)
				{
					return false;
				}
				if (this.LegendSubtitle != other.LegendSubtitle)
				{
					return false;
				}
				if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
				{
					return false;
				}
				if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
				{
					return false;
				}
				// Same null and length handling as for Ranges, then each pair of strings is
				// compared by value; for example ["low", "high"] against ["low", "High"] fails at
				// i = 1.
				if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
				{
					if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
					{
						return false;
					}
					for (int i = 0; i < this.LegendRangeStrings.Length; i++)
					{
						if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
						{
							return false;
						}
					}
				}
				if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
				{
					return false;
				}
                if (this.LegendColumns != other.LegendColumns)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// Builds a new brush array with one entry per range by calling Clone on
			/// Ranges[i].Brush and casting the result. With three ranges the result has three
			/// brushes at indexes 0 to 2; a null Ranges gives an empty array. The cast throws
			/// InvalidCastException if Clone returns an object of another type.
			/// </summary>
			public RgBrush[] GetBrushes()
			{
				if (this.Ranges == null)
				{
					return new RgBrush[0];
				}
				RgBrush[] result = new RgBrush[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgBrush)this.Ranges[i].Brush.Clone();
				}
				return result;
			}

			/// <summary>
			/// Same approach as GetBrushes, applied to each range's Pen; the result length always
			/// equals Ranges.Length, or 0 when Ranges is null.
			/// </summary>
			public RgPen[] GetPens()
			{
				if (this.Ranges == null)
				{
					return new RgPen[0];
				}
				RgPen[] result = new RgPen[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgPen)this.Ranges[i].Pen.Clone();
				}
				return result;
			}

			/// <summary>
			/// Same approach as GetBrushes, applied to each range's Symbol; entry i of the result
			/// comes from Ranges[i].
			/// </summary>
			public RgSymbol[] GetSymbols()
			{
				if (this.Ranges == null)
				{
					return new RgSymbol[0];
				}
				RgSymbol[] result = new RgSymbol[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
				}
				return result;
			}
		}
		#endregion
		#region AbcLimitedPresentationDescription
		/// <summary>
		/// Same layout and behaviour as AbcPresentationDescription, with a second key,
		/// LimitColumnKey, that is defaulted, cloned and compared like ColumnKey.
		/// </summary>
		[Serializable]
		public struct AbcLimitedPresentationDescription
		{
			public string ColumnKey;
			/// <summary>
			/// Compared in Equals right after ColumnKey, and given the same default text as
			/// ColumnKey in CreateDefault.
			/// </summary>
			public string LimitColumnKey;
			public RangeBoundsMode RangeBoundsMode;
			public Range[] Ranges;
            [Obsolete("This parameter is now used in the AttributeSizingInfo structure")]
			public bool UseIndividualLineWidths;
			public string LegendTitle;
			public string LegendSubtitle;
			public string[] LegendRangeStrings;
			public bool UseDefaultLegendText;
			public bool ShowLegendObjectCounts;
			public int LegendColumns;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendTitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendSubtitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendRangeStringsFont;

			/// <summary>
			/// Mirrors AbcPresentationDescription.CreateDefault, also setting LimitColumnKey, so
			/// both keys and all arrays are non-null on return.
			/// </summary>
			public static AbcLimitedPresentationDescription CreateDefault()
			{
				AbcLimitedPresentationDescription description = new AbcLimitedPresentationDescription();

				description.ColumnKey = "-2147483648";
				description.LimitColumnKey = "-2147483648";
				description.RangeBoundsMode = RangeBoundsMode.SmallerA;

				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

                description.LegendTitleFont.Size = 12F;
                description.LegendSubtitleFont.Size = 10F;
                description.LegendRangeStringsFont.Size = 8F;

				description.LegendTitle = "";
				description.LegendSubtitle = "";
				description.Ranges = new Range[0];
				description.LegendColumns = 1;
				description.LegendRangeStrings = new string[0];
				description.ShowLegendObjectCounts = false;
				description.UseDefaultLegendText = true;

				return description;
			}

			/// <summary>
			/// Copies both keys and the bounds mode first, then rebuilds the two arrays as in the
			/// Abc version; null source arrays leave the default empty arrays in the clone.
			/// </summary>
			public AbcLimitedPresentationDescription DeepClone()
			{
				AbcLimitedPresentationDescription clonedObject = AbcLimitedPresentationDescription.CreateDefault();

				clonedObject.ColumnKey = ColumnKey;
				clonedObject.LimitColumnKey = LimitColumnKey;
				clonedObject.RangeBoundsMode = this.RangeBoundsMode;

				if (this.Ranges != null)
				{
					clonedObject.Ranges = new Range[this.Ranges.Length];

					for (int i = 0; i < clonedObject.Ranges.Length; i++)
					{
						// Each element is copied through Range.DeepClone, so the clone's ranges
						// are not shared with this instance.
						clonedObject.Ranges[i] = this.Ranges[i].DeepClone();
					}
				}

				clonedObject.LegendTitle = LegendTitle;
				clonedObject.LegendSubtitle = LegendSubtitle;

				// Strings are copied by reference into a fresh array, which is enough because
				// strings cannot change.
				if (LegendRangeStrings != null)
				{
					clonedObject.LegendRangeStrings = new string[LegendRangeStrings.Length];

					for (int i = 0; i < clonedObject.LegendRangeStrings.Length; i++)
					{
						clonedObject.LegendRangeStrings[i] = LegendRangeStrings[i];
					}
				}

				clonedObject.UseDefaultLegendText = UseDefaultLegendText;
				clonedObject.ShowLegendObjectCounts = ShowLegendObjectCounts;
				clonedObject.LegendColumns = LegendColumns;
				return clonedObject;
			}

			/// <summary>
			/// Both operands are passed by value and compared through the typed Equals.
			/// </summary>
			public static bool operator==(AbcLimitedPresentationDescription left, AbcLimitedPresentationDescription right)
			{
				return left.Equals(right);
			}

			public static bool operator!=(AbcLimitedPresentationDescription left, AbcLimitedPresentationDescription right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Returns false for null or any other boxed type; otherwise unboxes and delegates to
			/// the typed overload.
			/// </summary>
			public override bool Equals(object obj)
			{
                if (!(obj is AbcLimitedPresentationDescription))
				{
					return false;
				}
                
                return Equals((AbcLimitedPresentationDescription)obj);
			}

			/// <summary>
			/// Check order is ColumnKey, LimitColumnKey, RangeBoundsMode, Ranges, legend title,
			/// subtitle and strings, then ShowLegendObjectCounts and LegendColumns, with an early
			/// return on the first difference.
			/// </summary>
			public bool Equals(AbcLimitedPresentationDescription other)
			{
				if (this.ColumnKey != other.ColumnKey)
				{
					return false;
				}

				if (this.LimitColumnKey != other.LimitColumnKey)
				{
					return false;
				}
				
				if (this.RangeBoundsMode != other.RangeBoundsMode)
				{
					return false;
				}
				// Exactly one null array means unequal; both null means the range check passes.
				if (this.Ranges == null && other.Ranges != null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges == null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges != null)
				{
					if (this.Ranges.Length != other.Ranges.Length)
					{
						return false;
					}
					for (int i = 0; i < this.Ranges.Length; i++)
					{
						// Order-sensitive element comparison through Range.MembersEqual; equal
						// lengths with different order still fail.
						if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
						{
							return false;
						}
					}
				}
				if (this.LegendTitle != other.LegendTitle)
				{
					return false;
				}
				if (this.LegendSubtitle != other.LegendSubtitle)
				{
					return false;
				}
				if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
				{
					return false;
				}
				if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
				{
					return false;
				}
				// Length first, then element-wise string equality, so arrays of two and three
				// strings fail before any text is compared.
				if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
				{
					if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
					{
						return false;
					}
					for (int i = 0; i < this.LegendRangeStrings.Length; i++)
					{
						if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
						{
							return false;
						}
					}
				}
				if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
				{
					return false;
				}
                if (this.LegendColumns != other.LegendColumns)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// One cloned brush per range in the same order, or an empty array when Ranges is null.
			/// </summary>
			public RgBrush[] GetBrushes()
			{
				if (this.Ranges == null)
				{
					return new RgBrush[0];
				}
				RgBrush[] result = new RgBrush[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgBrush)this.Ranges[i].Brush.Clone();
				}
				return result;
			}

			/// <summary>
			/// One cloned pen per range in the same order, or an empty array when Ranges is null.
			/// </summary>
			public RgPen[] GetPens()
			{
				if (this.Ranges == null)
				{
					return new RgPen[0];
				}
				RgPen[] result = new RgPen[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgPen)this.Ranges[i].Pen.Clone();
				}
				return result;
			}

			/// <summary>
			/// One cloned symbol per range in the same order, or an empty array when Ranges is
			/// null.
			/// </summary>
			public RgSymbol[] GetSymbols()
			{
				if (this.Ranges == null)
				{
					return new RgSymbol[0];
				}
				RgSymbol[] result = new RgSymbol[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
				}
				return result;
			}
		}
		#endregion
		#region DistanceToNextLocationPresentationDescription
		/// <summary>
		/// Holds a location layer key and a length unit together with the shared range and legend
		/// fields; it has no column key.
		/// </summary>
		[Serializable]
		public struct DistanceToNextLocationPresentationDescription
		{
			public string LocationLayerKey;
			public RangeBoundsMode RangeBoundsMode;
			/// <summary>
			/// Defaults to GeoLengthUnit.Kilometer and is compared and cloned along with the other
			/// settings.
			/// </summary>
			public GeoLengthUnit LengthUnits;
			public Range[] Ranges;
			public string LegendTitle;
			public string LegendSubtitle;
			public string[] LegendRangeStrings;
			public bool UseDefaultLegendText;
			public bool ShowLegendObjectCounts;
			public int LegendColumns;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendTitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendSubtitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendRangeStringsFont;

			/// <summary>
			/// Unlike the Abc structs, the layer key defaults to an empty string here; arrays and
			/// legend strings are set non-null as in the other CreateDefault methods.
			/// </summary>
			public static DistanceToNextLocationPresentationDescription CreateDefault()
			{
				DistanceToNextLocationPresentationDescription description = new DistanceToNextLocationPresentationDescription();

				description.LocationLayerKey = "";
				description.RangeBoundsMode = RangeBoundsMode.SmallerA;
				description.LengthUnits = GeoLengthUnit.Kilometer;

				description.Ranges = new Range[0];

				description.LegendTitle = "";
				description.LegendSubtitle = "";
				description.LegendRangeStrings = new string[0];
				description.UseDefaultLegendText = true;
				description.ShowLegendObjectCounts = false;
				description.LegendColumns = 1;

				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

                description.LegendTitleFont.Size = 12F;
                description.LegendSubtitleFont.Size = 10F;
                description.LegendRangeStringsFont.Size = 8F;

				return description;
			}

			/// <summary>
			/// Copies the layer key, bounds mode and length unit, then builds new Ranges and
			/// LegendRangeStrings arrays; null sources leave the default empty arrays.
			/// </summary>
			public DistanceToNextLocationPresentationDescription DeepClone()
			{
				DistanceToNextLocationPresentationDescription clonedObject = DistanceToNextLocationPresentationDescription.CreateDefault();

				clonedObject.LocationLayerKey = LocationLayerKey;
				clonedObject.RangeBoundsMode = RangeBoundsMode;
				clonedObject.LengthUnits = LengthUnits;

				if (this.Ranges != null)
				{
					clonedObject.Ranges = new Range[Ranges.Length];

					for (int i = 0; i < clonedObject.Ranges.Length; i++)
					{
						// Range.DeepClone per element keeps the clone's ranges separate from this
						// instance's.
						clonedObject.Ranges[i] = Ranges[i].DeepClone();
					}
				}

				clonedObject.LegendTitle = LegendTitle;
				clonedObject.LegendSubtitle = LegendSubtitle;

				if (LegendRangeStrings != null)
				{
					clonedObject.LegendRangeStrings = new string[LegendRangeStrings.Length];

					for (int i = 0; i < clonedObject.LegendRangeStrings.Length; i++)
					{
						clonedObject.LegendRangeStrings[i] = LegendRangeStrings[i];
					}
				}

				clonedObject.UseDefaultLegendText = UseDefaultLegendText;
				clonedObject.ShowLegendObjectCounts = ShowLegendObjectCounts;
				clonedObject.LegendColumns = LegendColumns;
				return clonedObject;
			}

			/// <summary>
			/// Value-parameter comparison routed to the typed Equals.
			/// </summary>
			public static bool operator==(DistanceToNextLocationPresentationDescription left, DistanceToNextLocationPresentationDescription right)
			{
				return left.Equals(right);
			}

			public static bool operator!=(DistanceToNextLocationPresentationDescription left, DistanceToNextLocationPresentationDescription right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Null and other types give false; a boxed instance of this struct is unboxed and
			/// compared field by field.
			/// </summary>
			public override bool Equals(object obj)
			{
                if (!(obj is DistanceToNextLocationPresentationDescription))
				{
					return false;
				}
                
				return Equals((DistanceToNextLocationPresentationDescription)obj);
			}

			/// <summary>
			/// Compares the layer key, bounds mode and length unit before the ranges, so two
			/// descriptions differing only in unit, for example Kilometer against another
			/// GeoLengthUnit value, stop at that check.
			/// </summary>
			public bool Equals(DistanceToNextLocationPresentationDescription other)
			{
				if (this.LocationLayerKey != other.LocationLayerKey)
				{
					return false;
				}
				if (this.RangeBoundsMode != other.RangeBoundsMode)
				{
					return false;
				}
				if (this.LengthUnits != other.LengthUnits)
				{
					return false;
				}
				if (this.Ranges == null && other.Ranges != null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges == null)
				{
					return false;
				}
				// With both arrays present, a length mismatch ends the comparison; otherwise each
				// pair is checked with MembersEqual in index order.
				if (this.Ranges != null && other.Ranges != null)
				{
					if (this.Ranges.Length != other.Ranges.Length)
					{
						return false;
					}
					for (int i = 0; i < this.Ranges.Length; i++)
					{
						if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
						{
							return false;
						}
					}
				}
				if (this.LegendTitle != other.LegendTitle)
				{
					return false;
				}
				if (this.LegendSubtitle != other.LegendSubtitle)
				{
					return false;
				}
				if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
				{
					return false;
				}
				if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
				{
					return false;
				}
				// Legend strings are compared by length and then by value at each index.
				if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
				{
					if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
					{
						return false;
					}
					for (int i = 0; i < this.LegendRangeStrings.Length; i++)
					{
						if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
						{
							return false;
						}
					}
				}
				if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
				{
					return false;
				}
                if (this.LegendColumns != other.LegendColumns)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// Returns one cloned brush per range, index-aligned with Ranges; an empty array when
			/// Ranges is null.
			/// </summary>
			public RgBrush[] GetBrushes()
			{
				if (this.Ranges == null)
				{
					return new RgBrush[0];
				}
				RgBrush[] result = new RgBrush[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgBrush)this.Ranges[i].Brush.Clone();
				}
				return result;
			}

			/// <summary>
			/// Returns one cloned pen per range, index-aligned with Ranges; an empty array when
			/// Ranges is null.
			/// </summary>
			public RgPen[] GetPens()
			{
				if (this.Ranges == null)
				{
					return new RgPen[0];
				}
				RgPen[] result = new RgPen[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgPen)this.Ranges[i].Pen.Clone();
				}
				return result;
			}

			/// <summary>
			/// Returns one cloned symbol per range, index-aligned with Ranges; an empty array when
			/// Ranges is null.
			/// </summary>
			public RgSymbol[] GetSymbols()
			{
				if (this.Ranges == null)
				{
					return new RgSymbol[0];
				}
				RgSymbol[] result = new RgSymbol[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
				}
				return result;
			}
		}
		#endregion
		#region DistanceToMatchedLocationPresentationDescription
		/// <summary>
		/// Extends the distance settings with two column keys, MatchColumnKey and
		/// LocationMatchColumnKey, which are defaulted, cloned and compared alongside the layer
		/// key.
		/// </summary>
		[Serializable]
		public struct DistanceToMatchedLocationPresentationDescription
		{
			public string LocationLayerKey;
			public string MatchColumnKey;
			public string LocationMatchColumnKey;
			public RangeBoundsMode RangeBoundsMode;
			public GeoLengthUnit LengthUnits;
			public Range[] Ranges;
			public string LegendTitle;
			public string LegendSubtitle;
			public string[] LegendRangeStrings;
			public bool UseDefaultLegendText;
			public bool ShowLegendObjectCounts;
			public int LegendColumns;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendTitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendSubtitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendRangeStringsFont;

			/// <summary>
			/// The layer key starts empty while both column keys get the same numeric default text
			/// as ColumnKey in the Abc structs; unit and arrays default as in
			/// DistanceToNextLocationPresentationDescription.
			/// </summary>
			public static DistanceToMatchedLocationPresentationDescription CreateDefault()
			{
				DistanceToMatchedLocationPresentationDescription description = new DistanceToMatchedLocationPresentationDescription();

				description.LocationLayerKey = "";
				description.MatchColumnKey = "-2147483648";
				description.LocationMatchColumnKey = "-2147483648";
				description.RangeBoundsMode = RangeBoundsMode.SmallerA;
				description.LengthUnits = GeoLengthUnit.Kilometer;

				description.Ranges = new Range[0];

				description.LegendTitle = "";
				description.LegendSubtitle = "";
				description.LegendRangeStrings = new string[0];
				description.UseDefaultLegendText = true;
				description.ShowLegendObjectCounts = false;
				description.LegendColumns = 1;

				description.LegendTitleFont = new RgFont();
				description.LegendSubtitleFont = new RgFont();
				description.LegendRangeStringsFont = new RgFont();

                description.LegendTitleFont.Size = 12F;
                description.LegendSubtitleFont.Size = 10F;
                description.LegendRangeStringsFont.Size = 8F;

				return description;
			}

			/// <summary>
			/// Copies all three keys, bounds mode and unit, then builds fresh arrays; null source
			/// arrays leave the default empty ones in the clone.
			/// </summary>
			public DistanceToMatchedLocationPresentationDescription DeepClone()
			{
				DistanceToMatchedLocationPresentationDescription clonedObject = DistanceToMatchedLocationPresentationDescription.CreateDefault();

				clonedObject.LocationLayerKey = LocationLayerKey;
				clonedObject.MatchColumnKey = MatchColumnKey;
				clonedObject.LocationMatchColumnKey = LocationMatchColumnKey;
				clonedObject.RangeBoundsMode = RangeBoundsMode;
				clonedObject.LengthUnits = LengthUnits;

				if (this.Ranges != null)
				{
					clonedObject.Ranges = new Range[this.Ranges.Length];

					for (int i = 0; i < clonedObject.Ranges.Length; i++)
					{
						clonedObject.Ranges[i] = Ranges[i].DeepClone();
					}
				}

				clonedObject.LegendTitle = LegendTitle;
				clonedObject.LegendSubtitle = LegendSubtitle;

				// New array with the same string references, which keeps the clone's legend text
				// array separate from this instance's.
				if (LegendRangeStrings != null)
				{
					clonedObject.LegendRangeStrings = new string[LegendRangeStrings.Length];

					for (int i = 0; i < clonedObject.LegendRangeStrings.Length; i++)
					{
						clonedObject.LegendRangeStrings[i] = LegendRangeStrings[i];
					}
				}

				clonedObject.UseDefaultLegendText = UseDefaultLegendText;
				clonedObject.ShowLegendObjectCounts = ShowLegendObjectCounts;
				clonedObject.LegendColumns = LegendColumns;
				return clonedObject;
			}

			/// <summary>
			/// Delegates to the typed Equals with both operands passed by value.
			/// </summary>
			public static bool operator==(DistanceToMatchedLocationPresentationDescription left, DistanceToMatchedLocationPresentationDescription right)
			{
				return left.Equals(right);
			}

			public static bool operator!=(DistanceToMatchedLocationPresentationDescription left, DistanceToMatchedLocationPresentationDescription right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Returns false for null and foreign types before unboxing.
			/// </summary>
			public override bool Equals(object obj)
			{
                if (!(obj is DistanceToMatchedLocationPresentationDescription))
				{
					return false;
				}
                
				return Equals((DistanceToMatchedLocationPresentationDescription)obj);
			}

			/// <summary>
			/// The three keys are checked first, then bounds mode and unit, then ranges and legend
			/// settings; the first difference returns false.
			/// </summary>
			public bool Equals(DistanceToMatchedLocationPresentationDescription other)
			{
				if (this.LocationLayerKey != other.LocationLayerKey)
				{
					return false;
				}
				if (this.MatchColumnKey != other.MatchColumnKey)
				{
					return false;
				}
				if (this.LocationMatchColumnKey != other.LocationMatchColumnKey)
				{
					return false;
				}
				if (this.RangeBoundsMode != other.RangeBoundsMode)
				{
					return false;
				}
				if (this.LengthUnits != other.LengthUnits)
				{
					return false;
				}
				if (this.Ranges == null && other.Ranges != null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges == null)
				{
					return false;
				}
				// Both non-null: lengths must match and each Range pair must satisfy MembersEqual
				// in the same position.
				if (this.Ranges != null && other.Ranges != null)
				{
					if (this.Ranges.Length != other.Ranges.Length)
					{
						return false;
					}
					for (int i = 0; i < this.Ranges.Length; i++)
					{
						if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
						{
							return false;
						}
					}
				}
				if (this.LegendTitle != other.LegendTitle)
				{
					return false;
				}
				if (this.LegendSubtitle != other.LegendSubtitle)
				{
					return false;
				}
				if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
				{
					return false;
				}
				if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
				{
					return false;
				}
				// Index-by-index string comparison after a length check.
				if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
				{
					if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
					{
						return false;
					}
					for (int i = 0; i < this.LegendRangeStrings.Length; i++)
					{
						if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
						{
							return false;
						}
					}
				}
				if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
				{
					return false;
				}
                if (this.LegendColumns != other.LegendColumns)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// One cloned brush per range, in Ranges order; an empty array when Ranges is null.
			/// </summary>
			public RgBrush[] GetBrushes()
			{
				if (this.Ranges == null)
				{
					return new RgBrush[0];
				}
				RgBrush[] result = new RgBrush[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgBrush)this.Ranges[i].Brush.Clone();
				}
				return result;
			}

			/// <summary>
			/// One cloned pen per range, in Ranges order; an empty array when Ranges is null.
			/// </summary>
			public RgPen[] GetPens()
			{
				if (this.Ranges == null)
				{
					return new RgPen[0];
				}
				RgPen[] result = new RgPen[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgPen)this.Ranges[i].Pen.Clone();
				}
				return result;
			}

			/// <summary>
			/// One cloned symbol per range, in Ranges order; an empty array when Ranges is null.
			/// </summary>
			public RgSymbol[] GetSymbols()
			{
				if (this.Ranges == null)
				{
					return new RgSymbol[0];
				}
				RgSymbol[] result = new RgSymbol[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
				}
				return result;
			}
		}
		#endregion
		#region RadialPresentationDescription
		/// <summary>
		/// Combines a location layer key, a column key and an absolute-values flag with the shared
		/// range and legend fields. It provides GetSymbols and GetBrushes but no GetPens.
		/// </summary>
		[Serializable]
		public struct RadialPresentationDescription
		{
			public string LocationLayerKey;
			public string ColumnKey;
			/// <summary>
			/// False by default; copied by DeepClone and compared in Equals right after ColumnKey.
			/// </summary>
			public bool UseAbsoluteValues;
			public RangeBoundsMode RangeBoundsMode;
			public Range[] Ranges;
			public string LegendTitle;
			public string LegendSubtitle;
			public string[] LegendRangeStrings;
			public bool UseDefaultLegendText;
			public bool ShowLegendObjectCounts;
			public int LegendColumns;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendTitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendSubtitleFont;
            [Obsolete("Set formatting directly on MapLegendElement.")]
			public RgFont LegendRangeStringsFont;

			/// <summary>
			/// Sets each font's size right after creating it; the values (12, 10, 8) match the
			/// other CreateDefault methods.
			/// </summary>
			public static RadialPresentationDescription CreateDefault()
			{
				RadialPresentationDescription description = new RadialPresentationDescription();

				description.LocationLayerKey = "";
				description.ColumnKey = "-2147483648";
				description.UseAbsoluteValues = false;
				description.RangeBoundsMode = RangeBoundsMode.SmallerA;
				description.Ranges = new Range[0];

				description.LegendTitle = "";
				description.LegendSubtitle = "";
				description.LegendRangeStrings = new string[0];
				description.UseDefaultLegendText = true;
				description.ShowLegendObjectCounts = false;
				description.LegendColumns = 1;

				description.LegendTitleFont = new RgFont();
				description.LegendTitleFont.Size = 12F;
				description.LegendSubtitleFont = new RgFont();
				description.LegendSubtitleFont.Size = 10F;
				description.LegendRangeStringsFont = new RgFont();
				description.LegendRangeStringsFont.Size = 8F;

				return description;
			}

			/// <summary>
			/// Copies the layer key, column key, flag and bounds mode, then rebuilds both arrays;
			/// null sources leave the default empty arrays.
			/// </summary>
			public RadialPresentationDescription DeepClone()
			{
				RadialPresentationDescription clonedObject = RadialPresentationDescription.CreateDefault();

				clonedObject.LocationLayerKey = LocationLayerKey;
				clonedObject.ColumnKey = ColumnKey;
				clonedObject.UseAbsoluteValues = UseAbsoluteValues;
				clonedObject.RangeBoundsMode = RangeBoundsMode;

				if (this.Ranges != null)
				{
					clonedObject.Ranges = new Range[this.Ranges.Length];

					for (int i = 0; i < clonedObject.Ranges.Length; i++)
					{
						// Each range is copied through Range.DeepClone rather than shared.
						clonedObject.Ranges[i] = this.Ranges[i].DeepClone();
					}
				}

				clonedObject.LegendTitle = LegendTitle;
				clonedObject.LegendSubtitle = LegendSubtitle;

				if (LegendRangeStrings != null)
				{
					clonedObject.LegendRangeStrings = new string[LegendRangeStrings.Length];

					for (int i = 0; i < clonedObject.LegendRangeStrings.Length; i++)
					{
						clonedObject.LegendRangeStrings[i] = LegendRangeStrings[i];
					}
				}
				
				clonedObject.UseDefaultLegendText = UseDefaultLegendText;
				clonedObject.ShowLegendObjectCounts = ShowLegendObjectCounts;
				clonedObject.LegendColumns = LegendColumns;
				return clonedObject;
			}

			/// <summary>
			/// Routes to the typed Equals with both operands passed by value.
			/// </summary>
			public static bool operator==(RadialPresentationDescription left, RadialPresentationDescription right)
			{
				return left.Equals(right);
			}

			public static bool operator!=(RadialPresentationDescription left, RadialPresentationDescription right)
			{
				return !(left == right);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Null or another type gives false; otherwise the typed overload decides.
			/// </summary>
			public override bool Equals(object obj)
			{
                if (!(obj is RadialPresentationDescription))
				{
					return false;
				}
                
				return Equals((RadialPresentationDescription)obj);
			}

			/// <summary>
			/// Compares LocationLayerKey, ColumnKey, UseAbsoluteValues and RangeBoundsMode, then
			/// ranges and legend settings, returning false at the first mismatch.
			/// </summary>
			public bool Equals(RadialPresentationDescription other)
			{
				if (this.LocationLayerKey != other.LocationLayerKey)
				{
					return false;
				}
				if (this.ColumnKey != other.ColumnKey)
				{
					return false;
				}
				if (this.UseAbsoluteValues != other.UseAbsoluteValues)
				{
					return false;
				}
				if (this.RangeBoundsMode != other.RangeBoundsMode)
				{
					return false;
				}
				if (this.Ranges == null && other.Ranges != null)
				{
					return false;
				}
				if (this.Ranges != null && other.Ranges == null)
				{
					return false;
				}
				// Length check first, then an index-by-index MembersEqual comparison, so reordered
				// ranges are unequal.
				if (this.Ranges != null && other.Ranges != null)
				{
					if (this.Ranges.Length != other.Ranges.Length)
					{
						return false;
					}
					for (int i = 0; i < this.Ranges.Length; i++)
					{
						if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
						{
							return false;
						}
					}
				}
				if (this.LegendTitle != other.LegendTitle)
				{
					return false;
				}
				if (this.LegendSubtitle != other.LegendSubtitle)
				{
					return false;
				}
				if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
				{
					return false;
				}
				if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
				{
					return false;
				}
				// Legend strings must match in count and in text at every index.
				if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
				{
					if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
					{
						return false;
					}
					for (int i = 0; i < this.LegendRangeStrings.Length; i++)
					{
						if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
						{
							return false;
						}
					}
				}
				if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
				{
					return false;
				}
                if (this.LegendColumns != other.LegendColumns)
                {
                    return false;
                }
				return true;
			}

			/// <summary>
			/// Returns a cloned symbol for each range in order; with two ranges, the result holds
			/// their two symbols at indexes 0 and 1.
			/// </summary>
			public RgSymbol[] GetSymbols()
			{
				if (this.Ranges == null)
				{
					return new RgSymbol[0];
				}
				RgSymbol[] result = new RgSymbol[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
				}
				return result;
			}

			/// <summary>
			/// Returns a cloned brush for each range in order, or an empty array when Ranges is
			/// null.
			/// </summary>
			public RgBrush[] GetBrushes()
			{
				if (this.Ranges == null)
				{
					return new RgBrush[0];
				}
				RgBrush[] result = new RgBrush[this.Ranges.Length];

				for (int i = 0; i < result.Length; i++)
				{
					result[i] = (RgBrush)this.Ranges[i].Brush.Clone();
				}
				return result;
			}
		}
		#endregion
}
