/*
 * Runs a modal dialog in which the user links a column of a target layer to data from another
 * layer, choosing an existing or new target column, a source layer, a source column, a calculation
 * mode and an optional filter formula. Initialize(targetLayer, selectedColumn) fills the lists,
 * and the selection-changed handlers then cascade: a target column sets the string or numeric
 * setting, a source layer refills the column list, and a source column may swap the mode list.
 * Source layers not open locally are loaded only while a step reads them. An OK close is validated
 * in FormClosing and cancelled on failure.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The caller reads the choices through the public properties after the dialog returns; the
    /// shown handlers only read the target column and change no link settings on it.
    /// </summary>
    internal class frmLinkColumnExtended : DefaultModalFormBase
    {
        #region - members -

        private IContainer components;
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
        private ComboBox cbTargetColumns;
        private Label label4;
        private TextBox tbNewColName;
        private Label label5;
        private Label label6;

        /// <summary>
        /// Layer whose columns are offered as targets; its type also decides, through GetDataLayers
        /// and MayAddLayer, which layers are offered as sources.
        /// </summary>
        private Layer _TargetLayer;
        /// <summary>
        /// Whether string source columns are listed in cbColumns; it is changed through
        /// ShowStringColumns, whose setter also refills the dialog.
        /// </summary>
        private bool _ShowStringColumns;
        /// <summary>
        /// Chooses which mode array CalculationMode indexes into; it starts true and is reset by
        /// Initialize, the ShowStringColumns setter and the source-column handler.
        /// </summary>
        private bool _IsStringType = true;

        /// <summary>
        /// Column type the current cbCalc list was built for: String means _StringModes, any other
        /// type means _NumericModes. cbColumns_SelectedIndexChanged compares it with a newly picked
        /// source column to decide whether cbCalc must be refilled.
        /// </summary>
        private LayerColumnType _OldLayerColumnType;
        /// <summary>
        /// Length of the selected source column, taken from its ColumnWrapper; stays -1 until a
        /// source column has been selected.
        /// </summary>
        private int _SourceColumnLength = -1;

        /// <summary>
        /// The order matters because cbCalc lists these in this order, so index 4 of a numeric list
        /// maps to LinkAverage.
        /// </summary>
        ColumnCalculationMode[] _NumericModes = new ColumnCalculationMode[]{ 
            ColumnCalculationMode.LinkSum, 
            ColumnCalculationMode.FirstValue, 
            ColumnCalculationMode.LinkMaximum, 
            ColumnCalculationMode.LinkMinimum,
            ColumnCalculationMode.LinkAverage, 
            ColumnCalculationMode.PivotCount };

        /// <summary>
        /// Both modes also appear in _NumericModes but at other indices: FirstValue is 0 here and 1
        /// there, PivotCount is 1 here and 5 there.
        /// </summary>
        ColumnCalculationMode[] _StringModes = new ColumnCalculationMode[]{ 
            ColumnCalculationMode.FirstValue,
            ColumnCalculationMode.PivotCount };

        /// <summary>
        /// Settings from the last accepted run of the selection editor; button1_Click reuses them
        /// only while they belong to the same source layer.
        /// </summary>
        SelectionSettings _OldSettings = new SelectionSettings();
        /// <summary>
        /// Makes the first source-column selection skip the same-type shortcut in
        /// cbColumns_SelectedIndexChanged, so the mode list is checked at least once.
        /// </summary>
        bool _ColTypeFirstTime = true;

        #endregion

        #region - standard methods -

        public frmLinkColumnExtended()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent because it sets texts on the buttons created there.
            this.InitStrings();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLinkColumnExtended));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.cbCalc = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbLayers = new System.Windows.Forms.ComboBox();
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbFormula = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.cbTargetColumns = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbNewColName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // cbCalc
            // 
            this.cbCalc.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCalc.FormattingEnabled = true;
            resources.ApplyResources(this.cbCalc, "cbCalc");
            this.cbCalc.Name = "cbCalc";
            this.cbCalc.SelectedIndexChanged += new System.EventHandler(this.cbCalc_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbLayers
            // 
            this.cbLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayers.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayers, "cbLayers");
            this.cbLayers.Name = "cbLayers";
            this.cbLayers.SelectedIndexChanged += new System.EventHandler(this.cbLayers_SelectedIndexChanged);
            // 
            // cbColumns
            // 
            this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbColumns, "cbColumns");
            this.cbColumns.FormattingEnabled = true;
            this.cbColumns.Name = "cbColumns";
            this.cbColumns.SelectedIndexChanged += new System.EventHandler(this.cbColumns_SelectedIndexChanged);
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
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cbTargetColumns
            // 
            this.cbTargetColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTargetColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cbTargetColumns, "cbTargetColumns");
            this.cbTargetColumns.Name = "cbTargetColumns";
            this.cbTargetColumns.SelectedIndexChanged += new System.EventHandler(this.cbTargetColumns_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tbNewColName
            // 
            resources.ApplyResources(this.tbNewColName, "tbNewColName");
            this.tbNewColName.Name = "tbNewColName";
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
            // frmLinkColumnExtended
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cbTargetColumns);
            this.Controls.Add(this.label4);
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
            this.Controls.Add(this.tbNewColName);
            this.Controls.Add(this.label5);
            this.Name = "frmLinkColumnExtended";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmLinkColumn_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region - public properties -

        /// <summary>
        /// True unless the first entry, the not-linked text that GetDataLayers puts at index 0, is
        /// selected; an empty list with index -1 also counts as linked.
        /// </summary>
        public bool IsLinked
        {
            get
            {
                return cbLayers.SelectedIndex != 0;
            }
        }

        /// <summary>
        /// Null when the add-a-new-column entry is selected, since that item is a string and not a
        /// Column.
        /// </summary>
        public Column TargetColumn
        {
            get
            {
                if (cbTargetColumns.SelectedItem is Column)
                    return (Column)cbTargetColumns.SelectedItem;
                else
                    return null;
            }
        }


        /// <summary>
        /// FormClosing checks this text for blank only when the add-a-new-column entry is selected.
        /// </summary>
        public string TargetColumnName
        {
            get { return tbNewColName.Text;}
        }

        public int SourceColumnLength
        {
            get { return _SourceColumnLength; }
        }

        /// <summary>
        /// cbCalc is always filled from _StringModes or _NumericModes, in array order, so
        /// SelectedIndex maps straight back into whichever array _IsStringType names. For example,
        /// index 1 is LinkFirstValue for numeric columns but LinkCount for string columns.
        /// _IsStringType must change together with each refill, or the index will map to the wrong
        /// mode.
        /// </summary>
        public ColumnCalculationMode CalculationMode
        {
            get
            {
                if (cbCalc.SelectedIndex >= 0)
                {
                    if (_IsStringType)
                        return _StringModes[cbCalc.SelectedIndex];

                    else
                        return _NumericModes[cbCalc.SelectedIndex];
                }
                // Also reached when cbCalc is empty, as it is right after a refill cleared it.
                return ColumnCalculationMode.NotSet;
            }
        }

        /// <summary>
        /// Filter formula typed in or set by the selection editor; FormClosing passes it to the
        /// circular-reference check, and a ParseException raised during that check cancels closing.
        /// </summary>
        public string CountSelection
        {
            get
            {
                return this.textBox1.Text;
            }
        }

        /// <summary>
        /// Any entry past index 0 is a Layer, because the not-linked text is the only string
        /// GetDataLayers adds.
        /// </summary>
        public Layer SourceLayer
        {
            get
            {
                if (cbLayers.SelectedIndex == 0)
                    return null;
                else
                    return (Layer)cbLayers.SelectedItem;
            }
        }

        /// <summary>
        /// With no selected source column this returns the same sentinel text that Initialize
        /// compares against to detect a link with no source column key.
        /// </summary>
        public string SourceColumnKey
        {
            get
            {
                if (cbColumns.SelectedItem != null)
                    return ((ColumnWrapper)cbColumns.SelectedItem).ColumnKey;
                
                return "-2147483648";
            }
        }

        public bool ShowStringColumns
        {
            get { return _ShowStringColumns; }

            set
            {
                // Only a real change refills the dialog, so assigning the same value keeps the
                // current layer, column and mode selections.
                bool change = (_ShowStringColumns != value);

                _ShowStringColumns = value;

                if (change)
                {
                    // _IsStringType follows the new value so CalculationMode indexes the array
                    // UpdateDialog is about to fill.
                    _IsStringType = value;

                    UpdateDialog();
                }
            }
        }

        #endregion

        #region - public methods -

        /// <summary>
        /// Rebuilds the mode list for the current string setting, resets the source to not linked
        /// through FillDialog, and then lets Initialize() restore the selected target column's
        /// saved link. FillDialog reads _TargetLayer, so it must already be set.
        /// </summary>
        void UpdateDialog()
        {
            if (_ShowStringColumns)
            {
                _OldLayerColumnType = LayerColumnType.String;
                this.FillWithStringModes();
            }
            else
            {
                _OldLayerColumnType = LayerColumnType.Double;
                this.FillWithNumericModes();
            }

            FillDialog();
            Initialize();
        }

        /// <summary>
        /// The mode list is chosen from the selected column's type, with a null column counted as
        /// numeric.
        /// </summary>
        public bool Initialize(Layer targetLayer, Column selectedColumn)
        {
            if (selectedColumn != null              && 
                selectedColumn.Type == LayerColumnType.String)
            {
                _OldLayerColumnType = LayerColumnType.String;
                _IsStringType = true;
                this.FillWithStringModes();
            }
            else
            {
                _OldLayerColumnType = LayerColumnType.Double;
                _IsStringType = false;
                this.FillWithNumericModes();
            }

            // Must be set before FillDialog, which passes it to GetDataLayers.
            _TargetLayer = targetLayer;
            FillDialog();

            // Index 0 is always the add-a-new-column text; the rest are the layer's columns except
            // id, owner and alternative owner columns.
            this.cbTargetColumns.Items.Clear();
            this.cbTargetColumns.Items.Add(GuiManager.StringTable.Get("AddANewColumn"));
            this.tbNewColName.Text = GuiManager.StringTable.Get("str_DefNewColumnTitle");

            foreach (Column col in _TargetLayer.Columns)
            {
                if (!col.IsIdColumn && !col.IsOwnerColumn && !col.IsAlternativeOwnerColumn)
                    this.cbTargetColumns.Items.Add(col);
            }

            if (cbTargetColumns.Items.Count > 0)
            {
                // Setting the selection fires cbTargetColumns_SelectedIndexChanged, which may
                // refill the whole dialog through ShowStringColumns; the Initialize() call below
                // then restores the selected column's saved link on top of that.
                if (selectedColumn != null && cbTargetColumns.Items.Contains(selectedColumn))
                    cbTargetColumns.SelectedItem = selectedColumn;
                else
                    cbTargetColumns.SelectedIndex = 0;

                this.Initialize();
                return true;
            }
            return false;
        }

        #endregion

        #region - non public methods -

        void InitStrings()
        {
            this.HelpTopic = "Tabellendaten_verknuepfen.htm";
            btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        /// <summary>
        /// Copies the link stored on the selected target column back into the controls. A column
        /// that is not linked in resets the source to the not-linked entry, and a source layer or
        /// mode that is not in the lists leaves that control unchanged.
        /// </summary>
        void Initialize()
        {
            if (cbTargetColumns.SelectedItem == null)
            {
                cbCalc.SelectedIndex = 0;
                return;
            }

            if (cbTargetColumns.SelectedItem is Column)
            {
                Column col = (Column)cbTargetColumns.SelectedItem;

                if (!col.IsLinkedIn)
                {
                    // Selecting index 0 fires cbLayers_SelectedIndexChanged, which clears
                    // cbColumns and disables the link controls.
                    cbLayers.SelectedIndex = 0;
                    return;
                }

                if (col.LinkSourceLayer == null)
                    return;

                // Selecting the layer fires cbLayers_SelectedIndexChanged, which refills
                // cbColumns; that has to happen before the column key is searched below.
                if (col.LinkSourceLayer != null && cbLayers.Items.Contains(col.LinkSourceLayer))
                    cbLayers.SelectedItem = col.LinkSourceLayer;
                
                if (col.LinkSourceColumnKey != "-2147483648")
                {
                    // Selecting the matching column may refill cbCalc through
                    // cbColumns_SelectedIndexChanged, so the mode is looked up only afterwards, in
                    // the array that _OldLayerColumnType names by then.
                    for (int i = 0; i < cbColumns.Items.Count; i++)
                    {
                        if (((ColumnWrapper)cbColumns.Items[i]).ColumnKey == col.LinkSourceColumnKey)
                        {
                            cbColumns.SelectedIndex = i;
                            break;
                        }
                    }
                }
                if (_OldLayerColumnType == LayerColumnType.String)
                {
                    for (int i = 0; i < _StringModes.Length; i++)
                    {
                        if (col.CalculationMode == _StringModes[i])
                        {
                            cbCalc.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < _NumericModes.Length; i++)
                    {
                        if (col.CalculationMode == _NumericModes[i])
                        {
                            cbCalc.SelectedIndex = i;
                            break;
                        }
                    }
                }
                // A null formula keeps whatever text the filter box already holds.
                if (col.LinkFilterFormula != null)
                    textBox1.Text = col.LinkFilterFormula;
            }
        }

        /// <summary>
        /// Clearing and refilling resets the source to the not-linked entry; setting index 0 fires
        /// cbLayers_SelectedIndexChanged, which disables the link controls.
        /// </summary>
        void FillDialog()
        {
            this.cbLayers.Items.Clear();
            this.cbLayers.Items.AddRange(frmLinkColumnExtended.GetDataLayers(_TargetLayer));
            if (this.cbLayers.Items.Count > 0)
                this.cbLayers.SelectedIndex = 0;
        }

        /// <summary>
        /// Relabels the formula box and sets the OK button and source column list for the chosen
        /// mode. Example: with a numeric list and index 5, PivotCount, the column list is disabled
        /// and OK stays enabled even with no source column.
        /// </summary>
        private void cbCalc_SelectedIndexChanged(object sender, EventArgs e)
        {
            // None occurs only while cbCalc has no selection.
            if (CalculationMode == ColumnCalculationMode.NotSet)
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

            // LinkCount counts records and needs no source column, so OK is allowed even without
            // one. Every other mode needs a source column.
            if (cbColumns.SelectedItem == null && CalculationMode != ColumnCalculationMode.PivotCount)
                btnOk.Enabled = false;
            else
                btnOk.Enabled = true;

            // This final assignment overrides the Enabled values set above, so only LinkCount
            // disables the source-column list.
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
        /// Builds the source-layer list: first the flagged layers of background projects that have
        /// a guid, then the project's own layers except the target, each group filtered by
        /// MayAddLayer. Index 0 of the result is the not-linked text, which IsLinked, SourceLayer
        /// and the handlers rely on.
        /// </summary>
        internal static object[] GetDataLayers(Layer insertLayer)
        {
            List<Layer> ret1 = new List<Layer>();

            BackgroundProject[] bgps = GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects;
            foreach (BackgroundProject bgp in bgps)
            {
                if (bgp.HasGuid)
                {
                    foreach (Layer layer in bgp.Layers)
                    {
                        // The flag is compared after lowering with the invariant culture, so
                        // "True" and "TRUE" also qualify.
                        if (layer.Metadata.ContainsKey("LayerProvidesBackgroundData") &&
                            layer.Metadata["LayerProvidesBackgroundData"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                        {
                            {
                                if (MayAddLayer(layer, insertLayer))
                                    ret1.Add(layer);
                            }
                        }
                    }
                }
            }
            ret1.Sort(new LayerComparer());

            List<Layer> ret2 = new List<Layer>();

            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer != insertLayer)
                    if (MayAddLayer(layer, insertLayer))
                        ret2.Add(layer);

            }
            ret2.Sort(new LayerComparer());
            // Background layers stay ahead of project layers because each list is sorted on its
            // own before they are joined.
            ret1.AddRange(ret2);

            List<object> props = new List<object>();
            props.Add(GuiManager.StringTable.Get("ColumnNotLinked"));
            props.AddRange(ret1);
            return props.ToArray();
        }
        
        /// <summary>
        /// A polygon target may take data from polygon or point layers. A point target may take
        /// data only from polygon layers. Every other target type accepts no source at all.
        /// </summary>
        static bool MayAddLayer(Layer layer, Layer insertLayer)
        {
            switch (insertLayer.Type)
            {
                case LayerType.Standard:
                    if (layer.Type == LayerType.Standard || layer.Type == LayerType.Point)
                        return true;
                    else
                        return false;
                case LayerType.Point:
                    if (layer.Type == LayerType.Standard)
                        return true;
                    else
                        return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Refills the source-column list for the chosen source layer and enables or disables the
        /// link controls; the not-linked entry leaves the list empty and disabled.
        /// </summary>
        private void cbLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.cbColumns.Items.Clear();

            if (cbLayers.SelectedIndex == 0)
            {
                label1.Enabled = false;
                label3.Enabled = false;
                lbFormula.Enabled = false;
                cbCalc.Enabled = false;
                cbColumns.Enabled = false;
                textBox1.Enabled = false;
                button1.Enabled = false;
                return;
            }
            else
            {
                label1.Enabled = true;
                lbFormula.Enabled = true;
                cbCalc.Enabled = true;

                // CalculationMode still reflects the list currently in cbCalc, so the count mode
                // keeps the column label and list disabled.
                if (CalculationMode == ColumnCalculationMode.PivotCount)
                {
                    label3.Enabled = false;
                    cbColumns.Enabled = false;
                }
                else
                {
                    label3.Enabled = true;
                    cbColumns.Enabled = true;
                }
                textBox1.Enabled = true;
                button1.Enabled = true;
            }

            Layer selLayer = (Layer)cbLayers.SelectedItem;
            bool closeResource = false;

            // A layer not open locally is loaded only to read its columns and is closed again at
            // the end of this handler.
            if (!selLayer.IsLocalOpen)
            {
                closeResource = true;
                selLayer.Project.LoadResource(selLayer);
            }

            for (int i = 0; i < selLayer.Columns.Count; i++)
            {
                // String columns are hidden unless the target is a string column or a new column,
                // as set through ShowStringColumns.
                if (selLayer.Columns[i].Type == LayerColumnType.String && !_ShowStringColumns)
                {
                    continue;
                }
                this.cbColumns.Items.Add(new ColumnWrapper(selLayer.Columns[i]));
            }
            // An empty column list still allows OK for LinkCount, which does not need a source
            // column.
            if (this.cbColumns.Items.Count > 0)
            {
                // Selecting the first column fires cbColumns_SelectedIndexChanged, which records
                // its length and may swap the mode list.
                this.cbColumns.SelectedIndex = 0;
                btnOk.Enabled = true;
            }
            else
            {
                if (CalculationMode != ColumnCalculationMode.PivotCount)
                    btnOk.Enabled = false;
            }
            if (closeResource)
            {
                selLayer.Project.CloseResource(selLayer);
            }
        }

        /// <summary>
        /// Opens the selection editor on the source layer so the user can build the filter formula;
        /// the layer is opened for the editor if needed, and both the layer and the editor are
        /// released in finally.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            bool closeResource = false;
            Layer rl = (Layer)cbLayers.SelectedItem;
            frmSelection f = null;

            try
            {
                if (!rl.IsLocalOpen)
                {
                    rl.Project.LoadResource(rl);
                    closeResource = true;
                }

                f = new frmSelection((Layer)cbLayers.SelectedItem);

                f.SetSelectionPropertiesInvisible();

                // A null LayerKey means no settings have been taken from an earlier editor run, and
                // another layer's key means they belong to another source layer. In that case
                // fresh settings are seeded from the current formula text, and the advanced view
                // is shown only when that text is not blank.
                if (_OldSettings.LayerKey == null || !object.Equals(_OldSettings.LayerKey, ((Layer)cbLayers.SelectedItem).Key))
                {
                    SelectionSettings sSet = new SelectionSettings();

                    sSet.AllConditions = true;
                    sSet.ExtendedSelectionText = this.textBox1.Text;
                    sSet.LayerKey = ((Layer)cbLayers.SelectedItem).Key;
                    sSet.SelectObjects = false;

                    if (sSet.ExtendedSelectionText.Trim() == "")
                        sSet.ShowAdvanced = false;
                    else
                        sSet.ShowAdvanced = true;

                    sSet.ShowInBrowserType = ShowSelectionInBrowserType.Nothing;

                    sSet.Conditions = new ConditionWrapper[1] { new ConditionWrapper() };

                    f.InitializeDialog(sSet);
                }
                else
                    f.InitializeDialog(_OldSettings);
                
                // Only OK updates the formula text and keeps the editor's settings; Cancel leaves
                // both as they were.
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    this.textBox1.Text = f.SelectionString;
                    _OldSettings = f.GetSelectionSettings();
                }
            }
            finally
            {
                if (closeResource)
                {
                    rl.Project.CloseResource(rl);
                }
                if (f != null)
                    f.Dispose();
            }
        }

        /// <summary>
        /// Records the source column's length and swaps cbCalc between the string and numeric lists
        /// when the new column's type needs the other list. Example: with the numeric list shown,
        /// picking a String column refills cbCalc from _StringModes and selects FirstValue at index
        /// 0.
        /// </summary>
        private void cbColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbColumns.SelectedItem == null)
                return;

            ColumnWrapper cw = (ColumnWrapper)cbColumns.SelectedItem;

            _SourceColumnLength = cw.ColumnLength;

            // Same type as the current list after the first call: the list stays, and only an
            // empty selection is set to the first mode.
            if (_OldLayerColumnType == cw.ColumnType && !_ColTypeFirstTime)
            {
                if (cbCalc.SelectedIndex < 0 && cbCalc.Items.Count > 0)
                    cbCalc.SelectedIndex = 0;
                return;
            }

            _ColTypeFirstTime = false;

            // it's only neccessary to refill the Calc-combobox (for string- or numeric columns)
            // when the type of the target column has changed from string to double or from double to string.

            if (_OldLayerColumnType != LayerColumnType.String && cw.ColumnType != LayerColumnType.String)
            {
                // both types are not strings

                if (cbCalc.SelectedIndex < 0 && cbCalc.Items.Count > 0)
                    cbCalc.SelectedIndex = 0;

                // Two different non-string types share the numeric list, so _OldLayerColumnType
                // keeps its earlier value on this path.
                return;
            }

            if (cw.ColumnType == LayerColumnType.String)
            {
                _OldLayerColumnType = LayerColumnType.String;
                _IsStringType = true;
                
                FillWithStringModes();
            }
            else
            {
                // The non-string type is stored as it is, so a later column of that same type
                // takes the shortcut above.
                _OldLayerColumnType = cw.ColumnType;
                _IsStringType = false;

                FillWithNumericModes();
            }

            // Refilling cbCalc clears its items and selection. Selecting index 0 here keeps
            // CalculationMode from returning None after a type switch.
            if (cbCalc.SelectedIndex < 0 && cbCalc.Items.Count > 0)
                cbCalc.SelectedIndex = 0;
        }

        /// <summary>
        /// Items are added in the order of _NumericModes, which CalculationMode relies on; a mode
        /// without a case here would add no item and shift every later index.
        /// </summary>
        private void FillWithNumericModes()
        {
            cbCalc.Items.Clear();

            foreach (ColumnCalculationMode mode in _NumericModes)
            {
                switch (mode)
                {
                    case ColumnCalculationMode.NotSet:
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
        }

        /// <summary>
        /// Keeps the order of _StringModes for the same reason as FillWithNumericModes.
        /// </summary>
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
                    case ColumnCalculationMode.PivotCount:
                        cbCalc.Items.Add(GuiManager.StringTable.Get("AggregationModePivotCount"));
                        break;
                }
            }
        }

        /// <summary>
        /// Validates an OK close; setting e.Cancel keeps the dialog open so the input can be
        /// corrected. A not-linked source skips all checks.
        /// </summary>
        private void frmLinkColumn_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                if (SourceLayer == null)
                    return;

                // The relation is fetched or created first because the circular-reference check
                // needs it; a temporary one is deleted again in finally.
                Relation rel = GuiComponentAccessor.Instance.RegioApplication.Project.GetOrCreateRelation(SourceLayer, _TargetLayer);

                bool closeResource = false;

                if (!SourceLayer.IsLocalOpen)
                {
                    SourceLayer.Project.LoadResource(SourceLayer);
                    closeResource = true;
                }
                try
                {
                    bool hasCircularReference = false;

                    // The add-a-new-column entry is the only string item; a new column needs a
                    // non-blank name, and no circular-reference check is made for it.
                    if (cbTargetColumns.SelectedItem is string)
                    {
                        if (tbNewColName.Text.Trim() == "")
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("ColumnNameNotSet"));
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        Column col = (Column)cbTargetColumns.SelectedItem;

                        if (col != null)
                        {
                            // The check gets the relation, the chosen source column and the filter
                            // formula.
                            hasCircularReference = col.LinkCreatesCircularReference(rel,
                                                                                SourceLayer.Columns[SourceColumnKey],
                                                                                CountSelection);
						}
                        if (hasCircularReference)
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("CircularReferenceExpected"));
                            e.Cancel = true;
                        }
                    }
                }
                catch (SymeLor.GeoMarketing.Shared.ParseException)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("PivotFormulaInvalid"));
                    e.Cancel = true;
                }
                finally
                {
                    // This cleanup runs in finally, so it also runs after a ParseException and
                    // after the early return for a blank name.
                    if (rel.IsTemporary)
                    {
                        rel.Project.DeleteRelation(rel);
                    }
                    if (closeResource)
                    {
                        SourceLayer.Project.CloseResource(SourceLayer);
                    }
                }
            }
        }

        /// <summary>
        /// An existing column decides from its own type whether string source columns and string
        /// modes are shown, and locks the new-name box. The add-a-new-column entry shows string
        /// columns and unlocks the box.
        /// </summary>
        private void cbTargetColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbTargetColumns.SelectedItem is Column)
            {
                this.ShowStringColumns = ((Column)cbTargetColumns.SelectedItem).Type == LayerColumnType.String;

                this.tbNewColName.Enabled = false;
                this.label5.Enabled = false;
            }
            else
            {
                this.ShowStringColumns = true;

                this.tbNewColName.Enabled = true;
                this.label5.Enabled = true;

            }
        }

        #endregion
    }    
}
