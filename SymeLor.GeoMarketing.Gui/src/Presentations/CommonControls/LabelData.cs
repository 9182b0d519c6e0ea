using System;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Datastructure to edit/save/load label settings.
	/// </summary>
	internal struct LabelData
	{
		/// <summary>columns for the label from the selected source layer</summary>
		public string[] LabelColumnKeys;

		/// <summary>format description to use when reading/combining LabelColumnKeys</summary>
		public CombinedLabelFormat CombinedLabelFormat;

		/// <summary>OverlapControl on/off</summary>
		public bool OverlapControlActive;

		/// <summary>Constant font size or not</summary>
		public bool FontSizeConstant;

		/// <summary>Labels show on top or not</summary>
		public bool LabelsOnTop;

		/// <summary>VisibilityRange of the label</summary>
		public VisibilityRange LabelVisibilityRange;

		/// <summary>distance of the label to the point</summary>
		public int LabelDistance;

		/// <summary>
		/// The key array is copied element by element, so the clone can be edited without touching
		/// this instance. A null array stays null.
		/// </summary>
		public LabelData DeepClone()
		{
			LabelData data = new LabelData();

			if (this.LabelColumnKeys != null)
			{
				data.LabelColumnKeys = new string[this.LabelColumnKeys.Length];
				for (int i = 0; i < data.LabelColumnKeys.Length; i++)
				{
					data.LabelColumnKeys[i] = this.LabelColumnKeys[i];
				}
			}
			else
			{
				data.LabelColumnKeys = null;
			}

			// CombinedLabelFormat is deep-cloned. The remaining members are assigned directly.
			data.CombinedLabelFormat = this.CombinedLabelFormat.DeepClone();
			data.OverlapControlActive = this.OverlapControlActive;
			data.FontSizeConstant = this.FontSizeConstant;
			data.LabelsOnTop = this.LabelsOnTop;
			data.LabelVisibilityRange = this.LabelVisibilityRange;
			data.LabelDistance = this.LabelDistance;
			return data;
		}

		#region Equality operators

		/// <summary>Comparison operator (on value-basis).</summary>
		public static bool operator ==(LabelData left, LabelData right)
		{
			// Overload resolution picks Equals(LabelData), so the operators compare field by
			// field.
			return left.Equals(right);
		}

		/// <summary>Comparison operator (on value-basis).</summary>
		public static bool operator !=(LabelData left, LabelData right)
		{
			return !(left == right);
		}

		/// <summary>Returns the hash code for this instance.</summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				if (this.LabelColumnKeys != null)
				{
					foreach (string key in this.LabelColumnKeys)
					{
						hash = hash * 31 + (key != null ? key.GetHashCode() : 0);
					}
				}
				hash = hash * 31 + this.OverlapControlActive.GetHashCode();
				hash = hash * 31 + this.FontSizeConstant.GetHashCode();
				hash = hash * 31 + this.LabelsOnTop.GetHashCode();
				hash = hash * 31 + this.LabelDistance;
				return hash;
			}
		}

		/// <summary>Indicates whether this instance and a specified object are equal.</summary>
		public override bool Equals(object obj)
		{
			// Any object that is not a LabelData, including null, is unequal.
			if (!(obj is LabelData))
			{
				return false;
			}
			return this.Equals((LabelData)obj);
		}

		/// <summary>Returns a value indicating whether this instance is equal to a specified value.</summary>
		/// <param name="other">An value.</param>
		public bool Equals(LabelData other)
		{
			// A null key array differs from an empty one. Keys are compared in order, so the same
			// keys in a different order are unequal.
			if (this.LabelColumnKeys == null && other.LabelColumnKeys != null
				|| this.LabelColumnKeys != null && other.LabelColumnKeys == null)
			{
				return false;
			}

			if (this.LabelColumnKeys != null && other.LabelColumnKeys != null)
			{
				if (this.LabelColumnKeys.Length != other.LabelColumnKeys.Length)
				{
					return false;
				}
				for (int i = 0; i < this.LabelColumnKeys.Length; i++)
				{
					if (this.LabelColumnKeys[i] != other.LabelColumnKeys[i])
					{
						return false;
					}
				}
			}
			// This uses the inequality defined by CombinedLabelFormat itself.
			if (this.CombinedLabelFormat != other.CombinedLabelFormat)
			{
				return false;
			}
			if (this.OverlapControlActive != other.OverlapControlActive)
			{
				return false;
			}
			if (this.FontSizeConstant != other.FontSizeConstant)
			{
				return false;
			}
			if (this.LabelsOnTop != other.LabelsOnTop)
			{
				return false;
			}
			// Visibility ranges are compared by their FromScale and ToScale bounds.
			if (this.LabelVisibilityRange.FromScale != other.LabelVisibilityRange.FromScale)
			{
				return false;
			}
			if (this.LabelVisibilityRange.ToScale != other.LabelVisibilityRange.ToScale)
			{
				return false;
			}
			if (this.LabelDistance != other.LabelDistance)
			{
				return false;
			}

			return true;
		}

		#endregion
	}
}
