using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
	/// <summary>
	/// The settings of the step: the key column of the source (cbSource) is matched with a column
	/// of the target layer (cbTarget); the step fills the controls from the first match
	/// configuration of the transfer handler and writes them back to it.
	/// </summary>
	internal partial class DataTransferMatchColumns
	{
		private void MatchColumns_ShowStep(object sender, ShowStepEventArgs e)
		{
			_Initialized = false;
			_SetCompareOption = true;

			SourceColumnDescription[] schema = _TransferHandler.Source.Schema;
			cbSource.Items.Clear();
			foreach (SourceColumnDescription scd in schema)
				cbSource.Items.Add(scd.Name);

			cbTarget.Items.Clear();
			Layer target = _TransferHandler.TargetLayer;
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
			}
			if (openedLocal)
				target.Project.CloseResource(target);

			// The stored match is shown again; without one the first columns are chosen.
			MatchConfiguration config = _TransferHandler.FirstPointConfiguration;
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

			_SetCompareOption = false;
			if (match.HasValue)
			{
				rbCompareAsText.Checked = match.Value.CompareAsText;
				rbCompareNumeric.Checked = !match.Value.CompareAsText;
				nudCutDigits.Value = Math.Max(nudCutDigits.Minimum, Math.Min(nudCutDigits.Maximum, match.Value.TrimmedCharacters));
			}
			else
			{
				SetCompareOption();
			}
			_Initialized = true;
			UpdateDataImporter();

			PreviousStep = ((DynamicDataTransferWizard)e.Wizard).GetPreviousStep(this);
			NextStep = ((DynamicDataTransferWizard)e.Wizard).GetNextStep(this);
		}

		/// <summary>
		/// Compares as text unless both the source and the target column hold numbers.
		/// </summary>
		private void SetCompareOption()
		{
			if (cbSource.SelectedIndex < 0 || !(cbTarget.SelectedItem is ColumnWrapper))
				return;

			_SetCompareOption = true;
			ColumnType sourceType = _TransferHandler.Source.Schema[cbSource.SelectedIndex].Type;
			bool sourceNumeric = sourceType == ColumnType.Integer || sourceType == ColumnType.LongInteger;
			bool targetNumeric = ((ColumnWrapper)cbTarget.SelectedItem).ColumnType == LayerColumnType.Integer;
			rbCompareNumeric.Checked = sourceNumeric && targetNumeric;
			rbCompareAsText.Checked = !(sourceNumeric && targetNumeric);
			_SetCompareOption = false;
		}

		/// <summary>
		/// Writes the chosen match to the first match configuration of the transfer handler; a
		/// source row without a partner is not transferred (exact matching only).
		/// </summary>
		private void UpdateDataImporter()
		{
			if (!_Initialized || cbSource.SelectedIndex < 0 || !(cbTarget.SelectedItem is ColumnWrapper))
				return;

			MatchColumnConfiguration match = new MatchColumnConfiguration();
			match.Layer = _TransferHandler.TargetLayer;
			match.LayerColumnKey = ((ColumnWrapper)cbTarget.SelectedItem).ColumnKey;
			match.LayerColumnName = ((ColumnWrapper)cbTarget.SelectedItem).ColumnName;
			match.SourceColumnIndex = _TransferHandler.Source.Schema[cbSource.SelectedIndex].Index;
			match.CompareAsText = rbCompareAsText.Checked;
			match.TrimmedCharacters = (int)nudCutDigits.Value;
			match.MatchType = MatchType.Exact;

			MatchConfiguration config = _TransferHandler.FirstPointConfiguration;
			config.MatchMode = ImportPositionMode.Match;
			config.MatchColumns = new MatchColumnConfiguration[] { match };
			_TransferHandler.FirstPointConfiguration = config;
		}
	}
}
