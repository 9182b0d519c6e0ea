/*
 * Lets the user choose an area or point layer from the generator's source map and decide which of
 * its columns feed the hover tooltips, the data table and the link. When the step is validated, it
 * writes those choices into the shared Generator and runs it. The layer list is filled on first
 * show, and picking a layer rebuilds the three column lists along with the per-column prefix and
 * suffix arrays that the two text boxes edit. During the run, StartProgress covers the page with a
 * progress control and hooks status, cancel and progress events, and StopProgress undoes each hook
 * after Execute returns or throws. The generator must be assigned before the step is shown,
 * because showing, validating and the progress methods all read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Wizard step that picks an area or point layer and its hover-tip, data-table and link columns,
    /// then runs the generator while swapping the page for a progress display.
    /// </summary>
    internal class HtmlClickActions : BaseInteriorStep
    {
        private Label label4;
        private Label label3;
        private RadioButton rbOpenURL;
        private RadioButton rbShowTableData;
        private CheckedListBox clbDataTableColumns;
        private TextBox tbSuffix;
        private TextBox tbPrefix;
        private CheckedListBox clbQuickinfoColumn;
        private Label label5;
        private Label label6;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private ListBox lbUrlColumn;

        /// <summary>
        /// Shared with the other wizard steps; assigned by the owning wizard and read by ShowStep,
        /// ValidateStep and the progress methods without a null check.
        /// </summary>
        private Generator _Generator;

        /// <summary>
        /// Exists only between StartProgress and StopProgress and is null otherwise, which the
        /// status handler checks before updating it.
        /// </summary>
        private LayoutGeneratorProgress _LGProgressControl=null;

        /// <summary>
        /// _StepCount counts distinct consecutive actions reported by the generator; _Steps is the
        /// expected action count computed in StartProgress.
        /// </summary>
        private int _StepCount=0;
        private int _Steps=0;
        /// <summary>
        /// Holds the GUI manager's previous ignore-progress setting so detachFromProgress can
        /// restore it rather than forcing a fixed value.
        /// </summary>
        private bool _OldIgnoreProgressEvents;
        /// <summary>
        /// Prefix and suffix per column of the selected layer, indexed like the items of the
        /// quickinfo list, so one list index addresses both arrays.
        /// </summary>
        string[] _Prefixes;
        private ToolTip toolTip1;
        private ComboBox cbLayer;
        private Label label2;
        string[] _Suffixes;
        /// <summary>
        /// Set while code itself changes checks or visibility, so check handlers can ignore those
        /// changes.
        /// </summary>
        bool _Initializing=false;
        public Generator Generator
        {
            get{ return (_Generator);}
            set { _Generator=value;}
        }
        /// <summary>
        /// Title and description saved by StartProgress and restored by StopProgress; _OldAction
        /// holds the last status action seen, to detect when a new action begins.
        /// </summary>
        private string _OldTitle="";
        private string _OldDescription="";
        private string _OldAction="";
        public HtmlClickActions()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the string-table title and description replace the
            // fixed texts the designer assigns.
            InitStrings();
        }
        private void InitStrings()
        {
            StepTitle=GuiManager.StringTable.Get("HtmlClickActionsStepTitle");
            StepDescription=GuiManager.StringTable.Get("HtmlClickActionsStepDescription");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlClickActions));
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.rbOpenURL = new System.Windows.Forms.RadioButton();
            this.rbShowTableData = new System.Windows.Forms.RadioButton();
            this.clbDataTableColumns = new System.Windows.Forms.CheckedListBox();
            this.tbSuffix = new System.Windows.Forms.TextBox();
            this.tbPrefix = new System.Windows.Forms.TextBox();
            this.clbQuickinfoColumn = new System.Windows.Forms.CheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lbUrlColumn = new System.Windows.Forms.ListBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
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
            // rbOpenURL
            // 
            resources.ApplyResources(this.rbOpenURL, "rbOpenURL");
            this.rbOpenURL.Name = "rbOpenURL";
            this.rbOpenURL.CheckedChanged += new System.EventHandler(this.rbOpenURL_CheckedChanged);
            // 
            // rbShowTableData
            // 
            this.rbShowTableData.Checked = true;
            resources.ApplyResources(this.rbShowTableData, "rbShowTableData");
            this.rbShowTableData.Name = "rbShowTableData";
            this.rbShowTableData.TabStop = true;
            // 
            // clbDataTableColumns
            // 
            this.clbDataTableColumns.CheckOnClick = true;
            resources.ApplyResources(this.clbDataTableColumns, "clbDataTableColumns");
            this.clbDataTableColumns.Name = "clbDataTableColumns";
            this.clbDataTableColumns.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.clbDataTableColumns.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            // 
            // tbSuffix
            // 
            resources.ApplyResources(this.tbSuffix, "tbSuffix");
            this.tbSuffix.Name = "tbSuffix";
            this.tbSuffix.TextChanged += new System.EventHandler(this.tbSuffix_TextChanged);
            // 
            // tbPrefix
            // 
            resources.ApplyResources(this.tbPrefix, "tbPrefix");
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.TextChanged += new System.EventHandler(this.tbPrefix_TextChanged);
            // 
            // clbQuickinfoColumn
            // 
            this.clbQuickinfoColumn.CheckOnClick = true;
            resources.ApplyResources(this.clbQuickinfoColumn, "clbQuickinfoColumn");
            this.clbQuickinfoColumn.Name = "clbQuickinfoColumn";
            this.clbQuickinfoColumn.SelectedIndexChanged += new System.EventHandler(this.clbQuickinfoColumn_SelectedIndexChanged);
            this.clbQuickinfoColumn.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.clbQuickinfoColumn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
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
            // lbUrlColumn
            // 
            resources.ApplyResources(this.lbUrlColumn, "lbUrlColumn");
            this.lbUrlColumn.Name = "lbUrlColumn";
            this.lbUrlColumn.MouseLeave += new System.EventHandler(this.OnAnyListboxMouseLeave);
            this.lbUrlColumn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnAnyListBoxMouseMove);
            // 
            // cbLayer
            // 
            this.cbLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // HtmlClickActions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbUrlColumn);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.rbOpenURL);
            this.Controls.Add(this.rbShowTableData);
            this.Controls.Add(this.clbDataTableColumns);
            this.Controls.Add(this.tbSuffix);
            this.Controls.Add(this.tbPrefix);
            this.Controls.Add(this.clbQuickinfoColumn);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cbLayer);
            this.Name = "HtmlClickActions";
            this.NextStep = "GeneratorExecute";
            this.PreviousStep = "HtmlBitmapAndFolder";
            this.StepDescription = "Wählen Sie den Layer, der die Daten enthält. Legen Sie fest, welche Daten als Quic" +
    "kinfo, Tabelle oder Link verwendet werden sollen.";
            this.StepTitle = "Welche Interaktionsmöglichkeiten soll es geben?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.HtmlClickActions_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.HtmlClickActions_ValidateStep);
            this.Controls.SetChildIndex(this.cbLayer, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.clbQuickinfoColumn, 0);
            this.Controls.SetChildIndex(this.tbPrefix, 0);
            this.Controls.SetChildIndex(this.tbSuffix, 0);
            this.Controls.SetChildIndex(this.clbDataTableColumns, 0);
            this.Controls.SetChildIndex(this.rbShowTableData, 0);
            this.Controls.SetChildIndex(this.rbOpenURL, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.lbUrlColumn, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void HtmlClickActions_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // The button text is reset on every show, even when the lists are already filled
                // and the method returns early.
                this.Wizard.NextButtonText = GuiManager.StringTable.Get("WizardNext");
                // The layer list is built only on the first show; later visits return here and
                // keep the user's selections and edits.
                if (cbLayer.Items.Count>0)
                    return;

                // With no source map the lists stay empty, so ValidateStep later finds no checked
                // columns and no selected layer.
                if (_Generator.SouceMap != null)
                {
                    cbLayer.Items.Clear();  
                    clbDataTableColumns.Items.Clear();
                    clbQuickinfoColumn.Items.Clear();
                    // Walks the layers from last to first, so the last map layer shows first and
                    // becomes the default selection; only area and point layers, which the image
                    // map can outline, are listed.
                    for( int i=_Generator.SouceMap.MapLayers.Count -1; i>=0; i--)
                    {
                        if (_Generator.SouceMap.MapLayers[i].Layer.Type == LayerType.Polygon || _Generator.SouceMap.MapLayers[i].Layer.Type == LayerType.Point)
                        {
                            cbLayer.Items.Add(_Generator.SouceMap.MapLayers[i]);
                        }
                    }
                    // Selecting index 0 raises SelectedIndexChanged, which fills the column lists
                    // for that layer.
                    if (cbLayer.Items.Count>0)
                        cbLayer.SelectedIndex=0;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Everything below is rebuilt from the layer, so switching layers discards the
                // prefix and suffix edits and data-table checks made for the previous one.
                if (cbLayer.SelectedItem != null)
                {
                    MapLayer l= ((MapLayer)cbLayer.SelectedItem);
                    List<string> quickinfoKeys = GetQuickInfoKeys(l);

                    clbDataTableColumns.Items.Clear();
                    clbQuickinfoColumn.Items.Clear();
                    lbUrlColumn.Items.Clear();
                    // The arrays are sized to the column count and filled in the same loop that
                    // adds the list items, keeping array index i equal to item index i in all
                    // three lists.
                    _Prefixes = new string[l.Layer.Columns.Count];
                    _Suffixes = new string[l.Layer.Columns.Count];
                    for(int i=0; i<l.Layer.Columns.Count;i++)
                    {
                        _Prefixes[i]= l.Layer.Columns[i].Prefix;
                        _Suffixes[i]= l.Layer.Columns[i].Suffix;
                        clbDataTableColumns.Items.Add(l.Layer.Columns[i],false);
                        lbUrlColumn.Items.Add(l.Layer.Columns[i]);
                        // A quickinfo column starts checked when its key appears among the layer's
                        // existing quickinfo descriptions; data-table columns always start
                        // unchecked.
                        clbQuickinfoColumn.Items.Add(l.Layer.Columns[i], quickinfoKeys.Contains(l.Layer.Columns[i].Key));
                    }
                    // The first column is preselected as the link, so a URL column is chosen even
                    // if the user never picks one.
                    if(lbUrlColumn.Items.Count >0)
                        lbUrlColumn.SelectedIndex=0;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        private List<string> GetQuickInfoKeys(MapLayer l)
        {
            // Collects the column key of each quickinfo description in the layer's order;
            // duplicates are kept, which does not affect the Contains test.
            QuickInfoDescription[] quickinfos = l.QuickInfos;
            List<string> list = new List<string>();
            foreach (QuickInfoDescription qid in quickinfos)
            {
                list.Add(qid.ColumnKey);
            }

            return list;
        }

        #region Quickinfo functionality 
        private void clbQuickinfoColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected, for example right after the list
                // is rebuilt, and the arrays must not be indexed then.
                if (clbQuickinfoColumn.SelectedIndex == -1)
                    return;
                // Assigning the text raises the TextChanged handlers, which write the same value
                // back into the same slot.
                tbPrefix.Text = _Prefixes[clbQuickinfoColumn.SelectedIndex];
                tbSuffix.Text = _Suffixes[clbQuickinfoColumn.SelectedIndex];

            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void tbPrefix_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Edits go to the slot of the currently selected quickinfo column whether or not
                // it is checked; ValidateStep later reads only the checked slots.
                if( clbQuickinfoColumn.SelectedIndex != -1)
                {
                    _Prefixes[clbQuickinfoColumn.SelectedIndex]= tbPrefix.Text;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void tbSuffix_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if( clbQuickinfoColumn.SelectedIndex != -1)
                {
                    _Suffixes[clbQuickinfoColumn.SelectedIndex]= tbSuffix.Text;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        private void clbLinkColumn_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                if(_Initializing)
                    return;
                // no more than one item must be checked.
                if(e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked && rbOpenURL.Checked)
                {
                    _Initializing=true;
                    foreach( int idx in clbDataTableColumns.CheckedIndices)
                    {
                        clbDataTableColumns.SetItemChecked(idx, false);
                    }
                    _Initializing=false;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void rbOpenURL_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // CheckedChanged fires both when this button becomes checked and when the other
                // radio button takes the check, so both branches are needed.
                if( rbOpenURL.Checked)
                {
                    // only if this is clicked...
                    _Initializing=true;

                    lbUrlColumn.Visible=true;
                    _Initializing=false;
                    // Ensures a URL column is selected whenever the link option is active,
                    // provided the layer has any columns.
                    if( lbUrlColumn.SelectedIndex == -1 && lbUrlColumn.Items.Count>0)
                        lbUrlColumn.SelectedIndex=0;
                }
                else
                {
                    lbUrlColumn.Visible=false;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void HtmlClickActions_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // Keys follow the order of CheckedItems, which is list order, not the order in
                // which the user checked them.
                string [] keys = new string[this.clbDataTableColumns.CheckedIndices.Count];
                for( int i=0; i<clbDataTableColumns.CheckedIndices.Count;i++)
                {
                    Column c = (Column)clbDataTableColumns.CheckedItems[i];
                    keys[i]=c.Key;
                }
                // Data-table keys are kept only when the table option is chosen; otherwise an
                // empty array, not null, is stored.
                if (rbShowTableData.Checked)
                    _Generator.DataColumnKeys = keys;
                else
                    _Generator.DataColumnKeys  = new string[0];
                // With the link option off, or on with no URL column selected, the generator gets
                // the same fixed key string in both cases.
                if (rbOpenURL.Checked)
                {
                    if( lbUrlColumn.SelectedIndex != -1)
                        _Generator.LinkColumnKey = ((Column)lbUrlColumn.SelectedItem).Key;
                    else
                        _Generator.LinkColumnKey ="-2147483648";
                }
                else
                {
                    _Generator.LinkColumnKey ="-2147483648";
                }
                // create tooltips from prefixes and suffixes with checked quickinfos
                _Generator.QuickInfoMapLayerIndex = cbLayer.SelectedItem != null ? IndexOf(((MapLayer)cbLayer.SelectedItem)) : -1;
                // Three parallel arrays sized to the checked count; entry i of each one describes
                // the same checked column.
                string[] qinames = new string[clbQuickinfoColumn.CheckedItems.Count];
                string[] qiprefixes = new string[clbQuickinfoColumn.CheckedItems.Count];
                string[] qisuffixes = new string[clbQuickinfoColumn.CheckedItems.Count];
                for( int i=0; i<clbQuickinfoColumn.CheckedIndices.Count;i++)
                {
                    Column c = (Column)clbQuickinfoColumn.Items[clbQuickinfoColumn.CheckedIndices[i]];
                    // The checked item's list index picks its prefix and suffix, which works
                    // because the arrays share the list's indexing.
                    int index=(int)clbQuickinfoColumn.CheckedIndices[i];
                    qinames[i]=c.Key;
                    qiprefixes[i]=_Prefixes[index];
                    qisuffixes[i]=_Suffixes[index];
                }
                _Generator.TooltipColumnKeys = qinames;
                _Generator.Prefixes= qiprefixes;
                _Generator.Suffixes= qisuffixes;
                // Execute runs synchronously on this thread, so the page is replaced by the
                // progress display first; the finally block guarantees StopProgress removes it and
                // unhooks the events even if Execute throws.
                StartProgress(); 
                try
                {
                    // A false result cancels validation and keeps the wizard on this step.
                    e.Cancel = !_Generator.Execute();
                }
                finally
                {
                    StopProgress();
                }
                // Points the GeneratorExecute step's Back target at this step, so going back from
                // that step returns here.
                this.Wizard.EnableButtons(true);
                this.Wizard.GetStep("GeneratorExecute").PreviousStep = "HtmlClickActions";
           }
            catch(Exception ex)
            {
                // Any exception also cancels validation, keeping the user on this step.
                e.Cancel=true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void StartProgress()
        {
            // _Steps counts one base action plus one each for HTML and printouts; for example,
            // with both enabled it is 3.
            _StepCount=0;
            _Steps = 1;
            if (_Generator.CreateHtml)
                _Steps ++;
            if (_Generator.CreatePrintouts)
                _Steps++;

            this._OldTitle = this.StepTitle;
            this._OldDescription= this.StepDescription;
            // While running, the page title shows the calculating text and the description is
            // blanked.
            this.StepTitle = GuiManager.StringTable.Get("LayoutGenerator_Calculating");
            this.StepDescription="";

            _Generator.GeneratorStatusChanged += new SymeLor.GeoMarketing.Gui.Generator.GeneratorStatusEventHandler(_Generator_GeneratorStatusChanged);

            this.SuspendLayout();
            // The progress control fills the page and is brought to the front, covering the step's
            // own controls until StopProgress removes it.
            _LGProgressControl = new LayoutGeneratorProgress();
            this._LGProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LGProgressControl.Location = new System.Drawing.Point(0, 0);
            this._LGProgressControl.Name = "progressControl1";
            this._LGProgressControl.Size = this.Size;
            this.Controls.Add(this._LGProgressControl);
            this._LGProgressControl.BringToFront();

            this._LGProgressControl.Text="";
            // Starts at 0 of 1 until the first status event sets the real bounds.
            this._LGProgressControl.Maximum = 1;
            this._LGProgressControl.Value = 0;
            this.Wizard.EnableProgress();
            this.Wizard.CancelClicked+= new EventHandler(Wizard_CancelClicked);
            // ProgressStep is hooked to pump messages during the run; see
            // Application_ProgressStep.
            this._Generator.Project.Application.ProgressStep+= new ProgressHandler(Application_ProgressStep);
            this.ResumeLayout();
            this.Refresh();
            // Saves the GUI manager's ignore-progress state and sets it; detachFromProgress at the
            // end of StopProgress restores it.
            attachToProgress();
        }

        private void _Generator_GeneratorStatusChanged(string action, int overallCount, int currentPosition, int actionIdx)
        {
            try
            {
                // Each change of the action string counts as one new step; repeated events for the
                // same action only move the bar.
                if ( _OldAction != action)
                {
                    this._StepCount ++;
                    _OldAction = action;
                }

                if( _LGProgressControl != null )
                {
                    // The action string serves as the string-table key, with the number of layout
                    // names and the action index passed along with it.
                    _LGProgressControl.Text = GuiManager.StringTable.Get(action, _Generator.LayoutNames.Length, actionIdx);
                    _LGProgressControl.Maximum = overallCount;
                    _LGProgressControl.Value = currentPosition;
                }
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            
        }
        
        private void Application_ProgressStep(SymeLor.GeoMarketing.Shared.Progress p)
        {
            // Execute blocks the UI thread, so pumping the message queue here lets the page
            // repaint and lets the Cancel button's click reach Wizard_CancelClicked.
            System.Windows.Forms.Application.DoEvents();
        }

        

        private void StopProgress()
        {
            this.StepTitle = _OldTitle;
            this.StepDescription = _OldDescription;
            // Removing a newly created delegate works because delegates compare equal by target
            // and method, so each -= undoes the matching += from StartProgress.
            _Generator.GeneratorStatusChanged -= new SymeLor.GeoMarketing.Gui.Generator.GeneratorStatusEventHandler(_Generator_GeneratorStatusChanged);
            this.Controls.Remove(this._LGProgressControl);
            // The field is nulled so that any later status event skips the update instead of
            // touching a disposed control.
            this._LGProgressControl.Dispose(); this._LGProgressControl=null;
            this.Wizard.DisableProgress();
            this.Wizard.CancelClicked-= new EventHandler (Wizard_CancelClicked);
            this._Generator.Project.Application.ProgressStep-= new ProgressHandler(Application_ProgressStep);
            detachFromProgress();
        }

        private void attachToProgress()
        {
            _OldIgnoreProgressEvents = _Generator.GuiManager.IgnoreProgressEvents(true);
        }

        private void detachFromProgress()
        {
            _Generator.GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                // Requests cancellation of the running generator; this can only be reached during
                // Execute because Application_ProgressStep pumps messages.
                this._Generator.Cancel();
            }
            catch(Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Maps a layer back to its position in the source map by key, because the combo box lists
        /// layers reversed and filtered. For map layers [A area, B line, C point], the combo holds
        /// [C, A], and choosing C gives 2. Returns -1 when no key matches.
        /// </summary>
        private int IndexOf(MapLayer ml)
        {
            for( int i=0; i<_Generator.SouceMap.MapLayers.Count; i++)
                {
                    if ( _Generator.SouceMap.MapLayers[i].Key== ml.Key)
                        return i;
                }
            return -1;
        }


        private void OnAnyListBoxMouseMove(object sender, MouseEventArgs e)
        {
            // show in tooltip what's under the cursor
            string tooltipText = "";
            if ( sender is ListBox)
            {
                // IndexFromPoint gives the item under the cursor, or -1 when there is none, such
                // as below the last item; the bounds check skips those positions.
                int index = ((ListBox)sender).IndexFromPoint(e.Location);
                if (index >= 0 && index < ((ListBox)sender).Items.Count)
                {
                    tooltipText = ((ListBox)sender).Items[index].ToString();
                }
            }
            else if (sender is CheckedListBox)
            {
                int index = ((CheckedListBox)sender).IndexFromPoint(e.Location);
                if (index >= 0 && index < ((CheckedListBox)sender).Items.Count)
                {
                    tooltipText = ((CheckedListBox)sender).Items[index].ToString();
                }
            }

            // The tooltip is set only when its text changes, which avoids setting it again on
            // every move over the same item.
            if (toolTip1.GetToolTip((Control)sender) != tooltipText)
            {
                toolTip1.SetToolTip((Control)sender, tooltipText);
            }
        }

        private void OnAnyListboxMouseLeave(object sender, EventArgs e)
        {
            // disable tooltip if cursor is out of listbox area
            if (toolTip1.GetToolTip((Control)sender) != "")
            {
                toolTip1.SetToolTip((Control)sender, "");
            }
        }
    }
}
