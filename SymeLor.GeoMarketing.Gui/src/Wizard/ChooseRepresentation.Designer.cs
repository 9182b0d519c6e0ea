namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class ChooseRepresentation
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cbRepresentationType;
        private System.Windows.Forms.Label lRepresentationType;
        private System.Windows.Forms.Label lChooseLocation;
        private System.Windows.Forms.ComboBox cbChoose;
        private System.Windows.Forms.Label lSourceNameColumn;
        private System.Windows.Forms.ComboBox cbSourceNameColumn;
        private System.Windows.Forms.Button bNewLocations;
        private System.Windows.Forms.Label lClosingLocations;
        private System.Windows.Forms.Button bClosingLocations;
        private System.Windows.Forms.ToolTip toolTip1;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseRepresentation));
            this.cbRepresentationType = new System.Windows.Forms.ComboBox();
            this.lRepresentationType = new System.Windows.Forms.Label();
            this.lChooseLocation = new System.Windows.Forms.Label();
            this.cbChoose = new System.Windows.Forms.ComboBox();
            this.lSourceNameColumn = new System.Windows.Forms.Label();
            this.cbSourceNameColumn = new System.Windows.Forms.ComboBox();
            this.bNewLocations = new System.Windows.Forms.Button();
            this.lClosingLocations = new System.Windows.Forms.Label();
            this.bClosingLocations = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            //
            // Description
            //
            resources.ApplyResources(this.Description, "Description");
            //
            // cbRepresentationType
            //
            this.cbRepresentationType.Cursor = System.Windows.Forms.Cursors.Default;
            this.cbRepresentationType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRepresentationType.FormattingEnabled = true;
            resources.ApplyResources(this.cbRepresentationType, "cbRepresentationType");
            this.cbRepresentationType.Name = "cbRepresentationType";
            this.toolTip1.SetToolTip(this.cbRepresentationType, resources.GetString("cbRepresentationType.ToolTip"));
            this.cbRepresentationType.SelectedIndexChanged += new System.EventHandler(this.cbRepresentationType_SelectedIndexChanged);
            //
            // lRepresentationType
            //
            resources.ApplyResources(this.lRepresentationType, "lRepresentationType");
            this.lRepresentationType.Name = "lRepresentationType";
            //
            // lChooseLocation
            //
            resources.ApplyResources(this.lChooseLocation, "lChooseLocation");
            this.lChooseLocation.Name = "lChooseLocation";
            //
            // cbChoose
            //
            this.cbChoose.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbChoose.FormattingEnabled = true;
            resources.ApplyResources(this.cbChoose, "cbChoose");
            this.cbChoose.Name = "cbChoose";
            //
            // lSourceNameColumn
            //
            resources.ApplyResources(this.lSourceNameColumn, "lSourceNameColumn");
            this.lSourceNameColumn.Name = "lSourceNameColumn";
            //
            // cbSourceNameColumn
            //
            this.cbSourceNameColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceNameColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbSourceNameColumn, "cbSourceNameColumn");
            this.cbSourceNameColumn.Name = "cbSourceNameColumn";
            this.toolTip1.SetToolTip(this.cbSourceNameColumn, resources.GetString("cbSourceNameColumn.ToolTip"));
            this.cbSourceNameColumn.SelectedIndexChanged += new System.EventHandler(this.cbSourceNameColumn_SelectedIndexChanged);
            //
            // bNewLocations
            //
            this.bNewLocations.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.bNewLocations, "bNewLocations");
            this.bNewLocations.Name = "bNewLocations";
            this.toolTip1.SetToolTip(this.bNewLocations, resources.GetString("bNewLocations.ToolTip"));
            this.bNewLocations.UseVisualStyleBackColor = true;
            this.bNewLocations.Click += new System.EventHandler(this.bNewLocations_Click);
            //
            // lClosingLocations
            //
            resources.ApplyResources(this.lClosingLocations, "lClosingLocations");
            this.lClosingLocations.Name = "lClosingLocations";
            //
            // bClosingLocations
            //
            this.bClosingLocations.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.bClosingLocations, "bClosingLocations");
            this.bClosingLocations.Name = "bClosingLocations";
            this.toolTip1.SetToolTip(this.bClosingLocations, resources.GetString("bClosingLocations.ToolTip"));
            this.bClosingLocations.UseVisualStyleBackColor = true;
            this.bClosingLocations.Click += new System.EventHandler(this.bClosingLocations_Click);
            //
            // ChooseRepresentation
            //
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lSourceNameColumn);
            this.Controls.Add(this.bClosingLocations);
            this.Controls.Add(this.lClosingLocations);
            this.Controls.Add(this.cbSourceNameColumn);
            this.Controls.Add(this.cbRepresentationType);
            this.Controls.Add(this.lRepresentationType);
            this.Controls.Add(this.bNewLocations);
            this.Controls.Add(this.cbChoose);
            this.Controls.Add(this.lChooseLocation);
            this.Name = "ChooseRepresentation";
            this.StepDescription = "Wählen sie die gewünschte Darstellungsart!";
            this.StepTitle = "Darstellung einstellen";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseRepresentation_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseRepresentation_ValidateStep);
            this.Controls.SetChildIndex(this.lChooseLocation, 0);
            this.Controls.SetChildIndex(this.cbChoose, 0);
            this.Controls.SetChildIndex(this.bNewLocations, 0);
            this.Controls.SetChildIndex(this.lRepresentationType, 0);
            this.Controls.SetChildIndex(this.cbRepresentationType, 0);
            this.Controls.SetChildIndex(this.cbSourceNameColumn, 0);
            this.Controls.SetChildIndex(this.lClosingLocations, 0);
            this.Controls.SetChildIndex(this.bClosingLocations, 0);
            this.Controls.SetChildIndex(this.lSourceNameColumn, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
