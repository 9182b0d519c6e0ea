namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    partial class ChartTypeSelectorControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartTypeSelectorControl));
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.cmbGroup = new System.Windows.Forms.ComboBox();
            this.ilGroups = new System.Windows.Forms.ImageList(this.components);
            this.ilTypes = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // cmbType
            // 
            this.cmbType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.IntegralHeight = false;
            this.cmbType.ItemHeight = 20;
            this.cmbType.Location = new System.Drawing.Point(36, 28);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(230, 26);
            this.cmbType.TabIndex = 3;
            // 
            // cmbGroup
            // 
            this.cmbGroup.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbGroup.FormattingEnabled = true;
            this.cmbGroup.IntegralHeight = false;
            this.cmbGroup.ItemHeight = 20;
            this.cmbGroup.Location = new System.Drawing.Point(0, 0);
            this.cmbGroup.Name = "cmbGroup";
            this.cmbGroup.Size = new System.Drawing.Size(266, 26);
            this.cmbGroup.TabIndex = 2;
            // 
            // ilGroups
            // 
            this.ilGroups.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilGroups.ImageStream")));
            this.ilGroups.TransparentColor = System.Drawing.Color.Transparent;
            this.ilGroups.Images.SetKeyName(0, "Pie2D_16.png");
            this.ilGroups.Images.SetKeyName(1, "Ring2D_16.png");
            this.ilGroups.Images.SetKeyName(2, "Bars.png");
            this.ilGroups.Images.SetKeyName(3, "Segments.png");
            this.ilGroups.Images.SetKeyName(4, "Stacks.png");
            this.ilGroups.Images.SetKeyName(5, "Stars.png");
            this.ilGroups.Images.SetKeyName(6, "Counts.png");
            this.ilGroups.Images.SetKeyName(7, "Lines.png");
            this.ilGroups.Images.SetKeyName(8, "Other.png");
            // 
            // ilTypes
            // 
            this.ilTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTypes.ImageStream")));
            this.ilTypes.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTypes.Images.SetKeyName(0, "Pie2D_16.png");
            this.ilTypes.Images.SetKeyName(1, "PieStanding_16.png");
            this.ilTypes.Images.SetKeyName(2, "PieLying_16.png");
            this.ilTypes.Images.SetKeyName(3, "HalfPie2D_16.png");
            this.ilTypes.Images.SetKeyName(4, "HalfPieLying_16.png");
            this.ilTypes.Images.SetKeyName(5, "HalfPieStanding_16.png");
            this.ilTypes.Images.SetKeyName(6, "Ring2D_16.png");
            this.ilTypes.Images.SetKeyName(7, "RingLying_16.png");
            this.ilTypes.Images.SetKeyName(8, "RingStanding_16.png");
            this.ilTypes.Images.SetKeyName(9, "HalfRing2D_16.png");
            this.ilTypes.Images.SetKeyName(10, "HalfRingLying_16.png");
            this.ilTypes.Images.SetKeyName(11, "HalfRingStanding_16.png");
            this.ilTypes.Images.SetKeyName(12, "MirroredHalfPies2D_16.png");
            this.ilTypes.Images.SetKeyName(13, "MirroredHalfPiesLying_16.png");
            this.ilTypes.Images.SetKeyName(14, "MirroredHalfPiesStanding_16.png");
            this.ilTypes.Images.SetKeyName(15, "Bars2D_16.png");
            this.ilTypes.Images.SetKeyName(16, "BarsBox_16.png");
            this.ilTypes.Images.SetKeyName(17, "BarsCylinder_16.png");
            this.ilTypes.Images.SetKeyName(18, "BarsCone_16.png");
            this.ilTypes.Images.SetKeyName(19, "BarsConeFrustum_16.png");
            this.ilTypes.Images.SetKeyName(20, "BarsPyramid_16.png");
            this.ilTypes.Images.SetKeyName(21, "BarsPyramidFrustum_16.png");
            this.ilTypes.Images.SetKeyName(22, "Bars3D_16.png");
            this.ilTypes.Images.SetKeyName(23, "BarsSymbol_16.png");
            this.ilTypes.Images.SetKeyName(24, "HalfSegments2D_16.png");
            this.ilTypes.Images.SetKeyName(25, "HalfSegmentsLying_16.png");
            this.ilTypes.Images.SetKeyName(26, "HalfSegmentsStanding_16.png");
            this.ilTypes.Images.SetKeyName(27, "SegmentsLying_16.png");
            this.ilTypes.Images.SetKeyName(28, "SegmentsStanding_16.png");
            this.ilTypes.Images.SetKeyName(29, "Segments2D_16.png");
            this.ilTypes.Images.SetKeyName(30, "Stack2D_16.png");
            this.ilTypes.Images.SetKeyName(31, "StackBox_16.png");
            this.ilTypes.Images.SetKeyName(32, "StackCylinder_16.png");
            this.ilTypes.Images.SetKeyName(33, "StackCone_16.png");
            this.ilTypes.Images.SetKeyName(34, "StackConeFrustum_16.png");
            this.ilTypes.Images.SetKeyName(35, "StackPyramid_16.png");
            this.ilTypes.Images.SetKeyName(36, "StackPyramidFrustum_16.png");
            this.ilTypes.Images.SetKeyName(37, "Star_16.png");
            this.ilTypes.Images.SetKeyName(38, "StarAreas_16.png");
            this.ilTypes.Images.SetKeyName(39, "StarBars_16.png");
            this.ilTypes.Images.SetKeyName(40, "StarTies_16.png");
            this.ilTypes.Images.SetKeyName(41, "Count2D_16.png");
            this.ilTypes.Images.SetKeyName(42, "Count3D_16.png");
            this.ilTypes.Images.SetKeyName(43, "Count25D_16.png");
            this.ilTypes.Images.SetKeyName(44, "MultiCount_16.png");
            this.ilTypes.Images.SetKeyName(45, "MultiCount25D_16.png");
            this.ilTypes.Images.SetKeyName(46, "AreaConcentricCircles_16.png");
            this.ilTypes.Images.SetKeyName(47, "AreaPartitionedSquare_16.png");
            this.ilTypes.Images.SetKeyName(48, "AreaPartitionedTriangle_16.png");
            this.ilTypes.Images.SetKeyName(49, "AreaStripedTriangle_16.png");
            this.ilTypes.Images.SetKeyName(50, "Line_16.png");
            this.ilTypes.Images.SetKeyName(51, "LineWithArea_16.png");
            this.ilTypes.Images.SetKeyName(52, "Combined_16.png");
            this.ilTypes.Images.SetKeyName(53, "TriangleDiffusion2D_16.png");
            this.ilTypes.Images.SetKeyName(54, "TriangleDiffusion3D_16.png");
            this.ilTypes.Images.SetKeyName(55, "ScaledCube_16.png");
            this.ilTypes.Images.SetKeyName(56, "ScaledSphere_16.png");
            this.ilTypes.Images.SetKeyName(57, "ScaledSymbol_16.png");
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.Location = new System.Drawing.Point(0, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(30, 30);
            this.panel1.TabIndex = 4;
            // 
            // ChartTypeSelectorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.cmbGroup);
            this.Name = "ChartTypeSelectorControl";
            this.Size = new System.Drawing.Size(266, 58);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.ComboBox cmbGroup;
        private System.Windows.Forms.ImageList ilGroups;
        private System.Windows.Forms.ImageList ilTypes;
        private System.Windows.Forms.Panel panel1;
    }
}
