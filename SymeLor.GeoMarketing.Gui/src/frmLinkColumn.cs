/*
 * Runs a modal dialog in which the user links a column of the target layer to a source layer by
 * picking the source layer, one of its columns, an aggregation mode and a filter formula that can
 * be built in a selection dialog. The mode list is rebuilt from one of three arrays, chosen by
 * whether the column kind is string and whether the source layer lists any columns.
 * CalculationMode reads the chosen index back through that same array. Source layers not open
 * locally are loaded for each read of their columns and closed again. Closing with OK checks the
 * link for a circular reference or a bad formula and keeps the dialog open on either.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmLinkColumn : DefaultModalFormBase
	{
		/// <summary>
		/// Column being edited; when null the dialog starts with the first mode selected and skips
		/// the circularity check on OK.
		/// </summary>
		private Column _Column;
		private bool _ShowStringColumns;
		private Layer _Layer;
        /// <summary>
        /// Picks the string or numeric mode list; starts as the constructor flag but follows the
        /// type of the selected column afterwards.
        /// </summary>
        private bool _IsStringType = true;
		/// <summary>
		/// Length of the last selected source column, or -1 until one is selected.
		/// </summary>
		private int _SourceColumnLength = -1;
		/// <summary>
		/// Column type the mode list was last built for; for non-string columns it holds the exact
		/// type, so comparisons with StringType only separate string from non-string.
		/// </summary>
		private LayerColumnType _OldLayerColumnType = LayerColumnType.StringType;

		private IContainer components = null;
		private Button btnCancel;
		private Button btnOk;
		private ComboBox cbCalc;
		private Label label3;
		private ComboBox cbLayers;
		private ComboBox cbColumns;
		private Label label1;
		private Label label2;
		private Label lbFormula;
		private TextBox textBox1;
		private Button button1;

		/// <summary>
		/// Used when the source layer lists no columns, since PivotCount needs no source column.
		/// </summary>
		private ColumnCalculationMode[] _NumericModesNoColumn = new ColumnCalculationMode[] {
			ColumnCalculationMode.PivotCount,
		};

		/// <summary>
		/// cbCalc shows these entries in this order, and CalculationMode turns its index back into
		/// a mode through the same array, so order and contents must stay in step with
		/// FillWithNumericModes.
		/// </summary>
		private ColumnCalculationMode[] _NumericModes = new ColumnCalculationMode[] {
			ColumnCalculationMode.LinkSum,
			ColumnCalculationMode.FirstValue,
            ColumnCalculationMode.LinkMaximum,
            ColumnCalculationMode.LinkMinimum,
            ColumnCalculationMode.LinkAverage,
			ColumnCalculationMode.PivotCount,
		};

		private ColumnCalculationMode[] _StringModes = new ColumnCalculationMode[] {
            ColumnCalculationMode.FirstValue,
		};

		public int SourceColumnLength
		{
			get { return _SourceColumnLength; }
		}

		/// <summary>
		/// Example: with the numeric kind and columns listed, index 2 gives LinkMaximum; with no
		/// columns listed, index 0 gives PivotCount. No selection gives None.
		/// </summary>
		public ColumnCalculationMode CalculationMode
		{
			get
			{
				if (cbCalc.SelectedIndex >= 0)
				{
					if (_IsStringType)
						return _StringModes[cbCalc.SelectedIndex];
					else {
                        if (cbColumns.Items.Count == 0)
				            return _NumericModesNoColumn[cbCalc.SelectedIndex];
                        else
				            return _NumericModes[cbCalc.SelectedIndex];
				    }
				}

				return ColumnCalculationMode.None;
			}
		}

		public string CountSelection
		{
			get { return textBox1.Text; }
		}

        /// <summary>
        /// Last settings returned by the selection dialog; button1_Click reuses them only while
        /// they belong to the layer currently selected.
        /// </summary>
        private SelectionSettings _OldSettings = new SelectionSettings();

		public Layer SourceLayer
		{
			get { return (Layer)cbLayers.SelectedItem; }
		}

		/// <summary>
		/// With no column selected it returns the sentinel key, the same value Initialize treats as
		/// no source column on the edited column.
		/// </summary>
		public string SourceColumnKey
		{
			get
			{
                if (cbColumns.SelectedItem != null)
				    return ((ColumnWrapper)cbColumns.SelectedItem).ColumnKey; 
                else
				    return "-2147483648"; 
			}
		}

		/// <summary>
		/// Order matters: the mode list is filled before FillDialog, whose selection of the first
		/// layer fires cbLayers_SelectedIndexChanged to load that layer's columns and rebuild the
		/// modes, and Initialize runs last to restore the edited column's layer, column, mode and
		/// formula over those defaults.
		/// </summary>
		public frmLinkColumn(Column column, Layer layer, bool showStingColumns) : base()
		{
			InitializeComponent();
			InitStrings();

			_ShowStringColumns = showStingColumns;
            _Column = column;
			_Layer = layer;
            _IsStringType = showStingColumns;

            if (_ShowStringColumns)
            {
                _OldLayerColumnType = LayerColumnType.StringType;
				FillWithStringModes();
            }
			else
			{
				_OldLayerColumnType = LayerColumnType.NumericType;
				FillWithNumericModes();
			}

			FillDialog();
			Initialize();
		}

		public bool ShowStringColumns
		{
			get { return _ShowStringColumns; }
			// Rebuilds only on an actual change, and resets the mode kind to the new value,
			// discarding any kind picked up from a selected column.
			set
			{
				bool refresh = (_ShowStringColumns != value);

				_ShowStringColumns = value;

				if (refresh)
				{
                    _IsStringType = value;
					UpdateDialog();
				}
			}
		}

		/// <summary>
		/// Repeats the constructor's fill sequence for the current string setting.
		/// </summary>
		private void UpdateDialog()
		{
			if (_ShowStringColumns)
			{
                _OldLayerColumnType = LayerColumnType.StringType;
				FillWithStringModes();
			}
			else
			{
				_OldLayerColumnType = LayerColumnType.NumericType;
				FillWithNumericModes();
			}

			FillDialog();
			Initialize();
		}

		private void InitStrings()
		{
			base.HelpTopic = "Tabellendaten_verknuepfen.htm";
			btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// Restores the edited column's link into the controls; it returns early when the column
		/// has no source layer, leaving the defaults set by FillDialog.
		/// </summary>
		private void Initialize()
		{
            if (_Column == null)
            {
                cbCalc.SelectedIndex = 0;
                return;
            }


            if (_Column.LinkSourceLayer == null)
                return;

			// When this changes the selection it fires cbLayers_SelectedIndexChanged, so the
			// column search below runs over the new layer's columns.
			if (_Column.LinkSourceLayer != null && cbLayers.Items.Contains(_Column.LinkSourceLayer))
				cbLayers.SelectedItem = _Column.LinkSourceLayer;

            if (_Column.LinkSourceColumnKey != "-2147483648")
            {
                for (int i = 0; i < cbColumns.Items.Count; i++)
                {
                    ColumnWrapper wrapper = (ColumnWrapper)cbColumns.Items[i];
                    if (wrapper.ColumnKey == _Column.LinkSourceColumnKey)
                    {
                        cbColumns.SelectedIndex = i;
                        break;
                    }
                }
            }

            // The column selection above may have switched the mode kind, so the search uses the
            // list as it now stands; a saved mode not found in it leaves the first entry selected.
            if (_OldLayerColumnType == LayerColumnType.StringType)
            {
				for (int i = 0; i < _StringModes.Length; i++)
				{
					if (_Column.CalculationMode == _StringModes[i])
					{
						cbCalc.SelectedIndex = i;
						break;
					}
				}
			}
			else
			{
                // Picks the array by the same rule as FillWithNumericModes so indexes line up with
                // cbCalc.
                ColumnCalculationMode[] modes= _NumericModes;
                if (cbColumns.Items.Count == 0)
				    modes = _NumericModesNoColumn;
				for (int i = 0; i < modes.Length; i++)
				{
					if (_Column.CalculationMode == modes[i])
					{
						cbCalc.SelectedIndex = i;
						break;
					}
				}
			}

			if (_Column.LinkFilterFormula != null)
				textBox1.Text = _Column.LinkFilterFormula;
		}

		/// <summary>
		/// Selecting the first layer fires the layer handler that fills the columns; with no
		/// eligible layers the column list stays empty.
		/// </summary>
		private void FillDialog()
		{
			cbLayers.Items.Clear();
			cbLayers.Items.AddRange(GetDataLayers(_Layer));

			if (cbLayers.Items.Count > 0)
				cbLayers.SelectedIndex = 0;
		}

		/// <summary>
		/// Sets the formula label for the chosen mode and allows OK without a selected column only
		/// for PivotCount.
		/// </summary>
		private void cbCalc_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (CalculationMode == ColumnCalculationMode.None)
			{
				lbFormula.Text = GuiManager.StringTable.Get("LinkColumnFilterFormula");
				cbColumns.Enabled = false;
			}
			else if (CalculationMode != ColumnCalculationMode.PivotCount)
			{
				lbFormula.Text = GuiManager.StringTable.Get("LinkColumnCountFormula");
                cbColumns.Enabled = true;
			}
			else
			{
				lbFormula.Text = GuiManager.StringTable.Get("LinkColumnFilterFormula");
				cbColumns.Enabled = false;
			}

            if (cbColumns.SelectedItem == null && CalculationMode != ColumnCalculationMode.PivotCount)
                btnOk.Enabled = false;
            else
                btnOk.Enabled = true;

            // This overrides the Enabled values set above, so the column box ends up disabled only
            // for PivotCount.
            if (CalculationMode == ColumnCalculationMode.PivotCount)
            {
                cbColumns.Enabled = false;
            }
            else
            {
                cbColumns.Enabled = true;
            }
		}

		/// <summary>
		/// Returns the layers that may feed insertLayer: layers from background projects with a
		/// GUID whose metadata flag reads true in any letter case, then the current project's
		/// layers other than insertLayer. Each group is sorted on its own, so background layers
		/// come first.
		/// </summary>
		internal static Layer[] GetDataLayers(Layer insertLayer)
		{
            List<Layer> layers = new List<Layer>();

            foreach (BackgroundProject project in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
            {
                if (project.HasGuid)
                {
                    foreach (Layer layer in project.Layers)
                    {
                        if (layer.Metadata.ContainsKey("LayerProvidesBackgroundData") && 
                            layer.Metadata["LayerProvidesBackgroundData"].ToLower(CultureInfo.InvariantCulture).Equals("true") &&
                            MayAddLayer(layer, insertLayer))
                            {
                                layers.Add(layer);
                        }
                    }
                }

            }
            layers.Sort(new LayerComparer());

            List<Layer> userLayers = new List<Layer>();
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer != insertLayer)
                {
                    if (MayAddLayer(layer, insertLayer))
                    {
                        userLayers.Add(layer);
                    }
                }
            }
            userLayers.Sort(new LayerComparer());

            layers.AddRange(userLayers);

			return layers.ToArray();
		}

        /// <summary>
        /// CTAS targets take only polygon sources; a Point target, like every type not listed, gets
        /// none.
        /// </summary>
        private static bool MayAddLayer(Layer layer, Layer insertLayer)
        {
			// Polygon layers accept polygon or point sources, point layers only polygon sources; every other
			// target type gets no sources.
			switch (insertLayer.Type)
			{
				case LayerType.Blank:
				case LayerType.Heatmap:
					return false;

				case LayerType.Polygon:
					if (layer.Type == LayerType.Polygon || layer.Type == LayerType.Point)
						return true;
					else
						return false;

				case LayerType.CTAS:
					if (layer.Type == LayerType.Polygon)
						return true;
					else
						return false;
			}
            return false;
        }

		/// <summary>
		/// Lists the chosen layer's columns, numeric ones always and string ones only when string
		/// columns are shown, loading the layer just for this read. Selecting the first column
		/// fires cbColumns_SelectedIndexChanged, which may switch the mode kind.
		/// </summary>
		private void cbLayers_SelectedIndexChanged(object sender, EventArgs e)
		{
            cbColumns.Items.Clear();

			Layer layer = (Layer)cbLayers.SelectedItem;
            bool mustClose = false;
            if (!layer.IsLocalOpen)
            {
                mustClose = true;
                layer.Project.LoadResource(layer);
            }

			for (int i = 0; i < layer.Columns.Count; i++)
                if (layer.Columns[i].Type != LayerColumnType.StringType || _ShowStringColumns)
					cbColumns.Items.Add(new ColumnWrapper(layer.Columns[i]));

			if (cbColumns.Items.Count > 0)
            {
				cbColumns.SelectedIndex = 0;
                btnOk.Enabled = true;
            }
			else if (CalculationMode != ColumnCalculationMode.PivotCount)
				btnOk.Enabled = false;

            if (mustClose)
                layer.Project.CloseResource(layer);
            
            // Modes are rebuilt after the columns because the numeric list depends on whether any
            // column was found; this also resets the mode to the first entry.
            if (_IsStringType)
				FillWithStringModes();
			else
				FillWithNumericModes();
		}

		/// <summary>
		/// Opens the selection dialog on the chosen layer to edit the filter formula. The layer
		/// stays loaded while that dialog is open, and the finally block closes it and disposes the
		/// dialog even if an exception occurs.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
            Layer layer = (Layer)cbLayers.SelectedItem;

            bool mustClose = false;
            frmSelection selectionForm = null;
            try
            {
                if (!layer.IsLocalOpen)
                {
                    layer.Project.LoadResource(layer);
                    mustClose = true;
                }

                selectionForm = new frmSelection((Layer)cbLayers.SelectedItem);

                selectionForm.SetSelectionPropertiesInvisible();
                // Without earlier settings the dialog starts from the current filter text with one
                // empty condition; afterwards the user's last settings for the same layer are reused.
                if (_OldSettings.LayerKey == null || !object.Equals(_OldSettings.LayerKey, ((Layer)cbLayers.SelectedItem).Key))
                {
                    SelectionSettings settings = new SelectionSettings();
                    settings.AllConditions = true;
                    settings.ExtendedSelectionText = this.textBox1.Text;
                    settings.LayerKey = ((Layer)cbLayers.SelectedItem).Key;
                    settings.SelectObjects = false;

                    // A non-blank existing formula opens the dialog in its advanced view so the
                    // text is visible there.
                    if (settings.ExtendedSelectionText.Trim() == "")
                        settings.ShowAdvanced = false;
                    else
                        settings.ShowAdvanced = true;

                    settings.ShowInBrowserType = ShowSelectionInBrowserType.Nothing;

                    settings.Conditions = new ConditionWrapper[] { new ConditionWrapper() };
                    selectionForm.InitializeDialog(settings);
                }
                else
                {
                    selectionForm.InitializeDialog(_OldSettings);
                }

                // Only an OK result replaces the formula and remembers the settings for the next
                // call.
                if (selectionForm.ShowDialog(this) == DialogResult.OK)
                {
                    textBox1.Text = selectionForm.SelectionString;
                    _OldSettings = selectionForm.GetSelectionSettings();
                }
            }
            finally
            {
                if (mustClose)
                    layer.Project.CloseResource(layer);
                if (selectionForm != null)
                    selectionForm.Dispose();
            }
        }

		/// <summary>
		/// Records the column length, then rebuilds the mode list only on the first call or when
		/// the column switches between string and non-string. Example: with modes built for
		/// numeric, choosing a string column sets _IsStringType and leaves FirstValue as the only
		/// mode; moving from one numeric type to another keeps the list.
		/// </summary>
		private void cbColumns_SelectedIndexChanged(object sender, EventArgs e)
		{
            if (cbColumns.SelectedItem == null)
                return;

            ColumnWrapper newSelColumn = (ColumnWrapper)cbColumns.SelectedItem;
            _SourceColumnLength = newSelColumn.ColumnLength;

			if (_OldLayerColumnType == newSelColumn.ColumnType && !_ColTypeFirstTime)
				return;

			_ColTypeFirstTime = false;

			// Both kinds are non-string: keep the list and only make sure a mode is selected.
			if (_OldLayerColumnType != LayerColumnType.StringType && newSelColumn.ColumnType != LayerColumnType.StringType)
			{
				if (cbCalc.SelectedIndex < 0 && cbCalc.Items.Count > 0)
					cbCalc.SelectedIndex = 0;
				return;
			}

			if (newSelColumn.ColumnType == LayerColumnType.StringType)
			{
				_OldLayerColumnType = LayerColumnType.StringType;
                _IsStringType = true;
				FillWithStringModes();
			}
			else
			{
				_OldLayerColumnType = newSelColumn.ColumnType;
                _IsStringType = false;
				FillWithNumericModes();
			}

			if (cbCalc.SelectedIndex < 0 && cbCalc.Items.Count > 0)
				cbCalc.SelectedIndex = 0;
		}

		/// <summary>
		/// Forces the first column selection through the rebuild checks even if its type matches
		/// the initial kind.
		/// </summary>
		bool _ColTypeFirstTime = true;

		/// <summary>
		/// Refills cbCalc from the array CalculationMode will use and selects index 0, which fires
		/// cbCalc_SelectedIndexChanged; with no columns listed the only entry is PivotCount.
		/// </summary>
		private void FillWithNumericModes()
		{
			cbCalc.Items.Clear();

            ColumnCalculationMode[] modes = _NumericModes;
            if (cbColumns.Items.Count == 0)
                modes = _NumericModesNoColumn;

			foreach (ColumnCalculationMode mode in modes)
			{
				switch (mode)
				{
					case ColumnCalculationMode.None:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeNoAggregation"));
						break;
					case ColumnCalculationMode.FirstValue:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeFirstValue"));
						break;
					case ColumnCalculationMode.LinkAverage:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeAverage"));
						break;
					case ColumnCalculationMode.LinkMinimum:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeMinimum"));
						break;
					case ColumnCalculationMode.LinkMaximum:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeMaximum"));
						break;
					case ColumnCalculationMode.LinkSum:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeSum"));
						break;
					case ColumnCalculationMode.PivotCount:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModePivotCount"));
						break;
				}
			}

			cbCalc.SelectedIndex = 0;
		}

		private void FillWithStringModes()
		{
			cbCalc.Items.Clear();

			foreach (ColumnCalculationMode mode in _StringModes)
			{
				switch (mode)
				{
					case ColumnCalculationMode.FirstValue:
						cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModeFirstValue"));
						break;
				}
			}

			cbCalc.SelectedIndex = 0;
		}

		/// <summary>
		/// Runs only for OK. The relation between source and target is created if missing so the
		/// circularity test can use it, and a temporary one is deleted afterwards whether or not
		/// the close was cancelled. A circular reference or a ParseException from the formula shows
		/// a hint and cancels the close, keeping the dialog open.
		/// </summary>
		private void frmLinkColumn_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult == DialogResult.OK)
			{
				Relation rel = GuiComponentAccessor.Instance.RegioApplication.Project.GetOrCreateRelation(this.SourceLayer, _Layer);

                // wasOpen is set when the layer had to be loaded here, and then it is closed again
                // below.
                bool wasOpen = false;
                if (!SourceLayer.IsLocalOpen)
                {
                    SourceLayer.Project.LoadResource(SourceLayer);
                    wasOpen = true;
                }

                try
                {
                    bool circularity = false;
                    if (_Column != null)
                    {
                        circularity = _Column.LinkCreatesCircularReference(rel, SourceLayer.Columns[SourceColumnKey], CountSelection);
                    }

                    if (circularity)
                    {
                        GuiMessages.ShowHint(GuiManager.StringTable.Get("CircularReferenceExpected"));
                        e.Cancel = true;
                    }
                }
                catch (ParseException)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PivotFormulaInvalid"));
                    e.Cancel = true;
                }

                if (rel.IsTemporary)
					rel.Project.DeleteRelation(rel);

                if (wasOpen)
                    SourceLayer.Project.CloseResource(SourceLayer);
			}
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
		/// Builds the controls from resources and wires the handlers; btnOk carries
		/// DialogResult.OK, which is what frmLinkColumn_FormClosing tests before validating.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(frmLinkColumn));
			this.btnCancel = new Button();
			this.btnOk = new Button();
			this.cbCalc = new ComboBox();
			this.label3 = new Label();
			this.cbLayers = new ComboBox();
			this.cbColumns = new ComboBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.lbFormula = new Label();
			this.textBox1 = new TextBox();
			this.button1 = new Button();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Name = "btnOk";
			// 
			// cbCalc
			// 
			this.cbCalc.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbCalc.FormattingEnabled = true;
			resources.ApplyResources(this.cbCalc, "cbCalc");
			this.cbCalc.Name = "cbCalc";
			this.cbCalc.SelectedIndexChanged += new EventHandler(this.cbCalc_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbLayers
			// 
			this.cbLayers.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbLayers.FormattingEnabled = true;
			resources.ApplyResources(this.cbLayers, "cbLayers");
			this.cbLayers.Name = "cbLayers";
			this.cbLayers.SelectedIndexChanged += new EventHandler(this.cbLayers_SelectedIndexChanged);
			// 
			// cbColumns
			// 
			this.cbColumns.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbColumns.FormattingEnabled = true;
			resources.ApplyResources(this.cbColumns, "cbColumns");
			this.cbColumns.Name = "cbColumns";
			this.cbColumns.SelectedIndexChanged += new EventHandler(this.cbColumns_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// lbFormula
			// 
			resources.ApplyResources(this.lbFormula, "lbFormula");
			this.lbFormula.Name = "lbFormula";
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			// 
			// frmLinkColumn
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.cbColumns);
			this.Controls.Add(this.cbLayers);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.cbCalc);
			this.Controls.Add(this.lbFormula);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Name = "frmLinkColumn";
			this.FormClosing += new FormClosingEventHandler(this.frmLinkColumn_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
