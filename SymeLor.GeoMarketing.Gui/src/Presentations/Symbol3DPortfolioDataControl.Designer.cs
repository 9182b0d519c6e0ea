using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class Symbol3DPortfolioDataControl : UserControl
    {
        public PresentationToolbar Toolbar
        {
            get
            {
                return this._toolbar;
            }
        }
		
		#region Init Control components

        public Symbol3DPortfolioDataControl()
        {
            this.InitializeComponent();

            this.imageList1.Images.Clear();
            this.imageList1.Images.Add(SymeLor.GeoMarketing.Gui.IconResources.check_16);
            this.imageList1.Images.Add(SymeLor.GeoMarketing.Gui.IconResources.error_16);

            Resize += handle_Symbol3DPortfolioDataControl_Resize;
        }

        private void handle_Symbol3DPortfolioDataControl_Resize(object sender, System.EventArgs e)
        {
            int space = pnlSymbolSize.Top - pnlSymbolType.Bottom;
            pnlSymbolColor.Location = new Point(pnlSymbolColor.Left, pnlSymbolType.Bottom + space / 2 - pnlSymbolColor.Height / 2);
        }

        #endregion // Init Control components

        #region Init Control components

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Symbol3DPortfolioDataControl));
            this.pnlSymbolType = new System.Windows.Forms.Panel();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnSetSymbol = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.rbSymbolValue = new System.Windows.Forms.RadioButton();
            this.rbSymbolCat = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlSymbolColor = new System.Windows.Forms.Panel();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnSetColor = new System.Windows.Forms.Button();
            this.rbColorValue = new System.Windows.Forms.RadioButton();
            this.rbColorCat = new System.Windows.Forms.RadioButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pnlSymbolSize = new System.Windows.Forms.Panel();
            this.comboBox3 = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btnSetSize = new System.Windows.Forms.Button();
            this.tbSize = new System.Windows.Forms.TextBox();
            this.rbSizeValue = new System.Windows.Forms.RadioButton();
            this.rbSizeCat = new System.Windows.Forms.RadioButton();
            this.lbSize2 = new System.Windows.Forms.Label();
            this.lbSize1 = new System.Windows.Forms.Label();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.pnlSymbolType.SuspendLayout();
            this.panel4.SuspendLayout();
            this.pnlSymbolColor.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlSymbolSize.SuspendLayout();
            this.panel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSymbolType
            // 
            resources.ApplyResources(this.pnlSymbolType, "pnlSymbolType");
            this.pnlSymbolType.Controls.Add(this.comboBox1);
            this.pnlSymbolType.Controls.Add(this.panel4);
            this.pnlSymbolType.Controls.Add(this.label1);
            this.pnlSymbolType.Name = "pnlSymbolType";
            // 
            // comboBox1
            // 
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            resources.GetString("comboBox1.Items"),
            resources.GetString("comboBox1.Items1"),
            resources.GetString("comboBox1.Items2"),
            resources.GetString("comboBox1.Items3")});
            this.comboBox1.Name = "comboBox1";
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.btnSetSymbol);
            this.panel4.Controls.Add(this.rbSymbolValue);
            this.panel4.Controls.Add(this.rbSymbolCat);
            this.panel4.Controls.Add(this.panel1);
            this.panel4.Name = "panel4";
            // 
            // btnSetSymbol
            // 
            resources.ApplyResources(this.btnSetSymbol, "btnSetSymbol");
            this.btnSetSymbol.ImageList = this.imageList1;
            this.btnSetSymbol.Name = "btnSetSymbol";
            this.btnSetSymbol.UseVisualStyleBackColor = true;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "check_16.png");
            this.imageList1.Images.SetKeyName(1, "error_16.png");
            // 
            // rbSymbolValue
            // 
            resources.ApplyResources(this.rbSymbolValue, "rbSymbolValue");
            this.rbSymbolValue.Checked = true;
            this.rbSymbolValue.Name = "rbSymbolValue";
            this.rbSymbolValue.TabStop = true;
            this.rbSymbolValue.UseVisualStyleBackColor = true;
            // 
            // rbSymbolCat
            // 
            resources.ApplyResources(this.rbSymbolCat, "rbSymbolCat");
            this.rbSymbolCat.Name = "rbSymbolCat";
            this.rbSymbolCat.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnlSymbolColor
            // 
            resources.ApplyResources(this.pnlSymbolColor, "pnlSymbolColor");
            this.pnlSymbolColor.Controls.Add(this.comboBox2);
            this.pnlSymbolColor.Controls.Add(this.label2);
            this.pnlSymbolColor.Controls.Add(this.panel2);
            this.pnlSymbolColor.Name = "pnlSymbolColor";
            // 
            // comboBox2
            // 
            resources.ApplyResources(this.comboBox2, "comboBox2");
            this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Items.AddRange(new object[] {
            resources.GetString("comboBox2.Items"),
            resources.GetString("comboBox2.Items1"),
            resources.GetString("comboBox2.Items2"),
            resources.GetString("comboBox2.Items3")});
            this.comboBox2.Name = "comboBox2";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.btnSetColor);
            this.panel2.Controls.Add(this.rbColorValue);
            this.panel2.Controls.Add(this.rbColorCat);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Name = "panel2";
            // 
            // btnSetColor
            // 
            resources.ApplyResources(this.btnSetColor, "btnSetColor");
            this.btnSetColor.ImageList = this.imageList1;
            this.btnSetColor.Name = "btnSetColor";
            this.btnSetColor.UseVisualStyleBackColor = true;
            // 
            // rbColorValue
            // 
            resources.ApplyResources(this.rbColorValue, "rbColorValue");
            this.rbColorValue.Checked = true;
            this.rbColorValue.Name = "rbColorValue";
            this.rbColorValue.TabStop = true;
            this.rbColorValue.UseVisualStyleBackColor = true;
            // 
            // rbColorCat
            // 
            resources.ApplyResources(this.rbColorCat, "rbColorCat");
            this.rbColorCat.Name = "rbColorCat";
            this.rbColorCat.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // pnlSymbolSize
            // 
            resources.ApplyResources(this.pnlSymbolSize, "pnlSymbolSize");
            this.pnlSymbolSize.Controls.Add(this.comboBox3);
            this.pnlSymbolSize.Controls.Add(this.label3);
            this.pnlSymbolSize.Controls.Add(this.panel5);
            this.pnlSymbolSize.Name = "pnlSymbolSize";
            // 
            // comboBox3
            // 
            resources.ApplyResources(this.comboBox3, "comboBox3");
            this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox3.FormattingEnabled = true;
            this.comboBox3.Items.AddRange(new object[] {
            resources.GetString("comboBox3.Items"),
            resources.GetString("comboBox3.Items1"),
            resources.GetString("comboBox3.Items2"),
            resources.GetString("comboBox3.Items3")});
            this.comboBox3.Name = "comboBox3";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // panel5
            // 
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Controls.Add(this.btnSetSize);
            this.panel5.Controls.Add(this.tbSize);
            this.panel5.Controls.Add(this.rbSizeValue);
            this.panel5.Controls.Add(this.rbSizeCat);
            this.panel5.Controls.Add(this.lbSize2);
            this.panel5.Controls.Add(this.lbSize1);
            this.panel5.Name = "panel5";
            // 
            // btnSetSize
            // 
            resources.ApplyResources(this.btnSetSize, "btnSetSize");
            this.btnSetSize.ImageList = this.imageList1;
            this.btnSetSize.Name = "btnSetSize";
            this.btnSetSize.UseVisualStyleBackColor = true;
            // 
            // tbSize
            // 
            resources.ApplyResources(this.tbSize, "tbSize");
            this.tbSize.Name = "tbSize";
            // 
            // rbSizeValue
            // 
            resources.ApplyResources(this.rbSizeValue, "rbSizeValue");
            this.rbSizeValue.Checked = true;
            this.rbSizeValue.Name = "rbSizeValue";
            this.rbSizeValue.TabStop = true;
            this.rbSizeValue.UseVisualStyleBackColor = true;
            // 
            // rbSizeCat
            // 
            resources.ApplyResources(this.rbSizeCat, "rbSizeCat");
            this.rbSizeCat.Name = "rbSizeCat";
            this.rbSizeCat.UseVisualStyleBackColor = true;
            // 
            // lbSize2
            // 
            resources.ApplyResources(this.lbSize2, "lbSize2");
            this.lbSize2.Name = "lbSize2";
            // 
            // lbSize1
            // 
            resources.ApplyResources(this.lbSize1, "lbSize1");
            this.lbSize1.Name = "lbSize1";
            // 
            // _toolbar
            // 
            this._toolbar.BackColor = System.Drawing.Color.White;
            this._toolbar.ButtonTooltip_Settings = SymeLor.GeoMarketing.Gui.ToolbarCustomizerStrings.ImportToolsWizard_ImportingSubtitle;
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = false;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = false;
            this._toolbar.ButtonVisible_RangeBounds = false;
            this._toolbar.ButtonVisible_RangeCount = false;
            this._toolbar.ButtonVisible_Settings = false;
            this._toolbar.ButtonVisible_ShowDataDistribution = false;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = true;
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.Name = "_toolbar";
            // 
            // Symbol3DPortfolioDataControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.pnlSymbolSize);
            this.Controls.Add(this.pnlSymbolColor);
            this.Controls.Add(this.pnlSymbolType);
            this.MinimumSize = new System.Drawing.Size(295, 290);
            this.Name = "Symbol3DPortfolioDataControl";
            this.pnlSymbolType.ResumeLayout(false);
            this.pnlSymbolType.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.pnlSymbolColor.ResumeLayout(false);
            this.pnlSymbolColor.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.pnlSymbolSize.ResumeLayout(false);
            this.pnlSymbolSize.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.ResumeLayout(false);

		}
		
		#endregion // Init Control components
		
        #region Member variables
		
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Panel pnlSymbolType;
        internal System.Windows.Forms.ComboBox comboBox1;
        internal System.Windows.Forms.Panel panel4;
        internal System.Windows.Forms.Button btnSetSymbol;
        internal System.Windows.Forms.RadioButton rbSymbolValue;
        internal System.Windows.Forms.RadioButton rbSymbolCat;
        internal System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.Label label1;
        internal System.Windows.Forms.Panel pnlSymbolColor;
        internal System.Windows.Forms.ComboBox comboBox2;
        internal System.Windows.Forms.Label label2;
        internal System.Windows.Forms.Panel panel2;
        internal System.Windows.Forms.Button btnSetColor;
        internal System.Windows.Forms.RadioButton rbColorValue;
        internal System.Windows.Forms.RadioButton rbColorCat;
        internal System.Windows.Forms.Panel panel3;
        internal System.Windows.Forms.Panel pnlSymbolSize;
        internal System.Windows.Forms.ComboBox comboBox3;
        internal System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Panel panel5;
        internal System.Windows.Forms.Button btnSetSize;
        internal System.Windows.Forms.TextBox tbSize;
        internal System.Windows.Forms.RadioButton rbSizeValue;
        internal System.Windows.Forms.RadioButton rbSizeCat;
        internal System.Windows.Forms.Label lbSize2;
        internal System.Windows.Forms.Label lbSize1;
		
		private PresentationToolbar _toolbar;
        private ImageList imageList1;
		
		#endregion // Member variables
    }
}
