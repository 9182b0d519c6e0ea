/*
 * Lets the user set up chart presentations for a map layer, with one chart on the "Primary" tab
 * and an optional second chart on the "Secondary" tab. Init and UpdateAfterColumnsChanged both run
 * the private init, which loads or keeps the description, drops columns that are no longer usable
 * and binds both chart controls to chart slots 0 and 1. Event handlers keep the two chart controls
 * in step, and tab changes move the single attached format control to the page of the chart now
 * shown. SetPresentationToMapLayer validates the description, caches it per layer key and applies
 * it to the layer inside a layout transaction.
 */
using System;

using System.Collections;
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;

using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinTabs;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	// Das Steuerelement ist für die Darstellung von Diagramm-Präsentationen für den Benutzer vorgesehen.
	//
	internal class ChartPresentationControl_v13 : PresentationBaseControl_v13, IChartPresentationOwner
	{
		private System.ComponentModel.IContainer components = null;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private ChartControl cCPrimary;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private ChartControl cCSecondary;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox ckbTwoDiagrams;

		private SymeLor.GeoMarketing.Api.MapLayer _MapLayer = null;

		/// <summary>
		/// Holds the second chart while only one chart is used, so unchecking and rechecking the
		/// two-diagram box brings the earlier second chart back instead of a fresh default.
		/// </summary>
		private SymeLor.GeoMarketing.Api.ChartDescription _SecondChartDescription = SymeLor.GeoMarketing.Api.ChartDescription.CreateDefault();

		// Der Wert dieser Eigenschaft kann aus der Anwendung (z.B. von einem Dialogfeld
		// aus) heraus geändert werden.

		private SymeLor.GeoMarketing.Api.ChartPresentationDescription _ChartPresentationDescription = SymeLor.GeoMarketing.Api.ChartPresentationDescription.CreateDefault();
		/// <summary>
		/// Ensures ActivateListeners runs only once on each chart control, although init runs again
		/// on every Init and every column change of the layer.
		/// </summary>
		private bool _chartControlListenersActivated = false;

		#region UserControl overrides (Constructor, InitializeComponent, Dispose)

		/// <summary>
		/// The handlers are subscribed after InitializeComponent, so the designer's Checked = true
		/// on the checkbox does not run ckbTwoDiagrams_CheckedChanged before a map layer is known.
		/// </summary>
		public ChartPresentationControl_v13()
		{
			// InitializeComponent() must be called before, because the following line requires the controls.
			InitializeComponent();

			cCPrimary.UpgradeToVersion13();
			cCSecondary.UpgradeToVersion13();
			ultraTabControl1.ActiveTabChanged += new Infragistics.Win.UltraWinTabControl.ActiveTabChangedEventHandler(this.handle_ultraTabControl1_ActiveTabChanged);
			ckbTwoDiagrams.CheckedChanged += new EventHandler(this.ckbTwoDiagrams_CheckedChanged);
			cCPrimary.ChartDescriptionChanged += new EventHandler(this.cCPrimary_ChartDescriptionChanged);
			cCPrimary.DrawGeoObjectsChanged += new Gui.Presentations.Version13.ChartControl.DrawGeoObjectEventHandler(this.cCPrimary_DrawGeoObjectsChanged);
			cCSecondary.ChartDescriptionChanged += new EventHandler(this.cCSecondary_ChartDescriptionChanged);
			cCSecondary.DrawGeoObjectsChanged += new Gui.Presentations.Version13.ChartControl.DrawGeoObjectEventHandler(this.cCSecondary_DrawGeoObjectsChanged);
			cCPrimary.LegendChanged += new EventHandler(this.cCPrimary_LegendChanged);
			cCSecondary.LegendChanged += new EventHandler(this.cCSecondary_LegendChanged);

			HelpTopic = "diagramme.htm";

			// Size of 370 by 300 kept in the base class field _standardSize.
			_standardSize = new System.Drawing.Size(370, 300);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The tab keys "Primary" and "Secondary" set here are looked up by string throughout the
		/// class, so renaming a key requires changing every Tabs[...] lookup.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartPresentationControl_v13));
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab(true);
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.cCPrimary = new ChartControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.cCSecondary = new ChartControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.ckbTwoDiagrams = new System.Windows.Forms.CheckBox();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.panel1.SuspendLayout();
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
			resources.ApplyResources(this.cCPrimary, "cCPrimary");
			this.cCPrimary.DataSourceMode = default(SymeLor.GeoMarketing.Shared.ChartDataSourceMode);
			this.cCPrimary.DrawGeoObjects = false;
			this.cCPrimary.DualMode = false;
			this.cCPrimary.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cCPrimary.MinimumSize = new System.Drawing.Size(366, 244);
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
			resources.ApplyResources(this.cCSecondary, "cCSecondary");
			this.cCSecondary.DataSourceMode = default(SymeLor.GeoMarketing.Shared.ChartDataSourceMode);
			this.cCSecondary.DrawGeoObjects = false;
			this.cCSecondary.DualMode = false;
			this.cCSecondary.Name = "cCSecondary";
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
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.VisualStudio2005;
			this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.BottomLeft;
			ultraTab1.Key = "Primary";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.Key = "Secondary";
			ultraTab2.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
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
			// panel1
			//
			this.panel1.Controls.Add(this.ckbTwoDiagrams);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			//
			// ckbTwoDiagrams
			//
			resources.ApplyResources(this.ckbTwoDiagrams, "ckbTwoDiagrams");
			this.ckbTwoDiagrams.Checked = true;
			this.ckbTwoDiagrams.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbTwoDiagrams.Name = "ckbTwoDiagrams";
			//
			// ChartPresentationControl_v13
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "ChartPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

        #endregion

        /// <summary>
        /// Mit dieser Prozedur wird das Steuerelement initialisiert. Dabei werden alle Objekte im Steuerelement korrekt angeordnet, sowie
        /// die passenden Texte/Texte-IDs eingetragen etc.
        /// </summary>
        public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
        {			
			// Passing true makes init read the description from the given layer, replacing any
			// description held so far.
			return init(mapLayer, showErrorMessage, true);
        }


		// Initialisierungsfehlermeldung (z.B. fuer gespeicherte Praesentationen bzw. fuer DisPres)
		//
		// WICHTIG:  Diese Eigenschft setzt den Rueckgabewert der Methode 'Init' voraus !!!
		//
		public override string InitializationErrorMessage
		{
			get
			{
				return "";
			}
		}


		// Beschreibung der Diagramm-Präsentation, die bei einer erneuten Gestaltung der Karte gefordert wird.
		// Handelt es sich um ein noch nicht gestaltetes Thema, enthält diese Eigenschaft eine Default-Beschreibung.
		//
		public SymeLor.GeoMarketing.Api.ChartPresentationDescription ChartPresentationDescription
		{
			// Setting this replaces the description without re-running init, so the chart controls
			// only pick up the new value when they read it next.
			get
			{
				return _ChartPresentationDescription;
			}
			set
			{
				_ChartPresentationDescription = value;
			}
		}


		// Mit dieser Prozedur wird die aktuelle Präsentation dem MapLayer uebergeben.
		//
		public override void SetPresentationToMapLayer()
		{
			try
			{
				// If validation fails, the user has already seen a message box and nothing is
				// written to the layer or to the cache.
				if(descriptionOK())
				{
                    // The description is cached under the layer key before the transaction starts,
                    // so init can later offer it for a layer whose own description has no columns.
                    DialogManager.Instance.AddChartPresentationDescription(_MapLayer.Layer.Key, _ChartPresentationDescription);
					_MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
					try
					{
						// Initialize presentation.
						_MapLayer.Presentations.Charts.Initialize(_ChartPresentationDescription);

						_MapLayer.Presentations.Charts.Activate();

                        // Legend visibility comes from the primary chart only. The LegendChanged
                        // handlers mirror the setting between the two charts, so both normally
                        // agree.
                        _MapLayer.IsLegendVisible = cCPrimary.ShowLegend;
						_MapLayer.Map.Layout.CommitTransaction();
					}
					catch
					{
						// A failure rolls back every layer change made inside the transaction,
						// then the rethrow passes the exception to the outer handler, which
						// reports it.
						_MapLayer.Map.Layout.RollbackTransaction();
						throw;
					}
				}
			}
			catch(Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
			}
		}

		/// <summary>
		/// The format control goes only into the active chart's format page, and the Secondary tab
		/// also has to be visible. If neither tab qualifies, nothing happens and the flag stays
		/// false, so a later call can still attach the control.
		/// </summary>
		public override void AttachFormalControl(IndividualFormatControl_v13 formatControl)
		{
			if(!_formatControlAttached)
			{
				UltraTabPageControl tabPageControl = null;
				if (ultraTabControl1.Tabs["Primary"].Active)
				{
					tabPageControl = cCPrimary.GetFormatTabPageControl();
				}
				else if (ultraTabControl1.Tabs["Secondary"].Visible && ultraTabControl1.Tabs["Secondary"].Active)
				{
					tabPageControl = cCSecondary.GetFormatTabPageControl();
				}

				if(tabPageControl != null)
				{
					tabPageControl.Controls.Add(formatControl);
					formatControl.Dock = System.Windows.Forms.DockStyle.Fill;
					AdjustFormatTabsVisibility(formatControl);
					// Tool state stays disabled while the control is hosted here and is enabled
					// again by DetachFormatControl.
					formatControl.SetToolStateEnabled = false;
					_formatControlAttached = true;
				}
			}
		}

		
		/// <summary>
		/// Finds the hosted format control by looking for a format page that holds exactly one
		/// child, checking the primary page first and then the secondary page.
		/// </summary>
		public override void DetachFormatControl()
		{
			// Detach, anyway. Even if this method was called multiple times.
				if(_formatControlAttached)
				{
					UltraTabPageControl tabPageControl = null;
					IndividualFormatControl_v13 formatControl = null;

					tabPageControl = cCPrimary.GetFormatTabPageControl();
					if (tabPageControl.Controls.Count == 1)
					{
						formatControl = (IndividualFormatControl_v13)tabPageControl.Controls[0];
					}
					else
					{
						tabPageControl = cCSecondary.GetFormatTabPageControl();
						if (tabPageControl.Controls.Count == 1)
						{
							formatControl = (IndividualFormatControl_v13)tabPageControl.Controls[0];
						}
					}
					if (formatControl != null)
					{
						// Removes the control from whichever page the lookup above matched,
						// because tabPageControl still points at that page.
						tabPageControl.Controls.RemoveAt(0);
						formatControl.SetToolStateEnabled = true;
						_formatControlAttached = false;
					}
				}
		}

		// Mit dieser Prozedur werden im FormatControl die Reiter passend zum aktuellen Elementtyp ein- bzw. ausgeblendet
		//
		public override void AdjustFormatTabsVisibility()
		{
				// Uses the same one-child lookup as DetachFormatControl, then applies the tab
				// rules of the layer type to the control it finds.
				if(_formatControlAttached)
				{
					UltraTabPageControl tabPageControl = null;
					IndividualFormatControl_v13 formatControl = null;

					tabPageControl = cCPrimary.GetFormatTabPageControl();
					if (tabPageControl.Controls.Count == 1)
					{
						formatControl = (IndividualFormatControl_v13)tabPageControl.Controls[0];
					}
					else
					{
						tabPageControl = cCSecondary.GetFormatTabPageControl();
						if (tabPageControl.Controls.Count == 1)
						{
							formatControl = (IndividualFormatControl_v13)tabPageControl.Controls[0];
						}
					}

					if(formatControl != null)
					{
						AdjustFormatTabsVisibility(formatControl);
					}
				}
		}


		/// <summary>
		/// Region and PointOfSale layers show Area and Attach, and Grid layers show Cell and
		/// Attach. Any other layer type shows none. These match the tabs made visible in the
		/// protected AdjustFormatTabsVisibility overload.
		/// </summary>
		public override bool IsFormatTypeVisible(SymeLor.GeoMarketing.Api.FormatType formatType)
		{
			if (_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Region)
			{
				if (formatType == SymeLor.GeoMarketing.Api.FormatType.Area || formatType == SymeLor.GeoMarketing.Api.FormatType.Attach)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.PointOfSale)
			{
				if (formatType == SymeLor.GeoMarketing.Api.FormatType.Area || formatType == SymeLor.GeoMarketing.Api.FormatType.Attach)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Grid)
			{
				if (formatType == SymeLor.GeoMarketing.Api.FormatType.Cell || formatType == SymeLor.GeoMarketing.Api.FormatType.Attach)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		    return false;
		}


		public override bool IsFormatControlActive
		{
			get
			{
				// When neither tab is active, the result is false.
				if (ultraTabControl1.Tabs["Primary"].Active)
				{
					return cCPrimary.IsFormatControlActive;
				}
				else
				{
					return ultraTabControl1.Tabs["Secondary"].Active && cCSecondary.IsFormatControlActive;
				}
			}
		}


		/// <summary>
		/// Forwards the call to the chart on the active tab and does nothing if neither tab is
		/// active.
		/// </summary>
		public override void ActivateFormatControl()
		{
			if (ultraTabControl1.Tabs["Primary"].Active)
			{
				cCPrimary.ActivateFormatControl();
				return;
			}
			else if (ultraTabControl1.Tabs["Secondary"].Active)
			{
				cCSecondary.ActivateFormatControl();
				return;
			}
		}


		/// <summary>
		/// Forwards the call in the same way as ActivateFormatControl.
		/// </summary>
		public override void ActivateDefaultTab()
		{
			if (ultraTabControl1.Tabs["Primary"].Active)
			{
				cCPrimary.ActivateDefaultTab();
				return;
			}
			else if (ultraTabControl1.Tabs["Secondary"].Active)
			{
				cCSecondary.ActivateDefaultTab();
				return;
			}
		}


		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// Column changes on other layers need no update and count as success.
			if(!_MapLayer.Layer.Equals(layer))
			{
				return true;
			}

			// Re-runs init with the stored layer and the current in-memory description, without
			// reading it from the layer again. Edits not yet applied are kept, and columns that
			// vanished or stopped being numeric are dropped.
			return init(null, false, false);
		}


		public override bool HasAnyTextboxFocus()
		{
			// True if a textbox in either chart control has the focus, including the hidden
			// secondary chart.
			return cCPrimary.HasAnyTextboxFocus() || cCSecondary.HasAnyTextboxFocus();
		}

		#region private methods

		//
		// HIER BEGINNEN DIE PRIVATEN METHODEN
		//

		// Diese Funktion steuert die Sichtbarkeit der Reiter im FormatControl
		//
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// For all three handled layer types the Grid and Note tabs are hidden. Other layer
			// types leave the tab visibility unchanged.
			if(_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Region)
			{
				formatControl.SetTabVisible(FormatType.Grid, false);
				formatControl.SetTabVisible(FormatType.Area, true);
				formatControl.SetTabVisible(FormatType.Cell, false);
				formatControl.SetTabVisible(FormatType.Attach, true);
				formatControl.SetTabVisible(FormatType.Note, false);
			}
			else if(_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.PointOfSale)
			{
				formatControl.SetTabVisible(FormatType.Grid, false);
				formatControl.SetTabVisible(FormatType.Area, true);
				formatControl.SetTabVisible(FormatType.Cell, false);
				formatControl.SetTabVisible(FormatType.Attach, true);
				formatControl.SetTabVisible(FormatType.Note, false);
			}
			else if(_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Grid)
			{
				formatControl.SetTabVisible(FormatType.Grid, false);
				formatControl.SetTabVisible(FormatType.Area, false);
				formatControl.SetTabVisible(FormatType.Cell, true);
				formatControl.SetTabVisible(FormatType.Attach, true);
				formatControl.SetTabVisible(FormatType.Note, false);
			}
		}

		/// <summary>
		/// Gemeinsame Initialisierungsmethode (z.B. für Init und UpdateAfterColumnsChanged)
		/// </summary>
        private bool init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage, bool initDescriptionFromMapLayer)
		{
			// With false, init depends on _MapLayer from an earlier Init call, so
			// UpdateAfterColumnsChanged must not run before Init.
			if(initDescriptionFromMapLayer)
			{
				_MapLayer = mapLayer;
				_ChartPresentationDescription = _MapLayer.Presentations.Charts.GetDescription();
			}

			// Reads slot 0 without a length check, so the description must always contain at least
			// one chart. With no columns there, the description cached for this layer key is used,
			// but only if its first chart has columns.
			if(_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
			{
                ChartPresentationDescription cpd = DialogManager.Instance.GetChartPresentationDescription(_MapLayer.Layer.Key);
				if(cpd.ChartDescriptions[0].ColumnKeys.Length != 0)
				{
					_ChartPresentationDescription = cpd;
				}
			}

			// If there are still no columns, default settings are filled in: the legend title
			// becomes the layer name, and object outlines are off for Grid layers and on for all
			// other types.
			if(_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
			{
			    _ChartPresentationDescription.LegendTitle = _MapLayer.Layer.Name;
			    if (_MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Grid)
			    {
			        _ChartPresentationDescription.DrawObjectOutlines = false;
			    }
			    else
			    {
			        _ChartPresentationDescription.DrawObjectOutlines = true;
			    }
			}

			// check, if the columns that are used in the description really exist now
			checkForLostColumns();

			// Indices 0 and 1 tie each chart control to its slot in ChartDescriptions, even when
			// only slot 0 exists.
			cCPrimary.init(_MapLayer, _MapLayer.Layer, this, 0, false);
			cCSecondary.init(_MapLayer, _MapLayer.Layer, this, 1, false);

			// Setting Checked to the value it already has raises no CheckedChanged event, so the
			// handler is called directly to make sure the second slot, the size and the Secondary
			// tab are set up.
			if(_ChartPresentationDescription.ChartDescriptions.Length > 1)
			{
				ckbTwoDiagrams.Checked = true;
				ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new EventArgs());
			}
			else if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
			{
				// If this changes the checkbox, the raised event shrinks the description and the
				// layout. If the checkbox was already unchecked, nothing else happens. A
				// description with zero charts leaves the checkbox unchanged.
				ckbTwoDiagrams.Checked = false;
			}

			if(!_chartControlListenersActivated)
			{
				cCPrimary.ActivateListeners();
				cCSecondary.ActivateListeners();
                _chartControlListenersActivated = true;
			}
			return true;
		}

		/// <summary>
		/// For each chart, keeps only column keys that still exist on the layer and are numeric.
		/// The entries at the same index in LegendColumnCaptions, Brushes and Symbols are kept
		/// along with them, so these arrays must be parallel to ColumnKeys. For example, keys [A,
		/// B, C] with B removed become [A, C], with captions, brushes and symbols 0 and 2.
		/// </summary>
		private void checkForLostColumns()
		{
			for(int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
			{
				SymeLor.GeoMarketing.Api.ChartDescription chartDescription = _ChartPresentationDescription.ChartDescriptions[i];
				ArrayList newColumnKeys = new ArrayList();
				ArrayList newColumnLegendCaptions = new ArrayList();
				ArrayList newBrushes = new ArrayList();
				ArrayList newSymbols = new ArrayList();
				for(int j = 0; j < chartDescription.ColumnKeys.Length; j++)
				{
					string key = chartDescription.ColumnKeys[j];
					if(_MapLayer.Layer.Columns.Exist(key) && _MapLayer.Layer.Columns[key].IsNumeric)
					{
						newColumnKeys.Add(key);
						newColumnLegendCaptions.Add(chartDescription.LegendColumnCaptions[j]);
						newBrushes.Add(chartDescription.Brushes[j]);
						newSymbols.Add(chartDescription.Symbols[j]);
						// do not copy a value here, because of analysis colums
					}
				}
				// The four arrays are replaced only when at least one column was dropped.
				if(newColumnKeys.Count < chartDescription.ColumnKeys.Length)
				{
					chartDescription.ColumnKeys = (string[])newColumnKeys.ToArray(typeof(string));
					chartDescription.LegendColumnCaptions = (string[])newColumnLegendCaptions.ToArray(typeof(string));
					chartDescription.Symbols = (SymeLor.GeoMarketing.Api.RgSymbol[])newSymbols.ToArray(typeof(RgSymbol));
					chartDescription.Brushes = (SymeLor.GeoMarketing.Api.RgBrush[])newBrushes.ToArray(typeof(RgBrush));
					_ChartPresentationDescription.ChartDescriptions[i] = chartDescription;
				}
			}
		}

		/// <summary>
		/// Checks the charts in order and stops at the first broken rule, showing one message. The
		/// rules are a zero UnitsPerCube for the five cube, column and pyramid types, an empty
		/// column list, and a column count that differs from the type's required count. A required
		/// count of 0 skips that last check. For example, a required count of 3 with 2 columns
		/// shows ColumnCountWrongN with "3".
		/// </summary>
		private bool descriptionOK()
		{
			foreach (SymeLor.GeoMarketing.Api.ChartDescription chartDescription in _ChartPresentationDescription.ChartDescriptions)
			{
				if (chartDescription.UnitsPerCube == 0 && 
					(chartDescription.Type == SymeLor.GeoMarketing.Api.ChartType.Wuerfel3D ||
					 chartDescription.Type == SymeLor.GeoMarketing.Api.ChartType.Cube3D ||
					 chartDescription.Type == SymeLor.GeoMarketing.Api.ChartType.Column3DValue ||
					 chartDescription.Type == SymeLor.GeoMarketing.Api.ChartType.ColumnNo3DValue ||
					 chartDescription.Type == SymeLor.GeoMarketing.Api.ChartType.Pyramid3D))
				{
					MessageBox.Show(
						this, 
						GuiManager.StringTable.Get("UnitsPerCubeIsZero"), 
						GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Exclamation);
					return false;
				}
				if (chartDescription.ColumnKeys.Length == 0)
				{
					MessageBox.Show(
						this, 
						GuiManager.StringTable.Get("ColumnCountZero"), 
						GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Exclamation);
					return false;
				}
				if (_MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) > 0 && 
					_MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) != chartDescription.ColumnKeys.Length)
				{
					if (_MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type) == 1)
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
                        MessageBox.Show(this,
					        GuiManager.StringTable.Get("ColumnCountWrongN", _MapLayer.Presentations.Charts.GetRequiredColumnCount(chartDescription.Type).ToString()),
					        GuiManager.StringTable.Get("ChartConstraintsErrorCaption"),
					        MessageBoxButtons.OK, 
					        MessageBoxIcon.Exclamation);
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Moves the format control from the page of the chart left behind to the page of the chart
		/// now shown, so it follows the active tab. Nothing moves on the first activation, when
		/// PreviousActiveTab is null, or when the source page does not hold exactly one child.
		/// </summary>
		private void handle_ultraTabControl1_ActiveTabChanged(Object sender, Infragistics.Win.UltraWinTabControl.ActiveTabChangedEventArgs e)
		{
			UltraTabPageControl fromTabPageControl = null;
			UltraTabPageControl toTabPageControl = null;
			IndividualFormatControl_v13 formatControl = null;
			if (e.PreviousActiveTab != null && 
				e.PreviousActiveTab.Equals(ultraTabControl1.Tabs["Primary"]) && 
				ultraTabControl1.ActiveTab.Equals(ultraTabControl1.Tabs["Secondary"]))
			{
				fromTabPageControl = cCPrimary.GetFormatTabPageControl();
				if (fromTabPageControl.Controls.Count == 1)
				{
					formatControl = (IndividualFormatControl_v13)fromTabPageControl.Controls[0];
					fromTabPageControl.Controls.RemoveAt(0);
					toTabPageControl = cCSecondary.GetFormatTabPageControl();
					toTabPageControl.Controls.Add(formatControl);
					formatControl.Dock = System.Windows.Forms.DockStyle.Fill;
				}
			}
			else if (e.PreviousActiveTab != null && 
				e.PreviousActiveTab.Equals(ultraTabControl1.Tabs["Secondary"]) && 
				ultraTabControl1.ActiveTab.Equals(ultraTabControl1.Tabs["Primary"]))
			{
				fromTabPageControl = cCSecondary.GetFormatTabPageControl();
				if (fromTabPageControl.Controls.Count == 1)
				{
					formatControl = (IndividualFormatControl_v13)fromTabPageControl.Controls[0];
					fromTabPageControl.Controls.RemoveAt(0);
					toTabPageControl = cCPrimary.GetFormatTabPageControl();
					toTabPageControl.Controls.Add(formatControl);
					formatControl.Dock = System.Windows.Forms.DockStyle.Fill;
				}
			}
		}

		#endregion

		#region Controls.Diagram eventhandlers

		/// <summary>
		/// Checking the box expands the description from one chart to two, taking the second from
		/// _SecondChartDescription. Unchecking stores the second chart there and shrinks the
		/// description to one.
		/// </summary>
		private void ckbTwoDiagrams_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (ckbTwoDiagrams.Checked)
				{
					if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
					{
						SymeLor.GeoMarketing.Api.ChartDescription chartDescription = _ChartPresentationDescription.ChartDescriptions[0];
						_ChartPresentationDescription.ChartDescriptions = new SymeLor.GeoMarketing.Api.ChartDescription[2];
						_ChartPresentationDescription.ChartDescriptions[0] = chartDescription;
						_ChartPresentationDescription.ChartDescriptions[1] = _SecondChartDescription;
					}
					Size currentSize;
					currentSize = this.ClientSize;
					// The height is set to fit the tab control plus the checkbox panel, which
					// leaves room for the tab strip.
					currentSize.Height = ultraTabControl1.Height + panel1.Height;
					this.ClientSize = currentSize;
					ultraTabControl1.Tabs["Secondary"].Visible = true;
					cCPrimary.DualMode = true;
					cCSecondary.DualMode = true;
				}
				else
				{
					if(_ChartPresentationDescription.ChartDescriptions.Length == 2)
					{
						SymeLor.GeoMarketing.Api.ChartDescription chartDescription = _ChartPresentationDescription.ChartDescriptions[0];
						_SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1];
						_ChartPresentationDescription.ChartDescriptions = new SymeLor.GeoMarketing.Api.ChartDescription[1];
						_ChartPresentationDescription.ChartDescriptions[0] = chartDescription;
					}

					Size currentSize;
					currentSize = this.ClientSize;
					// The height is set to the primary chart plus the panel plus 1.
					currentSize.Height = cCPrimary.Height + panel1.Height + 1;
					this.ClientSize = currentSize;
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

		/// <summary>
		/// Both charts draw from the shared description, so a change in either one re-initialises
		/// both views.
		/// </summary>
		private void cCPrimary_ChartDescriptionChanged(object sender, EventArgs e)
		{
			try
			{
				cCPrimary.initView();
				cCSecondary.initView();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Copies the new DrawGeoObjects value to the secondary chart so that both charts keep the
		/// same setting.
		/// </summary>
		private void cCPrimary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				cCSecondary.DrawGeoObjects = draw;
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
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Copies the new DrawGeoObjects value to the primary chart.
		/// </summary>
		private void cCSecondary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				cCPrimary.DrawGeoObjects = draw;
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Passes the primary chart's ShowLegend value to the secondary chart so that both legends
		/// agree.
		/// </summary>
		private void cCPrimary_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				cCSecondary.reInitLegend(cCPrimary.ShowLegend);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void cCSecondary_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				// Passes the secondary chart's ShowLegend value to the primary chart. The primary
				// value is the one SetPresentationToMapLayer applies to the layer.
				cCPrimary.reInitLegend(cCSecondary.ShowLegend);
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion
	}
}
