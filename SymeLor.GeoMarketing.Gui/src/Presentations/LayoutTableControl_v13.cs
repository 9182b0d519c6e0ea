/*
 * Builds the side panel that edits one layout table, plus the combo item type that names how the
 * table picks its objects. Init stores the table element and fills the embedded content control,
 * and AssignSettingsToLayoutElement later reads that control's choices back and writes them into
 * the element inside a layout transaction. Attaching a format control switches it to table
 * formatting and seeds its grid-line and theme controls from the table's current cell selection.
 * Tab switches ask the page being shown to refresh its dirty state. AddNew creates a fresh default
 * table on a page, independent of the stored element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    #region ObjectSelectionComboItem Class
    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Class ObjectSelectionComboItem
    /// </summary>
    //-------------------------------------------------------------------------------------
    internal class ObjectSelectionComboItem
    {
        //-------------------------------------------------------------------------------------
        #region Private Fields

        /// <summary></summary>
        private MapLayer _mapLayer = null;

        /// <summary></summary>
        private LayoutTableContentControl.ObjectSelectionType _selectionType = LayoutTableContentControl.ObjectSelectionType.Undefined;

        #endregion

        //-------------------------------------------------------------------------------------
        #region Construction
        //.............................................................................
        /// <summary>
        /// Constructor for all objects
        /// </summary>
        //.............................................................................
        public ObjectSelectionComboItem(LayoutTableContentControl.ObjectSelectionType selectionType)
        {
            // VisibleInMap is refused here because that mode needs a map layer, which only the
            // other constructor supplies.
            if (selectionType == LayoutTableContentControl.ObjectSelectionType.VisibleInMap)
            {
                throw new ArgumentException("Invalid selection type");
            }
            _selectionType = selectionType;
        }

        //.............................................................................
        /// <summary>
        /// Constructor for object in a map layer
        /// </summary>
        //.............................................................................
        public ObjectSelectionComboItem(MapLayer mapLayer)
        {
            // Null is rejected so that ToString and callers can rely on MapLayer being set
            // whenever the type is VisibleInMap.
            if (mapLayer == null)
            {
                throw new ArgumentException("Invalid argument");
            }
            _mapLayer = mapLayer;
            // The type is fixed to VisibleInMap, so a layer-based item can never carry another
            // selection type.
            _selectionType = LayoutTableContentControl.ObjectSelectionType.VisibleInMap;
        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Public Properties
        //.............................................................................
        public LayoutTableContentControl.ObjectSelectionType SelectionType { get { return _selectionType; } }
        //.............................................................................
        public MapLayer MapLayer { get { return _mapLayer; } }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Public Methods
        //.............................................................................
        public override string ToString()
        {
            // Turns the selection type into the text shown in the combo; each of the four general
            // types maps to a localized string.
            switch (_selectionType)
            {
                case LayoutTableContentControl.ObjectSelectionType.All:
                    return GuiStrings.LayoutTableContentControl_All;
                case LayoutTableContentControl.ObjectSelectionType.SelectedInLayer:
                    return GuiStrings.LayoutTableContentControl_SelectedInLayer;
                case LayoutTableContentControl.ObjectSelectionType.KeepTableObjects:
                    return GuiStrings.LayoutTableContentControl_SelectedInTable;
                case LayoutTableContentControl.ObjectSelectionType.FilteredByFormula:
                    return GuiStrings.LayoutTableContentControl_FilteredByFormula;
                case LayoutTableContentControl.ObjectSelectionType.VisibleInMap:
                    if (_mapLayer != null)
                    {
                        // Counts how many layers of this map share this layer's key, which decides
                        // whether the map name alone identifies the entry.
                        int lc = _mapLayer.Map.CountMapLayers(_mapLayer.Layer.Key);

                        // With one matching layer the label is the localized text plus the map
                        // name in brackets, e.g. "... (Map1)"; with two or more, " Position " and
                        // the layer's Index are added, e.g. "... (Map1 Position 2)".
                        if (lc == 1)
                        {
                            return GuiStrings.LayoutTableContentControl_VisibleInMap + " (" + _mapLayer.Map.ToString() + ")";
                        }
                        else if (lc > 1)
                        {
                            return GuiStrings.LayoutTableContentControl_VisibleInMap + " (" + _mapLayer.Map.ToString() + " Position " + _mapLayer.Index + ")";
                        }
                    }
                    // A count of zero, or a missing map layer, falls through to the plain
                    // "Undefined" label.
                    return "Undefined";
                case LayoutTableContentControl.ObjectSelectionType.Undefined:
                    return "Undefined";
                default:
                    return "Undefined";
            }
        }

        #endregion

        //-------------------------------------------------------------------------------------
    }

    #endregion

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Class LayoutTableControl
    /// </summary>
    //-------------------------------------------------------------------------------------
    internal class LayoutTableControl : PresentationBaseControl_v13
	{
		//-------------------------------------------------------------------------------------
		#region Private Fields

        private TableElement _initialTableElement = null;
        
		#endregion

        //-------------------------------------------------------------------------------------
        #region Public Construction
        //.............................................................................
        /// <summary>
        /// Constructor
        /// </summary>
        //.............................................................................
        public LayoutTableControl() : base()
		{
			// Must run first, because it creates the "Table" tab that the following lines look up
			// by key.
			InitializeComponent();

			//-----------------------------------------------------------
			// Nur im Designer
			//-----------------------------------------------------------
			if ( GuiManager.Instance == null )
			{
				// Stops before any GuiManager or string-table access when no GuiManager instance
				// exists, leaving only the designer layout.
				return;
			}

			//-----------------------------------------------------------
			// Beschriftung und Tool Tipp der Tabs initialisieren
			//-----------------------------------------------------------
            ultraTabControl1.Tabs["Table"].Text = String.Empty;
            // The tab shows only a centered icon with empty text, so the tooltip is its only
            // textual label.
            ultraTabControl1.Tabs["Table"].ToolTipText = GuiStrings.TT_PresentationTab_LayoutTable;
            ultraTabControl1.Tabs["Table"].Appearance.Image = SymeLor.GeoMarketing.Gui.GuiTools.GetMenuToolImage("InsertTable");
            ultraTabControl1.Tabs["Table"].Appearance.ImageHAlign = HAlign.Center;
            ultraTabControl1.Tabs["Table"].Appearance.ImageVAlign = VAlign.Middle;

            // Subscribed after the tab setup so each later tab switch refreshes the dirty state of
            // the page being shown.
            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(this.handle_ultraTabControl1_SelectedTabChanged);

			// Init HelpTopic
            HelpTopic = "dokument-tabelle_einfuegen.htm";

			// Init merged format tabs
            InitForMergedFormatTabs(ultraTabControl1, "Table");
        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Public Methods
        //.............................................................................
        /// <summary>
        /// Init control
        /// </summary>
        //.............................................................................
        public void Init(TableElement tableElement)
        {
            // Stored so AssignSettingsToLayoutElement, the update handlers and the format seeding
            // all work on the same element.
            _initialTableElement = tableElement;

            // Fills the content control's inputs from the element before the format control is
            // seeded.
            TableContentControl.Init(tableElement);

            // Bei Tabellen die Format-Pages ggf. schliessen
            initFormatControlForTableFormatting();
        }

        //.............................................................................
        /// <summary>
        /// Liefert das initiale TableElement
        /// </summary>
        //.............................................................................
        public TableElement InitialTableElement
        {
            // Null until Init runs; every method that writes to the element checks for that.
            get { return _initialTableElement; }
        }

        //.............................................................................
        /// <summary>
        /// Erzeugt ein neues LayoutTableElement
        /// </summary>
        //.............................................................................
        public TableElement AddNew(Page page, RECTANGLE rectangle)
        {
            // Default data has four rows of three cells: a header row "A", "B", "C" and three rows
            // of single spaces.
            string[,] tableData = new string[,] {{"A","B","C"},{" "," "," "},{" "," "," "},{" "," "," "}};
            // Dimension 1 of the rectangular array is the column count, here 3.
            int columnCount = tableData.GetLength(1);

			float[] columnWidths = new float[columnCount];
			// Gives every column the same relative width of 1, so the three columns share the
			// rectangle equally.
			for (int i = 0; i < columnWidths.Length; i++)
			{
				columnWidths[i] = 1;
            }

			// Statistic labels are looked up in the string table, so the table shows localized
			// names.
			string[] statKeys = new string[] {GuiManager.StringTable.Get("Average"), GuiManager.StringTable.Get("Sum"), GuiManager.StringTable.Get("Max"), GuiManager.StringTable.Get("Min")};
            return page.AddTable(tableData, rectangle, columnWidths, statKeys, true, true
                );
        }

        //.............................................................................
        /// <summary>
        /// Íbernimmt die Einstellungen in das Internal LayoutElement
        /// </summary>
        //.............................................................................
        public override void AssignSettingsToLayoutElement()
        {
			// Without an element from Init there is nothing to write to, so the call does nothing.
			if (_initialTableElement == null)
			{
				return;
			}

            // A failed input check leaves the element untouched and no transaction is started.
            LayoutTableContentControl tcc = TableContentControl;
            if (!tcc.CheckInput())
			{
				return;
			}

            // Transaction beginnen
            _initialTableElement.Layout.StartTransaction("TA_ChangeTableSource");
            
            try
			{
                // Stays null when the table is or becomes transposed, so the mode setters then
                // receive null widths.
                float[] widths = null;

                // Werte abfragen
                Layer layer = tcc.SelectedLayer;
				// Its length is the new column count used to adapt the widths below.
				string[] selectedColumns = tcc.SelectedColumns;

				// Wenn Relevanter Zustand unverändert ist, Widths belassen
                if ((_initialTableElement.Transposed == tcc.Transposed) && !tcc.Transposed)
                {
                    // Spaltenanzahl angleichen
                    widths = getNewColumnWidths(_initialTableElement.RelativeColumnWidths, selectedColumns.Length);
                }

                // Werte übernehmen
                _initialTableElement.RepeatsTitle = tcc.RepeatsTitle;
                // Title repetition, transposition and wrapping are written before the data mode,
                // so they also apply in static mode.
                _initialTableElement.Transposed = tcc.Transposed;
                _initialTableElement.AutoWrap = tcc.AutoWrap;
                
                // Static mode returns straight away; the finally block still ends the transaction,
                // but SettingsApplied is skipped.
                if (tcc.UseStaticData)
				{
					_initialTableElement.SetStaticMode();
                    return;
                }
                else
				{
                    // Read before any mode setter runs, so it reflects the element's previous
                    // data-source mode.
                    bool wasStaticData = ((_initialTableElement.DataSourceMode == TableDataSourceMode.StaticDataEnclosed));

                    // Each selection type picks a different setter; the three object-based types
                    // differ only in the fixed integer array passed to SetObjectsMode.
                    switch (tcc.ObjectSelectionMode)
					{
                        case LayoutTableContentControl.ObjectSelectionType.All:
							_initialTableElement.SetObjectsMode(layer, selectedColumns, widths, new int[]{-3}, tcc.StatisticsKeys, tcc.ShowObjects, tcc.ColumnNamesAsTitle);
                            break;
                        case LayoutTableContentControl.ObjectSelectionType.SelectedInLayer:
							_initialTableElement.SetObjectsMode(layer, selectedColumns, widths, new int[]{-2}, tcc.StatisticsKeys, tcc.ShowObjects, tcc.ColumnNamesAsTitle);
                            break;
                        case LayoutTableContentControl.ObjectSelectionType.KeepTableObjects:
							_initialTableElement.SetObjectsMode(layer, selectedColumns, widths, new int[]{-5}, tcc.StatisticsKeys, tcc.ShowObjects, tcc.ColumnNamesAsTitle);
                            break;
                        case LayoutTableContentControl.ObjectSelectionType.FilteredByFormula:
                            _initialTableElement.SetFormulaMode(layer, selectedColumns, widths, tcc.StatisticsKeys, tcc.Filter, tcc.ColumnNamesAsTitle, tcc.ShowObjects);
                            break;
                        case LayoutTableContentControl.ObjectSelectionType.VisibleInMap:
							// VisibleInMap uses the map layer from the content control rather than
							// the layer used by the other modes.
							_initialTableElement.SetVisibilityMode(tcc.SelectedMapLayer, selectedColumns, widths, tcc.StatisticsKeys, tcc.ColumnNamesAsTitle, tcc.ShowObjects, true);
                            break;
					}

					// When the table leaves static data, each column's alignment is reset from the
					// type of its data column.
					if (wasStaticData)
					{
						// Only alignment is marked valid, so applying this format changes no other
						// cell settings.
						RgCellFormat format = RgCellFormat.CreateDefault();
						format.FormatValid = CellFormat.UpdateFlags.Alignment;
						// A fresh six-element array is all false, so the format sets no pens.
						format.PensSet = new bool[6];

						// Spalten ggf. ausrichten
						for (int col = 0; col < selectedColumns.Length; col++)
						{
							// Stops once the element has fewer columns than were selected, so no
							// column index past the table is formatted.
							if (col >= _initialTableElement.ColumnCount)
							{
								break;
                            }
							// Looks up the data column by its selected name in the layer read
							// above.
							Column column = layer.Columns[selectedColumns[col]];
                            // Numeric columns are right-aligned, all others left-aligned; e.g. a
                            // numeric third column gets MiddleRight at index 2.
                            if (column.IsNumeric)
							{
                                format.Alignment = System.Drawing.ContentAlignment.MiddleRight;
							}
							else
							{
                                format.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
							}

							// Start and end index are both col, so exactly one column is formatted
							// per pass.
							_initialTableElement.ApplyColumnCellFormat(format, col, col);
						}
					}
                }
                
                // Save last values
                tcc.SettingsApplied();

            }
            catch (Exception ex)
            {
                // Any exception during the update rolls the transaction back and reports the
                // error, so it does not reach the caller.
                _initialTableElement.Layout.RollbackTransaction();

                GuiTools.HandleUnexpectedException(this, ex);
            } 
            finally
			{
                // Transaction beenden
                _initialTableElement.Layout.CommitTransaction();
            }
        }
        #endregion

        //-------------------------------------------------------------------------------------
        #region Basic Control
        //.............................................................................
        /// <summary></summary>
		//.............................................................................
		public override TabPath GetActiveTab()
		{
			// The settings tab has priority, but only when a settings control is attached and that
			// tab is selected.
			if ((_attachedSettingsControl != null) &&
				(ultraTabControl1.SelectedTab != null) &&
				(ultraTabControl1.SelectedTab.Key == TAB_KEY_SETTINGS))
			{
				return TabPath.OtherSettings;
			}

			// Next comes the table's own content tab; any other tab is handed to the attached
			// format control.
			if (ultraTabControl1.Tabs["Table"].Active == true)
			{
				return TabPath.LayoutTableSettings;
			}

			if (AttachedFormatControl != null)
			{
				return AttachedFormatControl.GetActiveTab();
			}

			// Reached when no known tab is active and no format control is attached.
			return TabPath.Undefined;
		}
        
		//.............................................................................
        /// <summary></summary>
		//.............................................................................
		public override void SetActiveTab(TabPath tabPath)
		{
			// Settings Tab
			if ((tabPath == TabPath.OtherSettings) &&
				(_attachedSettingsControl != null) &&
				(ultraTabControl1.Tabs.Exists(TAB_KEY_SETTINGS) == true))
			{
				// Sets active tab, Active and Selected together, so the tab is both shown and
				// selected.
				ultraTabControl1.ActiveTab = ultraTabControl1.Tabs[TAB_KEY_SETTINGS];
				ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Active = true;
				ultraTabControl1.Tabs[TAB_KEY_SETTINGS].Selected = true;
				// The settings tab is only targeted when a settings control is attached and the
				// tab exists; otherwise the format and table branches are tried.
				return;
			}

			// Format Tabs
			if (IsFormatTabPath(tabPath) && (AttachedFormatControl != null))
			{
				// Format tab paths go to the attached format control, which owns those tabs.
				AttachedFormatControl.SetActiveTab(tabPath);
				return;
			}

			// Haupt Tab
			if (tabPath == TabPath.LayoutTableSettings)
			{
				// Any other path that is not the table path leaves the tabs as they are.
				ultraTabControl1.Tabs["Table"].Active = true;
				ultraTabControl1.Tabs["Table"].Selected = true;
			}
		}

		//.............................................................................
        /// <summary></summary>
		//.............................................................................
		public override void AdjustFormatTabsVisibility()
		{
			// Tab visibility is only changed when a format control has been attached.
			if (_formatControlAttached == true)
			{
				AdjustFormatTabsVisibility(AttachedFormatControl);
			}
		}

		//.............................................................................
        /// <summary></summary>
		//.............................................................................
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Only fill, font, table themes and pen formats apply to tables; every other format
			// type reports false.
			if ((formatType == FormatType.Fill) ||
				(formatType == FormatType.Font) ||
				(formatType == FormatType.TableThemes) ||
				(formatType == FormatType.Pen))
			{
				return true;
			}
			return false;
		}

        //.............................................................................
        /// <summary></summary>
        //.............................................................................
        public override void AttachFormatControl(IndividualFormatControl_v13 formatControl)
		{
			// A second attach is ignored while a format control is present, so the first one stays
			// in place.
			if (AttachedFormatControl == null)
			{
				base.AttachFormatControl(formatControl);
				// Switches the control to table formatting before it is seeded, so the grid-line
				// and theme controls are used in table mode.
				formatControl.ActivateLayoutTableFormatting(true);
				initFormatControlForTableFormatting();
			}
		}

        //.............................................................................
        /// <summary></summary>
        //.............................................................................
        public override void DetachFormatControl()
		{
			if (AttachedFormatControl != null)
			{
				// Table formatting is switched off while the control is still attached, before the
				// base class detaches it.
				AttachedFormatControl.ActivateLayoutTableFormatting(false);
				base.DetachFormatControl();
			}
		}
        //.............................................................................
        /// <summary></summary>
        //.............................................................................
        public override bool HasAnyTextboxFocus()
		{            
            // Only the content control is asked, so focus on format or settings tabs is not
            // reported here.
            return TableContentControl.HasAnyTextboxFocus();
		}

		//.............................................................................
		/// <summary></summary>
		//.............................................................................
        public override bool UpdateAfterProjectContentChanged()
        {
            // A missing or disposed element is not re-read, and the method returns true whether or
            // not the inputs were refreshed.
            if ((InitialTableElement != null)
                 &&
                (InitialTableElement.IsDisposed == false))
            {
                TableContentControl.Init(InitialTableElement);
                return true;
            }
            return true;
        }

		//.............................................................................
		/// <summary></summary>
		//.............................................................................
        public override bool UpdateAfterLayerNameChanged(Layer layer)
        {
            // Left entirely to the content control, which decides whether the renamed layer
            // concerns it.
            return TableContentControl.UpdateAfterLayerNameChanged(layer);
        }

		//.............................................................................
		/// <summary></summary>
		//.............................................................................
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // Any column change re-reads the whole element into the content control instead of
            // applying the single change; a disposed element is skipped.
            if ((InitialTableElement != null)
                 &&
                (InitialTableElement.IsDisposed == false))
            {
                TableContentControl.Init(InitialTableElement);
                return true;
            }
            return true;
        }

		//.............................................................................
		/// <summary></summary>
		//.............................................................................
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // Shows the table-related format tabs on the given format control.
            formatControl.SetTabVisible(FormatType.Fill, true);
            formatControl.SetTabVisible(FormatType.Font, true);
            formatControl.SetTabVisible(FormatType.Pen, false);
            formatControl.SetTabVisible(FormatType.TableThemes, true);
            formatControl.SetTabVisible(FormatType.Pen, true);
        }

        #endregion
        
        //-------------------------------------------------------------------------------------

        /// <summary></summary>
        //.............................................................................
        private float[] getNewColumnWidths(float[] oldwidths, int newNumber)
        {
            // The old array is returned as is, not copied, when it already has the requested
            // length.
            if ((oldwidths != null) && (oldwidths.Length == newNumber))
                return oldwidths;

            // Otherwise every column gets an equal width of 1; e.g. three old widths and five
            // selected columns give [1, 1, 1, 1, 1].
            float[] result = new float[newNumber];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = 1f;
            }

            return result;
        }

        //.............................................................................
        /// <summary></summary>
        //.............................................................................
        private void initFormatControlForTableFormatting()
        {
            // Nichts zu tun, wenn nichts zu tun ist
            if ((_initialTableElement == null) ||
                (AttachedFormatControl == null))
            {
                // Seeding needs both the element and a format control, so it is called from both
                // Init and AttachFormatControl, whichever comes last.
                return;
            }

            // Bei Tabellen die Format-Pages ggf. schliessen
            RgCellFormat format = null;
            Size selCount = new Size(0, 0);

            // When cells are selected, the format of the first selected area and the largest
            // selected cell count are used.
            if (_initialTableElement.IsAnySelected() == true)
            {
                TableArea[] areas = _initialTableElement.GetSelectedTableAreas();

                if (areas.Length > 0)
                {
                    format = _initialTableElement.GetFormatFromTableArea(areas[0]);
                    selCount = _initialTableElement.GetMaxSelectedCellCount();
                }
            }

            // With no selection, or no areas returned, the whole table is used; e.g. 3 columns and
            // 4 rows give TableArea(0, 2, 0, 3) and a size of 3 by 4.
            if (format == null)
            {
                selCount = new Size(_initialTableElement.ColumnCount, _initialTableElement.GetRowCount());
                TableArea area = new TableArea(0, selCount.Width - 1, 0, selCount.Height - 1);
                format = _initialTableElement.GetFormatFromTableArea(area);
            }

            // The grid-line control gets the format and size, and the themes control gets the
            // table's overall format.
            AttachedFormatControl.TableGridLinesFormatControl.Init(format, selCount);
            AttachedFormatControl.TableThemesControl.Intitialize(_initialTableElement.GetTableFormat());
        }
        

        #region Private Properties
        //.............................................................................
        /// <summary></summary>
        //.............................................................................
        private LayoutTableContentControl TableContentControl { get { return layoutTableContentControl1; } }
        #endregion

        //-------------------------------------------------------------------------------------
        #region Private EventHandler/Function
        //.............................................................................
        /// <summary>
        /// handle_ultraTabControl1_SelectedTabChanged
        /// </summary>
        //.............................................................................
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            // Switches that leave no tab selected are ignored.
            if (e.Tab == null)
            {
                return;
            }


            // The table tab refreshes the content control, the settings tab its attached control,
            // and every other tab the format control.
            if (e.Tab.Key == "Table")
            {
                TableContentControl.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (_attachedSettingsControl != null)
                {
                    _attachedSettingsControl.UpdateDirtyState();
                }
            }
            else
            {
                if (AttachedFormatControl != null)
                {
                    AttachedFormatControl.UpdateDirtyState();
                }
            }

        }

        #endregion

        //-------------------------------------------------------------------------------------
        #region Dispose and Designer
        //.............................................................................
        /// <summary>
        /// Dispose
        /// </summary>
        //.............................................................................
        protected override void Dispose( bool disposing )
		{
			// InitializeComponent never assigns components, so the null check is what keeps this
			// call valid.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutTableControl));
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl_Table = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.layoutTableContentControl1 = new LayoutTableContentControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl_Table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl_Table
            // 
            this.ultraTabPageControl_Table.Controls.Add(this.layoutTableContentControl1);
            resources.ApplyResources(this.ultraTabPageControl_Table, "ultraTabPageControl_Table");
            this.ultraTabPageControl_Table.Name = "ultraTabPageControl_Table";
            // 
            // layoutTableContentControl1
            // 
            resources.ApplyResources(this.layoutTableContentControl1, "layoutTableContentControl1");
            this.layoutTableContentControl1.Name = "layoutTableContentControl1";
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl_Table);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab2.Key = "Table";
            ultraTab2.TabPage = this.ultraTabPageControl_Table;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // LayoutTableControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ultraTabControl1);
            this.MinimumSize = new System.Drawing.Size(260, 380);
            this.Name = "LayoutTableControl";
            this.ultraTabPageControl_Table.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// Container that Dispose releases; no code here assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the "Table" tab and any settings or format tabs added later.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl_Table;
        /// <summary>
        /// Embedded control holding every table input; it is reached through TableContentControl.
        /// </summary>
        private LayoutTableContentControl layoutTableContentControl1;
        #endregion

        //-------------------------------------------------------------------------------------
    }
    //-------------------------------------------------------------------------------------
}
