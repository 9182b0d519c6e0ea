/*
 * Shows a modal dialog that collects a layout name and a target file path for exporting a layout,
 * either as a normal layout file or as a template. The caller first calls Init or
 * InitDefaultLayoutTemplate. These fill the text boxes and set the shared _InitialDirectory and
 * _ExportAsTemplate fields, which the browse handler later reads to pick its folder, title, filter
 * and extension. The path box is read-only, so its text changes only through those two methods and
 * the browse dialog. OK runs the validation and closes with DialogResult.OK only when every check
 * passes; the caller then reads Layoutname and Filename.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmExportLayout.
	/// </summary>
	internal class frmExportLayout : DefaultModalFormBase
	{
		/// <summary>
		/// Folder without a trailing backslash; it is the start folder of the browse dialog and, in
		/// Init, the base of the suggested path.
		/// </summary>
		private string _InitialDirectory;
		/// <summary>
		/// Selects template or normal-file wording, filter and extension in the browse dialog; both
		/// init methods set it.
		/// </summary>
		private bool _ExportAsTemplate;

		#region stuff required by the Windows Form Designer

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtLayoutname;
		/// <summary>
		/// Made read-only in InitializeComponent, so the user changes the path only through the
		/// browse button.
		/// </summary>
		private System.Windows.Forms.TextBox txtFilename;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;

		#endregion

		#region c'tors

		public frmExportLayout()
		{
			// Must run first, because it creates the buttons and text boxes that InitStrings and
			// the focus call use.
			InitializeComponent();

			// init GUI-strings
			InitStrings();

			// Focus default button
			this.btnOK.Focus();
		}

		#endregion

		#region public methods

		/// <summary>
		/// Init form for exporting a layout.
		/// </summary>
		/// <param name="Layoutname">Contains name of layout.</param>
		/// <param name="InitialDirectory">Contains initial directory.</param>
		/// <param name="ExportAsTemplate">
		/// If true the layout will be exported as template, otherwise the layout will be exported as normal layout file.
		/// </param>
		public void Init(string Layoutname, string InitialDirectory, bool ExportAsTemplate)
		{
			// Example: "C:\Docs\" becomes "C:\Docs", so the separator added below gives "C:\Docs\name"
			// with a single separator.
			_InitialDirectory = GeoMarketing.Shared.Tools.RemoveLastBackslashFromPath(InitialDirectory);
			_ExportAsTemplate = ExportAsTemplate;
			this.txtLayoutname.Text = Layoutname;
			// Both branches build the suggested path as folder, separator, cleaned layout name and
			// the filter string minus its first character. They differ only in caption, filter key
			// and help topic.
			if (ExportAsTemplate == true)
			{
				this.Text = GuiManager.StringTable.Get("DlgCaption_ExportLayoutAsTemplate");
				// cutting off '*' at the beginning
				this.txtFilename.Text = _InitialDirectory + Path.DirectorySeparatorChar + MakeFileNameValid(Layoutname) +
                                        GuiManager.StringTable.Get("FileFilter_LayoutTemplates").Remove(0, 1);
				HelpTopic = "dokumente.htm#dokumentvorlage";
			}
			else
			{
				this.Text = GuiManager.StringTable.Get("DlgCaption_ExportLayoutToFile");
				// cutting off '*' at the beginning
				this.txtFilename.Text = _InitialDirectory + Path.DirectorySeparatorChar + MakeFileNameValid(Layoutname) + 
                                        GuiManager.StringTable.Get("FileFilter_LayoutFiles").Remove(0, 1); 
				HelpTopic = "dokumente.htm";
			}
			// Places the caret before the last character, and Math.Max keeps the value at zero if
			// the text were empty. For a 20-character path the caret goes to position 19.
			this.txtFilename.SelectionStart = Math.Max( 0, txtFilename.Text.Length - 1 );
		}

		/// <summary>
		/// Variant of Init for the default template: the full path is taken as given instead of
		/// being built from the layout name, and template mode is always switched on.
		/// </summary>
		public void InitDefaultLayoutTemplate( string Layoutname, string path )
		{
			this.Text = GuiManager.StringTable.Get("DlgCaption_ExportLayoutAsDefaultTemplate");
			// Any exception while splitting the path is swallowed. In that case _InitialDirectory
			// and the path box keep their earlier values, and the rest of the method still runs.
			try
			{
				string dir = Path.GetDirectoryName(path);
				_InitialDirectory = GeoMarketing.Shared.Tools.RemoveLastBackslashFromPath(dir);
				this.txtFilename.Text = path;
			}
			catch { }

			_ExportAsTemplate = true;
			this.txtLayoutname.Text = Layoutname;
			HelpTopic = "dokumente.htm#dokumentvorlage";
			// Moves the caret to the end of the path only when there is a path.
			if ( this.txtFilename.Text.Length > 0 )
			{
				this.txtFilename.SelectionStart = this.txtFilename.Text.Length;
			}
		}

		/// <summary>
		/// Gets the layout name.
		/// </summary>
		public string Layoutname
		{
			// Both properties read the live text boxes, so their values reflect whatever the
			// dialog showed when it closed.
			get { return this.txtLayoutname.Text; }
		}

		/// <summary>
		/// Gets the layout filename.
		/// </summary>
		public string Filename
		{
			get { return this.txtFilename.Text; }
		}

		#endregion

		#region private stuff

		/// <summary>
		/// Init GUI-strings.
		/// </summary>
		private void InitStrings()
		{
			// buttons
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		#region event handlers

		/// <summary>
		/// Event handler for button Search.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			try
			{
				using (SaveFileDialog saveDialog = new SaveFileDialog())
				{
				// The browse dialog asks before overwriting a file it picks. btnOK_Click checks
				// existing files again, which also covers paths set by the init methods without
				// browsing.
				saveDialog.OverwritePrompt = true;
				saveDialog.CheckPathExists = true;
				// Only the name part is prefilled; the folder comes from _InitialDirectory.
				saveDialog.FileName = Path.GetFileName(this.txtFilename.Text);
				saveDialog.InitialDirectory = _InitialDirectory;
				string ext = "";
				if (_ExportAsTemplate == true)
				{
					saveDialog.Title = GuiManager.StringTable.Get("DlgCaption_ExportLayoutAsTemplate");
					saveDialog.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutTemplates");
					ext = GuiManager.StringTable.Get("DlgExtension_LayoutTemplate");
				}
				else
				{
					saveDialog.Title = GuiManager.StringTable.Get("DlgCaption_ExportLayoutToFile");
					saveDialog.Filter = GuiManager.StringTable.Get("DlgFilterName_LayoutFiles");
					ext = GuiManager.StringTable.Get("DlgExtension_Layout");
				}
				if (saveDialog.ShowDialog(this) == DialogResult.OK)
				{
					string path = saveDialog.FileName;
					// Appends the expected extension when the chosen name lacks it; only the
					// chosen path's extension is lowercased before the comparison. A name ending
					// in another extension keeps it, so "plan.txt" becomes "plan.txt." followed by
					// ext.
					if (Path.GetExtension(path).ToLower(System.Globalization.CultureInfo.InvariantCulture) != "." + ext)
					{
						path = path + "." + ext;
					}
					this.txtFilename.Text = path;
					// Puts the caret before the last character; the path is not empty after OK, so
					// the value is not negative.
					this.txtFilename.SelectionStart = this.txtFilename.Text.Length - 1;
				}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from building or showing the dialog go to the shared handler instead
				// of escaping the click event.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Event handler for button OK.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The checks run in this order: name, path, path validity, existing file. Each
				// failure shows a message and returns without setting DialogResult. Because btnOK
				// has no DialogResult of its own, the form then stays open for correction.
				if (this.txtLayoutname.Text.Equals(""))
				{
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_ApplyLayoutname"));
					return;
				}

				if (this.txtFilename.Text.Equals(""))
				{
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_ApplyFilename"));
					return;
				}

				// Msg_InvalidFilename receives the path as its argument.
				if (GeoMarketing.Shared.Tools.IsFilenameValid(this.txtFilename.Text) == false )
				{
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("Msg_InvalidFilename", this.txtFilename.Text));
					return;
				}

				FileInfo fi = new FileInfo(this.txtFilename.Text);
				// For an existing file the user is asked first, and only after agreeing is the
				// read-only flag tested. A read-only file then blocks the export with an error.
				if (fi.Exists == true)
				{
					// File must be overwritten?
					if (GuiMessages.OverwriteExistingFile(this.txtFilename.Text) == false)
					{
						// No! Don't overwrite.
						return;
					}

					// Bitwise test of the ReadOnly bit among the file's attributes.
					if ((fi.Attributes & FileAttributes.ReadOnly) != 0)
					{
						GuiMessages.ShowError( GuiManager.StringTable.Get(
							"Msg_CannotOverwriteWriteProtectedFile", this.txtFilename.Text) );
						return;
					}
				}
				// finish OK
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion

		#region helper methods

		/// <summary>
		/// Removes from the string passed the invalid file name characters.
		/// If result is empty then the localized string with key 'DefaultTemplateFileName' is returned.
		/// </summary>
		/// <param name="nameToCorrect">String that needs to be corrected.</param>
		/// <returns>Valid file name.</returns>
		private string MakeFileNameValid( string nameToCorrect )
		{
			// Keeps each character that is not in the platform's invalid file-name set; on Windows
			// "a:b?c" gives "abc". If every character is dropped, or the input is empty, the
			// localized DefaultTemplateFileName is returned instead.
			System.Collections.Generic.List<char> invalidChars = new System.Collections.Generic.List<char>(
				System.IO.Path.GetInvalidFileNameChars() );
			string result = "";
			for ( int i = 0; i < nameToCorrect.Length ; i++ )
			{
				if ( !invalidChars.Contains( nameToCorrect[ i ] ) )
				{
					result += nameToCorrect[i].ToString();
				}
			}
			if ( result == "" )
			{
				return GuiManager.StringTable.Get( "DefaultTemplateFileName" );
			}
			return result;
		}
		
		#endregion

		#region form overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components are disposed only on an explicit Dispose, not on finalization; the
			// base class is always called last.
			if( disposing ) 
			{
				if(this.components != null) 
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( frmExportLayout ) );
			this.label1 = new System.Windows.Forms.Label();
			this.txtLayoutname = new System.Windows.Forms.TextBox();
			this.txtFilename = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnSearch = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources( this.label1, "label1" );
			this.label1.Name = "label1";
			// 
			// txtLayoutname
			// 
			resources.ApplyResources( this.txtLayoutname, "txtLayoutname" );
			this.txtLayoutname.Name = "txtLayoutname";
			// 
			// txtFilename
			// 
			this.txtFilename.BackColor = System.Drawing.Color.White;
			resources.ApplyResources( this.txtFilename, "txtFilename" );
			this.txtFilename.Name = "txtFilename";
			this.txtFilename.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources( this.label2, "label2" );
			this.label2.Name = "label2";
			// 
			// btnSearch
			// 
			resources.ApplyResources( this.btnSearch, "btnSearch" );
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.UseVisualStyleBackColor = true;
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources( this.btnCancel, "btnCancel" );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources( this.btnOK, "btnOK" );
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// frmExportLayout
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnOK );
			this.Controls.Add( this.btnSearch );
			this.Controls.Add( this.txtFilename );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.txtLayoutname );
			this.Controls.Add( this.label1 );
			this.Name = "frmExportLayout";
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
