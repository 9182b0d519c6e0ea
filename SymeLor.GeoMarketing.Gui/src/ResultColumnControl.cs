using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using G = SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Use this control if you need to let the user decide whether to add a new column
    /// to a project layer or to modify an existing column. Typically, this is done in a
    /// calculation from where you can start automatically calculation after the user accepted
    /// and entered, selected something.
    /// 
    /// Use <see cref="P:SelectedLayer"/> to initialize this control. The combo box will then contain
    /// all available columns of the layer not beeing an ID or OWNER column.
    /// 
    /// Then you can start a calculation if the result is set to
    /// <see cref="M:ValidateInput()"/> and retrieve the result by accessing the property
    /// <see cref="P:SelectedColumn"/>. If <see cref="P:SelectedColumn"/> is NULL, no column was
    /// selected and you have to create a new one. The name of the new column can be read
    /// from <see cref="P:NewColumnName"/>.
    /// 
    /// This class presents a user control that allows adding new columns or
    /// assigning values to existing ones.
    /// </summary>
    internal partial class ResultColumnControl : UserControl 
    {
        #region constructors

        //---------------------------------------------------------------------
        public ResultColumnControl()
        {
            InitializeComponent();
            // Keeps the name textbox enabled and filled only while the "new column" entry is
            // selected.
            this.cmbResultColumn.SelectedIndexChanged += new EventHandler(Handle_cmbResultColumn_SelectedIndexChanged);
        }

        #endregion
        #region public properties


        //---------------------------------------------------------------------
        /// <summary>
        /// Retrieves the item selected in the combo box or returns NULL 
        /// if no column but the "create new column" item where selected.
        /// </summary>
        public Api.Column SelectedColumn
        {
            get
            {
                // Entry 0 is always the "new column" placeholder added by SelectedLayer. With no
                // layer set, the index is -1 and SelectedItem is null, so the result is null as
                // well.
                if (this.cmbResultColumn.SelectedIndex == 0)
                    return null;
                return ((Api.Column)this.cmbResultColumn.SelectedItem);
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Retrieves the text the user wrote in the "new column" textbox. If the
        /// user selected an existing column, the method returns an empty string.
        /// </summary>
        public string NewColumnName
        {
            // Returned untrimmed. ValidateInput trims only to test for emptiness. This is empty
            // while an existing column is selected, because the handler clears the textbox.
            get { return this.txtNewColumnName.Text; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Initializes cmbResultColumn with the columns in the
        /// specified layer. If a layer was already connected, the
        /// old entries are removed. 
        /// </summary>
        private Api.Layer _SelectedLayer = null;
        public Api.Layer SelectedLayer
        {
            get { return this._SelectedLayer; }
            set
            {
                // Assigning null clears the list and leaves nothing selected.
                this._SelectedLayer = value;
                this.cmbResultColumn.Items.Clear();

                if (this._SelectedLayer != null)
                {
                    // The placeholder string is added first to keep index 0 reserved for "new
                    // column".
                    this.cmbResultColumn.Items.Add(GuiManager.StringTable.Get("frmCalculation_DefNewColumnName"));
                    CalcControlBase.ProjectLayerProvider.Load(this._SelectedLayer);
                    // for all columns which are not ID and not OWNER columns
                    for (int colIdx = 0; colIdx < this._SelectedLayer.Columns.Count; colIdx++)
                    {
                        // ID and OWNER columns are never offered. AllowedColumnTypes is applied
                        // only here, so it must be set before SelectedLayer. Changing it later
                        // does not filter the list again.
                        if (this._SelectedLayer.Columns[colIdx].IsIdColumn == false
                            && this._SelectedLayer.Columns[colIdx].IsOwnerColumn == false
                            && this.IsColumnTypeAllowed(this._SelectedLayer.Columns[colIdx]) )
                        {
                            this.cmbResultColumn.Items.Add(this._SelectedLayer.Columns[colIdx]);
                        }
                    }
                    // The list was cleared to index -1, so this always raises
                    // SelectedIndexChanged, which enables the textbox and fills in the default
                    // name.
                    this.cmbResultColumn.SelectedIndex = 0;
                }
            }
        }

        //---------------------------------------------------------------------
        private string _DefaultNewColumnText = "";
        /// <summary>
        /// When the user selects the first entry in the dat combo box, this is the text
        /// shown as new column name. The default value for this property is an empty string.
        /// </summary>
        public string DefaultNewColumnText
        {
            get { return this._DefaultNewColumnText; }
            set
            {
                this._DefaultNewColumnText = value;
                // The text is overwritten only while the "new column" entry is selected. With an
                // existing column selected, the textbox stays empty.
                if (this.cmbResultColumn.SelectedIndex == 0)
                    this.txtNewColumnName.Text = this._DefaultNewColumnText;
            }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Gets or sets the column types that the user may select in this control. If set to
        /// NULL (default) no restrictions to column types are made.
        /// </summary>
        private Collection<Api.LayerColumnType> _AllowedColumnTypes = null;
        public Collection<Api.LayerColumnType> AllowedColumnTypes
        {
            get { return this._AllowedColumnTypes; }
            set { this._AllowedColumnTypes = value; }
        }

        /// <summary>
        /// Sets or gets the group text (respectively group header) for the user control (GroupBox).
        /// </summary>
        [Localizable(true)]
        public string GroupText
        {
            get { return this.grpResultColumn.Text; }
            set { this.grpResultColumn.Text = value; }
        }
 
       #endregion 
        #region public methods

        //---------------------------------------------------------------------
        /// <summary>
        /// Checks the content, return FALSE if content is not valid and notifies
        /// the user about the problem.
        /// Valid:
        /// - a column name in txtNewColumnName if no existing
        ///   column was selected
        /// </summary>
        public bool ValidateInput()
        {
            // An existing column needs no name. A name of only spaces counts as empty.
            if (this.SelectedColumn == null && this.NewColumnName.Trim().Length == 0)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("EnterNewColumnName"));
                this.txtNewColumnName.Focus();
                return false;
            }
            return true;
        }

        #endregion
        #region private methods

        //---------------------------------------------------------------------
        private bool IsColumnTypeAllowed(Api.Column column)
        {
            // Null means no restriction. An empty collection allows no column at all.
            if (this._AllowedColumnTypes == null)
                return true;
            foreach (Api.LayerColumnType type in this._AllowedColumnTypes)
            {
                if (type == column.Type)
                    return true;
            }
            return false;
        }

        #endregion
        #region event handlers

        //--------------------------------------------------------------------
        /// <summary>
        /// Acts upon a change in the result column combobox. Enables or disables the "new column name"
        /// textbox. Also sets up the "new column name" textbox automatically.
        /// </summary>
        private void Handle_cmbResultColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            // entered of list?
            if (this.cmbResultColumn.SelectedIndex == 0) // column entered of list (new column entered)
            {
                this.lblNewColumnName.Enabled = true;
                this.txtNewColumnName.Enabled = true;
                // Reselecting the "new column" entry restores the default text and discards what
                // the user typed before.
                this.txtNewColumnName.Text = this._DefaultNewColumnText;
            }
            else                                         // selected from list (column selected)
            {
                this.lblNewColumnName.Enabled = false;
                this.txtNewColumnName.Enabled = false;
                this.txtNewColumnName.Text = "";
            }
        }
        #endregion event handlers
     }
}
