/*
 * Lists the table calculations and, beside the list, shows the input control of the chosen one. A
 * list position picks the control that CreateControl builds. Each control is created on its first
 * selection and cached in _Controls, so its inputs survive switching away and back.
 * InitializeWithSettings selects an entry by its fixed index and then fills that entry's control.
 * OK closes the dialog only when the current control has no initialization error and its input
 * validates; the caller then runs DoCalculation.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The table calculations: a list of the calculations and, beside it, the control of the
    /// chosen one. OK checks the control's input; the caller then runs DoCalculation.
    /// </summary>
    internal class frmCommonCalulations : DefaultModalFormBase
    {
        /// <summary>
        /// The positions in this list are the indices used by CreateControl and
        /// InitializeWithSettings (6 is Radial, 11 is distance to assigned location). Reordering or
        /// inserting an entry means changing those indices together.
        /// </summary>
        private static readonly string[] Names =
        {
            "ABC classification", "Difference", "Quotient", "Index", "Matrix", "Trend",
            "Radial", "Perimeter", "Area", "Distance to next location", "Time to next location",
            "Distance to assigned location", "Time to assigned location", "Distance from average",
            "Distance from average in percent", "Percent of maximum", "Percent of sum", "Per mille of sum"
        };

        /// <summary>
        /// One slot for each list entry; a slot stays null until its entry is first selected.
        /// </summary>
        private readonly CalcControlBase[] _Controls = new CalcControlBase[Names.Length];
        private ListBox lbCalculations;
        private Panel pnlControl;
        private Button btnOK;
        private Button btnCancel;

        public frmCommonCalulations()
        {
            InitializeComponent();
            lbCalculations.Items.AddRange(Names);
            // Setting index 0 raises SelectedIndexChanged, so the first control is created and
            // shown before the dialog opens.
            lbCalculations.SelectedIndex = 0;
        }

        /// <summary>
        /// Names the layer the calculations start from in the title.
        /// </summary>
        public void SetInitialLayer(Layer layer)
        {
            Text = "Calculations - " + layer.Name;
        }

        /// <summary>
        /// Opens the calculation a presentation asks for, filled with its parameters.
        /// </summary>
        public void InitializeWithSettings(CalculationSettings settings)
        {
            // Any other calculation type leaves the current selection and its control as they are.
            switch (settings.CalculationType)
            {
                case CalculationType.Radial:
                    // Setting the index runs the change handler, which creates the control; only
                    // after that is CurrentControl non-null and castable. Each parameter must be
                    // present under its key with the type it is cast to.
                    lbCalculations.SelectedIndex = 6;
                    ((CalcRadial)CurrentControl).SetValues(
                        (Layer)settings.Parameters["DestLayer"], (Layer)settings.Parameters["LocationLayer"],
                        (Column)settings.Parameters["ValueColumn"], null, null, (bool)settings.Parameters["Percent"]);
                    break;
                case CalculationType.DistanceToAssigned:
                    // Here the match columns are passed as strings, unlike the Column objects used
                    // for Radial.
                    lbCalculations.SelectedIndex = 11;
                    ((CalcDistanceToAssignedLocationControl)CurrentControl).SetValues(
                        (Layer)settings.Parameters["DestLayer"], (Layer)settings.Parameters["LocationLayer"],
                        (string)settings.Parameters["MatchColumn"], (string)settings.Parameters["LocationMatchColumn"]);
                    break;
            }
        }

        private CalcControlBase CurrentControl
        {
            // SelectedIndex is -1 when nothing is selected. Returning null then is what OK and
            // DoCalculation test for.
            get { return lbCalculations.SelectedIndex < 0 ? null : _Controls[lbCalculations.SelectedIndex]; }
        }

        private static CalcControlBase CreateControl(int index)
        {
            switch (index)
            {
                case 0: return new CalcABC();
                case 1: return new CalcDiffOrQuot(true);
                case 2: return new CalcDiffOrQuot(false);
                case 3: return new CalcIndex();
                case 4: return new CalcMatrix();
                case 5: return new CalcTrend();
                case 6: return new CalcRadial();
                case 7: return new CalcPerimeterAndAreaControl(false);
                case 8: return new CalcPerimeterAndAreaControl(true);
                case 9: return new CalcDistanceToNextLocationControl();
                case 10: return new CalcTimeToNextLocationControl();
                case 11: return new CalcDistanceToAssignedLocationControl();
                case 12: return new CalcTimeToAssignedLocationControl();
                case 13: return new CalcSpecials(SpecialCalculationMode.AbsAvgDist);
                case 14: return new CalcSpecials(SpecialCalculationMode.PercentAvgDist);
                case 15: return new CalcSpecials(SpecialCalculationMode.PercentMax);
                case 16: return new CalcSpecials(SpecialCalculationMode.PercentSum);
                // Index 17 (Per mille of sum) falls to the default, and so would any index beyond
                // the list.
                default: return new CalcSpecials(SpecialCalculationMode.PermilleSum);
            }
        }

        private void Handle_lbCalculations_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = lbCalculations.SelectedIndex;
            // The handler also runs when the selection is cleared; nothing is shown then.
            if (index < 0)
                return;
            if (_Controls[index] == null)
            {
                _Controls[index] = CreateControl(index);
                // Docking is set once, at creation, so the control fills the panel.
                _Controls[index].Dock = DockStyle.Fill;
            }
            // Only the chosen control stays in the panel. Removed controls remain in _Controls
            // together with their inputs.
            pnlControl.Controls.Clear();
            // shown by its Visible, as the Matrix fills its split values on VisibleChanged (adding it raised none)
            _Controls[index].Visible = false;
            pnlControl.Controls.Add(_Controls[index]);
            _Controls[index].Visible = true;
        }

        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            CalcControlBase control = CurrentControl;
            // ValidateInput is skipped for a control with an initialization error. Because this
            // button has no DialogResult of its own, the dialog stays open when a check fails.
            if (control != null && !control.InitializationError && control.ValidateInput())
                DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs the chosen calculation.
        /// </summary>
        public void DoCalculation()
        {
            // Runs the control that was still selected when the dialog closed; with no selection
            // it does nothing.
            if (CurrentControl != null)
                CurrentControl.DoCalculation();
        }

        /// <summary>
        /// Drops the layer lists the calculation controls share, so the next dialog reads them
        /// anew.
        /// </summary>
        public void Reset()
        {
            // A static call, so it affects the lists of every calculation control and not only the
            // controls of this dialog.
            CalcControlBase.Reset();
        }

        private void InitializeComponent()
        {
            this.lbCalculations = new ListBox();
            this.pnlControl = new Panel();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lbCalculations.Location = new System.Drawing.Point(12, 12);
            this.lbCalculations.Size = new System.Drawing.Size(180, 360);
            this.lbCalculations.IntegralHeight = false;
            this.lbCalculations.Name = "lbCalculations";
            this.lbCalculations.SelectedIndexChanged += new EventHandler(Handle_lbCalculations_SelectedIndexChanged);
            this.pnlControl.Location = new System.Drawing.Point(200, 12);
            this.pnlControl.Size = new System.Drawing.Size(460, 360);
            this.pnlControl.Name = "pnlControl";
            this.btnOK.Location = new System.Drawing.Point(504, 382);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_Calculate");
            this.btnOK.Click += new EventHandler(Handle_btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(585, 382);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(672, 417);
            this.Controls.Add(this.lbCalculations);
            this.Controls.Add(this.pnlControl);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmCommonCalulations";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Calculations";
            this.ResumeLayout(false);
        }
    }
}
