/*
 * Shows the last step of the import wizard, where the user waits for the import to finish, names
 * the import settings and can also save them as an XML file. Initialize must supply the data
 * handler before the step is shown, because every handler uses it. ShowStep fills in the defaults
 * and starts a timer. Each tick refreshes the result text and keeps Next disabled while the import
 * runs. ValidateStep writes the result and stores the settings, and stops the timer, as does
 * OnBack.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	internal partial class DynamicImportFinished : BaseExteriorStep
	{
		private DynamicImportHandler _DataHandler;

		public DynamicImportFinished()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the string-table title and description replace
			// the fixed German texts the designer assigned.
			InitializeStrings();
		}

		private void InitializeStrings()
		{
			StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_ImportFinished_Title");
			StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_ImportFinished_Description");

			this.saveFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilter_SavedImport");
			this.saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportDialogCaption");
		}

		public void Initialize(DynamicImportHandler dataHandler)
		{
			_DataHandler = dataHandler;
		}

		private void ImportFinished_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// The wizard stays disabled while the result and settings are written; only the
				// in-progress and error paths below enable it again.
				this.Wizard.Enabled = false;
				
				if (_DataHandler.ImportInProgress)
				{
					this.Wizard.Enabled = true;
					// Cancelling keeps the user on this step while the import is still running.
					e.Cancel = true;
					return;
				}

				this.timer1.Stop();

				if (_DataHandler.Source is ICredentialsDataSource)
					((ICredentialsDataSource)_DataHandler.Source).SaveCredentials = ckbSaveCredentials.Checked;

				_DataHandler.WriteResult();

				try
				{
					// The settings are registered under the name typed in textBox2, and that same
					// name is passed to the wrapper.
					ImportSettingsWrapper settings = new ImportSettingsWrapper(_DataHandler, textBox2.Text);
					_DataHandler.AddImportSettings(this.textBox2.Text, settings);
					// The file is written only if saving is checked and a path exists; an empty
					// path skips the write without a message.
					if ((this.checkBox1.Checked) && (this.tbFileName.Text != ""))
					{
						XmlWriterSettings xmlSettings = new XmlWriterSettings();
						xmlSettings.Indent = true;
						using (XmlWriter writer = XmlWriter.Create(this.tbFileName.Text, xmlSettings))
						{
							settings.SaveTo(writer);
						}
					}
				}
				catch (Exception)
				{
					GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrorWritingImportSettings"));

					// The specific message is shown first, then the rethrow hands the error to the
					// outer catch, which re-enables the wizard.
					throw;
				}
			}
			catch (Exception ex)
			{
				this.Wizard.Enabled = true;
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			// The file path box and its chooser button are usable only while saving to a file is
			// selected.
			this.tbFileName.Enabled = this.checkBox1.Checked;
			this.btnChooseFile.Enabled = this.checkBox1.Checked;
		}

		private void ImportFinished_ShowStep(object sender, DynamicWizard.ShowStepEventArgs e)
		{
			PreviousStep = ((DynamicImportWizard)Wizard).GetPreviousStep(this);

			// The save-credentials option is shown only for sources that implement
			// ICredentialsDataSource, and it starts from the source's current setting.
			if (_DataHandler.Source is ICredentialsDataSource)
			{
				ckbSaveCredentials.Visible = true;
				ckbSaveCredentials.Checked = ((ICredentialsDataSource) _DataHandler.Source).SaveCredentials;
			}
			else
				ckbSaveCredentials.Visible = false;

			textBox2.Text = _DataHandler.GetImportSettingsName();
			string dir = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;

			// Falls back to the user's Personal folder when the configured import directory does
			// not exist.
			if (!System.IO.Directory.Exists(dir))
				dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			// For example, the settings name "Kunden" gives the path dir\Kunden.imp, after the
			// file name passes through GuiTools.GetValidFilename.
			this.tbFileName.Text = Path.Combine(dir, GuiTools.GetValidFilename(this.textBox2.Text + ".imp"));
			// Starts polling at the designer's 2000 ms interval.
			timer1.Start();
		}

		protected override void OnBack()
		{
			// Stops polling so the timer does not keep updating a step the user has left.
			this.timer1.Stop();
			base.OnBack();
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// Ticks can arrive while the step is not attached to a wizard; they are ignored then.
			if (this.Wizard == null)
				return;

			textBox1.Text = _DataHandler.GetResultString();
			if (_DataHandler.ImportInProgress)
			{
				this.Wizard.NextEnabled = false;
				return;
			}
			else
				this.Wizard.NextEnabled = true;
		}

		private void btnChooseFile_Click(object sender, System.EventArgs e)
		{
			this.saveFileDialog1.InitialDirectory = GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath;
			this.saveFileDialog1.OverwritePrompt = true;
			if (this.saveFileDialog1.ShowDialog(this.ParentForm) == DialogResult.OK)
			{
				this.tbFileName.Text = this.saveFileDialog1.FileName;

				// Only when the LRUImport setting is on does the chosen folder become the new
				// default import path.
				if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUImport)
					GuiComponentAccessor.Instance.RegioApplication.Settings.ImportPath = Path.GetDirectoryName(this.saveFileDialog1.FileName);
			}
		}

	}
}
