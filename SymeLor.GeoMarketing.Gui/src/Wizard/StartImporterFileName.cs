/*
 * Wizard step where the user picks an import source file or chooses the clipboard instead. The
 * browse button fills a read-only text box. When the step is validated, the handler creates the
 * project and data handler on first use, stores the source settings on it and calls
 * InitializeDataSource. The string that call returns is either an error code, which shows a
 * message and cancels the step, or the name of the next step, whose PreviousStep is then pointed
 * back here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.Misc;
using SymeLor.GeoMarketing.Api;
using System.IO;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class StartImporterFileName : BaseExteriorStep
	{
		#region Members

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnSource;
		private System.Windows.Forms.TextBox tbSource;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox ckbClipboard;
		private System.ComponentModel.IContainer components;

		#endregion

		public StartImporterFileName()
		{
			#region Init

			InitializeComponent();
			// Runs after InitializeComponent, so the string-table title and description replace
			// the literal StepDescription that the designer code assigns.
			InitStrings();

			#endregion
		}
        #region Init

        #region InitStrings

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("StartImporterFileNameStepTitle");
            StepDescription = GuiManager.StringTable.Get("StartImporterFileNameStepDescription");
        }
        #endregion
        #endregion
        #region Dispose
        /// <summary>
        /// The components container owns the tooltip, so disposing it releases the tooltip along
        /// with this step.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Code generiert durch den Windows Form-Designer
		/// <summary>
		/// Designer code. CheckFileExists is false, so the dialog accepts a name that does not
		/// exist; that case is caught later through the ErrorFileNotFound result. NextStep starts
		/// as "Layers" until validation overwrites it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartImporterFileName));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnSource = new System.Windows.Forms.Button();
			this.tbSource = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
            this.ckbClipboard = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			resources.ApplyResources(this.Description, "Description");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.CheckFileExists = false;
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// btnSource
			// 
			this.btnSource.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.btnSource, "btnSource");
			this.btnSource.Name = "btnSource";
			this.btnSource.UseVisualStyleBackColor = false;
			this.btnSource.Click += new System.EventHandler(this.btnSource_Click);
			// 
			// tbSource
			// 
			this.tbSource.BackColor = System.Drawing.Color.White;
			this.tbSource.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.tbSource, "tbSource");
			this.tbSource.Name = "tbSource";
			this.tbSource.ReadOnly = true;
			this.tbSource.TextChanged += new System.EventHandler(this.tbSource_TextChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// ckbClipboard
			// 
			resources.ApplyResources(this.ckbClipboard, "ckbClipboard");
			this.ckbClipboard.Name = "ckbClipboard";
			this.ckbClipboard.UseVisualStyleBackColor = true;
			this.ckbClipboard.CheckedChanged += new System.EventHandler(this.ckbClipboard_CheckedChanged);
			// 
			// StartImporterFileName
			// 
            resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ckbClipboard);
			this.Controls.Add(this.btnSource);
			this.Controls.Add(this.tbSource);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "StartImporterFileName";
			this.NextStep = "Layers";
			this.SideBarImage = ((System.Drawing.Image)(resources.GetObject("$this.SideBarImage")));
			this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
			
            this.StepDescription = @"Willkommen beim Analysieren 
von Umsätzen oder Potenzialen!";
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ProjectFileName_ValidateStep);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.tbSource, 0);
			this.Controls.SetChildIndex(this.btnSource, 0);
			this.Controls.SetChildIndex(this.ckbClipboard, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Eventhandling

		/// <summary>
		/// Rebuilds the dialog settings on each click and writes the chosen path to the text box
		/// only on OK. Because the box is read-only, this is the only way the shown code sets the
		/// path.
		/// </summary>
		private void btnSource_Click(object sender, System.EventArgs e)
		{
			try
			{
				openFileDialog1.InitialDirectory = GuiManager.RegioApplication.Settings.ImportPath;

				openFileDialog1.Title = GuiManager.StringTable.Get("OpenImportCaption");
                    
				// The position of each entry here fixes the FilterIndex value that validation
				// turns into a dBase version.
				openFileDialog1.Filter = GuiManager.StringTable.Get("FileFilterDefault") + "|" + GuiManager.StringTable.Get("FileFilterExcel") + "|" + 
					GuiManager.StringTable.Get("FileFilterExcel2007") + "|" + 
					GuiManager.StringTable.Get("FileFilterAccess") + "|" + 
					GuiManager.StringTable.Get("FileFilterAccess2007") + "|" +
					GuiManager.StringTable.Get("FileFilterText") + "|" + 
					GuiManager.StringTable.Get("FileFilterDbaseIII") + "|" + 
					GuiManager.StringTable.Get("FileFilterDbaseIV") + "|" + 
					GuiManager.StringTable.Get("FileFilterDbase5") + "|" + 
					GuiManager.StringTable.Get("FileFilterAll");


				if (openFileDialog1.ShowDialog(this)==DialogResult.OK)
				{
					this.tbSource.Text=openFileDialog1.FileName;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}

		/// <summary>
		/// Runs when the wizard tries to leave this step. Setting e.Cancel keeps the user on the
		/// page, and every exit re-enables the wizard first.
		/// </summary>
		private void ProjectFileName_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Blocks input while the data source is being initialized.
				this.Wizard.Enabled = false;
				// The project and data handler are created only once. If the step is validated
				// again, the same handler is reused and only its source settings change.
				if (((DataHandlerWizard)Wizard).DataHandler == null)
				{
					// When no project path is set, the step is cancelled before the project and
					// data handler are created.
					if (((DataHandlerWizard)Wizard).ProjectPath == null || ((DataHandlerWizard)Wizard).ProjectPath == "")
					{
						this.Wizard.Enabled = true;
						e.Cancel = true;
						GuiMessages.ShowError(GuiManager.StringTable.Get("NoFileSelected"));
						return;
					}

					Project project = GuiManager.RegioApplication.NewProject(((DataHandlerWizard)Wizard).ProjectPath);
                    ((DataHandlerWizard)Wizard).DataHandler = new DataHandler(project, null, this.ParentForm);
					((DataHandlerWizard)Wizard).DataHandler.SkipUnmatched = true;
                    ((DataHandlerWizard)Wizard).DataHandler.SkipFormatError = true;
					((DataHandlerWizard)Wizard).DataHandler.TransferMode = DataTransferMode.Import;
				}

                // In clipboard mode the text box and filter index are ignored, and DBaseVersion
                // keeps whatever value it had before.
                if (ckbClipboard.Checked)
                {
                    ((DataHandlerWizard)Wizard).DataHandler.DataSourceType = DataSourceType.Clipboard;
                }
                else
                {
                    ((DataHandlerWizard)Wizard).DataHandler.DataSourceType = DataSourceType.File;

                    // The check ignores case. For example, "KUNDEN.dbf" splits into 2 parts with a
                    // 6-character stem and passes. "my.data.dbf" gives 3 parts and
                    // "customers2020.dbf" has a 13-character stem, so both are rejected under the
                    // 8.3 name rule.
                    if (tbSource.Text.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".DBF")==true)
                    {
                        FileInfo info=new FileInfo(tbSource.Text);
                        string[] splitted=info.Name.Split('.');
                        if (splitted.Length !=2 || splitted[0].Length > 8)
                        {
                            this.Wizard.Enabled = true;
                            MessageBox.Show(this, GuiManager.StringTable.Get("DBFFileNameIncorrect"),
                                GuiManager.StringTable.Get("DBFFileNameIncorrectCaption"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                         
                            e.Cancel = true;
                            return;
                        }
                    }
                    ((DataHandlerWizard)Wizard).DataHandler.DataSourceFileName = tbSource.Text;

                    // FilterIndex is 1-based over the filter list above, so dBase III/IV/5 sit at
                    // 7/8/9 and map to 3/4/5 here. The range check below then keeps only 3 to 5;
                    // any other filter, such as "All" or the default, falls back to 5. Reordering
                    // the filter list changes these numbers.
                    int index = this.openFileDialog1.FilterIndex - 4;

                    if (index > 5 | index < 3)
                    {
                        index = 5;
                    }

                    ((DataHandlerWizard)Wizard).DataHandler.DBaseVersion = index;
                }

                // Returns either one of the error codes tested below or the name of the step to
                // show next.
                string nextStep = ((DataHandlerWizard)Wizard).DataHandler.InitializeDataSource(this);
				this.Wizard.Enabled = true;
				// An illegal file name and a missing file show the same message.
				if (nextStep == "ErrorIllegalFileName")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("FileDoesNotExistCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel=true;
					return;
				}
				else if (nextStep == "ErrorFileNotFound")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("FileDoesNotExistCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel=true;
					return;
				}
				else if (nextStep == "ErrorOpenDB")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("MsgTitle_Error"));
					e.Cancel=true;
					return;
				}
                else if (nextStep == "ErrorNoDataPresent")
                {
                    MessageBox.Show(GuiManager.StringTable.Get("NoStringPresent"),
                        GuiManager.StringTable.Get("NoStringPresentCaption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    
                    e.Cancel = true;
                    return;
                }
                else if (nextStep == "ErrorNoTablePresent")
				{
					MessageBox.Show(GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"), GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel=true;
					return;
				}
			    else if (nextStep == "ErrorFileAllreadyOpen")
				{
					MessageBox.Show(GuiManager.StringTable.Get("ImportWzrd_Msg_FileAlreadyOpen"), GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel=true;
					return;
				}
				else if (nextStep == "ErrorUserInterrupt")
				{
					// The user stopped the operation, so the step is cancelled without a message.
					e.Cancel=true;
					return;
				}
				// Any string that is not one of the error codes above is taken as a step name, and
				// GetStep must be able to find it.
				this.NextStep = nextStep;

				// Sets the back-link so that going back from the next step returns to this one.
				Wizard.GetStep(NextStep).PreviousStep="StartImporterFileName";

			}
			catch(Exception ex)
			{
				// Any exception cancels the step. The wizard is enabled again here, because the
				// re-enable above is skipped.
				this.Wizard.Enabled = true;
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		private void tbSource_TextChanged(object sender, System.EventArgs e)
		{
			// Keeps the tooltip equal to the full path, which stays readable even when it is wider
			// than the box.
			toolTip1.SetToolTip(this.tbSource, this.tbSource.Text);
		}

        private void ckbClipboard_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both source controls are enabled or disabled together; the path text itself is kept
            // when switching to clipboard mode.
            if (ckbClipboard.Checked == true)
            {
                tbSource.Enabled = false;
                btnSource.Enabled = false;
            }
            else
            {
                tbSource.Enabled = true;
                btnSource.Enabled = true;
            }
        }

	}
}
