/*
 * Collects the destinations for a distance table, either the database locations or a point layer
 * of the project, plus optional column matching and a nearest-only flag, exposed through the
 * public properties. Each show reads the layer chosen on the step named Start and rebuilds the
 * start column list, while the point layer list is filled only on the first show. Target_Changed
 * keeps the controls' enabled states in line with the choices and refills the destination column
 * list when the layer changes. Validation cancels when a needed layer or column is missing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Distance table step for the destinations: the locations of the database or a point layer
    /// of the project; optionally only matched pairs (a start column value equal to a destination
    /// column value) and only the nearest destination of each start object are calculated.
    /// </summary>
    internal class ChooseDestination : BaseInteriorStep
    {
        private RadioButton rbDatabase;
        private RadioButton rbLayer;
        private ComboBox cbTargetLayer;
        private CheckBox ckbMatched;
        private Label lbSourceColumn;
        private ComboBox cbSourceColumn;
        private Label lbTargetColumn;
        private ComboBox cbTargetColumn;
        private CheckBox ckbNearest;
        /// <summary>
        /// Set after the first show, so the layer list and its selection survive later visits.
        /// </summary>
        private bool _Initialized;

        public ChooseDestination()
        {
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("DistanceTableChooseDestinationStepTitle");
            StepDescription = GuiManager.StringTable.Get("DistanceTableChooseDestinationStepDescription");
            rbDatabase.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_Database");
            rbLayer.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_Layer");
            ckbMatched.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_Matched");
            lbSourceColumn.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_SourceColumn");
            lbTargetColumn.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_TargetColumn");
            ckbNearest.Text = GuiManager.StringTable.Get("DistanceTableChooseDestination_Nearest");
        }

        /// <summary>The destination layer; null when the destinations come from the database.</summary>
        public Layer TargetLayer
        {
            get { return rbLayer.Checked ? cbTargetLayer.SelectedItem as Layer : null; }
        }

        public bool CalculateMatched
        {
            // Enabled is part of the test because Target_Changed disables the box when no
            // destination layer is chosen, so a box left checked while the database is chosen
            // gives false.
            get { return ckbMatched.Checked && ckbMatched.Enabled; }
        }

        public UnloadedColumn SourceMatchColumn
        {
            get { return cbSourceColumn.SelectedItem as UnloadedColumn; }
        }

        public UnloadedColumn TargetMatchColumn
        {
            get { return cbTargetColumn.SelectedItem as UnloadedColumn; }
        }

        public bool CalculateNearest
        {
            get { return ckbNearest.Checked; }
        }

        private void InitializeComponent()
        {
            this.rbDatabase = new RadioButton();
            this.rbLayer = new RadioButton();
            this.cbTargetLayer = new ComboBox();
            this.ckbMatched = new CheckBox();
            this.lbSourceColumn = new Label();
            this.cbSourceColumn = new ComboBox();
            this.lbTargetColumn = new Label();
            this.cbTargetColumn = new ComboBox();
            this.ckbNearest = new CheckBox();
            this.SuspendLayout();
            this.rbDatabase.Location = new Point(16, 72);
            this.rbDatabase.Size = new Size(400, 20);
            this.rbDatabase.Name = "rbDatabase";
            this.rbDatabase.CheckedChanged += new EventHandler(this.Target_Changed);
            this.rbLayer.Location = new Point(16, 98);
            this.rbLayer.Size = new Size(180, 20);
            this.rbLayer.Name = "rbLayer";
            this.rbLayer.Checked = true;
            this.rbLayer.CheckedChanged += new EventHandler(this.Target_Changed);
            this.cbTargetLayer.Location = new Point(200, 97);
            this.cbTargetLayer.Size = new Size(216, 21);
            this.cbTargetLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTargetLayer.Sorted = true;
            this.cbTargetLayer.Name = "cbTargetLayer";
            this.cbTargetLayer.SelectedIndexChanged += new EventHandler(this.Target_Changed);
            this.ckbMatched.Location = new Point(16, 134);
            this.ckbMatched.Size = new Size(400, 20);
            this.ckbMatched.Name = "ckbMatched";
            this.ckbMatched.CheckedChanged += new EventHandler(this.Target_Changed);
            this.lbSourceColumn.Location = new Point(32, 160);
            this.lbSourceColumn.Size = new Size(164, 20);
            this.cbSourceColumn.Location = new Point(200, 158);
            this.cbSourceColumn.Size = new Size(216, 21);
            this.cbSourceColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSourceColumn.Name = "cbSourceColumn";
            this.lbTargetColumn.Location = new Point(32, 186);
            this.lbTargetColumn.Size = new Size(164, 20);
            this.cbTargetColumn.Location = new Point(200, 184);
            this.cbTargetColumn.Size = new Size(216, 21);
            this.cbTargetColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTargetColumn.Name = "cbTargetColumn";
            this.ckbNearest.Location = new Point(16, 220);
            this.ckbNearest.Size = new Size(400, 20);
            this.ckbNearest.Name = "ckbNearest";
            this.BackColor = Color.White;
            this.Controls.AddRange(new Control[] { rbDatabase, rbLayer, cbTargetLayer, ckbMatched, lbSourceColumn, cbSourceColumn, lbTargetColumn, cbTargetColumn, ckbNearest });
            this.Name = "ChooseDestination";
            this.ShowStep += new ShowStepEventHandler(this.ChooseDestination_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ChooseDestination_ValidateStep);
            this.ResumeLayout(false);
        }

        private void ChooseDestination_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // The Start step must be a StartLayer with a layer selected; otherwise the cast or
                // the column read throws and the handler below reports it.
                Layer startLayer = ((StartLayer)Wizard.GetStep("Start")).SelectedStartLayer;
                if (!_Initialized)
                {
                    Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
                    for (int i = 0; i < project.Layers.Count; i++)
                    {
                        if (project.Layers[i].Type == LayerType.Point)
                            cbTargetLayer.Items.Add(project.Layers[i]);
                    }
                    if (cbTargetLayer.Items.Count > 0)
                        cbTargetLayer.SelectedIndex = 0;
                    _Initialized = true;
                }
                // The start layer may have changed since the step was last shown. A layer on no map
                // is open only while its columns are read, so the lists hold copies of them.
                cbSourceColumn.Items.Clear();
                cbSourceColumn.DisplayMember = "Name";
                foreach (UnloadedColumn c in startLayer.GetUnloadedColumns())
                    cbSourceColumn.Items.Add(c);
                if (cbSourceColumn.Items.Count > 0)
                    cbSourceColumn.SelectedIndex = 0;
                // Passing this as sender makes Target_Changed refill the destination columns as
                // well, matching them to the current layer and syncing the enabled states.
                Target_Changed(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>Matching needs a destination layer: its columns are offered for the match.</summary>
        private void Target_Changed(object sender, EventArgs e)
        {
            cbTargetLayer.Enabled = rbLayer.Checked;
            Layer target = TargetLayer;
            ckbMatched.Enabled = target != null;
            // Radio button and checkbox changes only update enabled states; the column list is
            // rebuilt only for a new layer or a show, which keeps a picked destination column.
            if (sender == cbTargetLayer || sender == this)
            {
                cbTargetColumn.Items.Clear();
                cbTargetColumn.DisplayMember = "Name";
                if (target != null)
                {
                    foreach (UnloadedColumn c in target.GetUnloadedColumns())
                        cbTargetColumn.Items.Add(c);
                    if (cbTargetColumn.Items.Count > 0)
                        cbTargetColumn.SelectedIndex = 0;
                }
            }
            // Both column boxes are usable only while matching is on and a destination layer is
            // chosen.
            cbSourceColumn.Enabled = cbTargetColumn.Enabled = CalculateMatched;
        }

        private void ChooseDestination_ValidateStep(object sender, CancelEventArgs e)
        {
            // Layer mode with no layer selected, as when the project has no point layer, shows a
            // hint and keeps the step open.
            if (rbLayer.Checked && TargetLayer == null)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableNoLocations"));
                e.Cancel = true;
            }
            else if (CalculateMatched && (SourceMatchColumn == null || TargetMatchColumn == null))
            {
                // Matching without both columns cancels without a message.
                e.Cancel = true;
            }
        }
    }
}
