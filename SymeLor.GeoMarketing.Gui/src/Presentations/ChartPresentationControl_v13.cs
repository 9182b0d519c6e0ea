/*
 * Edits the chart presentation of one map layer, which can hold one or two charts: a primary and
 * an optional secondary. init reads the layer's description or a description cached per layer in
 * DialogManager, repairs and prunes it, and hands it to both ChartControls. It then switches dual
 * mode on or off through the two-diagram checkbox. Edits in either chart control raise events; the
 * handlers here keep the two controls in step and report the whole description to DirtyChecker.
 * SetPresentationToMapLayer checks the description and writes it back inside a layout transaction.
 * A single format control is moved between the two charts' format pages as the user switches tabs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Passes itself to each chart control's Init, together with the chart index (0 for primary, 1
	/// for secondary). Most members dereference _MapLayer, so Init must have succeeded before they
	/// are used.
	/// </summary>
	internal class ChartPresentationControl_v13 : PresentationBaseControl_v13, IChartPresentationOwner
	{
		#region fields

		/// <summary>
		/// Assigned only in init when the description is read from the layer.
		/// UpdateAfterColumnsChanged and all later calls work on this stored layer.
		/// </summary>
		private MapLayer	_MapLayer = null;
		
		/// <summary>
		/// _ChartPresentationDescription contains also the first description used in primary chart
		/// having this as first element in the Descriptions-array guarantees that the most recent chart	
		/// comes up in client after upload/download
		/// </summary>
		ChartPresentationDescription _ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
		/// <summary>
		/// _SecondChartDescription contains the second description used in secondary chart
		/// when it appears in the GUI it will be applied then, but not up to this state, because
		/// in this case the secondary chart would appear in client after upload/download
		/// </summary>
		ChartDescription _SecondChartDescription = ChartDescription.CreateDefault();


		/// <summary>
		/// Makes sure ActivateListeners runs only once per chart control, even though init runs
		/// again after every column change of the layer.
		/// </summary>
		private bool				_chartControlListenersActivated = false;
		/// <summary>
		/// Set when init finds no numeric column in the layer, and returned by
		/// InitializationErrorMessage.
		/// </summary>
		private string				_initializationErrorMessage = "";
		#endregion
		#region Windows control
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds two tabs keyed "Primary" and "Secondary", each hosting one ChartControl. All tab
		/// lookups in this class use these string keys, and the "Secondary" tab is visible only in
		/// dual mode.
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabControl	ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private ChartControl	cCPrimary;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private ChartControl	cCSecondary;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox ckbTwoDiagrams;
		private System.Windows.Forms.Button btnShowLegendSettings;
		private System.Windows.Forms.ToolTip toolTip1;
		#endregion


		public ChartPresentationControl_v13()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Both chart controls are upgraded right after designer setup and before any event is
			// subscribed.
			cCPrimary.UpgradeToVersion13();
			cCSecondary.UpgradeToVersion13();

			// - Events --------------------------------------------------
			this.ultraTabControl1.ActiveTabChanged += new ActiveTabChangedEventHandler( this.handle_ultraTabControl1_ActiveTabChanged );
			// --------------------------------------------------------------

			// checkbox for secondary chart
			this.ckbTwoDiagrams.CheckedChanged += new EventHandler(this.ckbTwoDiagrams_CheckedChanged);

			// primary chart control
			cCPrimary.ChartDescriptionChanged += new EventHandler(this.cCPrimary_ChartDescriptionChanged);
			// The DrawGeoObjects flag is mirrored: each chart control's change is copied into the
			// other, so both always agree.
			cCPrimary.DrawGeoObjectsChanged +=new  SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCPrimary_DrawGeoObjectsChanged);

			// secondary chart control
			cCSecondary.ChartDescriptionChanged += new EventHandler(this.cCSecondary_ChartDescriptionChanged);
			cCSecondary.DrawGeoObjectsChanged +=new  SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCSecondary_DrawGeoObjectsChanged);
			// A legend change in either chart re-initialises the other chart's legend with the
			// changed control's ShowLegend value.
			cCPrimary.LegendChanged += new EventHandler(this.cCPrimary_LegendChanged);
			cCSecondary.LegendChanged += new EventHandler(this.cCSecondary_LegendChanged);
			this.btnShowLegendSettings.Click +=new System.EventHandler(this.handle_btnShowLegendSettings_Click);

			HelpTopic = "diagramme.htm";

			this.toolTip1.SetToolTip(btnShowLegendSettings, GuiStrings.TT_PresentationButton_LegendSettings);
		}

		#region Public members
		public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
		{
			// The public entry always re-reads the description from the given layer. It returns
			// false, without changing any state, when the layer has no numeric column.
			return init(mapLayer, showErrorMessage, true);
		}
		
		public override string InitializationErrorMessage
		{
			get {return _initializationErrorMessage;}
		}

		public ChartPresentationDescription PresentationDescription
		{
			set											{ _ChartPresentationDescription = value; }
			// Returns the live object, not a copy. Changes made through it are seen by
			// SetPresentationToMapLayer and DirtyChecker.
			get											{ return _ChartPresentationDescription; }
		}

		public IndividualFormatControl_v13 FormatControl
		{
			get											{ return this.AttachedFormatControl; }
		}

		public override void SetPresentationToMapLayer()
		{
			try
			{
                // descriptionOK may switch tabs and show a message box. When it returns false,
                // nothing is cached or written to the layer.
                if (descriptionOK())
                {
					// The description is cached per layer key before it is applied. init falls
					// back to this cached copy when the layer's own primary chart has no columns.
					DialogManager.Instance.AddChartPresentationDescription(_MapLayer.Layer.Key, _ChartPresentationDescription);

					// Any exception inside rolls the layout back and is rethrown. The outer catch
					// then hands it to GuiTools, so it never leaves this method.
					_MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
					try
					{
						//set description to api business
                        _MapLayer.Presentations.Charts.Initialize(_ChartPresentationDescription);
					
						// Hibernate wants the Description deep cloned
						DirtyChecker.SetInitialData(_MapLayer, _ChartPresentationDescription);

						// The charts are activated only after Initialize has received the new
						// description.
						_MapLayer.Presentations.Charts.Activate();
                        // Legend visibility on the layer is taken from the primary chart control
                        // only.
                        _MapLayer.IsLegendVisible = cCPrimary.ShowLegend;
						_MapLayer.Map.Layout.CommitTransaction();
					}
					catch
					{
						_MapLayer.Map.Layout.RollbackTransaction();
						throw;
					}
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion
		#region Presentation specific implementation of format control embedding
		public override void AttachFormatControl(IndividualFormatControl_v13 formatControl)
		{
			// Attaches only once. getFormatTabPageControl returns null when neither visible chart
			// tab is active; in that case nothing is added and the flag stays false.
			if(_formatControlAttached == false)
			{
				UltraTabPageControl formatTabPageControl = getFormatTabPageControl();
				if(formatTabPageControl != null)
				{
					formatTabPageControl.Controls.Add(formatControl);									
					formatControl.Dock = DockStyle.Fill;
					
					//adjust the predefined formats tabs corresponding to the current layer
					AdjustFormatTabsVisibility(formatControl);
					// switch off formats toolbar availability
					formatControl.SetToolStateEnabled = false;
					_formatControlAttached = true;
				}
			}
		}
			
		public override void DetachFormatControl()
		{
			if(_formatControlAttached == true)
			{
                IndividualFormatControl_v13 currentFormatControl = this.AttachedFormatControl;
				UltraTabPageControl formatTabPageControl = getFormatTabPageControl();

				if(currentFormatControl != null)
				{
					// Removes child 0 of the active chart's format page. This relies on the format
					// control being that page's only child, which is the same rule
					// AttachedFormatControl uses to find it.
					formatTabPageControl.Controls.RemoveAt(0);
					// reactivate format buttons
                    currentFormatControl.SetToolStateEnabled = true;
					_formatControlAttached = false;
				}
			}
		}

        public override IndividualFormatControl_v13 AttachedFormatControl
		{
			get
			{
				// The format control is found by checking which chart control's format page has
				// exactly one child, primary first. The result is null when the control is
				// detached or when neither page matches.
				if(_formatControlAttached == true)
				{
					UltraTabPageControl upc = null;
                    IndividualFormatControl_v13 fc = null;
					
					upc = cCPrimary.GetFormatTabPageControl();
					if(upc.Controls.Count == 1)
					{
                        fc = (IndividualFormatControl_v13)upc.Controls[0];
					}
					else
					{
						upc = cCSecondary.GetFormatTabPageControl();
						if(upc.Controls.Count == 1)
						{
                            fc = (IndividualFormatControl_v13)upc.Controls[0];
						}
					}

					return fc;
				}
				else
				{
					return null;
				}
			}
		}

		public override void AdjustFormatTabsVisibility()
		{
			if(_formatControlAttached == true)
			{
				UltraTabPageControl	upc = null;
                IndividualFormatControl_v13 fc = null;
				
				// Uses the same lookup as AttachedFormatControl, then applies the tab visibility
				// rules for the layer type.
				upc = cCPrimary.GetFormatTabPageControl();
				if(upc.Controls.Count == 1)
				{
                    fc = (IndividualFormatControl_v13)upc.Controls[0];
				}
				else
				{
					upc = cCSecondary.GetFormatTabPageControl();
					if(upc.Controls.Count == 1)
					{
                        fc = (IndividualFormatControl_v13)upc.Controls[0];
					}
				}
				if(fc != null)
				{
					AdjustFormatTabsVisibility(fc);
				}
			}			
		}

		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			//select valid formats for selected presentation
			switch (_MapLayer.Layer.Type)
			{
				case SymeLor.GeoMarketing.Api.LayerType.Polygon:
					return formatType == FormatType.Fill || formatType == FormatType.Pen || formatType == FormatType.Symbol;
				case SymeLor.GeoMarketing.Api.LayerType.Line:
					return formatType == FormatType.Pen || formatType == FormatType.Symbol;
				case SymeLor.GeoMarketing.Api.LayerType.Point:
					return formatType == FormatType.Color || formatType == FormatType.Symbol;
				default:
					return false;
			}
		}
		#endregion
		#region Anonymous Multimap active tab handling
		/// <summary>
		/// exceptional case: don't apply buffered data to map improvement
		/// Actually this is the case in multimaps in full page mode when embedded into client,
		/// The format check comparing the brushes did not work, because the tab had been switched
		/// after the initial check of the map currently shown and the One to be activated.
		/// </summary>
		public override bool IsFormatControlActive
		{
			get
			{
				// Delegates to the chart control of the active tab. It returns false when neither
				// tab is active.
				if(this.ultraTabControl1.Tabs["Primary"].Active == true)
				{
					return cCPrimary.IsFormatControlActive;
				}
				else if(this.ultraTabControl1.Tabs["Secondary"].Active == true)
				{
					return cCSecondary.IsFormatControlActive;
				}
				return false;
			}
		}
		#endregion
		#region Anonymous InnerModalChart
		public override void ActivateFormatTab()
		{
			// Forwards to the chart control whose tab is active, and does nothing otherwise.
			// ActivateDefaultTab below follows the same rule.
			if(this.ultraTabControl1.Tabs["Primary"].Active == true)
			{
				cCPrimary.ActivateFormatControl();
			}
			else if(this.ultraTabControl1.Tabs["Secondary"].Active == true)
			{
				cCSecondary.ActivateFormatControl();
			}
		}
		
		public override void ActivateDefaultTab()
		{
			if(this.ultraTabControl1.Tabs["Primary"].Active == true)
			{
				cCPrimary.ActivateDefaultTab();
			}
			else if(this.ultraTabControl1.Tabs["Secondary"].Active == true)
			{
				cCSecondary.ActivateDefaultTab();
			}
		}
		#endregion

		#region CrossManager Listening
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// Changes to other layers are not handled here; returning true leaves them to the
			// caller.
			if(_MapLayer.Layer.Equals(layer) == false)
			{
				//hand re-init to superviser
				return true;
			}

			// Re-initialises from the current in-memory description instead of the layer's stored
			// one, so unsaved edits survive. checkForLostColumns then drops columns that were
			// deleted or are no longer numeric. The result is false if the layer has no numeric
			// column left.
			return init(null, false, false);
		}
		
		public override void UpdateAfterZoomRectChanged(Map map)
		{
            if (_MapLayer.Map.Equals(map) == false)
			{
				return;
			}
			// Only the label font size and the maximum chart size are taken from the layer's
			// current description. All other pending edits in the dialog stay as they are.
			ChartPresentationDescription describe = _MapLayer.Presentations.Charts.GetDescription();

			// If the chart counts differ, for example the layer holds one chart while the dialog
			// shows two, the indexes would not line up, so nothing is copied.
			if(describe.ChartDescriptions.Length != _ChartPresentationDescription.ChartDescriptions.Length)
			{
				return;
			}

			for(int i = 0; i < describe.ChartDescriptions.Length; i++)
			{
				_ChartPresentationDescription.ChartDescriptions[i].LabelFont.Size = describe.ChartDescriptions[i].LabelFont.Size;
				_ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = describe.ChartDescriptions[i].MaximumChartSize;

				// Index 0 refreshes the primary control and index 1 the secondary control. Any
				// higher index is copied but no control is refreshed.
				switch(i)
				{
					case 0	: cCPrimary.UpdateSizes(); break;
					case 1	: cCSecondary.UpdateSizes(); break;
				}
			}

			// DirtyChecker is given the description after all sizes are copied.
			DirtyChecker.UpdateSizesAfterZoomChange(_ChartPresentationDescription);
		}
		#endregion
		#region Listening to control activations
		public override bool HasAnyTextboxFocus()
		{
			// Returns true if either chart control reports focus in a textbox, whether or not its
			// tab is visible.
			return cCPrimary.HasAnyTextboxFocus() || cCSecondary.HasAnyTextboxFocus();
		}
		#endregion
		
		#region Methods overriden from TutorialManager interface - keyboard input
		public override TabPath GetActiveTab()
		{
			// The active chart control's tab key is mapped to a TabPath. For example, with the
			// secondary tab active and key "Legend", the result is TabPath.Legend.
			string k = "";

			if(this.ultraTabControl1.Tabs["Primary"].Active == true)
			{
				k = cCPrimary.ActiveTabKey;
			}
			else if(this.ultraTabControl1.Tabs["Secondary"].Active == true)
			{
				k = cCSecondary.ActiveTabKey;
			}

			if(k == "ChartType")			return TabPath.ChartType;
			if(k == "Data")					return TabPath.ChartData;
			if(k == "Presentation")			return TabPath.ChartPresentation;
			if(k == "Label")				return TabPath.ChartLabel;
			if(k == "Legend")				return TabPath.Legend;
			// On the "Format" tab, the attached format control supplies its own, more specific
			// sub-tab path. Without an attached control the result falls through to Undefined.
			if(k == "Format" && this.AttachedFormatControl != null) 
											return this.AttachedFormatControl.GetActiveTab();  
			return TabPath.Undefined;
		}

		public override void SetActiveTab(TabPath tabPath)
		{
			// This is the reverse of GetActiveTab. The format check comes last, so any format path
			// always selects "Format".
			string k = "";

			if(tabPath == TabPath.ChartType)		k = "ChartType";
			if(tabPath == TabPath.ChartData)		k = "Data";
			if(tabPath == TabPath.ChartPresentation)k = "Presentation";
			if(tabPath == TabPath.ChartLabel)		k = "Label";
			if(tabPath == TabPath.Legend)			k = "Legend";
			if(this.IsFormatTabPath(tabPath))		k = "Format";

			if(this.ultraTabControl1.Tabs["Primary"].Active == true)
			{
				cCPrimary.ActiveTabKey = k;
			}
			else if(this.ultraTabControl1.Tabs["Secondary"].Active == true)
			{
				cCSecondary.ActiveTabKey = k;
			}

			// For a format path, the chart control is first switched to its "Format" tab and then
			// the format control to the requested sub-tab.
			if(this.IsFormatTabPath(tabPath) == true && this.AttachedFormatControl != null) 
			{
				this.AttachedFormatControl.SetActiveTab(tabPath);
			}
		}
		#endregion
		#region Protected members of PresentationBaseControl
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// This method is called by subclasses for each format contorl that is to be activated
			// to set the visibility, availability, and state of each tab depending on the current map

			//select valid formats for selected presentation
			switch (_MapLayer.Layer.Type)
			{
				case SymeLor.GeoMarketing.Api.LayerType.Polygon :
					formatControl.SetTabVisible(FormatType.Fill,true);
					formatControl.SetTabVisible(FormatType.Pen,true);
					formatControl.SetTabVisible(FormatType.Color,false);
					formatControl.SetTabVisible(FormatType.Symbol,true);
					formatControl.SetTabVisible(FormatType.Font,false);
					break;
				case SymeLor.GeoMarketing.Api.LayerType.Line :
					formatControl.SetTabVisible(FormatType.Fill,false);
					formatControl.SetTabVisible(FormatType.Pen,true);
					formatControl.SetTabVisible(FormatType.Color,false);     
					formatControl.SetTabVisible(FormatType.Symbol,true);
					formatControl.SetTabVisible(FormatType.Font,false);
					break;
				case SymeLor.GeoMarketing.Api.LayerType.Point :
					formatControl.SetTabVisible(FormatType.Fill,false); 
					formatControl.SetTabVisible(FormatType.Pen,false);
					formatControl.SetTabVisible(FormatType.Color,true);     
					formatControl.SetTabVisible(FormatType.Symbol,true);
					formatControl.SetTabVisible(FormatType.Font,false);
					break;
			}
		}
		#endregion
		#region private members
		private bool init(MapLayer mapLayer, bool showErrorMessage, bool initDescriptionFromMapLayer)
		{
			// In the column-change path mapLayer is null, so the numeric-column check runs on the
			// layer already held.
			MapLayer checkedMapLayer = (mapLayer != null) ? mapLayer : _MapLayer;

			// Invariant - check if layer has at least one numeric column
			bool b = false;
			// Stops at the first numeric column; one numeric column is enough to pass.
			for (int i = 0; i < checkedMapLayer.Layer.Columns.Count; i++)
			{
				if	(checkedMapLayer.Layer.Columns[i].IsNumeric == true)
				{
					b = true;
					break;
				}
			}
			// Returns before any field other than the error message is changed: DirtyChecker,
			// _MapLayer and the description are left untouched.
			if (b == false)
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", checkedMapLayer.Layer.Name);
				if(showErrorMessage)
				{
					MessageBox.Show(
						this, 
						_initializationErrorMessage,
						GuiManager.StringTable.Get("NoNumericColumnFoundHeader"), 
						MessageBoxButtons.OK);
				}
				return false;
			}

			// DirtyChecker is switched off while the controls are rebuilt below. The checkbox
			// handler and the chart controls run during this time, and DirtyChecker is switched
			// back on just before the new initial data is registered.
			DirtyChecker.IsActive = false;

			if(initDescriptionFromMapLayer == true)
			{
				_MapLayer = mapLayer;
				_ChartPresentationDescription = (ChartPresentationDescription)_MapLayer.Presentations.Charts.GetDescription();
			}

			// An empty primary chart first falls back to the copy cached by
			// SetPresentationToMapLayer for the same layer key, but only if that copy has columns.
			if(_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
			{
				if(DialogManager.Instance.GetChartPresentationDescription(_MapLayer.Layer.Key).ChartDescriptions[0].ColumnKeys.Length > 0)
					_ChartPresentationDescription = DialogManager.Instance.GetChartPresentationDescription(_MapLayer.Layer.Key);

				// If there are still no columns, defaults are set: the legend title is the layer
				// name, and object outlines are off for Point layers and on for all other layers.
				if(_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
				{
					_ChartPresentationDescription.LegendTitle = _MapLayer.Layer.Name;

					//Default für Chartmaps diverser Typen
					if(_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point)
						 _ChartPresentationDescription.DrawObjectOutlines = false;
					else
						_ChartPresentationDescription.DrawObjectOutlines = true;
				}
			}
			
			// validateDescription must run first. checkForLostColumns reads captions and brushes
			// by column index and needs arrays of equal length.
			validateDescription();
			checkForLostColumns();

			// Each chart control is initialised with both index 0 and index 1 present. A
			// single-chart description is therefore widened to two entries using
			// _SecondChartDescription, then both entries are deep-cloned and the array shrinks
			// back to one. For example, the length goes from 1 to 2 for the Init calls and back to
			// 1, with the secondary clone kept in _SecondChartDescription.
			if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
			{
				ChartDescription cd = _ChartPresentationDescription.ChartDescriptions[0];
				_ChartPresentationDescription.ChartDescriptions = new ChartDescription[2];
				_ChartPresentationDescription.ChartDescriptions[0] = cd;
				_ChartPresentationDescription.ChartDescriptions[1] = _SecondChartDescription;
				
				cCPrimary.Init(_MapLayer, _MapLayer.Layer, this, 0, false);
				cCSecondary.Init(_MapLayer, _MapLayer.Layer, this, 1, false);
				
				cd = _ChartPresentationDescription.ChartDescriptions[0].DeepClone();
				_SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1].DeepClone();
				_ChartPresentationDescription.ChartDescriptions = new ChartDescription[1];
				_ChartPresentationDescription.ChartDescriptions[0] = cd;
			}
			else
			{
				cCPrimary.Init(_MapLayer, _MapLayer.Layer, this, 0, false);
				cCSecondary.Init(_MapLayer, _MapLayer.Layer, this, 1, false);
			}

			// The handler is called directly because setting Checked to a value it already has
			// raises no CheckedChanged event, and the designer starts the checkbox checked. With
			// one chart, setting Checked to false raises the event if the box was checked, which
			// runs the collapse branch of the handler.
			if(_ChartPresentationDescription.ChartDescriptions.Length > 1)
			{
				ckbTwoDiagrams.Checked = true;
				ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new EventArgs());
			}
			else if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
			{
				ckbTwoDiagrams.Checked = false;
			}
			
			// After the first successful init, later calls skip this block.
			if(!_chartControlListenersActivated)
			{
				cCPrimary.ActivateListeners();
				cCSecondary.ActivateListeners();
				_chartControlListenersActivated = true;
			}

			DirtyChecker.IsActive = true;
			// mapLayer is null when this runs from UpdateAfterColumnsChanged, so the initial data
			// is registered with the current _MapLayer.
			DirtyChecker.SetInitialData(_MapLayer, _ChartPresentationDescription);

			return true;
		}

		private UltraTabPageControl getFormatTabPageControl()
		{
			// The "Secondary" tab counts only while it is both visible, which means dual mode, and
			// active. Otherwise the result is null.
			if(this.ultraTabControl1.Tabs["Primary"].Active == true)
			{
				return cCPrimary.GetFormatTabPageControl();
			}
			else if(this.ultraTabControl1.Tabs["Secondary"].Visible == true && this.ultraTabControl1.Tabs["Secondary"].Active == true)
			{
				return cCSecondary.GetFormatTabPageControl();
			}
			return null;
		}

		private void validateDescription()
		{
			for(int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
			{
				ChartDescription cd = _ChartPresentationDescription.ChartDescriptions[i];

				// This is a security measure for compatibility issues because
				// the primary chart was given a default set of brushes when
				// the first design existed in the change request.
				// The new design does have an individual brush per column.

				if(cd.ColumnKeys.Length != cd.Brushes.Length || cd.ColumnKeys.Length != cd.LegendColumnCaptions.Length)
				{
					_ChartPresentationDescription.ChartDescriptions[i] = ChartDescription.CreateDefault();
				}
			}
		}

		private void checkForLostColumns()
		{
			for(int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
			{
				ChartDescription cd = _ChartPresentationDescription.ChartDescriptions[i];
				// Invariant: The columnkeys in the Description might have been deleted after
				// the Description was saved. Clean up the Description here

				ArrayList availableColumnKeys	= new ArrayList();
				ArrayList availableCaptions		= new ArrayList();
				ArrayList availableBrushes		= new ArrayList();
				ArrayList availableSymbols		= new ArrayList();
				for(int j = 0; j < cd.ColumnKeys.Length; j++)
				{
					string colKey = (string)cd.ColumnKeys[j];
					// A column is kept only if it still exists in the layer and is still numeric.
					if(_MapLayer.Layer.Columns.Exist(colKey) && _MapLayer.Layer.Columns[colKey].IsNumeric == true)
					{
						availableColumnKeys.Add(colKey);
						availableCaptions.Add(cd.LegendColumnCaptions[j]);
						availableBrushes.Add(cd.Brushes[j]);
						availableSymbols.Add(cd.Symbols[j]);
					}
				}
				// The arrays are rewritten only when something was dropped. For example, keys [A,
				// B, C] with B deleted become [A, C], and captions, brushes and symbols lose their
				// second entry the same way.
				if(availableColumnKeys.Count < cd.ColumnKeys.Length)
				{
					cd.ColumnKeys = (string[])availableColumnKeys.ToArray(typeof (string));
					cd.LegendColumnCaptions = (string[])availableCaptions.ToArray(typeof (string));
					cd.Symbols = (RgSymbol[])availableSymbols.ToArray(typeof (RgSymbol));
					cd.Brushes = (RgBrush[])availableBrushes.ToArray(typeof (RgBrush));

					_ChartPresentationDescription.ChartDescriptions[i] = cd;
				}
			}
		}

		private bool descriptionOK()
		{
			// Charts are checked in index order, and the first violation wins. That chart's tab is
			// made active, the offending input gets focus, a message is shown and false is
			// returned. The three checks are zero units per cube, no columns, and a wrong column
			// count.
			for(int i = 0; i < this._ChartPresentationDescription.ChartDescriptions.Length; i++)
			{
				ChartDescription cd = this._ChartPresentationDescription.ChartDescriptions[i];
				
				// Invariant 1: Check for certain chart types if their denominator size is zero
				switch(cd.Type)
				{
					case ChartType.Count2D:
					case ChartType.Count25D:
					case ChartType.Count3D:
					case ChartType.MultiCount:
					case ChartType.MultiCount25D:
						// count charts divide the values by the units per cube, so it must not be 0
						if(cd.UnitsPerCube == 0)
						{
							// Index 0 selects the primary tab and index 1 the secondary tab. Any
							// other index shows only the message.
							if(i == 0)
							{
								ultraTabControl1.Tabs["Primary"].Active = true;
								ultraTabControl1.Tabs["Primary"].Selected = true;
								cCPrimary.SetFocusToCountOptions();
							}
							else if(i == 1)
							{
								ultraTabControl1.Tabs["Secondary"].Active = true;
								ultraTabControl1.Tabs["Secondary"].Selected = true;
								cCSecondary.SetFocusToCountOptions();
							}
							
							MessageBox.Show(
								this, 
								GuiManager.StringTable.Get("UnitsPerCubeIsZero"),
								GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
								MessageBoxButtons.OK,
								MessageBoxIcon.Exclamation);
							return false;
						}
						break;
				}

				// Invariant 2: There must be selected chart-values to fill the diagram
				if(cd.ColumnKeys.Length == 0)
				{
					if(i == 0)
					{
						ultraTabControl1.Tabs["Primary"].Active = true;
						ultraTabControl1.Tabs["Primary"].Selected = true;
						cCPrimary.SetFocusToColumnSelection();
					}
					else if(i == 1)
					{
						ultraTabControl1.Tabs["Secondary"].Active = true;
						ultraTabControl1.Tabs["Secondary"].Selected = true;
						cCSecondary.SetFocusToColumnSelection();
					}

					MessageBox.Show(
						this, 
						GuiManager.StringTable.Get("ColumnCountZero"),
						GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation);
					return false;
				}

				// Invariant 3: Certain ChartTypes need a certain amount of selected chart-values
				if(this._MapLayer.Presentations.Charts.GetRequiredColumnCount(cd.Type) > 0 &&
					this._MapLayer.Presentations.Charts.GetRequiredColumnCount(cd.Type) != cd.ColumnKeys.Length)
				{
					if(i == 0)
					{
						ultraTabControl1.Tabs["Primary"].Active = true;
						ultraTabControl1.Tabs["Primary"].Selected = true;
						cCPrimary.SetFocusToColumnSelection();
					}
					else if(i == 1)
					{
						ultraTabControl1.Tabs["Secondary"].Active = true;
						ultraTabControl1.Tabs["Secondary"].Selected = true;
						cCSecondary.SetFocusToColumnSelection();
					}

					// When exactly one column is required, the singular message is used.
					if(this._MapLayer.Presentations.Charts.GetRequiredColumnCount(cd.Type) == 1)
					{
						MessageBox.Show(
							this, 
							GuiManager.StringTable.Get("ColumnCountWrong1"),
							GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation);
					}
					else
					{
						MessageBox.Show(
							this, 
							GuiManager.StringTable.Get("ColumnCountWrongN", this._MapLayer.Presentations.Charts.GetRequiredColumnCount(cd.Type).ToString()),
							GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
							MessageBoxButtons.OK,
							MessageBoxIcon.Exclamation);
					}
					return false;
				}
			}
			return true;
		}
		#endregion
		#region Event handling in formated control
		/// <summary>
		/// The single format control instance is moved so that it always sits in the format page of
		/// the chart whose tab is active. It moves only when switching directly between "Primary"
		/// and "Secondary"; a first activation with no previous tab does nothing. Removing it from
		/// one page before adding it to the other keeps the one-child rule that
		/// AttachedFormatControl relies on.
		/// </summary>
		private void handle_ultraTabControl1_ActiveTabChanged( object sender, ActiveTabChangedEventArgs e )
		{
			// after User activation of Primary or Secondary tab 
			// replace the format control into this activated tabs
			UltraTabPageControl formerTabPageControl = null;
			UltraTabPageControl newTabPageControl = null;
			IndividualFormatControl_v13 fc = null;

			// setting to Secondary
			// test if the last tab activated was Primary
			if(e.PreviousActiveTab != null && e.PreviousActiveTab.Equals(this.ultraTabControl1.Tabs["Primary"]) &&
				this.ultraTabControl1.ActiveTab.Equals(this.ultraTabControl1.Tabs["Secondary"]))
			{
				// get the tabpage in primary chart control, where the format page is expected to be
				formerTabPageControl = cCPrimary.GetFormatTabPageControl();
				if(formerTabPageControl.Controls.Count == 1)
				{
					fc = (IndividualFormatControl_v13)formerTabPageControl.Controls[0];
					formerTabPageControl.Controls.RemoveAt(0);
					newTabPageControl = cCSecondary.GetFormatTabPageControl();
					// add the old formatcontrol to youre tab page
					newTabPageControl.Controls.Add(fc);
					fc.Dock = DockStyle.Fill;
				}
			}
				// setting to Primary
				// test if the last tab activated was Secondary
			else if(e.PreviousActiveTab != null && e.PreviousActiveTab.Equals(this.ultraTabControl1.Tabs["Secondary"]) &&
				this.ultraTabControl1.ActiveTab.Equals(this.ultraTabControl1.Tabs["Primary"]))
			{
				// get the tabpage in secondary chart control, where the format page is expected to be
				newTabPageControl = cCSecondary.GetFormatTabPageControl();
				if(newTabPageControl.Controls.Count == 1)
				{
					fc = (IndividualFormatControl_v13)newTabPageControl.Controls[0];
					newTabPageControl.Controls.RemoveAt(0);
					formerTabPageControl = cCPrimary.GetFormatTabPageControl();
					// add the old formatcontrol to youre tab page
					formerTabPageControl.Controls.Add(fc);
					fc.Dock = DockStyle.Fill;
				}
			}
		}
		#endregion
		#region Event handling in chart controls
		private void ckbTwoDiagrams_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if(ckbTwoDiagrams.Checked == true)
				{
					ChartDescription cd;

					// A second entry is added only when the description holds one chart. When init
					// has already supplied two entries, they are left as they are.
					if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
					{
						cd = _ChartPresentationDescription.ChartDescriptions[0].DeepClone();
						_ChartPresentationDescription.ChartDescriptions = new ChartDescription[2];
						_ChartPresentationDescription.ChartDescriptions[0] = cd;
						// Important NOTE:
						// this will not(!) show the chart in two diagrams, because _SecondChartDescription is not set
						// in Views via two chart objects of the change of the description of the primary chart
						// wait until user action changed the secondary chart to real second description
						_ChartPresentationDescription.ChartDescriptions[1] = _SecondChartDescription.DeepClone();
					}

					// The height grows to fit the whole tab control plus the button panel before
					// the secondary tab is shown.
					Size s = this.ClientSize;
					s.Height = this.ultraTabControl1.Height + this.panel1.Height;
					this.ClientSize = s;

					ultraTabControl1.Tabs["Secondary"].Visible = true;
					
					cCPrimary.DualMode = true;
					cCSecondary.DualMode = true;
				}
				else
				{
					ChartDescription cd;
					//to save the Second
					if(_ChartPresentationDescription.ChartDescriptions.Length == 2)
					{	
						cd = _ChartPresentationDescription.ChartDescriptions[0].DeepClone();
						_SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1].DeepClone();
						_ChartPresentationDescription.ChartDescriptions = new ChartDescription[1];
						_ChartPresentationDescription.ChartDescriptions[0] = cd.DeepClone();
					}

					Size s = this.ClientSize;
					// The single-chart height is the primary chart control plus the panel plus one
					// pixel.
					s.Height = cCPrimary.Height + panel1.Height + 1;
					this.ClientSize = s;
					
					cCPrimary.DualMode = false;
					cCSecondary.DualMode = false;
					ultraTabControl1.Tabs["Secondary"].Visible = false;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void cCPrimary_ChartDescriptionChanged(object sender, EventArgs e)
		{
			try
			{
				// A description change in either chart rebuilds both views and reports the whole
				// presentation description to DirtyChecker. Exceptions are handled here and are
				// not passed back to the chart control that raised the event.
				cCPrimary.initView();
				cCSecondary.initView();
				DirtyChecker.DataChanged(_MapLayer,_ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void cCPrimary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				// The primary chart's new DrawGeoObjects value is copied to the secondary chart so
				// the two never disagree.
				cCSecondary.DrawGeoObjects = draw;
				DirtyChecker.DataChanged(_MapLayer,_ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cCSecondary_ChartDescriptionChanged(object sender, EventArgs e)
		{
			try
			{
				cCPrimary.initView();
				cCSecondary.initView();
				DirtyChecker.DataChanged(_MapLayer,_ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
				
		private void cCSecondary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				// The same mirroring as cCPrimary_DrawGeoObjectsChanged, in the opposite
				// direction.
				cCPrimary.DrawGeoObjects = draw;
				DirtyChecker.DataChanged(_MapLayer,_ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void cCPrimary_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The secondary legend is rebuilt from the primary's ShowLegend value; the handler
				// below does the reverse.
				cCSecondary.reInitLegend(cCPrimary.ShowLegend);
				DirtyChecker.DataChanged(_MapLayer, _ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		
		private void cCSecondary_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				cCPrimary.reInitLegend(cCSecondary.ShowLegend);
				DirtyChecker.DataChanged(_MapLayer, _ChartPresentationDescription);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_btnShowLegendSettings_Click(object sender, System.EventArgs e)
		{
			// Opens the legend settings for the layer stored by the last init.
			this.ShowLegendSettings(this._MapLayer);
		}
		#endregion
		#region Windows Form Designer generated code

		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container, which owns the tooltip component, before the base
			// disposal.
			if( disposing && components != null )
                components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Defines the tab keys "Primary" and "Secondary" that all string lookups rely on. It
		/// starts both chart controls on the "ChartType" tab with DualMode off, and starts the
		/// two-diagram checkbox checked.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartPresentationControl_v13));
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab(true);
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.cCPrimary = new SymeLor.GeoMarketing.Gui.Presentations.ChartControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.cCSecondary = new SymeLor.GeoMarketing.Gui.Presentations.ChartControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnShowLegendSettings = new System.Windows.Forms.Button();
            this.ckbTwoDiagrams = new System.Windows.Forms.CheckBox();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.cCPrimary);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // cCPrimary
            // 
            this.cCPrimary.ActiveTabKey = "ChartType";
            resources.ApplyResources(this.cCPrimary, "cCPrimary");
            this.cCPrimary.DataSourceMode = SymeLor.GeoMarketing.Shared.ChartDataSourceMode.All;
            this.cCPrimary.DrawGeoObjects = false;
            this.cCPrimary.DualMode = false;
            this.cCPrimary.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cCPrimary.Name = "cCPrimary";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.cCSecondary);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // cCSecondary
            // 
            this.cCSecondary.ActiveTabKey = "ChartType";
            resources.ApplyResources(this.cCSecondary, "cCSecondary");
            this.cCSecondary.DataSourceMode = SymeLor.GeoMarketing.Shared.ChartDataSourceMode.All;
            this.cCSecondary.DrawGeoObjects = false;
            this.cCSecondary.DualMode = false;
            this.cCSecondary.Name = "cCSecondary";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnShowLegendSettings);
            this.panel1.Controls.Add(this.ckbTwoDiagrams);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // btnShowLegendSettings
            // 
            this.btnShowLegendSettings.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnShowLegendSettings, "btnShowLegendSettings");
            this.btnShowLegendSettings.Image = IconResources.Legend_16;
            this.btnShowLegendSettings.Name = "btnShowLegendSettings";
            this.btnShowLegendSettings.UseVisualStyleBackColor = true;
            // 
            // ckbTwoDiagrams
            // 
            resources.ApplyResources(this.ckbTwoDiagrams, "ckbTwoDiagrams");
            this.ckbTwoDiagrams.Checked = true;
            this.ckbTwoDiagrams.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbTwoDiagrams.Name = "ckbTwoDiagrams";
            // 
            // ultraTabControl1
            // 
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.MaxVisibleTabRows = 1;
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Flat;
            this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.RightTop;
            ultraTab1.Key = "Primary";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ((Infragistics.Shared.SubObjectBase)(ultraTab1)).ForceApplyResources = "";
            ultraTab2.Key = "Secondary";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ((Infragistics.Shared.SubObjectBase)(ultraTab2)).ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // ChartPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.ultraTabControl1);
            this.MinimumSize = new System.Drawing.Size(364, 350);
            this.Name = "ChartPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
