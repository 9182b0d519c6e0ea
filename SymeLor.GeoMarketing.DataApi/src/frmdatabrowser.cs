/*
 * Hosts a filtered data browser and pairs it with a navigation map control placed in the
 * application's navigation pane. When the form is first shown, AddNaviMap builds a virtual layout
 * that holds either a serialized copy of a given map or a new map over a given layer. It then
 * registers the form as the info-browser result display and switches to the info-by-click tool.
 * Click and selection results reach the browser through ShowResult, ShowSelectionResult and
 * SetInfoObjects. The browser's events come back to blink at, select, fit in on and highlight
 * objects on that copied map. Closing may ask to save layers; it then removes the navigation map,
 * closes the virtual layout, restores the information browser dock and unsubscribes every handler
 * added by the constructors and the Shown handler.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.DataApi.Properties;
using static SymeLor.GeoMarketing.Api.Settings;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Acts as the application's IInfoBrowserResultDisplay from AddNaviMap until RemoveNaviMap
	/// clears that registration.
	/// </summary>
	public class frmDataBrowser : SymeLor.GeoMarketing.Gui.frmPluginMdiChild, IInfoBrowserResultDisplay
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Fixed identity returned by GetGuid for this MDI child.
		/// </summary>
		private Guid _Guid = new Guid("{746A0BFF-8415-4a23-8058-AED1C71F9A00}");
		private SymeLor.GeoMarketing.DataApi.FilteredDataBrowser filteredDataBrowser1;
		/// <summary>
		/// Set by AddNaviMap when it hides a visible information browser dock. RemoveNaviMap shows
		/// the dock again only if it is still hidden, then clears the flag.
		/// </summary>
		private bool _InfoBrowserVisibleAtStart;
        /// <summary>
        /// Layout control from the most recent SetInfoObjects call, handed on again when the map
        /// layer selection changes elsewhere.
        /// </summary>
        private LayoutControl _SenderLayoutControl;
        /// <summary>
        /// Key returned by GetKey.
        /// </summary>
        private string _MdiChildKey = "DataBrowser";
        /// <summary>
        /// While true, the next ShowInfoObjects fits the map to the first layer's keys instead of
        /// just refreshing. Each AddNaviMap call sets it again, including one that returns early.
        /// </summary>
        private bool _FirstTimeFitIn = true;

		/// <summary>
		/// Only the designer container is disposed here. The navigation map is disposed by
		/// RemoveNaviMap during closing.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Throws NotSupportedException before building any control when the "Data" feature is
		/// unsupported. The map is the source that AddNaviMap copies, and the layer stays null so
		/// that the map branch is taken. Every handler subscribed here is removed again in
		/// FormClosing.
		/// </summary>
		public frmDataBrowser(Map map)
		{
            if (!FeatureManager.SupportsFeature("Data"))
                throw new NotSupportedException("Data browser not supported");

			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			Shown += new EventHandler(frmDataBrowser_Shown);
			this.InitialWindowState = FormWindowState.Maximized;
			Text = DataManager.StringTable.Get("DataBrowserWindowName");

            _InitialMap = map;
            _InitialLayer = null;

			MdiParent = GuiComponentAccessor.Instance.MdiParent;

			FormClosing += new FormClosingEventHandler(frmDataBrowser_FormClosing);

			GuiComponentAccessor.Instance.SelectedMapLayersChanged += new GuiComponentAccessor.DefaultHandler(Instance_SelectedMapLayersChanged);
            GuiComponentAccessor.Instance.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(RegioApplication_BeforeCloseProject);
            GuiComponentAccessor.Instance.RegioApplication.BeforeApplicationQuit += new DefaultCancelHandler(RegioApplication_BeforeApplicationQuit);

			this.filteredDataBrowser1.FitInKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_FitInKeys);
			this.filteredDataBrowser1.SelectKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_SelectKeys);
			this.filteredDataBrowser1.ShowKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_ShowKeys);
			this.filteredDataBrowser1.TargetObjectsChanged += new FilteredDataBrowser.MultiSelectionEventHandler(filteredDataBrowser1_TargetObjectsChanged);

			GuiComponentAccessor.Instance.PluginMdiChildActivated += new GuiComponentAccessor.PluginMdiChildActivatedHandler(Gui_PluginMdiChildActivated);
		}

        /// <summary>
        /// Same setup as the map constructor, but the map stays null so AddNaviMap builds a new map
        /// showing only this layer.
        /// </summary>
        public frmDataBrowser(Layer layer)
        {
            if (!FeatureManager.SupportsFeature("Data"))
                throw new NotSupportedException("Data browser not supported");

            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();
            Shown += new EventHandler(frmDataBrowser_Shown);
            this.InitialWindowState = FormWindowState.Maximized;
            Text = DataManager.StringTable.Get("DataBrowserWindowName");

            _InitialMap = null;
            _InitialLayer = layer;

            MdiParent = GuiComponentAccessor.Instance.MdiParent;

            FormClosing += new FormClosingEventHandler(frmDataBrowser_FormClosing);

            GuiComponentAccessor.Instance.SelectedMapLayersChanged += new GuiComponentAccessor.DefaultHandler(Instance_SelectedMapLayersChanged);
            GuiComponentAccessor.Instance.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(RegioApplication_BeforeCloseProject);
            GuiComponentAccessor.Instance.RegioApplication.BeforeApplicationQuit += new DefaultCancelHandler(RegioApplication_BeforeApplicationQuit);

            this.filteredDataBrowser1.FitInKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_FitInKeys);
            this.filteredDataBrowser1.SelectKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_SelectKeys);
            this.filteredDataBrowser1.ShowKeys += new FilteredDataBrowser.SelectionEventHandler(filteredDataBrowser1_ShowKeys);
            this.filteredDataBrowser1.TargetObjectsChanged += new FilteredDataBrowser.MultiSelectionEventHandler(filteredDataBrowser1_TargetObjectsChanged);

            GuiComponentAccessor.Instance.PluginMdiChildActivated += new GuiComponentAccessor.PluginMdiChildActivatedHandler(Gui_PluginMdiChildActivated);
        }

		/// <summary>
		/// Reacts only to this form. While active, the navigation map becomes the external active
		/// layout control. On deactivation it is cleared only if it still points at the navigation
		/// map, so a control set by another child in the meantime is kept.
		/// </summary>
		private void Gui_PluginMdiChildActivated(SymeLor.GeoMarketing.Gui.frmPluginMdiChild form, bool activated)
		{
			if(form == this)
			{
				DataManager.GuiController.SetDataBrowserTools(activated);

                if (activated)
                {
                    GuiComponentAccessor.Instance.ExternalActiveLayoutControl = _NaviMap;
                }
                else if (GuiComponentAccessor.Instance.ExternalActiveLayoutControl == _NaviMap)
                {
                    GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;
                }
			}
		}

		public void ConfigureGroups()
		{
			this.filteredDataBrowser1.ConfigureGroups();
		}

		private void InitializeComponent()
		{
            this.filteredDataBrowser1 = new FilteredDataBrowser();
            this.SuspendLayout();
            //
            // filteredDataBrowser1
            //
            this.filteredDataBrowser1.Dock = DockStyle.Fill;
            this.filteredDataBrowser1.Location = new Point(0, 0);
            this.filteredDataBrowser1.Name = "filteredDataBrowser1";
            this.filteredDataBrowser1.Size = new Size(691, 518);
            this.filteredDataBrowser1.TabIndex = 0;
            //
            // frmDataBrowser
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(691, 518);
            this.Controls.Add(this.filteredDataBrowser1);
            this.Name = "frmDataBrowser";
            this.Text = "frmDataBrowser";
            this.ResumeLayout(false);
		}

		/// <summary>
		/// The browser is disabled while the navigation map is built, and the finally block enables
		/// it again even if AddNaviMap throws. Progress and setting handlers are subscribed only
		/// once the form is shown, and FormClosing removes them.
		/// </summary>
		private void frmDataBrowser_Shown(object sender, System.EventArgs e)
		{
			try
			{
				filteredDataBrowser1.Enabled = false;
				AddNaviMap();
				GuiComponentAccessor.Instance.RegioApplication.ProgressStart += new ProgressHandler(RegioApplication_ProgressStart);
				GuiComponentAccessor.Instance.RegioApplication.ProgressReset += new ProgressHandler(RegioApplication_ProgressReset);
				GuiComponentAccessor.Instance.RegioApplication.BeforeSettingChanged += new SettingChangedHandler(RegioApplication_BeforeSettingChanged);
				GuiComponentAccessor.Instance.RegioApplication.SettingChanged += new SettingChangedHandler(RegioApplication_SettingChanged);
			}
			finally
			{
				filteredDataBrowser1.Enabled = true;
			}
		}

		/// <summary>
		/// Only background project loads matter: the browser is prepared here before the change,
		/// and RegioApplication_SettingChanged notifies it afterwards. Other setting types are
		/// ignored.
		/// </summary>
		private void RegioApplication_BeforeSettingChanged(SettingType st, object OldValue, object NewValue)
		{
			if( st == SettingType.LoadBgProject )
			{
				filteredDataBrowser1.PrepareForBGProjectChange();
			}
		}

		private void RegioApplication_SettingChanged(SettingType st, object OldValue, object NewValue)
		{
			if( st == SettingType.LoadBgProject )
			{
				filteredDataBrowser1.BGProjectChanged();
			}
		}

		/// <summary>
		/// Together with RegioApplication_ProgressStart, this keeps the browser disabled while any
		/// application progress runs.
		/// </summary>
		private void RegioApplication_ProgressReset(SymeLor.GeoMarketing.Shared.Progress p)
		{
			filteredDataBrowser1.Enabled = true;
		}

		private void RegioApplication_ProgressStart(SymeLor.GeoMarketing.Shared.Progress p)
		{
			filteredDataBrowser1.Enabled = false;
		}

        /// <summary>
        /// Close runs FormClosing, which can cancel closing this form when the save dialog is
        /// declined. The application's CancelEventArgs is left untouched.
        /// </summary>
        private void RegioApplication_BeforeApplicationQuit(System.ComponentModel.CancelEventArgs e)
        {
            Close();
        }

        private void RegioApplication_BeforeCloseProject(System.ComponentModel.CancelEventArgs e)
        {
            Close();
        }

		/// <summary>
		/// Creates the navigation map on demand, so the browser always gets a display layout. The
		/// layout is assigned before the objects are passed on, and AddObjects decides between
		/// adding to and replacing the current info objects.
		/// </summary>
		internal void SetInfoObjects(
			SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl,
            Layer layer,
			int[] ObjKeys,
			bool AddObjects)
		{
			_SenderLayoutControl = layoutControl;
			if( _NaviMap == null )
				AddNaviMap();
			filteredDataBrowser1.DisplayLayout = _NaviMap.ApiLayout;
			filteredDataBrowser1.SetInfoObjects(layer,ObjKeys,AddObjects);
		}

		/// <summary>
		/// Navigation pane control showing _Map; it is null before AddNaviMap and after
		/// RemoveNaviMap.
		/// </summary>
		private LayoutControl _NaviMap;
		/// <summary>
		/// Virtual layout created by AddNaviMap and closed through its project by RemoveNaviMap.
		/// </summary>
		private Layout _LayoutToClose;

		/// <summary>
		/// Returns a one-element array with the activated work layer, or an empty array when there
		/// is none.
		/// </summary>
		public SymeLor.GeoMarketing.Api.MapLayer[] GetInfoLayers()
		{
			if( GuiComponentAccessor.Instance.ActivatedWorkLayer != null )
				return new SymeLor.GeoMarketing.Api.MapLayer[]{GuiComponentAccessor.Instance.ActivatedWorkLayer};
			return new SymeLor.GeoMarketing.Api.MapLayer[0];
		}

		/// <summary>
		/// objectKeys is indexed by the work layer's Index, and negative keys are dropped; for
		/// example {5, -1, 9} becomes {5, 9}. Nothing happens without an activated work layer.
		/// shiftKeyDown is passed on as AddObjects, so shift adds to the shown objects.
		/// </summary>
		public void ShowResult(int[][] objectKeys, bool shiftKeyDown)
		{
			if(GuiComponentAccessor.Instance.ActivatedWorkLayer == null)
				return;

			int[] objKeys = objectKeys[GuiComponentAccessor.Instance.ActivatedWorkLayer.Index];
			List<int> newObjKeys = new List<int>();
			foreach (int key in objKeys)
			{
				if( key >= 0 )
				{
					newObjKeys.Add(key);
				}
			}

			SetInfoObjects(
				_NaviMap,
                GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer,
				newObjKeys.ToArray(),
				shiftKeyDown);
		}
		/// <summary>
		/// Passes the keys on unfiltered, with add choosing between extending and replacing.
		/// </summary>
		public void ShowSelectionResult(SymeLor.GeoMarketing.Api.Layer layer, int[] objectKeys, bool add)
		{
			SetInfoObjects(
				_NaviMap, layer, objectKeys, add);
		}

		/// <summary>
		/// Looks the layer up in the copied map by key and returns if it is absent. An empty slot
		/// is filled by inserting the layer when both belong to the same project. Each key's label
		/// point is converted from geo to layout coordinates. Points outside the map become (-1,
		/// -1), so the array stays aligned with objectKeys before BlinkAt.
		/// </summary>
		private void filteredDataBrowser1_ShowKeys(Layer layer, int[] objectKeys)
		{
			int layerIndex = _Map.FindFirstLayer(layer.Key);
			if( layerIndex < 0 )
				return;
			SymeLor.GeoMarketing.Api.MapLayer mapLayer = _Map.MapLayers[layerIndex];
			if( mapLayer == null && _Map.Project == layer.Project )
				mapLayer = _Map.InsertSorted(layer);
			if( mapLayer != null )
			{
				bool isInside = false;
				Point[] points = new Point[objectKeys.Length];
				for(int i=0; i<objectKeys.Length; i++)
				{
					points[i] = mapLayer.GetLabelPoint(objectKeys[i]);
					points[i] = mapLayer.Map.GeoToLayout(points[i], out isInside);
					if( !isInside )
					{
						points[i].X = -1;
						points[i].Y = -1;
					}
				}
				_NaviMap.BlinkAt(points, mapLayer.Map.Rectangle);
			}
		}

		/// <summary>
		/// Replaces the layer's selection with exactly the given keys: all objects are deselected,
		/// then each key is selected inside one Begin/EndSelection bracket. The map layer is then
		/// made the work layer. The lookup and insertion rules match filteredDataBrowser1_ShowKeys.
		/// </summary>
		private void filteredDataBrowser1_SelectKeys(Layer layer, int[] objectKeys)
		{
			int layerIndex = _Map.FindFirstLayer(layer.Key);
			if( layerIndex < 0 )
				return;
			SymeLor.GeoMarketing.Api.MapLayer mapLayer = _Map.MapLayers[layerIndex];
			if( mapLayer == null && _Map != null && _Map.Project == layer.Project )
				mapLayer = _Map.InsertSorted(layer);
			if( mapLayer != null )
			{
				layer.BeginSelection();
				layer.SelectAll(false);
				for(int i=0; i<objectKeys.Length; i++)
					layer.SelectObjectByKey(objectKeys[i], true);
				layer.EndSelection();
				mapLayer.IsWorkLayer = true;
			}
		}

		/// <summary>
		/// An empty key array leaves the map extent unchanged; otherwise the copied map is fitted
		/// to those objects.
		/// </summary>
		private void filteredDataBrowser1_FitInKeys(Layer layer, int[] objectKeys)
		{
			if( objectKeys.Length == 0 )
				return;
			_Map.FitInByKeys(layer, objectKeys);
		}

		/// <summary>
		/// Acts only while the navigation map is docked, a work layer is active and that layer is
		/// not already the browser's info layer. The layer's selected keys replace the info
		/// objects, and then the layer's selection is cleared. With no selected keys, the
		/// navigation map is refreshed directly.
		/// </summary>
		void Instance_SelectedMapLayersChanged()
		{
			if(GuiComponentAccessor.Instance.Navigation.ContainsControl(_NaviMap) &&
			   GuiComponentAccessor.Instance.ActivatedWorkLayer != null &&
			   GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer != filteredDataBrowser1.InfoLayer)
			{
				int[] selectedKeys = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.SelectedKeys;
				SetInfoObjects(
					_SenderLayoutControl,
					GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer,
					selectedKeys,
					false);
				GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.SelectAll(false);

				if( selectedKeys.Length == 0 )
					_NaviMap.RefreshMap(GuiComponentAccessor.Instance.ActivatedWorkLayer.Map);
			}
		}

		/// <summary>
		/// Does nothing without a navigation map. The control is released as external active
		/// control, un-maximized, removed from the pane and disposed, together with its selection
		/// pane. The virtual layout is then closed, the result display unregistered and the
		/// edit-select tool restored.
		/// </summary>
		private void RemoveNaviMap()
		{
			if(_NaviMap == null)
				return;
			if(GuiComponentAccessor.Instance.ExternalActiveLayoutControl == _NaviMap)
				GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;
			_NaviMap.ResetMaximizedMap();
			GuiComponentAccessor.Instance.Navigation.Remove(_NaviMap);
			_SelectionPane.Close();
			_NaviMap.Dispose();
			_NaviMap = null;
			if(_LayoutToClose != null)
				_LayoutToClose.Project.CloseVirtualLayout(_LayoutToClose);
			GuiComponentAccessor.Instance.InfoBrowserResultDisplay = null;
			GuiComponentAccessor.Instance.ToolClick("EditSelectClick");
			if(!GuiComponentAccessor.Instance.IsDockableComponentVisible(DockableComponent.BrowserInformation) && _InfoBrowserVisibleAtStart)
			{
				_InfoBrowserVisibleAtStart = false;
				GuiComponentAccessor.Instance.SetDockableComponentVisible(DockableComponent.BrowserInformation, true);
			}
		}

		/// <summary>
		/// Map inside the virtual layout; the show, select and fit handlers work on it, not on the
		/// initial map.
		/// </summary>
		private Map _Map;
		/// <summary>
		/// Returns early if the navigation map is already docked. Without an initial map or layer
		/// it throws, after creating the control. The section size is set first because the map
		/// rectangle is derived from it: it spans the whole first section, with top equal to the
		/// height and bottom at 0.
		/// </summary>
		private void AddNaviMap()
		{
			_FirstTimeFitIn = true;
			if(GuiComponentAccessor.Instance.Navigation.ContainsControl(_NaviMap))
				return;
			this._NaviMap = new LayoutControl();
			this._NaviMap.DoubleClickMaximizeMapAllowed = false;
			this._NaviMap.CheckIsHiddenByMaximizedMdiChild = false;
			Layout layoutToClose;
			Map map = null;
			if( _InitialMap != null )
			{
				layoutToClose = GuiComponentAccessor.Instance.RegioApplication.Project.CreateVirtualLayout();
				layoutToClose.GetSections()[0].Size = new Size(21000, 29700);

				// The initial map element is serialized to memory, and the stream is rewound to
				// position 0 before reading, so the insert gets the whole copy on the new layout's
				// first page.
				using(System.IO.MemoryStream buffer = new System.IO.MemoryStream())
				{
					_InitialMap.Layout.SaveElementsToStream(buffer, new int [] {_InitialMap.Key});
					buffer.Flush();
					buffer.Position = 0;
					LayoutElement [] els = layoutToClose.GetFirstPage().InsertElementsFromStream(buffer);
					map = (Map)els[0];
					map.Rectangle = new SymeLor.GeoMarketing.Shared.RECTANGLE(0, layoutToClose.GetSections()[0].Size.Height, layoutToClose.GetSections()[0].Size.Width, 0);
				}
				_LayoutToClose = layoutToClose;
			}
			else if( _InitialLayer != null )
			{
				layoutToClose = GuiComponentAccessor.Instance.RegioApplication.Project.CreateVirtualLayout();
				layoutToClose.GetSections()[0].Size = new Size(21000, 29700);
				map = (Map)layoutToClose.GetFirstPage().AddMap(
					new RECTANGLE(0, layoutToClose.GetSections()[0].Size.Height, layoutToClose.GetSections()[0].Size.Width, 0),
					new string [] {_InitialLayer.Key});
				_LayoutToClose = layoutToClose;
			}
			else
				throw new NullReferenceException("Either Map or Layer must be set");

			// When no map element was obtained, the element at the initial map's section index,
			// page index and on-page index in the virtual layout is used instead. This relies on
			// _InitialMap being set.
			if(map != null)
			{
				_Map = map;
			}
			else
			{
				Section section = _InitialMap.Page.Section;
				int sectionIndex = _InitialMap.Layout.GetSectionIndex(section);
				int pageIndex = section.GetPageIndex(_InitialMap.Page);
				int initialMapIndex = _InitialMap.IndexOnPage;
				_Map = (Map)layoutToClose.GetSections()[sectionIndex].GetPages()[pageIndex].Element(initialMapIndex);
			}
            // Gives the copied map a transparent pen.
            _Map.Pen = new RgPen(Color.Transparent);

			_NaviMap.SetMaximizedMap( _Map, false );

			// ShowInfoObjects draws highlighted objects through this pane, and RemoveNaviMap
			// closes it.
			_SelectionPane = _Map.CreateMapSelectionPane();

			// Refresh is switched off while the control is added to the navigation pane, so the
			// map is not drawn before it is docked; the pane sizes it in Add, so it is drawn once
			// docked (without that its image stays blank until the first result).
			_NaviMap.RefreshEnabled = false;
			// The pane entry key joins DataManager's Guid with "NaviMap", and the title comes from
			// the string table.
			GuiComponentAccessor.Instance.Navigation.Add(
				this._NaviMap,
                DataManager.Guid.ToString() + ":" + "NaviMap",
				DataManager.StringTable.Get("DataBrowserGetInfosWindowName"),
				1,
				(Image)Resources.LayoutDocumentIcon);
			_NaviMap.RefreshEnabled = true;
			_NaviMap.RefreshLayout();

			// From here on, info-by-click results reach ShowResult, and the information browser
			// dock is hidden while the form is open.
			GuiComponentAccessor.Instance.ExternalActiveLayoutControl = _NaviMap;
			GuiComponentAccessor.Instance.InfoBrowserResultDisplay = this;

			GuiComponentAccessor.Instance.ToolClick("MapInfosByClick");
			if(GuiComponentAccessor.Instance.IsDockableComponentVisible(DockableComponent.BrowserInformation))
			{
				_InfoBrowserVisibleAtStart = true;
				GuiComponentAccessor.Instance.SetDockableComponentVisible(DockableComponent.BrowserInformation, false);
			}
		}

		private MapSelectionPane _SelectionPane;
		/// <summary>
		/// Clears every layer shown before, then sets each layer's keys with a colour chosen by
		/// position: first translucent light green (alpha 100), then red, light blue, and yellow
		/// for the fourth and any later layer (alpha 128). layers and ObjKeys are parallel arrays.
		/// The first call reads layers[0] and ObjKeys[0], so it needs at least one layer. If that
		/// first fit gets no keys, nothing is fitted or refreshed, but the flag is still cleared.
		/// </summary>
		private void ShowInfoObjects(Layer [] layers, int [][] ObjKeys)
		{
			Layer [] prevLayers = _SelectionPane.GetLayers();
			for(int i=0; i<prevLayers.Length; i++)
				if(prevLayers[i] != null)
					_SelectionPane.RemoveLayer(prevLayers[i]);

			for(int i=0; i<layers.Length; i++)
			{
				_SelectionPane.SetSelection(layers[i], ObjKeys[i]);
				if(i == 0)
				{
                    _SelectionPane.SetColor(layers[i], Color.FromArgb(100, Color.LightGreen));
				}
				else if(i == 1)
				{
                    _SelectionPane.SetColor(layers[i], Color.FromArgb(128, Color.Red));
				}
                else if (i == 2)
                {
                    _SelectionPane.SetColor(layers[i], Color.FromArgb(128, Color.LightBlue));
				}
                else
                {
                    _SelectionPane.SetColor(layers[i], Color.FromArgb(128, Color.Yellow));
                }
			}
			if(_FirstTimeFitIn)
			{
				filteredDataBrowser1_FitInKeys(layers[0], ObjKeys[0]);
				_FirstTimeFitIn = false;
			}
			else
				_NaviMap.RefreshLayout();
		}

		private void filteredDataBrowser1_TargetObjectsChanged(Layer[] layers, int [][] objectKeys)
		{
			ShowInfoObjects(layers, objectKeys);
		}

		/// <summary>
		/// Unless CloseWithoutSaveRequest is set or there is no navigation layout, the structures
		/// of layers needing saving are offered in a save dialog. Declining cancels the close and
		/// keeps all subscriptions. Unsubscribing with newly created delegates works because
		/// delegate equality compares target and method.
		/// </summary>
		private void frmDataBrowser_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            if (!this.CloseWithoutSaveRequest && _NaviMap != null && _NaviMap.ApiLayout != null)
            {
                string[] layerKeys = this._NaviMap.ApiLayout.GetLayersToSaveBeforeClose(null);
                Layer [][] layerStructs = new Layer[layerKeys.Length][];
                for (int i = 0; i < layerKeys.Length; i++)
                {
                    Layer layer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[layerKeys[i]];
                    layerStructs[i] = layer.CreateStructure();
                }
                if (!GuiComponentAccessor.Instance.ShowSaveDialogBeforeClose(layerStructs))
                {
                    e.Cancel = true;
                    return;
                }
            }
			GuiComponentAccessor.Instance.Navigation.SavePluginMdiChildSettings(true);
			RemoveNaviMap();
			this.filteredDataBrowser1.SaveSettings();
			this.FormClosing -= new FormClosingEventHandler(frmDataBrowser_FormClosing);
            this.Shown -= new EventHandler(frmDataBrowser_Shown);
            GuiComponentAccessor.Instance.RegioApplication.BeforeCloseProject -= new DefaultCancelHandler(RegioApplication_BeforeCloseProject);
            GuiComponentAccessor.Instance.RegioApplication.BeforeApplicationQuit -= new DefaultCancelHandler(RegioApplication_BeforeApplicationQuit);
			GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= new ProgressHandler(RegioApplication_ProgressStart);
			GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= new ProgressHandler(RegioApplication_ProgressReset);
			GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SettingChangedHandler(RegioApplication_SettingChanged);
			GuiComponentAccessor.Instance.RegioApplication.BeforeSettingChanged -= new SettingChangedHandler(RegioApplication_BeforeSettingChanged);
			GuiComponentAccessor.Instance.SelectedMapLayersChanged -= new GuiComponentAccessor.DefaultHandler(Instance_SelectedMapLayersChanged);
			GuiComponentAccessor.Instance.PluginMdiChildActivated -= new GuiComponentAccessor.PluginMdiChildActivatedHandler(Gui_PluginMdiChildActivated);
			DataManager.GuiController.SetDataBrowserTools(false);
		}

        private Map _InitialMap;
        private Layer _InitialLayer;

        /// <summary>
        /// When true, FormClosing skips the save dialog.
        /// </summary>
        bool _CloseWithoutSaveRequest = false;
        public bool CloseWithoutSaveRequest
        {
            get { return _CloseWithoutSaveRequest; }
            set { _CloseWithoutSaveRequest = value; }
        }

        /// <summary>
        /// Reads and writes the initial map. Setting it before the form is first shown changes the
        /// map that AddNaviMap copies.
        /// </summary>
        public Map Map
        {
            get { return _InitialMap; }
            set { _InitialMap = value; }
        }

        public override System.Guid GetGuid()
        {
            return _Guid;
        }
        public override string GetKey()
        {
            return _MdiChildKey;
        }

        /// <summary>
        /// Always reports that this child has navigation state.
        /// </summary>
        public override bool HasNavigationState()
        {
            return true;
        }

		/// <summary>
		/// Runs the same save dialog as FormClosing and returns its result. It reads
		/// _NaviMap.ApiLayout directly, so the navigation map must exist.
		/// </summary>
		public bool BeforeCloseResources()
		{
            string[] layerKeys = this._NaviMap.ApiLayout.GetLayersToSaveBeforeClose(null);
            Layer [][] layerStructs = new Layer[layerKeys.Length][];
            for (int i = 0; i < layerKeys.Length; i++)
            {
                Layer layer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[layerKeys[i]];
                layerStructs[i] = layer.CreateStructure();
            }
            if (!GuiComponentAccessor.Instance.ShowSaveDialogBeforeClose(layerStructs))
                return false;
            return true;
		}

		public override void CloseAndWaitForRestoreWorkspace()
		{
		}
    }
}
