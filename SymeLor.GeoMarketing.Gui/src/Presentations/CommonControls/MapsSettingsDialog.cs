/*
 * Provides data containers for map layer settings and for single layer objects.
 * MapLayerSettingsControlData pairs each setting with a Valid flag. Its MembersEqual first
 * requires the flags to match and then compares a value only when its flag is set, so values
 * behind a cleared flag are ignored. LayerElementSettingsControlData holds one table row read by
 * InitTableDataFrom, together with label and point geometry. Both types provide DeepClone and
 * MembersEqual.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Data container for a MapLayerSettingsControl, containing all properties of a
	/// MapElement relevant for editing.
	/// </summary>
	internal struct MapLayerSettingsControlData
    {
		public string Name;
		/// <summary>
		/// When a Valid flag is false, its value takes no part in MembersEqual. For example,
		/// NameValid false with names "A" and "B" still compares equal.
		/// </summary>
		public bool NameValid;

		/// <summary>
		/// Compared entry by entry on ColumnKey, Prefix and Suffix; DeepClone rebuilds the entries
		/// from these three values.
		/// </summary>
		public QuickInfoDescription[] QuickInfos;
		public bool QuickInfosValid;

		public VisibilityRange ObjectVisibilityRange;
		public bool ObjectVisibilityRangeValid;

		public VisibilityRange LabelVisibilityRange;
		public bool LabelVisibilityRangeValid;

		public bool Visible;
		public bool VisibleValid;

		public bool SymbolsConstant;
		public bool SymbolsConstantValid;

		public bool LinesConstant;
		public bool LinesConstantValid;

		public bool FontsConstant;
		public bool FontsConstantValid;

		public bool LabelsOnTop;
		public bool LabelsOnTopValid;

		public bool CheckOverlappingLabelsGlobal;
		public bool CheckOverlappingLabelsGlobalValid;

		public string SkinID;
		public bool SkinIDValid;

		public float BackgroundScaleFactor;
		public bool BackgroundScaleFactorValid;

        public MapLayerSettingsControlData DeepClone()
        {
            MapLayerSettingsControlData result = new MapLayerSettingsControlData();

			result.Name = this.Name;
			result.NameValid = this.NameValid;

			// A null QuickInfos stays null in the clone, keeping the null versus empty distinction
			// that MembersEqual checks.
			if (this.QuickInfos != null)
			{
				result.QuickInfos = new QuickInfoDescription[this.QuickInfos.Length];
				for (int iA = 0; iA < this.QuickInfos.Length; iA++)
				{
					// A new QuickInfoDescription is built for each entry, so only ColumnKey,
					// Prefix and Suffix carry over to the clone.
					result.QuickInfos[iA] = new QuickInfoDescription(
						this.QuickInfos[iA].ColumnKey,
						this.QuickInfos[iA].Prefix,
						this.QuickInfos[iA].Suffix);
				}
			}
			result.QuickInfosValid = this.QuickInfosValid;

			result.ObjectVisibilityRange = this.ObjectVisibilityRange;
			result.ObjectVisibilityRangeValid = this.ObjectVisibilityRangeValid;

			result.LabelVisibilityRange = this.LabelVisibilityRange;
			result.LabelVisibilityRangeValid = this.LabelVisibilityRangeValid;

			result.Visible = this.Visible;
			result.VisibleValid = this.VisibleValid;

			result.SymbolsConstant = this.SymbolsConstant;
			result.SymbolsConstantValid = this.SymbolsConstantValid;

			result.LinesConstant = this.LinesConstant;
			result.LinesConstantValid = this.LinesConstantValid;

			result.FontsConstant = this.FontsConstant;
			result.FontsConstantValid = this.FontsConstantValid;

			result.LabelsOnTop = this.LabelsOnTop;
			result.LabelsOnTopValid = this.LabelsOnTopValid;

			result.CheckOverlappingLabelsGlobal = this.CheckOverlappingLabelsGlobal;
			result.CheckOverlappingLabelsGlobalValid = this.CheckOverlappingLabelsGlobalValid;

			result.SkinID = this.SkinID;
			result.SkinIDValid = this.SkinIDValid;

			result.BackgroundScaleFactor = this.BackgroundScaleFactor;
			result.BackgroundScaleFactorValid = this.BackgroundScaleFactorValid;

            return result;
        }

		public bool MembersEqual(MapLayerSettingsControlData other)
		{

			// The flags are compared before the values, so a setting that is valid on one side
			// only makes the copies unequal whatever its value.
			if (this.NameValid != other.NameValid) { return false; }
			if (this.NameValid)
			{
				if (this.Name != other.Name) { return false; }
			}

			if (this.QuickInfosValid != other.QuickInfosValid) { return false; }
			if (this.QuickInfosValid)
			{
				// When QuickInfos is valid, a null array and a zero-length array count as unequal.
				if (this.QuickInfos == null && other.QuickInfos != null) { return false; }
				if (this.QuickInfos != null && other.QuickInfos == null) { return false; }
				if (this.QuickInfos != null && other.QuickInfos != null)
				{
					if (this.QuickInfos.Length != other.QuickInfos.Length) { return false; }
					// The comparison follows position, so reordering the quick infos counts as a
					// change.
					for (int iA = 0; iA < this.QuickInfos.Length; iA++)
					{
						if (this.QuickInfos[iA].ColumnKey != other.QuickInfos[iA].ColumnKey) { return false; }
						if (this.QuickInfos[iA].Prefix != other.QuickInfos[iA].Prefix) { return false; }
						if (this.QuickInfos[iA].Suffix != other.QuickInfos[iA].Suffix) { return false; }
					}
				}
			}

			if (this.ObjectVisibilityRangeValid != other.ObjectVisibilityRangeValid) { return false; }
			if (this.ObjectVisibilityRangeValid)
			{
				// Visibility ranges are compared only through FromScale and ToScale.
				if (this.ObjectVisibilityRange.FromScale != other.ObjectVisibilityRange.FromScale) { return false; }
				if (this.ObjectVisibilityRange.ToScale != other.ObjectVisibilityRange.ToScale) { return false; }
			}

			if (this.LabelVisibilityRangeValid != other.LabelVisibilityRangeValid) { return false; }
			if (this.LabelVisibilityRangeValid)
			{
				if (this.LabelVisibilityRange.FromScale != other.LabelVisibilityRange.FromScale) { return false; }
				if (this.LabelVisibilityRange.ToScale != other.LabelVisibilityRange.ToScale) { return false; }
			}

			if (this.VisibleValid != other.VisibleValid) { return false; }
			if (this.VisibleValid)
			{
				if (this.Visible != other.Visible) { return false; }
			}

			if (this.SymbolsConstantValid != other.SymbolsConstantValid) { return false; }
			if (this.SymbolsConstantValid)
			{
				if (this.SymbolsConstant != other.SymbolsConstant) { return false; }
			}

			if (this.LinesConstantValid != other.LinesConstantValid) { return false; }
			if (this.LinesConstantValid)
			{
				if (this.LinesConstant != other.LinesConstant) { return false; }
			}

			if (this.FontsConstantValid != other.FontsConstantValid) { return false; }
			if (this.FontsConstantValid)
			{
				if (this.FontsConstant != other.FontsConstant) { return false; }
			}

			if (this.LabelsOnTopValid != other.LabelsOnTopValid) { return false; }
			if (this.LabelsOnTopValid)
			{
				if (this.LabelsOnTop != other.LabelsOnTop) { return false; }
			}

			if (this.CheckOverlappingLabelsGlobalValid != other.CheckOverlappingLabelsGlobalValid) { return false; }
			if (this.CheckOverlappingLabelsGlobalValid)
			{
				if (this.CheckOverlappingLabelsGlobal != other.CheckOverlappingLabelsGlobal) { return false; }
			}

			if (this.SkinIDValid != other.SkinIDValid) { return false; }
			if (this.SkinIDValid)
			{
				if (this.SkinID != other.SkinID) { return false; }
			}

			if (this.BackgroundScaleFactorValid != other.BackgroundScaleFactorValid) { return false; }
			if (this.BackgroundScaleFactorValid)
			{
				// Float comparison is exact, so even a tiny difference in the scale factor counts
				// as a change.
				if (this.BackgroundScaleFactor != other.BackgroundScaleFactor) { return false; }
			}

			return true;
		}
    }


	/// <summary>
	/// Microdata container for LayerElementSettingsControl
	/// </summary>
	internal struct LayerElementSettingsControlData
	{

		/// <summary>
		/// Holds one value per layer column, indexed by column position.
		/// </summary>
		public object[] Data;

		public Point LabelPoint;

		public float LabelAngle;

		public Point PointPosition;

		/// <summary>
		/// Returns the data of a table objecs as object[].
		/// </summary>
		/// <param name="layer">Layer containing the table object.</param>
		/// <param name="objectIndex">Index of the table object.</param>
		public void InitTableDataFrom(Layer layer, int objectIndex)
		{
			// The array is sized to the layer's current column count, so Data[i] belongs to column
			// i. For example, 4 columns give a 4-element array filled by GetValue(objectIndex, 0)
			// to GetValue(objectIndex, 3).
			Data = new object[layer.Columns.Count];
			for (int iColumn = 0; iColumn < layer.Columns.Count; iColumn++)
			{
				Data[iColumn] = layer.GetValue(objectIndex, iColumn);
			}
		}

		public LayerElementSettingsControlData DeepClone()
		{
			LayerElementSettingsControlData data = new LayerElementSettingsControlData();

			if (this.Data != null)
			{
				data.Data = new object[this.Data.Length];
				for (int i = 0; i < data.Data.Length; i++)
				{
					// Only the element references are copied, so any mutable cell object is shared
					// between the original and the clone.
					data.Data[i] = this.Data[i];
				}
			}
			data.LabelPoint = this.LabelPoint;
			data.LabelAngle = this.LabelAngle;
			data.PointPosition = this.PointPosition;
			return data;
		}

		/// <summary>
		/// Return true if all members are equal on value-basis.
		/// </summary>
		public bool MembersEqual(LayerElementSettingsControlData other)
		{
			if (this.Data == null && other.Data != null) { return false; }
			if (this.Data != null && other.Data == null) { return false; }
			if(this.Data != null && other.Data != null)
			{
				if (this.Data.Length != other.Data.Length) { return false; }
				for (int i = 0; i < this.Data.Length; i++)
				{
					// object.Equals accepts nulls and compares boxed values by type and value:
					// boxed int 5 equals boxed int 5, but int 5 and double 5.0 differ.
					if (!object.Equals(this.Data[i], other.Data[i])) { return false; }
				}
			}

			if (this.LabelPoint.X != other.LabelPoint.X) { return false; }
			if (this.LabelPoint.Y != other.LabelPoint.Y) { return false; }

			// The angle is compared exactly, like the other float fields.
			if (this.LabelAngle != other.LabelAngle) { return false; }

			if (this.PointPosition.X != other.PointPosition.X) { return false; }
			if (this.PointPosition.Y != other.PointPosition.Y) { return false; }

			return true;
		}
	}
}
