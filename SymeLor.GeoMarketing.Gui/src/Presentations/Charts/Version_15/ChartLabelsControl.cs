/*
 * A user control that edits the labelling settings of a chart description: the label type, label
 * position and Y axis of each data series, the X axis label type, the label font, the column used
 * for object names and whether each Y axis is drawn. One of the two Init overloads must run first.
 * It records whether the chart belongs to a map layer or a document and then fills every control
 * from the description through initControls, which ChartTypeChanged, DataSeriesChanged and
 * ObjectModeChanged also rerun. While the controls are filled, a flag mutes the handlers. At other
 * times each handler writes the user's choice straight into the object returned by getChartData
 * and raises ParamsChanged. The data series combo lists one entry per series, and when allowed it
 * adds an "all" entry at the index equal to the series count, so an edit made there applies to
 * every series.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15
{
    internal partial class ChartLabelsControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Description edited in map layer mode; only Init(ChartPresentationDescription15) sets it.
        /// </summary>
        private ChartPresentationDescription15 _chartData = null;
        /// <summary>
        /// Document chart wrapper. In document mode its Description is the edited data, and its
        /// DataSource supplies the layer whose columns fill the object name combo.
        /// </summary>
        private DocumentChartData _documentChartData = null;

        /// <summary>
        /// Selects which field getChartData reads and whether object name columns apply. Until an
        /// Init call it stays Unknown, and getChartData then returns null.
        /// </summary>
        private ChartControl.ChartContainerType _containerType = ChartControl.ChartContainerType.Unknown;
        /// <summary>
        /// Cleared while initControls repopulates the controls. Setting SelectedIndex or Checked
        /// from code then is not taken as a user edit, which matters most for the check boxes,
        /// whose CheckedChanged also fires on changes made by code.
        /// </summary>
        private bool _controlEventListenersEnabled = true;

        /// <summary>
        /// Raised through chartDataChanged after a user edit has been written into the description;
        /// the sender is this control and the event args are null.
        /// </summary>
        public event System.EventHandler ParamsChanged;




        public ChartLabelsControl()
        {
            InitializeComponent();



            // Because of this early return, none of the handlers below are attached when
            // GuiManager.Instance is null, so the control displays but edits nothing.
            if (GuiManager.Instance == null)
                return;   // No event handlers in designer mode

            // The combos use SelectionChangeCommitted, which fires only for choices the user
            // makes, not when code sets SelectedIndex; only the check boxes need the flag to
            // ignore changes made by code.
            this.cmbDataSeries.SelectionChangeCommitted += handle_cmbDataSeries_SelectionChangeCommitted;
            this.cmbLabelTypes.SelectionChangeCommitted += handle_cmbLabelTypes_SelectionChangeCommitted;
            this.cmbLabelPositions.SelectionChangeCommitted += handle_cmbLabelPositions_SelectionChangeCommitted;
            this.cmbYAxis.SelectionChangeCommitted += handle_cmbYAxis_SelectionChangeCommitted;
            this.btnChooseFont.Click += handle_btnChooseFont_Click;
            this.cmbXAxisLabelTypes.SelectionChangeCommitted += handle_cmbXAxisLabelType_SelectionChangeCommitted;
            this.cmbObjectNameColumns.SelectionChangeCommitted += handle_cmbObjectNameColumns_SelectionChangeCommitted;
            this.ckbDrawPrimaryYAxis.CheckedChanged += handle_ckbDrawPrimaryYAxis_CheckedChanged;
            this.ckbDrawSecondaryYAxis.CheckedChanged += handle_ckbDrawSecondaryYAxis_CheckedChanged;
        }




        /// <summary>
        /// Map layer mode: the object name column controls stay disabled. Call this or the other
        /// overload before any other public method, because initControls reads the description at
        /// once.
        /// </summary>
        public void Init(ChartPresentationDescription15 chartData)
        {
            _containerType = ChartControl.ChartContainerType.MapLayer;
            _chartData = chartData;

            initContainerSpecific();
            initControls();
        }

        /// <summary>
        /// Document mode: the object name column combo is filled from the columns of the layer
        /// behind the document's data source.
        /// </summary>
        public void Init(DocumentChartData documentChartData)
        {
            _containerType = ChartControl.ChartContainerType.Document;
            _documentChartData = documentChartData;

            initContainerSpecific();
            initControls();
        }

        /// <summary>
        /// Each of these notifications rebuilds all controls from the description. The current data
        /// series selection is kept when its index still exists.
        /// </summary>
        public void ChartTypeChanged()
        {
            initControls();
        }

        public void DataSeriesChanged()
        {
            initControls();
        }

        public void ObjectModeChanged()
        {
            initControls();
        }

        public bool HasAnyTextboxFocus()
        {
            // We don't have any ranges fields, so always return false
            return false;
        }




        /// <summary>
        /// Rebuilds the data series combo first, then the series-specific combos for the chosen
        /// entry, the X axis label types, the object name columns and the axis check boxes, all
        /// with handlers muted. Any exception is reported through GuiTools, and the finally block
        /// turns the handlers back on even after a failure.
        /// </summary>
        private void initControls()
        {
            int comboSelectedIndex = -1;
            ChartLabelType[] availableLabelTypesOfX = null;
            // Null if no Init call has run; the first dereference then throws and ends up in the
            // catch block.
            ChartPresentationDescription15 chartData = this.getChartData();


            _controlEventListenersEnabled = false;

            try
            {
                // -----------------------------------------
                // Data series combo box
                // -----------------------------------------
                int preSelectedIndex = this.cmbDataSeries.SelectedIndex;

                // The selected index was captured before this Clear, because clearing the items
                // resets the selection to -1.
                this.cmbDataSeries.Items.Clear();

                if (chartData.DataSeries.Length == 1)
                {
                    // With a single series only the all entry exists, at index 0. Since 0 is below
                    // the series count, later code treats it as series 0, which gives the same
                    // result as editing all series.
                    this.cmbDataSeries.Items.Add(GuiStrings.ChartLabelControl_AllDataSeries);
                }
                else
                {
                    for (int i = 0; i < chartData.DataSeries.Length; i++)
                    {
                        // Entries are the default name plus a 1-based ordinal. For example, series
                        // index 2 named "Sales" becomes DefaultName + "3 (Sales)". The custom name
                        // is appended only when it is non-null, non-empty and differs from
                        // DefaultName.
                        string name = ChartDataSeries.DefaultName + (i + 1).ToString();
                        if (chartData.DataSeries[i].Name != ChartDataSeries.DefaultName &&
                            chartData.DataSeries[i].Name != "" && chartData.DataSeries[i].Name != null)
                        {
                            name += " (" + chartData.DataSeries[i].Name + ")";
                        }
                        this.cmbDataSeries.Items.Add(name);
                    }

                    // The all entry goes last, at index DataSeries.Length, and every handler
                    // detects it by comparing the index against that length.
                    if (chartData.CanSetLabelPropertiesForAllDataSeries())
                        this.cmbDataSeries.Items.Add(GuiStrings.ChartLabelControl_AllDataSeries);
                }
                    

                if (this.cmbDataSeries.Items.Count > 0)
                {
                    // The earlier selection is restored only if it is still in range. For example,
                    // index 3 (the all entry with three series) after a drop to two series leaves
                    // three items, so index 3 is out of range and the first entry is chosen.
                    if (preSelectedIndex >= 0 && preSelectedIndex < this.cmbDataSeries.Items.Count)
                        this.cmbDataSeries.SelectedIndex = preSelectedIndex;
                    else
                        this.cmbDataSeries.SelectedIndex = 0;
                }


                // Math.Max passes 0 when the combo ended up with no selection.
                initDataSeriesControls(System.Math.Max(0, this.cmbDataSeries.SelectedIndex));





                // -----------------------------------------
                // X axis label type
                // -----------------------------------------
                if (chartData.XAxisLabelTypeAllowed)
                {
                    // The combo is rebuilt only when an X axis label type is allowed; when it is
                    // not allowed, the controls are only disabled and keep their old items.
                    comboSelectedIndex = -1;
                    availableLabelTypesOfX = chartData.AvailableXAxisLabelTypes;

                    this.cmbXAxisLabelTypes.Enabled = true;
                    this.lblXAxisLabelType.Enabled = true;

                    this.cmbXAxisLabelTypes.Items.Clear();

                    for (int i = 0; i < availableLabelTypesOfX.Length; i++)
                    {
                        int index = this.cmbXAxisLabelTypes.Items.Add(this.getTextOfLabelType(availableLabelTypesOfX[i]));

                        // If the current X axis label type is not among the available types, the
                        // combo is left with no selection after the Clear.
                        if (availableLabelTypesOfX[i] == chartData.XAxisLabelType)
                            comboSelectedIndex = index;
                    }

                    if (comboSelectedIndex != -1)
                        this.cmbXAxisLabelTypes.SelectedIndex = comboSelectedIndex;
                }
                else
                {
                    this.cmbXAxisLabelTypes.Enabled = false;
                    this.lblXAxisLabelType.Enabled = false;
                }


                // -----------------------------------------
                // Object name columns
                // -----------------------------------------
                if (_containerType == ChartControl.ChartContainerType.MapLayer)
                {
                    this.lblObjectNameColumns.Enabled = false;
                    this.cmbObjectNameColumns.Enabled = false;
                }
                else if (_containerType == ChartControl.ChartContainerType.Document)
                {
                    this.lblObjectNameColumns.Enabled = true;
                    this.cmbObjectNameColumns.Enabled = true;

                    this.cmbObjectNameColumns.Items.Clear();

                    // Null when the data source is neither a MapLayer nor a Layer; the combo then
                    // stays empty.
                    Layer chartLayer = this.getDocumentChartLayer();

                    if (chartLayer != null)
                    {
                        UnloadedColumnCollection unloadedColumns = chartLayer.GetUnloadedColumns();
                        UnloadedColumn idColumn = null;

                        comboSelectedIndex = -1;

                        for (int i = 0; i < unloadedColumns.Count; i++)
                        {
                            // The UnloadedColumn objects themselves are stored as items, and the
                            // ComboBox displays them by their ToString. Handlers cast SelectedItem
                            // back to UnloadedColumn to read its Key.
                            this.cmbObjectNameColumns.Items.Add(unloadedColumns[i]);

                            // A column whose key matches the stored object name key wins.
                            // Otherwise the selection falls back to an ID column, and if several
                            // columns are ID columns the last one is used.
                            if (unloadedColumns[i].Key == _documentChartData.Description.ObjectNameColumnKey)
                                comboSelectedIndex = i;

                            if (unloadedColumns[i].IsIdColumn)
                                idColumn = unloadedColumns[i];
                        }

                        // If neither the key nor an ID column matched, the combo keeps no
                        // selection.
                        if (comboSelectedIndex >= 0 && comboSelectedIndex < this.cmbObjectNameColumns.Items.Count)
                        {
                            this.cmbObjectNameColumns.SelectedIndex = comboSelectedIndex;
                        }
                        else if (idColumn != null)
                        {
                            this.cmbObjectNameColumns.SelectedItem = idColumn;
                        }
                    }

                    // Overrides the enabling done above: the combo stays enabled only when the X
                    // axis or at least one series uses ObjectNames labels.
                    this.updateObjectNameColumnsCombo();
                }


                // -----------------------------------------
                // DrawYAxis checkboxes
                // -----------------------------------------
                if (chartData.DrawPrimaryYAxisAllowed && chartData.UsesPrimaryAxis)
                {
                    this.ckbDrawPrimaryYAxis.Enabled = true;
                    // Setting Checked raises CheckedChanged, which the cleared flag makes the
                    // handler ignore.
                    this.ckbDrawPrimaryYAxis.Checked = chartData.DrawPrimaryYAxis;
                }
                else
                {
                    // Disabling leaves the box's Checked state as it was, so it can show a stale
                    // value.
                    this.ckbDrawPrimaryYAxis.Enabled = false;
                }

                if (chartData.DrawSecondaryYAxisAllowed && chartData.UsesSecondaryAxis)
                {
                    this.ckbDrawSecondaryYAxis.Enabled = true;
                    this.ckbDrawSecondaryYAxis.Checked = chartData.DrawSecondaryYAxis;
                }
                else
                {
                    this.ckbDrawSecondaryYAxis.Enabled = false;
                }
            }
            catch (System.Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _controlEventListenersEnabled = true;
            }

            return;
        }

        /// <summary>
        /// Fills the label type, label position and Y axis combos either for one series or, when
        /// the index is at least the series count, for all series together. In all mode each combo
        /// selects the value shared by every series, or shows no selection when the series differ.
        /// The offered choices in that mode come from the first series only.
        /// </summary>
        private void initDataSeriesControls(int dataSeriesIndex)
        {
            int comboSelectedIndex = -1;
            ChartPresentationDescription15 chartData = this.getChartData();
            bool selectAllEntryChosen = (dataSeriesIndex >= chartData.DataSeries.Length);


            // -----------------------------------------
            // Label types combo box:
            // -----------------------------------------
            if (selectAllEntryChosen)
            {
                // The Invalid sentinel marks disagreement. For example, label types Values,
                // Values, None break the loop at i = 2 with Invalid, and unless Invalid is among
                // the available types, no item matches below.
                ChartLabelType commonLabelType = chartData.DataSeries[0].LabelType;
                for (int i = 1; i < chartData.DataSeries.Length; i++)
                {
                    if (commonLabelType != chartData.DataSeries[i].LabelType)
                    {
                        commonLabelType = ChartLabelType.Invalid;
                        break;
                    }
                }

                ChartLabelType[] availableLabelTypes = chartData.DataSeries[0].AvailableLabelTypes;

                this.cmbLabelTypes.Items.Clear();
                comboSelectedIndex = -1;

                for (int i = 0; i < availableLabelTypes.Length; i++)
                {
                    // Items.Add returns the position of the new item, and that index is kept for
                    // the match so the selection points at the right caption.
                    int index = this.cmbLabelTypes.Items.Add(this.getTextOfLabelType(availableLabelTypes[i]));

                    if (availableLabelTypes[i] == commonLabelType)
                        comboSelectedIndex = index;
                }

                if (comboSelectedIndex != -1)
                    this.cmbLabelTypes.SelectedIndex = comboSelectedIndex;
            }
            else
            {
                ChartLabelType[] availableLabelTypes = chartData.DataSeries[dataSeriesIndex].AvailableLabelTypes;

                this.cmbLabelTypes.Items.Clear();
                comboSelectedIndex = -1;

                for (int i = 0; i < availableLabelTypes.Length; i++)
                {
                    int index = this.cmbLabelTypes.Items.Add(this.getTextOfLabelType(availableLabelTypes[i]));

                    if (availableLabelTypes[i] == chartData.DataSeries[dataSeriesIndex].LabelType)
                        comboSelectedIndex = index;
                }

                if (comboSelectedIndex != -1)
                    this.cmbLabelTypes.SelectedIndex = comboSelectedIndex;
            }


            // -----------------------------------------
            // Label positions combo box:
            // -----------------------------------------
            if (selectAllEntryChosen)
            {
                ChartLabelPosition commonLabelPosition = chartData.DataSeries[0].LabelPosition;
                for (int i = 1; i < chartData.DataSeries.Length; i++)
                {
                    if (commonLabelPosition != chartData.DataSeries[i].LabelPosition)
                    {
                        commonLabelPosition = ChartLabelPosition.Invalid;
                        break;
                    }
                }

                ChartLabelPosition[] availableLabelPositions = chartData.DataSeries[0].AvailableLabelPositions;

                this.cmbLabelPositions.Items.Clear();
                comboSelectedIndex = -1;

                for (int i = 0; i < availableLabelPositions.Length; i++)
                {
                    int index = this.cmbLabelPositions.Items.Add(this.getTextOfLabelPosition(availableLabelPositions[i]));

                    if (availableLabelPositions[i] == commonLabelPosition)
                        comboSelectedIndex = index;
                }

                if (comboSelectedIndex != -1)
                    this.cmbLabelPositions.SelectedIndex = comboSelectedIndex;
            }
            else
            {
                comboSelectedIndex = -1;

                this.cmbLabelPositions.Items.Clear();

                ChartLabelPosition[] availableLabelPositions =
                    chartData.DataSeries[dataSeriesIndex].AvailableLabelPositions;

                for (int i = 0; i < availableLabelPositions.Length; i++)
                {
                    // Here the loop index serves as the item index; this holds because the list
                    // was just cleared and items are appended in order.
                    this.cmbLabelPositions.Items.Add(this.getTextOfLabelPosition(availableLabelPositions[i]));

                    if (chartData.DataSeries[dataSeriesIndex].LabelPosition == availableLabelPositions[i])
                        comboSelectedIndex = i;
                }

                if (comboSelectedIndex != -1)
                    this.cmbLabelPositions.SelectedIndex = comboSelectedIndex;
            }


            // -----------------------------------------
            // YAxis combo box:
            // -----------------------------------------
            this.cmbYAxis.Items.Clear();

            // The Y axis combo always holds exactly two items, Primary at index 0 and Secondary at
            // index 1, and the SelectedIndex values below depend on that order.
            this.cmbYAxis.Items.Add(this.getTextOfYAxisType(ChartDataSeries.YAxisType.Primary));
            this.cmbYAxis.Items.Add(this.getTextOfYAxisType(ChartDataSeries.YAxisType.Secondary));

            if (selectAllEntryChosen)
            {
                ChartDataSeries.YAxisType commonAxisType = chartData.DataSeries[0].YAxis;
                for (int i = 1; i < chartData.DataSeries.Length; i++)
                {
                    if (chartData.DataSeries[i].YAxis != commonAxisType)
                    {
                        commonAxisType = ChartDataSeries.YAxisType.Invalid;
                        break;
                    }
                }

                // Series on mixed axes give Invalid, which leaves the combo with no selection.
                if (commonAxisType == ChartDataSeries.YAxisType.Primary)
                    this.cmbYAxis.SelectedIndex = 0;
                else if (commonAxisType == ChartDataSeries.YAxisType.Secondary)
                    this.cmbYAxis.SelectedIndex = 1;
            }
            else
            {
                // Any value other than Primary selects index 1, the secondary axis.
                if (chartData.DataSeries[dataSeriesIndex].YAxis == ChartDataSeries.YAxisType.Primary)
                    this.cmbYAxis.SelectedIndex = 0;
                else
                    this.cmbYAxis.SelectedIndex = 1;
            }

            // The axis assignment can be edited only when both axes may be drawn.
            if (chartData.DrawPrimaryYAxisAllowed && chartData.DrawSecondaryYAxisAllowed)
            {
                this.lblYAxis.Enabled = true;
                this.cmbYAxis.Enabled = true;
            }
            else
            {
                this.lblYAxis.Enabled = false;
                this.cmbYAxis.Enabled = false;
            }

            return;
        }

        /// <summary>
        /// Sets the enabled state of the object name controls from the container type and leaves
        /// them untouched for Unknown. In document mode, initControls then decides the final state
        /// through updateObjectNameColumnsCombo.
        /// </summary>
        private void initContainerSpecific()
        {
            if (_containerType == ChartControl.ChartContainerType.MapLayer)
            {
                this.lblObjectNameColumns.Enabled = false;
                this.cmbObjectNameColumns.Enabled = false;
            }
            else if (_containerType == ChartControl.ChartContainerType.Document)
            {
                this.lblObjectNameColumns.Enabled = true;
                this.cmbObjectNameColumns.Enabled = true;
            }
        }




        /// <summary>
        /// Returns the description being edited: the map layer's own description, or the
        /// Description of the document chart. For Unknown it returns null.
        /// </summary>
        private ChartPresentationDescription15 getChartData()
        {
            if (_containerType == ChartControl.ChartContainerType.MapLayer)
                return _chartData;

            if (_containerType == ChartControl.ChartContainerType.Document)
                return _documentChartData.Description;

            return null;
        }

        private void chartDataChanged()
        {
            // The event is invoked only when someone has subscribed.
            if (this.ParamsChanged != null)
                this.ParamsChanged(this, null);
        }

        /// <summary>
        /// When the combo is hidden, edits go to series 0. When it is visible but nothing is
        /// selected, -1 is returned, and the handlers then do nothing.
        /// </summary>
        private int getSelectedDataSeriesIndex()
        {
            if (this.cmbDataSeries.Visible)
                return this.cmbDataSeries.SelectedIndex;
            
            return 0;
        }

        /// <summary>
        /// A MapLayer is checked first and yields its inner Layer; a bare Layer is returned as is,
        /// and any other source yields null.
        /// </summary>
        private Layer getDocumentChartLayer()
        {
            if (_documentChartData.DataSource is MapLayer)
                return (_documentChartData.DataSource as MapLayer).Layer;

            if (_documentChartData.DataSource is Layer)
                return (_documentChartData.DataSource as Layer);

            return null;
        }

        /// <summary>
        /// Combos hold caption strings, so this method and getLabelTypeOfText convert in both
        /// directions by string comparison. A type not listed here, such as Invalid, gets an empty
        /// caption.
        /// </summary>
        private string getTextOfLabelType(ChartLabelType labelType)
        {
            switch (labelType)
            {
                case ChartLabelType.None:
                    return GuiStrings.ChartCaptionNone;

                case ChartLabelType.Categories:
                    return GuiStrings.ChartCaptionColumns;

                case ChartLabelType.Values:
                    return GuiStrings.ChartCaptionValues;

                case ChartLabelType.ObjectNames:
                    return GuiStrings.ChartCaptionObjectName;
            }

            return "";
        }

        /// <summary>
        /// A null SelectedItem or an unknown caption falls through every comparison and returns
        /// Invalid.
        /// </summary>
        private ChartLabelType getLabelTypeOfText(string text)
        {
            if (text == GuiStrings.ChartCaptionNone)
                return ChartLabelType.None;

            if (text == GuiStrings.ChartCaptionColumns)
                return ChartLabelType.Categories;

            if (text == GuiStrings.ChartCaptionValues)
                return ChartLabelType.Values;

            if (text == GuiStrings.ChartCaptionObjectName)
                return ChartLabelType.ObjectNames;

            return ChartLabelType.Invalid;
        }

        /// <summary>
        /// Maps each label position to its caption; getLabelPositionOfText reverses the mapping for
        /// the handlers.
        /// </summary>
        private string getTextOfLabelPosition(ChartLabelPosition labelPosition)
        {
            switch(labelPosition)
            {
                case ChartLabelPosition.Above:
                    return GuiStrings.ChartCaptionPositionTop;

                case ChartLabelPosition.Below:
                    return GuiStrings.ChartCaptionPositionBottom;

                case ChartLabelPosition.LeftOf:
                    return GuiStrings.ChartCaptionPositionLeft;

                case ChartLabelPosition.RightOf:
                    return GuiStrings.ChartCaptionPositionRight;

                case ChartLabelPosition.InChart:
                    return GuiStrings.ChartCaptionPositionInChart;
            }

            return "";
        }

        /// <summary>
        /// An unknown or null caption maps to Below, unlike label types, which fall back to
        /// Invalid.
        /// </summary>
        private ChartLabelPosition getLabelPositionOfText(string text)
        {
            if (text == GuiStrings.ChartCaptionPositionTop)
                return ChartLabelPosition.Above;

            if (text == GuiStrings.ChartCaptionPositionBottom)
                return ChartLabelPosition.Below;

            if (text == GuiStrings.ChartCaptionPositionLeft)
                return ChartLabelPosition.LeftOf;

            if (text == GuiStrings.ChartCaptionPositionRight)
                return ChartLabelPosition.RightOf;

            if (text == GuiStrings.ChartCaptionPositionInChart)
                return ChartLabelPosition.InChart;

            return ChartLabelPosition.Below;
        }

        /// <summary>
        /// Every value other than Primary, including Invalid, gets the secondary caption.
        /// </summary>
        private string getTextOfYAxisType(ChartDataSeries.YAxisType yAxisType)
        {
            if (yAxisType == ChartDataSeries.YAxisType.Primary)
                return GuiStrings.ChartYAxisTypePrimary;

            return GuiStrings.ChartYAxisTypeSecondary;
        }

        /// <summary>
        /// An unrecognised caption falls back to Primary.
        /// </summary>
        private ChartDataSeries.YAxisType getYAxisTypeOfText(string text)
        {
            if (text == GuiStrings.ChartYAxisTypePrimary)
                return ChartDataSeries.YAxisType.Primary;

            if (text == GuiStrings.ChartYAxisTypeSecondary)
                return ChartDataSeries.YAxisType.Secondary;

            return ChartDataSeries.YAxisType.Primary;
        }

        private void enableObjectNameColumnsCombo(bool enable)
        {
            this.lblObjectNameColumns.Enabled = enable;
            this.cmbObjectNameColumns.Enabled = enable;
        }

        /// <summary>
        /// Ties the object name controls' enabled state to whether any label actually shows object
        /// names.
        /// </summary>
        private void updateObjectNameColumnsCombo()
        {
            this.enableObjectNameColumnsCombo(this.hasObjectNameLabels());
        }

        /// <summary>
        /// Enables each box only from whether its axis is used; unlike initControls, it does not
        /// check the DrawPrimaryYAxisAllowed and DrawSecondaryYAxisAllowed flags.
        /// </summary>
        private void updateDrawYAxisCheckBoxes()
        {
            this.ckbDrawPrimaryYAxis.Enabled = this.getChartData().UsesPrimaryAxis;
            this.ckbDrawSecondaryYAxis.Enabled = this.getChartData().UsesSecondaryAxis;
        }

        /// <summary>
        /// True only in document mode, and only when the X axis or at least one data series uses
        /// ObjectNames labels. It reads the document description directly rather than calling
        /// getChartData.
        /// </summary>
        private bool hasObjectNameLabels()
        {
            if (_containerType != ChartControl.ChartContainerType.Document)
                return false;

            if (_documentChartData.Description.XAxisLabelType == ChartLabelType.ObjectNames)
                return true;

            for (int i = 0; i < _documentChartData.Description.DataSeries.Length; i++)
            {
                if (_documentChartData.Description.DataSeries[i].LabelType == ChartLabelType.ObjectNames)
                    return true;
            }

            return false;
        }




        /// <summary>
        /// Only refreshes the dependent combos for the new entry; nothing is written to the
        /// description and ParamsChanged is not raised.
        /// </summary>
        private void handle_cmbDataSeries_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            if (this.cmbDataSeries.SelectedIndex == -1)
                return;

            this.initDataSeriesControls(this.cmbDataSeries.SelectedIndex);
        }

        private void handle_cmbLabelTypes_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            // Goes through getSelectedDataSeriesIndex, so a hidden series combo edits series 0.
            int dataSeriesIndex = getSelectedDataSeriesIndex();

            if (dataSeriesIndex == -1)
                return;

            ChartPresentationDescription15 chartData = this.getChartData();
            bool selectAllEntryChosen = (dataSeriesIndex >= chartData.DataSeries.Length);
            // The cast holds because the label type combo is filled only with caption strings.
            ChartLabelType selectedLabelType = this.getLabelTypeOfText((string)this.cmbLabelTypes.SelectedItem);


            if (selectAllEntryChosen)
            {
                for (int i = 0; i < chartData.DataSeries.Length; i++)
                    chartData.DataSeries[i].LabelType = selectedLabelType;

                // Enablement is refreshed before the selected column is read, so the object name
                // combo reflects the new label type.
                this.updateObjectNameColumnsCombo();

                // In all mode every series now has the same type, so checking the first series
                // suffices.
                if (chartData.DataSeries[0].LabelType == ChartLabelType.ObjectNames)
                {
                    // When object names are chosen, the column already selected in the combo
                    // becomes the object name key, so the labels get a column even if the user
                    // never touches that combo.
                    UnloadedColumn objectNameColumn = (UnloadedColumn)this.cmbObjectNameColumns.SelectedItem;
                    if (objectNameColumn != null)
                        _documentChartData.Description.ObjectNameColumnKey = objectNameColumn.Key;
                }
            }
            else
            {
                chartData.DataSeries[dataSeriesIndex].LabelType = selectedLabelType;

                this.updateObjectNameColumnsCombo();

                if (chartData.DataSeries[dataSeriesIndex].LabelType == ChartLabelType.ObjectNames)
                {
                    UnloadedColumn objectNameColumn = (UnloadedColumn)this.cmbObjectNameColumns.SelectedItem;
                    if (objectNameColumn != null)
                        _documentChartData.Description.ObjectNameColumnKey = objectNameColumn.Key;
                }
            }

            this.chartDataChanged();
        }

        private void handle_cmbLabelPositions_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            int dataSeriesIndex = this.getSelectedDataSeriesIndex();

            if (dataSeriesIndex == -1)
                return;

            ChartPresentationDescription15 chartData = this.getChartData();
            bool selectAllEntryChosen = (dataSeriesIndex >= chartData.DataSeries.Length);
            // Unlike label types, an unknown caption here becomes Below rather than Invalid.
            ChartLabelPosition selectedLabelPosition = this.getLabelPositionOfText((string)this.cmbLabelPositions.SelectedItem);

            if (selectAllEntryChosen)
            {
                for (int i = 0; i < chartData.DataSeries.Length; i++)
                    chartData.DataSeries[i].LabelPosition = selectedLabelPosition;
            }
            else
            {
                chartData.DataSeries[dataSeriesIndex].LabelPosition = selectedLabelPosition;
            }

            // initControls restores the data series selection, so the user stays on the same entry
            // after the full rebuild.
            this.initControls(); // may disable cmbYAxis
            this.chartDataChanged();
        }

        private void handle_cmbYAxis_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            int dataSeriesIndex = this.getSelectedDataSeriesIndex();

            if (dataSeriesIndex == -1)
                return;

            ChartPresentationDescription15 chartData = this.getChartData();
            bool selectAllEntryChosen = (dataSeriesIndex >= chartData.DataSeries.Length);
            // A missing selection maps to Primary through getYAxisTypeOfText.
            ChartDataSeries.YAxisType selectedYAxisType = this.getYAxisTypeOfText((string)this.cmbYAxis.SelectedItem);

            if (selectAllEntryChosen)
            {
                for (int i = 0; i < chartData.DataSeries.Length; i++)
                    chartData.DataSeries[i].YAxis = selectedYAxisType;
            }
            else
            {
                chartData.DataSeries[dataSeriesIndex].YAxis = selectedYAxisType;
            }

            // Moving series between axes can change which axes are used, so the enabled state of
            // the check boxes is refreshed.
            updateDrawYAxisCheckBoxes();

            this.chartDataChanged();
        }

        private void handle_btnChooseFont_Click(object sender, System.EventArgs e)
        {
            // Let user choose a new font

            RgFont newFont = Dialogs.PickFont(this.ParentForm, this.btnChooseFont,
                this.getChartData().LabelFont, true, true, true);

            // A null result leaves the font unchanged and raises no event.
            if (newFont == null)
                return;

            this.getChartData().LabelFont = newFont;
            this.chartDataChanged();
        }

        private void handle_cmbXAxisLabelType_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            // -----------------------------------------
            // Label type
            // -----------------------------------------
            this.getChartData().XAxisLabelType =
                this.getLabelTypeOfText((string)this.cmbXAxisLabelTypes.SelectedItem);

            // Only the document mode handles object names; in map layer mode just XAxisLabelType
            // is stored.
            if (_containerType == ChartControl.ChartContainerType.Document)
            {
                this.updateObjectNameColumnsCombo();

                if (this.getChartData().XAxisLabelType == ChartLabelType.ObjectNames)
                {
                    // As with series label types, choosing ObjectNames copies the currently
                    // selected column's key into the description.
                    UnloadedColumn objectNameColumn = (UnloadedColumn)this.cmbObjectNameColumns.SelectedItem;
                    if (objectNameColumn != null)
                        _documentChartData.Description.ObjectNameColumnKey = objectNameColumn.Key;
                }
            }

            this.chartDataChanged();
        }

        private void handle_cmbObjectNameColumns_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;

            // A null selection is ignored, so the stored key stays unchanged.
            UnloadedColumn selectedColumn = (UnloadedColumn)this.cmbObjectNameColumns.SelectedItem;
            if (selectedColumn == null)
                return;

            _documentChartData.Description.ObjectNameColumnKey = selectedColumn.Key;
            this.chartDataChanged();
        }

        /// <summary>
        /// The flag check matters here because CheckedChanged also fires when initControls sets
        /// Checked.
        /// </summary>
        private void handle_ckbDrawPrimaryYAxis_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;
            this.getChartData().DrawPrimaryYAxis = this.ckbDrawPrimaryYAxis.Checked;
            this.chartDataChanged();
        }

        private void handle_ckbDrawSecondaryYAxis_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!_controlEventListenersEnabled)
                return;
            // Only the description's flag is set here; redrawing is left to whoever handles
            // ParamsChanged.
            this.getChartData().DrawSecondaryYAxis = this.ckbDrawSecondaryYAxis.Checked;
            this.chartDataChanged();
        }
    }
}
