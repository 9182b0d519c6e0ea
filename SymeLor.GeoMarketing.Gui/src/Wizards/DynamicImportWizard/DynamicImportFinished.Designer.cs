using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	partial class DynamicImportFinished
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DynamicImportFinished));
			this.btnChooseFile = new System.Windows.Forms.Button();
			this.tbFileName = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.ckbSaveCredentials = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnChooseFile
			// 
			resources.ApplyResources(this.btnChooseFile, "btnChooseFile");
			this.btnChooseFile.Name = "btnChooseFile";
			this.btnChooseFile.UseVisualStyleBackColor = true;
			this.btnChooseFile.Click += new System.EventHandler(this.btnChooseFile_Click);
			// 
			// tbFileName
			// 
			resources.ApplyResources(this.tbFileName, "tbFileName");
			this.tbFileName.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.tbFileName.Name = "tbFileName";
			this.tbFileName.ReadOnly = true;
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.BackColor = System.Drawing.Color.White;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// textBox2
			// 
			resources.ApplyResources(this.textBox2, "textBox2");
			this.textBox2.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.textBox2.Name = "textBox2";
			this.toolTip1.SetToolTip(this.textBox2, resources.GetString("textBox2.ToolTip"));
			// 
			// timer1
			// 
			this.timer1.Interval = 2000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ckbSaveCredentials
			// 
			resources.ApplyResources(this.ckbSaveCredentials, "ckbSaveCredentials");
			this.ckbSaveCredentials.Name = "ckbSaveCredentials";
			this.ckbSaveCredentials.UseVisualStyleBackColor = true;
			// 
			// DynamicImportFinished
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.ckbSaveCredentials);
			this.Controls.Add(this.btnChooseFile);
			this.Controls.Add(this.tbFileName);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.label2);
			this.IsFinished = true;
			this.Name = "DynamicImportFinished";
			this.NextStep = FinishStep;
			this.StepDescription = "Die Zuordnung ist vollständig. Wenn Sie \"Fertigstellen\" wählen, werden Ihre Ände" +
    "rungen ins Projekt übernommen.";
			this.StepTitle = "Ihre Daten wurden importiert.";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.ImportFinished_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ImportFinished_ValidateStep);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private Button btnChooseFile;
		private TextBox tbFileName;
		private CheckBox checkBox1;
		private TextBox textBox1;
		private Label label2;
		private TextBox textBox2;
		private Timer timer1;
		private ToolTip toolTip1;
		private SaveFileDialog saveFileDialog1;
		private CheckBox ckbSaveCredentials;
	}
}
