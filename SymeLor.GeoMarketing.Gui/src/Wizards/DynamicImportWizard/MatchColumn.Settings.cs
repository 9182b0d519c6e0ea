using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	/// <summary>
	/// The settings of the step: the source column (cbSource) is matched with a column of the
	/// target layer (cbTarget); the step fills the controls from the first match configuration
	/// of the handler and writes them back to it.
	/// </summary>
	internal partial class MatchColumn
	{
		private void MatchColumn_ShowStep(object sender, ShowStepEventArgs e)
		{
			_Initialized = false;
			_SetCompareOption = true;

			MatchColumnConfiguration? match = MatchColumnSettings.Fill(cbSource, cbTarget, _DataHandler.Source.Schema, _DataHandler.TargetLayer, _DataHandler.FirstPointConfiguration,
				target => ckbUsePOBoxData.Enabled = target.SupportsAdditionalMatchings);

			_SetCompareOption = false;
			if (match.HasValue)
			{
				rbCompareAsText.Checked = match.Value.CompareAsText;
				rbCompareNumeric.Checked = !match.Value.CompareAsText;
				nudCutDigits.Value = Math.Max(nudCutDigits.Minimum, Math.Min(nudCutDigits.Maximum, match.Value.TrimmedCharacters));
				ckbUsePOBoxData.Checked = match.Value.UseAdditionalMatchings && ckbUsePOBoxData.Enabled;
				SelectMatchType(match.Value.MatchType);
			}
			else
			{
				SetCompareOption();
			}
			_Initialized = true;
			UpdateDataImporter();

			PreviousStep = ((DynamicImportWizard)e.Wizard).GetPreviousStep(this);
			NextStep = ((DynamicImportWizard)e.Wizard).GetNextStep(this);
		}

		/// <summary>
		/// Compares as text unless both the source and the target column hold numbers.
		/// </summary>
		private void SetCompareOption()
		{
			if (cbSource.SelectedIndex < 0 || !(cbTarget.SelectedItem is ColumnWrapper))
				return;

			_SetCompareOption = true;
			bool numeric = MatchColumnSettings.CompareNumeric(cbSource, cbTarget, _DataHandler.Source.Schema);
			rbCompareNumeric.Checked = numeric;
			rbCompareAsText.Checked = !numeric;
			_SetCompareOption = false;
		}

		private void SelectMatchType(MatchType matchType)
		{
			for (int i = 0; i < cbNotFoundAction.Items.Count; i++)
			{
				if (((MatchTypeWrapper)cbNotFoundAction.Items[i]).MatchType == matchType)
				{
					cbNotFoundAction.SelectedIndex = i;
					return;
				}
			}
			if (cbNotFoundAction.Items.Count > 0)
				cbNotFoundAction.SelectedIndex = 0;
		}

		/// <summary>
		/// Writes the chosen match to the first match configuration of the handler.
		/// </summary>
		private void UpdateDataImporter()
		{
			if (!_Initialized || cbSource.SelectedIndex < 0 || !(cbTarget.SelectedItem is ColumnWrapper))
				return;

			MatchColumnConfiguration match = MatchColumnSettings.CreateMatch(cbSource, cbTarget, _DataHandler.Source.Schema, _DataHandler.TargetLayer, rbCompareAsText.Checked, (int)nudCutDigits.Value);
			match.MatchType = cbNotFoundAction.SelectedItem == null ? MatchType.Exact : ((MatchTypeWrapper)cbNotFoundAction.SelectedItem).MatchType;
			match.UseAdditionalMatchings = ckbUsePOBoxData.Enabled && ckbUsePOBoxData.Checked;
			// A running match (the column step's target starts one) is stopped before the new one is set.
			_DataHandler.ResetMatching();
			_DataHandler.FirstPointConfiguration = MatchColumnSettings.WithMatch(_DataHandler.FirstPointConfiguration, match);
		}
	}
}
