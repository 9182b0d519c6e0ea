namespace SymeLor.GeoMarketing.Gui.Wizards.WebApplication
{
    partial class SelectLocalTargetDirectory
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectLocalTargetDirectory));
            this.label1 = new System.Windows.Forms.Label();
            this.btnSelectDirectory = new System.Windows.Forms.Button();
            this.tbDirectory = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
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
            // btnSelectDirectory
            // 
            this.btnSelectDirectory.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnSelectDirectory, "btnSelectDirectory");
            this.btnSelectDirectory.Name = "btnSelectDirectory";
            this.btnSelectDirectory.UseVisualStyleBackColor = false;
            this.btnSelectDirectory.Click += new System.EventHandler(this.btnSelectDirectory_Click);
            // 
            // tbDirectory
            // 
            this.tbDirectory.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.tbDirectory, "tbDirectory");
            this.tbDirectory.Name = "tbDirectory";
            this.tbDirectory.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // SelectLocalTargetDirectory
            // 
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnSelectDirectory);
            this.Controls.Add(this.tbDirectory);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Name = "SelectLocalTargetDirectory";
            this.NextStep = "ConfigureColumns";
            this.StepDescription = "Willkommen im Webanwendungs-Assistenten!";
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.SelectLocalTargetDiretory_ValidateStep);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.tbDirectory, 0);
            this.Controls.SetChildIndex(this.btnSelectDirectory, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSelectDirectory;
        private System.Windows.Forms.TextBox tbDirectory;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
    }
}
