/*
 * Shows the closing step of the import and geocode wizard. When the step is shown, it fills a
 * read-only report from the wizard's data handler counts and enables the save options according to
 * source type and transfer mode. When the user finishes, it serializes the import definition,
 * optionally to a user-chosen file and, when a matching exists, into the target layer's metadata,
 * and then commits the data handler. Going back rolls the handler back instead. checkBox1 decides
 * whether the filename box and browse button are usable, and the other two check boxes become the
 * flags passed to recordImport.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Infragistics.Win.UltraWinDock;
using System.Xml;

using System.IO;
using System.Text;

using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Wizard
{
  [ToolboxItem(false)]
	internal class ImportFinished12 : BaseExteriorStep
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Read-only box that receives the formatted report built in ImportFinished_ShowStep.
		/// </summary>
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button btnOpenFile;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    /// <summary>
    /// Holds the path picked through btnOpenFile. It is read-only, so it changes only through the
    /// dialog or the clearing keys in tbFilename_KeyDown.
    /// </summary>
    private TextBox tbFilename;
    private SaveFileDialog saveFileDialog1;
    private Label label5;
    private ToolTip toolTip1;
    /// <summary>
    /// Passed as the last argument to recordImport. The designer checks it by default, and ShowStep
    /// enables it only for file sources.
    /// </summary>
    private CheckBox ckbAbsolutePath;
    /// <summary>
    /// Passed to recordImport as the second argument, and enabled only for ODBC sources.
    /// </summary>
    private CheckBox ckbODBCPassword;
    /// <summary>
    /// Gates saving to a file: its state drives whether tbFilename and btnOpenFile are enabled, and
    /// ValidateStep writes the file only when it is checked.
    /// </summary>
    private CheckBox checkBox1;
		private System.ComponentModel.IContainer components;

    /// <summary>
    /// The getter reports only checkBox1's visibility, while the setter shows or hides all five
    /// save controls together.
    /// </summary>
    public bool ShowSaveControls
    {
      get
      {
        return this.checkBox1.Visible;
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
		public ImportFinished12()
		{
			InitializeComponent();
			// Init non-global strings.
			InitStrings();

      // Brings the filename controls in line with the check box state applied by
      // InitializeComponent, because the CheckedChanged handler is attached only after the
      // resources have set that state.
      if (this.checkBox1.Checked)
      {
        tbFilename.Enabled = true;
        btnOpenFile.Enabled = true;
      }
      else
      {
        tbFilename.Enabled = false;
        btnOpenFile.Enabled = false;
      }
		}

		private void InitStrings()
		{
			// ShowStep later replaces StepDescription with a caption for the current transfer
			// mode.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Wizard.ImportFinished12));
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tbFilename = new System.Windows.Forms.TextBox();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.label5 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ckbAbsolutePath = new System.Windows.Forms.CheckBox();
            this.ckbODBCPassword = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // tbFilename
            // 
            this.tbFilename.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbFilename, "tbFilename");
            this.tbFilename.Name = "tbFilename";
            this.tbFilename.ReadOnly = true;
            this.tbFilename.TextChanged += new System.EventHandler(this.tbFilename_TextChanged);
            this.tbFilename.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbFilename_KeyDown);
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnOpenFile, "btnOpenFile");
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.UseVisualStyleBackColor = false;
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Teal;
            this.imageList1.Images.SetKeyName(0, "");
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "imp";
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            this.saveFileDialog1.OverwritePrompt = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // ckbAbsolutePath
            // 
            this.ckbAbsolutePath.Checked = true;
            this.ckbAbsolutePath.CheckState = System.Windows.Forms.CheckState.Checked;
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
            // ImportFinished12
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.ckbODBCPassword);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnOpenFile);
            this.Controls.Add(this.tbFilename);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ckbAbsolutePath);
            this.IsFinished = true;
            this.Name = "ImportFinished12";
            this.NextStep = SymeLor.GeoMarketing.Gui.Wizard.BaseStep.FinishStep;
            this.StepDescription = "Der Datenimport wurde durchgeführt.";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ImportFinished_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ImportFinished_ValidateStep);
            this.Controls.SetChildIndex(this.ckbAbsolutePath, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.tbFilename, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.btnOpenFile, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.ckbODBCPassword, 0);
            this.Controls.SetChildIndex(this.checkBox1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Runs when the user finishes the wizard. Commit is called even when no matching exists,
		/// but it is skipped if any serialization before it throws. Any exception sets e.Cancel,
		/// which keeps the wizard on this step, and the error is reported.
		/// </summary>
		private void ImportFinished_ValidateStep(object sender, CancelEventArgs e)
		{
			try 
			{
				if (((DataHandlerWizard)Wizard).DataHandler.Matching != null)
				{
          // The file is written only when saving is requested, a path was chosen and the save
          // controls are visible; an empty path skips saving without any message.
          if (this.checkBox1.Checked && this.tbFilename.Text != "" && this.ShowSaveControls)
          {
            // Encoding.UTF8 writes a byte order mark into the saved file. The writer is closed in
            // finally, so the file is released even if recordImport throws.
            XmlTextWriter writer = new XmlTextWriter(this.tbFilename.Text, Encoding.UTF8);
            try
            {
              ((DataHandlerWizard)Wizard).DataHandler.recordImport(writer, this.ckbODBCPassword.Checked, this.ckbAbsolutePath.Checked);
            }
            finally
            {
              writer.Close();
            }
          }


          // The same definition is serialized a second time into memory, so it can be stored on
          // the layer whether or not a file was saved.
          MemoryStream ms = new MemoryStream();
          // UTF8Encoding(false) omits the byte order mark, so the string decoded below does not
          // start with a U+FEFF character.
          XmlTextWriter FileWriter = new XmlTextWriter(ms, new UTF8Encoding(false));
          ((DataHandlerWizard)Wizard).DataHandler.recordImport(FileWriter, this.ckbODBCPassword.Checked, this.ckbAbsolutePath.Checked);
          // Closing flushes the writer into the stream before ToArray reads it;
          // MemoryStream.ToArray still returns the data after the stream is closed.
          FileWriter.Close();

          byte[] ab = ms.ToArray();
          string str = Encoding.UTF8.GetString(ab);


          //Metadaten wurden für den Layer abgelegt.
          Layer l = null;
          // The definition goes to the geocode layer when geocoding and to the import layer
          // otherwise. If the chosen layer is null, the Metadata access throws, and the catch
          // below cancels the step.
          if (((DataHandlerWizard)Wizard).DataHandler.DoGeocode)
          {
            l = ((DataHandlerWizard)Wizard).DataHandler.GeocodeLayer;
          }
          else
          {
            l = ((DataHandlerWizard)Wizard).DataHandler.ImportLayer;
          }

          // The key is updated when present and added otherwise, so a repeated import onto the
          // same layer overwrites the earlier definition.
          if (l.Metadata.ContainsKey("LayerImportData"))
          {
            l.Metadata["LayerImportData"] = str;
          }
          else
          {
            l.Metadata.Add("LayerImportData", str);
          }
				}
        ((DataHandlerWizard)Wizard).DataHandler.Commit();
      }
      catch(Exception ex) 
      {
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
      }
		}

		/// <summary>
		/// Runs each time the step is displayed. An error is reported but does not stop the filter
		/// from being set or ActivateNext from being called, since both calls come after the catch.
		/// </summary>
		private void ImportFinished_ShowStep(object sender, ShowStepEventArgs e)
		{
			// In diesem Step gibt es einen Device-Wechsel deshalb wird hier das Wait-Device nicht verwwendet
			try 
			{
        // set checkable controls 
        if (((DataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.ODBC)
        {
          // Only an ODBC source can include the password, only a file source gets the
          // absolute-path option, and a clipboard source gets neither. Any other source type
          // leaves both boxes as they were.
          this.ckbODBCPassword.Enabled = true;
          this.ckbAbsolutePath.Enabled = false;
        }
        else if (((DataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.File)
        {
          this.ckbODBCPassword.Enabled = false;
          this.ckbAbsolutePath.Enabled = true;

        }
        else if (((DataHandlerWizard)Wizard).DataHandler.DataSourceType == DataSourceType.Clipboard)
        {
          this.ckbODBCPassword.Enabled = false;
          this.ckbAbsolutePath.Enabled = false;
        
        }

        // prepare dialog 
        this.saveFileDialog1.InitialDirectory = ((DataHandlerWizard)Wizard).DataHandler.Project.Application.Settings.ImportPath;
        // The string-table extension overrides the designer default and is the same one
        // btnOpenFile_Click enforces.
        this.saveFileDialog1.DefaultExt = GuiManager.StringTable.Get("DlgExtension_Import");


				// Each transfer mode picks its own caption and report template. The PO variants
				// insert AdditionalMatchCount right after MatchedRowCount, so each template must
				// match its argument order.
				if (((DataHandlerWizard)Wizard).DataHandler.TransferMode == DataTransferMode.Import)
				{
					// Import
					StepDescription = GuiManager.StringTable.Get("ImportDoneCaption");
                      
          if (((DataHandlerWizard)Wizard).DataHandler.UseAdditionalMatchings)
          {
            textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportImportPO",
                      ((DataHandlerWizard)Wizard).DataHandler.SourceName,
                      ((DataHandlerWizard)Wizard).DataHandler.ImportLayer.Name,
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.AdditionalMatchCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
          else
          {
            textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportImport",
                      ((DataHandlerWizard)Wizard).DataHandler.SourceName,
                      ((DataHandlerWizard)Wizard).DataHandler.ImportLayer.Name,
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
				}
				else if (((DataHandlerWizard)Wizard).DataHandler.TransferMode == DataTransferMode.Geocode) 
				{
					// Geocode
					StepDescription = GuiManager.StringTable.Get("GeocodeDoneCaption");
          if (((DataHandlerWizard)Wizard).DataHandler.UseAdditionalMatchings)
          {
            textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportGeocodePO",
                      ((DataHandlerWizard)Wizard).DataHandler.SourceName,
                      ((DataHandlerWizard)Wizard).DataHandler.GeocodeLayer.Name,
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.AdditionalMatchCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
          else
          {
            textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportGeocode",
                      ((DataHandlerWizard)Wizard).DataHandler.SourceName,
                      ((DataHandlerWizard)Wizard).DataHandler.GeocodeLayer.Name,
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
				}
        else if (((DataHandlerWizard)Wizard).DataHandler.TransferMode == DataTransferMode.Recorded)
        {
          // Saved
          this.ckbAbsolutePath.Enabled = false;
          // Recorded mode disables both recordImport flags, overriding the choice made above from
          // the source type.
          this.ckbODBCPassword.Enabled = false;
          
          StepDescription = GuiManager.StringTable.Get("SavedDoneCaption");
          // Unlike the import and geocode reports, the recorded templates receive no source or
          // layer name, only the counts.
          if (((DataHandlerWizard)Wizard).DataHandler.UseAdditionalMatchings)
          {
          textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportSavedPO",
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.AdditionalMatchCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
          else
          {
            textBox1.Text = GuiManager.StringTable.Get("ImportWizardReportSaved",
                      ((DataHandlerWizard)Wizard).DataHandler.MatchedRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.NotFoundRowCount,
                      ((DataHandlerWizard)Wizard).DataHandler.FormatErrorCount,
                      ((DataHandlerWizard)Wizard).DataHandler.ManuallyCorrectedCount);
          }
        }

        // Without a matching, ValidateStep skips all serialization, so the save controls are
        // disabled. This check runs after the mode branches, so it overrides whatever they
        // enabled.
        if (((DataHandlerWizard)Wizard).DataHandler.Matching == null)
        {
          this.tbFilename.Enabled = false;
          this.btnOpenFile.Enabled = false;
          this.ckbODBCPassword.Enabled = false;
          this.ckbAbsolutePath.Enabled = false;
        }

			} 
			catch(Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this,ex);
			}
      // Set outside the try, so the dialog has a filter even if building the report failed.
      this.saveFileDialog1.Filter = GuiManager.StringTable.Get("DlgFilter_SavedImport");
			// Called after the catch, so the step can be left even when an error was reported
			// above.
			Wizard.ActivateNext();
		}

		/// <summary>
		/// OverwritePrompt is off, so an existing file can be chosen, provided
		/// GuiTools.CheckForWritableFilename accepts it. ValidateStep then writes over that file
		/// through XmlTextWriter.
		/// </summary>
		private void btnOpenFile_Click(object sender, System.EventArgs e)
		{
			try 
			{
        this.saveFileDialog1.Title = GuiManager.StringTable.Get("SaveImportDialogCaption");
        if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
        {
          string file = saveFileDialog1.FileName;
          // Only the chosen extension is lowercased before it is compared with the string-table
          // extension. On a mismatch the extension is appended rather than replaced: with
          // extension imp, plan.IMP stays as it is, but plan.txt becomes plan.txt.imp.
          string ext = Path.GetExtension(file).ToLowerInvariant();
          if (ext != "." + GuiManager.StringTable.Get("DlgExtension_Import"))
          {
            file = file + "." + GuiManager.StringTable.Get("DlgExtension_Import");
          }
          // If the check rejects the name, the text box keeps its previous value.
          if (GuiTools.CheckForWritableFilename(file))
          {
            tbFilename.Text = file;
          }
        }
      }
			catch(Exception ex) 
			{
				GuiTools.HandleUnexpectedException(this,ex);
			}
		}

		/// <summary>
		/// Rolls back the data handler before the base class navigates back. Commit runs only in
		/// ValidateStep, so leaving by Back never commits.
		/// </summary>
		protected override void OnBack()
		{
			((DataHandlerWizard)Wizard).DataHandler.Rollback();
			base.OnBack();
		}


    private void tbFilename_TextChanged(object sender, EventArgs e)
    {
      // Shows the full path as a tooltip, because a long path may not fit in the box.
      this.toolTip1.SetToolTip(this.tbFilename, this.tbFilename.Text);
    }

    private void tbFilename_KeyDown(object sender, KeyEventArgs e)
    {
      // Because the box is read-only, these keys are the only keyboard way to clear the chosen
      // path. Any of them empties it completely, which makes ValidateStep skip saving.
      if (e.KeyCode == Keys.Delete||e.KeyCode == Keys.Clear||e.KeyCode == Keys.OemClear||e.KeyCode == Keys.Back)
      {
        this.tbFilename.Text="";
      }
    }

    private void checkBox1_CheckedChanged(object sender, EventArgs e)
    {
      if (this.checkBox1.Checked)
      {
        tbFilename.Enabled = true;
        btnOpenFile.Enabled = true;
      }
      else
      {
        tbFilename.Enabled = false;
        btnOpenFile.Enabled = false;
      }
    }

  }
}
