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
	internal class DistrictManager : IRegioPlugin2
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

		private void mcGenerate()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			bool hasGraph = DistrictFacade.HasDistanceGraph(memberLayer.InternalLayer);
			frmGenerate dlg = new frmGenerate(memberLayer, workLayer.Map, hasGraph);
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;

			Point[] locations = null;
			double[] weights = null;
			string[] names = null;
			if (dlg.UseLocationLayer && dlg.LocationLayer != null)
				GetLocations(dlg.LocationLayer.Layer, dlg.WeightColumnKey, out locations, out weights, out names);

			Generate(memberLayer, hasGraph && dlg.UseInfrastructureData, dlg.RegionCount, dlg.ColumnKeys, dlg.ColumnWeights,
				dlg.Tolerance, dlg.BorderLayer, dlg.BorderWeight, dlg.Pattern, dlg.KeepNextLayer, locations, weights, names);
		}

		/// <summary>
		/// Assigns the objects of the member layer to regionCount new territories (owners), balanced
		/// on the given columns. With locations, one territory grows around each location instead.
		/// </summary>
		internal void Generate(Layer memberLayer, bool useGraph, int regionCount, string[] columnKeys, double[] columnWeights,
			double tolerance, Layer borderLayer, double borderWeight, string pattern, bool keepNextLayer,
			Point[] locations, double[] weights, string[] names)
		{
			IDistrictLayer districtLayer = CreateDistrictLayer(memberLayer, useGraph, columnKeys, columnWeights, tolerance);
			districtLayer.OwnerNamePattern = pattern;
			if (borderLayer != null)
				districtLayer.SetStructuringRegionObjectiveWeight(borderLayer.InternalLayer, borderWeight);

			if (locations != null)
				districtLayer.Generate(locations.Length, locations, weights, names, keepNextLayer);
			else
				districtLayer.Generate(regionCount, keepNextLayer);
		}

		/// <summary>
		/// The centroids, weights (1 without a weight column) and IDs of the objects of a location
		/// layer.
		/// </summary>
		private static void GetLocations(Layer locationLayer, string weightColumnKey, out Point[] locations, out double[] weights, out string[] names)
		{
			int count = locationLayer.ObjectCount;
			int weightColumn = -1;
			for (int i = 0; i < locationLayer.Columns.Count; i++)
			{
				if (locationLayer.Columns[i].Key == weightColumnKey)
					weightColumn = i;
			}
			locations = new Point[count];
			weights = new double[count];
			names = new string[count];
			for (int i = 0; i < count; i++)
			{
				locations[i] = locationLayer.GetObjectCentroid(i);
				weights[i] = weightColumn < 0 ? 1.0 : Convert.ToDouble(locationLayer.GetValue(i, weightColumn));
				names[i] = locationLayer.GetFormattedValue(i, locationLayer.IdColumn.Index);
			}
		}

		/// <summary>
		/// Builds a district layer on the member layer with the objective columns and their
		/// weights.
		/// </summary>
		private IDistrictLayer CreateDistrictLayer(Layer memberLayer, bool useGraph, string[] columnKeys, double[] columnWeights, double tolerance)
		{
			IDistrictLayer districtLayer = useGraph
				? DistrictFacade.CreateDistrictLayer(DistrictFacade.LoadDistanceGraph(memberLayer.InternalLayer))
				: DistrictFacade.CreateDistrictLayer(memberLayer.InternalLayer);
			districtLayer.Tolerance = tolerance;
			for (int i = 0; i < columnKeys.Length; i++)
				districtLayer.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(columnKeys[i]), columnWeights[i]);
			return districtLayer;
		}

		private void mcOptimize()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			bool hasGraph = DistrictFacade.HasDistanceGraph(memberLayer.InternalLayer);
			frmOptimize dlg = new frmOptimize(memberLayer, workLayer.Map, hasGraph);
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;
			IDistrictLayer districtLayer = CreateDistrictLayer(memberLayer, hasGraph && dlg.UseInfrastructureData, dlg.ColumnKeys, dlg.ColumnWeights, dlg.Tolerance);
			if (dlg.BorderLayer != null)
				districtLayer.SetStructuringRegionObjectiveWeight(dlg.BorderLayer.InternalLayer, dlg.BorderWeight);
			// Only the selected owners are optimized when the work layer is the owner layer and
			// owners are selected.
			bool useOwnerSelection = !workLayer.Layer.IsBaseLayer && workLayer.Layer.SelectedKeys.Length > 0;
			if (dlg.UseCustomerDisruption)
				districtLayer.Optimize(useOwnerSelection, DistrictTools.ToBackendColumnKey(dlg.DisruptionColumnKey), dlg.MaxDisruptionValue, dlg.KeepNextLayer);
			else
				districtLayer.Optimize(useOwnerSelection, dlg.KeepNextLayer);
		}

		private void mcSplitMerge()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			if (workLayer.Layer.IsBaseLayer || workLayer.Layer.SelectedKeys.Length == 0)
			{
				MessageBox.Show(StringTable.Get("Msg_SelectOwners"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			bool hasGraph = DistrictFacade.HasDistanceGraph(memberLayer.InternalLayer);
			frmSplitMerge dlg = new frmSplitMerge(memberLayer, hasGraph);
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;
			IDistrictLayer districtLayer = CreateDistrictLayer(memberLayer, hasGraph && dlg.UseInfrastructureData, dlg.ColumnKeys, dlg.ColumnWeights, dlg.Tolerance);
			districtLayer.OwnerNamePattern = dlg.Pattern;
			districtLayer.SplitMerge(workLayer.Layer.SelectedKeys, dlg.RegionCount, dlg.KeepNextLayer);
		}

		private void mcGenerateRadius()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			bool hasGraph = DistrictFacade.HasDistanceGraph(memberLayer.InternalLayer);
			frmGenerateWithRadius dlg = new frmGenerateWithRadius(workLayer, hasGraph);
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;
			double[] weights = new double[dlg.ColumnKeys.Length];
			for (int i = 0; i < weights.Length; i++)
				weights[i] = 1;
			IDistrictLayer districtLayer = CreateDistrictLayer(memberLayer, hasGraph && dlg.UseInfrastructureData, dlg.ColumnKeys, weights, 0);
			Layer locationLayer = _RegioApp.Project.Layers[dlg.LocationLayerKey];
			districtLayer.GenerateFromDistance(locationLayer.InternalLayer, DistrictTools.ToBackendColumnKey(dlg.LocationNameColumnKey), dlg.MaxDistance, dlg.ColumnMaxValues);
		}

		private void mcSetOwnerNames()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			if (memberLayer.OwnerLayer == null)
			{
				MessageBox.Show(StringTable.Get("Msg_NoOwnerLayer"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			List<Layer> pointLayers = new List<Layer>();
			foreach (MapLayer ml in workLayer.Map.MapLayers)
			{
				if (ml.Layer.Type == LayerType.Point && !pointLayers.Contains(ml.Layer))
					pointLayers.Add(ml.Layer);
			}
			frmSetOwnerNames dlg = new frmSetOwnerNames(memberLayer.OwnerLayer, pointLayers);
			if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
				return;
			IDistrictLayer districtLayer = DistrictFacade.CreateDistrictLayer(GetMemberLayer(dlg.TargetLayer).InternalLayer);
			districtLayer.OwnerNamePattern = dlg.RegionPattern;
			Interfaces.ILayer[] nameLayers = new Interfaces.ILayer[dlg.PointLayers.Length];
			int[] nameColumns = new int[dlg.ColumnKeys.Length];
			for (int i = 0; i < nameLayers.Length; i++)
				nameLayers[i] = dlg.PointLayers[i].InternalLayer;
			for (int i = 0; i < nameColumns.Length; i++)
				nameColumns[i] = DistrictTools.ToBackendColumnKey(dlg.ColumnKeys[i]);
			districtLayer.AutoNameOwners(nameLayers, nameColumns);
		}

		private void mcSuggestions()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			Layer memberLayer = GetMemberLayer(workLayer);
			if (memberLayer.OwnerLayer == null)
			{
				MessageBox.Show(StringTable.Get("Msg_NoOwnerLayer"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			_SuggestionDistrictLayer = DistrictFacade.CreateDistrictLayer(memberLayer.InternalLayer);
			List<string> columnKeys = new List<string>();
			for (int i = 0; i < memberLayer.Columns.Count; i++)
			{
				if (memberLayer.Columns[i].Type != LayerColumnType.String)
					columnKeys.Add(memberLayer.Columns[i].Key);
			}
			_GuiController.SetSuggestionListMenu();
			_SuggestionsForm = new frmSuggestions(this, workLayer, GuiComponentAccessor.Instance.MdiParent as Form, memberLayer, columnKeys.ToArray(), DistrictFacade);
			_SuggestionsForm.Show();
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
