using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Properties;
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using static SymeLor.GeoMarketing.Gui.Dialogs;
using SymeLor.GeoMarketing.Gui.Controls;
using System.Xml.Serialization;
using System.Drawing;
namespace SymeLor.GeoMarketing.Gui.Controls
{
    partial class StatusbarNavigation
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
            components = new System.ComponentModel.Container();
            tbPage = new TextBox();
            cbPageZoom = new ComboBox();
            lbPageCount = new Label();
            toolTip1 = new ToolTip(components);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnRotatePage = new System.Windows.Forms.Button();
            this.ckbFullMap = new System.Windows.Forms.CheckBox();
            this.btnLayoutMode = new System.Windows.Forms.Button();
            this.btnPan = new System.Windows.Forms.Button();
            this.btnZoomOut = new System.Windows.Forms.Button();
            this.btnZoomIn = new System.Windows.Forms.Button();
            this.ckbMasterPage = new System.Windows.Forms.CheckBox();
            this.btnNewSection = new System.Windows.Forms.Button();
            this.btnDeletePage = new System.Windows.Forms.Button();
            this.btnNewPage = new System.Windows.Forms.Button();
            this.btnNextPage = new System.Windows.Forms.Button();
            this.btnPreviousPage = new System.Windows.Forms.Button();
            this.cbTableZoom = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbPage
            // 
            tbPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tbPage.Location = new System.Drawing.Point(-82, 0);
            tbPage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            tbPage.Name = "tbPage";
            tbPage.Size = new System.Drawing.Size(30, 20);
            tbPage.TabIndex = 5;
            tbPage.TextAlign = HorizontalAlignment.Right;
            tbPage.KeyDown += tbPage_KeyDown;
            tbPage.Leave += tbPage_Leave;
            // 
            // cbPageZoom
            // 
            cbPageZoom.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbPageZoom.FormattingEnabled = true;
            cbPageZoom.Location = new System.Drawing.Point(200, 0);
            cbPageZoom.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            cbPageZoom.Name = "cbPageZoom";
            cbPageZoom.Size = new System.Drawing.Size(52, 20);
            cbPageZoom.TabIndex = 6;
            cbPageZoom.SelectedIndexChanged += cbPageZoom_SelectedIndexChanged;
            cbPageZoom.Enter += cbPageZoom_Enter;
            cbPageZoom.KeyDown += cbPageZoom_KeyDown;
            cbPageZoom.Leave += cbPageZoom_Leave;
            // 
            // lbPageCount
            // 
            lbPageCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            lbPageCount.BackColor = System.Drawing.SystemColors.ControlLightLight;
            lbPageCount.ForeColor = Color.Black;
            lbPageCount.Location = new System.Drawing.Point(-51, 0);
            lbPageCount.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            lbPageCount.Name = "lbPageCount";
            lbPageCount.Size = new System.Drawing.Size(40, 20);
            lbPageCount.TabIndex = 12;
            lbPageCount.Text = "/ 0000";
            lbPageCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.flowLayoutPanel1.Controls.Add(this.btnRotatePage);
            this.flowLayoutPanel1.Controls.Add(cbPageZoom);
            this.flowLayoutPanel1.Controls.Add(this.ckbFullMap);
            this.flowLayoutPanel1.Controls.Add(this.btnLayoutMode);
            this.flowLayoutPanel1.Controls.Add(this.btnPan);
            this.flowLayoutPanel1.Controls.Add(this.btnZoomOut);
            this.flowLayoutPanel1.Controls.Add(this.btnZoomIn);
            this.flowLayoutPanel1.Controls.Add(this.ckbMasterPage);
            this.flowLayoutPanel1.Controls.Add(this.btnNewSection);
            this.flowLayoutPanel1.Controls.Add(this.btnDeletePage);
            this.flowLayoutPanel1.Controls.Add(this.btnNewPage);
            this.flowLayoutPanel1.Controls.Add(this.btnNextPage);
            this.flowLayoutPanel1.Controls.Add(lbPageCount);
            this.flowLayoutPanel1.Controls.Add(tbPage);
            this.flowLayoutPanel1.Controls.Add(this.btnPreviousPage);
            this.flowLayoutPanel1.Controls.Add(this.cbTableZoom);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(274, 20);
            this.flowLayoutPanel1.TabIndex = 8;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // btnRotatePage
            // 
            this.btnRotatePage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnRotatePage.BackgroundImage = IconResources.document_rotate_16;
            this.btnRotatePage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRotatePage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRotatePage.Location = new System.Drawing.Point(253, 0);
            this.btnRotatePage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnRotatePage.Name = "btnRotatePage";
            this.btnRotatePage.Size = new System.Drawing.Size(20, 20);
            this.btnRotatePage.TabIndex = 11;
            this.btnRotatePage.UseVisualStyleBackColor = false;
            this.btnRotatePage.Click += btnRotatePage_Click;
            // 
            // ckbFullMap
            // 
            this.ckbFullMap.Appearance = System.Windows.Forms.Appearance.Button;
            this.ckbFullMap.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ckbFullMap.BackgroundImage = IconResources.earth2_16;
            this.ckbFullMap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ckbFullMap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ckbFullMap.Location = new System.Drawing.Point(179, 0);
            this.ckbFullMap.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.ckbFullMap.Name = "ckbFullMap";
            this.ckbFullMap.Size = new System.Drawing.Size(20, 20);
            this.ckbFullMap.TabIndex = 9;
            this.ckbFullMap.UseVisualStyleBackColor = false;
            this.ckbFullMap.CheckedChanged += ckbFullMap_CheckedChanged;
            // 
            // btnLayoutMode
            // 
            this.btnLayoutMode.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnLayoutMode.BackgroundImage = IconResources.document_selection_16;
            this.btnLayoutMode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnLayoutMode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLayoutMode.Location = new System.Drawing.Point(158, 0);
            this.btnLayoutMode.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnLayoutMode.Name = "btnLayoutMode";
            this.btnLayoutMode.Size = new System.Drawing.Size(20, 20);
            this.btnLayoutMode.TabIndex = 5;
            this.btnLayoutMode.UseVisualStyleBackColor = false;
            this.btnLayoutMode.Click += btnLayoutMode_Click;
            // 
            // btnPan
            // 
            this.btnPan.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnPan.BackgroundImage = IconResources.hand_stop2_16;
            this.btnPan.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPan.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPan.Location = new System.Drawing.Point(137, 0);
            this.btnPan.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnPan.Name = "btnPan";
            this.btnPan.Size = new System.Drawing.Size(20, 20);
            this.btnPan.TabIndex = 4;
            this.btnPan.UseVisualStyleBackColor = false;
            this.btnPan.Visible = false;
            this.btnPan.Click += btnPan_Click;
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnZoomOut.BackgroundImage = IconResources.zoom_out_16;
            this.btnZoomOut.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnZoomOut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnZoomOut.Location = new System.Drawing.Point(116, 0);
            this.btnZoomOut.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(20, 20);
            this.btnZoomOut.TabIndex = 2;
            this.btnZoomOut.UseVisualStyleBackColor = false;
            this.btnZoomOut.Visible = false;
            this.btnZoomOut.Click += btnZoomOut_Click;
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnZoomIn.BackgroundImage = IconResources.zoom_in_16;
            this.btnZoomIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnZoomIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnZoomIn.Location = new System.Drawing.Point(95, 0);
            this.btnZoomIn.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(20, 20);
            this.btnZoomIn.TabIndex = 1;
            this.btnZoomIn.UseVisualStyleBackColor = false;
            this.btnZoomIn.Visible = false;
            this.btnZoomIn.Click += btnZoomIn_Click;
            // 
            // ckbMasterPage
            // 
            this.ckbMasterPage.Appearance = System.Windows.Forms.Appearance.Button;
            this.ckbMasterPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ckbMasterPage.BackgroundImage = IconResources.document_orientation_portrait_16;
            this.ckbMasterPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ckbMasterPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ckbMasterPage.Location = new System.Drawing.Point(74, 0);
            this.ckbMasterPage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.ckbMasterPage.Name = "ckbMasterPage";
            this.ckbMasterPage.Size = new System.Drawing.Size(20, 20);
            this.ckbMasterPage.TabIndex = 13;
            this.ckbMasterPage.UseVisualStyleBackColor = false;
            this.ckbMasterPage.CheckedChanged += ckbMasterPage_CheckedChanged;
            // 
            // btnNewSection
            // 
            this.btnNewSection.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnNewSection.BackgroundImage = IconResources.document_new_section_16;
            this.btnNewSection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnNewSection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNewSection.Location = new System.Drawing.Point(53, 0);
            this.btnNewSection.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnNewSection.Name = "btnNewSection";
            this.btnNewSection.Size = new System.Drawing.Size(20, 20);
            this.btnNewSection.TabIndex = 9;
            this.btnNewSection.UseVisualStyleBackColor = false;
            this.btnNewSection.Click += button3_Click;
            // 
            // btnDeletePage
            // 
            this.btnDeletePage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnDeletePage.BackgroundImage = IconResources.document_delete_16;
            this.btnDeletePage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnDeletePage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDeletePage.Location = new System.Drawing.Point(32, 0);
            this.btnDeletePage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnDeletePage.Name = "btnDeletePage";
            this.btnDeletePage.Size = new System.Drawing.Size(20, 20);
            this.btnDeletePage.TabIndex = 8;
            this.btnDeletePage.UseVisualStyleBackColor = false;
            this.btnDeletePage.Click += button2_Click;
            // 
            // btnNewPage
            // 
            this.btnNewPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnNewPage.BackgroundImage = IconResources.document_new_16;
            this.btnNewPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnNewPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNewPage.Location = new System.Drawing.Point(11, 0);
            this.btnNewPage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnNewPage.Name = "btnNewPage";
            this.btnNewPage.Size = new System.Drawing.Size(20, 20);
            this.btnNewPage.TabIndex = 7;
            this.btnNewPage.UseVisualStyleBackColor = false;
            this.btnNewPage.Click += button1_Click;
            // 
            // btnNextPage
            // 
            this.btnNextPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnNextPage.BackgroundImage = IconResources.navigate_right3_16;
            this.btnNextPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnNextPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNextPage.Location = new System.Drawing.Point(-10, 0);
            this.btnNextPage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Size = new System.Drawing.Size(20, 20);
            this.btnNextPage.TabIndex = 4;
            this.btnNextPage.UseVisualStyleBackColor = false;
            this.btnNextPage.Click += btnNextPage_Click;
            // 
            // btnPreviousPage
            // 
            this.btnPreviousPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.btnPreviousPage.BackgroundImage = IconResources.navigate_left_16;
            this.btnPreviousPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPreviousPage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPreviousPage.Location = new System.Drawing.Point(-103, 0);
            this.btnPreviousPage.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.btnPreviousPage.Name = "btnPreviousPage";
            this.btnPreviousPage.Size = new System.Drawing.Size(20, 20);
            this.btnPreviousPage.TabIndex = 2;
            this.btnPreviousPage.UseVisualStyleBackColor = false;
            this.btnPreviousPage.Click += btnPreviousPage_Click;
            // 
            // cbTableZoom
            // 
            this.cbTableZoom.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbTableZoom.FormattingEnabled = true;
            this.cbTableZoom.Location = new System.Drawing.Point(-156, 0);
            this.cbTableZoom.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.cbTableZoom.Name = "cbTableZoom";
            this.cbTableZoom.Size = new System.Drawing.Size(52, 20);
            this.cbTableZoom.TabIndex = 14;
            this.cbTableZoom.SelectedIndexChanged += new System.EventHandler(this.cbTableZoom_SelectedIndexChanged);
            this.cbTableZoom.Enter += new System.EventHandler(this.cbTableZoom_Enter);
            this.cbTableZoom.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbTableZoom_KeyDown);
            this.cbTableZoom.Leave += new System.EventHandler(this.cbTableZoom_Leave);
            // 
            // StatusbarNavigation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.flowLayoutPanel1);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.MaximumSize = new System.Drawing.Size(274, 20);
            this.MinimumSize = new System.Drawing.Size(274, 20);
            this.Name = "StatusbarNavigation";
            this.Size = new System.Drawing.Size(274, 20);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }


        #endregion

        private Button btnPreviousPage;
        private Button btnNextPage;
        private TextBox tbPage;
        private Button btnZoomIn;
        private Button btnZoomOut;
        private Button btnPan;
        private ComboBox cbPageZoom;
        private Button btnLayoutMode;
        private Button btnNewPage;
        private Button btnDeletePage;
        private Button btnNewSection;
        private Button btnRotatePage;
        private ToolTip toolTip1;
        private Label lbPageCount;
        private FlowLayoutPanel flowLayoutPanel1;
        private CheckBox ckbFullMap;
        private CheckBox ckbMasterPage;
        private ComboBox cbTableZoom;
    }
}
