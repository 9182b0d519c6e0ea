using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class ConditionControl : UserControl
    {
		// Implementierung eines Dispose-Methode zum Bereinigen noch nicht verwalteter Ressourcen
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		// HINWEIS: Die folgende Prozedur ist für den Komponenten-Designer erforderlich
		// Sie kann mit dem Komponenten-Designer modifiziert werden,
		// Verwenden Sie nicht den Code-Editor zur Bearbeitung.
		private System.Windows.Forms.ComboBox cbColumn;
		private System.Windows.Forms.ComboBox cbOperator;
		private System.Windows.Forms.Label lblHeader;
		private System.ComponentModel.IContainer components;

		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cbColumn = new System.Windows.Forms.ComboBox();
			this.cbOperator = new System.Windows.Forms.ComboBox();
			this.lblHeader = new System.Windows.Forms.Label();
			this.cbValue = new System.Windows.Forms.TextBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// cbColumn
			// 
			this.cbColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbColumn.Location = new System.Drawing.Point(20, 2);
			this.cbColumn.Name = "cbColumn";
			this.cbColumn.Size = new System.Drawing.Size(134, 21);
			this.cbColumn.TabIndex = 1;
			this.cbColumn.SelectedIndexChanged += new System.EventHandler(this.cbColumn_SelectedIndexChanged);
			// 
			// cbOperator
			// 
			this.cbOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbOperator.Location = new System.Drawing.Point(154, 2);
			this.cbOperator.Name = "cbOperator";
			this.cbOperator.Size = new System.Drawing.Size(94, 21);
			this.cbOperator.TabIndex = 2;
			this.cbOperator.SelectedIndexChanged += new System.EventHandler(this.cbOperator_SelectedIndexChanged);
			// 
			// lblHeader
			// 
			this.lblHeader.Location = new System.Drawing.Point(0, 2);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(20, 21);
			this.lblHeader.TabIndex = 0;
			this.lblHeader.Text = "99.";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbValue
			// 
			this.cbValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.cbValue.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cbValue.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.cbValue.Location = new System.Drawing.Point(249, 3);
			this.cbValue.Name = "cbValue";
			this.cbValue.Size = new System.Drawing.Size(256, 20);
			this.cbValue.TabIndex = 5;
			this.cbValue.TextChanged += new System.EventHandler(this.cbValue_TextChanged);
			this.cbValue.Leave += new System.EventHandler(this.cbValue_Leave);
			// 
			// ConditionControl
			// 
			this.Controls.Add(this.cbValue);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.cbOperator);
			this.Controls.Add(this.cbColumn);
			this.Name = "ConditionControl";
			this.Size = new System.Drawing.Size(508, 26);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.TextBox cbValue;

		#endregion
        private ToolTip toolTip1;
    }
}
