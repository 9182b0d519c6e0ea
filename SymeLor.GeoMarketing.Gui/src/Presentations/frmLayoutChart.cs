/*
 * Runs a modal dialog that sets up one or two charts for a layout page, each drawn from a project
 * layer or from a layer of a map on that page. Callers first call one of the init overloads:
 * InitLayers fills the source combo boxes and derives the chart size cap, then either
 * initPresentation builds the working description or the caller's saved descriptions are used as
 * given. The shared _ChartPresentationDescription is passed to both ChartControl instances, which
 * read it through IChartPresentationOwner. Changes to the radio buttons and combo boxes rebuild it
 * unless _Initializing is set. On OK, descriptionOK and the filter checks must pass before
 * DialogResult becomes OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Both chart controls receive this form as owner in their Init calls and read the shared
	/// presentation description, data source modes and formulas through its public properties.
	/// </summary>
	internal class frmLayoutChart : DefaultModalFormBase, IChartPresentationOwner
	{
		#region Controls

		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.CheckBox ckbTwoDiagrams;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private Panel panel1;
		private ChartControl cCPrimary;
		private ChartControl cCSecondary;
		RadioButton rbLayer;
		RadioButton rbMap;
		private ComboBox cbLayer;
		private ComboBox cbMap;
		private ComboBox cbMapLayer;
		private Label label1;
		#endregion
		/// <summary>
		/// Upper bound for each chart's size, recomputed in InitLayers from the layout rectangle;
		/// the 5000 only applies if InitLayers never runs.
		/// </summary>
		private float _LayoutChartSize = 5000;
		/// <summary>
		/// Keeps the second chart's settings while the two-diagram box is unchecked, so checking it
		/// again restores them rather than starting from defaults.
		/// </summary>
		private ChartDescription _SecondChartDescription = ChartDescription.CreateDefault();
		private ChartPresentationDescription _ChartPresentationDescription = ChartPresentationDescription.CreateDefault();

		private Container components = null;
		private MapLayer _MapLayer;
		private Layer _Layer;
		/// <summary>
		/// Set once the form has first become visible, so the chart listeners are activated only
		/// once.
		/// </summary>
		private bool _Done = false;

		/// <summary>
		/// Resolves the chosen layer from whichever radio button is checked: the item in cbLayer,
		/// or the layer behind the selected map layer. Returns null when the active combo box has
		/// no selection.
		/// </summary>
		internal Layer Layer
		{
			get
			{
				if(rbLayer.Checked && cbLayer.SelectedItem != null)
				{
					return (Layer)cbLayer.SelectedItem;
				}
				if(rbMap.Checked && cbMapLayer.SelectedItem != null)
				{
					return ((MapLayer)cbMapLayer.SelectedItem).Layer;
				}
				return null;
			}
		}

		/// <summary>
		/// Non-null only in map mode with a map layer selected; initPresentation uses this to
		/// decide whether to read the map layer's stored chart presentation.
		/// </summary>
		internal MapLayer MapLayer
		{
			get
			{
				if(rbMap.Checked && cbMapLayer.SelectedItem != null)
				{
					return (MapLayer)cbMapLayer.SelectedItem;
				}
				return null;
			}
		}

		/// <summary>
		/// The getter stamps the layout size cap and in-row comparison onto every chart before
		/// returning, so callers always receive those two values whatever the controls set.
		/// </summary>
		public ChartPresentationDescription PresentationDescription
		{
			get
			{
				for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
				{
					_ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = _LayoutChartSize;
					_ChartPresentationDescription.ChartDescriptions[i].CompareType = ChartCompareType.InRow;
				}
				return _ChartPresentationDescription;
			}
			set 
			{
				for (int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++)
				{
					_ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = _LayoutChartSize;
					_ChartPresentationDescription.ChartDescriptions[i].CompareType = ChartCompareType.Global;
				}
				_ChartPresentationDescription = value; 
			}
		}
	
		/// <summary>
		/// The array has one entry, or two when the two-diagram box is checked, so callers must
		/// test Length before reading index 1. The setter needs at least one element.
		/// </summary>
		public ChartDataSourceMode[] DataSourceModes
		{
			get
			{
				ChartDataSourceMode[] csm;
				if(ckbTwoDiagrams.Checked)
					csm = new ChartDataSourceMode[2];
				else
					csm = new ChartDataSourceMode[1];
				csm[0] = cCPrimary.DataSourceMode;
				if(ckbTwoDiagrams.Checked)
					csm[1] = cCSecondary.DataSourceMode;
				return csm;
			}
			set
			{
				cCPrimary.DataSourceMode = value[0];
				if (value.Length > 1)
				{
					cCSecondary.DataSourceMode = value[1];
				}
			}
		}

		/// <summary>
		/// Sized like DataSourceModes: index 1 exists only when two diagrams are shown. The setter
		/// needs at least one element.
		/// </summary>
		public string[] Formulas
		{
			get
			{
				string[] fl;
				if(ckbTwoDiagrams.Checked)
					fl = new string[2];
				else
					fl = new string[1];
				fl[0] = cCPrimary.Formula;
				if(ckbTwoDiagrams.Checked)
					fl[1] = cCSecondary.Formula;
				return fl;
			}
			set
			{
				cCPrimary.Formula = value[0];
				if (value.Length > 1)
				{
					cCSecondary.Formula = value[1];
				}
			}
		}


		public frmLayoutChart()
		{
			InitializeComponent();
			this.HelpTopic = "diagramme.htm";
			initStrings();
		}

		/// <summary>
		/// Fresh setup: InitLayers fills the sources with _Initializing set, so the combo handlers
		/// stay quiet and initPresentation runs exactly once here. Returns false when the project
		/// has no layer of known type.
		/// </summary>
		public bool init(Page page, RECTANGLE layoutChartSize)
		{
			bool ret = InitLayers(page, layoutChartSize);
			if (!ret)
				return false;

			initPresentation();
			_Initializing = false;

			DisableUnusedControls();

			return true;
		}

		/// <summary>
		/// Fills the three combo boxes and leaves _Initializing true; each caller clears it after
		/// finishing its own setup.
		/// </summary>
		private bool InitLayers(Page page, RECTANGLE layoutChartSize)
		{
			bool ok = false;
			_Initializing = true;
			cbLayer.Items.Clear();
			cbMap.Items.Clear();
			cbMapLayer.Items.Clear();
			foreach(Layer lay in page.Layout.Project.Layers)
			{
				if (lay.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
				{
					// Every layer loaded here ends up in cbLayer, and Dispose closes the resources
					// of exactly those items.
					lay.Project.LoadResource(lay);
					cbLayer.Items.Add(lay);
					ok = true;
				}
			}
			// Without a single layer of known type no chart can be set up, and the caller gets
			// false before any map is added.
			if(!ok)
				return false;

			foreach (Map map in page.Layout.AllMaps13)
			{
				if (map.MapLayers.Count > 0)
				{
					// This flag is set true when at least one layer is of a known type, so
					// only maps with a chartable layer are listed.
					bool allGroupingLayers = false;
					foreach(MapLayer mapLayer in map.MapLayers)
					{
						if (mapLayer.Layer.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
						{
							allGroupingLayers = true;
							break;
						}
					}
					if (allGroupingLayers)
					{
						cbMap.Items.Add(map);
					}
				}
			}
			// Selecting the first map raises cbMap_SelectedIndexChanged, which has no
			// _Initializing guard, so cbMapLayer is filled here as well.
			if(cbLayer.Items.Count > 0)
				cbLayer.SelectedIndex = 0;
			if (cbMap.Items.Count > 0)
				cbMap.SelectedIndex = 0;
			else
			{
				rbMap.Enabled = false;
				label1.Enabled = false;
			}

			// The layout rectangle is divided by 100 and the smaller side wins; for example, 20000
			// by 15000 gives a cap of 150.
			_LayoutChartSize = Math.Min(layoutChartSize.AbsWidth / 100f, layoutChartSize.AbsHeight / 100f);

			return true;
		}

		/// <summary>
		/// Builds the working description for the current source and, if the previous one had
		/// columns, carries its settings across. The source is tried in order: the map layer's
		/// stored presentation, otherwise a default. If that has no columns, the one DialogManager
		/// keeps for the layer key is used. If that is empty too, the legend title is set to the
		/// layer name and outlines are switched off for point layers.
		/// </summary>
		private void initPresentation()
		{
			ChartPresentationDescription old = _ChartPresentationDescription;
			// A previous description counts as set only when its first chart has at least one
			// column key.
			bool wasSet = true;
			if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
				wasSet = false;
			int oldCount = old.ChartDescriptions.Length;
			if (MapLayer != null)
			{
				_ChartPresentationDescription = MapLayer.Presentations.Charts.GetDescription();
			}
			else
			{
				_ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
			}
			Layer layer = MapLayer != null ? MapLayer.Layer : Layer;
			if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
			{
				if (layer != null && DialogManager.Instance.GetChartPresentationDescription(layer.Key).ChartDescriptions[0].ColumnKeys.Length != 0)
				{
					_ChartPresentationDescription = DialogManager.Instance.GetChartPresentationDescription(layer.Key);
				}
				if (_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys.Length == 0)
				{
					_ChartPresentationDescription.LegendTitle = layer != null ? layer.Name : "";
					if (layer != null && layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point)
						_ChartPresentationDescription.DrawObjectOutlines = false;
					else
						_ChartPresentationDescription.DrawObjectOutlines = true;
				}
			}
			// Only settings for appearance and type are copied for every old chart. Data-bound
			// fields follow below, and only when the layer is unchanged.
			if (wasSet)
			{
				int i;
				if (_ChartPresentationDescription.ChartDescriptions.Length < oldCount)
				{
					// When the new source has fewer charts than before, the first description is
					// duplicated (a deep copy, so the two charts share no arrays) so the loop below
					// can copy settings for each old index without running past the end.
					_ChartPresentationDescription.ChartDescriptions = new ChartDescription[] { _ChartPresentationDescription.ChartDescriptions[0], _ChartPresentationDescription.ChartDescriptions[0].DeepClone() };
				}

				for (i = 0; i < oldCount; i++)
				{
					_ChartPresentationDescription.ChartDescriptions[i].Alignment = old.ChartDescriptions[i].Alignment;
					_ChartPresentationDescription.ChartDescriptions[i].CompareType = old.ChartDescriptions[i].CompareType;
					_ChartPresentationDescription.ChartDescriptions[i].DrawBase = old.ChartDescriptions[i].DrawBase;
					_ChartPresentationDescription.ChartDescriptions[i].DrawYAxis = old.ChartDescriptions[i].DrawYAxis;
					_ChartPresentationDescription.ChartDescriptions[i].ExplosionFactor = old.ChartDescriptions[i].ExplosionFactor;
					_ChartPresentationDescription.ChartDescriptions[i].FaceDirection = old.ChartDescriptions[i].FaceDirection;
					_ChartPresentationDescription.ChartDescriptions[i].LabelAngle = old.ChartDescriptions[i].LabelAngle;
					_ChartPresentationDescription.ChartDescriptions[i].LabelFont = old.ChartDescriptions[i].LabelFont;
					_ChartPresentationDescription.ChartDescriptions[i].LabelPosition = old.ChartDescriptions[i].LabelPosition;
					_ChartPresentationDescription.ChartDescriptions[i].LabelType = old.ChartDescriptions[i].LabelType;
					_ChartPresentationDescription.ChartDescriptions[i].MaximumChartSize = old.ChartDescriptions[i].MaximumChartSize;
					_ChartPresentationDescription.ChartDescriptions[i].SingleObjects = old.ChartDescriptions[i].SingleObjects;
					_ChartPresentationDescription.ChartDescriptions[i].Type = old.ChartDescriptions[i].Type;
					_ChartPresentationDescription.ChartDescriptions[i].UnitsPerCube = old.ChartDescriptions[i].UnitsPerCube;
					_ChartPresentationDescription.ChartDescriptions[i].XAxisLabelType = old.ChartDescriptions[i].XAxisLabelType;
				}
				// The chart controls are compared here before their Init calls below, so they
				// still refer to the layer they last showed. Column keys, brushes and symbols are
				// kept only when the user stayed on that layer.
				if(Layer == cCPrimary.Layer)
				{
					_ChartPresentationDescription.ChartDescriptions[0].Brushes = old.ChartDescriptions[0].Brushes;
					_ChartPresentationDescription.ChartDescriptions[0].ColumnKeys = old.ChartDescriptions[0].ColumnKeys;
					_ChartPresentationDescription.ChartDescriptions[0].LegendColumnCaptions = old.ChartDescriptions[0].LegendColumnCaptions;
					_ChartPresentationDescription.ChartDescriptions[0].ObjectNameColumnKey = old.ChartDescriptions[0].ObjectNameColumnKey;
					_ChartPresentationDescription.ChartDescriptions[0].Symbols = old.ChartDescriptions[0].Symbols;
				}
				if(oldCount > 1 && Layer == cCSecondary.Layer)
				{
					_ChartPresentationDescription.ChartDescriptions[1].Brushes = old.ChartDescriptions[1].Brushes;
					_ChartPresentationDescription.ChartDescriptions[1].ColumnKeys = old.ChartDescriptions[1].ColumnKeys;
					_ChartPresentationDescription.ChartDescriptions[1].LegendColumnCaptions = old.ChartDescriptions[1].LegendColumnCaptions;
					_ChartPresentationDescription.ChartDescriptions[1].ObjectNameColumnKey = old.ChartDescriptions[1].ObjectNameColumnKey;
					_ChartPresentationDescription.ChartDescriptions[1].Symbols = old.ChartDescriptions[1].Symbols;
				}
			}
			// Columns missing from the current layer are dropped before the controls are
			// initialised, so they never see keys that do not exist.
			checkForLostColumns();
			cCPrimary.Init(MapLayer, Layer, this, 0, true);
			cCSecondary.Init(MapLayer, Layer, this, 1, true);
			if (_ChartPresentationDescription.ChartDescriptions.Length > 1)
			{
				// Setting Checked may raise no event when the box is already checked (the designer
				// default), so the handler is called directly to build the second description and
				// enable its tab.
				ckbTwoDiagrams.Checked = true;
				ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new System.EventArgs());
			}
			else if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
			{
				ckbTwoDiagrams.Checked = false;
			}
		}

		/// <summary>
		/// Restores an existing chart. The passed descriptions replace the working set as given,
		/// without initPresentation, and chartDataSourceMode needs at least one entry. Filters may
		/// be null, and a second filter or mode is applied only if present.
		/// </summary>
		internal bool init(Page page, RECTANGLE layoutChartSize, ChartDescription[] chartDescriptions, Layer layer, MapLayer mapLayer, ChartDataSourceMode[] chartDataSourceMode, string[] filters)
		{
			bool ret = InitLayers(page, layoutChartSize);
			if (!ret)
				return false;

			_ChartPresentationDescription = ChartPresentationDescription.CreateDefault();
			_ChartPresentationDescription.ChartDescriptions = chartDescriptions;
			if (mapLayer != null)
			{
				// The map must be selected before the map layer because selecting a map rebuilds
				// cbMapLayer; the Contains checks skip sources no longer on the page.
				if (cbMap.Items.Contains(mapLayer.Map))
					cbMap.SelectedItem = mapLayer.Map;
				if (cbMapLayer.Items.Contains(mapLayer))
					cbMapLayer.SelectedItem = mapLayer;
				// This raises rb_CheckedChanged via rbLayer, which does nothing while
				// _Initializing is still true.
				rbMap.Checked = true;
			}
			else
				rbLayer.Checked = true;

			if (layer != null && cbLayer.Items.Contains(layer))
				cbLayer.SelectedItem = layer;

			checkForLostColumns();
			cCPrimary.Init(MapLayer, Layer, this, 0, true);
			cCSecondary.Init(MapLayer, Layer, this, 1, true);
			if (_ChartPresentationDescription.ChartDescriptions.Length > 1)
			{
				ckbTwoDiagrams.Checked = true;
				ckbTwoDiagrams_CheckedChanged(ckbTwoDiagrams, new System.EventArgs());
			}
			else if (_ChartPresentationDescription.ChartDescriptions.Length == 1)
			{
				ckbTwoDiagrams.Checked = false;
			}

			cCPrimary.DataSourceMode = chartDataSourceMode[0];
			if(chartDataSourceMode.Length > 1)
				cCSecondary.DataSourceMode = chartDataSourceMode[1];

			if(filters != null)
			{
				cCPrimary.Formula = filters[0];
				if (filters.Length > 1)
					cCSecondary.Formula = filters[1];
			}

			// Cleared only after all selections and modes are applied, so none of the combo or
			// radio handlers overwrite the restored descriptions.
			_Initializing = false;
			DisableUnusedControls();

			return true;
		}

		/// <summary>
		/// For each chart, keeps only the column keys that exist in WorkLayer, along with their
		/// brushes, symbols and legend captions at the same index. When a caption is missing, the
		/// column's name is used instead. Brushes and Symbols must have at least as many entries as
		/// ColumnKeys. The arrays are replaced only when a key was actually dropped. For example,
		/// keys A, B, C with B missing become A, C.
		/// </summary>
		private void checkForLostColumns()
		{
			for(int i = 0; i < _ChartPresentationDescription.ChartDescriptions.Length; i++) 
			{
				ChartDescription desc = _ChartPresentationDescription.ChartDescriptions[i];
				ArrayList akeys = new ArrayList();
				ArrayList alegend = new ArrayList();
				ArrayList abrushes = new ArrayList();
				ArrayList asymbols = new ArrayList();
				for(int j = 0; j < desc.ColumnKeys.Length; j++)
				{
					string key = desc.ColumnKeys[j];
					if (WorkLayer.Columns.Exist(key))
					{
						akeys.Add(key);
						if (desc.LegendColumnCaptions.Length > j)
							alegend.Add(desc.LegendColumnCaptions[j]);
						else
							alegend.Add(WorkLayer.Columns[key].Name);
						abrushes.Add(desc.Brushes[j]);
						asymbols.Add(desc.Symbols[j]);
					}
				}
				if (akeys.Count < desc.ColumnKeys.Length)
				{
					desc.ColumnKeys = (string[])akeys.ToArray(typeof (string));
					desc.LegendColumnCaptions = (string[])alegend.ToArray(typeof (string));
					desc.Symbols = (RgSymbol[])asymbols.ToArray(typeof (RgSymbol));
					desc.Brushes = (RgBrush[])abrushes.ToArray(typeof (RgBrush));
					_ChartPresentationDescription.ChartDescriptions[i] = desc;
				}
			}
		}

		/// <summary>
		/// Prefers the map layer's layer over the plain layer selection; checkForLostColumns tests
		/// column existence against this.
		/// </summary>
		private Layer WorkLayer
		{
			get
			{
				if (MapLayer != null)
					return MapLayer.Layer;
				if (Layer != null)
					return Layer;
				return null;
			}
		}

		private void initStrings()
		{
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}

		/// <summary>
		/// The layer resources are closed and the chart controls disposed on every call, whatever
		/// the disposing flag.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			foreach (Layer layer in cbLayer.Items)
			{
				layer.Project.CloseResource(layer);
			}
			cCPrimary.Dispose();
			cCSecondary.Dispose();
			
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLayoutChart));
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.cCPrimary = new ChartControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.cCSecondary = new ChartControl();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ckbTwoDiagrams = new System.Windows.Forms.CheckBox();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbLayer = new System.Windows.Forms.RadioButton();
			this.rbMap = new System.Windows.Forms.RadioButton();
			this.cbLayer = new System.Windows.Forms.ComboBox();
			this.cbMap = new System.Windows.Forms.ComboBox();
			this.cbMapLayer = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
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
			this.cCPrimary.DataSourceMode = SymeLor.GeoMarketing.Shared.ChartDataSourceMode.All;
			this.cCPrimary.DrawGeoObjects = false;
			this.cCPrimary.DualMode = false;
			this.cCPrimary.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cCPrimary.Name = "cCPrimary";
			this.cCPrimary.ChartDescriptionChanged += new System.EventHandler(this.cCPrimary_ChartDescriptionChanged);
			this.cCPrimary.LegendChanged += new System.EventHandler(this.cCPrimary_LegendChanged);
			this.cCPrimary.DrawGeoObjectsChanged += new SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCPrimary_DrawGeoObjectsChanged);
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
			this.cCSecondary.DataSourceMode = SymeLor.GeoMarketing.Shared.ChartDataSourceMode.All;
			this.cCSecondary.DrawGeoObjects = false;
			this.cCSecondary.DualMode = false;
			this.cCSecondary.Name = "cCSecondary";
			this.cCSecondary.ChartDescriptionChanged += new System.EventHandler(this.cCSecondary_ChartDescriptionChanged);
			this.cCSecondary.LegendChanged += new System.EventHandler(this.cCSecondary_LegendChanged);
			this.cCSecondary.DrawGeoObjectsChanged += new SymeLor.GeoMarketing.Gui.Presentations.ChartControl.DrawGeoObjectEventHandler(this.cCSecondary_DrawGeoObjectsChanged);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ckbTwoDiagrams
			// 
			resources.ApplyResources(this.ckbTwoDiagrams, "ckbTwoDiagrams");
			this.ckbTwoDiagrams.Checked = true;
			this.ckbTwoDiagrams.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ckbTwoDiagrams.Name = "ckbTwoDiagrams";
			this.ckbTwoDiagrams.CheckedChanged += new System.EventHandler(this.ckbTwoDiagrams_CheckedChanged);
			// 
			// ultraTabControl1
			// 
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.MaxVisibleTabRows = 1;
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.VisualStudio2005Toolbox;
			this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.LeftTop;
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab(true);
			ultraTab1.Key = "Primary";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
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
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnOK);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// rbLayer
			// 
			this.rbLayer.Checked = true;
			resources.ApplyResources(this.rbLayer, "rbLayer");
			this.rbLayer.Name = "rbLayer";
			this.rbLayer.TabStop = true;
			this.rbLayer.UseVisualStyleBackColor = true;
			this.rbLayer.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbMap
			// 
			resources.ApplyResources(this.rbMap, "rbMap");
			this.rbMap.Name = "rbMap";
			this.rbMap.UseVisualStyleBackColor = true;
			// 
			// cbLayer
			// 
			this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cbLayer, "cbLayer");
			this.cbLayer.Name = "cbLayer";
			this.cbLayer.Sorted = true;
			this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
			// 
			// cbMap
			// 
			this.cbMap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMap.FormattingEnabled = true;
			resources.ApplyResources(this.cbMap, "cbMap");
			this.cbMap.Name = "cbMap";
			this.cbMap.SelectedIndexChanged += new System.EventHandler(this.cbMap_SelectedIndexChanged);
			// 
			// cbMapLayer
			// 
			this.cbMapLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMapLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cbMapLayer, "cbMapLayer");
			this.cbMapLayer.Name = "cbMapLayer";
			this.cbMapLayer.Sorted = true;
			this.cbMapLayer.SelectedIndexChanged += new System.EventHandler(this.cbMapLayer_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// frmLayoutChart
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.cbMapLayer);
			this.Controls.Add(this.cbMap);
			this.Controls.Add(this.cbLayer);
			this.Controls.Add(this.rbMap);
			this.Controls.Add(this.rbLayer);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.label1);
			this.Name = "frmLayoutChart";
			this.VisibleChanged += new System.EventHandler(this.frmLayoutChart_VisibleChanged);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Every failed check keeps the dialog open; an empty filter switches to the affected
		/// chart's tab and focuses its filter field.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				//Check all ChartDescriptions (whether everything is o.k)
				if (descriptionOK())
				{
					//data source mode
					if (this.DataSourceModes[0] == ChartDataSourceMode.Formula && this.Formulas[0].Trim() == "")
					{
						GuiMessages.ShowMessage(GuiManager.StringTable.Get("FilterNotSet"));
						this.ultraTabControl1.Tabs[0].Active = true;
						this.cCPrimary.FocusFilter();
					}
					else if (this.DataSourceModes.Length > 1 && this.DataSourceModes[1] == ChartDataSourceMode.Formula && this.Formulas[1].Trim() == "")
					{
						GuiMessages.ShowMessage(GuiManager.StringTable.Get("FilterNotSet2"));
						this.ultraTabControl1.Tabs[1].Active = true;
						this.cCSecondary.FocusFilter();
					}
					else
					{
						this.DialogResult = DialogResult.OK;
						this.Close();
					}
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Stops at the first chart that breaks a rule and shows a warning, checking each in turn:
		/// zero units per cube for count types, no columns, or a column count different from the
		/// type's fixed requirement.
		/// </summary>
		private bool descriptionOK()
		{
			foreach (ChartDescription desc in _ChartPresentationDescription.ChartDescriptions)
			{
				switch (desc.Type)
				{
					case ChartType.Count2D:
					case ChartType.Count25D:
					case ChartType.Count3D:
					case ChartType.MultiCount:
					case ChartType.MultiCount25D:
						// Count charts divide values by units per cube, so zero is rejected.
						if (desc.UnitsPerCube == 0)
						{
							MessageBox.Show(this, GuiManager.StringTable.Get("UnitsPerCubeIsZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return false;
						}
						break;
				}
				if (desc.ColumnKeys.Length == 0)
				{
					MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountZero"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				// A required count of zero or less means any number of columns is accepted. For
				// example, a type needing 2 columns with 3 selected shows ColumnCountWrongN with
				// "2".
				if (ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) > 0
					&& ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) != desc.ColumnKeys.Length)
				{
					if (ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects) == 1)
						MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrong1"), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					else
						MessageBox.Show(this, GuiManager.StringTable.Get("ColumnCountWrongN", ChartPresentation.GetRequiredColumnCountStatic(desc.Type, desc.SingleObjects).ToString()), GuiManager.StringTable.Get("ChartConstraintsErrorCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		private void frmLayoutChart_VisibleChanged(object sender, System.EventArgs e)
		{
			try
			{
				//Bug Fix 9154 (nur noch das erste mal, wenn das Fenster gezeigt wird)
				if (_Done)
					return;

				if (this.Visible)
				{
					cCPrimary.ActivateListeners();
					cCSecondary.ActivateListeners();

					_Done = true;
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Checking turns a single description into two, reusing _SecondChartDescription, and
		/// re-initialises the second control. Unchecking stashes the second description and shrinks
		/// the array to one, with the first tab made active.
		/// </summary>
		private void ckbTwoDiagrams_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				if(this.ckbTwoDiagrams.Checked)
				{
					if(_ChartPresentationDescription.ChartDescriptions.Length == 1)
					{
						ChartDescription cd = _ChartPresentationDescription.ChartDescriptions[0];
						_ChartPresentationDescription.ChartDescriptions = new ChartDescription[2];
						_ChartPresentationDescription.ChartDescriptions[0] = cd;
						_ChartPresentationDescription.ChartDescriptions[1] = _SecondChartDescription;
					}
					this.ultraTabControl1.Tabs["Secondary"].Enabled = true;
					cCPrimary.DualMode = true;
					cCSecondary.DualMode = true;
					cCSecondary.Init(MapLayer, Layer, this, 1, true);
				}
				else
				{
					if(_ChartPresentationDescription.ChartDescriptions.Length == 2)
					{
						ChartDescription cd = _ChartPresentationDescription.ChartDescriptions[0];
						_SecondChartDescription = _ChartPresentationDescription.ChartDescriptions[1];
						_ChartPresentationDescription.ChartDescriptions = new ChartDescription[1];
						_ChartPresentationDescription.ChartDescriptions[0] = cd;
					}
					cCPrimary.DualMode = false;
					cCSecondary.DualMode = false;
					this.ultraTabControl1.Tabs["Secondary"].Enabled = false;
					this.ultraTabControl1.Tabs[0].Active = true;
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Either control's description change refreshes both views, since both draw from the same
		/// shared description.
		/// </summary>
		private void cCPrimary_ChartDescriptionChanged(object sender, System.EventArgs e)
		{
			try
			{
				cCPrimary.initView();
				cCSecondary.initView();
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Keeps the draw-geo-objects flag the same on both charts; the secondary handler mirrors
		/// this in the other direction.
		/// </summary>
		private void cCPrimary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				cCSecondary.DrawGeoObjects = draw;
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void cCSecondary_ChartDescriptionChanged(object sender, System.EventArgs e)
		{
			try
			{
				cCPrimary.initView();
				cCSecondary.initView();
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void cCSecondary_DrawGeoObjectsChanged(bool draw)
		{
			try
			{
				cCPrimary.DrawGeoObjects = draw;
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Passes the legend visibility of the control that changed to the other one, so both
		/// charts show or hide their legend together.
		/// </summary>
		private void cCPrimary_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				cCSecondary.reInitLegend(cCPrimary.ShowLegend);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		private void cCSecondary_LegendChanged(object sender, System.EventArgs e)
		{
			try
			{
				cCPrimary.reInitLegend(cCSecondary.ShowLegend);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// True while InitLayers and the init overloads set up the combo boxes; the radio and combo
		/// handlers return early meanwhile.
		/// </summary>
		private bool _Initializing = false;
	
		#endregion
		/// <summary>
		/// Only rbLayer is wired to this handler; since both radio buttons share a container,
		/// checking either one changes rbLayer and lands here.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			if (_Initializing)
				return;
			DisableUnusedControls();
			initPresentation();
		}

		/// <summary>
		/// Only the combo boxes of the checked mode are enabled: cbLayer in layer mode, cbMap and
		/// cbMapLayer in map mode.
		/// </summary>
		private void DisableUnusedControls()
		{
			if (rbLayer.Checked)
			{
				cbLayer.Enabled = true;
				cbMap.Enabled = false;
				cbMapLayer.Enabled = false;
			}
			else
			{
				cbLayer.Enabled = false;
				cbMap.Enabled = true;
				cbMapLayer.Enabled = true;
			}
		}

		/// <summary>
		/// Lists only map layers of known type. Maps in cbMap were admitted with at least one such
		/// layer, so the first one gets selected, which raises cbMapLayer_SelectedIndexChanged.
		/// </summary>
		private void cbMap_SelectedIndexChanged(object sender, EventArgs e)
		{
			Map map = (Map)cbMap.SelectedItem;
			cbMapLayer.Items.Clear();
			foreach (MapLayer mapLayer in map.MapLayers)
			{
				if (mapLayer.Layer.Type != SymeLor.GeoMarketing.Api.LayerType.Unknown)
					cbMapLayer.Items.Add(mapLayer);
			}
			if (cbMapLayer.Items.Count > 0)
				cbMapLayer.SelectedIndex = 0;
		}

		/// <summary>
		/// Each new layer choice rebuilds the presentation through initPresentation, carrying over
		/// the settings the user already made.
		/// </summary>
		private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_Initializing)
				initPresentation();
		}

		private void cbMapLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_Initializing)
				initPresentation();
		}
	}
}
