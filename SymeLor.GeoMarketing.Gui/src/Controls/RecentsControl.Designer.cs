namespace SymeLor.GeoMarketing.Gui.Controls
{
    partial class RecentsControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecentsControl));
            this.lvDirectories = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lvFiles = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.lbTitle = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRecent = new System.Windows.Forms.Button();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnTC = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbDirectories = new System.Windows.Forms.Label();
            this.lbFiles = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvDirectories
            // 
            this.lvDirectories.Activation = System.Windows.Forms.ItemActivation.OneClick;
            resources.ApplyResources(this.lvDirectories, "lvDirectories");
            this.lvDirectories.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvDirectories.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvDirectories.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvDirectories.HideSelection = false;
            this.lvDirectories.LargeImageList = this.imageList1;
            this.lvDirectories.MultiSelect = false;
            this.lvDirectories.Name = "lvDirectories";
            this.lvDirectories.TileSize = new System.Drawing.Size(300, 44);
            this.lvDirectories.UseCompatibleStateImageBehavior = false;
            this.lvDirectories.View = System.Windows.Forms.View.Tile;
            this.lvDirectories.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvDirectories_KeyDown);
            this.lvDirectories.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvDirectories_MouseClick);
            this.lvDirectories.Resize += new System.EventHandler(this.lvDirectories_Resize);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "RegioGraph_34.png");
            this.imageList1.Images.SetKeyName(1, "Folder_34.png");
            // 
            // lvFiles
            // 
            this.lvFiles.Activation = System.Windows.Forms.ItemActivation.OneClick;
            resources.ApplyResources(this.lvFiles, "lvFiles");
            this.lvFiles.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvFiles.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvFiles.HideSelection = false;
            this.lvFiles.LargeImageList = this.imageList1;
            this.lvFiles.MultiSelect = false;
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.TileSize = new System.Drawing.Size(300, 44);
            this.lvFiles.UseCompatibleStateImageBehavior = false;
            this.lvFiles.View = System.Windows.Forms.View.Tile;
            this.lvFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvFiles_KeyDown);
            this.lvFiles.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvFiles_MouseClick);
            this.lvFiles.Resize += new System.EventHandler(this.lvFiles_Resize);
            // 
            // lbTitle
            // 
            resources.ApplyResources(this.lbTitle, "lbTitle");
            this.lbTitle.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lbTitle.Name = "lbTitle";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.btnRecent);
            this.panel1.Controls.Add(this.btnOpen);
            this.panel1.Controls.Add(this.btnTC);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.ForeColor = System.Drawing.Color.White;
            this.panel1.Name = "panel1";
            // 
            // btnRecent
            // 
            resources.ApplyResources(this.btnRecent, "btnRecent");
            this.btnRecent.ForeColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.btnRecent.Image = IconResources.clock_48;
            this.btnRecent.Name = "btnRecent";
            this.btnRecent.UseVisualStyleBackColor = false;
            this.btnRecent.Click += new System.EventHandler(this.btnRecent_Click);
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.ForeColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.btnOpen.Image = IconResources.folder_out_48;
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.UseVisualStyleBackColor = false;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // btnTC
            // 
            resources.ApplyResources(this.btnTC, "btnTC");
            this.btnTC.ForeColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.btnTC.Image = IconResources.environment_48;
            this.btnTC.Name = "btnTC";
            this.btnTC.UseVisualStyleBackColor = false;
            this.btnTC.Click += new System.EventHandler(this.btnTC_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lbDirectories);
            this.panel2.Controls.Add(this.lbFiles);
            this.panel2.Controls.Add(this.lvFiles);
            this.panel2.Controls.Add(this.lvDirectories);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // lbDirectories
            // 
            resources.ApplyResources(this.lbDirectories, "lbDirectories");
            this.lbDirectories.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.lbDirectories.Name = "lbDirectories";
            this.lbDirectories.Click += new System.EventHandler(this.lbDirectories_Click);
            // 
            // lbFiles
            // 
            resources.ApplyResources(this.lbFiles, "lbFiles");
            this.lbFiles.ForeColor = System.Drawing.Color.FromArgb(0, 65, 134);
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.Click += new System.EventHandler(this.lbFiles_Click);
            // 
            // RecentsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(600, 560);
            this.Name = "RecentsControl";
            this.Resize += new System.EventHandler(this.RecentsControl_Resize);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbTitle;
        private System.Windows.Forms.ListView lvFiles;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ListView lvDirectories;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button btnRecent;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Button btnTC;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lbDirectories;
        private System.Windows.Forms.Label lbFiles;
    }
}
