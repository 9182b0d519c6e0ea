/*
 * Lets the user pick where a wizard's import data comes from: a file, the clipboard or an ODBC
 * source. When the step is shown, it loads the current choice and file name from the wizard's
 * DataHandler into the controls. On validation it writes the choice back and calls
 * InitializeDataSource. Each known error code from that call becomes a message and cancels the
 * step. Any other result is taken as the name of the next step to show. The file box is read-only,
 * so the browse dialog is the only place the user can change the file name, and the dialog's last
 * FilterIndex also fixes the dBASE version.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Zusammenfassung für SelectDataSource.
	/// </summary>
	internal class SelectDataSource : BaseInteriorStep
	{
		private System.Windows.Forms.RadioButton rbFile;
		private System.Windows.Forms.RadioButton rbClipboard;
		private System.Windows.Forms.RadioButton rbODBC;
		private System.Windows.Forms.TextBox tbFileName;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnOpenFile;

		public SelectDataSource()
		{
			// Wird für die Unterstützung des Windows Form-Designers benötigt.
			InitializeComponent();

			// The dBASE version is later worked out as FilterIndex minus 4, so inserting or
			// reordering entries here changes which version a chosen filter maps to.
			openFileDialog1.Filter = GuiManager.StringTable.Get("FileFilterDefault") + "|" + // Default
				GuiManager.StringTable.Get("FileFilterExcel") + "|" + // Excel
				GuiManager.StringTable.Get("FileFilterExcel2007") + "|" + // Excel 2007
				GuiManager.StringTable.Get("FileFilterAccess") + "|" + // Access
				GuiManager.StringTable.Get("FileFilterAccess2007") + "|" + // Access 2007
				GuiManager.StringTable.Get("FileFilterText") + "|" +// Text
				GuiManager.StringTable.Get("FileFilterDbaseIII") + "|" +// DBASE III
				GuiManager.StringTable.Get("FileFilterDbaseIV") + "|" +// DBASE IV
				GuiManager.StringTable.Get("FileFilterDbase5") + "|" +// DBASE 5
				GuiManager.StringTable.Get("FileFilterAll");// Alle Dateien (*.*)

			// InitializeComponent has already set fixed German title and description text; this
			// call must come after it so the localized strings replace that text.
			InitStrings();
		}

		private void InitStrings()
		{
			this.StepTitle = GuiManager.StringTable.Get("SelectDataSourceStepTitle");
			this.StepDescription = GuiManager.StringTable.Get("SelectDataSourceStepDescription");
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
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

		/// <summary>
		/// Runs when the wizard tries to leave this step. Every failure path sets e.Cancel and
		/// returns before NextStep is touched. This keeps NextStep at its earlier value unless the
		/// data source opened successfully.
		/// </summary>
		private void SelectDataSource_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				DataHandler dh = ((DataHandlerWizard)this.Wizard).DataHandler;
				// If no option is checked, DataSourceType keeps whatever value the handler already
				// had. Normally ShowStep checks one option, so this does not arise.
				if(rbFile.Checked)
				{
					dh.DataSourceType = DataSourceType.File;

                    // testen ob der Dateiname mit .DBF endet, hat Probleme gegeben, dass die Name länger als 8 
                    // Zeichen waren, da muß der Dateiname aussen vor bleiben
                    if(tbFileName.Text.ToUpper(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".DBF"))
                    {
                        System.IO.FileInfo fi = new FileInfo(tbFileName.Text);
                        string[] split = fi.Name.Split('.');
                        // The file name must contain exactly one dot and a base of at most 8
                        // characters. For example, "KUNDEN.DBF" passes, while "Kundenliste.dbf"
                        // (base of 11) and "a.b.dbf" (three parts) are rejected before the handler
                        // is touched.
                        if(split.Length != 2 || split[0].Length > 8)
                        {
                            MessageBox.Show(this, GuiManager.StringTable.Get("DBFFileNameIncorrect"), GuiManager.StringTable.Get("DBFFileNameIncorrectCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            e.Cancel = true;
                            return;
                        }
                    }                    

					dh.DataSourceFileName = this.tbFileName.Text;
					// FilterIndex is 1-based and keeps the last choice made in the dialog, even
					// when the file name came from ShowStep. For example, index 7 gives 3 and
					// index 9 gives 5. Anything outside 3 to 5, such as index 10 giving 6, becomes
					// 5.
					int dBaseVersion = openFileDialog1.FilterIndex - 4;
					if(dBaseVersion > 5 | dBaseVersion < 3)
					{
						dBaseVersion = 5;
					}
					dh.DBaseVersion = dBaseVersion;
				}
				else if(rbODBC.Checked)
				{
					dh.DataSourceType = DataSourceType.ODBC;
				}
				else if(rbClipboard.Checked)
				{
					dh.DataSourceType = DataSourceType.Clipboard;
				}
				// The result is either one of the error codes tested below or the name of the step
				// to go to next.
				string res = dh.InitializeDataSource(this);
				if(res == "ErrorIllegalFileName")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("FileDoesNotExistCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

					e.Cancel = true;
					return;
				}
				else if(res == "ErrorFileNotFound")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("FileDoesNotExistCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

					e.Cancel = true;
					return;
				}
				else if(res == "ErrorOpenDB")
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("MsgTitle_Error"));
					e.Cancel = true;
					return;
				}
				else if(res == "ErrorNoDataPresent")
				{
					MessageBox.Show(GuiManager.StringTable.Get("NoStringPresent"), GuiManager.StringTable.Get("NoStringPresentCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					e.Cancel = true;
					return;
				}
				else if(res == "ErrorNoTablePresent")
				{
					MessageBox.Show(GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"), GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					e.Cancel = true;
					return;
				}
				else if(res == "ErrorFileAllreadyOpen")
				{
					MessageBox.Show(GuiManager.StringTable.Get("ImportWzrd_Msg_FileAlreadyOpen"), GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					e.Cancel = true;
					return;
				}
				else if (res == "ErrorUserInterrupt")
				{
					// Cancels silently, with no message, so the user simply stays on this step.
					e.Cancel = true;
					return;
				}
				
				// The target step's PreviousStep is pointed back here, so going back from
				// whichever step the handler picked returns to this page.
				this.NextStep = res;
				this.Wizard.GetStep(this.NextStep).PreviousStep = "SelectDataSource";
			}
			catch(System.Data.OleDb.OleDbException)
			{
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("MsgTitle_Error"));
				e.Cancel = true;
			}
			catch(System.Data.Odbc.OdbcException)
			{
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("MsgTitle_Error"));
				e.Cancel = true;
			}
			catch(System.Exception ex)
			{
				e.Cancel= true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void btnOpenFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				openFileDialog1.Title = GuiManager.StringTable.Get("OpenImportCaption");
				if(openFileDialog1.ShowDialog(this) == DialogResult.OK)
				{
					// This is the only place the user can set the file name, because the text box
					// is read-only.
					this.tbFileName.Text = openFileDialog1.FileName;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}		
		}

		/// <summary>
		/// CheckedChanged also fires on the button being unchecked, so each handler acts only when
		/// its own button becomes checked. Only the File option enables the file controls.
		/// </summary>
		private void rbFile_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.rbFile.Checked)
				{
					this.tbFileName.Enabled = true;
					this.btnOpenFile.Enabled = true;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void rbODBC_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.rbODBC.Checked)
				{
					this.tbFileName.Enabled = false;
					this.btnOpenFile.Enabled = false;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void rbClipboard_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.rbClipboard.Checked)
				{
					this.tbFileName.Enabled = false;
					this.btnOpenFile.Enabled = false;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Restores the selection each time the step appears; any data source type other than the
		/// three listed falls back to File. The dialog's starting folder is reset from the
		/// application's import path setting on every visit.
		/// </summary>
		private void SelectDataSource_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				DataHandler dh = ((DataHandlerWizard)this.Wizard).DataHandler;
				if(dh.DataSourceType == DataSourceType.File)
				{
					this.rbFile.Checked = true;
				}
				else if(dh.DataSourceType == DataSourceType.ODBC)
				{
					this.rbODBC.Checked = true;
				}
				else if(dh.DataSourceType == DataSourceType.Clipboard)
				{
					this.rbClipboard.Checked = true;
				}
				else
				{
					this.rbFile.Checked = true;
				}
				this.tbFileName.Text = dh.DataSourceFileName;

				this.openFileDialog1.InitialDirectory = dh.Project.Application.Settings.ImportPath;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}		
		}

		#region Vom Component Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDataSource));
			this.rbFile = new System.Windows.Forms.RadioButton();
			this.rbClipboard = new System.Windows.Forms.RadioButton();
			this.rbODBC = new System.Windows.Forms.RadioButton();
			this.tbFileName = new System.Windows.Forms.TextBox();
			this.btnOpenFile = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// Description
			// 
			resources.ApplyResources(this.Description, "Description");
			// 
			// rbFile
			// 
			resources.ApplyResources(this.rbFile, "rbFile");
			this.rbFile.Name = "rbFile";
			this.rbFile.CheckedChanged += new System.EventHandler(this.rbFile_CheckedChanged);
			// 
			// rbClipboard
			// 
			resources.ApplyResources(this.rbClipboard, "rbClipboard");
			this.rbClipboard.Name = "rbClipboard";
			this.rbClipboard.CheckedChanged += new System.EventHandler(this.rbClipboard_CheckedChanged);
			// 
			// rbODBC
			// 
			resources.ApplyResources(this.rbODBC, "rbODBC");
			this.rbODBC.Name = "rbODBC";
			this.rbODBC.CheckedChanged += new System.EventHandler(this.rbODBC_CheckedChanged);
			// 
			// tbFileName
			// 
			this.tbFileName.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.tbFileName, "tbFileName");
			this.tbFileName.Name = "tbFileName";
			this.tbFileName.ReadOnly = true;
			this.tbFileName.TextChanged += new System.EventHandler(this.tbFileName_TextChanged);
			// 
			// btnOpenFile
			// 
			resources.ApplyResources(this.btnOpenFile, "btnOpenFile");
			this.btnOpenFile.Name = "btnOpenFile";
			this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
			// 
			// openFileDialog1
			// 
			resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
			// 
			// SelectDataSource
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnOpenFile);
			this.Controls.Add(this.tbFileName);
			this.Controls.Add(this.rbODBC);
			this.Controls.Add(this.rbClipboard);
			this.Controls.Add(this.rbFile);
			this.Name = "SelectDataSource";
			this.NextStep = "ConfigurateImport";
			this.PreviousStep = "SelectImportGeocode";
			this.StepDescription = "Wählen Sie eine Datei, die Zwischenablage oder eine ODBC-Datenquelle als Quelle a" +
				"us.";
			this.StepTitle = "Welche Datenquelle wollen Sie verwenden?";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.SelectDataSource_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.SelectDataSource_ValidateStep);
			this.Controls.SetChildIndex(this.rbFile, 0);
			this.Controls.SetChildIndex(this.Description, 0);
			this.Controls.SetChildIndex(this.rbClipboard, 0);
			this.Controls.SetChildIndex(this.rbODBC, 0);
			this.Controls.SetChildIndex(this.tbFileName, 0);
			this.Controls.SetChildIndex(this.btnOpenFile, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Copies the full file name into the tooltip, so a path longer than the box can still be
		/// read by hovering.
		/// </summary>
		private void tbFileName_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				this.toolTip1.SetToolTip(this.tbFileName, this.tbFileName.Text);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
