namespace SymeLor.GeoMarketing.Gui.Properties {
    partial class GradientDefinerForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientDefinerForm));
            this.gradientDefiner1 = new GradientDefiner();
            this.SuspendLayout();
            // 
            // gradientDefiner1
            // 
            this.gradientDefiner1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.gradientDefiner1, "gradientDefiner1");
            this.gradientDefiner1.Name = "gradientDefiner1";
            this.gradientDefiner1.SelectionCanceled += new System.EventHandler(this.gradientDefiner1_SelectionCanceled);
            this.gradientDefiner1.GradientSelected += new System.EventHandler(this.gradientDefiner1_GradientSelected);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.gradientDefiner1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "GradientDefinerForm";
            this.ResumeLayout(false);

        }

        #endregion

        private GradientDefiner gradientDefiner1;
    }
}
