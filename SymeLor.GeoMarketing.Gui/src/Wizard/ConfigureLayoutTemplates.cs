/*
 * Lets the user tie the text, table and chart elements of each layout template to layer columns,
 * then either moves on or runs the generator. When the step is shown, each template is imported
 * once to build one match per element, and the matches are stored both in the generator's settings
 * and in a per-template list for display. Choosing a template fills the element list, and choosing
 * an element calls ShowMatch. ShowMatch shows the controls for that element's kind and sets them
 * while _Filling is true, so the change handlers write only real user edits into _Current. Chart
 * series columns stay in the DataSeriesConfig controls until UpdataDataSeriesColumns copies them,
 * which happens before another element is shown and before the step is left. Without HTML output,
 * validating the step runs Generator.Execute synchronously under a progress overlay that
 * StartProgress and StopProgress set up and take down in pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Layout generator step for the chosen template files: each text, table and chart element of
    /// a template can be tied to data, and the generator fills it per created layout. A text
    /// takes a column of the cut layer, a table the columns of a map layer, a chart a map layer,
    /// its name column and one column per symbol of each data series. The settings are kept in
    /// Generator.LayoutTemplateSettings, keyed by template path and element key.
    /// </summary>
    internal class ConfigureLayoutTemplates : BaseInteriorStep
    {
        private Label lbTemplate;
        private ComboBox cbTemplates;
        private Label lbElements;
        private ListBox lbElementList;
        private Label lbColumn;
        private ComboBox cbColumn;
        private Label lbMapLayer;
        private ComboBox cbMapLayer;
        private Label lbNameColumn;
        private ComboBox cbNameColumn;
        private CheckedListBox clbColumns;
        private Panel pnlSeries;
        /// <summary>
        /// Exists only between StartProgress and StopProgress and is null otherwise, which the
        /// status handler checks before using it.
        /// </summary>
        private LayoutGeneratorProgress _LGProgressControl;

        private Generator _Generator;
        /// <summary>Shown name and match of each element, per template path.</summary>
        private readonly Dictionary<string, List<KeyValuePair<string, Match>>> _Elements = new Dictionary<string, List<KeyValuePair<string, Match>>>();
        /// <summary>Symbols of each data series of a chart element's template chart.</summary>
        private readonly Dictionary<Match, RgSymbol[][]> _ChartSymbols = new Dictionary<Match, RgSymbol[][]>();
        /// <summary>
        /// The match whose settings the controls show and the handlers write to; null when no
        /// element is selected.
        /// </summary>
        private Match _Current;
        /// <summary>
        /// True while ShowMatch sets the controls, so the selection and check events that this
        /// raises do not overwrite the match.
        /// </summary>
        private bool _Filling;
        /// <summary>
        /// These three hold what StartProgress replaced, and StopProgress puts them back.
        /// </summary>
        private string _OldTitle;
        private string _OldDescription;
        private bool _OldIgnoreProgressEvents;

        /// <summary>
        /// ShowStep and the handlers read the generator without a null check, so it must be set
        /// before the step is shown.
        /// </summary>
        public Generator Generator
        {
            get { return _Generator; }
            set { _Generator = value; }
        }

        public ConfigureLayoutTemplates()
        {
            // Runs first so the labels exist before their texts are set.
            InitializeComponent();
            StepTitle = GuiManager.StringTable.Get("ConfigureLayoutTemplatesStepTitle");
            StepDescription = GuiManager.StringTable.Get("ConfigureLayoutTemplatesStepDescription");
            lbTemplate.Text = GuiManager.StringTable.Get("ConfigureLayoutTemplates_Template");
            lbElements.Text = GuiManager.StringTable.Get("ConfigureLayoutTemplates_Elements");
            lbColumn.Text = GuiManager.StringTable.Get("ConfigureLayoutTemplates_Column");
            lbMapLayer.Text = GuiManager.StringTable.Get("ConfigureLayoutTemplates_MapLayer");
            lbNameColumn.Text = GuiManager.StringTable.Get("ConfigureLayoutTemplates_NameColumn");
        }

        /// <summary>
        /// The column combo and the map layer combo share one place, and so do the column list and
        /// the name column combo; ShowMatch toggles visibility so only one element kind's controls
        /// show at a time.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbTemplate = new Label();
            this.cbTemplates = new ComboBox();
            this.lbElements = new Label();
            this.lbElementList = new ListBox();
            this.lbColumn = new Label();
            this.cbColumn = new ComboBox();
            this.lbMapLayer = new Label();
            this.cbMapLayer = new ComboBox();
            this.lbNameColumn = new Label();
            this.cbNameColumn = new ComboBox();
            this.clbColumns = new CheckedListBox();
            this.pnlSeries = new Panel();
            this.SuspendLayout();
            this.lbTemplate.Location = new Point(16, 72);
            this.lbTemplate.Size = new Size(120, 20);
            this.cbTemplates.Location = new Point(140, 70);
            this.cbTemplates.Size = new Size(276, 21);
            this.cbTemplates.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTemplates.Name = "cbTemplates";
            this.cbTemplates.SelectedIndexChanged += new EventHandler(this.cbTemplates_SelectedIndexChanged);
            this.lbElements.Location = new Point(16, 100);
            this.lbElements.Size = new Size(160, 20);
            this.lbElementList.Location = new Point(16, 122);
            this.lbElementList.Size = new Size(160, 160);
            this.lbElementList.Name = "lbElementList";
            this.lbElementList.SelectedIndexChanged += new EventHandler(this.lbElementList_SelectedIndexChanged);
            this.lbMapLayer.Location = new Point(190, 100);
            this.lbMapLayer.Size = new Size(226, 20);
            this.cbMapLayer.Location = new Point(190, 122);
            this.cbMapLayer.Size = new Size(226, 21);
            this.cbMapLayer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbMapLayer.DisplayMember = "Value";
            this.cbMapLayer.Name = "cbMapLayer";
            this.cbMapLayer.SelectedIndexChanged += new EventHandler(this.cbMapLayer_SelectedIndexChanged);
            this.lbColumn.Location = new Point(190, 100);
            this.lbColumn.Size = new Size(226, 20);
            this.cbColumn.Location = new Point(190, 122);
            this.cbColumn.Size = new Size(226, 21);
            this.cbColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbColumn.DisplayMember = "Value";
            this.cbColumn.Name = "cbColumn";
            this.cbColumn.SelectedIndexChanged += new EventHandler(this.cbColumn_SelectedIndexChanged);
            this.lbNameColumn.Location = new Point(190, 150);
            this.lbNameColumn.Size = new Size(226, 20);
            this.cbNameColumn.Location = new Point(190, 172);
            this.cbNameColumn.Size = new Size(226, 21);
            this.cbNameColumn.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbNameColumn.DisplayMember = "Value";
            this.cbNameColumn.Name = "cbNameColumn";
            this.cbNameColumn.SelectedIndexChanged += new EventHandler(this.cbNameColumn_SelectedIndexChanged);
            this.clbColumns.Location = new Point(190, 150);
            this.clbColumns.Size = new Size(226, 132);
            this.clbColumns.CheckOnClick = true;
            this.clbColumns.DisplayMember = "Value";
            this.clbColumns.Name = "clbColumns";
            this.clbColumns.ItemCheck += new ItemCheckEventHandler(this.clbColumns_ItemCheck);
            this.pnlSeries.Location = new Point(190, 200);
            this.pnlSeries.Size = new Size(226, 82);
            this.pnlSeries.AutoScroll = true;
            this.pnlSeries.Name = "pnlSeries";
            this.BackColor = Color.White;
            this.Controls.AddRange(new Control[] { lbTemplate, cbTemplates, lbElements, lbElementList, lbMapLayer, cbMapLayer, lbColumn, cbColumn, lbNameColumn, cbNameColumn, clbColumns, pnlSeries });
            this.Name = "ConfigureLayoutTemplates";
            this.NextStep = "HtmlBitmapAndFolder";
            this.PreviousStep = "LayoutsToCreate";
            this.ShowStep += new ShowStepEventHandler(this.ConfigureLayoutTemplates_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.ConfigureLayoutTemplates_ValidateStep);
            this.ResumeLayout(false);
        }

        #region Steps
        private void ConfigureLayoutTemplates_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                cbTemplates.Items.Clear();
                // The keys are copied because LoadTemplate assigns into the same dictionary, and
                // changing a dictionary while walking its Keys throws.
                foreach (string path in new List<string>(_Generator.LayoutTemplateSettings.Keys))
                {
                    // CreateLayoutTemplateSettings puts a null entry for each template; it is
                    // filled here from the template's elements, all of them untied at first.
                    if (_Generator.LayoutTemplateSettings[path] == null || !_Elements.ContainsKey(path))
                        LoadTemplate(path);
                    // The item's Key is the full path, used to look up _Elements, and its Value is
                    // the shown file name: "templates/Sales.xml" shows as "Sales".
                    cbTemplates.Items.Add(new KeyValuePair<string, string>(path, Path.GetFileNameWithoutExtension(path)));
                }
                cbTemplates.DisplayMember = "Value";
                // Setting the index fires cbTemplates_SelectedIndexChanged, which fills the
                // element list.
                if (cbTemplates.Items.Count > 0)
                    cbTemplates.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ConfigureLayoutTemplates_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // The columns of the shown chart live only in its series controls, so they are
                // copied into the match before the step is left.
                if (_Current is ChartMatch)
                    UpdataDataSeriesColumns();
                if (_Generator.CreateHtml)
                {
                    // With HTML output, generation waits for the HTML step; its previous step is
                    // pointed back here so Back returns to this step.
                    this.NextStep = "HtmlBitmapAndFolder";
                    this.Wizard.GetStep("HtmlBitmapAndFolder").PreviousStep = "ConfigureLayoutTemplates";
                }
                else
                {
                    StartProgress();
                    try
                    {
                        // A false result from Execute cancels, and the wizard stays on this step;
                        // the finally removes the overlay and the event handlers even if Execute
                        // throws.
                        e.Cancel = !_Generator.Execute();
                    }
                    finally
                    {
                        StopProgress();
                    }
                    this.NextStep = "GeneratorExecute";
                    this.Wizard.GetStep("GeneratorExecute").PreviousStep = "ConfigureLayoutTemplates";
                }
            }
            catch (Exception ex)
            {
                // An exception also keeps the wizard on this step.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

        /// <summary>
        /// Reads the text, table and chart elements of a template by importing it into the project
        /// for a moment; the imported layout is deleted again.
        /// </summary>
        private void LoadTemplate(string path)
        {
            // Settings are keyed by element key, while the list keeps shown names in page and
            // element order for the list box.
            Dictionary<int, Match> settings = new Dictionary<int, Match>();
            List<KeyValuePair<string, Match>> elements = new List<KeyValuePair<string, Match>>();
            Layout layout = null;
            FileStream fs = null;
            try
            {
                fs = File.Open(path, FileMode.Open, FileAccess.Read);
                layout = _Generator.Project.ImportLayout(fs, _Generator.Folder);
                _Generator.Project.LoadResource(layout);
                // Every page is scanned; ElementIndex is the index within its own page, so only
                // the element key tells apart elements on different pages.
                for (int j = 0; j < layout.PageCount; j++)
                {
                    Page page = layout.GetPage(j);
                    for (int i = 0; i < page.ElementCount; i++)
                    {
                        LayoutElement element = page.Element(i);
                        Match match;
                        string name;
                        if (element is TextElement)
                        {
                            match = new TextboxMatch();
                            // A text element is listed by its template text.
                            name = GuiManager.StringTable.Get("ConfigureLayoutTemplates_TextElement", ((TextElement)element).Text);
                        }
                        else if (element is TableElement)
                        {
                            match = new TableMatch();
                            // The number is the element's position among all listed elements, not
                            // among tables: after two texts, a table is named with 3.
                            name = GuiManager.StringTable.Get("ConfigureLayoutTemplates_TableElement", elements.Count + 1);
                        }
                        else if (element is ChartElement)
                        {
                            ChartMatch chartMatch = new ChartMatch();
                            ChartPresentationDescription15 chart = ((ChartElement)element).ChartPresentationDescription15;
                            // Each data series has one symbol array and one preset array of column
                            // keys; the template's own keys become the match's first ColumnKeys.
                            RgSymbol[][] symbols = new RgSymbol[chart.DataSeries.Length][];
                            chartMatch.ColumnKeys = new string[chart.DataSeries.Length][];
                            for (int s = 0; s < symbols.Length; s++)
                            {
                                symbols[s] = chart.DataSeries[s].Symbols;
                                chartMatch.ColumnKeys[s] = chart.DataSeries[s].ColumnKeys;
                            }
                            // Kept by match object, and later used to size ColumnKeys and to build
                            // one DataSeriesConfig per series.
                            _ChartSymbols[chartMatch] = symbols;
                            match = chartMatch;
                            name = GuiManager.StringTable.Get("ConfigureLayoutTemplates_ChartElement", elements.Count + 1);
                        }
                        else
                        {
                            // Other element kinds are neither listed nor put into the settings.
                            continue;
                        }
                        match.ElementIndex = i;
                        match.ElementKey = element.Key;
                        settings[element.Key] = match;
                        elements.Add(new KeyValuePair<string, Match>(name, match));
                    }
                }
            }
            catch (Exception)
            {
                // Control then falls through to the assignments below, so the template keeps
                // whatever elements were read before the failure, possibly none.
                GuiMessages.ShowError(GuiManager.StringTable.Get("LayoutGeneratorFailedToLoadTemplateFile", path));
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                if (layout != null)
                {
                    // an open layout cannot be deleted; a closed one never saved is gone with its closing
                    string key = layout.Key;
                    _Generator.Project.CloseResource(layout);
                    if (_Generator.Project.Layouts[key] != null)
                        _Generator.Project.DeleteResource(layout);
                }
            }
            // A non-null entry stops ShowStep from loading this template again, including one
            // whose load failed.
            _Generator.LayoutTemplateSettings[path] = settings;
            _Elements[path] = elements;
        }

        #region Eventhandlers
        private void cbTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                lbElementList.Items.Clear();
                // Items are the name–match pairs, so the shown text is the name.
                lbElementList.DisplayMember = "Key";
                if (cbTemplates.SelectedItem != null)
                {
                    foreach (KeyValuePair<string, Match> element in _Elements[((KeyValuePair<string, string>)cbTemplates.SelectedItem).Key])
                        lbElementList.Items.Add(element);
                }
                // Selecting fires lbElementList_SelectedIndexChanged, which calls ShowMatch; with
                // no elements, ShowMatch(null) hides every element control.
                if (lbElementList.Items.Count > 0)
                    lbElementList.SelectedIndex = 0;
                else
                    ShowMatch(null);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void lbElementList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The series controls are disposed by ShowMatch, so their columns must be copied
                // into the outgoing chart match first.
                if (_Current is ChartMatch)
                    UpdataDataSeriesColumns();
                ShowMatch(lbElementList.SelectedItem == null ? null : ((KeyValuePair<string, Match>)lbElementList.SelectedItem).Value);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            TextboxMatch match = _Current as TextboxMatch;
            if (_Filling || match == null)
                return;
            // The first entry stands for "no column": the text keeps the template's text.
            match.MatchColumn = cbColumn.SelectedIndex > 0;
            // The selected item's Key is the column key of the cut layer.
            match.ColumnKey = match.MatchColumn ? ((KeyValuePair<string, string>)cbColumn.SelectedItem).Key : null;
        }

        private void cbMapLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Without _Filling, setting the selection inside ShowMatch would land here and reset
            // the columns it had just shown.
            if (_Filling || _Current == null || cbMapLayer.SelectedItem == null)
                return;
            try
            {
                string mapLayerKey = ((KeyValuePair<string, string>)cbMapLayer.SelectedItem).Key;
                // Column choices belong to the old layer and are dropped; a table stays untied
                // until a column is checked.
                if (_Current is TableMatch)
                {
                    ((TableMatch)_Current).MapLayerKey = mapLayerKey;
                    ((TableMatch)_Current).ColumnKeys = new string[0];
                    ((TableMatch)_Current).MatchColumn = false;
                }
                else if (_Current is ChartMatch)
                {
                    ChartMatch chartMatch = (ChartMatch)_Current;
                    chartMatch.MapLayerKey = mapLayerKey;
                    chartMatch.NameColumnKey = null;
                    // Each series gets a null entry, so each DataSeriesConfig starts without
                    // columns for the new layer.
                    chartMatch.ColumnKeys = new string[_ChartSymbols[chartMatch].Length][];
                }
                // Refills the column lists from the newly chosen layer.
                ShowMatch(_Current);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void cbNameColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChartMatch match = _Current as ChartMatch;
            // Only string columns are offered, and there is no empty entry, so the name column can
            // be cleared only by changing the layer.
            if (_Filling || match == null || cbNameColumn.SelectedItem == null)
                return;
            match.NameColumnKey = ((KeyValuePair<string, string>)cbNameColumn.SelectedItem).Key;
        }

        private void clbColumns_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            TableMatch match = _Current as TableMatch;
            if (_Filling || match == null)
                return;
            List<string> keys = new List<string>();
            for (int i = 0; i < clbColumns.Items.Count; i++)
            {
                // ItemCheck fires before the state changes, so the clicked item uses NewValue and
                // the others use their current state. With A checked, clicking C gives [A, C];
                // unchecking A after that gives [C].
                bool isChecked = i == e.Index ? e.NewValue == CheckState.Checked : clbColumns.GetItemChecked(i);
                if (isChecked)
                    keys.Add(((KeyValuePair<string, string>)clbColumns.Items[i]).Key);
            }
            match.ColumnKeys = keys.ToArray();
            // A table counts as tied only while at least one column is checked.
            match.MatchColumn = keys.Count > 0;
        }
        #endregion

        /// <summary>
        /// Takes the columns chosen in the data series lists into the shown chart element's match;
        /// the lists call it when one of their columns changes.
        /// </summary>
        public void UpdataDataSeriesColumns()
        {
            ChartMatch match = _Current as ChartMatch;
            Layer layer = MatchLayer(match == null ? null : match.MapLayerKey);
            // With no chart shown, or no layer chosen or found, the match is left as it is.
            if (match == null || layer == null)
                return;
            // A missing array is replaced by one null entry per series of the template chart.
            string[][] columnKeys = match.ColumnKeys ?? new string[_ChartSymbols[match].Length][];
            foreach (Control control in pnlSeries.Controls)
            {
                if (control is DataSeriesConfig)
                    ((DataSeriesConfig)control).GetChartColumns(layer, ref columnKeys);
            }
            match.ColumnKeys = columnKeys;
            // Set whenever a layer is found, even if no series has a column.
            match.MatchColumn = true;
        }

        /// <summary>
        /// Searches the child map layers of the source map's root by key and returns null for a
        /// null key or a key that is no longer present.
        /// </summary>
        private Layer MatchLayer(string mapLayerKey)
        {
            if (mapLayerKey == null)
                return null;
            foreach (MapLayer ml in _Generator.SouceMap.ElementRoot.GetChildMapLayers())
            {
                if (ml.Key == mapLayerKey)
                    return ml.Layer;
            }
            return null;
        }

        /// <summary>Shows the controls of an element's kind, set to its match.</summary>
        private void ShowMatch(Match match)
        {
            // Reset in the finally, so a throw while filling cannot leave the handlers muted.
            _Filling = true;
            try
            {
                _Current = match;
                bool isText = match is TextboxMatch, isTable = match is TableMatch, isChart = match is ChartMatch;
                lbColumn.Visible = cbColumn.Visible = isText;
                lbMapLayer.Visible = cbMapLayer.Visible = isTable || isChart;
                clbColumns.Visible = isTable;
                lbNameColumn.Visible = cbNameColumn.Visible = pnlSeries.Visible = isChart;
                // Removing controls changes the collection being walked, so a snapshot is walked
                // instead; removed series controls are disposed.
                foreach (Control control in ToList(pnlSeries.Controls))
                {
                    pnlSeries.Controls.Remove(control);
                    control.Dispose();
                }

                if (isText)
                {
                    TextboxMatch textMatch = (TextboxMatch)match;
                    cbColumn.Items.Clear();
                    // The first entry, with a null key, means no column and is selected unless a
                    // string column of the cut layer matches the stored key.
                    cbColumn.Items.Add(new KeyValuePair<string, string>(null, GuiManager.StringTable.Get("ConfigureLayoutTemplates_NoColumn")));
                    cbColumn.SelectedIndex = 0;
                    foreach (Column c in _Generator.CutLayer.Columns)
                    {
                        if (c.Type != LayerColumnType.String)
                            continue;
                        cbColumn.Items.Add(new KeyValuePair<string, string>(c.Key, c.Name));
                        if (textMatch.MatchColumn && c.Key == textMatch.ColumnKey)
                            cbColumn.SelectedIndex = cbColumn.Items.Count - 1;
                    }
                }
                else if (isTable || isChart)
                {
                    string mapLayerKey = isTable ? ((TableMatch)match).MapLayerKey : ((ChartMatch)match).MapLayerKey;
                    cbMapLayer.Items.Clear();
                    foreach (MapLayer ml in _Generator.SouceMap.ElementRoot.GetChildMapLayers())
                    {
                        cbMapLayer.Items.Add(new KeyValuePair<string, string>(ml.Key, ml.Layer.Name));
                        // If the stored layer is not among the map layers, nothing is selected and
                        // MatchLayer returns null, so the column lists stay empty.
                        if (ml.Key == mapLayerKey)
                            cbMapLayer.SelectedIndex = cbMapLayer.Items.Count - 1;
                    }
                    Layer layer = MatchLayer(mapLayerKey);
                    if (isTable)
                    {
                        string[] keys = ((TableMatch)match).ColumnKeys ?? new string[0];
                        clbColumns.Items.Clear();
                        if (layer != null)
                        {
                            foreach (Column c in layer.Columns)
                                clbColumns.Items.Add(new KeyValuePair<string, string>(c.Key, c.Name), Array.IndexOf(keys, c.Key) >= 0);
                        }
                    }
                    else
                    {
                        ChartMatch chartMatch = (ChartMatch)match;
                        cbNameColumn.Items.Clear();
                        if (layer != null)
                        {
                            foreach (Column c in layer.Columns)
                            {
                                if (c.Type != LayerColumnType.String)
                                    continue;
                                cbNameColumn.Items.Add(new KeyValuePair<string, string>(c.Key, c.Name));
                                if (c.Key == chartMatch.NameColumnKey)
                                    cbNameColumn.SelectedIndex = cbNameColumn.Items.Count - 1;
                            }
                            RgSymbol[][] symbols = _ChartSymbols[chartMatch];
                            // Top-docked controls added later sit above earlier ones, so adding
                            // from the last series down leaves series 0 at the top.
                            for (int s = symbols.Length - 1; s >= 0; s--)
                            {
                                DataSeriesConfig config = new DataSeriesConfig();
                                config.Dock = DockStyle.Top;
                                pnlSeries.Controls.Add(config);
                                // Each config gets its series' symbols, its index, the layer and
                                // that series' stored keys, or null when the match has none.
                                config.Initialize(symbols[s], s, layer, chartMatch.ColumnKeys == null ? null : chartMatch.ColumnKeys[s]);
                            }
                        }
                    }
                }
            }
            finally
            {
                _Filling = false;
            }
        }

        /// <summary>
        /// Copies the collection so it can be changed while the copy is walked.
        /// </summary>
        private static List<Control> ToList(Control.ControlCollection controls)
        {
            List<Control> list = new List<Control>();
            foreach (Control c in controls)
                list.Add(c);
            return list;
        }

        #region Progress
        private void StartProgress()
        {
            // The step title and description are swapped for a calculating title until
            // StopProgress restores them.
            _OldTitle = StepTitle;
            _OldDescription = StepDescription;
            StepTitle = GuiManager.StringTable.Get("LayoutGenerator_Calculating");
            StepDescription = "";
            _Generator.GeneratorStatusChanged += new Generator.GeneratorStatusEventHandler(_Generator_GeneratorStatusChanged);
            _LGProgressControl = new LayoutGeneratorProgress();
            _LGProgressControl.Dock = DockStyle.Fill;
            _LGProgressControl.Name = "progressControl1";
            // Fill docking and BringToFront make the progress control cover the step's own
            // controls while Execute runs.
            Controls.Add(_LGProgressControl);
            _LGProgressControl.BringToFront();
            _LGProgressControl.Text = "";
            _LGProgressControl.Maximum = 1;
            _LGProgressControl.Value = 0;
            Wizard.EnableProgress();
            Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
            // Each handler added here is removed in StopProgress; a new delegate of the same
            // target and method compares equal, so the removals match.
            _Generator.Project.Application.ProgressStep += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStep);
            Refresh();
            // Keeps the previous setting so StopProgress can restore it.
            _OldIgnoreProgressEvents = _Generator.GuiManager.IgnoreProgressEvents(true);
        }

        private void StopProgress()
        {
            StepTitle = _OldTitle;
            StepDescription = _OldDescription;
            _Generator.GeneratorStatusChanged -= new Generator.GeneratorStatusEventHandler(_Generator_GeneratorStatusChanged);
            Controls.Remove(_LGProgressControl);
            _LGProgressControl.Dispose();
            _LGProgressControl = null;
            Wizard.DisableProgress();
            Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
            _Generator.Project.Application.ProgressStep -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Application_ProgressStep);
            _Generator.GuiManager.IgnoreProgressEvents(_OldIgnoreProgressEvents);
        }

        private void Application_ProgressStep(SymeLor.GeoMarketing.Shared.Progress p)
        {
            // Execute runs on the UI thread, so pumping messages on each step keeps the window
            // painting and lets a Cancel click reach Wizard_CancelClicked.
            System.Windows.Forms.Application.DoEvents();
        }

        private void Wizard_CancelClicked(object sender, EventArgs e)
        {
            _Generator.Cancel();
        }

        private void _Generator_GeneratorStatusChanged(string action, int overallCount, int currentPosition, int actionIdx)
        {
            if (_LGProgressControl == null)
                return;
            // The action is a string table key, formatted with the number of layout names and the
            // action index.
            _LGProgressControl.Text = GuiManager.StringTable.Get(action, _Generator.LayoutNames.Length, actionIdx);
            _LGProgressControl.Maximum = overallCount;
            _LGProgressControl.Value = currentPosition;
        }
        #endregion
    }
}
