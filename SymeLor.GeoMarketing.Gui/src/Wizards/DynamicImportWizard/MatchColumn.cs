/*
 * Lets the user choose how unmatched values are handled when a source column is matched against a
 * target column. There are two lists of match types: text comparison offers exact, next and
 * previous, and numeric comparison adds nearest. Handle_Changed is wired to the combo boxes, the
 * radio buttons and the numeric field. A checked radio button rebuilds the match-type list. Any of
 * these changes then calls UpdateDataImporter, unless the _SetCompareOption flag is set. When the
 * step is validated, its previous and next steps are taken from the wizard.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	internal partial class MatchColumn : BaseExteriorStep
	{
		private bool _Initialized;
		private DynamicImportHandler _DataHandler;
		private MatchTypeWrapper[] _TextModeItems;
		private MatchTypeWrapper[] _NumericModeItems;
		/// <summary>
		/// While this flag is true, Handle_Changed returns before calling UpdateDataImporter.
		/// </summary>
		private bool _SetCompareOption;

		public MatchColumn()
		{
			InitializeComponent();
			InitializeStrings();
			// The designer checks rbCompareAsText before its CheckedChanged is hooked and before the
			// lists exist, so the list of the initial text mode is filled here.
			Handle_Changed(rbCompareAsText, EventArgs.Empty);
		}

		private void InitializeStrings()
		{
			StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_MatchColumns_Title");
			StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_MatchColumns_Description");

			// The numeric list matches the text list in its first three entries and adds Nearest
			// at the end.
			_NumericModeItems = new MatchTypeWrapper[4];
			_NumericModeItems[0] = new MatchTypeWrapper();
			_NumericModeItems[0].MatchType = MatchType.ExactSaveErrors;
			_NumericModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");
			_NumericModeItems[1] = new MatchTypeWrapper();
			_NumericModeItems[1].MatchType = MatchType.Next;
			_NumericModeItems[1].Text = GuiManager.StringTable.Get("MatchNext");
			_NumericModeItems[2] = new MatchTypeWrapper();
			_NumericModeItems[2].MatchType = MatchType.Previous;
			_NumericModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious");
			_NumericModeItems[3] = new MatchTypeWrapper();
			_NumericModeItems[3].MatchType = MatchType.Nearest;
			_NumericModeItems[3].Text = GuiManager.StringTable.Get("MatchNearest");

			_TextModeItems = new MatchTypeWrapper[3];
			_TextModeItems[0] = new MatchTypeWrapper();
			_TextModeItems[0].MatchType = MatchType.ExactSaveErrors;
			_TextModeItems[0].Text = GuiManager.StringTable.Get("MatchExactSaveErrors");
			_TextModeItems[1] = new MatchTypeWrapper();
			_TextModeItems[1].MatchType = MatchType.Next;
			_TextModeItems[1].Text = GuiManager.StringTable.Get("MatchNext");
			_TextModeItems[2] = new MatchTypeWrapper();
			_TextModeItems[2].MatchType = MatchType.Previous;
			_TextModeItems[2].Text = GuiManager.StringTable.Get("MatchPrevious");
		}

		public void Initialize(DynamicImportHandler dataHandler)
		{
			_DataHandler = dataHandler;
		}

		private void Handle_Changed(object sender, EventArgs e)
		{
			// A radio button fires CheckedChanged both when it is unchecked and when it is
			// checked, so only the newly checked one rebuilds the list.
			if (sender is RadioButton && ((RadioButton)sender).Checked)
			{
				// Keeps the previous match type if the new list contains it. For example, Nearest
				// in numeric mode is not in the text list, so switching to text selects index 0,
				// ExactSaveErrors.
				MatchType oldType = MatchType.ExactSaveErrors;
				if (cbNotFoundAction.SelectedItem != null)
					oldType = ((MatchTypeWrapper) cbNotFoundAction.SelectedItem).MatchType;

				cbNotFoundAction.Items.Clear();
				if (this.rbCompareAsText.Checked)
				{
					cbNotFoundAction.Items.AddRange(_TextModeItems);
				}
				else
				{
					cbNotFoundAction.Items.AddRange(_NumericModeItems);
				}

				for (int i = 0; i < cbNotFoundAction.Items.Count; i++)
				{
					if (oldType == ((MatchTypeWrapper) cbNotFoundAction.Items[i]).MatchType)
					{
						cbNotFoundAction.SelectedIndex = i;
						break;
					}
				}
				if (cbNotFoundAction.SelectedItem == null)
					cbNotFoundAction.SelectedIndex = 0;

			}

			// Unchecked radio buttons are filtered out here too, so one mode switch causes only
			// one update.
			if ((sender is ComboBox) || (sender is NumericUpDown) || ((sender is RadioButton) && ((RadioButton) sender).Checked))
			{
				// Only a change of the source or target column calls SetCompareOption.
				if ((sender == cbSource) || (sender == cbTarget))
					SetCompareOption();

				if (_SetCompareOption)
					return;

				UpdateDataImporter();
			}
		}

		private void MatchColumn_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The neighbouring steps are decided by the wizard, not by the fixed "Step2" and
			// "Step7" values the designer assigned.
			PreviousStep = ((DynamicImportWizard)Wizard).GetPreviousStep(this);
			NextStep = ((DynamicImportWizard)Wizard).GetNextStep(this);
		}

		private void ckbUsePOBoxData_CheckedChanged(object sender, System.EventArgs e)
		{
			// The check box is not one of the sender types Handle_Changed accepts, so it calls
			// UpdateDataImporter directly, without the _SetCompareOption check.
			UpdateDataImporter();
		}
	}

	/// <summary>
	/// Wraps a MatchType with a display text; ToString returns Text, so the combo box shows the
	/// localized name.
	/// </summary>
	internal class MatchTypeWrapper
	{
		public MatchType MatchType;
		public override string ToString()
		{
			return Text;
		}
		public string Text = "";
	}
}
