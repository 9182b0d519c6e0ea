using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces.District;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// The district plug-in: the program finds it in the plug-in folder, hands it the application,
	/// and once the Gui is initialized it adds the district menu. Clicks on the district tools
	/// come back here and run the district commands on the work layer of the activated map.
	/// </summary>
	internal partial class DistrictManager : IRegioPlugin2
	{
		#region Static members
		private static DistrictManager _Instance;
		private static StringTable _StringTable = new StringTable("SymeLor.GeoMarketing.DistrictApi.DistrictApiStrings", Assembly.GetExecutingAssembly());
		private static Guid _Guid = new Guid("5B0E3C4A-7D21-4F6B-9C8E-2A1D6F0B7E35");
		#endregion

		#region Private fields
		private RegioApplication _RegioApp;
		private GuiController _GuiController;
		private DistrictSettings _Settings = new DistrictSettings();
		private IDistrictLayer _SuggestionDistrictLayer;
		private frmSuggestions _SuggestionsForm;
		#endregion

		public DistrictManager()
		{
			_Instance = this;
		}

		#region Static properties
		public static DistrictManager Instance
		{
			get { return _Instance; }
		}

		public static StringTable StringTable
		{
			get { return _StringTable; }
		}

		public static Guid Guid
		{
			get { return _Guid; }
		}
		#endregion

		#region Properties
		public RegioApplication RegioApplication
		{
			get { return _RegioApp; }
		}

		public DistrictSettings Settings
		{
			get { return _Settings; }
		}

		/// <summary>
		/// The district layer the suggestion list is built on.
		/// </summary>
		public IDistrictLayer IDistrictLayer
		{
			get { return _SuggestionDistrictLayer; }
		}

		internal GuiController GuiController
		{
			get { return _GuiController; }
		}

		private IDistrictFacade DistrictFacade
		{
			get { return _RegioApp.InternalApplication.DistrictFacade; }
		}
		#endregion

		#region IRegioPlugin
		public void SetApplication(RegioApplication app)
		{
			_RegioApp = app;
			_Settings.Load(Path.Combine(RegioApplication.UserDirectory, "district.config"));
			_GuiController = new GuiController(app);
		}

		public void GuiInitialized()
		{
			_GuiController.CreateDistrictMenu();
			GuiComponentAccessor.Instance.CustomToolClick += Handle_GuiComponentAccessor_CustomToolClick;
			GuiComponentAccessor.Instance.BeforeCreateFullScreenToolbar += _GuiController.BeforeCreateFullScreenToolbar;
			GuiComponentAccessor.Instance.AfterResetFullScreenToolbar += _GuiController.AfterResetFullScreenToolbar;
		}

		public void Dispose()
		{
			if (_SuggestionsForm != null)
				_SuggestionsForm.Close();
		}

		public Guid GetGuid()
		{
			return _Guid;
		}

		public string GetName()
		{
			return StringTable.Get("PluginName");
		}

		public void SetDefaultWorkspace()
		{
		}

		public IDockableControl CreateDockableControl(string key)
		{
			return null;
		}

		public void DockableControlClosed(string key)
		{
		}

		public bool HasSessionData()
		{
			return false;
		}

		public void SaveSessionData(XmlWriter writer)
		{
		}

		public void LoadSessionData(XmlReader reader)
		{
		}

		public void ProjectClosing()
		{
			if (_SuggestionsForm != null)
				_SuggestionsForm.Close();
		}

		public void ApplicationQuitting()
		{
			_Settings.Save();
		}

		public void MainWindowIsClosing()
		{
			if (_SuggestionsForm != null)
				_SuggestionsForm.Close();
		}

		public void RestoreWorkspaceItem(FormWindowState windowState, Point windowLocation, Size windowSize, MemoryStream ms)
		{
		}
		#endregion

		#region Suggestions
		/// <summary>
		/// The suggestion list of the district layer of the suggestions window.
		/// </summary>
		public IDistrictSuggestionList GetSuggestionList()
		{
			return _SuggestionDistrictLayer.CreateSuggestionList();
		}

		/// <summary>
		/// Called by the suggestions window when it closes: the program's menus and windows are
		/// given back.
		/// </summary>
		public void SuggestionsClosed()
		{
			_SuggestionsForm = null;
			_SuggestionDistrictLayer = null;
			_GuiController.ResetSuggestionListMenu();
		}
		#endregion

		#region Commands
		private void Handle_GuiComponentAccessor_CustomToolClick(string toolKey)
		{
			try
			{
				switch (toolKey)
				{
					case ToolKey.DistrictGenerate:
						mcGenerate();
						break;
					case ToolKey.DistrictGenerateWithLocations:
						mcGenerateWithLocations();
						break;
					case ToolKey.DistrictSuggestions:
						mcSuggestions();
						break;
					case ToolKey.DistrictOptimize:
						mcOptimize();
						break;
					case ToolKey.DistrictSplitMerge:
						mcSplitMerge();
						break;
					case ToolKey.DistrictGenerateRadius:
						mcGenerateRadius();
						break;
					case ToolKey.DistrictSetOwnerNames:
						mcSetOwnerNames();
						break;
					case ToolKey.DistrictBestLocations:
						mcBestLocations();
						break;
					case ToolKey.DistrictSubstitutes:
						mcSubstitutes();
						break;
					case ToolKey.DistrictGenerateMaxValue:
						mcGenerateMaxValue();
						break;
					case ToolKey.DistrictRecalcInfrastructure:
						mcRecalcInfrastructure();
						break;
					case ToolKey.DistrictInsertOwnerLayer:
						mcInsertOwnerLayer();
						break;
					case ToolKey.DistrictLock:
						mcLock(-2, true);
						break;
					case ToolKey.DistrictUnlock:
						mcLock(-2, false);
						break;
					case ToolKey.DistrictUnlockAll:
						mcLock(-3, false);
						break;
					case ToolKey.DistrictRegionReport:
						mcRegionReport();
						break;
					case ToolKey.DistrictStatisticReport:
						mcStatisticReport();
						break;
					case ToolKey.DistrictGenerateWizard:
						mcGenerateWizard();
						break;
				}
			}
			catch (TransactionCancelledException)
			{
			}
			catch (Exception ex)
			{
				GuiComponentAccessor.HandleUnexpectedException(this, ex);
			}
		}

		// The wizard commands (DistrictManager.Wizards.cs) run the district report wizard, the
		// layer statistics report and the district wizard.
		partial void mcRegionReport();
		partial void mcStatisticReport();
		partial void mcGenerateWizard();

		/// <summary>
		/// The base (member) layer of the work layer of the activated map: the work layer itself
		/// when it is a base layer, else the base layer below the owner layer.
		/// </summary>
		internal static Layer GetMemberLayer(MapLayer workLayer)
		{
			if (workLayer == null)
				return null;
			return GetMemberLayer(workLayer.Layer);
		}

		internal static Layer GetMemberLayer(Layer layer)
		{
			while (layer.MemberLayer != null)
				layer = layer.MemberLayer;
			return layer;
		}

		private MapLayer GetWorkLayer()
		{
			Map map = GuiComponentAccessor.Instance.ActivatedMap;
			if (map == null || map.WorkLayer == null)
			{
				MessageBox.Show(StringTable.Get("Msg_NoWorkLayer"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return null;
			}
			return map.WorkLayer;
		}

		private bool HasGraph(Layer baseLayer)
		{
			return DistrictFacade.HasDistanceGraph(baseLayer.InternalLayer);
		}

		private void mcGenerate()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			bool hasGraph = HasGraph(baseLayer);
			using (frmGenerate dlg = new frmGenerate(baseLayer, workLayer.Map, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				if (dlg.UseLocationLayer && dlg.LocationLayer != null)
					Generate(baseLayer, dlg.BorderLayer, dlg.BorderWeight, dlg.LocationLayer.Layer, dlg.WeightColumnKey, dlg.ColumnKeys, dlg.ColumnWeights,
						dlg.Tolerance, dlg.RegionCount, dlg.Pattern, hasGraph && dlg.UseInfrastructureData, dlg.KeepNextLayer);
				else
					Generate(baseLayer, dlg.BorderLayer, dlg.BorderWeight, dlg.RegionCount, dlg.ColumnKeys, dlg.ColumnWeights,
						dlg.Tolerance, dlg.Pattern, hasGraph && dlg.UseInfrastructureData, dlg.KeepNextLayer);
				ShowOwnerLayer(workLayer.Map, baseLayer);
			}
		}

		/// <summary>
		/// Builds a district layer on the base layer (on its distance graph with infrastructure
		/// data), balanced on the columns with their weights, with an optional border layer.
		/// </summary>
		private IDistrictLayer CreateDistrictLayer(Layer baseLayer, Layer borderLayer, double borderWeight, string[] columnKeys, double[] columnWeights,
			double tolerance, bool useInfrastructure)
		{
			IDistrictLayer districtLayer = useInfrastructure
				? DistrictFacade.CreateDistrictLayer(DistrictFacade.LoadDistanceGraph(baseLayer.InternalLayer))
				: DistrictFacade.CreateDistrictLayer(baseLayer.InternalLayer);
			districtLayer.Tolerance = tolerance;
			for (int i = 0; i < columnKeys.Length; i++)
				districtLayer.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(columnKeys[i]), columnWeights[i]);
			if (borderLayer != null)
				districtLayer.SetStructuringRegionObjectiveWeight(borderLayer.InternalLayer, borderWeight);
			return districtLayer;
		}

		/// <summary>
		/// Assigns the objects of the base layer to RegionCount new owners (territories) named by
		/// the pattern (# is the number), balanced on the columns (IDistrictApi.Generate).
		/// </summary>
		public void Generate(Layer baseLayer, Layer borderLayer, double borderWeight, int RegionCount,
			string[] ColumnKeys, double[] ColumnWeight, double tolerance,
			String ownerNamePattern, bool useInfrastructure, bool keepNextLevel)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(baseLayer, borderLayer, borderWeight, ColumnKeys, ColumnWeight, tolerance, useInfrastructure);
			districtLayer.OwnerNamePattern = ownerNamePattern;
			RunOptimization(districtLayer, delegate { districtLayer.Generate(RegionCount, keepNextLevel, GenerateTimeout); });
		}

		/// <summary>
		/// A generation stops when every owner meets its target within the tolerance, which equal
		/// objects may never allow (16 areas of one value in 3 owners: 5/5/6 is 12.5% over); then
		/// it ends once this time passes without a better assignment and keeps the best one. An
		/// optimization ends so too: without a column it balances the owners' area counts, and
		/// owners of 4, 4 and 8 of 16 areas pass an area back and forth without end (5/5/6).
		/// </summary>
		internal static readonly TimeSpan GenerateTimeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Grows one owner around each object of the location layer, weighted by the weight
		/// column (IDistrictApi.Generate with a location layer); the locations set the number of
		/// owners, so regionCount is not used.
		/// </summary>
		public void Generate(Layer BaseLayer, Layer borderLayer, double borderWeight,
			Layer locationLayer, string weightColumnKey,
			string[] ColumnKeys, double[] ColumnWeight,
			double tolerance, int regionCount,
			String ownerNamePattern, bool useInfrastructure, bool keepNextLevel)
		{
			int count = locationLayer.ObjectCount;
			int weightColumn = -1;
			for (int i = 0; i < locationLayer.Columns.Count; i++)
			{
				if (locationLayer.Columns[i].Key == weightColumnKey)
					weightColumn = i;
			}
			Point[] locations = new Point[count];
			double[] weights = new double[count];
			string[] names = new string[count];
			for (int i = 0; i < count; i++)
			{
				locations[i] = locationLayer.GetObjectCentroid(i);
				weights[i] = weightColumn < 0 ? 1.0 : Convert.ToDouble(locationLayer.GetValue(i, weightColumn));
				names[i] = locationLayer.GetFormattedValue(i, locationLayer.IdColumn.Index);
			}
			IDistrictLayer districtLayer = CreateDistrictLayer(BaseLayer, borderLayer, borderWeight, ColumnKeys, ColumnWeight, tolerance, useInfrastructure);
			districtLayer.OwnerNamePattern = ownerNamePattern;
			RunOptimization(districtLayer, delegate { districtLayer.Generate(count, locations, weights, names, keepNextLevel, GenerateTimeout); });
		}

		private void mcGenerateWithLocations()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			using (frmGenerateWithLocations dlg = new frmGenerateWithLocations(workLayer.Map, HasGraph(baseLayer)))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				// The dialog lists the map's point layers; without one there are no customers.
				if (dlg.CustomerLayer == null)
				{
					MessageBox.Show(StringTable.Get("NoLocations"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				GenerateFromPoints(baseLayer, dlg.CustomerLayer.Layer, dlg.CustomerColumn.Key, dlg.SubsidiariesLayer == null ? null : dlg.SubsidiariesLayer.Layer,
					dlg.SubsidiariesColumn == null ? null : dlg.SubsidiariesColumn.Key, dlg.UseInfrastructure);
				ShowOwnerLayer(workLayer.Map, baseLayer);
			}
		}

		/// <summary>
		/// Each object of the base layer holding points of the point layer goes to the owner named
		/// by their match column value, the others to the nearest such owner
		/// (IDistrictApi.GenerateFromPoints). The objects of a location layer, named by the
		/// location column, fix the owners.
		/// </summary>
		public void GenerateFromPoints(Layer baseLayer, Layer pointLayer, string matchColumnID, Layer locationLayer, string locationColumnId,
			bool useInfrastructure)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(baseLayer, null, 0, new string[0], new double[0], 0, useInfrastructure);
			if (locationLayer == null)
			{
				districtLayer.GenerateFromPoints(pointLayer.InternalLayer, DistrictTools.ToBackendColumnKey(matchColumnID));
				return;
			}
			int nameColumn = locationLayer.Columns[locationColumnId].Index;
			Point[] locations = new Point[locationLayer.ObjectCount];
			string[] names = new string[locations.Length];
			for (int i = 0; i < locations.Length; i++)
			{
				locations[i] = locationLayer.GetObjectCentroid(i);
				names[i] = locationLayer.GetFormattedValue(i, nameColumn);
			}
			districtLayer.GenerateFromPoints(pointLayer.InternalLayer, DistrictTools.ToBackendColumnKey(matchColumnID), locations, names);
		}

		private void mcOptimize()
		{
			MapLayer workLayer;
			Layer baseLayer = GetDistrictedMemberLayer(out workLayer);
			if (baseLayer == null)
				return;
			bool hasGraph = HasGraph(baseLayer);
			using (frmOptimize dlg = new frmOptimize(baseLayer, workLayer.Map, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				// Only the selected owners are optimized when owners of the owner layer are selected.
				bool useSelection = !workLayer.Layer.IsBaseLayer && workLayer.Layer.SelectedKeys.Length > 0;
				if (dlg.UseCustomerDisruption)
					Optimize(baseLayer, dlg.BorderLayer, dlg.BorderWeight, dlg.WeightColumnKey, dlg.ColumnKeys, dlg.ColumnWeights, dlg.Tolerance,
						useSelection, hasGraph && dlg.UseInfrastructureData, dlg.DisruptionColumnKey, dlg.MaxDisruptionValue, dlg.KeepNextLayer);
				else
					Optimize(baseLayer, dlg.BorderLayer, dlg.BorderWeight, dlg.WeightColumnKey, dlg.ColumnKeys, dlg.ColumnWeights, dlg.Tolerance,
						useSelection, hasGraph && dlg.UseInfrastructureData, dlg.KeepNextLayer);
			}
		}

		/// <summary>
		/// Moves objects between owners until the owners' column values are as equal as the
		/// tolerance asks (IDistrictApi.Optimize). The weight column sets the owners' target
		/// weights.
		/// </summary>
		public void Optimize(Layer BaseLayer, Layer borderLayer, double borderWeight, string weightColKey,
			string[] ColumnKeys, double[] ColumnWeight, double tolerance, bool useSelection, bool useInfrastructure,
			bool keepNextLevel)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(BaseLayer, borderLayer, borderWeight, ColumnKeys, ColumnWeight, tolerance, useInfrastructure);
			if (DistrictTools.ToBackendColumnKey(weightColKey) != int.MinValue)
				districtLayer.AdjustOwnerWeightsFromColumn(DistrictTools.ToBackendColumnKey(weightColKey));
			RunOptimization(districtLayer, delegate { districtLayer.Optimize(useSelection, keepNextLevel, GenerateTimeout); });
		}

		/// <summary>
		/// Optimize that moves no object whose disruption cost (in the column) exceeds the limit.
		/// </summary>
		public void Optimize(Layer BaseLayer, Layer borderLayer, double borderWeight, string weightColKey,
			string[] ColumnKeys, double[] ColumnWeight, double tolerance, bool useSelection, bool useInfrastructure,
			string disruptionCostColumnKey, double maxLocalDisruptionCost, bool keepNextlevel)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(BaseLayer, borderLayer, borderWeight, ColumnKeys, ColumnWeight, tolerance, useInfrastructure);
			if (DistrictTools.ToBackendColumnKey(weightColKey) != int.MinValue)
				districtLayer.AdjustOwnerWeightsFromColumn(DistrictTools.ToBackendColumnKey(weightColKey));
			RunOptimization(districtLayer, delegate { districtLayer.Optimize(useSelection, DistrictTools.ToBackendColumnKey(disruptionCostColumnKey), maxLocalDisruptionCost, keepNextlevel, GenerateTimeout); });
		}

		/// <summary>
		/// An optimization goes on until it ends by itself or is ended
		/// (IDistrictLayer.EndOptimization), keeping the best assignment it found. Each of its rounds
		/// reports the owners' values in percent of their targets (OptimizeFeedback); the status bar
		/// shows how near the owners have come to their targets (100 when every owner meets it), and
		/// its cancel button ends the optimization.
		/// </summary>
		internal void RunOptimization(IDistrictLayer districtLayer, Action optimize)
		{
			Progress progress = new Progress("Progress_DistrictOptimize", 0, 100, 0, true);
			progress.Text = StringTable.Get("Progress_DistrictOptimize");
			progress.UseText = true;
			DistrictOptimizeFeedback feedback = delegate(object[][] values, int highlight)
			{
				if (values == null)
					return;
				double balance = 100;
				foreach (object[] owner in values)
					balance = Math.Min(balance, 100 - Math.Abs(Convert.ToDouble(owner[0]) - 100));
				progress.Value = Math.Max(progress.Value, (int)Math.Max(0, balance));
				GuiManager.Instance.ProgressStep(progress);
				if (progress.Cancelled)
					districtLayer.EndOptimization();
			};
			districtLayer.OptimizeFeedback += feedback;
			GuiManager.Instance.ProgressStart(progress);
			try
			{
				optimize();
			}
			finally
			{
				districtLayer.OptimizeFeedback -= feedback;
				GuiManager.Instance.ProgressReset(progress);
			}
		}

		private void mcSplitMerge()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			if (workLayer.Layer.IsBaseLayer || workLayer.Layer.SelectedKeys.Length == 0)
			{
				MessageBox.Show(StringTable.Get("Msg_SelectOwners"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			Layer baseLayer = GetMemberLayer(workLayer);
			bool hasGraph = HasGraph(baseLayer);
			using (frmSplitMerge dlg = new frmSplitMerge(baseLayer, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				IDistrictLayer districtLayer = CreateDistrictLayer(baseLayer, null, 0, dlg.ColumnKeys, dlg.ColumnWeights, dlg.Tolerance, hasGraph && dlg.UseInfrastructureData);
				districtLayer.OwnerNamePattern = dlg.Pattern;
				districtLayer.SplitMerge(workLayer.Layer.SelectedKeys, dlg.RegionCount, dlg.KeepNextLayer);
			}
		}

		private void mcGenerateRadius()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			bool hasGraph = HasGraph(baseLayer);
			using (frmGenerateWithRadius dlg = new frmGenerateWithRadius(workLayer, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				// The dialog lists the project's point layers; without one there are no locations
				// (and its LocationLayerKey throws).
				bool hasLocations = false;
				foreach (Layer layer in _RegioApp.Project.Layers)
					hasLocations |= layer.Type == LayerType.LocationResource;
				if (!hasLocations)
				{
					MessageBox.Show(StringTable.Get("NoLocations"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				GenerateFromDistance(baseLayer, _RegioApp.Project.Layers[dlg.LocationLayerKey], dlg.LocationNameColumnKey, dlg.MaxDistance,
					dlg.ColumnKeys, dlg.ColumnMaxValues, hasGraph && dlg.UseInfrastructureData);
				ShowOwnerLayer(workLayer.Map, baseLayer);
			}
		}

		/// <summary>
		/// One owner per location: the objects within maxDistance of a location are assigned to
		/// it while the constraint columns stay below their maximum values
		/// (IDistrictApi.GenerateFromDistance).
		/// </summary>
		public void GenerateFromDistance(Layer baseLayer, Layer locationLayer, string locationColumnKey, float maxDistance,
			string[] constraintColumnKeys, double[] maxValues, bool useInfrastructure)
		{
			double[] weights = new double[constraintColumnKeys.Length];
			for (int i = 0; i < weights.Length; i++)
				weights[i] = 1;
			IDistrictLayer districtLayer = CreateDistrictLayer(baseLayer, null, 0, constraintColumnKeys, weights, 0, useInfrastructure);
			districtLayer.GenerateFromDistance(locationLayer.InternalLayer, DistrictTools.ToBackendColumnKey(locationColumnKey), maxDistance, maxValues);
		}

		private void mcGenerateMaxValue()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			bool hasGraph = HasGraph(baseLayer);
			using (frmGenerateMaxValue dlg = new frmGenerateMaxValue(baseLayer, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				GenerateWithMaxValues(baseLayer, dlg.Pattern, dlg.ColumnKeys, dlg.ColumnMaxValues, dlg.CombineOr, hasGraph && dlg.UseInfrastructureData, dlg.KeepNextLayer);
				ShowOwnerLayer(workLayer.Map, baseLayer);
			}
		}

		/// <summary>
		/// Grows new owners, named by the pattern, until their constraint columns reach the
		/// maximum values.
		/// </summary>
		private void GenerateWithMaxValues(Layer baseLayer, string pattern, string[] constraintColumnKeys, double[] maxValues,
			bool combineOr, bool useInfrastructure, bool keepNextLevel)
		{
			double[] weights = new double[constraintColumnKeys.Length];
			for (int i = 0; i < weights.Length; i++)
				weights[i] = 1;
			IDistrictLayer districtLayer = CreateDistrictLayer(baseLayer, null, 0, constraintColumnKeys, weights, 0, useInfrastructure);
			districtLayer.OwnerNamePattern = pattern;
			districtLayer.GenerateMaxValues(maxValues, combineOr, keepNextLevel);
		}

		/// <summary>
		/// Calculates the infrastructure data (distance graph) of the work layer's base layer anew
		/// and stores it with the layer: routed between the chosen location layers when the
		/// program has routing data, else between neighbouring objects.
		/// </summary>
		private void mcRecalcInfrastructure()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			using (frmRecalcInfrastructure dlg = new frmRecalcInfrastructure(workLayer.Map))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				Interfaces.ILayer[] locations = new Interfaces.ILayer[dlg.LocationLayers.Length];
				for (int i = 0; i < locations.Length; i++)
					locations[i] = dlg.LocationLayers[i].InternalLayer;
				Interfaces.District.IDistanceGraph graph = _RegioApp.IsRouterPresent
					? DistrictFacade.CreateDistanceGraph(baseLayer.InternalLayer, locations, null, _RegioApp.InternalApplication.BackgroundRoutingIndices, new SpeedProfile(StringTable.Get("sp_medium"), SpeedProfileType.MediumCar))
					: DistrictFacade.CreateBasicDistanceGraph(baseLayer.InternalLayer);
				graph.Commit();
			}
		}

		// The work layer and its member layer when that has owners; otherwise null (without owners the user is told so).
		private Layer GetDistrictedMemberLayer(out MapLayer workLayer)
		{
			workLayer = GetWorkLayer();
			if (workLayer == null)
				return null;
			Layer memberLayer = GetMemberLayer(workLayer);
			if (memberLayer.OwnerLayer != null)
				return memberLayer;
			MessageBox.Show(StringTable.Get("Msg_NoOwnerLayer"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
			return null;
		}

		private void mcSetOwnerNames()
		{
			MapLayer workLayer;
			Layer baseLayer = GetDistrictedMemberLayer(out workLayer);
			if (baseLayer == null)
				return;
			List<Layer> pointLayers = new List<Layer>();
			foreach (MapLayer ml in workLayer.Map.MapLayers)
			{
				if (ml.Layer.Type == LayerType.Point && !pointLayers.Contains(ml.Layer))
					pointLayers.Add(ml.Layer);
			}
			using (frmSetOwnerNames dlg = new frmSetOwnerNames(baseLayer.OwnerLayer, pointLayers))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				SetOwnerLayerNames(dlg.TargetLayer, dlg.PointLayers, dlg.ColumnKeys, dlg.RegionPattern);
			}
		}

		/// <summary>
		/// Names the owners of the owner layer after the points (their columns) that lie in them;
		/// owners without a point get the pattern (IDistrictApi.SetOwnerLayerNames).
		/// </summary>
		public void SetOwnerLayerNames(Layer targetLayer, Layer[] pointLayers, string[] columnKeys, string regionPattern)
		{
			IDistrictLayer districtLayer = DistrictFacade.CreateDistrictLayer(GetMemberLayer(targetLayer).InternalLayer);
			districtLayer.OwnerNamePattern = regionPattern;
			Interfaces.ILayer[] nameLayers = new Interfaces.ILayer[pointLayers.Length];
			int[] nameColumns = new int[columnKeys.Length];
			for (int i = 0; i < nameLayers.Length; i++)
				nameLayers[i] = pointLayers[i].InternalLayer;
			for (int i = 0; i < nameColumns.Length; i++)
				nameColumns[i] = DistrictTools.ToBackendColumnKey(columnKeys[i]);
			districtLayer.AutoNameOwners(nameLayers, nameColumns);
		}

		private void mcBestLocations()
		{
			MapLayer workLayer;
			Layer memberLayer = GetDistrictedMemberLayer(out workLayer);
			if (memberLayer == null)
				return;
			bool hasGraph = HasGraph(memberLayer);
			using (frmBestLocations dlg = new frmBestLocations(memberLayer, workLayer.Map, hasGraph))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				Layer target = dlg.TargetLayer;
				if (target == null)
				{
					target = _RegioApp.Project.NewLayer(dlg.NewTargetName, LayerType.Point, null);
					_RegioApp.Project.LoadResource(target);
				}
				Column avgColumn = null;
				Column maxColumn = null;
				if (dlg.InsertAvgDistance)
					avgColumn = dlg.AvgColumn ?? target.InsertColumn(target.GetUniqueColumnName(dlg.AvgColumnName), LayerColumnType.FloatingPoint, -1);
				if (dlg.InsertMaxDistance)
					maxColumn = dlg.MaxColumn ?? target.InsertColumn(target.GetUniqueColumnName(dlg.MaxColumnName), LayerColumnType.FloatingPoint, -1);
				CreateBestLocations(memberLayer, target, dlg.ColumnKeys, dlg.ColumnWeights, hasGraph && dlg.UseInfrastructureData, avgColumn, maxColumn);
				if (dlg.TargetLayer == null)
				{
					Layout layout = workLayer.Map.Layout;
					layout.StartTransaction("TA_Map_AddLayer");
					workLayer.Map.InsertSorted(target);
					layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Adds to the target layer, for each owner of the member layer, a point at its best
		/// location: the member from which the members, weighted by the columns, are nearest
		/// (IDistrictLayer.CalculateGlobalStats). The point is named after the owner; the average
		/// and the largest distance go into the columns that are given.
		/// </summary>
		public void CreateBestLocations(Layer memberLayer, Layer target, string[] columnKeys, double[] columnWeights, bool useInfrastructure,
			Column avgColumn, Column maxColumn)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(memberLayer, null, 0, columnKeys, columnWeights, 0, useInfrastructure);
			Layer ownerLayer = memberLayer.OwnerLayer;
			Shared.GeoLengthUnit unit = DistrictTools.ToShared(_RegioApp.Settings.DistanceDisplayUnits);
			for (int i = 0; i < ownerLayer.ObjectCount; i++)
			{
				int optimalLocation;
				bool isDriveTime;
				double maxDistance, avgDistance;
				districtLayer.CalculateGlobalStats(ownerLayer.GetObjectKey(i), null, out optimalLocation, unit, out isDriveTime, out maxDistance, out avgDistance);
				if (optimalLocation < 0)
					continue;
				int index = target.AddGeoObject(new Point[] { memberLayer.GetObjectCentroid(memberLayer.GetObjectIndex(optimalLocation)) });
				target.SetValue(index, target.IdColumn.Index, ownerLayer.GetFormattedValue(i, ownerLayer.IdColumn.Index));
				if (avgColumn != null)
					target.SetValue(index, avgColumn.Index, avgDistance);
				if (maxColumn != null)
					target.SetValue(index, maxColumn.Index, maxDistance);
			}
		}

		/// <summary>
		/// Writes into new columns of the base layer, for each object, the nearest locations other
		/// than those the chosen columns already assign it to (IDistrictLayer.AssignSubstitutes).
		/// </summary>
		private void mcSubstitutes()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer baseLayer = GetMemberLayer(workLayer);
			using (frmSubstitutes dlg = new frmSubstitutes(baseLayer))
			{
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				// The dialog lists the project's point layers; without one there are no locations.
				if (dlg.LocationLayer == null)
				{
					MessageBox.Show(StringTable.Get("NoLocations"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				string[] assignedKeys = dlg.AssignedColumns;
				int[] assignedColumns = new int[assignedKeys.Length];
				for (int i = 0; i < assignedKeys.Length; i++)
					assignedColumns[i] = DistrictTools.ToBackendColumnKey(assignedKeys[i]);
				int[] targetColumns = new int[dlg.NewSubstitutes];
				for (int i = 0; i < targetColumns.Length; i++)
				{
					Column column = baseLayer.InsertColumn(baseLayer.GetUniqueColumnName(StringTable.Get("SubstituteColumnName", i + 1)), LayerColumnType.String, -1);
					targetColumns[i] = DistrictTools.ToBackendColumnKey(column.Key);
				}
				IDistrictLayer districtLayer = HasGraph(baseLayer)
					? DistrictFacade.CreateDistrictLayer(DistrictFacade.LoadDistanceGraph(baseLayer.InternalLayer))
					: DistrictFacade.CreateDistrictLayer(baseLayer.InternalLayer);
				districtLayer.AssignSubstitutes(dlg.LocationLayer.InternalLayer, DistrictTools.ToBackendColumnKey(dlg.LocationColumnKey), assignedColumns, targetColumns, dlg.MaxDriveTime);
			}
		}

		/// <summary>
		/// Expands the hierarchy: inserts a new owner layer, a copy of the territory, between the
		/// work layer's base layer and its owner layer (ILayer.InsertOwnerLayer), and shows it in
		/// the map of the work layer.
		/// </summary>
		private void mcInsertOwnerLayer()
		{
			MapLayer workLayer;
			Layer memberLayer = GetDistrictedMemberLayer(out workLayer);
			if (memberLayer == null)
				return;
			memberLayer.InternalLayer.InsertOwnerLayer(null);
			ShowOwnerLayer(workLayer.Map, memberLayer);
		}

		/// <summary>
		/// After a generation (or an inserted owner layer) the map shows the owner layer made,
		/// unless the map shows it already.
		/// </summary>
		private static void ShowOwnerLayer(Map map, Layer baseLayer)
		{
			if (baseLayer.OwnerLayer == null || map.ContainsLayer(baseLayer.OwnerLayer.Key))
				return;
			map.Layout.StartTransaction("TA_Map_AddLayer");
			map.InsertSorted(baseLayer.OwnerLayer);
			map.Layout.CommitTransaction();
		}

		/// <summary>
		/// Locks or unlocks the assignment of objects of the work layer to their owners, so that
		/// generating and optimizing leave them where they are: the selected objects (-2) or all
		/// objects (-3), as the Backend takes them.
		/// </summary>
		private void mcLock(int objects, bool locked)
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			workLayer.Layer.InternalLayer.SetObjectAggregationLocked(objects, locked);
		}

		private void mcSuggestions()
		{
			MapLayer workLayer;
			Layer memberLayer = GetDistrictedMemberLayer(out workLayer);
			if (memberLayer == null)
				return;
			List<string> columnKeys = new List<string>();
			for (int i = 0; i < memberLayer.Columns.Count; i++)
			{
				if (memberLayer.Columns[i].Type != LayerColumnType.String)
					columnKeys.Add(memberLayer.Columns[i].Key);
			}
			// the suggestion list's values and targets are those of the columns the window shows
			double[] weights = new double[columnKeys.Count];
			for (int i = 0; i < weights.Length; i++)
				weights[i] = 1;
			_SuggestionDistrictLayer = CreateDistrictLayer(memberLayer, null, 0, columnKeys.ToArray(), weights, 0, false);
			_GuiController.SetSuggestionListMenu();
			_SuggestionsForm = new frmSuggestions(this, workLayer, GuiComponentAccessor.Instance.MdiParent as Form, memberLayer, columnKeys.ToArray(), DistrictFacade);
			_SuggestionsForm.Show();
			_SuggestionsForm.SetControlsVisible(true);
		}
		#endregion
	}

	/// <summary>
	/// The district plug-in's own settings (the colours and tolerances of the suggestion list),
	/// kept in an XML file in the user folder. Changes made between BeginUpdate and EndUpdate are
	/// written once, at EndUpdate.
	/// </summary>
	internal class DistrictSettings
	{
		private string _SettingsFile;
		private int _UpdateCount;

		public Color Suggestions_ColorVeryHigh = Color.FromArgb(195, Color.Red);
		public Color Suggestions_ColorHigh = Color.FromArgb(195, Color.Orange);
		public Color Suggestions_ColorOkay = Color.FromArgb(195, Color.Green);
		public Color Suggestions_ColorLow = Color.FromArgb(195, Color.LightBlue);
		public Color Suggestions_ColorVeryLow = Color.FromArgb(195, Color.Blue);
		public Color Suggestions_ColorSelected = Color.Yellow;
		public float Suggestions_InnerTolerance = 5;
		public float Suggestions_OuterTolerance = 15;
		public bool Suggestions_KeepZoom;
		public byte Suggestions_Fade = 128;
		public bool Suggestions_ShowNeutral;

		public void BeginUpdate()
		{
			_UpdateCount++;
		}

		public void EndUpdate()
		{
			if (_UpdateCount > 0)
				_UpdateCount--;
			if (_UpdateCount == 0)
				Save();
		}

		internal void Load(string settingsFile)
		{
			_SettingsFile = settingsFile;
			if (!File.Exists(_SettingsFile))
				return;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(_SettingsFile);
				foreach (XmlElement setting in doc.GetElementsByTagName("Setting"))
				{
					string value = setting.GetAttribute("value");
					FieldInfo field = GetType().GetField(setting.GetAttribute("key"));
					if (field == null)
						continue;
					if (field.FieldType == typeof(Color))
						field.SetValue(this, Color.FromArgb(int.Parse(value)));
					else
						field.SetValue(this, Convert.ChangeType(value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			catch (XmlException)
			{
			}
		}

		internal void Save()
		{
			if (_SettingsFile == null)
				return;
			XmlTextWriter writer = new XmlTextWriter(_SettingsFile, System.Text.Encoding.UTF8);
			try
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument(true);
				writer.WriteStartElement("DistrictSettings");
				foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					object value = field.GetValue(this);
					writer.WriteStartElement("Setting");
					writer.WriteAttributeString("key", field.Name);
					writer.WriteAttributeString("value", value is Color ? ((Color)value).ToArgb().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Close();
			}
		}
	}

	/// <summary>
	/// Texts of the district plug-in used by designer code, read from its string table.
	/// </summary>
	internal class DistrictApiStrings
	{
		internal static string frmSuggestionValues_SuggestionProperties
		{
			get { return DistrictManager.StringTable.Get("frmSuggestionValues_SuggestionProperties"); }
		}
	}
}
