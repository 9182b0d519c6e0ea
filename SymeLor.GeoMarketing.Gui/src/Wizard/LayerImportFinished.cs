/*
 * Shows the closing step of the layer import wizard. When the step is shown, it prepares the save
 * dialog and enables the ODBC-password and absolute-path boxes according to source type. When the
 * user finishes, it clears the matching's original source, deletes the original-source metadata
 * entry from the import matching and commits the data handler. Going back rolls the handler back
 * instead. checkBox1 decides whether the filename box and browse button are usable, and
 * btnOpenFile_Click fills tbFilename with a checked path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;


using System.IO;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
  [ToolboxItem(false)]
	internal class LayerImportFinished : BaseExteriorStep
	{
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label3;
    private Label label5;
    private SaveFileDialog saveFileDialog1;
    private Label label4;
    private TextBox tbFilename;
    private Button btnOpenFile;
    private CheckBox ckbAbsolutePath;
    private CheckBox ckbODBCPassword;
    private CheckBox checkBox1;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// The getter reflects only checkBox1's visibility, while the setter shows or hides the five
    /// save controls together.
    /// </summary>
    public bool ShowSaveControls
    {
      get
      {
        return this.checkBox1.Visible ;
      }
      set
      {
        this.tbFilename.Visible = value;
        this.btnOpenFile.Visible = value;
        this.ckbAbsolutePath.Visible = value;
        this.ckbODBCPassword.Visible = value;
        this.checkBox1.Visible = value;
      }
    }
		public LayerImportFinished()
		{
			InitializeComponent();
			// Init non-global strings.
			InitStrings();

      // Aligns the filename controls with the check box state applied by InitializeComponent,
      // since the CheckedChanged handler is attached only after that state is set.
      if (this.checkBox1.Checked)
      {
        this.tbFilename.Enabled = true;
        this.btnOpenFile.Enabled = true;
      }
      else
      {
        this.tbFilename.Enabled = false;
        this.btnOpenFile.Enabled = false;
      }
		}

		private void InitStrings()
		{
			StepTitle = GuiManager.StringTable.Get("ImportFinishedStepTitle");
			StepDescription = GuiManager.StringTable.Get("ImportFinishedStepDescription");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Wizard.LayerImportFinished));
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.label4 = new System.Windows.Forms.Label();
            this.tbFilename = new System.Windows.Forms.TextBox();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.ckbAbsolutePath = new System.Windows.Forms.CheckBox();
            this.ckbODBCPassword = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.label5.Click += new System.EventHandler(this.label5_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "imp";
            this.saveFileDialog1.Filter = "Importdefinitionsdateien|*.imp";
            this.saveFileDialog1.OverwritePrompt = false;
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tbFilename
            // 
            this.tbFilename.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbFilename, "tbFilename");
            this.tbFilename.Name = "tbFilename";
            this.tbFilename.ReadOnly = true;
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnOpenFile, "btnOpenFile");
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.UseVisualStyleBackColor = false;
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // ckbAbsolutePath
            // 
            resources.ApplyResources(this.ckbAbsolutePath, "ckbAbsolutePath");
            this.ckbAbsolutePath.Name = "ckbAbsolutePath";
            this.ckbAbsolutePath.UseVisualStyleBackColor = true;
            // 
            // ckbODBCPassword
            // 
            resources.ApplyResources(this.ckbODBCPassword, "ckbODBCPassword");
            this.ckbODBCPassword.Name = "ckbODBCPassword";
            this.ckbODBCPassword.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // LayerImportFinished
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.ckbODBCPassword);
            this.Controls.Add(this.ckbAbsolutePath);
            this.Controls.Add(this.tbFilename);
            this.Controls.Add(this.btnOpenFile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label6);
            this.IsFinished = true;
            this.Name = "LayerImportFinished";
            this.NextStep = SymeLor.GeoMarketing.Gui.Wizard.LayerImportExteriorSteps.FinishStep;
            this.StepDescription = "Der Datenimport wurde durchgeführt.";
            this.SizeChanged += new System.EventHandler(this.LayerImportFinished_SizeChanged);
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.LayerImportFinished_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.LayerImportFinished_ValidateStep);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.btnOpenFile, 0);
            this.Controls.SetChildIndex(this.tbFilename, 0);
            this.Controls.SetChildIndex(this.ckbAbsolutePath, 0);
            this.Controls.SetChildIndex(this.ckbODBCPassword, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Both removals happen before Commit, so an exception in either one skips the commit. Any
		/// exception also sets e.Cancel, which keeps the wizard on this step.
		/// </summary>
		private void LayerImportFinished_ValidateStep(object sender, CancelEventArgs e)
		{
			try 
			{
                ((LayerImportDataHandlerWizard)Wizard).DataHandler.Matching.OriginalSource = null;
                ((LayerImportDataHandlerWizard)Wizard).DataHandler.ImportMatching.Metadata.Delete(MatchingModule.MetaKeyOriginalSource);

                ((LayerImportDataHandlerWizard)Wizard).DataHandler.Commit();
			}
            catch (Exception ex)
            {
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
            }
		}

		private void LayerImportFinished_ShowStep(object sender, ShowStepEventArgs e)
		{
			// In diesem Step gibt es einen Device-Wechsel deshalb wird hier das Wait-Device nicht verwwendet
			try 
			{
                // prepare dialog 
                this.saveFileDialog1.InitialDirectory = Project.Application.Settings.ImportPath;
                // The string-table extension replaces the designer default and matches the one
                // btnOpenFile_Click appends.
                this.saveFileDialog1.DefaultExt = GuiManager.StringTable.Get("DlgExtension_Import");
                 
                // set checkable controls 
                if (((LayerImportDataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.ODBC)
                {
                    
                  // As in ImportFinished12, the password option is only for ODBC, the
                  // absolute-path option only for files, and neither for the clipboard. Other
                  // source types leave both boxes unchanged.
                  this.ckbODBCPassword.Enabled = true;
                  this.ckbAbsolutePath.Enabled = false;
                }
                else if (((LayerImportDataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.File)
                {
                  this.ckbODBCPassword.Enabled = false;
                  this.ckbAbsolutePath.Enabled = true;

                }
                else if (((LayerImportDataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.Clipboard)
                {
                  this.ckbODBCPassword.Enabled = false;
                  this.ckbAbsolutePath.Enabled = false;
                
                }

				// Replaces the description set by InitStrings each time the step is shown.
				StepDescription = GuiManager.StringTable.Get("ImportDoneCaption");

          // set dialog file type filters depending from context
                this.saveFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilter_SavedImport");
                
        
			} 
			catch(Exception ex) 
			{
           // The error is reported without an owner window, and ActivateNext below still runs.
           GuiManager.HandleUnexpectedException(ex);
            }
			Wizard.ActivateNext();
		}


    private void btnOpenFile_Click(object sender, EventArgs e)
    {
      try
      {
        this.saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportDialogCaption");
        if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
          string file = saveFileDialog1.FileName;
          // A mismatching extension is appended, not replaced: with extension imp, data.txt
          // becomes data.txt.imp.
          string ext = Path.GetExtension(file).ToLowerInvariant();
          if (ext != "." + GuiManager.StringTable.Get("DlgExtension_Import"))
          {
            file = file + "." + GuiManager.StringTable.Get("DlgExtension_Import");
          }
          if (GuiTools.CheckForWritableFilename(file))
          {
            this.tbFilename.Text = file;
          }
        }
      }
      catch (Exception ex)
      {
        GuiManager.HandleUnexpectedException(ex);
      }
    }

		/// <summary>
		/// Rollback happens before the base class navigates. Commit runs only in ValidateStep, so
		/// Back never commits.
		/// </summary>
		protected override void OnBack()
		{
			((LayerImportDataHandlerWizard)Wizard).DataHandler.Rollback();
			base.OnBack();
		}

    private void label5_Click(object sender, EventArgs e)
    {
    }

    private void LayerImportFinished_SizeChanged(object sender, EventArgs e)
    {
      // Keeps the filename box 30 pixels narrower than the step; for example, a 400-pixel-wide
      // step gives a 370-pixel box.
      this.tbFilename.Width = this.Width - 30;
    }

    private void checkBox1_CheckedChanged(object sender, EventArgs e)
    {
      if (this.checkBox1.Checked)
      {
        this.tbFilename.Enabled = true;
        this.btnOpenFile.Enabled = true;
      }
      else
      {
        this.tbFilename.Enabled = false;
        this.btnOpenFile.Enabled = false;
      }
    }

  }
}
