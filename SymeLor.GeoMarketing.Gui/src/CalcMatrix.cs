/*
 * Builds a panel that writes one of four user-entered labels into a string result column, choosing
 * by whether an X column is at most an X median and a Y column at most a Y median. The layer
 * handler refills the two numeric column lists. The column handlers do nothing during construction
 * or while the panel is hidden. Otherwise they compute and cache column medians, show statistics
 * tooltips and copy the median into the matching text box unless SetValues preset it. Calculate
 * parses both medians in the application culture, writes them invariant into a nested if formula
 * and fills the result column in a layer transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Panel that labels each row with one of four texts by comparing an X and a Y column with a
    /// median value each.
    /// </summary>
    internal class CalcMatrix : CalcControlBase
    {
        /// <summary>
        /// Set by SetValues so the column handlers keep the given medians instead of overwriting
        /// them; cleared on the first VisibleChanged while visible.
        /// </summary>
        bool _Preset;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbFirstColumn;
        private System.Windows.Forms.ComboBox cmbSecondColumn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private ResultColumnControl resultColumnControl1;
        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbQuestionMarks;
        private System.Windows.Forms.TextBox tbPoorDogs;
        private System.Windows.Forms.TextBox tbCashCows;
        private System.Windows.Forms.TextBox tbStars;
        private System.Windows.Forms.TextBox tbYMedian;
        private System.Windows.Forms.TextBox tbXMedian;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Icon panels that carry the statistics tooltips for the X and Y columns.
        /// </summary>
        private System.Windows.Forms.Panel pnlColX;
        private System.Windows.Forms.Panel pnlColY;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Medians per column, cached because GetMedian is slow enough to need a wait cursor;
        /// entries live as long as the panel.
        /// </summary>
        Dictionary<Column, double> _Medians = new Dictionary<Column, double>();
        /// <summary>
        /// Keeps the column handlers from computing medians while the constructor fills the lists.
        /// </summary>
        private bool _Initializing = true;

        /// <summary>
        /// _Initializing stays true until the lists are filled, so selection changes fired by
        /// InitControls neither compute medians nor fill the median boxes; the first refresh comes
        /// from VisibleChanged.
        /// </summary>
        public CalcMatrix()
        {
            InitializeComponent();
            cmbDestLayer.SelectedIndexChanged += new System.EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
            if (ValidateProjectContent())
            {
                InitControls();
            }
            // Cleared even when ValidateProjectContent fails; later handler calls then find no
            // selection and return early.
            _Initializing = false;
        }

        /// <summary>
        /// Checks in order: initialization, both medians, the four labels, distinct X and Y
        /// columns, then the result-column control. The first failing field gets focus, and false
        /// is returned with no message except for the initialization case.
        /// </summary>
        public override bool ValidateInput()
        {
            if (InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }

            double input = 0;
            // Only checks that the text is numeric in the application culture setting; Calculate
            // parses it again with that culture, so the two must accept the same text.
            if (!double.TryParse(tbXMedian.Text, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture), out input))
            {
                tbXMedian.Focus();
                return false;
            }

            if (!double.TryParse(tbYMedian.Text, NumberStyles.Float | NumberStyles.AllowThousands, new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture), out input))
            {
                tbYMedian.Focus();
                return false;
            }

            // Whitespace-only labels count as empty, but Calculate uses the untrimmed text.
            if (tbCashCows.Text.Trim().Equals(string.Empty))
            {
                tbCashCows.Focus();
                return false;
            }

            if (tbPoorDogs.Text.Trim().Equals(string.Empty))
            {
                tbPoorDogs.Focus();
                return false;
            }

            if (tbStars.Text.Trim().Equals(string.Empty))
            {
                tbStars.Focus();
                return false;
            }

            if (tbQuestionMarks.Text.Trim().Equals(string.Empty))
            {
                tbQuestionMarks.Focus();
                return false;
            }

            // X and Y must be different columns, otherwise the four groups reduce to two.
            if (cmbFirstColumn.SelectedItem == cmbSecondColumn.SelectedItem)
            {
                cmbSecondColumn.Focus();
                return false;
            }

            return resultColumnControl1.ValidateInput();
        }

        /// <summary>
        /// Presets all inputs; medians are written in the application culture so that Calculate can
        /// parse them back.
        /// </summary>
        internal void SetValues(Layer destLayer, Column xColumn, Column yColumn, decimal medianX, decimal medianY)
        {
            // Raised before the selections change, so handlers fired by these assignments leave
            // the median boxes to the values written below.
            _Preset = true;
            cmbDestLayer.SelectedItem = destLayer;
            cmbFirstColumn.SelectedItem = xColumn;
            cmbSecondColumn.SelectedItem = yColumn;
            // Uses decimal's default format in the application culture, e.g. 1234.5 in a German
            // culture gives "1234,5" with no group separator.
            tbXMedian.Text = medianX.ToString(new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture));
            tbYMedian.Text = medianY.ToString(new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture));
        }

        internal override void Calculate()
        {
            Layer destLayer = cmbDestLayer.SelectedItem as Layer;
            Column firstColumn = cmbFirstColumn.SelectedItem as Column;
            Column secondColumn = cmbSecondColumn.SelectedItem as Column;
            
            // Labels are used untrimmed, both for the column width and inside the formula.
            string poorDogs = tbPoorDogs.Text;
            string stars = tbStars.Text;
            string questionMarks = tbQuestionMarks.Text;
            string cashCows = tbCashCows.Text;
            // A new result column is made just wide enough for the longest label, e.g. labels of
            // 4, 5, 9 and 8 characters give width 9.
            int colNameLength = poorDogs.Length;
            colNameLength = Math.Max(colNameLength, stars.Length);
            colNameLength = Math.Max(colNameLength, questionMarks.Length);
            colNameLength = Math.Max(colNameLength, cashCows.Length);

            // Parsed with the same culture as the TryParse in ValidateInput, so ValidateInput must
            // have passed first or Parse may throw.
            double medY = Double.Parse(tbYMedian.Text, new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture));
            double medX = Double.Parse(tbXMedian.Text, new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture));

            // Column codes come from each column's Index and are taken before the transaction
            // starts.
            string col1Code = Tools.ColumnIndexToCode(firstColumn.Index);
            string col2Code = Tools.ColumnIndexToCode(secondColumn.Index);

            // BeginChangeLayer is paired with EndChangeLayer in the finally block, so the layer is
            // ended on success and on failure.
            ProjectLayerProvider.BeginChangeLayer(destLayer);
            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                destLayer.StartTransaction("TA_InsertMatrix");

                // Prepare result column
                Column resultCol = null;
                // A new result column is String, matching the text labels the formula returns.
                if (resultColumnControl1.SelectedColumn == null)
                    resultCol = destLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.String, -1, colNameLength);
                else
                    resultCol = resultColumnControl1.SelectedColumn;

                // Calculate matrix
                string resultFormula = "if(" + col1Code + "<=" + medX.ToString(CultureInfo.InvariantCulture) + ", ";
                // Worked case: with medX 10 and medY 5, a row with X 8 and Y 7 takes the outer
                // true branch, then Y above 5 gives the questionMarks label; X 12 and Y 3 gives
                // cashCows. InvariantCulture puts a dot decimal separator in the formula whatever
                // the application culture.
                resultFormula += "if(" + col2Code + "<=" + medY.ToString(CultureInfo.InvariantCulture) + ", \"" + poorDogs + "\", \"" + questionMarks + "\"), ";
                resultFormula += "if(" + col2Code + "<=" + medY.ToString(CultureInfo.InvariantCulture) + ", \"" + cashCows + "\", \"" + stars + "\"))";
                resultCol.FillFromFormula(resultFormula);
                destLayer.CommitTransaction();
            }
            catch
            {
                // Rolls back and rethrows the original exception, leaving error reporting to the
                // caller.
                destLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                ProjectLayerProvider.EndChangeLayer(destLayer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns true at the first layer with a numeric column; otherwise shows the error label
        /// and returns false.
        /// </summary>
        private bool ValidateProjectContent()
        {
            foreach (Layer layer in SortedProjectLayers)
            {
                ProjectLayerProvider.Load(layer);

                if (layer.NumericColumnCount > 0)
                {
                    return true;
                }
            }

            ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
            return false;
        }

        private void InitControls()
        {
            // Only string columns may be chosen as an existing result column, since the formula
            // yields text.
            System.Collections.ObjectModel.Collection<LayerColumnType> allowedTypes = new System.Collections.ObjectModel.Collection<LayerColumnType>();
            allowedTypes.Add(LayerColumnType.String);
            resultColumnControl1.AllowedColumnTypes = allowedTypes;

            // Lists only layers with a numeric column and prefers the initialization layer when it
            // is among them, else selects the first.
            foreach (Layer layer in SortedProjectLayers)
            {
                ProjectLayerProvider.Load(layer);
                if (layer.NumericColumnCount > 0)
                {
                    cmbDestLayer.Items.Add(layer);
                }
            }

            Layer activeLayer = InitializationLayer;
            if (activeLayer != null && cmbDestLayer.Items.Contains(activeLayer))
            {
                cmbDestLayer.SelectedItem = activeLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                cmbDestLayer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Refills both column lists from the selected layer; each SelectedIndex assignment below
        /// reaches the column handlers, which return early during construction or while hidden.
        /// </summary>
        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
            resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewMatrixColumnName");

            ProjectLayerProvider.Load((Layer)cmbDestLayer.SelectedItem);
            cmbFirstColumn.Items.Clear();
            cmbSecondColumn.Items.Clear();
            foreach (Column c in ((Layer)cmbDestLayer.SelectedItem).Columns)
            {
                if (c.IsNumeric)
                {
                    cmbFirstColumn.Items.Add(c);
                    cmbSecondColumn.Items.Add(c);
                }
            }

            if (cmbFirstColumn.Items.Count > 0)
                cmbFirstColumn.SelectedIndex = 0;
            if (cmbSecondColumn.Items.Count > 1)
                cmbSecondColumn.SelectedIndex = 1;
            else if (cmbSecondColumn.Items.Count == 1)
                cmbSecondColumn.SelectedIndex = 0;
        }

        /// <summary>
        /// Refreshes the X tooltip for the selected column and, unless preset, the X median box.
        /// </summary>
        private void cmbFirstColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Initializing)
                return;

            // Skipped while hidden; VisibleChanged calls this handler again once the panel is
            // shown.
            if (Visible)
            {
                if (cmbFirstColumn.SelectedItem == null)
                    return;
                Column column = cmbFirstColumn.SelectedItem as Column;

                // The tooltip shows integer columns with no decimals, others with the column's own precision, e.g.
                // DecimalPlaces 2 gives "N2" and 1234.5 shows as 1,234.50 in an English culture.
                bool hasDecimals = column.Type != LayerColumnType.Integer;
                string format = "N0";
                if (hasDecimals)
                    format = "N" + column.DecimalPlaces;
                double med = 0;
                // A cached median is reused, so switching back to a column does not run GetMedian
                // again.
                if (_Medians.Keys.Contains(column))
                    med = _Medians[column];
                else
                {
                    // The previous cursor is saved and put back once GetMedian returns.
                    Cursor currentCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    med = column.GetMedian();
                    this.Cursor = currentCursor;
                    _Medians[column] = med;
                }
                CultureInfo ci = new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture);

                // Five tooltip lines: name, maximum, average, median and minimum, all in the
                // format chosen above.
                toolTip1.SetToolTip(pnlColX, column.Name + "\r\n" +
                    "Max: " + column.Maximum.ToString(format, ci) + "\r\n" +
                    "Ø: " + column.Average.ToString(format, ci) + "\r\n" +
                    "Med: " + med.ToString(format, ci) + "\r\n" +
                    "Min: " + column.Minimum.ToString(format, ci));

                // A preset median from SetValues is kept; otherwise the X median box follows the
                // selected column, unrounded as SetValues writes it, since Calculate splits at it.
                if (!_Preset)
                    tbXMedian.Text = med.ToString(ci);
            }
        }

        /// <summary>
        /// Counterpart of the X handler for the Y column, pnlColY and tbYMedian, sharing the same
        /// median cache; here the median box is set before the tooltip.
        /// </summary>
        private void cmbSecondColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_Initializing)
                return;

            if (Visible)
            {
                if (cmbSecondColumn.SelectedItem == null)
                    return;
                Column column = cmbSecondColumn.SelectedItem as Column;

                bool hasDecimals = column.Type != LayerColumnType.Integer;
                string format = "N0";
                if (hasDecimals)
                    format = "N" + column.DecimalPlaces;
                double med = 0;
                if (_Medians.Keys.Contains(column))
                    med = _Medians[column];
                else
                {
                    Cursor currentCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    med = column.GetMedian();
                    this.Cursor = currentCursor;
                    _Medians[column] = med;
                }
                CultureInfo ci = new CultureInfo(GuiComponentAccessor.Instance.RegioApplication.Settings.Culture);

                // Same rule as for X: a preset median is not overwritten.
                if (!_Preset)
                    tbYMedian.Text = med.ToString(ci);

                toolTip1.SetToolTip(pnlColY, column.Name + "\r\n" +
                    "Max: " + column.Maximum.ToString(format, ci) + "\r\n" +
                    "Ø: " + column.Average.ToString(format, ci) + "\r\n" +
                    "Med: " + med.ToString(format, ci) + "\r\n" +
                    "Min: " + column.Minimum.ToString(format, ci));
            }
        }

        /// <summary>
        /// Runs both column handlers each time the panel becomes visible, since they skip their
        /// work while hidden; during construction it returns at once.
        /// </summary>
        private void CalcMatrix_VisibleChanged(object sender, EventArgs e)
        {
            if (_Initializing)
                return;

            if (Visible)
            {
                // Lets the panel finish painting before the possibly slow median calculation in
                // the handlers below.
                Application.DoEvents();
                cmbFirstColumn_SelectedIndexChanged(sender, e);
                cmbSecondColumn_SelectedIndexChanged(sender, e);
            }

            // Cleared only after the refresh above, so the preset survives it and later column
            // changes update the medians again.
            if (_Preset && Visible)
                _Preset = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; each column list gets its own handler and VisibleChanged is wired here,
        /// while the layer handler is wired in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcMatrix));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbFirstColumn = new System.Windows.Forms.ComboBox();
            this.cmbSecondColumn = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.resultColumnControl1 = new ResultColumnControl();
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbQuestionMarks = new System.Windows.Forms.TextBox();
            this.tbPoorDogs = new System.Windows.Forms.TextBox();
            this.tbCashCows = new System.Windows.Forms.TextBox();
            this.tbStars = new System.Windows.Forms.TextBox();
            this.tbYMedian = new System.Windows.Forms.TextBox();
            this.tbXMedian = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlColX = new System.Windows.Forms.Panel();
            this.pnlColY = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbFirstColumn);
            this.groupBox1.Controls.Add(this.cmbSecondColumn);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cmbFirstColumn
            // 
            this.cmbFirstColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFirstColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbFirstColumn, "cmbFirstColumn");
            this.cmbFirstColumn.Name = "cmbFirstColumn";
            this.cmbFirstColumn.SelectedIndexChanged += new System.EventHandler(this.cmbFirstColumn_SelectedIndexChanged);
            // 
            // cmbSecondColumn
            // 
            this.cmbSecondColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSecondColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbSecondColumn, "cmbSecondColumn");
            this.cmbSecondColumn.Name = "cmbSecondColumn";
            this.cmbSecondColumn.SelectedIndexChanged += new System.EventHandler(this.cmbSecondColumn_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = "";
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // cmbDestLayer
            // 
            this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
            this.cmbDestLayer.Name = "cmbDestLayer";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbQuestionMarks
            // 
            resources.ApplyResources(this.tbQuestionMarks, "tbQuestionMarks");
            this.tbQuestionMarks.Name = "tbQuestionMarks";
            // 
            // tbPoorDogs
            // 
            resources.ApplyResources(this.tbPoorDogs, "tbPoorDogs");
            this.tbPoorDogs.Name = "tbPoorDogs";
            // 
            // tbCashCows
            // 
            resources.ApplyResources(this.tbCashCows, "tbCashCows");
            this.tbCashCows.Name = "tbCashCows";
            // 
            // tbStars
            // 
            resources.ApplyResources(this.tbStars, "tbStars");
            this.tbStars.Name = "tbStars";
            // 
            // tbYMedian
            // 
            resources.ApplyResources(this.tbYMedian, "tbYMedian");
            this.tbYMedian.Name = "tbYMedian";
            // 
            // tbXMedian
            // 
            resources.ApplyResources(this.tbXMedian, "tbXMedian");
            this.tbXMedian.Name = "tbXMedian";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // pnlColX
            // 
            this.pnlColX.BackgroundImage = IconResources.about_16;
            resources.ApplyResources(this.pnlColX, "pnlColX");
            this.pnlColX.Name = "pnlColX";
            // 
            // pnlColY
            // 
            this.pnlColY.BackgroundImage = IconResources.about_16;
            resources.ApplyResources(this.pnlColY, "pnlColY");
            this.pnlColY.Name = "pnlColY";
            // 
            // CalcMatrix
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlColY);
            this.Controls.Add(this.pnlColX);
            this.Controls.Add(this.tbXMedian);
            this.Controls.Add(this.tbYMedian);
            this.Controls.Add(this.tbCashCows);
            this.Controls.Add(this.tbStars);
            this.Controls.Add(this.tbPoorDogs);
            this.Controls.Add(this.tbQuestionMarks);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Name = "CalcMatrix";
            this.VisibleChanged += new System.EventHandler(this.CalcMatrix_VisibleChanged);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
