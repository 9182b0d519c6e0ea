/*
 * A modal progress window that runs a saved import for one layer as soon as it appears and closes
 * when the import returns. The import receives the embedded ImportProgress control, which also
 * serves as the channel for progress. The result string is mapped to a localized message, and any
 * string not listed shows nothing. The cancel button does not stop the import directly: it raises
 * Aborted, and only code that has subscribed can react.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmAutoImportProgress : DefaultModalFormBase 
	{
		private System.ComponentModel.IContainer	components;
		private ImportProgress							importProgress1;
		private Button									btnCancel;
		#region constructor
		internal frmAutoImportProgress(Layer layer, DataHandler handler)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Both values are kept for the Shown handler, which passes them to the import.
			_Handler=handler;
			_Layer=layer;

		}
		#endregion
		#region dispose
		/// <summary> 
		/// Clean up any resources being used.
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

		#region Windows-Designer
		/// <summary> 
		///  Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAutoImportProgress));
			this.btnCancel = new System.Windows.Forms.Button();
			this.importProgress1 = new SymeLor.GeoMarketing.Gui.ImportProgress();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// importProgress1
			// 
			this.importProgress1.Action = "Prüfe Zeile 0";
			this.importProgress1.FormatErrorRows = 0;
			this.importProgress1.ImportedRows = 0;
			resources.ApplyResources(this.importProgress1, "importProgress1");
			this.importProgress1.Name = "importProgress1";
			this.importProgress1.NotFoundRows = 0;
			this.importProgress1.OverallRows = 0;
			this.importProgress1.RowCount = 100;
			// 
			// frmAutoImportProgress
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.importProgress1);
			this.Name = "frmAutoImportProgress";
			this.Shown += new System.EventHandler(this.frmAutoImportProgress_Shown);
			this.ResumeLayout(false);

		}
		#endregion
		#region events
		/// <summary>
		/// Raised with null event args, and only when at least one handler is attached.
		/// </summary>
		public event EventHandler Aborted;
		#endregion
		#region properties
		/// <summary>
		/// Exposes the same control that is passed to ExecuteSavedImport, so callers can read or
		/// set its counters.
		/// </summary>
		internal  ImportProgress ImportProgress
		{
			get
			{
				return this.importProgress1;
			}
		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			if (Aborted!=null)
				Aborted(this,null);
		}
		
		//
		// Felder
		//
		private SymeLor.GeoMarketing.Gui.Wizard.DataHandler _Handler;
		private Layer _Layer;

		//
		// Methoden
		//
		private void frmAutoImportProgress_Shown(object sender, System.EventArgs e)
		{
			// The call is made inside the Shown event handler, so the import starts only after the
			// window is visible.
			string res=_Handler.ExecuteSavedImport(this._Layer,this.importProgress1);

			// Each listed code maps to a string-table key of the form AutoImportMsg plus the code;
			// for example, "ErrorXml" shows AutoImportMsgERROR_XML, and an unlisted result such as
			// an empty string shows no message.
			switch (res)
			{
				case "NODATAINLAYER":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgNODATAINLAYER"));
					break;
				case "ErrorFileNotFound":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_FILENOTFOUND"));
					break;
				case "ErrorAccessDB":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_ACCESSDB"));
					break;
				case "ErrorNoDataPresent":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_NODATAPRESENT"));
					break;
				case "ErrorAccessFile":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_ACCESSFILE"));
					break;
				case "ErrorInternal":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_INTERNAL"));
					break;
				case "ErrorConcurrency":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_CONCURRENCY"));
					break;
				case "ErrorXml":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_XML"));
					break;
				case "ErrorLayerNotFound":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_LAYERNOTFOUND"));
					break;
				case "ErrorColumnNotFound":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_COLUMNNOTFOUND"));
					break;
				case "ErrorInvalidConfiguration":
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("AutoImportMsgERROR_INVALIDCONFIGURATION"));
					break;
			}
			// Reached after every result, listed or not, so the window never stays open once the
			// import has returned.
			this.Close();
		}
		
	}
}
