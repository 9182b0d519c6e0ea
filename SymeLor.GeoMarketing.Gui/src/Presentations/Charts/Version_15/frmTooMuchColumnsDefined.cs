/*
 * Modal confirmation dialog that shows caller-supplied text through SetLabelText and lets the user
 * continue or cancel. Continue returns OK and Cancel returns Cancel. Continue is the AcceptButton
 * and Cancel the CancelButton, so Enter and Escape map to them. If GuiManager.Instance is null,
 * the click handlers and help topic are not attached, but Cancel still closes the dialog through
 * its designer DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
	/// <summary>
	/// Zusammenfassung für frmTooMuchColumnsDefined.
	/// </summary>
	internal class frmTooMuchColumnsDefined : SymeLor.GeoMarketing.Shared.DefaultModalFormBase
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnContinue;
		private System.Windows.Forms.Button btnCancel;

		public frmTooMuchColumnsDefined()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();

			if (GuiManager.Instance == null) return;

			btnContinue.Click +=new EventHandler(handle_btnContinue_Click);
			btnCancel.Click   +=new EventHandler(handle_btnCancel_Click);

			this.HelpTopic = "abc-analyse.htm";
		}

		/// <summary>
		/// Replaces the resource text of the label, so call it before showing the dialog.
		/// </summary>
		public void SetLabelText(string text)
		{
			label1.Text = text;
		}

		private void handle_btnContinue_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it. btnContinue has no designer
			// DialogResult, so this handler is what returns OK.
			this.DialogResult = DialogResult.OK;
		}

		private void handle_btnCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		#region Vom Windows Form-Designer generierter Code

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
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt dieser Methode darf nicht mit dem Code-Editor ge‰ndert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTooMuchColumnsDefined));
			this.label1 = new System.Windows.Forms.Label();
			this.btnContinue = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
      resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnContinue
			// 
      resources.ApplyResources(this.btnContinue, "btnContinue");
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// frmTooMuchColumnsDefined
			//
			this.AcceptButton = this.btnContinue;
			this.CancelButton = this.btnCancel;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.label1);
			this.Name = "frmTooMuchColumnsDefined";
			this.ResumeLayout(false);

		}
		#endregion

	}
}
