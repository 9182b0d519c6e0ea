namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	partial class LocationMatchDisplayControl
	{
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocationMatchDisplayControl));
            this.label2 = new System.Windows.Forms.Label();
            this.lblLocations = new System.Windows.Forms.Label();
            this.lblWorkLayer = new System.Windows.Forms.Label();
            this.btnChangeMatching = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lblLocations
            // 
            resources.ApplyResources(this.lblLocations, "lblLocations");
            this.lblLocations.Name = "lblLocations";
            // 
            // lblWorkLayer
            // 
            resources.ApplyResources(this.lblWorkLayer, "lblWorkLayer");
            this.lblWorkLayer.Name = "lblWorkLayer";
            // 
            // btnChangeMatching
            // 
            resources.ApplyResources(this.btnChangeMatching, "btnChangeMatching");
            this.btnChangeMatching.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnChangeMatching.Name = "btnChangeMatching";
            this.btnChangeMatching.UseVisualStyleBackColor = true;
            // 
            // LocationMatchDisplayControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.btnChangeMatching);
            this.Controls.Add(this.lblWorkLayer);
            this.Controls.Add(this.lblLocations);
            this.Controls.Add(this.label2);
            this.Name = "LocationMatchDisplayControl";
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblLocations;
		private System.Windows.Forms.Label lblWorkLayer;
		private System.Windows.Forms.Button btnChangeMatching;
	}
}
