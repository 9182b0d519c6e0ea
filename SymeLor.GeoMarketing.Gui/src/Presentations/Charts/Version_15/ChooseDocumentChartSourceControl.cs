/*
 * Lays out a layer radio button and list, and a map radio button with lists for maps and their map
 * layers; nothing here links them, so the owner enables, fills and reads them through the getters.
 * The layer choice starts checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    /// <summary>
    /// The source of a chart in a layout: a layer of the project, or a map layer of a map. The
    /// chart control fills the combo boxes, switches them on and off with the radio buttons and
    /// takes the selected item as the chart's data source.
    /// </summary>
    internal class ChooseDocumentChartSourceControl : UserControl
    {
        private RadioButton rbLayer;
        private RadioButton rbMap;
        private RefreshingComboBox cbLayer;
        /// <summary>
        /// Unlike the two RefreshingComboBox lists, this one is not Sorted, so maps keep the order
        /// in which they are added.
        /// </summary>
        private ComboBox cbMap;
        private Label lblMapLayer;
        private RefreshingComboBox cbMapLayer;

        public ChooseDocumentChartSourceControl()
        {
            InitializeComponent();
        }

        public RadioButton LayerRadioButton
        {
            get { return rbLayer; }
        }

        public RadioButton MapRadioButton
        {
            get { return rbMap; }
        }

        /// <summary>
        /// The layers of the project (Layer items).
        /// </summary>
        public RefreshingComboBox LayerComboBox
        {
            get { return cbLayer; }
        }

        /// <summary>
        /// The maps of the layout (Map items).
        /// </summary>
        public ComboBox MapComboBox
        {
            get { return cbMap; }
        }

        /// <summary>
        /// The map layers of the selected map (MapLayer items).
        /// </summary>
        public RefreshingComboBox MapLayerComboBox
        {
            get { return cbMapLayer; }
        }

        public Label MapLayerComboBoxLabel
        {
            get { return lblMapLayer; }
        }

        /// <summary>
        /// All three lists are DropDownList, so users can only pick an added item and never type
        /// one.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbLayer = new RadioButton();
            this.rbMap = new RadioButton();
            this.cbLayer = new RefreshingComboBox();
            this.cbMap = new ComboBox();
            this.lblMapLayer = new Label();
            this.cbMapLayer = new RefreshingComboBox();
            this.SuspendLayout();
            // 
            // rbLayer
            // 
            this.rbLayer.Checked = true;
            this.rbLayer.Location = new Point(3, 3);
            this.rbLayer.Name = "rbLayer";
            this.rbLayer.Size = new Size(80, 21);
            this.rbLayer.TabStop = true;
            this.rbLayer.Text = "Layer";
            // 
            // cbLayer
            // 
            this.cbLayer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbLayer.Location = new Point(89, 3);
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.Size = new Size(158, 21);
            this.cbLayer.Sorted = true;
            // 
            // rbMap
            // 
            this.rbMap.Location = new Point(3, 30);
            this.rbMap.Name = "rbMap";
            this.rbMap.Size = new Size(80, 21);
            this.rbMap.Text = "Map";
            // 
            // cbMap
            // 
            this.cbMap.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbMap.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMap.Location = new Point(89, 30);
            this.cbMap.Name = "cbMap";
            this.cbMap.Size = new Size(158, 21);
            // 
            // lblMapLayer
            // 
            this.lblMapLayer.Location = new Point(19, 60);
            this.lblMapLayer.Name = "lblMapLayer";
            this.lblMapLayer.Size = new Size(64, 21);
            this.lblMapLayer.Text = "Map layer";
            // 
            // cbMapLayer
            // 
            this.cbMapLayer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cbMapLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMapLayer.Location = new Point(89, 57);
            this.cbMapLayer.Name = "cbMapLayer";
            this.cbMapLayer.Size = new Size(158, 21);
            this.cbMapLayer.Sorted = true;
            // 
            // ChooseDocumentChartSourceControl
            // 
            this.Controls.Add(this.rbLayer);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.rbMap);
            this.Controls.Add(this.cbMap);
            this.Controls.Add(this.lblMapLayer);
            this.Controls.Add(this.cbMapLayer);
            this.Name = "ChooseDocumentChartSourceControl";
            this.Size = new Size(250, 84);
            this.ResumeLayout(false);
        }
    }
}
