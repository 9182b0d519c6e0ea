using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class MatchColumn
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatchColumn));
			this.cbTarget = new System.Windows.Forms.ComboBox();
			this.cbSource = new System.Windows.Forms.ComboBox();
			this.lblGeoStart = new System.Windows.Forms.Label();
			this.lblY = new System.Windows.Forms.Label();
			this.rbCompareNumeric = new System.Windows.Forms.RadioButton();
			this.rbCompareAsText = new System.Windows.Forms.RadioButton();
			this.nudCutDigits = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.ckbUsePOBoxData = new System.Windows.Forms.CheckBox();
			this.cbNotFoundAction = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).BeginInit();
			this.SuspendLayout();
			// 
			// cbTarget
			// 
			resources.ApplyResources(this.cbTarget, "cbTarget");
			this.cbTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTarget.DropDownWidth = 230;
			this.cbTarget.Name = "cbTarget";
			this.cbTarget.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// cbSource
			// 
			resources.ApplyResources(this.cbSource, "cbSource");
			this.cbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSource.DropDownWidth = 230;
			this.cbSource.Name = "cbSource";
			this.cbSource.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// lblGeoStart
			// 
			resources.ApplyResources(this.lblGeoStart, "lblGeoStart");
			this.lblGeoStart.Name = "lblGeoStart";
			// 
			// lblY
			// 
			resources.ApplyResources(this.lblY, "lblY");
			this.lblY.Name = "lblY";
			// 
			// rbCompareNumeric
			// 
			resources.ApplyResources(this.rbCompareNumeric, "rbCompareNumeric");
			this.rbCompareNumeric.Name = "rbCompareNumeric";
			this.rbCompareNumeric.UseVisualStyleBackColor = true;
			this.rbCompareNumeric.CheckedChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// rbCompareAsText
			// 
			resources.ApplyResources(this.rbCompareAsText, "rbCompareAsText");
			this.rbCompareAsText.Checked = true;
			this.rbCompareAsText.Name = "rbCompareAsText";
			this.rbCompareAsText.TabStop = true;
			this.rbCompareAsText.UseVisualStyleBackColor = true;
			this.rbCompareAsText.CheckedChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// nudCutDigits
			// 
			resources.ApplyResources(this.nudCutDigits, "nudCutDigits");
			this.nudCutDigits.Name = "nudCutDigits";
			this.nudCutDigits.ValueChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// ckbUsePOBoxData
			// 
			resources.ApplyResources(this.ckbUsePOBoxData, "ckbUsePOBoxData");
			this.ckbUsePOBoxData.Name = "ckbUsePOBoxData";
			this.ckbUsePOBoxData.UseVisualStyleBackColor = true;
			this.ckbUsePOBoxData.CheckedChanged += new System.EventHandler(this.ckbUsePOBoxData_CheckedChanged);
			// 
			// cbNotFoundAction
			// 
			resources.ApplyResources(this.cbNotFoundAction, "cbNotFoundAction");
			this.cbNotFoundAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbNotFoundAction.FormattingEnabled = true;
			this.cbNotFoundAction.Name = "cbNotFoundAction";
			this.cbNotFoundAction.SelectedIndexChanged += new System.EventHandler(this.Handle_Changed);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// MatchColumn
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbNotFoundAction);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.ckbUsePOBoxData);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.nudCutDigits);
			this.Controls.Add(this.rbCompareAsText);
			this.Controls.Add(this.rbCompareNumeric);
			this.Controls.Add(this.cbSource);
			this.Controls.Add(this.lblGeoStart);
			this.Controls.Add(this.cbTarget);
			this.Controls.Add(this.lblY);
			this.Name = "MatchColumn";
			this.NextStep = "Step7";
			this.PreviousStep = "Step2";
			this.StepDescription = resources.GetString("$this.StepDescription");
			this.StepTitle = "Spaltenabgleich";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.MatchColumn_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.MatchColumn_ValidateStep);
			((System.ComponentModel.ISupportInitialize)(this.nudCutDigits)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private ComboBox cbTarget;
		private ComboBox cbSource;
		private Label lblGeoStart;
		private Label lblY;
		private RadioButton rbCompareNumeric;
		private RadioButton rbCompareAsText;
		private NumericUpDown nudCutDigits;
		private Label label2;
		private Label label3;
		private CheckBox ckbUsePOBoxData;
		private ComboBox cbNotFoundAction;
		private Label label8;
	}
}
