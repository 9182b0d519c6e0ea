#region using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using System.Windows.Forms;

using Infragistics.Win;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTabs;
using Infragistics.Win.SupportDialogs;

using SymeLor.GeoMarketing.Api;

#endregion

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for IB_LayerSelectionsContainerControl.
	/// </summary>
	internal class IB_LayerSelectionsContainerControl : UserControl
	{
		#region designer generated

		private Infragistics.Win.UltraWinDock.UltraDockManager ultraDockManager1;
		private System.ComponentModel.IContainer components;
		private AutoHideControl _DockableInfoLayersControlAutoHideControl;
		private UnpinnedTabArea _DockableInfoLayersControlUnpinnedTabAreaTop;
		private UnpinnedTabArea _DockableInfoLayersControlUnpinnedTabAreaBottom;
		private UnpinnedTabArea _DockableInfoLayersControlUnpinnedTabAreaLeft;
		private UnpinnedTabArea _DockableInfoLayersControlUnpinnedTabAreaRight;

		#endregion designer generated

		#region fields

		private InfoBrowserControl _InfoBrowserControl;
		private bool _StatisticsVisble;
		private LayerSelectionArrangement _Arrangement = LayerSelectionArrangement.Tabs;
		/// <summary>
		/// This is a flag, not a counter. One EndUpdate ends the update however many BeginUpdate
		/// calls came before it. That is why callers save IsUpdating and call EndUpdate only if
		/// they began the update themselves.
		/// </summary>
		private bool _IsUpdating;

		private Collection<IB_LayerSelectionControl> _VisibleLayerSelectionControls = new Collection<IB_LayerSelectionControl>();
		private Collection<IB_LayerSelectionControl> _AllLayerSelectionControls = new Collection<IB_LayerSelectionControl>();

		private int _NextPaneKey;

		#endregion fields

		#region construction and initializiation

		/// <summary>
		/// Constructor.
		/// </summary>
		public IB_LayerSelectionsContainerControl()
		{
			InitializeComponent();

			this.ultraDockManager1.PaneActivate += new Infragistics.Win.UltraWinDock.ControlPaneEventHandler(this.Handle_ultraDockManager1_PaneActivate);
			// This overrides the Excel tab style set in InitializeComponent.
			this.ultraDockManager1.DefaultGroupSettings.TabStyle = TabStyle.VisualStudio2005;

			// These handlers subscribe to application-wide events.
			GuiManager.RegioApplication.ProjectClosed += new DefaultHandler(Handle_RegioApplication_ProjectClosed);
			GuiManager.RegioApplication.ResourceRenamed += new ResourceRenamedHandler(Handle_RegioApplication_ResourceRenamed);
		}

		/// <summary>
		/// Initializes the layer selection container control.
		/// </summary>
		/// <param name="ic">InfoBrowserControl, which contains this layer selection container control</param>
		public void Initialize(InfoBrowserControl ic)
		{
			_InfoBrowserControl = ic;
		}

		#endregion construction and initiallization

		#region public methods

		#region updating

		/// <summary>
		/// Disables updating of layer selections.
		/// </summary>
		public void BeginUpdate()
		{
			// A second BeginUpdate while updating does nothing.
			if (!_IsUpdating)  
			{
				this.ultraDockManager1.BeginUpdate();
				this.ultraDockManager1.SuspendLayout();

				_IsUpdating = true;
			}
		}

		/// <summary>
		/// Enables updating of layer selections an update if something was changed while updating disabled.
		/// </summary>
		public void EndUpdate()
		{
			if (_IsUpdating)  
			{
				// Arrange runs while layout is still suspended, so the new pane style and width
				// are laid out once on resume.
				Arrange();

				this.ultraDockManager1.ResumeLayout();
				this.ultraDockManager1.EndUpdate();

				// Controls are shown only after the dock manager has resumed, so no pane is drawn
				// with a half-built layout.
				for (int i = 0; i < _VisibleLayerSelectionControls.Count ; i++)
				{
					_VisibleLayerSelectionControls[i].SetVisible(true);
				}

				_IsUpdating = false;
			}
		}

		/// <summary>
		/// Gets IsUpdating.
		/// </summary>
		public bool IsUpdating
		{
			get
			{
				return _IsUpdating;
			}
		}

		#endregion updating

		#region handling of layer selections

		/// <summary>
		/// Adds a layer selection to the container control.
		/// </summary>
		/// <param name="ls">Added layer selection</param>
		public void AddSelection(IB_LayerSelection ls)
		{
			// If the info layer is already visible, do not add it again.

			IB_LayerSelectionControl ilc = null;

			if (GetLayerSelectionControl(ls, true) != null)
			{
				return;
			}

			// The caller's update state is saved so a nested call does not end the caller's
			// update.
			bool isUpdating = IsUpdating;

			if (!isUpdating)  BeginUpdate();

			// A hidden control from the full list is reused and keeps its objects. Only a
			// selection that was never shown gets a new control.
			ilc = GetLayerSelectionControl(ls, false);

			// create control for this layer selection, if it is not found

			if (ilc == null)
			{
				ilc = new IB_LayerSelectionControl(_InfoBrowserControl);

				// New controls stay hidden until EndUpdate shows all visible controls after the
				// dock manager resumes.
				ilc.SetVisible(false);

				((Control) ilc).Location = new System.Drawing.Point(128, 104);
				((Control) ilc).Size = new System.Drawing.Size(360, 320);
				((Control) ilc).TabIndex = 0;

				// Loading the resource here is balanced by CloseResource when the inactive
				// selection is removed with a reset.
				if (ls.SelectionType == LayerSelectionType.Inactive)
				{
					GuiManager.RegioApplication.Project.LoadResource(ls.Layer);
				}

				ilc.Initialize(ls, GetInitialVisibleColumns(ls));

				ilc.SelectionChanged += new IB_LayerSelectionControl.SelectionChangedEventHandler(this.Handle_ilc_SelectionChanged);

				ilc.StatisticsVisible = _StatisticsVisble;

				_AllLayerSelectionControls.Add(ilc);
			}
			else
			{
				// A reused control re-reads the layer's table structure and the currently checked
				// columns, since both may have changed while it was hidden.
				ilc.UpdateTableStructure();
				ilc.UpdateVisibleColumns(_InfoBrowserControl.GetCheckedColumns(ls));
			}
			_VisibleLayerSelectionControls.Add(ilc);

			GetDockAreaPane().Panes.Add(createDockableControlPane(ilc));

			if (!isUpdating) EndUpdate();
		}

		/// <summary>
		/// Removes a layer selection from the container control.
		/// </summary>
		/// <param name="ls">Removed layer selection</param>
		/// <param name="resetInactiveSelection">If true a competly removed inactive layer selection is reset</param>
		public void RemoveSelection(IB_LayerSelection ls, bool resetInactiveSelection)
		{
			bool isUpdating = IsUpdating;

			if (!isUpdating)  BeginUpdate();

			IB_LayerSelectionControl lsc = GetLayerSelectionControl(ls, true);
			
			if (lsc != null)
			{
				lsc.SetVisible(false);

				ultraDockManager1.ControlPanes.Remove(lsc);

				_VisibleLayerSelectionControls.Remove(lsc);

				// Only inactive selections removed with a reset are dropped from the full list and
				// have their resource closed. Active controls stay in the full list, hidden, so
				// re-adding them reuses them.
				if (ls.SelectionType == LayerSelectionType.Inactive & resetInactiveSelection)
				{
					lsc.Reset();
					_AllLayerSelectionControls.Remove(lsc);

					if (GuiManager.RegioApplication.Project != null)
					{
						GuiManager.RegioApplication.Project.CloseResource(ls.Layer);
					}
				}
			}

			if (!isUpdating) EndUpdate();
		}

		/// <summary>
		/// Removes all visible layer selections with a specified selection type from the container control.
		/// </summary>
		/// <param name="lst">Layer selection type</param>
		public void RemoveAllVisibleSelections(LayerSelectionType lst)
		{
			bool isUpdating = IsUpdating;

			if (!isUpdating)  BeginUpdate();

			for (int i=0; i<_VisibleLayerSelectionControls.Count; i++)
			{
				if (_VisibleLayerSelectionControls[i].LayerSelection.SelectionType == lst)
				{
					// RemoveSelection removes the control from the visible list and shifts the
					// later items down, so i-- re-checks the same index.
					RemoveSelection(_VisibleLayerSelectionControls[i].LayerSelection, true);
					i--;
				}
			}

			if (!isUpdating) EndUpdate();
		}

		/// <summary>
		/// Removes all visible layer selections from the container control.
		/// </summary>
		public void RemoveAllVisibleSelections()
		{
			bool isUpdating = IsUpdating;

			if (!isUpdating)  BeginUpdate();

			// Each call removes one control from the visible list, so the count strictly falls and
			// the loop ends.
			while(this._VisibleLayerSelectionControls.Count > 0)
			{
				RemoveSelection(this._VisibleLayerSelectionControls[0].LayerSelection, true);			
			}

			if (!isUpdating) EndUpdate();
		}

		/// <summary>
		/// Gets an active layer selection for a layer. If this selection does not exist, it will be created.
		/// </summary>
		/// <param name="layer">Layer</param>
		/// <returns>Active layer selection</returns>
		public IB_LayerSelection GetOrCreateActiveLayerSelection(Layer layer)
		{
			IB_LayerSelection ls = FindSelection(layer, LayerSelectionType.Active, false);
			if (ls == null)
			{
				// The new selection is not added to the container; the caller has to add it.
				ls = new IB_LayerSelection(layer, LayerSelectionType.Active, "");
			}
			return ls;
		}

		/// <summary>
		/// Creats an inactive layer selection based on a specified layer selection. 
		/// </summary>
		/// <param name="lsDefault">Reference layer selection (must be an active layer selection)</param>
		/// <returns>The created inactive layer selection or null if the reference selection is not an active layer selection or does not exist</returns>
		public IB_LayerSelection CreateInactiveLayerSelection(IB_LayerSelection lsDefault)
		{
			if (lsDefault.SelectionType != LayerSelectionType.Active)
			{
				return null;
			}

			IB_LayerSelectionControl ilc = GetLayerSelectionControl(lsDefault, false);

			if (ilc == null)
			{
				return null;
			}

			IB_LayerSelection ls = new IB_LayerSelection(lsDefault.Layer, LayerSelectionType.Inactive, CreateNameForInactiveSelektion(lsDefault.Layer));

			// Objects are copied while updating, so the new pane first appears with its objects
			// already set.
			BeginUpdate();

			AddSelection(ls);

			// AddSelection has just put the control into the full list, so this lookup finds it.
			IB_LayerSelectionControl ilc2 = GetLayerSelectionControl(ls, false);
			ilc2.SetObjects(ilc.ObjectKeys);
			SelectionNameChanged(ls);
			
			EndUpdate();

			return ls;
		}

		/// <summary>
		/// Adds a set of objects to a visible layer selection.
		/// </summary>
		/// <param name="ls">LayerSelection to be extended</param>
		/// <param name="objectkeys">Array of object keys, which will be associated with the layer selection</param>
		public void AddObjects(IB_LayerSelection ls, int[] objectkeys)
		{
			IB_LayerSelectionControl lsc = GetLayerSelectionControl(ls, true);

			if (lsc != null)
			{
				lsc.AddObjects(objectkeys);

				// The indexer returns null when the control has no pane.
				if (ultraDockManager1.ControlPanes[lsc] != null)
				{
					// Tab text is the name, three spaces, then the count. For example, layer
					// "Streets" with 12 objects shows "Streets   (12 " plus the localized Objects
					// text and ")".
					ultraDockManager1.ControlPanes[lsc].Text = lsc.Layer.Name + "   (" + lsc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";
				}
			}
		}

		/// <summary>
		/// Sets a set of object to a visible layer selection.
		/// </summary>
		/// <param name="ls">LayerSelection to be set</param>
		/// <param name="objectkeys">Array of object keys, which will be associated with the layer selection</param>
		public void SetObjects(IB_LayerSelection ls, int[] objectkeys)
		{
			IB_LayerSelectionControl lsc = GetLayerSelectionControl(ls, true);

			if (lsc != null)
			{
				lsc.SetObjects(objectkeys);

				if (ultraDockManager1.ControlPanes[lsc] != null)
				{
					ultraDockManager1.ControlPanes[lsc].Text = lsc.Layer.Name + "   (" + lsc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";
				}
			}
		}

		#endregion handling of layer selections

		#region visualization

		/// <summary>
		/// Gets or sets the arrangement of visible layer selections.
		/// </summary>
		public LayerSelectionArrangement Arrangement
		{
			get
			{
				return _Arrangement;
			}

			set
			{
				_Arrangement = value;

				Arrange();
			}
		}

		/// <summary>
		/// Arranges all visible layer selections within the container control.
		/// </summary>
		public void Arrange()
		{
			DockAreaPane dap = GetDockAreaPane();

			switch (_Arrangement)
			{
				case LayerSelectionArrangement.Horizontal: dap.ChildPaneStyle = ChildPaneStyle.HorizontalSplit; break;
				case LayerSelectionArrangement.Vertical: dap.ChildPaneStyle = ChildPaneStyle.VerticalSplit; break;
				case LayerSelectionArrangement.Tabs: dap.ChildPaneStyle = ChildPaneStyle.TabGroup; break;
			}

			// The dock area is given the container's width; its height is kept.
			dap.Size = new System.Drawing.Size(this.Width, dap.Size.Height);
		}

		/// <summary>
		/// The container may get its width after the selections were arranged (the info browser's
		/// pane is laid out when it first shows), so its dock area follows the width.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if (ultraDockManager1 != null && ultraDockManager1.DockAreas.Count > 0) Arrange();
		}

		#endregion visualization

		/// <summary>
		/// Shows objects in the info browser.
		/// </summary>
		/// <param name="ObjectKeys">Object keys to show or add to browser</param>
		/// <param name="AddToBrowser">Indicates whether objects should be added to browser or if they should replace to objects of the browser</param>
		public void ShowInBrowser(int[][] ObjectKeys, bool AddToBrowser)
		{
			Map map = GuiComponentAccessor.Instance.ActivatedMap;

			if (map == null)
			{
				return;
			}

			_InfoBrowserControl.Cursor = Cursors.WaitCursor;
			this.SuspendLayout();

			Collection<IB_LayerSelection> layerSelections = new Collection<IB_LayerSelection>();
			Collection<IB_LayerSelection> layerSelections2 = new Collection<IB_LayerSelection>();

			// ObjectKeys is parallel to map.MapLayers, so ObjectKeys[i] holds the keys for
			// MapLayers[i]. ObjectKeys must therefore have no more entries than the map has
			// layers.
			for (int i=0; i<ObjectKeys.Length; i++)
			{
				IB_LayerSelection ls = FindSelection(map.MapLayers[i].Layer, LayerSelectionType.Active, true);

				if (ls != null)
				{
					// if selection with same layer was already processed just pass list of object id's
					bool alreadyProcessed = false;
					// A layer can appear more than once among the map layers. Only the first entry
					// that delivered keys is applied. Empty entries are not recorded in
					// layerSelections2, so they do not block a later entry for the same layer.
					foreach (IB_LayerSelection ls2 in layerSelections2)
					{
						if (ls2.Equals((Object) ls))
						{
							alreadyProcessed = true;
							break;
						}
					}

					// selection is being processed ...
					if (!alreadyProcessed)
					{
						// will be activated after operation !
						layerSelections.Add(ls);

						// if ObjectKeys are empty -> show hint !
						if (ObjectKeys[i] == null || ObjectKeys[i].Length == 0 || (ObjectKeys[i].Length == 1 && ObjectKeys[i][0] == -1))
						{
							if (!AddToBrowser)
							{
								this.SetObjects(ls, new int[0]);
							}
						}
						else
						{
							// only do something if we have new key values
							if (ObjectKeys[i].Length > 0)
							{
								if (AddToBrowser)
								{
									this.AddObjects(ls, ObjectKeys[i]);
								}
								else
								{
									this.SetObjects(ls, ObjectKeys[i]);
								}
							}
							layerSelections2.Add(ls);
						}
					}
				}
			}

			// activate only one selection !
			this.ActivateOneOf(layerSelections);

			this.ResumeLayout();
			_InfoBrowserControl.Cursor = Cursors.Default;

			GuiComponentAccessor.Instance.SetDockableComponentVisible(DockableComponent.InfoLayers, true);
		}

		/// <summary>
		/// Shows objects in the info browser.
		/// </summary>
		/// <param name="layer">Layer of the objects</param>
		/// <param name="objectKeys">Object keys to show or add to browser</param>
		/// <param name="AddToBrowser">Indicates whether objects should be added to browser or if they should replace to objects of the browser</param>
		public void ShowInBrowser(Layer layer, int[] objectKeys, bool AddToBrowser)
		{
			// If the layer has no visible active selection, ls is null. The Add and Set calls
			// below then find no control and do nothing.
			IB_LayerSelection ls = FindSelection(layer, LayerSelectionType.Active, true);

			_InfoBrowserControl.Cursor = Cursors.WaitCursor;
			BeginUpdate();

			if (AddToBrowser)
			{
				AddObjects(ls, objectKeys);
			}
			else
			{
				SetObjects(ls, objectKeys);
			}

			EndUpdate();
			_InfoBrowserControl.Cursor = Cursors.Default;

			GuiComponentAccessor.Instance.SetDockableComponentVisible(DockableComponent.InfoLayers, true);
		}

		/// <summary>
		/// Prints the content of an activated layer selection.
		/// </summary>
		public void Print()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();
			
			if (lsc != null)
			{
				lsc.Print();
			}
		}

		/// <summary>
		/// Copies the content of an activated layer selection.
		/// </summary>
		public void Copy()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();
			
			if (lsc != null)
			{
				lsc.Copy();
			}
		}

		/// <summary>
		/// Paste the content of an activated layer selection.
		/// </summary>
		public void Paste()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();
			
			if (lsc != null)
			{
				lsc.Paste();
			}
		}

		/// <summary>
		/// Fills up the content of an activated layer selection.
		/// </summary>
		public void FillUp()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				lsc.FillUp();
			}
		}

		/// <summary>
		/// Removes the selected objects of an activated layer selection.
		/// </summary>
		public void RemoveSelectedObjects()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();
			if (lsc != null)
			{
				// Copy runs before removal, so it sees the objects as they were before they were
				// removed.
				lsc.Copy();

				lsc.RemoveSelectedObjects();

				DockableControlPane dcp = getDockableControlPane(lsc);
				if (dcp != null)
				{
					// a stored selection's tab shows its own name (createDockableControlPane)
					dcp.Text = (lsc.LayerSelection.SelectionType == LayerSelectionType.Active ? ((ProjectResource)lsc.Layer).Name : lsc.LayerSelection.Name) + "   (" + lsc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";
				}
			}
		}

		/// <summary>
		/// Sorts an activated layer selection ascending.
		/// </summary>
		public void SortAscending()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				frmGetColumn selectColumn = new frmGetColumn(lsc.Layer);

				if (selectColumn.ShowDialog(this) == DialogResult.OK)
				{
					lsc.Sort(selectColumn.SelectedColumnIndex, true);
				}
			}
		}

		/// <summary>
		/// Sorts an activated layer selection descending.
		/// </summary>
		public void SortDescending()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				frmGetColumn selectColumn = new frmGetColumn(lsc.Layer);

				if (selectColumn.ShowDialog(this) == DialogResult.OK)
				{
					lsc.Sort(selectColumn.SelectedColumnIndex, false);
				}
			}
		}

		/// <summary>
		/// Fit in map the active sekection
		/// </summary>
		public void FitInMap()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				MapLayer mlayer = GetCorrespondingMapLayer(lsc);
				if (mlayer != null)
				{
					int[] selected_keys = lsc.SelectedObjectKeys;

					Map map = mlayer.Map;
					map.FitInByKeys(mlayer.Position, selected_keys);
				}
			}
		}

		/// <summary>
		/// Selects the active lalyer selection in the map.
		/// </summary>
		public void SelectInMap()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				MapLayer mlayer = GetCorrespondingMapLayer(lsc);

				if (mlayer != null)
				{
					MapLayer wlayer = GuiComponentAccessor.Instance.ActivatedWorkLayer;
					if (wlayer != null)
					{
						// The work layer is switched only when it is a different layer, compared
						// by resource key.
						if (((ProjectResource)wlayer.Layer).Key != ((ProjectResource)mlayer.Layer).Key)
						{
							GuiComponentAccessor.Instance.ActivatedWorkLayer = mlayer;
						}
					}

					else
					{
						GuiComponentAccessor.Instance.ActivatedWorkLayer = mlayer;
					}

					mlayer.BeginSelection();
					// The map selection is cleared first, so afterwards it holds exactly the
					// list's selected objects. Begin and EndSelection bracket the whole change.
					mlayer.Layer.SelectAll(false);

					int[] selected_keys = lsc.SelectedObjectKeys;
					for (int i=0; i<selected_keys.Length; i++)
					{
						mlayer.Layer.SelectObjectByKey(selected_keys[i], true);
					}

					mlayer.EndSelection();
				}
			}
		}

		/// <summary>
		/// Shows the selected objects of the active selction in the map.
		/// </summary>
		public void ShowInMap()
		{
			IB_LayerSelectionControl lsc = GetActivatedLayerSelectionControl();

			if (lsc != null)
			{
				RegioControls.LayoutControl lc = (RegioControls.LayoutControl) GuiComponentAccessor.Instance.ActivatedLayoutControl;

				MapLayer map_layer = GetCorrespondingMapLayer(lsc);

				bool inside;

				if (map_layer != null)
				{
					inside = false;
					int[] selected_keys = lsc.SelectedObjectKeys;
					Point[] points = new Point[selected_keys.Length];
					for (int i=0; i<selected_keys.Length; i++)
					{
						points[i] = map_layer.GetLabelPoint(selected_keys[i]);
						points[i] = map_layer.Map.GeoToLayout(points[i], out inside);
						// Points outside the map are marked (-1, -1) rather than dropped, so
						// points stays index-aligned with selected_keys.
						if (!inside)
						{
							points[i].X = -1;
							points[i].Y = -1;
						}
					}

					lc.BlinkAt(points, map_layer.Map.Rectangle);
				}
			}
		}

		/// <summary>
		/// Toggles between statistics visible and invisible.
		/// </summary>
		public void ToggleStatistics()
		{
			_StatisticsVisble = !_StatisticsVisble;

			foreach (IB_LayerSelectionControl ilc in _AllLayerSelectionControls)
			{
				ilc.StatisticsVisible = _StatisticsVisble;
				// Setting the control's own keys again rebuilds its rows with or without
				// statistics. Hidden controls are included, so they match when shown again.
				ilc.SetObjects(ilc.ObjectKeys);	// refresh
			}
		}

		/// <summary>
		/// Gets the view style of an layer selection.
		/// </summary>
		/// <param name="ls">Layer selection</param>
		/// <returns>View style</returns>
		public LayerSelectionViewStyle GetViewStyle(IB_LayerSelection ls)
		{
			IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);
			if (ilc == null)
			{
				return LayerSelectionViewStyle.Unknown;
			}

			return ilc.ViewStyle;
		}

		/// <summary>
		/// Sets the view style of an layer selection.
		/// </summary>
		/// <param name="ls">Layer selection</param>
		/// <param name="vs">View style</param>
		public void SetViewStyle(IB_LayerSelection ls, LayerSelectionViewStyle vs)
		{
			IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);
			if (ilc != null)
			{
				ilc.ViewStyle = vs;
			}
		}

		/// <summary>
		/// Gets or sets the activated layer selection.
		/// </summary>
		public IB_LayerSelection ActivatedSelection
		{
			get
			{
				if (ultraDockManager1.ActivePane == null)
				{
					return null;
				}

				// Any active pane is assumed to hold an IB_LayerSelectionControl.
				return GetActivatedLayerSelectionControl().LayerSelection;
			}

			set
			{
				if (value == null)
				{
					return;
				}
			
				IB_LayerSelectionControl ilc = GetLayerSelectionControl(value, true);
				if (ilc != null)
				{
					ultraDockManager1.ControlPanes[ilc].Activate();
				}
			}
		}

		#region saving & loading
		/// <summary>
		/// Loads a selection from the file syste and adds it to the container control.
		/// </summary>
		/// <param name="fileName">File name</param>
		public IB_LayerSelection LoadSelection(string fileName)
		{
			// The file layout is the layer's LayerKey metadata, the layer name, the selection
			// name, an object count, then that many ints, each as its own record. This must match
			// the write order in SaveSelection.
			FileStream fstream = null;
			try
			{
				fstream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read);
			}
			catch
			{
				GuiMessages.ShowError(InfoBrowserControl.GetString("Msg_CannotOpenFile", fileName));
				return null;
			}

			string resourceKey;
			string resoureceName;
			string selectionName;
			int[] objectIds = null;
			
			try
			{
				BinaryFormatter bFormatter = new BinaryFormatter();
				// This binder throws on every type lookup, so only strings and primitive records
				// can be read back. A file holding any other object fails and ends in the read
				// error below.
				bFormatter.Binder = new PrimitivesOnlyBinder();

				resourceKey = (string) bFormatter.Deserialize(fstream);

				resoureceName = (string) bFormatter.Deserialize(fstream);

				selectionName = (string) bFormatter.Deserialize(fstream);

				// A negative count makes the array allocation throw, which ends in the read error
				// message.
				int cnt = (int) bFormatter.Deserialize(fstream);
	
				objectIds = new int[cnt];

				for (int i=0; i<cnt; i++)
				{
					objectIds[i] = (int) bFormatter.Deserialize(fstream);
				}
			}

			catch
			{
				GuiMessages.ShowError(InfoBrowserControl.GetString("Msg_ErrorReadingFromFile", fileName));
				return null;
			}

			finally
			{
				// This runs on every path, including the return in the catch. fstream is never
				// null here because a failed open already returned.
				fstream.Close();
				fstream.Dispose();
			}

			Layer layerByResourceName = null;
			Layer layerByResourceKey = null;
			Layer layer = null;

			// first search layer by resourceKey

			for (int i=0; i<GuiManager.RegioApplication.Project.Layers.Count; i++)
			{
				// The loop does not stop at a match, so the last layer matching the key and the
				// last layer matching the name are the ones kept.
				IDictionary<string, string> md = GuiManager.RegioApplication.Project.Layers[i].Metadata;
				if (md.ContainsKey("LayerKey"))
				{
					if (resourceKey == md["LayerKey"])
					{
						layerByResourceKey =  GuiManager.RegioApplication.Project.Layers[i];
					}
				}

				// search layer by name
				if (resoureceName == GuiManager.RegioApplication.Project.Layers[i].Name)
				{
					layerByResourceName = GuiManager.RegioApplication.Project.Layers[i];
				}
			}

			// if they both exist, give priority to the name (remanining from old versions)
			if (layerByResourceName != null)
			{
				layer = layerByResourceName;
			}
			else if (layerByResourceKey != null)
			{
				layer = layerByResourceKey;
			}

			// now check if we exitsts what we have been looking for
			if (layer == null)
			{
				GuiMessages.ShowError(InfoBrowserControl.GetString("Msg_LayerNotFoundInProject", resoureceName));
				return null;
			}

			IB_LayerSelection ls = new IB_LayerSelection(layer, LayerSelectionType.Inactive, CreateNameForInactiveSelektion(layer));
			// The saved name replaces the generated unique name, so a loaded selection can share
			// its name with an existing one.
			ls.Name = selectionName;

			BeginUpdate();
			AddSelection(ls);

			IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);
			ilc.SetObjects(objectIds);
			SelectionNameChanged(ls);
			
			EndUpdate();

			return ls;
		}

		/// <summary>
		/// Saves a selection form the container control pointed by a layer selection to a file on the file system.
		/// </summary>
		/// <param name="ls">Layer selection</param>
		/// <param name="fileName">File name</param>
		public void SaveSelection(IB_LayerSelection ls, string fileName)
		{
			IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);

			if (ilc == null)
			{
				return;
			}

			FileStream fstream = null;
			try
			{
				// File.Create overwrites an existing file.
				fstream = System.IO.File.Create(fileName, 1024, FileOptions.None);
			}
			catch
			{
				GuiMessages.ShowError(InfoBrowserControl.GetString("Msg_CannotCreateOrOpenFile", fileName));
				return;
			}

			try
			{
				BinaryFormatter bFormatter = new BinaryFormatter();

				Layer layer = ilc.LayerSelection.Layer;

				string layerKey = "";
				IDictionary<string, string> md = layer.Metadata;
				if (md.ContainsKey("LayerKey"))
				{
					layerKey = (string) md["LayerKey"];
				}
				bFormatter.Serialize(fstream, layerKey);

				bFormatter.Serialize(fstream, layer.Name);

				// Active selections are saved under their default name, inactive ones under their
				// own name.
				string selectionName = (ls.SelectionType == LayerSelectionType.Inactive) ? ls.Name : ls.CreateDefaultName();

				bFormatter.Serialize(fstream, selectionName);

				int idColumnIndex = layer.IdColumnIndex;

				int[] objectIds = ilc.ObjectKeys;

				// The count is written before the ids because the loader sizes its array from it.
				bFormatter.Serialize(fstream, objectIds.Length);

				for (int i=0; i<objectIds.Length; i++)
				{
					bFormatter.Serialize(fstream, objectIds[i]);
				}
			}

			catch
			{
				GuiMessages.ShowError(InfoBrowserControl.GetString("Msg_ErrorWritingToFile", fileName));
				return;
			}

			finally
			{
				fstream.Close();
				fstream.Dispose();
			}
		}

		/// <summary>
		/// Saves all stored layer selection of the container control to the current project.
		/// </summary>
		public void SaveStoredSelectionsToProject()
		{
			MemoryStream mStream = new MemoryStream();

			try
			{
				BinaryFormatter bFormatter = new BinaryFormatter();

				// The count must precede the records, so inactive selections are counted in a
				// separate first pass. Layout: count, then for each selection the layer key, the
				// name, the object count and that many ids.
				int cnt = 0;
				foreach (IB_LayerSelectionControl lsc in this._AllLayerSelectionControls)
				{
					if (lsc.LayerSelection.SelectionType == LayerSelectionType.Inactive)
					{
						cnt++;
					}
				}
				bFormatter.Serialize(mStream, cnt);

				foreach (IB_LayerSelectionControl lsc in this._AllLayerSelectionControls)
				{
					if (lsc.LayerSelection.SelectionType == LayerSelectionType.Inactive)
					{
						Layer layer = lsc.LayerSelection.Layer;
						bFormatter.Serialize(mStream, layer.Key);

						bFormatter.Serialize(mStream, lsc.LayerSelection.Name);

						int[] objectIds = lsc.ObjectKeys;

						bFormatter.Serialize(mStream, objectIds.Length);

						for (int i=0; i<objectIds.Length; i++)
						{
							bFormatter.Serialize(mStream, objectIds[i]);
						}
					}
				}

				// Every existing resource with this name is deleted, so exactly one remains after
				// the add. The i-- keeps the index on the item that slid into the deleted slot.
				for (int i=0; i<GuiManager.RegioApplication.Project.EmbeddedResources.Count; i++)
				{
					EmbeddedResource em = GuiManager.RegioApplication.Project.EmbeddedResources[i];
					if (em.Name == "StoredLayerSelections")
					{
						GuiManager.RegioApplication.Project.DeleteEmbeddedResource(em);
						i--;
					}
				}

				// GetBuffer hands over the stream's whole internal array, which can be longer than
				// the bytes written. The loader reads only the counted records, so trailing bytes
				// are never read.
				GuiManager.RegioApplication.Project.AddEmbeddedResource("StoredLayerSelections", mStream.GetBuffer());
			}

			catch(Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				return;
			}
			finally
			{
				mStream.Close();
				mStream.Dispose();
			}
		}

		/// <summary>
		/// Loads all stored layer selections from the current project and adds them to the container control.
		/// </summary>
		/// <returns>Loaded layer selections</returns>
		public Collection<IB_LayerSelection> LoadStoredSelectionsFromProject()
		{
			Collection<IB_LayerSelection> newlayerSelections = new Collection<IB_LayerSelection>();

			EmbeddedResource emb = null;
			if (GuiManager.RegioApplication.Project != null)
			{
				foreach (EmbeddedResource em in GuiManager.RegioApplication.Project.EmbeddedResources)
				{
					if (em.Name == "StoredLayerSelections")
					{
						emb = em;
						break;
					}
				}
			}

			if (emb == null)
			{
				return newlayerSelections;
			}

			Stream sr = emb.ResourceStream;
			try
			{
				BinaryFormatter bFormatter = new BinaryFormatter();
				bFormatter.Binder = new PrimitivesOnlyBinder();

				int lscnt = (int) bFormatter.Deserialize(sr);

				for (int i=0; i<lscnt; i++)
				{
					string layerKey = (string) bFormatter.Deserialize(sr);

					string layerSelectionName = (string) bFormatter.Deserialize(sr);

					int objcnt = (int) bFormatter.Deserialize(sr);
				
					int[] objectIds = new int[objcnt];

					for (int j=0; j<objcnt; j++)
					{
						objectIds[j] = (int) bFormatter.Deserialize(sr);
					}

					// add layer selection only if the layer exists
					if (GuiManager.RegioApplication.Project.Layers.Exist(layerKey))
					{
						Layer layer = GuiManager.RegioApplication.Project.Layers[layerKey];

						IB_LayerSelection ls = new IB_LayerSelection(layer, LayerSelectionType.Inactive, CreateNameForInactiveSelektion(layer));
						ls.Name = layerSelectionName;

						BeginUpdate();
						AddSelection(ls);

						IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);
						ilc.SetObjects(objectIds);
						SelectionNameChanged(ls);
						
						EndUpdate();

						newlayerSelections.Add(ls);
					}
				}
			}

			catch(Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
				// On failure null is returned, not an empty collection. Selections added before
				// the failure remain in the container.
				return null;
			}

			return newlayerSelections;
		}

		/// <summary>
		/// Restricts deserialization to primitive values and strings.
		/// </summary>
		private sealed class PrimitivesOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type != null && (type.IsPrimitive || type == typeof(string)))
					return type;
				throw new SerializationException(typeName);
			}
		}
		#endregion saving & loading

		/// <summary>
		/// Checks whether any of the objects of a specified layer selection is selected.
		/// </summary>
		/// <param name="ls">Layer selection</param>
		/// <returns>True if any is selected</returns>
		public bool IsAnySelected(IB_LayerSelection ls)
		{
			IB_LayerSelectionControl lsc = GetLayerSelectionControl(ls, true);

			if (lsc == null)
			{
				return false;
			}

			return lsc.IsAnySelected;
		}

		/// <summary>
		/// Gets the count of the visible selections.
		/// </summary>
		public int VisibleSelectionCount
		{
			get
			{
				return _VisibleLayerSelectionControls.Count;
			}
		}

		#endregion public methods

		#region private methods

		/// <summary>
		/// Activates on of the layer selctions.
		/// </summary>
		/// <param name="layerSelections">Collection of layer selections</param>
		private void ActivateOneOf(Collection<IB_LayerSelection> layerSelections)
		{
			// The current activation is kept if it is among the shown selections. Otherwise the
			// first one is activated and the info browser is told.
			IB_LayerSelection act = _InfoBrowserControl.GetActivatedSelection(this);

			if (act != null && layerSelections.Contains(act))
			{
				this.ActivatedSelection = act;
			}

			// ... otherwise use first from the list !

			else if (layerSelections.Count > 0)
			{
				ActivatedSelection = layerSelections[0];
				_InfoBrowserControl.ActivateSelection(this, layerSelections[0]);
			}
		}

		/// <summary>
		/// Gets the corresponding MapLayer for a layer selection.
		/// </summary>
		/// <param name="lsc">Layer selection control</param>
		/// <returns>Cooesponding layer</returns>
		private MapLayer GetCorrespondingMapLayer(IB_LayerSelectionControl lsc)
		{
			Map map = GuiComponentAccessor.Instance.ActivatedMap;

			if (map != null)
			{
				for (int i=0; i<map.MapLayers.Count; i++)
				{
					if (((ProjectResource)map.MapLayers[i].Layer).Key == ((ProjectResource)lsc.Layer).Key)
					{
						return map.MapLayers[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the layer selection control for a specified layer selection.
		/// </summary>
		/// <param name="ls">Layer selection</param>
		/// <param name="onlyVisible">Look only in visible layer selections</param>
		/// <returns>Layer selection control</returns>
		private IB_LayerSelectionControl GetLayerSelectionControl(IB_LayerSelection ls, bool onlyVisible)
		{
			if (onlyVisible)
			{
				for (int i=0; i<_VisibleLayerSelectionControls.Count; i++)
				{
					if (_VisibleLayerSelectionControls[i].LayerSelection.Equals(ls))
					{
						return _VisibleLayerSelectionControls[i];
					}
				}
			}
			else
			{
				for (int i=0; i<_AllLayerSelectionControls.Count; i++)
				{
					if (_AllLayerSelectionControls[i].LayerSelection.Equals(ls))
					{
						return _AllLayerSelectionControls[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds a specifiend layer selection.
		/// </summary>
		/// <param name="layer">Layer</param>
		/// <param name="lst">Layer selection type</param>
		/// <param name="onlyVisible">Look only in visble layer selections</param>
		/// <returns>Layer selection</returns>
		private IB_LayerSelection FindSelection(Layer layer, LayerSelectionType lst, bool onlyVisible)
		{
			if (onlyVisible)
			{
				for (int i=0; i<_VisibleLayerSelectionControls.Count; i++)
				{
					// Layers are matched by resource key, not by reference.
					if (((ProjectResource)_VisibleLayerSelectionControls[i].LayerSelection.Layer).Key == ((ProjectResource)layer).Key && 
						 _VisibleLayerSelectionControls[i].LayerSelection.SelectionType == lst)
					{
						return _VisibleLayerSelectionControls[i].LayerSelection;
					}
				}
			}
			else
			{
				for (int i=0; i<_AllLayerSelectionControls.Count; i++)
				{
					if (((ProjectResource)_AllLayerSelectionControls[i].LayerSelection.Layer).Key == ((ProjectResource)layer).Key && 
						_AllLayerSelectionControls[i].LayerSelection.SelectionType == lst)
					{
						return _AllLayerSelectionControls[i].LayerSelection;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the activated layer selection control.
		/// </summary>
		/// <returns>Acrivated layer selection</returns>
		private IB_LayerSelectionControl GetActivatedLayerSelectionControl()
		{
			// When the dock manager has no active pane, the info browser's record of the activated
			// selection is used, looked up among visible controls only.
			if (ultraDockManager1.ActivePane == null)
			{
				IB_LayerSelection ls = _InfoBrowserControl.GetActivatedSelection(this);
				return GetLayerSelectionControl(ls, true);
			}
			else
			{
				return (IB_LayerSelectionControl) ultraDockManager1.ActivePane.Control;
			}
		}

		#region docking ui

		private DockableControlPane createDockableControlPane(IB_LayerSelectionControl lsc)
		{
			string cnt = "   (" + lsc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";

			string tabText = lsc.LayerSelection.SelectionType == LayerSelectionType.Active ? ((ProjectResource)lsc.Layer).Name + cnt : lsc.LayerSelection.Name + cnt;

			// Keys come from a counter that is never reset, so a pane key is never reused after
			// removals.
			DockableControlPane dcp = new DockableControlPane(this._NextPaneKey.ToString(), tabText, lsc);
			// Panes cannot float, be dragged or be toggled by double-click, which keeps them all
			// in the single dock area that GetDockAreaPane returns.
			dcp.Settings.AllowFloating = DefaultableBoolean.False;
			dcp.Settings.DoubleClickAction = PaneDoubleClickAction.None;
			dcp.Settings.AllowDragging = DefaultableBoolean.False;

			this._NextPaneKey++;

			return dcp;
		}

		private DockableControlPane getDockableControlPane(IB_LayerSelectionControl lsc)
		{	
			for (int i=0; i<ultraDockManager1.ControlPanes.Count; i++)
			{
				if (ultraDockManager1.ControlPanes[i].Control.Equals(lsc))
				{
					return ultraDockManager1.ControlPanes[i];
				}
			}

			return null;
		}

		private DockAreaPane GetDockAreaPane()
		{
			// The dock area is created on first use. All panes live in DockAreas[0].
			if (ultraDockManager1.DockAreas.Count == 0)
			{
				DockAreaPane dap = new DockAreaPane(DockedLocation.DockedRight);
				dap.GroupSettings.TabStyle = TabStyle.Excel;
				ultraDockManager1.DockAreas.Add(dap);
			}
			return ultraDockManager1.DockAreas[0];
		}

		#endregion docking ui

		#region event handling

		/// <summary>
		/// Handles the SelectionChanged event of all layer selection controls.
		/// </summary>
		/// <param name="isAnySelected">Flags whether the layer selection control has any selections</param>
		private void Handle_ilc_SelectionChanged(bool isAnySelected)
		{
			try
			{
				_InfoBrowserControl.InfoLayerControl_SelectionChanged(isAnySelected);
			}

			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}

		/// <summary>
		/// Handles the PaneActivate event of the ultraDockmanager of the control.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">ControlPaneEventArgs</param>
		private void Handle_ultraDockManager1_PaneActivate(object sender, Infragistics.Win.UltraWinDock.ControlPaneEventArgs e)
		{
			try
			{
				IB_LayerSelectionControl lsc = (IB_LayerSelectionControl) e.Pane.Control;
				_InfoBrowserControl.ActivateSelection(this, lsc.LayerSelection);
				_InfoBrowserControl.InfoLayerControl_SelectionChanged(lsc.IsAnySelected);
			}

			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}

		/// <summary>
		/// Handles the ProjectClosed event of the RegioApplication.
		/// </summary>
		private void Handle_RegioApplication_ProjectClosed()
		{
			try
			{
				ProjectClosed();
			}

			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}

		/// <summary>
		/// Handles the ResourceRenamed event of the RegioApplication.
		/// </summary>
		private void Handle_RegioApplication_ResourceRenamed(string ResourceKey, string NewName)
		{
			try
			{
				foreach (IB_LayerSelectionControl ilc in _AllLayerSelectionControls)
				{
					// a stored selection's tab shows its own name (createDockableControlPane)
					if (ilc.LayerSelection.Layer.Key == ResourceKey && ilc.LayerSelection.SelectionType == LayerSelectionType.Active)
					{
						DockableControlPane dp = this.ultraDockManager1.ControlPanes[ilc];
						if (dp != null)
						{
							 dp.Text = ilc.Layer.Name + "   (" + ilc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";
						}
					}
				}
			}

			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex, true);
			}
		}

		#endregion event handling

		internal void SelectionNameChanged(IB_LayerSelection ls)
		{
			if (ls.SelectionType == LayerSelectionType.Inactive)
			{
				IB_LayerSelectionControl lsc = GetLayerSelectionControl(ls, true);

				if (lsc != null)
				{
					DockableControlPane dcp = getDockableControlPane(lsc);
					if (dcp != null)
					{
						dcp.Text = ls.Name + "   (" + lsc.Count + " " + InfoBrowserControl.GetString("Objects") + ")";
					}
				}
			}
		}

		internal void UpdateAll()
		{
			BeginUpdate();

			// Only active selections are removed; inactive ones stay visible. The checked
			// selections are then added back.
			RemoveAllVisibleSelections(LayerSelectionType.Active);

			Collection<IB_LayerSelection> selections = _InfoBrowserControl.GetCheckedSelections();

			foreach (IB_LayerSelection ls in selections)
			{
				AddSelection(ls);
			}

			EndUpdate();
		}

		internal void ColumnVisibilityChanged(IB_LayerSelection ls, Column column, bool visible)
		{
			IB_LayerSelectionControl ilc = GetLayerSelectionControl(ls, false);

			if (ilc != null)
			{
				ilc.ColumnVisibilityChanged(column, visible);
			}
		}

		private Collection<Column> GetInitialVisibleColumns(IB_LayerSelection ls)
		{
			if (ls.SelectionType == LayerSelectionType.Active)
			{
				return _InfoBrowserControl.GetCheckedColumns(ls);
			}

			// For any type other than Active or Inactive, null is returned.
			if (ls.SelectionType == LayerSelectionType.Inactive)
			{
				// try to find correctponding active layer selection and return his checked columns ...
				IB_LayerSelection alsd = FindSelection(ls.Layer, LayerSelectionType.Active, false);
				if (alsd != null)
				{
					return _InfoBrowserControl.GetCheckedColumns(alsd);
				}

				// .. otherwise return all columns
				Collection<Column> columns = new Collection<Column>();
				for (int i=0; i<ls.Layer.Columns.Count; i++)
				{
					columns.Add(ls.Layer.Columns[i]);
				}
				return columns;
			}

			return null;
		}

		private string CreateNameForInactiveSelektion(Layer layer)
		{
			string name = InfoBrowserControl.GetString("ibDefaultSelectionName", layer.Name);

			string name2 = name;
			// Names go "N", "N (1)", "N (2)" and so on, until none of the inactive selections uses
			// the name.
			int x = 1;
			while(InactiveSelectionNameExists(name2))
			{
				name2 = name + " (" + x + ")";
				x = x + 1;
			}

			return name2;
		}

		private bool InactiveSelectionNameExists(string name)
		{
			foreach (IB_LayerSelectionControl lsc in this._AllLayerSelectionControls)
			{
				if (lsc.LayerSelection.SelectionType == LayerSelectionType.Inactive && lsc.LayerSelection.Name == name)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// This method gets called if a project gets closed.
		/// </summary>
		internal void ProjectClosed()
		{
			// Every control is reset, including hidden ones. Visible inactive ones are also closed
			// by the removal below. Clear then drops the hidden controls.
			for (int i=0; i<_AllLayerSelectionControls.Count; i++)
			{
				_AllLayerSelectionControls[i].Reset();
			}

			RemoveAllVisibleSelections();
			_AllLayerSelectionControls.Clear();
		}

		#endregion private methods

		#region components

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IB_LayerSelectionsContainerControl));
			this.ultraDockManager1 = new Infragistics.Win.UltraWinDock.UltraDockManager(this.components);
			this._DockableInfoLayersControlUnpinnedTabAreaLeft = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._DockableInfoLayersControlUnpinnedTabAreaRight = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._DockableInfoLayersControlUnpinnedTabAreaTop = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._DockableInfoLayersControlUnpinnedTabAreaBottom = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._DockableInfoLayersControlAutoHideControl = new Infragistics.Win.UltraWinDock.AutoHideControl();
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).BeginInit();
			this.SuspendLayout();
			// 
			// ultraDockManager1
			// 
			this.ultraDockManager1.DefaultGroupSettings.TabStyle = Infragistics.Win.UltraWinTabs.TabStyle.Excel;
			appearance1.BackColor = System.Drawing.Color.White;
			appearance1.BackColor2 = System.Drawing.Color.White;
			appearance1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
			this.ultraDockManager1.DefaultPaneSettings.ActiveCaptionAppearance = appearance1;
			appearance2.BackColor = System.Drawing.SystemColors.Window;
			this.ultraDockManager1.DefaultPaneSettings.ActiveTabAppearance = appearance2;
			appearance3.BackColor = System.Drawing.Color.White;
			appearance3.BackColor2 = System.Drawing.Color.White;
			appearance3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
			this.ultraDockManager1.DefaultPaneSettings.CaptionAppearance = appearance3;
			this.ultraDockManager1.HostControl = this;
			this.ultraDockManager1.LayoutStyle = Infragistics.Win.UltraWinDock.DockAreaLayoutStyle.FillContainer;
			this.ultraDockManager1.ShowCloseButton = false;
			this.ultraDockManager1.ShowDisabledButtons = false;
			this.ultraDockManager1.ShowMaximizeButton = true;
			this.ultraDockManager1.ShowMinimizeButton = true;
			this.ultraDockManager1.ShowPinButton = false;
			this.ultraDockManager1.UseDefaultContextMenus = false;
			this.ultraDockManager1.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
			this.ultraDockManager1.WindowStyle = Infragistics.Win.UltraWinDock.WindowStyle.Office2010;
			// 
			// _DockableInfoLayersControlUnpinnedTabAreaLeft
			// 
			resources.ApplyResources(this._DockableInfoLayersControlUnpinnedTabAreaLeft, "_DockableInfoLayersControlUnpinnedTabAreaLeft");
			this._DockableInfoLayersControlUnpinnedTabAreaLeft.Name = "_DockableInfoLayersControlUnpinnedTabAreaLeft";
			this._DockableInfoLayersControlUnpinnedTabAreaLeft.Owner = this.ultraDockManager1;
			// 
			// _DockableInfoLayersControlUnpinnedTabAreaRight
			// 
			resources.ApplyResources(this._DockableInfoLayersControlUnpinnedTabAreaRight, "_DockableInfoLayersControlUnpinnedTabAreaRight");
			this._DockableInfoLayersControlUnpinnedTabAreaRight.Name = "_DockableInfoLayersControlUnpinnedTabAreaRight";
			this._DockableInfoLayersControlUnpinnedTabAreaRight.Owner = this.ultraDockManager1;
			// 
			// _DockableInfoLayersControlUnpinnedTabAreaTop
			// 
			resources.ApplyResources(this._DockableInfoLayersControlUnpinnedTabAreaTop, "_DockableInfoLayersControlUnpinnedTabAreaTop");
			this._DockableInfoLayersControlUnpinnedTabAreaTop.Name = "_DockableInfoLayersControlUnpinnedTabAreaTop";
			this._DockableInfoLayersControlUnpinnedTabAreaTop.Owner = this.ultraDockManager1;
			// 
			// _DockableInfoLayersControlUnpinnedTabAreaBottom
			// 
			resources.ApplyResources(this._DockableInfoLayersControlUnpinnedTabAreaBottom, "_DockableInfoLayersControlUnpinnedTabAreaBottom");
			this._DockableInfoLayersControlUnpinnedTabAreaBottom.Name = "_DockableInfoLayersControlUnpinnedTabAreaBottom";
			this._DockableInfoLayersControlUnpinnedTabAreaBottom.Owner = this.ultraDockManager1;
			// 
			// _DockableInfoLayersControlAutoHideControl
			// 
			resources.ApplyResources(this._DockableInfoLayersControlAutoHideControl, "_DockableInfoLayersControlAutoHideControl");
			this._DockableInfoLayersControlAutoHideControl.Name = "_DockableInfoLayersControlAutoHideControl";
			this._DockableInfoLayersControlAutoHideControl.Owner = this.ultraDockManager1;
			// 
			// IB_LayerSelectionsContainerControl
			// 
			this.Controls.Add(this._DockableInfoLayersControlAutoHideControl);
			this.Name = "IB_LayerSelectionsContainerControl";
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion Designer generated code

		#endregion components
	}
}
