/*
 * Lets the user choose the rows and columns of a layout table: either static data, or a project
 * layer with an object selection, an ordered and checked list of columns, statistics and title and
 * layout options. Init copies a TableElement into the controls and then registers a
 * LayoutTableContentData snapshot with DirtyChecker as the baseline. After that, every control
 * handler calls tableContentChanged, which copies the control state back into that same object and
 * passes it to DirtyChecker.DataChanged. The public properties read the current choices straight
 * from the controls, and CheckInput validates them. Several boolean flags keep handlers from
 * reacting to changes that the code itself makes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
   internal partial class LayoutTableContentControl  : UserControl
   {
      #region Enums

      /// <summary>
      /// Undefined is what ObjectSelectionMode returns when no entry is selected in the object
      /// selection combo box.
      /// </summary>
      internal enum ObjectSelectionType { All, SelectedInLayer, KeepTableObjects, FilteredByFormula, VisibleInMap, Undefined };

      #endregion

      /// <summary>
      /// Used with BeginInvoke so that tableContentChanged runs after a pending ItemCheck has been
      /// applied to the list.
      /// </summary>
      private delegate void TableContentChangedDelegate();

      #region Instance variables

      /// <summary>
      /// The element passed to Init. initObjectSelection reads its layout maps and source layer
      /// key, so Init must run before any layer is chosen.
      /// </summary>
      private TableElement _tableElement;
      /// <summary>
      /// While true, the ItemCheck handler ignores changes, so filling the column list in bulk does
      /// not update the All box or schedule dirty checks item by item.
      /// </summary>
      private bool _checkingListboxItems = false;
      /// <summary>
      /// While true, the All box handler ignores changes, so updateCheckAllCheckBox can set its
      /// state without checking or unchecking every column.
      /// </summary>
      private bool _changingAllCheckBox = false;

      // status flag while the statistics radio buttons are changed by code
      private bool _changingStatisticsRadios = false;

      // ausgewählte Statistik-Keys
      private int[] _statisticKeys = new int[0];

      // Backing object for dirty detection
      private LayoutTableContentData _layoutTableContentData;

      // variablen für column drag and drop
      private Point _ScreenOffset;
      /// <summary>
      /// Set by DragOver to the index of the item under the pointer.
      /// </summary>
      private int _IndexOfItemUnderMouseToDrop;
      /// <summary>
      /// Index of the item that MouseDown hit. MouseMove drags this item once the pointer leaves
      /// the drag box.
      /// </summary>
      private int _IndexOfItemUnderMouseToDrag;
      /// <summary>
      /// Rectangle of the system drag size centred on the mouse-down point. Rectangle.Empty means
      /// that no drag may start.
      /// </summary>
      private Rectangle _DragBoxFromMouseDown;
      /// <summary>
      /// Source index of the dragged item, used by DragDrop to remove the original entry.
      /// </summary>
      private int _OriIndex;
      /// <summary>
      /// Target index under the pointer at drop time, or -1 below the last item.
      /// </summary>
      private int _NewIndex;

      #endregion

      #region Construction

      /// <summary/>
      public LayoutTableContentControl()
      {
         // Must run first, because the handlers below attach to controls that it creates.
         // Attaching them afterwards also keeps the designer's property settings from firing them.
         InitializeComponent();

         // Events abonnieren
         cbSource.SelectedIndexChanged         += handle_cbSource_SelectedIndexChanged;
         // Changing this selection toggles the filter controls and reports a change.
         cbObjectSelection.SelectedIndexChanged += handle_cbObjectSelection_SelectedIndexChanged;
         clbColumns.ItemCheck += handle_clbColumns_ItemCheck;
         ckbAll.CheckedChanged += handle_ckbAll_CheckedChanged;
         // Both arrow buttons share one handler, which tells them apart by sender.
         btnColUp.Click   += handle_btnColUpDown_Click;
         btnColDown.Click += handle_btnColUpDown_Click;
         btnChooseFilter.Click += handle_btnChooseFilter_Click;
         btnShowStatistics.Click += handle_btnShowStatistics_Click;
         // All three radio buttons share one handler, so a single switch between them runs it for
         // the one unchecked and again for the one checked.
         rbOnlyStatistics.CheckedChanged += handle_rbStatistics_CheckedChanged;
         rbOnlyObjects.CheckedChanged += handle_rbStatistics_CheckedChanged;
         rbObjectsAndStatistics.CheckedChanged += handle_rbStatistics_CheckedChanged;
         ckbColumnTitle.CheckedChanged += handle_ckbColumnTitle_CheckedChanged;
         ckbRepeatColumnTitles.CheckedChanged += handle_ckbRepeatColumnTitles_CheckedChanged;
         ckbTransposed.CheckedChanged += handle_ckbTransposed_CheckedChanged;
         ckbAutoWrap.CheckedChanged += handle_ckbAutoWrap_CheckedChanged;
      }

      #endregion

      #region Initialization

      /// <summary>
      /// Fills the controls from the table element and then sets the dirty baseline. DirtyChecker
      /// is inactive while this runs, because assigning selections fires the handlers.
      /// </summary>
      public void Init(TableElement tableElement)
      {
         DirtyChecker.IsActive = false;

         _tableElement = tableElement;

         // Wurde eine Datenquelle angegeben?
         Layer sourceLayer = null;
         // Entry 0 is always the static data text, and every later entry is a Layer. UseStaticData
         // and SelectedLayer rely on this layout.
         cbSource.Items.Clear();
         cbSource.Items.Add(GuiStrings.LayoutTableContentControl_StaticData);

         Layer[] layers = GuiComponentAccessor.Instance.RegioApplication.Project.GetSortedLayers();
         foreach (Layer layer in layers)
         {
            cbSource.Items.Add(layer);

            // The stored source layer is matched by key only when the element is not in static
            // data mode. Otherwise sourceLayer stays null and no layer is preselected.
            if (_tableElement.DataSourceMode != TableDataSourceMode.StaticData
                  && layer.Key == _tableElement.SourceLayerKey)
            {
               // Layer gefunden
               sourceLayer = layer;
            }
         }

         if (_tableElement.DataSourceMode == TableDataSourceMode.StaticData) // use static data
         {
            cbSource.SelectedIndex = 0;
         }
         else if (sourceLayer != null)  // data source is a layer
         {
            // Selecting the layer fires the source handler, which fills defaults (All objects,
            // every column checked). The code below then replaces those defaults with the stored
            // choices, so this order matters.
            cbSource.SelectedItem = sourceLayer;
         }

         // If the stored layer key matches no project layer, the column list stays empty and no
         // object selection is made.
         clbColumns.Items.Clear();
         if (sourceLayer != null)
         {
            ObjectSelectionType initSelectionType = ObjectSelectionType.Undefined;
            MapLayer initMapLayer = null;

            tbFilter.Text = "";

            // The stored mode decides the preselected entry. A formula filter also restores its
            // text, visible-in-map also restores its map layer, stored object keys mean the table
            // objects are kept, and anything else falls back to All. SelectedInLayer is never
            // restored here.
            if (_tableElement.DataSourceMode == TableDataSourceMode.Filtered)
            {
               initSelectionType = ObjectSelectionType.FilteredByFormula;
               tbFilter.Text = _tableElement.Filter;
            }
            else if (_tableElement.DataSourceMode == TableDataSourceMode.ObjectsVisibleInMap)
            {
               initSelectionType = ObjectSelectionType.VisibleInMap;
               initMapLayer = _tableElement.GetSourceMapLayer();
            }
            else if (_tableElement.ObjectKeys.Length > 0)
            {
               initSelectionType = ObjectSelectionType.KeepTableObjects;
            }
            else
            {
               initSelectionType = ObjectSelectionType.All;
            }

            initObjectSelection(initSelectionType, initMapLayer);

            initColumnSelection(sourceLayer, _tableElement.ColumnKeys);
         }

         // ShowStatistics with ShowObjects selects objects and statistics, ShowStatistics alone
         // selects only statistics, and no statistics selects only objects.
         if (tableElement.ShowStatistics)
         {
            if (!tableElement.ShowObjects)
            {
               rbOnlyStatistics.Checked = true;
            }
            else
            {
               rbObjectsAndStatistics.Checked = true;
            }
         }
         else
         {
            rbOnlyObjects.Checked = true;
         }

         // Assigned after the radio buttons, because their handler may fill in a default key set
         // when the keys are empty. The stored keys must win over that default.
         _statisticKeys = tableElement.StatisticKeys;

         ckbColumnTitle.Checked = tableElement.ShowTitles;
         ckbRepeatColumnTitles.Checked = tableElement.RepeatsTitle;

         ckbTransposed.Checked = tableElement.Transposed;
         ckbAutoWrap.Checked = tableElement.AutoWrap;

         // The snapshot is built from the element itself, not from the controls, and becomes the
         // baseline for later change detection.
         _layoutTableContentData = LayoutTableContentData.InitFrom(_tableElement);
         DirtyChecker.IsActive = true;
         DirtyChecker.SetInitialData(_layoutTableContentData);
      }

      #endregion

      /// <summary>
      /// Makes the current backing object the new baseline, so settings that have just been applied
      /// no longer count as changed.
      /// </summary>
      public void SettingsApplied()
      {
         DirtyChecker.SetInitialData(_layoutTableContentData);
      }

      #region Properties

      /// <summary>
      /// returns if a Layer is selected (null for staticData)
      /// </summary>
      public Layer SelectedLayer
      {
         get
         {
            if(UseStaticData)
            {
               return null;
            }
            else
            {
               // The cast holds because every entry after index 0 is a Layer. With no selection
               // (index -1) it yields null.
               return (Layer)cbSource.SelectedItem;
            }
         }
      }

      /// <summary>
      /// Answers the currently selected map layer (used in combination with ObjectSelectionMode.VisibleInMap)
      /// </summary>
      public MapLayer SelectedMapLayer
      {
         get
         {
            // A map layer is returned only for a visible-in-map entry. Static data, no selection
            // or any other selection type give null.
            if (UseStaticData || null == cbObjectSelection.SelectedItem)
            {
               // no map layer selected
               return null;
            }

            ObjectSelectionComboItem comboItem = (ObjectSelectionComboItem) cbObjectSelection.SelectedItem;

            if (comboItem.SelectionType != ObjectSelectionType.VisibleInMap)
            {
               return null;
            }
            else
            {
               return comboItem.MapLayer;
            }
         }
      }

      public bool UseStaticData
      {
         get
         {
            // Index 0 is the static data entry. Index -1, with nothing selected, counts as layer
            // mode.
            return (cbSource.SelectedIndex == 0);
         }
      }

      public ObjectSelectionType ObjectSelectionMode
      {
         get
         {
            if (cbObjectSelection.SelectedItem == null) return ObjectSelectionType.Undefined;

            ObjectSelectionComboItem item = (ObjectSelectionComboItem)cbObjectSelection.SelectedItem;
            return item.SelectionType;
         }
      }

      /// <summary>
      /// Keys of the checked columns in their current list order, which is the column order of the
      /// table.
      /// </summary>
      public string[] SelectedColumns
      {
         get
         {
            List<string> columns = new List<string>();

            // CheckedItems lists only checked entries, in list order.
            foreach (ColumnWrapper item in clbColumns.CheckedItems)
            {
               columns.Add(item.ColumnKey);
            }

            return columns.ToArray();
         }
      }

      public string Filter
      {
         get { return tbFilter.Text; }
      }

      public bool Transposed
      {
         get { return ckbTransposed.Checked; }
      }

      public bool AutoWrap
      {
         get { return ckbAutoWrap.Checked; }
      }

      public bool RepeatsTitle
      {
         get { return ckbRepeatColumnTitles.Checked; }
      }

      /// <summary>
      /// Returns an empty array while only objects is chosen. tableContentChanged derives
      /// ShowStatistics from this array's length.
      /// </summary>
      public int[] StatisticsKeys
      {
         get
         {
            if (rbOnlyStatistics.Checked || rbObjectsAndStatistics.Checked)
            {
               return _statisticKeys;
            }
            else
            {
               return new int[0];
            }
         }
      }

      public bool ShowObjects
      {
         // True unless only statistics is chosen, including when no radio button is checked.
         get { return !rbOnlyStatistics.Checked; }
      }

      public bool ColumnNamesAsTitle
      {
         // Always false for static data, whatever the checkbox shows.
         get { return (!UseStaticData && ckbColumnTitle.Checked); }
      }
      #endregion

      #region Methoden

      public bool HasAnyTextboxFocus()
      {
         if (tbFilter.Focused) return true;
         else return false;
      }

      /// <summary>
      /// Static data always passes. In layer mode the checks run in order (formula syntax,
      /// selection present, at least one column), and the first failure shows a message, focuses
      /// the related control and returns false.
      /// </summary>
      public bool CheckInput()
      {
         if(!UseStaticData)
         {
            if(ObjectSelectionMode == ObjectSelectionType.FilteredByFormula)
            {
               string errMsg;
               int pos;
               // The filter must parse as a Boolean formula for the selected layer. The error text
               // and position that come back are not used.
               if(!SelectedLayer.CheckFormula(this.Filter, ApiFormulaDataType.Boolean, out errMsg, out pos))
               {
                  GuiMessages.ShowError(GuiManager.StringTable.Get("TablePropertiesForumlaError"));
                  tbFilter.Focus();
                  return false;
               }
            }
            else if(ObjectSelectionMode == ObjectSelectionType.SelectedInLayer)
            {
               if(!SelectedLayer.IsAnySelected())
               {
                  GuiMessages.ShowError(GuiManager.StringTable.Get("TablePropertiesNoLayerObjectsSelected", SelectedLayer.Name));
                  cbObjectSelection.Focus();
                  return false;
               }
            }

            // Runs for every layer-mode selection type, including after the two checks above have
            // passed.
            if(this.SelectedColumns.Length == 0)
            {
               GuiMessages.ShowError(GuiManager.StringTable.Get("TablePropertiesNoColumnsSelected"));
               clbColumns.Focus();
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Updates the combobox of layers after a name change of a layer.
      /// </summary>
      /// <param name="layer"></param>
      /// <returns>always true</returns>
      public bool UpdateAfterLayerNameChanged(Layer layer)
      {
         Layer currLayer = this.SelectedLayer;

         Layer[] layers = GuiComponentAccessor.Instance.RegioApplication.Project.GetSortedLayers();
         cbSource.Items.Clear();
         cbSource.Items.Add(GuiStrings.LayoutTableContentControl_StaticData);

         foreach (Layer l in layers)
         {
            cbSource.Items.Add(l);
         }

         if (currLayer == null)
         {
            cbSource.SelectedIndex = 0;
         }
         else
         {
            cbSource.SelectedItem = currLayer;
         }

         return true;
      }

      public void UpdateDirtyState()
      {
         tableContentChanged();
      }

      #endregion

      #region Eigene Methoden

      /// <summary>
      /// Copies the control state into the shared backing object and hands it to
      /// DirtyChecker.DataChanged. Every handler in this control ends by calling it.
      /// </summary>
      private void tableContentChanged()
      {
         // Serialisiere Controls
         _layoutTableContentData.SourceMode = UseStaticData ?
                                                          TableDataSourceMode.StaticData
                                                          : TableDataSourceMode.ObjectsFromSourceLayer;

         if (UseStaticData)
         {
            _layoutTableContentData.SourceLayerKey = "";
         }
         else
         {
            // With layer mode and no layer selected, the method returns before updating anything,
            // so DirtyChecker is not told about this state.
            if (SelectedLayer == null) { return; }
            _layoutTableContentData.SourceLayerKey = SelectedLayer.Key;
         }

         _layoutTableContentData.Filter = Filter;
         _layoutTableContentData.ObjectSelectionType = ObjectSelectionMode;
         _layoutTableContentData.ColumnKeys = SelectedColumns;
         _layoutTableContentData.ShowStatistics = (StatisticsKeys.Length != 0);
         _layoutTableContentData.StatisticKeys = StatisticsKeys;
         _layoutTableContentData.ShowObjects = ShowObjects;

         _layoutTableContentData.ShowTitles = ColumnNamesAsTitle;
         _layoutTableContentData.RepeatsTitle = RepeatsTitle;

         _layoutTableContentData.Transposed = Transposed;
         _layoutTableContentData.AutoWrap = AutoWrap;

         DirtyChecker.DataChanged(_layoutTableContentData);
      }

      /// <summary>
      /// Builds the object selection entries for the selected layer in this order: All, one entry
      /// per map layer showing this layer in any map of the layout, SelectedInLayer,
      /// FilteredByFormula and, only when the layer is the table's stored source, KeepTableObjects.
      /// It then preselects the entry that matches the requested type.
      /// </summary>
      private void initObjectSelection(ObjectSelectionType initSelectionType, MapLayer initMapLayer)
      {
         Layer selLayer = this.SelectedLayer;

         cbObjectSelection.Items.Clear();
         if (selLayer == null) return;

         // Map layers are matched by their underlying layer's key, so one layer shown in two maps
         // gives two entries.
         Map[] maps = _tableElement.Layout.AllMaps13;
         Collection<MapLayer> mapLayers = new Collection<MapLayer>();
         for (int i = 0; i < maps.Length; i++)
         {
            Map map = maps[i];
            for (int j = 0; j < map.MapLayers.Count; j++)
            {
               MapLayer mapLayer = map.MapLayers[j];
               if (mapLayer.Layer.Key == selLayer.Key)
               {
                  mapLayers.Add(mapLayer);
               }
            }
         }

         cbObjectSelection.Items.Add(new ObjectSelectionComboItem(ObjectSelectionType.All));
         foreach (MapLayer mapLayer in mapLayers)
         {
            cbObjectSelection.Items.Add(new ObjectSelectionComboItem(mapLayer));
         }
         cbObjectSelection.Items.Add(new ObjectSelectionComboItem(ObjectSelectionType.SelectedInLayer));
         cbObjectSelection.Items.Add(new ObjectSelectionComboItem(ObjectSelectionType.FilteredByFormula));

         // Keeping the table's objects only makes sense for the layer they came from, so other
         // layers do not get this entry.
         if (selLayer.Key == _tableElement.SourceLayerKey)
         {
            cbObjectSelection.Items.Add(new ObjectSelectionComboItem(ObjectSelectionType.KeepTableObjects));
         }

         // Selects the first entry of the requested type. A visible-in-map entry must also carry
         // the same map layer. When nothing matches (Undefined, or a map layer that is gone)
         // nothing is selected, and ObjectSelectionMode then reports Undefined.
         foreach (ObjectSelectionComboItem comboItem in cbObjectSelection.Items)
         {
            if (comboItem.SelectionType == initSelectionType)
            {
               if (initSelectionType == ObjectSelectionType.VisibleInMap
                     && comboItem.MapLayer != initMapLayer)
               {
                  continue;
               }
               else
               {
                  // Assigning the selection fires the object selection handler, which updates the
                  // filter controls.
                  cbObjectSelection.SelectedItem = comboItem;
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Fills the column list. Stored keys come first, checked and in stored order, followed by
      /// the remaining layer columns unchecked in layer order. With null keys, every column is
      /// checked in layer order. For example, columns A, B, C, D with keys [C, A, X] give C✓, A✓,
      /// B, D, and X is skipped.
      /// </summary>
      private void initColumnSelection(Layer layer, string[] selectedColumnKeys)
      {
         bool wasClosed = false;
         clbColumns.Items.Clear();
         try
         {
            // Opens the layer resource only if it is not already open locally, and the finally
            // block closes only what this method opened.
            if (!layer.IsLocalOpen)
            {
               layer.Project.LoadResource(layer);
               wasClosed = true;
            }
            _checkingListboxItems = true;

            // An empty key array takes this branch, so every column is added unchecked.
            if (selectedColumnKeys != null)
            {
               for (int i = 0; i < selectedColumnKeys.Length; i++)
               {
                  Column col = layer.Columns[selectedColumnKeys[i]];
                  if (col != null)
                  {
                     int idx = clbColumns.Items.Add(new ColumnWrapper(col));
                     clbColumns.SetItemChecked(idx, true);
                  }
               }
               for (int i = 0; i < layer.Columns.Count; i++)
               {
                  int foundIdx = findKey(layer.Columns[i].Key, selectedColumnKeys);
                  if (foundIdx == -1)
                  {
                     clbColumns.Items.Add(new ColumnWrapper(layer.Columns[i]));
                  }
               }
            }
            else
            {
               for (int i = 0; i < layer.Columns.Count; i++)
               {
                  int idx = clbColumns.Items.Add(new ColumnWrapper(layer.Columns[i]));
                  clbColumns.SetItemChecked(idx, true);
               }
            }
         }
         finally
         {
            if (wasClosed)
            {
               layer.Project.CloseResource(layer);
            }
            _checkingListboxItems = false;
            // Runs in finally so that the All box reflects the list even if filling it throws.
            updateCheckAllCheckBox(clbColumns.CheckedItems.Count);
         }
      }

      /// <summary>
      /// Linear search for a key. Returns its index, or -1 when keys is null or the key is absent.
      /// </summary>
      private int findKey(string searchKey, string[] keys)
      {
         if (keys == null) return -1;

         for (int i = 0; i < keys.Length; i++)
         {
            if (keys[i] == searchKey)
            {
               return i;
            }
         }

         return -1;
      }

      /// <summary>
      /// Tri-state display of the All box: no checked items gives Unchecked, all checked gives
      /// Checked, anything else gives Indeterminate. For example, 2 of 5 gives Indeterminate, and
      /// an empty list with 0 gives Unchecked.
      /// </summary>
      private void updateCheckAllCheckBox(int checkedItemCount)
      {
         _changingAllCheckBox = true;
         if (checkedItemCount == 0)
         {
            this.ckbAll.CheckState = CheckState.Unchecked;
         }
         else if (checkedItemCount == clbColumns.Items.Count)
         {
            this.ckbAll.CheckState = CheckState.Checked;
         }
         else
         {
            this.ckbAll.CheckState = CheckState.Indeterminate;
         }
         _changingAllCheckBox = false;
      }

      #endregion

      #region Event Handler

      /// <summary>
      /// Switching the source clears the columns. Static data disables the layer-related controls.
      /// A layer enables them and refills the object selection with All and the columns with every
      /// column checked.
      /// </summary>
      private void handle_cbSource_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         // reset object selection and columns
         this.clbColumns.Items.Clear();

         if (UseStaticData)
         {
            this.lblSource.Enabled = false;
            this.cbObjectSelection.Enabled = false;
            this.lblFilter.Enabled = false;
            this.tbFilter.Enabled = false;
            this.btnChooseFilter.Enabled = false;
            this.lblColumns.Enabled = false;
            this.clbColumns.Enabled = false;
            this.btnColUp.Enabled = false;
            this.btnColDown.Enabled = false;
            this.ckbAll.Enabled = false;
            this.ckbColumnTitle.Enabled = false;
            this.rbObjectsAndStatistics.Enabled = false;
            this.rbOnlyObjects.Enabled = false;
            this.rbOnlyStatistics.Enabled = false;
            this.btnShowStatistics.Enabled = false;
            this.btnSortLayer.Enabled = false;
         }
         else
         {
            this.lblSource.Enabled = true;
            this.cbObjectSelection.Enabled = true;
            this.lblFilter.Enabled = true;
            this.tbFilter.Enabled = true;
            this.btnChooseFilter.Enabled = true;
            this.lblColumns.Enabled = true;
            this.clbColumns.Enabled = true;
            this.btnColUp.Enabled = true;
            this.btnColDown.Enabled = true;
            this.ckbAll.Enabled = true;
            this.ckbColumnTitle.Enabled = true;
            this.rbObjectsAndStatistics.Enabled = true;
            this.rbOnlyObjects.Enabled = true;
            this.rbOnlyStatistics.Enabled = true;
            this.btnShowStatistics.Enabled = true;

            // Selecting the All entry runs the object selection handler, which disables the filter
            // controls again. So enabling them first above does not leave them active.
            initObjectSelection(ObjectSelectionType.All, null);
            // Passing null keys checks every column of the new layer.
            initColumnSelection(SelectedLayer, null);
            btnSortLayer.Enabled = true;
         }

         tableContentChanged();
      }

      private void handle_cbObjectSelection_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         ObjectSelectionComboItem item = (ObjectSelectionComboItem)cbObjectSelection.SelectedItem;

         // Clearing or rebuilding the items leaves no selection, and such calls are ignored.
         if (item == null) return;

         // The filter controls are usable only while filtering by formula.
         if (item.SelectionType == ObjectSelectionType.FilteredByFormula)
         {
            lblFilter.Enabled = true;
            this.tbFilter.Enabled = true;
            this.btnChooseFilter.Enabled = true;
         }
         else
         {
            lblFilter.Enabled = false;
            this.tbFilter.Enabled = false;
            this.btnChooseFilter.Enabled = false;
         }

         tableContentChanged();
      }

      /// <summary>
      /// ItemCheck fires before the item's state changes, so CheckedItems still holds the old
      /// count. The count is adjusted by one here, and the dirty update is posted with BeginInvoke
      /// so that it reads the new state. For example, with 3 of 5 checked, unchecking one gives 2
      /// and the All box becomes Indeterminate.
      /// </summary>
      private void handle_clbColumns_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
      {
         if (_checkingListboxItems)
         {
            return;
         }
         int newCheckedItemCount = this.clbColumns.CheckedItems.Count;
         // Any transition other than checked to unchecked is counted as one more checked item.
         if ((e.CurrentValue == CheckState.Checked) && (e.NewValue == CheckState.Unchecked))
         {
            --newCheckedItemCount;
         }
         else
         {
            ++newCheckedItemCount;
         }
         updateCheckAllCheckBox(newCheckedItemCount);
         this.BeginInvoke(new TableContentChangedDelegate(this.tableContentChanged));
      }

      /// <summary>
      /// Checked checks every column and Unchecked clears them all. Indeterminate leaves the items
      /// as they are. The flag keeps ItemCheck from reacting to each item.
      /// </summary>
      private void handle_ckbAll_CheckedChanged(object sender, System.EventArgs e)
      {
         if (_changingAllCheckBox) return;

         _checkingListboxItems = true;
         if (this.ckbAll.CheckState == CheckState.Checked)
         {
            for (int i = 0; i < clbColumns.Items.Count; i++)
            {
               clbColumns.SetItemChecked(i, true);
            }
         }
         else if (this.ckbAll.CheckState == CheckState.Unchecked)
         {
            for (int i = 0; i < clbColumns.Items.Count; i++)
            {
               clbColumns.SetItemChecked(i, false);
            }
         }
         _checkingListboxItems = false;

         tableContentChanged();
      }

      /// <summary>
      /// Moves the selected column one place up or down, keeping its check state and selection.
      /// Nothing happens with no selection, at the top for up, or at the bottom for down. For
      /// example, index 2 with down is removed and reinserted at 3.
      /// </summary>
      private void handle_btnColUpDown_Click(object sender, EventArgs e)
      {
         try
         {
            bool isUp = true;
            if (sender == btnColDown) isUp = false;
            if (this.clbColumns.SelectedIndex < 0)
            {
               return;
            }
            int oldSelectedIndex = this.clbColumns.SelectedIndex;
            // Removing the item loses its check state, so the state is saved here and restored
            // after the insert.
            bool oldChecked = this.clbColumns.GetItemChecked(oldSelectedIndex);

            object selectedObject = this.clbColumns.Items[oldSelectedIndex];
            int newIndex = oldSelectedIndex + 1;
            if (isUp)
            {
               // statements for Up
               newIndex = oldSelectedIndex - 1;
            }

            // no change on top
            if (oldSelectedIndex == 0 && isUp)
            {
               return;
            }

            // no change on last item
            if (oldSelectedIndex == this.clbColumns.Items.Count - 1 && !isUp)
            {
               return;
            }

            // there is a ChangeItems method, but the selection and checking does not work
            this.clbColumns.Items.RemoveAt(oldSelectedIndex);
            this.clbColumns.Items.Insert(newIndex, selectedObject);
            this.clbColumns.SetItemChecked(newIndex, oldChecked);
            this.clbColumns.SetSelected(newIndex, true);

            tableContentChanged();
         }
         catch (Exception exc)
         {
            // Any exception from the move goes to the common unexpected-error handler instead of
            // leaving this event handler.
            GuiTools.HandleUnexpectedException(this, exc);
         }
      }

      /// <summary>
      /// Opens the selection dialog for the source layer so the filter can be edited. The layer
      /// resource is loaded for the whole dialog and closed in finally.
      /// </summary>
      private void handle_btnChooseFilter_Click(object sender, EventArgs e)
      {
         Layer sourceLayer = this.SelectedLayer;
         sourceLayer.Project.LoadResource(sourceLayer);
         try
         {
            using (frmSelection form = new frmSelection(sourceLayer))
            {
               form.SetSelectionPropertiesInvisible();
               SelectionCondition[] conditions = null;
               bool addOtherConditions = true;
               // The current filter text is analysed into conditions. If that works, the dialog
               // starts from those conditions; otherwise it starts from the raw text.
               sourceLayer.AnalysePredicate(this.tbFilter.Text, out conditions, out addOtherConditions);
               if (conditions != null)
               {
                  form.InitializeDialog(conditions, addOtherConditions);
               }
               else
               {
                  form.InitializeDialog(this.tbFilter.Text);
               }
               form.ShowAdvanced = false;

               // The modal dialog call is bracketed by the GUI manager's before and after hooks.
               GuiManager.Instance.BeforeShowModalDialog();
               DialogResult drSelection = form.ShowDialog(this);
               GuiManager.Instance.AfterShowModalDialog();

               if (drSelection == DialogResult.OK)
               {
                  // Only an OK result replaces the filter text and records the dialog's selection
                  // settings.
                  this.tbFilter.Text = form.SelectionString;
                  tableContentChanged();

                  // Assign changed filter to DialogManager to provide selectionsettings of LastDialogs
                  DialogManager.Instance.AddSelectionSetting(form.GetSelectionSettings());
               }
            }
         }
         finally
         {
            sourceLayer.Project.CloseResource(sourceLayer);
         }
      }

      /// <summary>
      /// Lets the user choose statistic keys, starting from the current ones. On OK the radio
      /// buttons are brought in line with the result.
      /// </summary>
      private void handle_btnShowStatistics_Click(object sender, EventArgs e)
      {
         using (frmChooseTableStatisticKeys form = new frmChooseTableStatisticKeys(_statisticKeys))
         {
            GuiManager.Instance.BeforeShowModalDialog();
            DialogResult drVariableChoice = form.ShowDialog(GuiManager.Instance.MainForm);
            GuiManager.Instance.AfterShowModalDialog();

            if (drVariableChoice == DialogResult.OK)
            {
               // Suppresses the radio handler, which would otherwise replace an empty key set with
               // its default set.
               _changingStatisticsRadios = true;

               _statisticKeys = form.SelectedStatistics;
               // Non-empty keys switch only objects to objects and statistics, while only
               // statistics stays as it is. Empty keys force only objects.
               if (_statisticKeys.Length != 0)
               {
                  if (rbOnlyObjects.Checked)
                  {
                     rbObjectsAndStatistics.Checked = true;
                  }
               }
               else
               {
                  rbOnlyObjects.Checked = true;
               }

               _changingStatisticsRadios = false;

               tableContentChanged();
            }
         }
      }

      /// <summary>
      /// When a statistics mode is active but no keys are chosen, a fixed default key set is filled
      /// in so the table has statistics to show.
      /// </summary>
      private void handle_rbStatistics_CheckedChanged(object sender, EventArgs e)
      {
         if (_changingStatisticsRadios) return;

         if (!rbOnlyObjects.Checked && (_statisticKeys.Length == 0))
         {
            _statisticKeys = new int[] { -10002, -10003, -10004, -10005 };
         }

         tableContentChanged();
      }

      private void handle_ckbAutoWrap_CheckedChanged(object sender, EventArgs e)
      {
         tableContentChanged();
      }

      private void handle_ckbTransposed_CheckedChanged(object sender, EventArgs e)
      {
         tableContentChanged();
      }

      private void handle_ckbRepeatColumnTitles_CheckedChanged(object sender, EventArgs e)
      {
         tableContentChanged();
      }

      private void handle_ckbColumnTitle_CheckedChanged(object sender, EventArgs e)
      {
         tableContentChanged();
      }

      #endregion

      #region methoden fuer drag und drop der columns

      /// <summary>
      /// Records the item under the pointer and builds a drag box of the system drag size centred
      /// on that point. A press outside any item leaves the previous state untouched.
      /// </summary>
      private void Handle_clbColumns_MouseDown(object sender, MouseEventArgs e)
      {
         if (((CheckedListBox)sender).Items.Count == 0)
         {
            return;
         }

         _OriIndex = ((CheckedListBox)sender).IndexFromPoint(e.X, e.Y);

         if (_OriIndex < 0)
         {
            return;
         }

         ColumnWrapper sel = (ColumnWrapper)((CheckedListBox)sender).Items[_OriIndex];

         _IndexOfItemUnderMouseToDrag = ((CheckedListBox)sender).IndexFromPoint(e.X, e.Y);
         if (_IndexOfItemUnderMouseToDrag != -1)
         {
            Size dragSize = SystemInformation.DragSize;
            _DragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
         }
         else
         {
            _DragBoxFromMouseDown = Rectangle.Empty;
         }
      }

      private void Handle_clbColumns_MouseUp(object sender, MouseEventArgs e)
      {
         // A new Rectangle equals Rectangle.Empty, so no drag starts until the next mouse-down.
         _DragBoxFromMouseDown = new Rectangle();
      }

      /// <summary>
      /// A drag starts only while the left button is held and the pointer has left the drag box, so
      /// a plain click still checks or selects.
      /// </summary>
      private void Handle_clbColumns_MouseMove(object sender, MouseEventArgs e)
      {
         if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
         {
            if ((_DragBoxFromMouseDown != Rectangle.Empty) && !_DragBoxFromMouseDown.Contains(e.X, e.Y))
            {
               _ScreenOffset = SystemInformation.WorkingArea.Location;

               DragDropEffects dropEffect = ((CheckedListBox)sender).DoDragDrop(
                  (ColumnWrapper)((CheckedListBox)sender).Items[_IndexOfItemUnderMouseToDrag],
                  DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Scroll);

               // After a move drop, the item above the original position is selected, or the first
               // item when the dragged item was at the top.
               if (dropEffect == DragDropEffects.Move)
               {
                  if (_IndexOfItemUnderMouseToDrag > 0)
                  {
                     ((CheckedListBox)sender).SelectedIndex = _IndexOfItemUnderMouseToDrag - 1;
                  }
                  else if (((CheckedListBox)sender).Items.Count > 0)
                  {
                     ((CheckedListBox)sender).SelectedIndex = 0;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Only ColumnWrapper data is accepted, and only as a move. The index under the pointer is
      /// recorded on each move.
      /// </summary>
      private void Handle_clbColumns_DragOver(object sender, DragEventArgs e)
      {
         if (e.Data.GetDataPresent(typeof(ColumnWrapper)) == false)
         {
            e.Effect = DragDropEffects.None;
            return;
         }

         if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
         {
            e.Effect = DragDropEffects.Move;
         }
         else
         {
            e.Effect = DragDropEffects.None;
         }

         _IndexOfItemUnderMouseToDrop = ((CheckedListBox)sender).IndexFromPoint(((CheckedListBox)sender).PointToClient(new Point(e.X, e.Y)));
      }

      /// <summary>
      /// Inserts a copy of the dragged item at the target, copies its check state and then removes
      /// the original. For a move down, ori 1 and new 3 insert at 4 and remove 1, leaving the item
      /// at 3. For a move up, ori 3 and new 1 insert at 1 and remove the shifted original at 4. A
      /// drop below the last item (-1) appends it.
      /// </summary>
      private void Handle_clbColumns_DragDrop(object sender, DragEventArgs e)
      {
         if (e.Data.GetDataPresent(typeof(ColumnWrapper)) == true)
         {
            ColumnWrapper sel = (ColumnWrapper)e.Data.GetData(typeof(ColumnWrapper));

            _NewIndex = ((CheckedListBox)sender).IndexFromPoint(
               ((CheckedListBox)sender).PointToClient(new Point(e.X, e.Y)));

            if (_NewIndex != _OriIndex)
            {
               if (_NewIndex > -1)
               {
                  if (_NewIndex > _OriIndex)
                  {
                     ((CheckedListBox)sender).Items.Insert(_NewIndex + 1, sel);
                     if (((CheckedListBox)sender).GetItemChecked(_OriIndex) == true)
                     {
                        ((CheckedListBox)sender).SetItemChecked(_NewIndex + 1, true);
                     }
                     ((CheckedListBox)sender).Items.RemoveAt(_OriIndex);
                  }
                  else
                  {
                     ((CheckedListBox)sender).Items.Insert(_NewIndex, sel);
                     if (((CheckedListBox)sender).GetItemChecked(_OriIndex + 1) == true)
                     {
                        ((CheckedListBox)sender).SetItemChecked(_NewIndex, true);
                     }
                     ((CheckedListBox)sender).Items.RemoveAt(_OriIndex + 1);
                  }
               }
               else
               {
                  ((CheckedListBox)sender).Items.Add(sel);
                  if (((CheckedListBox)sender).GetItemChecked(_OriIndex) == true)
                  {
                     ((CheckedListBox)sender).SetItemChecked(((CheckedListBox)sender).Items.Count - 1, true);
                  }
                  ((CheckedListBox)sender).Items.RemoveAt(_OriIndex);
               }
            }
         }
      }

      /// <summary>
      /// Cancels the drag once the mouse, shifted by the working area's origin, leaves the desktop
      /// bounds of the form that holds the list.
      /// </summary>
      private void Handle_clbColumns_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
      {
         if (sender as CheckedListBox != null)
         {
            Form myForm = ((CheckedListBox)sender).FindForm();

            if ((Control.MousePosition.X - _ScreenOffset.X) < myForm.DesktopBounds.Left ||
                (Control.MousePosition.X - _ScreenOffset.X) > myForm.DesktopBounds.Right ||
                (Control.MousePosition.Y - _ScreenOffset.Y) < myForm.DesktopBounds.Top ||
                (Control.MousePosition.Y - _ScreenOffset.Y) > myForm.DesktopBounds.Bottom)
            {
               e.Action = DragAction.Cancel;
            }
         }
      }

      /// <summary>
      /// DragOver sets the effect again on each move over the list, so the effect chosen here lasts
      /// only until the first DragOver.
      /// </summary>
      private void Handle_clbColumns_DragEnter(object sender, DragEventArgs e)
      {
         if (e.Data.GetDataPresent(DataFormats.Text))
         {
            e.Effect = DragDropEffects.Move;
         }
         else
         {
            e.Effect = DragDropEffects.None;
         }
      }

      #endregion

      /// <summary>
      /// Splits the columns by check state, keyed by column key, and rebuilds the list in layer
      /// column order with the checked ones first. For example, list D✓, A, C✓, B over layer order
      /// A, B, C, D becomes C✓, D✓, A, B. Dictionary.Add requires each column key in the list to be
      /// distinct.
      /// </summary>
      private void btnSortLayer_Click(object sender, EventArgs e)
      {
         Dictionary<string, ColumnWrapper> checkedColumns = new Dictionary<string, ColumnWrapper>();
         Dictionary<string, ColumnWrapper> otherColumns = new Dictionary<string, ColumnWrapper>();

         foreach (ColumnWrapper w in clbColumns.Items)
         {
            if (clbColumns.CheckedItems.Contains(w))
               checkedColumns.Add(w.ColumnKey, w);
            else
               otherColumns.Add(w.ColumnKey, w);
         }

         InitSortedByLayer(checkedColumns, otherColumns);
         tableContentChanged();
      }

      /// <summary>
      /// Rebuilds the list from the two groups, each in the selected layer's column order, with
      /// checked state set by Items.Add. Columns in neither group are not re-added. The layer is
      /// opened only if needed and closed again in finally.
      /// </summary>
      private void InitSortedByLayer(Dictionary<string, ColumnWrapper> checkedColumns, Dictionary<string, ColumnWrapper> otherColumns)
      {
         bool wasClosed = false;
         clbColumns.Items.Clear();
         try
         {
            if (!SelectedLayer.IsLocalOpen)
            {
               SelectedLayer.Project.LoadResource(SelectedLayer);
               wasClosed = true;
            }
            _checkingListboxItems = true;

            foreach (Column col in SelectedLayer.Columns)
            {
               if (checkedColumns.ContainsKey(col.Key))
                  clbColumns.Items.Add(checkedColumns[col.Key], true);
            }
            foreach (Column col in SelectedLayer.Columns)
            {
               if (otherColumns.ContainsKey(col.Key))
                  clbColumns.Items.Add(otherColumns[col.Key], false);
            }
         }
         finally
         {
            if (wasClosed)
            {
               SelectedLayer.Project.CloseResource(SelectedLayer);
            }
            _checkingListboxItems = false;
            // Runs in finally so that the All box matches the rebuilt list even if loading the
            // layer fails.
            updateCheckAllCheckBox(clbColumns.CheckedItems.Count);
         }
      }
   }
}
