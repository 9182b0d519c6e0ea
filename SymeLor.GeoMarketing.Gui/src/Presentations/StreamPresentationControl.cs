using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinChart;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class StreamPresentationControl : System.Windows.Forms.UserControl
	{
		#region Designer members
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pbTooManyValues;
        private System.Windows.Forms.ToolTip toolTip1;
        private CharacteristicsControl characteristicsControl1;
        private ComboBox cbColumns;
        private Label label2;
		private MapLayer _mapLayer;
		private ColorCombinationComboBox cbColorCombinations;
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar _toolbar;
		private LocationMatchDisplayControl locationMatchDisplayControl1;
		#endregion

		#region private members

		private bool _initializing = true;
		private string _initializationErrorMessage = "";
		private object _selectedColorCombi;

		private FlowPresentationDescription _presentationDescription = FlowPresentationDescription.CreateDefault();
		private ArrayList _columnKeys = new ArrayList();

		#endregion

		#region ctors
		public StreamPresentationControl()
		{
			InitializeComponent();

            if (null == GuiManager.Instance) return;
            cbColumns.SelectedIndexChanged += new System.EventHandler(handle_cbColumns_SelectedIndexChanged);
            characteristicsControl1.CharacteristicsChanged += new System.EventHandler(handle_characteristicsControl1_CharacteristicsChanged);
            characteristicsControl1.ToggleColorRampDirection += new System.EventHandler(handle_characteristicsControl1_ToggleColorRampDirection);
			_toolbar.ShowHideLayerObjectsClicked += new System.EventHandler(handle__toolbar_ShowHideLayerObjectsClicked);
			_toolbar.SettingsClicked += new System.EventHandler(handle__toolbar_SettingsClicked);

			cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
			cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
			cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);
			locationMatchDisplayControl1.MatchingChanged += new EventHandler(handle_matchLocationDisplayControl1_MatchingChanged);
			_toolbar.ButtonTooltip_Settings = GuiStrings.TT_PresentationButton_StreamSettings;
		}

		public String InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public MapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FlowPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
		}
		public PresentationToolbar Toolbar { get { return _toolbar; } }


		#endregion

		#region public methods

		public bool Init(MapLayer maplayer, bool showErrorMessage)
		{
			// The dirty checker is switched off while the controls are filled, then given the
			// resulting description as its baseline, so loading never counts as a user change.
			DirtyChecker.IsActive = false;
			_initializationErrorMessage = "";

			characteristicsControl1.ControlMode = CharacteristicsControl.BRUSH;

			_mapLayer = maplayer;
			_presentationDescription = _mapLayer.Presentations.Stream.GetDescription();
			
			_toolbar.InitShowHideLayerObjects(_presentationDescription.DrawObjects);

			bool success = false;
			initColumns();
			if(initCharacteristics())
			{
				initMatching();
				descriptionChanged(false);
				success = true;

			}

			// Reactivated and rebased even when initialisation failed, so later edits are still
			// tracked against what was loaded.
			DirtyChecker.IsActive = true;
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription);

			if (success)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Call this method that data set on the presentation tab has possibly changed, e.g. if the update button was pressed.
		///</summary>
		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		/// <summary>
		/// The method is called from the owner after the columns of _mapLayer.Layer have been modified.
		/// Because not all referred objects might be existing anymore the description is validated
		/// and in case default values are used as necessary to avoid errors.
		/// </summary>
		/// <returns>true if presentation could be updated, otherwise false</returns>
		public bool UpdateAfterColumnsChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		/// <summary>
		/// The method is called from the owner after the columns of map or another referred layer have been modified.
		/// Because not all referred objects might be existing anymore the description is validated
		/// and in case default values are used as necessary to avoid errors.
		/// </summary>
		/// <returns>true if presentation could be updated, otherwise false</returns>
		public bool UpdateAfterMapContentChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		/// <summary>
		/// The method is called from the owner after the columns of map or another referred layer have been modified.
		/// Because not all referred objects might be existing anymore the description is validated
		/// and in case default values are used as necessary to avoid errors.
		/// </summary>
		/// <returns>true if presentation could be updated, otherwise false</returns>
		public bool UpdateAfterProjectContentChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		
		/// <summary>
		/// Updates style filtering.
		/// </summary>
		/// <returns>true if presentation could be updated, otherwise false</returns>
		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			try
			{
				// Only a change to the map layer shown here needs a full reinitialisation; any
				// other layer is reported as handled.
				if(!_mapLayer.Equals(mapLayer))
					return true;
				return Init(_mapLayer, false);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reinitializes the presentation if the content of the displayed layer has changed.
		/// </summary>
		/// <returns>true if presentation could be updated, otherwise false</returns>
		public bool UpdateAfterLayerContentChanged(Layer layer)
		{
			if(!_mapLayer.Layer.Equals(layer))
				return true;
			return Init(_mapLayer, false);
		}


		#endregion

		#region private methods

        #region init methods
            
		private void initMatching()
		{
			locationMatchDisplayControl1.Init(_presentationDescription.SourceLayerKey,
				_presentationDescription.SourceColumnKey, _mapLayer, _presentationDescription.LocationColumnKey, true);
		}

		/// <returns>false if the stream description is not possible with the current layer</returns>
		private bool initCharacteristics()
		{
			// An empty value list means no presentation has been set up for this layer yet, so a
			// description is requested from the dialog manager; when it returns no source layer
			// key, the current description is validated and filled instead.
			if (_presentationDescription.Values.Length == 0)
			{
				FlowPresentationDescription pd =
					DialogManager.Instance.GetStreamPresentationDescription(_mapLayer.Layer.Key,
						_presentationDescription.SourceLayerKey,
						_presentationDescription.SourceColumnKey,
						_presentationDescription.LocationColumnKey
						);


				if (pd.SourceLayerKey != "")
				{
					validateDescription(ref pd);
					_presentationDescription = updateValuesAndAttributes(pd);
				}
				else
				{
					validateDescription(ref _presentationDescription);
					_presentationDescription = updateValuesAndAttributes(_presentationDescription);
				}
			}
			else
			{
				validateDescription(ref _presentationDescription);
				updateValuesAndAttributes();
			}

			// _initializing suppresses the combo and grid handlers while they are filled from
			// code, so programmatic selection does not write back into the description or mark it
			// dirty.
			_initializing = true;

			updateCharacteristicsControl();

			cbColorCombinations.DisplayColorCount = characteristicsControl1.Values.Length;
			cbColorCombinations.SelectedObject = getCharacteristicsBrushs();

			_initializing = false;

			if ( _columnKeys.Contains( _presentationDescription.StreamColumnKey ) )
			{
				_initializing = true;
				cbColumns.SelectedIndex = _columnKeys.IndexOf( _presentationDescription.StreamColumnKey );
				_initializing = false;
			}
			else if ( cbColumns.Items.Count > 0 )
			{
				// Here _initializing is false, so selecting the first column runs the change
				// handler, which stores that column as StreamColumnKey and marks the description
				// changed.
				cbColumns.SelectedIndex = 0;
			}
			else
			{
				// No character or numeric column exists, so no flow value column can be chosen and
				// the stream presentation is not possible on this layer.
				return false;
			}

			return true;
		}

		#region updateVisualization/GridControl

		/// <summary>
		/// Called after update button has been pressed and after the source layer and the source column have been
		/// selected. Updates the data depending on the source layer and source column. Defines which value are
		/// displayed and also what the symbology for the values to display will be.
		/// </summary>
		private void updateCharacteristicsControl()
		{
			// With an object filter active, only the categories present in the filtered objects
			// are shown, but the full value and brush lists stay in the description so hidden
			// categories keep their colours.
			if (_mapLayer.ObjectFilterActive)
			{
				bool incomplete;
				object[] vals =
					_mapLayer.GetCharacteristicValues(_presentationDescription.LocationColumnKey,
													  GuiManager.RegioApplication.Settings.LimitOfCategories,
													  false, out incomplete);

				characteristicsControl1.Values = vals;
				// The grid gets one brush per filtered value, taken by string match from the full
				// description; a filtered value with no match is left with a null brush.
				characteristicsControl1.Brushes = getFilteredDescriptionBrushes(vals, _presentationDescription.Values,
					_presentationDescription.Brushes);
			}
			else
			{
				characteristicsControl1.Values = _presentationDescription.Values;
				characteristicsControl1.Brushes = _presentationDescription.Brushes;
			}
		}

		/// <summary>
		/// Values are compared by ToString, so a number and a string with the same text count as
		/// equal. Returns the first match, or -1 if there is none or the list is empty.
		/// </summary>
		private int findValue(object value, object[] allValues)
		{
			int i;

			for (i = 0; i < allValues.Length; i++)
			{
				string v1 = value.ToString();
				string v2 = allValues[i].ToString();

				if (v1.CompareTo(v2) == 0)
					return i;
			}

			return -1;
		}

		private RgBrush[] getFilteredDescriptionBrushes(object[] filteredValues, object[] allValues, RgBrush[] allBrushes)
		{
			RgBrush[] res = new RgBrush[filteredValues.Length];

			for (int i = 0; i < filteredValues.Length; i++)
			{
				int j = findValue(filteredValues[i], allValues);
				if (j != -1)
					res[i] = allBrushes[j].DeepClone();
			}

			return res;
		}

		/// <summary>
		/// Returns the amount of values currently shown in the characteristics control.
		/// </summary>
		/// <returns>the amount of available values for characteristics</returns>
		private int getCurrentValueCount()
		{
			try
			{
				if (null == characteristicsControl1.Values) return 0;
				return characteristicsControl1.Values.Length;
			}
			catch (Exception)
			{
				return 0;
			}
		}
		#endregion

		/// <summary>
		/// Method checks all involved columns and 			 
		/// </summary>
		/// <returns>false: if validation failed (also no valid column is found), 
		/// true: validation success</returns>
		private bool validateDescription(ref FlowPresentationDescription description)
		{
			Layer lay = null;

			// A missing or no longer existing source layer is replaced by the topmost regular map
			// layer other than the displayed one; the search runs from the last map layer down.
			if(description.SourceLayerKey=="" || !_mapLayer.Map.Project.ResourceExists(description.SourceLayerKey))
			{
				for (int i = _mapLayer.Map.MapLayers.Count-1; i >=0; i--)
				{
					if (_mapLayer.Map.MapLayers[i].Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point &&	
						((Layer)_mapLayer.Map.MapLayers[i].Layer).Key != _mapLayer.Layer.Key)
					{
						description.SourceLayerKey = ((Layer) _mapLayer.Map.MapLayers[i].Layer).Key;
						lay = _mapLayer.Map.MapLayers[i].Layer;
						break;
					}
				}
			}
			else
			{
				lay = (Layer)_mapLayer.Map.Project.GetResource(description.SourceLayerKey);
			}

			// With no other regular layer on the map there is nothing to draw flows from, and the
			// description is left only partly updated.
			if (null == lay) return false;

			// An unset or no longer existing source column falls back to the first column of the
			// source layer; a layer without columns fails validation.
			if(description.SourceColumnKey == "-2147483648" || !lay.Columns.Exist(description.SourceColumnKey))
			{
				if (lay.Columns.Count == 0) return false;				
				description.SourceColumnKey = lay.Columns[0].Key;
			}

			// The location column on the displayed layer falls back to its first column in the
			// same way.
			if(description.LocationColumnKey == "-2147483648" || !_mapLayer.Layer.Columns.Exist(description.LocationColumnKey))
			{
				if (_mapLayer.Layer.Columns.Count == 0) return false;				
				description.LocationColumnKey = _mapLayer.Layer.Columns[0].Key;
			}


			return true;
		}

		
		/// <summary>
		/// Inits the ComoBox for the destination columns. Removes all defined columns from the list. Adds all string
		/// or geographical attributes to the list. Adds the column name to the Combobox if the column is of string or
		/// geographical type.
		/// </summary>
		private void initColumns()
		{
			// initial setting;
			_columnKeys.Clear();

			cbColumns.Items.Clear();

			// Only character and numeric columns can hold the flow value; _columnKeys is kept
			// index-parallel to the combo items so SelectedIndex maps straight to a column key.
			for ( int i = 0 ; i < _mapLayer.Layer.Columns.Count ; i++ )
			{
				if ( ( _mapLayer.Layer.Columns[i].Type == LayerColumnType.Character ) ||
					( _mapLayer.Layer.Columns[i].Type == LayerColumnType.Integer ) )
				{
					_columnKeys.Add( _mapLayer.Layer.Columns[i].Key );
					cbColumns.Items.Add( _mapLayer.Layer.Columns[i].ToString() );
				}
			}
		}

		#endregion

		#region event methods

        #region Color combination stuff
        /// <summary>
        /// Sets color ramp selected last time. Is used if layer is switched in presentation
        /// dialog.
        /// </summary>
        private void setColorsFromLastSelectedColorCombi()
		{
			// Applies the ramp chosen last, or a red-green-blue default, to the current category
			// count. _initializing keeps the combo handlers quiet, and any failure is swallowed so
			// switching layers never fails here.
			_initializing = true;
			try 
			{
				cbColorCombinations.DisplayColorCount = getCurrentValueCount();
				if( null == _selectedColorCombi )
				{
					cbColorCombinations.SelectedObject = new RgColorRamp { ColorRampType = ColorRampType.CalcRgb, Colors = new Color[] { Color.Red, Color.Green, Color.Blue } };
				}
				else
				{
					cbColorCombinations.SelectedObject = _selectedColorCombi;
				}
				setSelectedColorCombinationToCharacteristics();

				_initializing = false;

				descriptionChanged(false);
			}
			catch
			{
				// nop
			}
			finally
			{
				_initializing = false;
			}
		}
        #endregion

        private void updateValuesAndAttributes()
		{
			_presentationDescription = updateValuesAndAttributes(_presentationDescription);
		}
		/// <summary>
		/// Retrieving up-to-date category values from the source layer and matching them
		/// with the values in the current stream presentation description. New categories
		/// are added with default colours and obsolete categories are pruned.
		/// </summary>
		private FlowPresentationDescription updateValuesAndAttributes( FlowPresentationDescription fd )
		{
			bool incomplete = false;							// whether too many categories
			ArrayList newValues = new ArrayList();				// new category values
			
			// The wait form is ended straight after the query, before any list work; a throwing
			// query leaves it open.
			Form form = GuiTools.StartWait(this);

			// retrieving up-to-date category values from the source layer and
			// matching them with the values in the current stream presentation
			// description

			newValues.AddRange((object[])_mapLayer.Layer.GetCharacteristicValues(
				fd.LocationColumnKey, 
				GuiManager.RegioApplication.Settings.LimitOfCategories,
				false, out incomplete));

            GuiTools.EndWait(form);

			// category value updating
			// =======================

			// new category values list
			//
			ArrayList oldValues = new ArrayList();
			oldValues.AddRange((object[])fd.Values);

			// remove obsolete category values
			//
			ArrayList invalidValues = new ArrayList();
			// Old values that still exist keep their order and come first; new values are appended
			// after them, so fd.Values and fd.Brushes stay index-aligned.
			foreach(object o in oldValues)
				if(!newValues.Contains(o))
					invalidValues.Add(o);

			foreach(object o in invalidValues)
				oldValues.Remove(o);

			// add new category values
			//
			ArrayList additionalValues = new ArrayList();
			foreach(object o in newValues)
				if(!oldValues.Contains(o))
					additionalValues.Add(o);

			foreach(object o in additionalValues)
				oldValues.Add(o);

			// update color definition if the number of categories has increased
			if( fd.Values.Length < oldValues.Count )
			{
				// generating default colors for the new number of categories
				Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors( oldValues.Count, ColorRampType.CalcRgb );

				// generating a default brush definition
				RgBrush[] brushes = new RgBrush[oldValues.Count];
				for(int i = 0; i < oldValues.Count; i++)
				{
					brushes[i] = new RgBrush();
					brushes[i].ForeColor = colors[i];
				}
				fd.Brushes = brushes;
			}
			// prune color definition if the number of categories has decreased
			else if( fd.Values.Length > oldValues.Count )
			{
				// pruning the brush definition
				RgBrush[] brushes = new RgBrush[oldValues.Count];
				for(int i = 0; i < oldValues.Count; i++)
				{
					int j = Array.IndexOf(fd.Values, oldValues[i]);
					brushes[i] = j != -1 ? fd.Brushes[j] : new RgBrush();
				}
				fd.Brushes = brushes;
			}
			// else do not modify the colors

			// store the new category values
			fd.Values = oldValues.ToArray();

			// character table shows special message (display only) if incomplete categories
			setIncomplete(incomplete);

			return fd;
		}

		private void setIncomplete(bool incomplete)
		{
			if (incomplete)
			{
				pbTooManyValues.Visible = true;
				// The tooltip names the category limit, the same setting used as the cap when the
				// values were read.
				toolTip1.SetToolTip(pbTooManyValues, GuiManager.StringTable.Get("TooManyCharacteristics", GuiManager.RegioApplication.Settings.LimitOfCategories));
			}
			else
			{
				pbTooManyValues.Visible = false;
				toolTip1.SetToolTip(pbTooManyValues, "");
			}
		}

		#endregion

		#region other stuff
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (null != components) components.Dispose();
				// The colour combo is disposed only on an explicit dispose.
				cbColorCombinations.Dispose();
			}
			base.Dispose(disposing);
		}
        #endregion
        #region Designer/Resharper stuff
        #region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StreamPresentationControl));
            this.pbTooManyValues = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbColumns = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.characteristicsControl1 = new CharacteristicsControl();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this._toolbar = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar();
            this.locationMatchDisplayControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl();
            ((System.ComponentModel.ISupportInitialize)(this.pbTooManyValues)).BeginInit();
            this.SuspendLayout();
            // 
            // pbTooManyValues
            // 
            resources.ApplyResources(this.pbTooManyValues, "pbTooManyValues");
            this.pbTooManyValues.Image = SymeLor.GeoMarketing.Gui.IconResources.error_24;
            this.pbTooManyValues.Name = "pbTooManyValues";
            this.pbTooManyValues.TabStop = false;
            // 
            // cbColumns
            // 
            resources.ApplyResources(this.cbColumns, "cbColumns");
            this.cbColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColumns.Name = "cbColumns";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // characteristicsControl1
            // 
            resources.ApplyResources(this.characteristicsControl1, "characteristicsControl1");
            this.characteristicsControl1.BackColor = System.Drawing.SystemColors.Control;
            this.characteristicsControl1.ControlMode = CharacteristicsControl.BRUSH;
            this.characteristicsControl1.Name = "characteristicsControl1";
            this.characteristicsControl1.Sizes = new float[0];
            this.characteristicsControl1.Values = new object[0];
            // 
            // cbColorCombinations
            // 
            this.cbColorCombinations.AddToPaletteEntryAvailable = true;
            resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
            this.cbColorCombinations.DisplayColorCount = 0;
            this.cbColorCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
            this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColorCombinations.FormattingEnabled = true;
            this.cbColorCombinations.Name = "cbColorCombinations";
            this.cbColorCombinations.SelectedItem = null;
            this.cbColorCombinations.SelectedObject = null;
            // 
            // _toolbar
            // 
            this._toolbar.BackColor = System.Drawing.Color.White;
            this._toolbar.ButtonTooltip_Settings = "Stil-Einstellungen";
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = false;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = false;
            this._toolbar.ButtonVisible_RangeBounds = false;
            this._toolbar.ButtonVisible_RangeCount = false;
            this._toolbar.ButtonVisible_Settings = true;
            this._toolbar.ButtonVisible_ShowDataDistribution = false;
            this._toolbar.ButtonVisible_ShowHideLayerObjects = true;
            resources.ApplyResources(this._toolbar, "_toolbar");
            this._toolbar.Name = "_toolbar";
            // 
            // locationMatchDisplayControl1
            // 
            resources.ApplyResources(this.locationMatchDisplayControl1, "locationMatchDisplayControl1");
            this.locationMatchDisplayControl1.BackColor = System.Drawing.Color.Transparent;
            this.locationMatchDisplayControl1.Name = "locationMatchDisplayControl1";
            // 
            // StreamPresentationControl
            // 
            this.Controls.Add(this.locationMatchDisplayControl1);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.characteristicsControl1);
            this.Controls.Add(this.pbTooManyValues);
            this.Controls.Add(this.cbColumns);
            this.Controls.Add(this.label2);
            this.MinimumSize = new System.Drawing.Size(255, 280);
            this.Name = "StreamPresentationControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.pbTooManyValues)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		private RgBrush[] getCharacteristicsBrushs()
		{
			// Copies one brush per shown value; Brushes must hold at least as many entries as
			// Values.
			RgBrush[] colors = new RgBrush[ characteristicsControl1.Values.Length ];

			for ( int i = 0 ; i < colors.Length ; i ++ )
			{
				 colors[i] = characteristicsControl1.Brushes[i];
			}

			return colors;
		}

		/// <summary>
		/// makes sure, changes in the presentationdescription are reported 
		/// </summary>
		/// <param name="setDefaultLegendText">true if changed has been done in such a way that also the titles 
		/// of the style bounds have to be changed (typically when the bounds themselves are changed)</param>
		private void descriptionChanged( bool setDefaultLegendText )
		{
			if ( setDefaultLegendText )
			{
				_presentationDescription = _mapLayer.Presentations.Stream.GetDefaultLegendTexts( _presentationDescription );
			}

			DirtyChecker.DataChanged( _mapLayer, _presentationDescription);
		}

        private void colorCombinationChanged()
		{
            setSelectedColorCombinationToCharacteristics();
            characteristicsControl1.Refresh();
            descriptionChanged(false);
		}

		private void setSelectedColorCombinationToCharacteristics()
		{
			RgBrush[] selectedBrushes = cbColorCombinations.GetSelectedBrushes();

			if(_mapLayer.ObjectFilterActive)
			{
				object[] vals = characteristicsControl1.Values;
				object[] allVals = _presentationDescription.Values;
				for (int i = 0; i < vals.Length; i++)
				{
					int j = findValue(vals[i], allVals);
					// With an object filter active the grid shows only the filtered categories, so
					// each visible brush is written back at the index its value has in the full
					// description, matched by string form.
					if (j != -1)
						_presentationDescription.Brushes[j] = selectedBrushes[i];
				}

				characteristicsControl1.Brushes = selectedBrushes;
			}
			else
			{
				// Takes one selected brush per category; the combo was given DisplayColorCount
				// equal to the value count so the arrays line up.
				for (int i = 0; i < ((object[])_presentationDescription.Values).Length; i++)
				{
					_presentationDescription.Brushes[i] = selectedBrushes[i];
				}

				characteristicsControl1.Brushes = _presentationDescription.Brushes;
			}
		}
        #endregion

        #region Event handler

        private void handle_cbColumns_SelectedIndexChanged( object sender, EventArgs e )
        {
            try
            {
                if ( !_initializing )
                {
                    // Writes only on a real change of column, so reselecting the same entry does
                    // not mark the presentation modified.
                    if ( ( null != cbColumns.SelectedItem ) && ( _presentationDescription.StreamColumnKey != (string) _columnKeys[cbColumns.SelectedIndex] ) )
                    {
                        _presentationDescription.StreamColumnKey = (string) _columnKeys[cbColumns.SelectedIndex];

                        descriptionChanged(false);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_characteristicsControl1_CharacteristicsChanged( object sender, EventArgs e )
        {
            try
            {
                if ( !_initializing )
                {
					if (_mapLayer.ObjectFilterActive)
					{
						object[] vals = characteristicsControl1.Values;
						object[] allVals = _presentationDescription.Values;
                    for ( int i = 0 ; i < vals.Length ; i++ )
                    {
							int j = findValue(vals[i], allVals);
							if(j != -1)
								_presentationDescription.Brushes[j] = characteristicsControl1.Brushes[i];
						}
					}
					else
					{
						// Without a filter the grid shows every category, so its brush array
						// replaces the description's array as a whole.
						_presentationDescription.Brushes = characteristicsControl1.Brushes;
					}

                    // Keeps the colour combo showing the hand-picked brushes so a later reverse or
                    // transparency change works on them.
                    cbColorCombinations.SelectedObject = getCharacteristicsBrushs();

                    descriptionChanged(false);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void handle_characteristicsControl1_ToggleColorRampDirection( object sender, EventArgs e )
        {
            cbColorCombinations.ReverseSelection();
        }

        private void handle_matchLocationDisplayControl1_MatchingChanged( object sender, EventArgs e )
        {
            // get new locationColumnKey
            _presentationDescription.SourceLayerKey = locationMatchDisplayControl1.LocationsKey;
            _presentationDescription.SourceColumnKey = locationMatchDisplayControl1.LocationsMatchColumnKey;
            _presentationDescription.LocationColumnKey = locationMatchDisplayControl1.WorkLayerMatchColumnKey;

            // update the characteristic values/colors etc with computation on the new locationscolum
            _presentationDescription = updateValuesAndAttributes(_presentationDescription);
            initCharacteristics();

            // update the tab output
            descriptionChanged(true);

        }

		private void handle__toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
		{
			_presentationDescription.DrawObjects = _toolbar.ShowLayerObjects;
			descriptionChanged(false);
		}

		private void handle__toolbar_SettingsClicked(object sender, EventArgs e)
		{
			frmStreamSettings f = new frmStreamSettings();
			// The dialog edits percent display, which is stored inverted as ValuesAbsolute; the
			// value is negated on the way in and on the way out.
			f.Init(_presentationDescription.ShowLabels, _presentationDescription.Font,
				_presentationDescription.MinimumLabelSize, !_presentationDescription.ValuesAbsolute,
				_presentationDescription.ArrowsIncoming);

			// Cancelling leaves the description untouched and not dirty.
			if (f.ShowDialog(GuiManager.Instance.MainForm) == DialogResult.OK)
			{
				_presentationDescription.ShowLabels = f.ShowLabels;
				_presentationDescription.Font = f.LabelFont;
				_presentationDescription.MinimumLabelSize = f.MinimumLabelFontSize;
				_presentationDescription.ValuesAbsolute = !f.ShowPercentValues;
				_presentationDescription.ArrowsIncoming = f.ArrowsIncoming;
				descriptionChanged(false);
			}

			f.Dispose();
		}

		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
		{
			_selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			colorCombinationChanged();
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
		{
			_selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			colorCombinationChanged();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
		{
			_selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			colorCombinationChanged();
		}

		#endregion
		#endregion
		#region unused members
		internal bool UpdateAfterColumnsChanged

			(Layer layer)
		{
			if(!_mapLayer.Layer.Equals(layer))
				return true;
			return Init(_mapLayer, false);
		}
		#endregion
	}
}
