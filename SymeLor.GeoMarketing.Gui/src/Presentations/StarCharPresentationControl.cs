/*
 * Edits a star-characteristics presentation for one map layer. The description holds the distinct
 * values of a group column with one pen per value, plus a matching to a point location layer. Init
 * loads the description, validates or fills its layer and column keys, and then
 * initCharacteristics merges the stored values with the layer's current values and fills the grid,
 * colour combo and sizing manager. Every edit writes pens or settings back into the description
 * and ends in descriptionChanged, which reports to DirtyChecker and raises the change event. While
 * an object filter is active, the grid shows only filtered values, and findValue maps each one
 * back to its index in the description.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.ComponentModel;

using Infragistics.Win;

using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.ColorCombinations;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class StarCharPresentationControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Fired whenever the description changed.
		/// </summary>
		public event EventHandler StarCharacteristicsPresentationDescriptionChanged;

		/// <summary>
		/// Fired when no matching of locations and objects could be found; the host shows the
		/// matching and sets the chosen columns into the description.
		/// </summary>
		public event EventHandler AskForMatching;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pbTooManyValues;
		private System.Windows.Forms.ToolTip toolTip1;

		private CharacteristicsControl characteristicsControl1;
		private SliderControl scHeight;
		private System.Windows.Forms.Label label1;
		private MapLayer _mapLayer;
		private ColorCombinationComboBox cbColorCombinations;
		private PresentationToolbar _toolbar;

		/// <summary>
		/// Starts true so the PresentationDescription setter and the grid and slider handlers
		/// ignore programmatic changes until the first initCharacteristics sets it false.
		/// </summary>
		private bool _initializing = true;

		/// <summary>
		/// Builds its own sizing controls in the constructor, at the position and size of cmbDummy,
		/// and keeps the sizing mode that SizingInfo exposes.
		/// </summary>
		private SizingManager _sizingManager = new SizingManager();
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl locationMatchDisplayControl1;
        /// <summary>
        /// Only supplies a location and size for the sizing manager's controls; the constructor
        /// hides it afterwards.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbDummy;
		/// <summary>
		/// Cleared on every Init; nothing here sets any other text.
		/// </summary>
		private string _initializationErrorMessage = "";
		#region Properties

		public string InitializationErrorMessage
		{
			get { return _initializationErrorMessage; }
		}

		public AttributeSizingInfo SizingInfo
		{
			get { return _sizingManager.SizingInfo; }
		}

		public bool HasAnyTextboxFocus()
		{
			return  _sizingManager.HasAnyTextboxFocus();
		}

		public MapLayer MapLayer
		{
			get { return _mapLayer; }
		}

		public PresentationToolbar Toolbar
		{
			get { return _toolbar;} 
		}
			
		/// <summary>
		/// Starts as a default description, so the getter returns an object even before Init runs.
		/// </summary>
		StarCharacteristicsPresentationDescription _presentationDescription = StarCharacteristicsPresentationDescription.CreateDefault();
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		]
		public StarCharacteristicsPresentationDescription PresentationDescription
		{
			get { return _presentationDescription; }
			set
			{
				// The value is always stored, but controls are refilled and the dirty state
				// reported only after Init has set a map layer and no initialization is running.
				_presentationDescription = value;
				if (_mapLayer != null && !_initializing)
				{
					initCharacteristics();
					DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
				}
			}
		}

		/// <summary>
		/// Takes over a matching set from outside into the description: shows the matching and
		/// renews the default legend texts, as a matching chosen in this control does.
		/// </summary>
		public void RereadDescription()
		{
			initMatching();
			descriptionChanged(true);
		}

		#endregion

		#region Constructor

		public StarCharPresentationControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Without a GuiManager instance, the constructor stops here and leaves no toolbar
			// settings, no event wiring and no sizing controls.
			if(GuiManager.Instance==null)
				return;


			// Define toolbar buttons
			_toolbar.ButtonVisible_LegendSettings = true;
			_toolbar.ButtonVisible_LoadSaveRanges = true;
			_toolbar.SetLoadSaveMode(CommonControls.PresentationToolbar.LoadSaveMode.Categories);			
			_toolbar.SetAttributeType(PresentationToolbar.AttributeType.Pen);

			// Define events
			characteristicsControl1.CharacteristicsChanged += new EventHandler(handle_characteristicsControl1_CharacteristicsChanged);
			characteristicsControl1.ToggleColorRampDirection += new EventHandler(handle_characteristicsControl1_ToggleColorRampDirection);
			_toolbar.ShowHideLayerObjectsClicked += new EventHandler(handle_toolbar_ShowHideLayerObjectsClicked);
			_toolbar.EqualAttributesClicked += new EventHandler(handle_toolbar_EqualAttributesClicked);
			_toolbar.LoadClicked += new EventHandler(handle_toolbar_LoadClicked);
			_toolbar.SaveClicked += new EventHandler(handle_toolbar_SaveClicked);
			cbColorCombinations.SelectionChangeCommitted += new EventHandler(handle_cbColorCombinations_SelectionChangeCommitted);
			cbColorCombinations.SelectedColorsReverted += new EventHandler(handle_cbColorCombinations_SelectedColorsReverted);
			cbColorCombinations.TransparencyChanged += new EventHandler(handle_cbColorCombinations_TransparencyChanged);
			locationMatchDisplayControl1.MatchingChanged += new EventHandler(handle_matchLocationDisplayControl1_MatchingChanged);

			_sizingManager.BeforeSetSizesToPens = new SizingManager.BeforeSetSizesToPensDelegate(sizingManager_BeforeSetSizesToPens);
			_sizingManager.AfterSetSizes = new SizingManager.AfterSetSizesDelegate(sizingManager_AfterSetSizes);
			_sizingManager.AfterSizingModeChanged = new SizingManager.AfterSizingModeChangedDelegate(sizingManager_AfterSizingModeChanged);
			// Placing the sizing controls where cmbDummy sits lets the designer layout decide
			// their position.
			_sizingManager.CreateControls(this, cmbDummy.Location, cmbDummy.Size);
			_sizingManager.Visible = true;

			this.characteristicsControl1.SortButtonsVisible = false;
		    this.cmbDummy.Visible = false;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Loads the layer's description, asks the host for a matching if validation fails, and
		/// fills all controls. DirtyChecker is switched off during loading and on again afterwards,
		/// and the loaded state becomes its baseline. Returns false only when initCharacteristics
		/// does, and initCharacteristics as shown returns true or throws. Filter and object-count
		/// updates call this again with showErrorMessage false.
		/// </summary>
		public bool Init(MapLayer maplayer, bool showErrorMessage)
		{
			// Keeps the DataChanged calls made while loading from counting as edits; it is
			// re-enabled just before the baseline is recorded.
			DirtyChecker.IsActive = false;
			_initializationErrorMessage = "";
			_mapLayer = maplayer;

			characteristicsControl1.AddCounterColumn();

			characteristicsControl1.ControlMode = CharacteristicsControl.PEN;

			AttributeSizingInfo sizingInfo = new AttributeSizingInfo();

			// Load description
			_presentationDescription = _mapLayer.Presentations.StarCharacteristics.GetDescription(out sizingInfo);
			// The validation result is ignored here (beyond asking the host for a matching);
			// initCharacteristics then reads column keys that may still be unset.
			if (!validateDescription(ref _presentationDescription) && AskForMatching != null)
				AskForMatching(this, EventArgs.Empty);

			// Init controls
			bool initOk = false;
			if(initCharacteristics())
			{
				initMatching();

				// These three modes are the sizing choices the sizing manager offers for pens.
				AttributeSizingMode[] modes =
					new AttributeSizingMode[]{
												 AttributeSizingMode.FromMinMaxValues,
												 AttributeSizingMode.FromValue,
												 AttributeSizingMode.UsePenSize
											 };

				_sizingManager.Init(	_presentationDescription.Pens,
									modes,
									sizingInfo);

				// The slider runs from 0 to 100, as set in the designer, so the height is cast to
				// int.
				scHeight.Value = (int)_presentationDescription.Height3D;

				_toolbar.InitShowHideLayerObjects(_presentationDescription.DrawObjectOutlines);

				// Runs before DirtyChecker is re-enabled and before SetInitialData, so this change
				// is part of the baseline.
				descriptionChanged(false);
				initOk = true;
			}
			else
				initOk = false;

			DirtyChecker.IsActive = true;
			// The baseline is taken after every normalisation above, so later DataChanged calls
			// compare against the fully loaded state.
			DirtyChecker.SetInitialData(_mapLayer, _presentationDescription, sizingInfo);

			return initOk;
		}

		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		/// <summary>
		/// This and the next two updates only revalidate the keys. They return false when no point
		/// layer exists other than this one, or when either layer has no columns.
		/// </summary>
		public bool UpdateAfterColumnsChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		public bool UpdateAfterMapContentChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		public bool UpdateAfterProjectContentChanged()
		{
			return validateDescription(ref _presentationDescription);
		}

		public bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			try
			{
				// A filter change on another map layer does not concern this control and counts as
				// success.
				if(!_mapLayer.Equals(mapLayer))
					return true;

				return Init(_mapLayer,false);
			}
			catch(Exception)
			{
				// Any exception while reinitialising is reported as failure instead of being
				// thrown.
				return false;
			}
		}

		public bool UpdateAfterLayerObjectCountChanged(Layer layer)
		{
			try
			{
				// A null layer, a control not yet initialised, or another layer all count as
				// success without reloading.
				if(layer == null || _mapLayer == null || !_mapLayer.Layer.Equals(layer))
					return true;

				return Init(_mapLayer,false);
			}
			catch(Exception)
			{
				return false;
			}
		}

		#endregion	

		#region Intialization

		/// <summary>
		/// Brings the description's values and pens up to date and pushes them into the controls.
		/// Empty Values means no categories are stored yet, so a default matching is asked from
		/// DialogManager first. In every case, updateValuesAndAttributes merges in the values the
		/// layer holds now.
		/// </summary>
		private bool initCharacteristics()
		{
			if(_presentationDescription.Values.Length == 0)
			{
				// this is a new layer, search for good match columns that should be used as default

				StarCharacteristicsPresentationDescription defaultMatchDescription =
					DialogManager.Instance.GetStarCharacteristicsPresentationDescription(
					_mapLayer.Layer.Key,
					_presentationDescription.LocationLayerKey,
					_presentationDescription.LocationGroupColumnKey,
					_presentationDescription.GroupColumnKey);

				// An empty LocationLayerKey means DialogManager offered no matching, so the
				// current description is validated and kept instead.
				if(defaultMatchDescription.LocationLayerKey != "")
				{
					validateDescription(ref defaultMatchDescription);
					_presentationDescription = updateValuesAndAttributes(defaultMatchDescription);
				}
				else
				{
					validateDescription(ref _presentationDescription);
					_presentationDescription = updateValuesAndAttributes(_presentationDescription);
				}
			}
			else
				updateValuesAndAttributes();


			// Set after the merge so that CharacteristicsChanged, fired by filling the grid and
			// combo below, does not write back half-set pens.
			_initializing=true;

			updateCharacteristicsControl();


			// configure colorCombiCombo according to displayed count
			cbColorCombinations.DisplayColorCount = characteristicsControl1.Values.Length;
			// Selecting brushes built from the current pen colours makes the combo show the
			// existing colours instead of replacing them.
			cbColorCombinations.SelectedObject = getCharacteristicsBrushs();

			setCounts(characteristicsControl1.Values, _presentationDescription.GroupColumnKey);

			sizingManager_SetAttributes();

			_initializing=false;

			return true;
		}

		/// <summary>
		/// Fills the grid from the description. With a filter active, the grid gets only the values
		/// of objects passing the filter, and each pen is copied from the matching stored value.
		/// Without a filter, the grid gets the description's own value and pen arrays.
		/// </summary>
		private void updateCharacteristicsControl()
		{
			// update char control
			characteristicsControl1.NumberOfDecimalPlaces = _mapLayer.Layer.Columns[_presentationDescription.GroupColumnKey].DecimalPlaces;

			// Filtered ?
			if(_mapLayer.ObjectFilterActive)
			{
				bool isLimited;
				// The map layer's own value query is used here, unlike the unfiltered
				// _mapLayer.Layer read in updateValuesAndAttributes. The limit flag is not used in
				// this method.
				object[] values = _mapLayer.GetCharacteristicValues(_presentationDescription.GroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out isLimited);

				characteristicsControl1.Values = values;
				characteristicsControl1.Pens = getFilteredDescriptionPens(values, _presentationDescription.Values, _presentationDescription.Pens);
			}
			else
			{
				// Reset values
				characteristicsControl1.Values = _presentationDescription.Values;
				characteristicsControl1.Pens = _presentationDescription.Pens;
			}
		}

		/// <summary>
		/// Linear search comparing string forms, so an int 5 and a string "5" match. Returns the
		/// first matching index, or -1 if there is none.
		/// </summary>
		private int findValue(object value, object[] allValues)
		{
			for(int i=0; i < allValues.Length; i++)
			{
				if (value.ToString().CompareTo(allValues[i].ToString()) == 0)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Returns one pen per filtered value, in the filtered order. Example: with allValues
		/// {A,B,C} and filtered {C,X}, the result is {deep clone of C's pen, new default RgPen}.
		/// The clones keep grid edits apart from the description's pens until a handler writes them
		/// back.
		/// </summary>
		private RgPen[] getFilteredDescriptionPens(object[] filteredValues, object[] allValues, RgPen[] allPens)
		{
			RgPen[] retPens = new RgPen[filteredValues.Length];

			for (int i = 0; i < filteredValues.Length; i++)
			{
				int p = findValue(filteredValues[i], allValues);

				if(p != -1)
					retPens[i] = (RgPen)allPens[p].DeepClone();
				else
					retPens[i] = new RgPen();
			}

			return retPens;
		}

		/// <summary>
		/// Applies the last picked colour combination to the pens, or a random HLS ramp over red,
		/// green and blue when none was picked. Exceptions are swallowed, and the finally block
		/// resets _initializing on every path.
		/// </summary>
		private void setColorsFromLastSelectedColorCombi()
		{
			_initializing = true;

			try
			{
				cbColorCombinations.DisplayColorCount = this.getCurrentValueCount();

				if(_selectedColorCombi == null)
				{
					// When no combination was picked yet, a random HLS ramp over red, green
					// and blue is used.
					cbColorCombinations.SelectedObject = new RgColorRamp { ColorRampType = ColorRampType.RandomHls, Colors = new Color[]{Color.Red, Color.Green, Color.Blue} };
				}
				else
				{
					cbColorCombinations.SelectedObject = _selectedColorCombi;		
				}

				this.setSelectedColorCombinationToCharacteristics();
				// Cleared before reporting, because descriptionChanged lets the host react, and
				// later events must not be ignored.
				_initializing = false;
				this.descriptionChanged(false);
			}
			catch
			{
				return;
			}
			finally
			{
				_initializing = false;
			}
		}

	    /// <summary>
	    /// Holds the combination last taken from the combo by its three change handlers, for
	    /// setColorsFromLastSelectedColorCombi.
	    /// </summary>
	    private object _selectedColorCombi = null;
		private void handle_cbColorCombinations_SelectionChangeCommitted(object sender, EventArgs e)
		{
			_selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			this.colorCombinationChanged();
		}

		private void handle_cbColorCombinations_SelectedColorsReverted(object sender, EventArgs e)
		{
		    _selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			this.colorCombinationChanged();
		}

		private void handle_cbColorCombinations_TransparencyChanged(object sender, EventArgs e)
		{
		    _selectedColorCombi = cbColorCombinations.GetSelectedColorCombi();
			this.colorCombinationChanged();
		}

		/// <summary>
		/// Returns 0 when the grid has no value array or reading it throws.
		/// </summary>
		private int getCurrentValueCount()
		{
			try
			{
				if(characteristicsControl1.Values != null)
					return characteristicsControl1.Values.Length;
				else
					return 0;
			}
			catch(Exception)
			{
				return 0;
			}
		}
 
		#endregion

		#region Charateristic control functions

		/// <summary>
		/// The string form of Int32.MinValue marks an unset column key here and in
		/// validateDescription, and counting is skipped for it. Otherwise counts come back in the
		/// order of values and go to the grid.
		/// </summary>
		private void setCounts(object[] values, string columnKey)
		{
			if(columnKey == Int32.MinValue.ToString())
				return;

			int[] counts = _mapLayer.CountObjectsWithValues(columnKey, values);

			characteristicsControl1.SetCounts(counts);
		}

		#endregion

		#region Matching
		/// <summary>
		/// Shows the location layer, its match column and this layer's group column in the matching
		/// control.
		/// </summary>
		private void initMatching()
		{
			locationMatchDisplayControl1.Init(
				_presentationDescription.LocationLayerKey, 
				_presentationDescription.LocationGroupColumnKey, 
				_mapLayer, 
				_presentationDescription.GroupColumnKey,
				true);
		}

		#endregion

		#region Validation

		/// <summary>
		/// Makes the keys usable and returns false when that cannot be done. A missing or unknown
		/// location layer is replaced by the first point layer, other than this one, found from the
		/// end of the map's layer list. Example: with layers [this, Shops (point), Branches
		/// (point)], Branches is chosen. An unset or unknown column key on either layer becomes
		/// that layer's first column. A layer without columns ends validation with false.
		/// </summary>
		private bool validateDescription(ref StarCharacteristicsPresentationDescription description)
		{
			Layer locationsLayer = null;

			// Validate layers
			bool descriptionChanged = false;

			if(description.LocationLayerKey == "" || !_mapLayer.Map.MapLayers.LayerExists(description.LocationLayerKey))
			{
				// Search for location layer
				for(int nemx = _mapLayer.Map.MapLayers.Count-1; nemx >= 0 ; nemx--)
				{
					if(	_mapLayer.Map.MapLayers[nemx].Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point &&
						_mapLayer.Map.MapLayers[nemx].Layer.Key != _mapLayer.Layer.Key)
					{
						description.LocationLayerKey = _mapLayer.Map.MapLayers[nemx].Layer.Key;
						locationsLayer = _mapLayer.Map.MapLayers[nemx].Layer;
						break;
					}
				}

				// Set even when no point layer was found; that case returns false at the next
				// check.
				descriptionChanged = true;
			}
			else
				locationsLayer = (Layer)_mapLayer.Map.Project.GetResource(description.LocationLayerKey); 
			
			if(locationsLayer == null)
				return false;

			// Validate columns
			if(description.LocationGroupColumnKey == Int32.MinValue.ToString() || locationsLayer.Columns.Exist(description.LocationGroupColumnKey) == false)
			{
				if(locationsLayer.Columns.Count == 0)
					return false;

				description.LocationGroupColumnKey = locationsLayer.Columns[0].Key;
				descriptionChanged = true;
			}

			if(description.GroupColumnKey == Int32.MinValue.ToString() || _mapLayer.Layer.Columns.Exist(description.GroupColumnKey) == false)
			{
				if(_mapLayer.Layer.Columns.Count == 0)
					return false;

				description.GroupColumnKey = _mapLayer.Layer.Columns[0].Key;
				descriptionChanged = true;
			}

			// When a key was replaced, the default legend texts are regenerated for the control's
			// stored description.
			if(descriptionChanged == true)
				_presentationDescription = _mapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(_presentationDescription);

			return true;
		}

		#endregion

		#region Update areas from description

		/// <summary>
		/// One brush per shown value, taken from the PredominantColor of the grid pen at the same
		/// index.
		/// </summary>
		private RgBrush[] getCharacteristicsBrushs()
		{
			RgBrush[] brushes = new RgBrush[characteristicsControl1.Values.Length];

			for (int i = 0; i < brushes.Length; i++)
			{
				brushes[i] = new RgBrush(characteristicsControl1.Pens[i].PredominantColor);
			}

			return brushes;
		}

		private void updateValuesAndAttributes()
		{
			_presentationDescription = updateValuesAndAttributes(_presentationDescription);
		}

		/// <summary>
		/// Merges the stored values with up to LimitOfCategories values read from the unfiltered
		/// layer. Stored values no longer present are dropped, surviving ones keep their order, and
		/// new ones are appended. Membership uses object equality, unlike findValue's string
		/// comparison. Example: stored {A,B,C} with layer {A,C,D} gives {A,C,D}, and D takes B's
		/// old pen. If the list grows, for example from {A,B} to {A,B,C}, every pen is replaced
		/// with fresh random HLS colours.
		/// </summary>
		private StarCharacteristicsPresentationDescription updateValuesAndAttributes(StarCharacteristicsPresentationDescription sd)
		{
			bool changed = false;
			bool incomplete = false;

			// Load values from the layer and show wait cursor
			System.Collections.ArrayList newValues = new System.Collections.ArrayList();
			Form waitForm = GuiTools.StartWait(this);
			newValues.AddRange((object[])_mapLayer.Layer.GetCharacteristicValues(sd.GroupColumnKey, GuiManager.RegioApplication.Settings.LimitOfCategories, false, out incomplete));
			GuiTools.EndWait(waitForm);

			// Get existing values and attributes
			System.Collections.ArrayList oldValues = new System.Collections.ArrayList();
			oldValues.AddRange((object[])sd.Values);

			// Remove values that do no more exist
			System.Collections.ArrayList valuesToRemove = new System.Collections.ArrayList();
			foreach(object value in oldValues)
			{
				if( newValues.Contains(value)) continue;

				// Values does not exist anymore. Remove!
				valuesToRemove.Add(value);
				changed = true;
			}
			foreach(object value in valuesToRemove)
			{
				oldValues.Remove(value);
			}

			// Find values that did not exist before
			System.Collections.ArrayList newFoundValues = new System.Collections.ArrayList();
			foreach(object value in newValues)
			{
				if(oldValues.Contains(value)) continue;

				// New value found!
				newFoundValues.Add(value);
				changed = true;
			}
			foreach(object value in newFoundValues)
			{
				oldValues.Add(value);
			}

			// Set colors if count changed
			if(sd.Values.Length < oldValues.Count)
			{
				Color[] colors = ColorCombinationPalette.GetDefaultColorRampColors(oldValues.Count, ColorRampType.RandomHls);
				RgPen[] newPens = new RgPen[oldValues.Count];

				for(int i = 0; i<oldValues.Count; i++)
				{
					newPens[i] = new RgPen();
					newPens[i].Color = colors[i];
				}

				sd.Pens = newPens;
				changed = true;
			}
			else if(changed)
			{
				// Each remaining value keeps its own pen; a value new to the list takes the pen of
				// a dropped one, so no two values share a pen.
				RgPen[] newPens = new RgPen[oldValues.Count];
				for (int i = 0; i < oldValues.Count; i++)
				{
					int index = Array.IndexOf(sd.Values, oldValues[i]);
					newPens[i] =(RgPen)sd.Pens[index >= 0 ? index : Array.IndexOf(sd.Values, valuesToRemove[newFoundValues.IndexOf(oldValues[i])])]; 
				} 

				sd.Pens = newPens; 	

				changed = true;
			}

			// Store new values
			sd.Values = (object[])oldValues.ToArray();

			// The limit flag from the layer read decides whether the too-many-values icon is
			// shown.
			setIncomplete(incomplete);

			// Any added or dropped value renews the default legend texts, so the legend matches
			// the new value list.
			if(changed == true)
				sd = _mapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(sd);

			return sd;
		}

		/// <summary>
		/// Shows the warning icon with a tooltip whose text includes the category limit, or hides
		/// the icon and clears its tooltip.
		/// </summary>
		private void setIncomplete(bool incomplete)
		{
			if(incomplete)
			{
				pbTooManyValues.Visible = true;
				toolTip1.SetToolTip(pbTooManyValues, GuiManager.StringTable.Get("TooManyCharacteristics", GuiManager.RegioApplication.Settings.LimitOfCategories));
			}
			else
			{
				pbTooManyValues.Visible =false;
				toolTip1.SetToolTip(pbTooManyValues, "");
			}
		}
		#endregion


		#region Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// cbColorCombinations is disposed only when disposing is true, not on finalizer calls.
			if(disposing == true && components != null)
				components.Dispose();
			if (disposing) cbColorCombinations.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StarCharPresentationControl));
            this.pbTooManyValues = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.scHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
            this.characteristicsControl1 = new SymeLor.GeoMarketing.Gui.CharacteristicsControl();
            this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
            this._toolbar = new PresentationToolbar();
            this.locationMatchDisplayControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.LocationMatchDisplayControl();
            this.cmbDummy = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbTooManyValues)).BeginInit();
            this.SuspendLayout();
            // 
            // pbTooManyValues
            // 
            resources.ApplyResources(this.pbTooManyValues, "pbTooManyValues");
            this.pbTooManyValues.Image = global::SymeLor.GeoMarketing.Gui.IconResources.error_24;
            this.pbTooManyValues.Name = "pbTooManyValues";
            this.pbTooManyValues.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // scHeight
            // 
            resources.ApplyResources(this.scHeight, "scHeight");
            this.scHeight.BackColor = System.Drawing.Color.White;
            this.scHeight.Border3DSide = System.Windows.Forms.Border3DSide.All;
            this.scHeight.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.scHeight.Maximum = 100;
            this.scHeight.Minimum = 0;
            this.scHeight.Name = "scHeight";
            this.scHeight.ShowToolTips = false;
            this.scHeight.TickCount = 5;
            this.scHeight.ToolTipSuffix = null;
            this.scHeight.Value = 50;
            this.scHeight.ValueChanged += new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler(this.scHeight_ValueChanged);
            // 
            // characteristicsControl1
            // 
            resources.ApplyResources(this.characteristicsControl1, "characteristicsControl1");
            this.characteristicsControl1.BackColor = System.Drawing.SystemColors.Control;
            this.characteristicsControl1.ControlMode = CharacteristicsControl.PEN;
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
            this._toolbar.ButtonTooltip_Settings = null;
            this._toolbar.ButtonVisible_DefineSizes = false;
            this._toolbar.ButtonVisible_Distribution = false;
            this._toolbar.ButtonVisible_EqualAttributes = true;
            this._toolbar.ButtonVisible_LegendSettings = true;
            this._toolbar.ButtonVisible_LoadSaveRanges = true;
            this._toolbar.ButtonVisible_RangeBounds = false;
            this._toolbar.ButtonVisible_RangeCount = false;
            this._toolbar.ButtonVisible_Settings = false;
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
            // cmbDummy
            // 
            resources.ApplyResources(this.cmbDummy, "cmbDummy");
            this.cmbDummy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDummy.FormattingEnabled = true;
            this.cmbDummy.Name = "cmbDummy";
            // 
            // StarCharPresentationControl
            // 
            this.Controls.Add(this.cmbDummy);
            this.Controls.Add(this.locationMatchDisplayControl1);
            this.Controls.Add(this._toolbar);
            this.Controls.Add(this.cbColorCombinations);
            this.Controls.Add(this.scHeight);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.characteristicsControl1);
            this.Controls.Add(this.pbTooManyValues);
            this.MinimumSize = new System.Drawing.Size(250, 173);
            this.Name = "StarCharPresentationControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.pbTooManyValues)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Change handlers

		/// <summary>
		/// Takes the three keys chosen in the matching control and merges values for the new group
		/// column. initCharacteristics then refills the controls, and because Values is now
		/// non-empty, it merges once more through the parameterless overload. Passing true renews
		/// the legend texts.
		/// </summary>
		private void handle_matchLocationDisplayControl1_MatchingChanged(object sender, EventArgs e)
		{			
			_presentationDescription.LocationLayerKey = locationMatchDisplayControl1.LocationsKey;
			_presentationDescription.LocationGroupColumnKey = locationMatchDisplayControl1.LocationsMatchColumnKey;
			_presentationDescription.GroupColumnKey = locationMatchDisplayControl1.WorkLayerMatchColumnKey;
			
			_presentationDescription = updateValuesAndAttributes(_presentationDescription);
			initCharacteristics();

			descriptionChanged(true);
		}

		/// <summary>
		/// Copies pen 0 onto every other pen, keeping each pen's own Size. Example: red size 1,
		/// green size 2 and blue size 3 become red with sizes 1, 2 and 3. Afterwards the combo's
		/// brushes are applied again, so each PredominantColor comes from the current combo
		/// selection.
		/// </summary>
		private void handle_toolbar_EqualAttributesClicked(object sender, EventArgs e)
		{

            if(this.characteristicsControl1.Values.Length == 0)
                return;

			try
            {
				_initializing=true;

				RgPen[] pens = characteristicsControl1.Pens;

				for(int i=1; i<pens.Length; i++)
				{
					float oldSize = pens[i].Size;
					pens[i] = (RgPen)pens[0].Clone();
					pens[i].Size = oldSize;
				}
				characteristicsControl1.Pens = pens;

				// set valid pens in _presentationDescription.Pens
				if(_mapLayer.ObjectFilterActive)
				{
					object[] filterValues = characteristicsControl1.Values;
					object[] allValues = _presentationDescription.Values;

					// Starts at 1 because the first shown pen is the source and was left
					// unchanged.
					for(int i=1; i < filterValues.Length; i++)
					{
						int p = findValue(filterValues[i], allValues);

						if(p != -1)
							_presentationDescription.Pens[p] = (RgPen)characteristicsControl1.Pens[i].DeepClone();
					}
				}
				else
					_presentationDescription.Pens = characteristicsControl1.Pens;

				
				setSelectedColorCombinationToCharacteristics();
				characteristicsControl1.Refresh();

				_initializing=false;
				descriptionChanged(false);
			}
			catch(Exception exc)
			{
				GuiTools.HandleUnexpectedException(this,exc);
				return;
			}
			finally
			{
				_initializing = false;
			}
		}	

		private void handle_toolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
		{
			// The toolbar's toggle state becomes the description's outline flag directly.
			_presentationDescription.DrawObjectOutlines = _toolbar.ShowLayerObjects;
			descriptionChanged(false);
		}	

		private void handle_toolbar_LoadClicked(object sender, EventArgs e)
		{
			// The sizing manager update and the legend-text renewal below run even when
			// loadCategories returned because nothing was loaded.
			loadCategories();
			sizingManager_AttributesChanged(true);
			descriptionChanged(true);		
		}

		private void handle_toolbar_SaveClicked(object sender, EventArgs e)
		{
			saveCategories();	
		}

		/// <summary>
		/// Writes the slider value as 3D height only outside initialization; exceptions are shown
		/// through GuiTools.
		/// </summary>
		private void scHeight_ValueChanged(int Value)
		{
			try
			{
				if(!_initializing)
				{
					_presentationDescription.Height3D = Value;
					
					descriptionChanged(false);
				}
			}
			catch(Exception exc)
			{
				GuiTools.HandleUnexpectedException(this,exc);
			}
		}

		/// <summary>
		/// Optionally renews the default legend texts, then reports the description to
		/// DirtyChecker, then raises the change event. Callers that change the value list or the
		/// matching pass true.
		/// </summary>
		private void descriptionChanged(bool setDefaultLegendText)
		{
			if(setDefaultLegendText)
				_presentationDescription = _mapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(_presentationDescription);

			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
			if (StarCharacteristicsPresentationDescriptionChanged != null)
				StarCharacteristicsPresentationDescriptionChanged(this, EventArgs.Empty);
		}

		#endregion


		#region Set values to controls
		/// <summary>
		/// Order matters: colours go into the pens before the grid redraws and before the sizing
		/// manager receives the pens, and only then is the change reported.
		/// </summary>
		private void colorCombinationChanged()
		{
			setSelectedColorCombinationToCharacteristics();
			characteristicsControl1.Refresh();
			sizingManager_SetAttributes();
			descriptionChanged(false);
		}

		private RgPen[] getCategoryPens()
		{
			RgPen[] pens = new RgPen[characteristicsControl1.Values.Length];
			
			for(int i=0; i<pens.Length; i++)
			{
				pens[i] = characteristicsControl1.Pens[i];
			}

			return pens;
		}

		/// <summary>
		/// Hands the current values and pens to CategoryFileManager.Load and stops when it returns
		/// null. Otherwise the grid pens are rebuilt from the description, filtered as in
		/// updateCharacteristicsControl, and the combo is set from those pens.
		/// </summary>
		private void loadCategories()
		{
			// Load categories from file
			CategoryFileManager.CategoryList loadList = null;

			object[] values = _presentationDescription.Values;
			object[] pens = _presentationDescription.Pens;

			loadList = CategoryFileManager.Load(new CategoryFileManager.CategoryList(values,pens), CategoryFileManager.CategoryAttributeType.Pen);

			if(loadList == null)
				return;

			// Take over new categories
			if(_mapLayer.ObjectFilterActive)
			{
				object[] filterValues = characteristicsControl1.Values;
				characteristicsControl1.Pens = getFilteredDescriptionPens(filterValues, _presentationDescription.Values, _presentationDescription.Pens);
			}
			else
				characteristicsControl1.Pens = _presentationDescription.Pens;																  


			characteristicsControl1.Refresh();

			cbColorCombinations.SelectedObject = getCharacteristicsBrushs();
		}

		/// <summary>
		/// Saves every stored value and pen, not only those visible under a filter.
		/// </summary>
		private void saveCategories()
		{
			object[] values = _presentationDescription.Values;
			object[] pens =_presentationDescription.Pens;

			CategoryFileManager.Save(new CategoryFileManager.CategoryList(values, pens));
		}

		/// <summary>
		/// Applies brush i as PredominantColor for shown value i. With a filter active, each
		/// matched description pen is recoloured, and the grid receives those same pen objects
		/// rather than clones. Without a filter, each stored pen takes the brush at its index,
		/// which relies on the combo offering at least one brush per value.
		/// </summary>
		private void setSelectedColorCombinationToCharacteristics()
		{
			RgBrush[] brushes = cbColorCombinations.GetSelectedBrushes();

			if(_mapLayer.ObjectFilterActive)
			{
				object[] filterValues = characteristicsControl1.Values;
				object[] allValues = _presentationDescription.Values;

				RgPen[] pens = new RgPen[brushes.Length];

				for (int i = 0; i < filterValues.Length; i++)
				{
					int p = findValue(filterValues[i], allValues);

					if (p != -1)
					{
						_presentationDescription.Pens[p].PredominantColor = brushes[i].ForeColor;
						pens[i] = _presentationDescription.Pens[p];
					}
					else				
						pens[i] = new RgPen();
				}

				characteristicsControl1.Pens = pens;
			}
			else
			{
				for (int i = 0; i < _presentationDescription.Values.Length; i++)
				{
					_presentationDescription.Pens[i].PredominantColor = brushes[i].ForeColor;
				}

				characteristicsControl1.Pens = _presentationDescription.Pens;
			}
		}
		#endregion

		#region Sizing manager

		private void sizingManager_SetAttributes()
		{
			// The sizing manager always works on the pens of every stored value, not on the
			// filtered grid pens.
			_sizingManager.SetAttributes(_presentationDescription.Pens);
		}

		private void sizingManager_AttributesChanged(bool sizeChanged)
		{
			_sizingManager.AttributesChanged(_presentationDescription.Pens, sizeChanged);
		}

		/// <summary>
		/// The sizing manager sets sizes on the grid's pens; AfterSetSizes then copies them back
		/// into the description.
		/// </summary>
		private RgPen[]  sizingManager_BeforeSetSizesToPens()
		{
			return characteristicsControl1.Pens;
		}

		/// <summary>
		/// Writes resized grid pens back. With a filter active, each pen goes to its matching
		/// stored value, and unmatched ones are skipped. Unlike the change event, this only updates
		/// the dirty state.
		/// </summary>
		private void sizingManager_AfterSetSizes()
		{
			if(_mapLayer.ObjectFilterActive)
			{
				object[] allValues = _presentationDescription.Values;
				object[] filterValues = characteristicsControl1.Values;

				for(int i=0; i<filterValues.Length; i++)
				{
					int p = findValue(filterValues[i], allValues);

					if(p != -1)
						_presentationDescription.Pens[p]  = characteristicsControl1.Pens[i];
				}
			}
			else
				_presentationDescription.Pens   = characteristicsControl1.Pens;

			characteristicsControl1.Refresh();

			DirtyChecker.DataChanged(_mapLayer, _presentationDescription);
		}

		/// <summary>
		/// A change of sizing mode is reported to DirtyChecker separately from the pen data.
		/// </summary>
		private void sizingManager_AfterSizingModeChanged()
		{
			DirtyChecker.SizingInfoChanged(_sizingManager.SizingInfo);
		}

		#endregion


		/// <summary>
		/// Writes grid edits back into the description, mapping filtered rows as in
		/// sizingManager_AfterSetSizes. It then recolours the combo from the pens, passes the
		/// grid's size-changed flag to the sizing manager and reports the change. Edits made during
		/// initialization are ignored, and exceptions are shown through GuiTools.
		/// </summary>
		private void handle_characteristicsControl1_CharacteristicsChanged(object sender, EventArgs e)
		{
			try
			{
				if(!_initializing)
				{
					bool oldSize = characteristicsControl1.GetSizeChangedFlag(true);

					if(_mapLayer.ObjectFilterActive)
					{
						object[] filterValues = characteristicsControl1.Values;
						object[] values = _presentationDescription.Values;

						for(int i=0; i<filterValues.Length; i++)
						{
							int p = findValue(filterValues[i], values);

							if(p != -1)
								_presentationDescription.Pens[p]  = characteristicsControl1.Pens[i];
						}
					}
					else
						_presentationDescription.Pens   = characteristicsControl1.Pens;


					cbColorCombinations.SelectedObject = this.getCharacteristicsBrushs();

					sizingManager_AttributesChanged(oldSize);
					descriptionChanged(false);
				}
			}
			catch(Exception exc)
			{
				GuiTools.HandleUnexpectedException(this,exc);
			}
		}

		private void handle_characteristicsControl1_ToggleColorRampDirection(object sender, EventArgs e)
		{
			// Only reverses the combo's selection; no pen is changed in this handler.
			cbColorCombinations.ReverseSelection();
		}
	}
}
