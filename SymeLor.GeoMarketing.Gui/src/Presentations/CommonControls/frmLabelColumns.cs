/*
 * Modal dialog in which the user picks the columns used for labels, with all selection work done
 * by the embedded ChooseLabelColumnsControl. The caller fills AvailableColumns and optionally
 * LabelColumnKeys, shows the dialog, and reads LabelColumnKeys back after an OK result; both
 * properties pass straight through to the embedded control.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Dialog zur Auswahl der Beschriftungsspalten.
	/// </summary>
	internal class frmLabelColumns : DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ToolTip toolTip1;
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.ChooseLabelColumnsControl chooseLabelColumnsControl1;

		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region constructors / destructors

		public frmLabelColumns()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent so the localized button captions replace the texts
			// applied from the resources.
			InitStrings();

			// Hilfethema zuordnen
			this.HelpTopic = "beschriftung.htm";
			this.btnOK.Click += new EventHandler(btnOK_Click);
			this.btnCancel.Click += new EventHandler(btnCancel_Click);
		}
		#endregion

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLabelColumns));
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.chooseLabelColumnsControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.ChooseLabelColumnsControl();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// chooseLabelColumnsControl1
			// 
			resources.ApplyResources(this.chooseLabelColumnsControl1, "chooseLabelColumnsControl1");
			this.chooseLabelColumnsControl1.Name = "chooseLabelColumnsControl1";
			this.chooseLabelColumnsControl1.SelectedColumnKeys = new string[0];
			// 
			// frmLabelColumns
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.chooseLabelColumnsControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmLabelColumns";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Write-only: the columns offered for selection go straight to the embedded control and
		/// cannot be read back through this form.
		/// </summary>
		public SymeLor.GeoMarketing.Api.Column[] AvailableColumns
		{
			set
			{
				this.chooseLabelColumnsControl1.AvailableColumns = value;
			}
		}

		public string[] LabelColumnKeys
		{
			get
			{
				return this.chooseLabelColumnsControl1.SelectedColumnKeys;
			}
			set
			{
				this.chooseLabelColumnsControl1.SelectedColumnKeys = value;
			}
		}

		#region methods

		/// <summary>
		/// Lokalisiert die statischen Strings für UI-Texte.
		/// </summary>
		private void InitStrings()
		{
			// Elemente des Dialogs: 
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");

		}

		#endregion

		#region events

		private void btnOK_Click(object sender, EventArgs e)
		{
			// When the form is shown modally, setting DialogResult closes it; pressing Enter also
			// lands here because this button is the AcceptButton.
			this.DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// The designer already gives this button DialogResult.Cancel and makes it the
			// CancelButton, so Escape and this handler end the dialog the same way.
			this.DialogResult = DialogResult.Cancel;
		}
		#endregion

	}
}
