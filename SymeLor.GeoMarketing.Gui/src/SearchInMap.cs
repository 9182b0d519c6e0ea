/*
 * A Windows Forms control that gathers the options for a map search (text, layer, column, match
 * mode, direction, case and selection) and passes them to whoever subscribes to Find, then shows
 * the returned string in the status strip. The lists _MapLayers and _Columns run parallel to the
 * layer and column combos: each position holds the value behind the combo entry at the same index.
 * The constructor fills the fixed combo entries, and Init then appends one entry per layer of the
 * given map. The _Reset flag is raised by edits to the search settings and lowered after each
 * search, so the Find handler can tell a fresh search from a continued one. AttachProgress and
 * DetachProgress lock and unlock the controls around a search, and Escape or the close button
 * raises Close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class SearchInMap : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ComboBox cbCompareMode;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox ckbCaseSensitive;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.ComboBox cbColumn;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbSearch;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rbBackwards;
        private System.Windows.Forms.RadioButton rbForward;
        private System.Windows.Forms.ComboBox cbLayer;
        private System.Windows.Forms.CheckBox ckbOnlySelected;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The handler gets the search text, the layer value from _MapLayers, the column key from
        /// _Columns, the combined flags and the reset state; the string it returns becomes the
        /// status text.
        /// </summary>
        public delegate string MapFindEventHandler(string value, int mapLayerIndex, string columnID, FindFlags findFlags, bool reset);


        /// <summary>
        /// Raised with null event arguments, both from the close button and from Escape through
        /// FireClose.
        /// </summary>
        public event System.EventHandler Close;
        public event MapFindEventHandler Find;

        private Api.Map _Map = null;
        public Api.Map Map
        { 
            get
            { 
                return _Map;
            }
        }

        /// <summary>
        /// Position 0 holds -1 (all layers) and position 1 holds -2 (selected layers); positions
        /// from 2 on are real layer indexes, added by Init.
        /// </summary>
        private ArrayList _MapLayers = new ArrayList();
        /// <summary>
        /// Position 0 always holds the all-columns key; cbLayer_SelectedIndexChanged rebuilds the
        /// rest for each specific layer.
        /// </summary>
        private ArrayList _Columns = new ArrayList();

        /// <summary>
        /// Starts true so that the first search after the control is created is a fresh one.
        /// </summary>
        private bool _Reset = true;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private ProgressButton progressButton1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;

        /// <summary>
        /// initCombos must run after InitializeComponent because it writes to the controls the
        /// designer creates.
        /// </summary>
        public SearchInMap()
        {
            InitializeComponent();
            initCombos();
            this.toolStripStatusLabel1.Text = "";
        }
        
        public bool SearchTextboxHasFocus()
        {
            return tbSearch.Focused;
        }

        /// <summary>
        /// The order of the compare modes (whole field, start of field, part of field) must match
        /// the indexes 0, 1 and 2 tested in btnSearch_Click and tbSearch_TextChanged. The method
        /// appends to _MapLayers and _Columns without clearing them, so it runs once, from the
        /// constructor.
        /// </summary>
        private void initCombos()
        {
            this.progressButton1.Text = GuiManager.StringTable.Get("btnCancel_Text");
            this.progressButton1.Visible = false;
            cbColumn.Items.Clear();
            cbColumn.Items.Add(GuiManager.StringTable.Get("SearchAllColumns"));
            _Columns.Add("-2147483648");

            cbCompareMode.Items.Clear();
            cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchWholeField"));
            cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchFieldBeginning"));
            cbCompareMode.Items.Add(GuiManager.StringTable.Get("SearchMatchPartOfField"));
            // InitializeComponent has already wired SelectedIndexChanged to tbSearch_TextChanged,
            // so this selection runs that handler; with whole-field mode and empty text, the
            // search button ends up enabled.
            cbCompareMode.SelectedIndex = 0;

            cbLayer.Items.Clear();
            cbLayer.Items.Add(GuiManager.StringTable.Get("SearchAllLayers"));
            _MapLayers.Add(-1);

            cbLayer.Items.Add(GuiManager.StringTable.Get("SearchSelectedLayers"));
            _MapLayers.Add(-2);
        }

        /// <summary>
        /// Selecting entry 1 runs cbLayer_SelectedIndexChanged, which disables the column combo and
        /// selects the all-columns entry; that branch does not read _Map, so it works even though
        /// _Map is assigned only afterwards. With a null map no entry is selected.
        /// </summary>
        public void Init(Api.Map map)
        {
            if (map != null)
            {
                // Layers are added from the last index down to 0, so the combo lists them in
                // reverse order while _MapLayers still stores each layer's real index. With three
                // layers, combo entries 2, 3 and 4 map to indexes 2, 1 and 0.
                for (int i = map.MapLayers.Count - 1; i >= 0; i--)
                {
                    MapLayer ml = map.MapLayers[i];
                    _MapLayers.Add(i);
                    cbLayer.Items.Add(ml.Layer.Name);
                }
                // Index 1 is the "selected layers" entry, and it exists even when the map has no
                // layers.
                cbLayer.SelectedIndex = 1;
                tbSearch.Focus();
            }
            // The map is stored even when it is null; only the layer entries and the focus step
            // depend on it.
            _Map = map;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchInMap));
            this.cbCompareMode = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ckbCaseSensitive = new System.Windows.Forms.CheckBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.cbColumn = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbSearch = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.rbBackwards = new System.Windows.Forms.RadioButton();
            this.rbForward = new System.Windows.Forms.RadioButton();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressButton1 = new SymeLor.GeoMarketing.Gui.ProgressButton();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbCompareMode
            // 
            this.cbCompareMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbCompareMode, "cbCompareMode");
            this.cbCompareMode.Name = "cbCompareMode";
            this.cbCompareMode.SelectedIndexChanged += new System.EventHandler(this.tbSearch_TextChanged);
            this.cbCompareMode.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // ckbCaseSensitive
            // 
            resources.ApplyResources(this.ckbCaseSensitive, "ckbCaseSensitive");
            this.ckbCaseSensitive.Name = "ckbCaseSensitive";
            this.ckbCaseSensitive.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSearch
            // 
            resources.ApplyResources(this.btnSearch, "btnSearch");
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // cbColumn
            // 
            this.cbColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbColumn, "cbColumn");
            this.cbColumn.Name = "cbColumn";
            this.cbColumn.SelectedIndexChanged += new System.EventHandler(this.cbColumn_SelectedIndexChanged);
            this.cbColumn.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.label3.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // tbSearch
            // 
            resources.ApplyResources(this.tbSearch, "tbSearch");
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
            this.tbSearch.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            this.tbSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSearch_KeyDown);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.label2.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // rbBackwards
            // 
            resources.ApplyResources(this.rbBackwards, "rbBackwards");
            this.rbBackwards.Name = "rbBackwards";
            this.rbBackwards.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // rbForward
            // 
            this.rbForward.Checked = true;
            resources.ApplyResources(this.rbForward, "rbForward");
            this.rbForward.Name = "rbForward";
            this.rbForward.TabStop = true;
            this.rbForward.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // cbLayer
            // 
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
            this.cbLayer.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // ckbOnlySelected
            // 
            resources.ApplyResources(this.ckbOnlySelected, "ckbOnlySelected");
            this.ckbOnlySelected.Name = "ckbOnlySelected";
            this.ckbOnlySelected.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.handle_KeyDown);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // progressButton1
            // 
            resources.ApplyResources(this.progressButton1, "progressButton1");
            this.progressButton1.Name = "progressButton1";
            // 
            // SearchInMap
            // 
            this.Controls.Add(this.progressButton1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.ckbOnlySelected);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.cbCompareMode);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ckbCaseSensitive);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.cbColumn);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbSearch);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbBackwards);
            this.Controls.Add(this.rbForward);
            this.Name = "SearchInMap";
            resources.ApplyResources(this, "$this");
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Events
        /// <summary>
        /// Exceptions thrown by Close subscribers go to GuiTools.HandleUnexpectedException and are
        /// not passed on to the caller.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (Close != null)
                    Close(this, null);
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        private void tbSearch_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                // An empty search text only makes sense when matching the whole field, so for the
                // other two modes the button is disabled. This handler is also wired to the
                // compare mode combo, so changing the mode re-checks the rule.
                if (tbSearch.Text == "" && cbCompareMode.SelectedIndex != 0)
                    btnSearch.Enabled = false;
                else
                {
                    btnSearch.Enabled = true;
                }
                _Reset = true;
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        /// <summary>
        /// When Find has no subscriber nothing happens and _Reset keeps its value. For example,
        /// part-of-field mode with Backwards and Case sensitive checked produces PartOfField |
        /// Backwards | CaseSensitive.
        /// </summary>
        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (Find != null)
                {
                    // Exactly one match mode is set first by plain assignment; the direction, case
                    // and selection options are then OR-ed onto it.
                    FindFlags findFlags = new FindFlags();
                    if (cbCompareMode.SelectedIndex == 0)
                        findFlags = FindFlags.WholeField;
                    else if (cbCompareMode.SelectedIndex == 1)
                        findFlags = FindFlags.StartOfField;
                    else if (cbCompareMode.SelectedIndex == 2)
                        findFlags = FindFlags.PartOfField;

                    if (rbBackwards.Checked)
                        findFlags |= FindFlags.Backwards;
                    
                    if (ckbCaseSensitive.Checked)
                        findFlags |= FindFlags.CaseSensitive;

                    if (ckbOnlySelected.Checked)
                        findFlags |= FindFlags.OnlySelected;
                    
                    // The value used when no column is picked; it matches the sentinel stored for
                    // the "all columns" entry.
                    string columnId = "-2147483648";
                    // The column combo has no selection until a layer has been selected, and in
                    // that case the default key is used.
                    if (cbColumn.SelectedIndex > -1)
                        columnId = (string)_Columns[cbColumn.SelectedIndex];

                    // _MapLayers runs parallel to cbLayer.Items, so the selected combo index picks
                    // the layer value: -1 for all layers, -2 for the selected layers, otherwise a
                    // MapLayers index.
                    this.toolStripStatusLabel1.Text = Find(tbSearch.Text, (int)_MapLayers[cbLayer.SelectedIndex], columnId, findFlags,  _Reset);
                    
                    // Cleared after the first search so that repeated clicks with unchanged
                    // settings continue the same search; any change to the text, mode, layer or
                    // column sets it back to true.
                    _Reset = false;
                }
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        /// <summary>
        /// Example with three layers: combo entry 4 gives _MapLayers[4] = 0, so the columns of
        /// MapLayers[0] fill the column combo.
        /// </summary>
        private void cbLayer_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                _Reset = true;
                // Entries 0 and 1 are the all-layers and selected-layers choices, which have no
                // single column list, so a column can only be picked for one specific layer.
                if (cbLayer.SelectedIndex < 2)
                {
                    // Disabling the combo and selecting index 0 means a search over all or over
                    // selected layers always sends the all-columns key.
                    cbColumn.Enabled = false;
                    cbColumn.SelectedIndex = 0;
                }
                else
                {
                    cbColumn.Enabled = true;
                    // The combo index is turned into a layer index through _MapLayers because the
                    // combo order is reversed relative to MapLayers.
                    Api.MapLayer ml = _Map.MapLayers[(int)_MapLayers[cbLayer.SelectedIndex]];
                    if (ml != null)
                    {
                        //Fill Columns
                        cbColumn.Items.Clear();
                        cbColumn.Items.Add(GuiManager.StringTable.Get("SearchAllColumns"));
                        _Columns.Clear();
                        // The column list keeps the same sentinel key at position 0 as initCombos,
                        // so _Columns stays aligned with cbColumn.Items.
                        _Columns.Add("-2147483648");
                        // Each column's key and its display text are added in the same order; a
                        // layer with no columns leaves only the all-columns entry.
                        foreach (Api.Column col in ml.Layer.Columns)
                        {
                            _Columns.Add(col.Key);
                            cbColumn.Items.Add(col.ToString());
                        }

                        // This selection runs cbColumn_SelectedIndexChanged, which sets _Reset
                        // again, so this has the same effect as the line at the top of this
                        // method.
                        cbColumn.SelectedIndex = 0;
                    }
                }
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        /// <summary>
        /// Also runs when the code changes the selection, as in cbLayer_SelectedIndexChanged, not
        /// only when the user picks a column.
        /// </summary>
        private void cbColumn_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                _Reset = true;
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        /// <summary>
        /// Enter starts a search only while the search button is enabled, so the empty-text rule
        /// from tbSearch_TextChanged also applies to the keyboard.
        /// </summary>
        private void tbSearch_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if ((e.KeyCode == System.Windows.Forms.Keys.Enter || e.KeyCode == System.Windows.Forms.Keys.Return) && btnSearch.Enabled)
                    btnSearch_Click(tbSearch, null);
            }
            #region catch
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            #endregion
        }

        /// <summary>
        /// Goes through btnClose_Click, so the null check on Close and the exception handling are
        /// the same as for a click.
        /// </summary>
        internal void FireClose()
        {
            btnClose_Click(this, null);
        }
        #endregion

        private void handle_KeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            // Every child control forwards PreviewKeyDown here, so Escape closes the panel
            // whatever control has focus.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
                FireClose();

        }

        /// <summary>
        /// Undoes AttachProgress. The last two lines restore the rules from
        /// cbLayer_SelectedIndexChanged and tbSearch_TextChanged, which the loop that enables
        /// everything would otherwise override. For example, with the all-layers entry chosen, the
        /// column combo goes back to disabled.
        /// </summary>
        public void DetachProgress()
        {
            this.progressButton1.Visible = false;
            this.progressButton1.Detach();
            // This enables every control, then btnSearch and cbColumn are set again from the
            // current layer, text and compare mode.
            foreach (Control c in this.Controls)
                c.Enabled = true;
            cbColumn.Enabled = cbLayer.SelectedIndex >= 2;
            btnSearch.Enabled = !(tbSearch.Text == "" && cbCompareMode.SelectedIndex != 0);
        }
        /// <summary>
        /// Shows and attaches the progress button, then disables every other direct child control,
        /// including the status strip and the close button.
        /// </summary>
        public void AttachProgress()
        {
            this.progressButton1.Visible = true;
            this.progressButton1.Attach();
            // The progress button stays enabled so the running search can still be cancelled while
            // the other controls are locked.
            foreach (Control c in this.Controls)
                if (c != this.progressButton1)
                    c.Enabled = false;
        }
    }
}
