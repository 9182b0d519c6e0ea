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

			MatchColumnConfiguration? match = MatchColumnSettings.Fill(cbSource, cbTarget, _TransferHandler.Source.Schema, _TransferHandler.TargetLayer, _TransferHandler.FirstPointConfiguration, null);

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
			bool numeric = MatchColumnSettings.CompareNumeric(cbSource, cbTarget, _TransferHandler.Source.Schema);
			rbCompareNumeric.Checked = numeric;
			rbCompareAsText.Checked = !numeric;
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

			MatchColumnConfiguration match = MatchColumnSettings.CreateMatch(cbSource, cbTarget, _TransferHandler.Source.Schema, _TransferHandler.TargetLayer, rbCompareAsText.Checked, (int)nudCutDigits.Value);
			match.MatchType = MatchType.Exact;
			// The way of matching stays the one the step before set (by key column). The match the
			// column step's preview started is reset first, as the importer refuses a new
			// configuration while it matches.
			_TransferHandler.ResetMatching();
			MatchConfiguration config = _TransferHandler.FirstPointConfiguration;
			config.MatchColumns = new MatchColumnConfiguration[] { match };
			_TransferHandler.FirstPointConfiguration = config;
		}
	}
}
