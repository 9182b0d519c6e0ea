/*
 * Lets the user pick a distance-decay function for a Huff analysis and edit its factor and lambda,
 * showing a live plot of attraction against distance. On show, the step fills the function list
 * once and loads the current HuffHandler values. Changes to the list or the two number boxes
 * redraw the curve and rebuild the formula text. Clicking the plot solves the chosen function for
 * a factor or lambda that passes through the clicked point. Going back or validating writes the
 * choice, parameters and formula text into the HuffHandler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.Huff;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal class ChooseFunction2 : BaseInteriorStep
    {

        #region Fields

        /// <summary>
        /// Shared with the rest of the wizard and must be set before the step is shown, because
        /// ShowStep and SetSettings read it without a null check.
        /// </summary>
        private HuffHandler _HuffHandler;

        /// <summary>
        /// Set by the panel's MouseEnter and MouseLeave handlers; DrawCurve only draws the red
        /// marker while this is true.
        /// </summary>
        private bool _mouseInsidePanel;
        /// <summary>
        /// Last cursor position inside the panel, updated on every MouseMove and read by DrawCurve
        /// when it next redraws.
        /// </summary>
        private Point _mousePanelPosition;

        #endregion Fields

        #region Constructor

        public ChooseFunction2()
        {
            // InitializeComponent assigns fixed step texts, so InitStrings must run after it to
            // replace them with the string-table versions.
            InitializeComponent();

            _mouseInsidePanel = false;
            _mousePanelPosition = new Point();

            this.InitStrings();
        }

        #endregion Constructor

        #region Methods

        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("Huff_ChooseFunction2_StepTitle");
            StepDescription = GuiManager.StringTable.Get("Huff_ChooseFunction2_StepDescription");
        }

        #endregion Methods

        #region Properties

        public HuffHandler HuffHandler
        {
            get { return _HuffHandler; }
            set { _HuffHandler = value; }
        }

        #endregion Properties

        #region Variable functions



        /// <summary>
        /// Converts the decimal box value to float; every curve, formula and solver call reads the
        /// factor through this.
        /// </summary>
        public float GetFactor()
        {
            return (float)nudFactor.Value;
        }

        /// <summary>
        /// The plot bitmap is sized to the panel, so it is rebuilt whenever the panel changes size.
        /// </summary>
        private void panel1_Resize(object sender, EventArgs e)
        {
            DrawCurve();

        }

        /// <summary>
        /// Setting Value fires nudFactor_ValueChanged, which already redraws and refreshes the
        /// formula when the value changes; the extra SetFormulaText call updates the text even when
        /// the value is unchanged.
        /// </summary>
        public void SetFactor(float value)
        {
            nudFactor.Value = (decimal)value;
            this.SetFormulaText();
        }

        public float GetLambda()
        {
            return (float)nudLambda.Value;
        }

        /// <summary>
        /// Same as SetFactor: the ValueChanged handler redraws, and the formula text is refreshed
        /// here as well.
        /// </summary>
        public void SetLambda(float value)
        {
            nudLambda.Value = (decimal)value;
            this.SetFormulaText();
        }

        /// <summary>
        /// Unboxes the selected list item, so reading it while nothing is selected throws; callers
        /// rely on the list having been filled and a selection made.
        /// </summary>
        public GeoMarketing.Shared.Huff.HuffFunctions Function
        {
            get { return ((FunctionWrapper)cbFormulaChoice.SelectedItem).Function; }
        }

        /// <summary>
        /// Pairs a function value with its display name; ToString returns the name so the combo box
        /// shows the localized text.
        /// </summary>
        internal struct FunctionWrapper
        {
            #region Public Fields
            public string Name;
            public HuffFunctions Function;
            #endregion Public Fields
            #region Public Methods
            public FunctionWrapper(HuffFunctions function, string functionName)
            {
                this.Name = functionName;
                this.Function = function;
            }
            public override string ToString()
            {
                return this.Name;
            }
            #endregion Public Methods
        }

        /// <summary>
        /// Solves y = 1 - factor * x^lambda for the factor, giving (1 - y) / x^lambda. Example:
        /// lambda 1, x 0.5, y 0.75 gives 0.25 / 0.5 = 0.5. At x = 0 the power is zero, so
        /// NegativeInfinity is returned and the click handler rejects it.
        /// </summary>
        private float SolvePowerFunctionEquation(double lambda, double x, double y)
        {
            try
            {
                double fixValue = Math.Pow(x, lambda);

                if (fixValue == 0)
                    return float.NegativeInfinity;

                return (float)((1f - y) / fixValue);
            }
            catch
            {
                return float.NegativeInfinity;
            }
        }

        /// <summary>
        /// Solves y = factor * exp(-lambda * x) for lambda as -ln(y / factor) / x. Example: factor
        /// 1, x 0.5, y = exp(-2) gives 4. Math.Log and the division return NaN or infinity rather
        /// than throwing, and the caller's range check rejects those.
        /// </summary>
        private float SolveExponentialFunctionEquation(double factor, double x, double y)
        {
            try
            {
                return (float)((-Math.Log(y / factor, Math.Exp(1)) / x));
            }
            catch
            {
                return float.NegativeInfinity;
            }
        }

        /// <summary>
        /// Same as the exponential solver but with x squared: lambda = -ln(y / factor) / x².
        /// Example: factor 1, x 0.5, y = exp(-1) gives 1 / 0.25 = 4.
        /// </summary>
        private float SolveSigmoidFunctionEquation(double factor, double x, double y)
        {
            try
            {
                return (float)((-Math.Log(y / factor, Math.Exp(1)) / (x * x)));
            }
            catch
            {
                return float.NegativeInfinity;
            }
        }

        /// <summary>
        /// Builds the text stored as FormulaText. Only the power, exponential and sigmoid forms
        /// include lambda. "N2" formats with two decimals and the current culture's separators.
        /// </summary>
        private void SetFormulaText()
        {
            switch (Function)
            {
                case HuffFunctions.Linear:
                    lFormula.Text = "f(d) = 1 -  " + GetFactor().ToString("N2") + " * d";
                    return;
                case HuffFunctions.Quadratic:
                    lFormula.Text = "f(d) = 1 - " + GetFactor().ToString("N2") + " * d^2";
                    return;
                case HuffFunctions.PowerFunction:
                    lFormula.Text = "f(d) = 1 - " + GetFactor().ToString("N2") + " * d^" + GetLambda().ToString("N2");
                    return;
                case HuffFunctions.ExponentialFunction:
                    lFormula.Text = "f(d) = " + GetFactor().ToString("N2") + " * exp(-" + GetLambda().ToString("N2") + "*d)";
                    return;
                case HuffFunctions.SigmoidFunction:
                    lFormula.Text = "f(d) = " + GetFactor().ToString("N2") + " * exp(-" + GetLambda().ToString("N2") + "*d^2)";
                    return;
            }
        }

        private void nudLambda_ValueChanged(object sender, EventArgs e)
        {


            DrawCurve();
            this.SetFormulaText();

        }

        /// <summary>
        /// The distance unit is minutes when a speed profile is set and the configured distance
        /// unit otherwise, labelling the axis from 0 to RoutingLimit.
        /// </summary>
        private void ChooseFunction2_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                string unit;

                if (_HuffHandler.SpeedProfile != null)
                    unit = GuiManager.StringTable.Get("Huff_MinuteAbbreviation");
                else
                    unit = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);

                lStartDistance.Text = "0 " + unit;
                lLimitDistance.Text = _HuffHandler.RoutingLimit + " " + unit;

                lStartDistance.Visible = true;
                lLimitDistance.Visible = true;

                // The list is filled only on the first show, so later shows keep the user's
                // selection and values.
                if (cbFormulaChoice.Items.Count == 0)
                {
                    cbFormulaChoice.Visible = true;
                    lFormulaChoice.Visible = true;
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;

                    cbFormulaChoice.Items.Clear();
                    cbFormulaChoice.ResetText();
                    cbFormulaChoice.SelectedIndex = -1;

                    cbFormulaChoice.Items.Add(new FunctionWrapper(HuffFunctions.Linear, GuiManager.StringTable.Get("Linear")));
                    cbFormulaChoice.Items.Add(new FunctionWrapper(HuffFunctions.Quadratic, GuiManager.StringTable.Get("Quadratic")));
                    cbFormulaChoice.Items.Add(new FunctionWrapper(HuffFunctions.PowerFunction, GuiManager.StringTable.Get("PowerFunction")));
                    cbFormulaChoice.Items.Add(new FunctionWrapper(HuffFunctions.ExponentialFunction, GuiManager.StringTable.Get("ExponentialFunction")));
                    cbFormulaChoice.Items.Add(new FunctionWrapper(HuffFunctions.SigmoidFunction, GuiManager.StringTable.Get("SigmoidFunction")));

                    // SelectedIndex is set before the number boxes because changing it fires
                    // cbFormulaChoice_SelectedIndexChanged, which resets factor and lambda to
                    // presets; the stored handler values are then written over those presets.
                    switch (_HuffHandler.HuffFunction)
                    {
                        case HuffFunctions.Linear:
                            cbFormulaChoice.SelectedIndex = 0;
                            nudFactor.Value = (decimal)_HuffHandler.ConstantFactor;
                            // Linear and quadratic have a fixed exponent, so lambda shows 1 or 2
                            // and is locked; SetSettings still writes that shown value back.
                            nudLambda.Value = (decimal)1;
                            nudLambda.Enabled = false;
                            break;
                        case HuffFunctions.Quadratic:
                            cbFormulaChoice.SelectedIndex = 1;
                            nudFactor.Value = (decimal)_HuffHandler.ConstantFactor;
                            nudLambda.Value = (decimal)2;
                            nudLambda.Enabled = false;
                            break;
                        case HuffFunctions.PowerFunction:
                            cbFormulaChoice.SelectedIndex = 2;
                            nudFactor.Value = (decimal)_HuffHandler.ConstantFactor;
                            nudLambda.Value = (decimal)_HuffHandler.Lambda;
                            break;
                        case HuffFunctions.ExponentialFunction:
                            cbFormulaChoice.SelectedIndex = 3;
                            nudFactor.Value = (decimal)_HuffHandler.ConstantFactor;
                            nudLambda.Value = (decimal)_HuffHandler.Lambda;
                            break;
                        case HuffFunctions.SigmoidFunction:
                            cbFormulaChoice.SelectedIndex = 4;
                            nudFactor.Value = (decimal)_HuffHandler.ConstantFactor;
                            nudLambda.Value = (decimal)_HuffHandler.Lambda;
                            break;
                        // Any other stored function falls back to linear with factor 1.
                        default:
                            cbFormulaChoice.SelectedIndex = 0;
                            nudFactor.Value = (decimal)1;
                            nudLambda.Value = (decimal)1;
                            nudLambda.Enabled = false;
                            break;
                    }
                }

            }
            catch (Exception exc)
            {
                GuiTools.HandleUnexpectedException(this, exc);

            }
        }

        /// <summary>
        /// Saves the current choice before going back but ignores any exception, so going back
        /// proceeds even if saving fails.
        /// </summary>
        protected override void OnBack()
        {
            try
            {
                SetSettings();
            }
            catch
            {
            }

            base.OnBack();
        }

        /// <summary>
        /// Requires a selected function and a set HuffHandler; the formula text is copied from the
        /// label, so SetFormulaText must have run for the current values.
        /// </summary>
        private void SetSettings()
        {
            _HuffHandler.HuffFunction = Function;
            _HuffHandler.Lambda = (float)nudLambda.Value;
            _HuffHandler.ConstantFactor = (float)nudFactor.Value;
            _HuffHandler.FormulaText = lFormula.Text;
        }

        /// <summary>
        /// Writes the settings when the wizard validates the step; e.Cancel is never set, so this
        /// step never blocks moving on.
        /// </summary>
        private void ChooseFunction2_ValidateStep(object sender, CancelEventArgs e)
        {
            this.SetSettings();

        }

        /// <summary>
        /// Renders the curve into a new panel-sized bitmap. Pixel column i stands for the
        /// normalized distance i / w, from 0 up to just under 1. Each value is clamped to [0, 1]
        /// and drawn upward from the bottom edge.
        /// </summary>
        private void DrawCurve()
        {
            int w = panel1.Width;
            int h = panel1.Height;
            var func = Function;

            Bitmap bmp = new Bitmap(panel1.Width, panel1.Height);

            Graphics graphics = Graphics.FromImage(bmp);

            graphics.Clear(Color.White);

            // One value per pixel column, so consecutive entries are joined by one-pixel line
            // segments.
            float[] values = new float[w];

            Pen p = new Pen(Color.Black, 1.5f);
            // Axes along the left and bottom edges, plus two short diagonal strokes at the
            // top-left and bottom-right corners.
            graphics.DrawLine(p, new Point(0, 0), new Point(0, h));
            graphics.DrawLine(p, new Point(0, h - 1), new Point(w, h - 1));
            graphics.DrawLine(p, new Point(0, 0), new Point(10, 10));
            graphics.DrawLine(p, new Point(w - 10, h - 10), new Point(w, h - 1));
            p.Dispose();

            p = new Pen(Color.Gray, 1f);
            // Nine gray grid lines each way at tenths of the panel, e.g. at y = 30, 60, ... 270
            // when h is 300.
            for (int i = 1; i < 10; i++)
            {
                int yy = i * h / 10;
                graphics.DrawLine(p, new Point(0, yy), new Point(w, yy));

                int xx = i * w / 10;
                graphics.DrawLine(p, new Point(xx, 0), new Point(xx, h));
            }
            p.Dispose();

            // NegativeInfinity never equals a column index, so no marker is drawn unless the
            // cursor is inside the panel; Point.IsEmpty is also true at (0, 0), so the top-left
            // pixel draws no marker.
            float mouseX = float.NegativeInfinity;


            if (_mouseInsidePanel && !_mousePanelPosition.IsEmpty )
            {
                mouseX = _mousePanelPosition.X;
            }

            switch (func)
            {
                case HuffFunctions.Linear:
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Example: factor 1, w 200, i 50 gives 1 - 0.25 = 0.75, so the point sits
                        // a quarter of the height below the top.
                        values[i] = Math.Min(1.0f, Math.Max(0.0f, 1 - GetFactor() * ((float)i / (float)w)));
                    }
                    break;
                case HuffFunctions.Quadratic:
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = Math.Min(1.0f, Math.Max(0.0f, 1 - GetFactor() * (float)Math.Pow((double)i / (double)w, 2.0)));
                    }
                    break;
                case HuffFunctions.PowerFunction:
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = Math.Min(1.0f, Math.Max(0.0f, 1 - GetFactor() * (float)Math.Pow((double)i / (double)w, GetLambda())));
                    }
                    break;
                case HuffFunctions.ExponentialFunction:

                    for (int i = 0; i < values.Length; i++)
                    {
                        // Exponential decay factor * exp(-lambda * d) with d = i / w; a factor
                        // above 1 is clipped to 1 near the origin.
                        values[i] = Math.Min(1.0f, Math.Max(0.0f, GetFactor() * (float)Math.Exp((double)-GetLambda() * i / w)));
                    }
                    break;
                case HuffFunctions.SigmoidFunction:
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Squared normalized distance, so the curve stays flat near zero before
                        // falling.
                        values[i] = Math.Min(1.0f, Math.Max(0.0f, GetFactor() * (float)Math.Exp((double)(-GetLambda() * ((double)i * (double)i) / ((double)w * (double)w)))));
                    }
                    break;
            }

            Pen curvePen = new Pen(Color.Blue, 2);
            for (int i = 0; i < values.Length - 1; i++)
            {
                // Converts a value to a pixel row as h - value * h, kept at least 2 pixels from
                // the top; the lower limit is h - 2 for the start point and h - 1 for the end
                // point.
                PointF p1 = new PointF(i, Math.Min(h - 2, Math.Max(2, h - values[i] * h)));
                PointF p2 = new PointF(i + 1, Math.Min(h - 1, Math.Max(2, h - values[i + 1] * h)));
                graphics.DrawLine(curvePen, p1, p2);

                // Marks the curve point in the column under the cursor with a small red circle at
                // that point's start.
                if (i == mouseX)
                {
                    using (Pen markerPen = new Pen(Color.Red, 4))
                        graphics.DrawEllipse(markerPen, new Rectangle(new Point((int)p1.X, (int)p1.Y), new Size(4, 4)));
                }

            }

            curvePen.Dispose();
            graphics.Dispose();

            // The old background image is disposed only after the new one is assigned, so the
            // panel never shows a disposed bitmap.
            Image oldImage = panel1.BackgroundImage;
            panel1.BackgroundImage = bmp;
            if (oldImage != null)
                oldImage.Dispose();
        }

        /// <summary>
        /// Maps the click to d = X / width and attraction y = 1 - Y / height, then solves for the
        /// one free parameter. Linear and quadratic use the power solver with exponents 1 and 2,
        /// and the power function uses the current lambda; all three solve for the factor.
        /// Exponential and sigmoid keep the factor and solve for lambda.
        /// </summary>
        private void panel1_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                float factor = float.NegativeInfinity;
                float lambda = float.NegativeInfinity;
                var func = Function;

                switch (func)
                {
                    case HuffFunctions.Linear:
                        factor = SolvePowerFunctionEquation(1.0, (double)e.X / (double)panel1.Width, (double)(1 - (double)e.Y / (double)panel1.Height));
                        break;
                    case HuffFunctions.Quadratic:
                        factor = SolvePowerFunctionEquation(2.0, (double)e.X / (double)panel1.Width, (double)(1 - (double)e.Y / (double)panel1.Height));
                        break;
                    case HuffFunctions.PowerFunction:
                        factor = SolvePowerFunctionEquation(GetLambda(), (double)e.X / (double)panel1.Width, (double)(1 - (double)e.Y / (double)panel1.Height));
                        break;
                    case HuffFunctions.ExponentialFunction:
                        lambda = SolveExponentialFunctionEquation(GetFactor(), (double)e.X / (double)panel1.Width, (double)(1 - (double)e.Y / (double)panel1.Height));
                        break;
                    case HuffFunctions.SigmoidFunction:
                        lambda = SolveSigmoidFunctionEquation(GetFactor(), (double)e.X / (double)panel1.Width, (double)(1 - (double)e.Y / (double)panel1.Height));
                        break;
                }

                // Only finite results within the box's Minimum and Maximum are applied, because
                // assigning a NumericUpDown value outside its range throws. NaN also fails these
                // comparisons and is skipped.
                if (!float.IsInfinity(factor) && factor >= (float)nudFactor.Minimum && factor <= (float)nudFactor.Maximum)
                    SetFactor(factor);

                if (!float.IsInfinity(lambda) && lambda >= (float)nudLambda.Minimum && lambda <= (float)nudLambda.Maximum)
                    SetLambda(lambda);
            }
            catch
            {
            }
        }

        private void panel1_MouseEnter(object sender, EventArgs e)
        {
            _mouseInsidePanel = true;
        }

        private void panel1_MouseLeave(object sender, EventArgs e)
        {
            _mouseInsidePanel = false;
        }

        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            _mousePanelPosition = e.Location;
        }

        /// <summary>
        /// Switching function resets the factor to 1 and sets a preset lambda: 1, 2, 3, 4 and 4 in
        /// list order. Lambda can be edited only for the power, exponential and sigmoid functions.
        /// </summary>
        private void cbFormulaChoice_SelectedIndexChanged(object sender, EventArgs e)
        {

            var func = Function;

            switch (func)
            {
                case SymeLor.GeoMarketing.Shared.Huff.HuffFunctions.Linear:
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    nudFactor.Value = (decimal)1;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;
                    nudLambda.Enabled = false;
                    nudLambda.Value = (decimal)1;
                    DrawCurve();
                    this.SetFormulaText();
                    break;
                case SymeLor.GeoMarketing.Shared.Huff.HuffFunctions.Quadratic:
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    nudFactor.Value = (decimal)1;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;
                    nudLambda.Enabled = false;
                    nudLambda.Value = (decimal)2;
                    DrawCurve();
                    this.SetFormulaText();
                    break;
                case SymeLor.GeoMarketing.Shared.Huff.HuffFunctions.PowerFunction:
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    nudFactor.Value = (decimal)1;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;
                    nudLambda.Enabled = true;
                    nudLambda.Value = (decimal)3;
                    DrawCurve();
                    this.SetFormulaText();
                    break;
                case SymeLor.GeoMarketing.Shared.Huff.HuffFunctions.ExponentialFunction:
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    nudFactor.Value = (decimal)1;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;
                    nudLambda.Enabled = true;
                    nudLambda.Value = (decimal)4;
                    DrawCurve();
                    this.SetFormulaText();
                    break;
                case SymeLor.GeoMarketing.Shared.Huff.HuffFunctions.SigmoidFunction:
                    lFactor.Visible = true;
                    nudFactor.Visible = true;
                    nudFactor.Value = (decimal)1;
                    lLambda.Visible = true;
                    nudLambda.Visible = true;
                    nudLambda.Enabled = true;
                    nudLambda.Value = (decimal)4;
                    DrawCurve();
                    this.SetFormulaText();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Every factor change, typed or set by a click, redraws the plot and rebuilds the formula
        /// text.
        /// </summary>
        private void nudFactor_ValueChanged(object sender, EventArgs e)
        {

            DrawCurve();
            this.SetFormulaText();
        }

        #endregion
        #region Component Designer Code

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

        /// <summary>
        /// Besides layout, this wires the handlers for the combo box, both number boxes, the
        /// panel's mouse events and the wizard's ShowStep and ValidateStep events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseFunction2));
            this.lFormulaChoice = new System.Windows.Forms.Label();
            this.cbFormulaChoice = new System.Windows.Forms.ComboBox();
            this.nudFactor = new System.Windows.Forms.NumericUpDown();
            this.nudLambda = new System.Windows.Forms.NumericUpDown();
            this.lFactor = new System.Windows.Forms.Label();
            this.lLambda = new System.Windows.Forms.Label();
            this.lFormula = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lAttraction = new System.Windows.Forms.Label();
            this.lDistance = new System.Windows.Forms.Label();
            this.lStartDistance = new System.Windows.Forms.Label();
            this.lLimitDistance = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.nudFactor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLambda)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.Description, "Description");
            // 
            // lFormulaChoice
            // 
            resources.ApplyResources(this.lFormulaChoice, "lFormulaChoice");
            this.lFormulaChoice.Name = "lFormulaChoice";
            // 
            // cbFormulaChoice
            // 
            resources.ApplyResources(this.cbFormulaChoice, "cbFormulaChoice");
            this.cbFormulaChoice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormulaChoice.FormattingEnabled = true;
            this.cbFormulaChoice.Name = "cbFormulaChoice";
            this.toolTip1.SetToolTip(this.cbFormulaChoice, resources.GetString("cbFormulaChoice.ToolTip"));
            this.cbFormulaChoice.SelectedIndexChanged += new System.EventHandler(this.cbFormulaChoice_SelectedIndexChanged);
            // 
            // nudFactor
            // 
            resources.ApplyResources(this.nudFactor, "nudFactor");
            this.nudFactor.DecimalPlaces = 2;
            this.nudFactor.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudFactor.Name = "nudFactor";
            this.toolTip1.SetToolTip(this.nudFactor, resources.GetString("nudFactor.ToolTip"));
            this.nudFactor.ValueChanged += new System.EventHandler(this.nudFactor_ValueChanged);
            // 
            // nudLambda
            // 
            resources.ApplyResources(this.nudLambda, "nudLambda");
            this.nudLambda.DecimalPlaces = 2;
            this.nudLambda.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudLambda.Name = "nudLambda";
            this.toolTip1.SetToolTip(this.nudLambda, resources.GetString("nudLambda.ToolTip"));
            this.nudLambda.ValueChanged += new System.EventHandler(this.nudLambda_ValueChanged);
            // 
            // lFactor
            // 
            resources.ApplyResources(this.lFactor, "lFactor");
            this.lFactor.Name = "lFactor";
            // 
            // lLambda
            // 
            resources.ApplyResources(this.lLambda, "lLambda");
            this.lLambda.Name = "lLambda";
            // 
            // lFormula
            // 
            resources.ApplyResources(this.lFormula, "lFormula");
            this.lFormula.Name = "lFormula";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Name = "panel1";
            this.toolTip1.SetToolTip(this.panel1, resources.GetString("panel1.ToolTip"));
            this.panel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseClick);
            this.panel1.MouseEnter += new System.EventHandler(this.panel1_MouseEnter);
            this.panel1.MouseLeave += new System.EventHandler(this.panel1_MouseLeave);
            this.panel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseMove);
            // 
            // lAttraction
            // 
            resources.ApplyResources(this.lAttraction, "lAttraction");
            this.lAttraction.Name = "lAttraction";
            // 
            // lDistance
            // 
            resources.ApplyResources(this.lDistance, "lDistance");
            this.lDistance.Name = "lDistance";
            // 
            // lStartDistance
            // 
            resources.ApplyResources(this.lStartDistance, "lStartDistance");
            this.lStartDistance.Name = "lStartDistance";
            // 
            // lLimitDistance
            // 
            resources.ApplyResources(this.lLimitDistance, "lLimitDistance");
            this.lLimitDistance.Name = "lLimitDistance";
            // 
            // ChooseFunction2
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cbFormulaChoice);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lAttraction);
            this.Controls.Add(this.nudFactor);
            this.Controls.Add(this.lLimitDistance);
            this.Controls.Add(this.lFormulaChoice);
            this.Controls.Add(this.lStartDistance);
            this.Controls.Add(this.nudLambda);
            this.Controls.Add(this.lFormula);
            this.Controls.Add(this.lDistance);
            this.Controls.Add(this.lFactor);
            this.Controls.Add(this.lLambda);
            this.Name = "ChooseFunction2";
            this.StepDescription = "Wählen Sie den Funktionstyp und dessen Parameter aus.";
            this.StepTitle = "Welche Funktion soll verwendet werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseFunction2_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseFunction2_ValidateStep);
            this.Controls.SetChildIndex(this.lLambda, 0);
            this.Controls.SetChildIndex(this.lFactor, 0);
            this.Controls.SetChildIndex(this.lDistance, 0);
            this.Controls.SetChildIndex(this.lFormula, 0);
            this.Controls.SetChildIndex(this.nudLambda, 0);
            this.Controls.SetChildIndex(this.lStartDistance, 0);
            this.Controls.SetChildIndex(this.lFormulaChoice, 0);
            this.Controls.SetChildIndex(this.lLimitDistance, 0);
            this.Controls.SetChildIndex(this.nudFactor, 0);
            this.Controls.SetChildIndex(this.lAttraction, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.cbFormulaChoice, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            ((System.ComponentModel.ISupportInitialize)(this.nudFactor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLambda)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Label lFormulaChoice;
        private ComboBox cbFormulaChoice;
        private NumericUpDown nudFactor;
        private NumericUpDown nudLambda;
        private Label lFactor;
        private Label lLambda;
        private Label lFormula;
        /// <summary>
        /// Drawing surface for the curve: DrawCurve assigns its bitmap as the background image, and
        /// its mouse events drive the marker and click solving.
        /// </summary>
        private Panel panel1;
        private Label lAttraction;
        private Label lDistance;
        private Label lStartDistance;
        private Label lLimitDistance;
        private ToolTip toolTip1;
    }
}
