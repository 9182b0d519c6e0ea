using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards
{
	/// <summary>
	/// The column matching the import wizard's MatchColumn step and the data transfer wizard's
	/// DataTransferMatchColumns step share: the source column (cbSource) is matched with a column
	/// of the target layer (cbTarget), filled from and written back to the first match
	/// configuration of the step's handler.
	/// </summary>
	internal static class MatchColumnSettings
	{
		/// <summary>
		/// Fills cbSource with the source columns and cbTarget with the target layer's columns
		/// (loading the layer for this if needed; whileLoaded runs while it is loaded) and selects
		/// the stored match, else the first columns. Returns the stored match, if any.
		/// </summary>
		internal static MatchColumnConfiguration? Fill(ComboBox cbSource, ComboBox cbTarget, SourceColumnDescription[] schema, Layer target, MatchConfiguration config, Action<Layer> whileLoaded)
		{
			cbSource.Items.Clear();
			foreach (SourceColumnDescription scd in schema)
				cbSource.Items.Add(scd.Name);

			cbTarget.Items.Clear();
			bool openedLocal = false;
			if (target != null && !target.IsLocalOpen)
			{
				target.Project.LoadResource(target);
				openedLocal = true;
			}
			if (target != null)
			{
				foreach (Column col in target.Columns)
					cbTarget.Items.Add(new ColumnWrapper(col));
				if (whileLoaded != null)
					whileLoaded(target);
			}
			if (openedLocal)
				target.Project.CloseResource(target);

			// The stored match is shown again; without one the first columns are chosen.
			MatchColumnConfiguration? match = null;
			if (config.MatchColumns != null && config.MatchColumns.Length > 0)
				match = config.MatchColumns[0];

			cbSource.SelectedIndex = -1;
			for (int i = 0; i < schema.Length && match.HasValue; i++)
				if (schema[i].Index == match.Value.SourceColumnIndex)
					cbSource.SelectedIndex = i;
			if (cbSource.SelectedIndex < 0 && cbSource.Items.Count > 0)
				cbSource.SelectedIndex = 0;

			cbTarget.SelectedIndex = -1;
			for (int i = 0; i < cbTarget.Items.Count && match.HasValue; i++)
				if (((ColumnWrapper)cbTarget.Items[i]).ColumnKey == match.Value.LayerColumnKey)
					cbTarget.SelectedIndex = i;
			if (cbTarget.SelectedIndex < 0 && cbTarget.Items.Count > 0)
				cbTarget.SelectedIndex = 0;
			return match;
		}

		/// <summary>
		/// Compares numerically only when both the source and the target column hold numbers.
		/// </summary>
		internal static bool CompareNumeric(ComboBox cbSource, ComboBox cbTarget, SourceColumnDescription[] schema)
		{
			ColumnType sourceType = schema[cbSource.SelectedIndex].Type;
			bool sourceNumeric = sourceType == ColumnType.Integer || sourceType == ColumnType.LongInteger;
			bool targetNumeric = ((ColumnWrapper)cbTarget.SelectedItem).ColumnType == LayerColumnType.Integer;
			return sourceNumeric && targetNumeric;
		}

		/// <summary>
		/// The chosen match of the two combo boxes against the target layer.
		/// </summary>
		internal static MatchColumnConfiguration CreateMatch(ComboBox cbSource, ComboBox cbTarget, SourceColumnDescription[] schema, Layer target, bool compareAsText, int trimmedCharacters)
		{
			MatchColumnConfiguration match = new MatchColumnConfiguration();
			match.Layer = target;
			match.LayerColumnKey = ((ColumnWrapper)cbTarget.SelectedItem).ColumnKey;
			match.LayerColumnName = ((ColumnWrapper)cbTarget.SelectedItem).ColumnName;
			match.SourceColumnIndex = schema[cbSource.SelectedIndex].Index;
			match.CompareAsText = compareAsText;
			match.TrimmedCharacters = trimmedCharacters;
			return match;
		}

		/// <summary>
		/// The configuration matching by this one column.
		/// </summary>
		internal static MatchConfiguration WithMatch(MatchConfiguration config, MatchColumnConfiguration match)
		{
			config.MatchMode = ImportPositionMode.Match;
			config.MatchColumns = new MatchColumnConfiguration[] { match };
			return config;
		}
	}
}
