namespace SymeLor.GeoMarketing.Gui
{
    partial class DragCheckedListBox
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DragCheckedListBox));
            this.checkedListBox = new SymeLor.GeoMarketing.Gui.MyCheckedListBox();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.ckbAll = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // checkedListBox
            // 
            this.checkedListBox.AllowDrop = true;
            resources.ApplyResources(this.checkedListBox, "checkedListBox");
            this.checkedListBox.CheckOnClick = true;
            this.checkedListBox.FormattingEnabled = true;
            this.checkedListBox.Name = "checkedListBox";
            this.checkedListBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.checkedListBox_MouseMove);
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.ForeColor = System.Drawing.SystemColors.Control;
            this.btnDown.Name = "btnDown";
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.ForeColor = System.Drawing.SystemColors.Control;
            this.btnUp.Name = "btnUp";
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.UseVisualStyleBackColor = true;
            // 
            // DragCheckedListBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.ckbAll);
            this.Controls.Add(this.checkedListBox);
            this.Name = "DragCheckedListBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Component Designer generated code

        private SymeLor.GeoMarketing.Gui.MyCheckedListBox checkedListBox;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.CheckBox ckbAll;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
