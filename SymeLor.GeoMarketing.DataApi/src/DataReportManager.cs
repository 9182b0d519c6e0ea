/*
 * Builds a multi-section data report about a source layer, an optional separate target layer and
 * an optional compare layer, and renders it into a stream. RenderReport walks the ordered Content
 * names ("map", "summary", "chart", "list") and, for each enabled one, starts a page section and
 * calls the matching Insert method. Those methods read the shared state set up beforehand through
 * the constructor and properties: layers, selected object keys, per-group statistics in
 * ColumnGroupProperties, and the compacted array of up to four calculations. The map is drawn by
 * copying the source layout's first map into a temporary layout. Charts are drawn off-screen with
 * an UltraChart into bitmaps, then added to the report container. Progress is advanced after each
 * finished section and on each map draw callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using System.Text;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;

using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Resources.Appearance;
using System.Data;
using Infragistics.Win.UltraWinChart;
using System.Windows.Forms;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.DataApi
{
	/// <summary>
	/// Each instance holds one report's configuration; RenderReport reads it and does not reset it,
	/// so the same instance can render again with the same or changed settings.
	/// </summary>
	internal class DataReportManager
	{
		/// <summary>
		/// Full opacity, used as the alpha for every grid line and for the chart colour model in
		/// GetChart.
		/// </summary>
		private const byte ALPHA_LEVEL = 255;
		/// <summary>
		/// Font family for the axis series labels set up in GetChart, before they are replaced by
		/// the fonts from the report settings.
		/// </summary>
		private const string FONT_NAME = "Arial";
		/// <summary>
		/// Axis background colour of every chart; it has the same value as CHART_COLOR, which fills
		/// the chart's paint element.
		/// </summary>
		private static readonly Color BACKGROUND_COLOR = Color.FromArgb(255, 248, 220);
		private static readonly Color CHART_COLOR = Color.FromArgb(255, 248, 220);
		private static readonly Color MAJOR_GRID_COLOR = Color.Gainsboro;
		private static readonly Color MINOR_GRID_COLOR = Color.LightGray;

		/// <summary>
		/// Layer whose objects were selected; every section in RenderReport is skipped while this,
		/// the target layer or the source key selection is missing.
		/// </summary>
		private Layer _SourceLayer;
		/// <summary>
		/// Layer whose objects are listed and counted; it may be the same instance as the source
		/// layer, and several methods then fall back to the source keys.
		/// </summary>
		private Layer _TargetLayer;
		/// <summary>
		/// Optional third layer; when set, its selection is painted first on the map and its name
		/// labels the comparison rows in the statistics tables.
		/// </summary>
		private Layer _CompareLayer;
		private Layout _Layout;
		/// <summary>
		/// Keys of the selected source objects; keys that GetObjectIndex reports as negative are
		/// skipped when table rows are written.
		/// </summary>
		private int[] _SourceObjectKeys;
		private int[] _TargetObjectKeys;
		private int[] _CompareObjectKeys;
		/// <summary>
		/// Optional list column widths, indexed by a target column's Index and not by its position
		/// in the list configuration.
		/// </summary>
		private float[] _TargetColumnWidths;
		/// <summary>
		/// Statistics of the compare layer, matched to the main groups by GroupKey in
		/// FindGroupInCompare.
		/// </summary>
		private ColumnGroupProperties[] _CompareGroups;
		/// <summary>
		/// Per-group statistics that drive the summary tables and the charts; it must be non-null
		/// when a summary or chart section is rendered, because both enumerate it.
		/// </summary>
		private ColumnGroupProperties[] _GroupProperties;
		/// <summary>
		/// Always four entries after the main constructor, with the chosen calculations first and
		/// Calculations.None after them, so table columns one to four map to indices 0 to 3.
		/// </summary>
		private Calculations[] _Calculations;
		/// <summary>
		/// Must be set before RenderReport produces any section, because each produced section
		/// increments its Value.
		/// </summary>
		private Progress _Progress;
		private ReportTargetConfiguration _ReportTargetConfiguration;

		private bool _ShowSummary = true;
		private bool _ShowMap = true;
		private bool _ShowChart = true;
		private bool _ShowList = true;
		/// <summary>
		/// Default section order; RenderReport follows this array, so reordering or omitting names
		/// changes or removes pages, and unknown names are ignored.
		/// </summary>
		private string[] _Content = new string[] { "map", "summary", "chart", "list" };

		private delegate void EmptyDelegate();

		/// <summary>
		/// Only checks the "Data" feature; layers, keys and the other inputs must then be supplied
		/// through the properties before rendering.
		/// </summary>
		public DataReportManager()
		{
			// Throws NotSupportedException when the feature manager does not report the "Data"
			// feature, so no instance exists without it.
			if (!FeatureManager.SupportsFeature("Data"))
			{
				throw new NotSupportedException("Data browser not supported");
			}
		}

		#region "Query"

		/// <summary>
		/// Stores the layers, layout and selections and compacts the calculation choices;
		/// calculations must have at least four entries, and only the first four are read.
		/// </summary>
		public DataReportManager(Layer sourceLayer, Layer targetLayer, Layout layout,
							int[] sourceObjectKeys, int[] targetObjectKeys,
							Calculations[] calculations)
		{
			if (!FeatureManager.SupportsFeature("Data"))
			{
				throw new NotSupportedException("Data browser not supported");
			}
			_SourceLayer = sourceLayer;
			_TargetLayer = targetLayer;
			_Layout = layout;
			_SourceObjectKeys = sourceObjectKeys;
			_TargetObjectKeys = targetObjectKeys;

			// Moves the non-None choices to the front, keeping their order. Example: [None, Sum,
			// None, Avg] becomes [Sum, Avg, None, None], so the statistics tables have no empty
			// columns between filled ones.
			_Calculations = new Calculations[4];
			int nextEntry = 0;
			for (int i = 0; i < 4; i++)
			{
				if (calculations[i] != Calculations.None)
				{
					_Calculations[nextEntry] = calculations[i];
					nextEntry++;
				}
			}
			// Fills the slots after the last chosen calculation with None; GetCalculationName then
			// returns an empty header for them and GetValueString returns empty cells.
			for (; nextEntry < 4; nextEntry++)
			{
				_Calculations[nextEntry] = Calculations.None;
			}
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Shared progress object; RenderReport and DrawFeedback both advance it and pass it to
		/// Raise_ProgressStep.
		/// </summary>
		public Progress Progress
		{
			get { return _Progress; }
			set { _Progress = value; }
		}

		public bool ShowSummary
		{
			get { return _ShowSummary; }
			set { _ShowSummary = value; }
		}

		public bool ShowChart
		{
			get { return _ShowChart; }
			set { _ShowChart = value; }
		}

		public bool ShowList
		{
			get { return _ShowList; }
			set { _ShowList = value; }
		}

		public bool ShowMap
		{
			get { return _ShowMap; }
			set { _ShowMap = value; }
		}

		public Layer SourceLayer
		{
			get { return _SourceLayer; }
			set { _SourceLayer = value; }
		}

		public Layer TargetLayer
		{
			get { return _TargetLayer; }
			set { _TargetLayer = value; }
		}

		public Layer CompareLayer
		{
			get { return _CompareLayer; }
			set { _CompareLayer = value; }
		}

		/// <summary>
		/// Layout whose first page's first map is copied for the report map; InsertMap also reads
		/// its extended map rectangle.
		/// </summary>
		public Layout Layout
		{
			get { return _Layout; }
			set { _Layout = value; }
		}

		public int[] SourceObjectKeys
		{
			get { return _SourceObjectKeys; }
			set { _SourceObjectKeys = value; }
		}

		public int[] TargetObjectKeys
		{
			get { return _TargetObjectKeys; }
			set { _TargetObjectKeys = value; }
		}

		/// <summary>
		/// When left null, InsertList computes its own widths instead of reading these.
		/// </summary>
		public float[] TargetColumnWidths
		{
			get { return _TargetColumnWidths; }
			set { _TargetColumnWidths = value; }
		}

		public int[] CompareObjectKeys
		{
			get { return _CompareObjectKeys; }
			set { _CompareObjectKeys = value; }
		}

		/// <summary>
		/// Compare statistics per group; null means no comparison rows or compare series are added
		/// anywhere.
		/// </summary>
		public ColumnGroupProperties[] CompareGroups
		{
			get { return _CompareGroups; }
			set { _CompareGroups = value; }
		}

		public ColumnGroupProperties[] GroupProperties
		{
			get { return _GroupProperties; }
			set { _GroupProperties = value; }
		}

		/// <summary>
		/// Ordered section names read by RenderReport; the same name listed twice produces that
		/// section twice.
		/// </summary>
		public string[] Content
		{
			get { return _Content; }
			set { _Content = value; }
		}

		/// <summary>
		/// Must be set before a "list" section is rendered, because InsertList sizes its table from
		/// ListColumnKeys.
		/// </summary>
		public ReportTargetConfiguration ReportTargetConfiguration
		{
			get { return _ReportTargetConfiguration; }
			set { _ReportTargetConfiguration = value; }
		}

		#endregion

		#region "Run"

		/// <summary>
		/// Builds the whole report in one pass over Content, then renders it into the stream. The
		/// container is disposed when the using block ends, also when a section throws.
		/// </summary>
		public void RenderReport(Stream stream)
		{
			using (ReportContainer container = ReportManager.Instance.CreateReport(GuiComponentAccessor.Instance.RegioApplication))
			{
				// True only directly after a map section; a following summary then goes onto the
				// map's page instead of opening a new one.
				bool mapAdded = false;

				for (int i = 0; i < _Content.Length; i++)
				{
					switch (_Content[i])
					{
						// The map and every other section need both layers and at least one
						// selected source key; otherwise the name is skipped without output or
						// progress.
						case "map":
							if ((_SourceLayer != null) && (_TargetLayer != null) &&
								(_SourceObjectKeys != null) && (_SourceObjectKeys.Length > 0) && (_ShowMap))
							{
								AddSection(container, false);
								mapAdded = true;
								InsertMap(container);
								_Progress.Value++;
								GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(_Progress);
							}

							break;

						case "summary":
							if ((_SourceLayer != null) && (_TargetLayer != null) &&
								(_SourceObjectKeys != null) && (_SourceObjectKeys.Length > 0) && (_ShowSummary))
							{
								// The summary is written only when at least one group is flagged
								// ShowInStatistics, so a summary page is never opened with nothing
								// to fill it.
								bool containsValues = false;

								foreach (ColumnGroupProperties group in _GroupProperties)
								{
									if (group.ShowInStatistics)
									{
										containsValues = true;
										break;
									}
								}

								if (containsValues)
								{
									if (mapAdded == false)
									{
										AddSection(container, false);
									}
									// Fixed order within the summary: abstract, statistics,
									// ranges, categories. Each table method checks on its own
									// whether it has anything to show.
									InsertAbstract(container);
									InsertStatistics(container);
									InsertRanges(container);
									InsertCategories(container);
									// Cleared so that a second summary entry in Content opens its
									// own section.
									mapAdded = false;
									_Progress.Value++;
									GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(_Progress);
								}
							}
							break;

						case "chart":
							// Cleared before the checks, so a map followed by a chart and then a
							// summary gives the summary a new section even when the chart is
							// skipped.
							mapAdded = false;
							if ((_SourceLayer != null) && (_TargetLayer != null) &&
								(_SourceObjectKeys != null) && (_SourceObjectKeys.Length > 0) && (_ShowChart))
							{
								AddSection(container, false);
								InsertChart(container);
								_Progress.Value++;
								GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(_Progress);
							}
							break;

						case "list":
							mapAdded = false;
							if ((_SourceLayer != null) && (_TargetLayer != null) &&
								(_SourceObjectKeys != null) && (_SourceObjectKeys.Length > 0) && (_ShowList))
							{
								// The list is the only section laid out in landscape, giving the
								// wider table more room.
								AddSection(container, true);
								InsertList(container);
								_Progress.Value++;
								GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(_Progress);
							}
							break;
					}
				}

				// Runs after every requested section has been added, so the stream receives
				// nothing until the whole report is built.
				container.RenderReport(stream);
			}
		}

		/// <summary>
		/// Returns the first compare group with the same GroupKey, or null when there are no
		/// compare groups or none has that key.
		/// </summary>
		private ColumnGroupProperties FindGroupInCompare(ColumnGroupProperties gp)
		{
			if (_CompareGroups == null)
			{
				return null;
			}
			foreach (ColumnGroupProperties item in _CompareGroups)
			{
				if (item.GroupKey == gp.GroupKey)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the overview map heading and a map bitmap whose pixel size comes from the
		/// configured map size and bitmap resolution.
		/// </summary>
		private void InsertMap(ReportContainer container)
		{
			// The DPI-Value for the map
			int resolution = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution;

			container.AddGap(5f);
			container.AddHeading2(DataManager.StringTable.Get("DataBrowserPdfOverviewMap"));
			container.AddGap(5f);

			// Get the size of the map
			int bitmapWidth, bitmapHeight;
			{
				Size reportMapSize = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().MapSize;
				bitmapWidth = (int)UnitConverter.MmToPixel(reportMapSize.Width, resolution);
				bitmapHeight = (int)UnitConverter.MmToPixel(GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().MapSize.Height, resolution);
			}
			float bitmapRatio = (float)bitmapWidth / bitmapHeight;

			Bitmap bitmap = new Bitmap(bitmapWidth, bitmapHeight);
			// The source map's extended rectangle goes to DrawLayoutToBitmap as the reference size
			// for rescaling the map.
			RECTANGLE rect = _Layout.InternalLayout.ExtendedMapRectangle;

			DrawLayoutToBitmap(bitmap, rect);

			container.AddBitmap(bitmap, resolution, null);
		}

		/// <summary>
		/// Copies the source layout's first map into a temporary layout, sizes it to the report map
		/// size, rescales it to the extent of the source rectangle, colours the selections and
		/// draws the page into the bitmap.
		/// </summary>
		private void DrawLayoutToBitmap(Bitmap bitmap, RECTANGLE origRect)
		{
			ILayout iLayout = null;
			bool openTemp = false;
			Layout layout = null;
			try
			{
				// The virtual layout is as wide as the first section of the source layout, and its
				// height is three quarters of that width.
				iLayout = GuiComponentAccessor.Instance.RegioApplication.Project.InternalProject.CreateVirtualLayout(new Size(_Layout.GetSections()[0].Width, (int)(_Layout.GetSections()[0].Width / 4 * 3)), 0, 0);

				layout = GuiComponentAccessor.Instance.RegioApplication.Project.CreateTempLayout(iLayout);
				// The temporary layout's resource is loaded only when not already open, and
				// openTemp records this so that only a resource loaded here is closed in the
				// finally block.
				if (!layout.IsLocalOpen)
				{
					layout.Project.LoadResource(layout);
					openTemp = true;
				}

				using (MemoryStream ms = new MemoryStream())
				{
					// Serialises only the first map of the source layout's first page, identified
					// by its key, so no other page element is copied.
					this._Layout.SaveElementsToStream(ms, new int[] { this._Layout.GetFirstPage().Maps[0].Key });
					ms.Flush();
					// Rewinds the stream after writing, because InsertElementsFromStream reads
					// from the current position.
					ms.Position = 0;

					LayoutElement[] importedElements = layout.GetFirstPage().InsertElementsFromStream(ms);
					// Stretches the imported map over the full page section, passing the top edge
					// as the larger y value and the bottom as 0, the same order used for the map
					// rectangle below.
					importedElements[0].Rectangle = new RECTANGLE(0, layout.GetFirstPage().Section.Height, layout.GetFirstPage().Section.Width, 0);
				}
				// A transparent pen hides the map frame in the rendered bitmap.
				layout.GetFirstPage().Maps[0].Pen = new RgPen(Color.Transparent);
				float bitmapRatio = (float)layout.GetFirstPage().Section.Width / layout.GetFirstPage().Section.Height;

				using (Graphics g = Graphics.FromImage(bitmap))
				{
					ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();

					Section section = layout.GetFirstPage().Section;

					// The section becomes the configured map size times 100, e.g. a 180 × 120 map
					// size gives an 18000 × 12000 section.
					section.Size = new Size(settings.MapSize.Width * 100, settings.MapSize.Height * 100);
					Map map = layout.GetFirstPage().Maps[0];

					int xLoc = 0;
					// The map spans the section with 1 subtracted from the far edges, from x 0 to
					// width*100-1 and from y height*100-1 down to 0.
					int yLoc = settings.MapSize.Height * 100 - 1;

					map.Rectangle = new RECTANGLE(xLoc, yLoc, settings.MapSize.Width * 100 - 1, 0);

					RECTANGLE mapRect = layout.GetFirstPage().Maps[0].Rectangle;

					// The scale factor compares the larger side of the source rectangle with the
					// same side of the new map. Example: a source width of 4000 against a new
					// width of 17999 gives about 0.222, and the source scale times that factor
					// becomes the new map's scale.
					float factor = 1F;
					if (origRect.AbsWidth > origRect.AbsHeight)
					{
						factor = (float)origRect.AbsWidth / mapRect.AbsWidth;
					}
					else
					{
						factor = (float)origRect.AbsHeight / mapRect.AbsHeight;

					}
					layout.GetFirstPage().Maps[0].Scale = _Layout.GetFirstPage().Maps[0].Scale * factor;
					// Uses the same central point as the source map, so both maps are centred on
					// the same location.
					layout.GetFirstPage().Maps[0].CentralPoint = _Layout.GetFirstPage().Maps[0].CentralPoint;

					MapSelectionPane pane = layout.GetFirstPage().Maps[0].CreateMapSelectionPane();

					Color[] colors = new Color[] {Color.FromArgb(100, Color.LightGreen),
																									 Color.FromArgb(128, Color.Red),
																									 Color.FromArgb(128, Color.LightBlue),
																									 Color.FromArgb(128, Color.Yellow)};

					// Colours are assigned in order: compare first when present, then source, then
					// target. Without a compare layer the source is light green and the target
					// red; with one the compare is light green, the source red and the target
					// light blue.
					int colorOffset = 0;
					if (_CompareLayer != null)
					{
						pane.SetSelection(_CompareLayer,
															_CompareObjectKeys);
						pane.SetColor(_CompareLayer,
													colors[colorOffset]);
						colorOffset++;

					}
					pane.SetSelection(_SourceLayer,
														_SourceObjectKeys);
					pane.SetColor(_SourceLayer,
												colors[colorOffset]);
					colorOffset++;
					// The target selection is painted only when its layer key differs from the
					// source's; otherwise the source selection already covers it.
					if (_TargetLayer.Key != _SourceLayer.Key)
					{
						pane.SetSelection(_TargetLayer,
															_TargetObjectKeys);
						pane.SetColor(_TargetLayer,
													colors[colorOffset]);
					}

					// DrawFeedback is passed as the drawing callback, so progress can move while
					// the map is being drawn.
					layout.GetFirstPage().DrawTo(g, new RECTANGLE(0, 0, bitmap.Size.Width - 1, bitmap.Size.Height - 1), false, DrawFeedback);

				}
			}
			finally
			{
				// Runs even when copying or drawing throws, so a temporary layout opened here does
				// not stay open.
				if (openTemp)
				{
					layout.Project.CloseResource(layout);
				}
			}

		}

		/// <summary>
		/// Draw callback: raises Value by one while it is below Maximum, so repeated callbacks
		/// never push it past the maximum; it raises a progress step every time and always returns
		/// true.
		/// </summary>
		public bool DrawFeedback(RECTANGLE currentClipBox)
		{
			if (this._Progress.Value < this._Progress.Maximum)
				this._Progress.Value++;
			GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(_Progress);

			return true;
		}


		/// <summary>
		/// Writes the selection summary inside one container group: the source selection text, a
		/// two-column table of the selected objects, and the target selection text.
		/// </summary>
		private void InsertAbstract(ReportContainer container)
		{
			container.CreateGroup();
			container.AddGap(5f);
			container.AddHeading2(DataManager.StringTable.Get("DataBrowserPdfAbstract"));
			container.AddGap(5f);

			// The selection text receives the layer name, the number of selected keys and the
			// layer's total object count, all as strings.
			container.AddText(DataManager.StringTable.Get("DataBrowserPdfSelection",
																										_SourceLayer.Name,
																										_SourceObjectKeys.Length.ToString(),
																										_SourceLayer.ObjectCount.ToString()));

			// The second table column is the first column after index 0 whose type is String,
			// skipping the layer's OwnerColumn index; with no such column the second header and
			// all its cells stay empty.
			Column idColumn = _SourceLayer.IdColumn;
			Column ownerColumn = null;
			for (int i = 1; i < _SourceLayer.Columns.Count; i++)
			{
				if (i == _SourceLayer.OwnerColumn.Index)
				{
					continue;
				}
				if (this._SourceLayer.Columns[i].Type == LayerColumnType.String)
				{
					ownerColumn = _SourceLayer.Columns[i];
					break;
				}
			}
			string[] header = new string[2];
			header[0] = idColumn.Name;
			if (ownerColumn != null)
			{
				header[1] = ownerColumn.Name;
			}
			else
			{
				header[1] = "";
			}
			container.AddGap(5f);
			// A two-column table with no right-aligned column, spanning the full width of 100.
			container.AddTable(header,
													new bool[] { false, false },
													null,
													100F);

			string[] row = new string[2];
			for (int i = 0; i < _SourceObjectKeys.Length; i++)
			{
				// Objects whose key does not resolve to an index of 0 or more are left out, so the
				// row count can be lower than the key count.
				int objectIndex = _SourceLayer.GetObjectIndex(_SourceObjectKeys[i]);
				if (objectIndex >= 0)
				{
					row[0] = this._SourceLayer.GetFormattedValue(objectIndex, idColumn.Index);
					if (ownerColumn != null)
					{
						row[1] = this._SourceLayer.GetFormattedValue(objectIndex, ownerColumn.Index);
					}
					else
					{
						row[1] = "";
					}
					container.AddTableRow(row, null, false);
				}
			}
			container.CloseTable();
			container.AddGap(5f);
			// Counts the target keys only when the target layer is a different instance; when both
			// are the same, the source selection is reported as the target count.
			container.AddText(DataManager.StringTable.Get("DataBrowserPdfSelection",
																										_TargetLayer.Name,
																										(_TargetLayer != _SourceLayer ? _TargetObjectKeys : _SourceObjectKeys).Length.ToString(),
																										_TargetLayer.ObjectCount.ToString()));

			container.CloseGroup();

		}

		/// <summary>
		/// Writes the statistics table: a header row with the column name and the four calculation
		/// names, then for each qualifying group a highlighted title row followed by its value
		/// rows.
		/// </summary>
		private void InsertStatistics(ReportContainer container)
		{
			bool enabled = false;
			int i;
			for (i = 0; i < _GroupProperties.Length; i++)
			{
				if (_GroupProperties[i].ReportType == ColumnGroupReportType.Statistics)
				{
					if (_GroupProperties[i].ShowInStatistics == false)
					{
						break;
					}
					else
					{
						enabled = true;
						break;
					}
				}
			}
			if (!enabled)
			{
				return;
			}

			container.AddGap(5f);

			// Column widths 36 + 4 × 16 add up to 100, matching the total width passed to
			// AddTable.
			string[] header = new string[5];
			header[0] = DataManager.StringTable.Get("DataBrowserPdfColumnName");
			header[1] = GetCalculationName(_Calculations[0]);
			header[2] = GetCalculationName(_Calculations[1]);
			header[3] = GetCalculationName(_Calculations[2]);
			header[4] = GetCalculationName(_Calculations[3]);
			float[] widths = new float[] { 36, 16, 16, 16, 16 };
			bool[] aligns = new bool[] { false, true, true, true, true };

			ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
			// One highlight colour per table column, used only for the group title rows.
			Color[] highlight = new Color[] { settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight };

			container.AddTable(header,
													aligns,
													null,
													100F,
													widths,
													true);

			foreach (ColumnGroupProperties group in _GroupProperties)
			{
				if ((group.ReportType == ColumnGroupReportType.Statistics) && (group.ShowInStatistics))
				{
					// The title row carries only the group name, with empty cells under the
					// calculation columns.
					container.AddTableRow(new string[] { group.GroupName, "", "", "", "" }, highlight, false);

					InsertGroupIntoGrid(container, group, settings.GridCellBackground);
				}
			}
			container.CloseTable();
		}

		/// <summary>
		/// Writes the category table, the same way as the statistics table but for Distribution
		/// groups, with count and share columns.
		/// </summary>
		private void InsertCategories(ReportContainer container)
		{
			bool enabled = false;
			int i;
			for (i = 0; i < _GroupProperties.Length; i++)
			{
				if (_GroupProperties[i].ReportType == ColumnGroupReportType.Distribution)
				{
					if (_GroupProperties[i].ShowInStatistics == false)
					{
						break;
					}
					else
					{
						enabled = true;
						break;
					}
				}
			}
			if (!enabled)
			{
				return;
			}

			container.AddGap(5f);
			string[] header = new string[3];
			header[0] = DataManager.StringTable.Get("DataBrowserPdfColumnName");
			header[1] = DataManager.StringTable.Get("DataBrowserPdfCategoryCount");
			header[2] = DataManager.StringTable.Get("DataBrowserPdfCategoryPart");
			float[] widths = new float[] { 40F, 30F, 30F };
			bool[] aligns = new bool[] { false, true, true };

			ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
			Color[] highlight = new Color[] { settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight };


			container.AddTable(header,
													aligns,
													null,
													100F,
													widths,
													true);

			foreach (ColumnGroupProperties group in _GroupProperties)
			{
				if ((group.ReportType == ColumnGroupReportType.Distribution) && (group.ShowInStatistics))
				{
					container.AddTableRow(new string[] { group.GroupName, "", "" }, highlight, false);
					InsertGroupIntoGrid(container, group, settings.GridCellBackground);
				}
			}
			container.CloseTable();
		}

		/// <summary>
		/// Writes the value range table for Ranges groups, with lower bound, upper bound, count and
		/// share columns.
		/// </summary>
		private void InsertRanges(ReportContainer container)
		{
			bool enabled = false;
			int i;
			for (i = 0; i < _GroupProperties.Length; i++)
			{
				if (_GroupProperties[i].ReportType == ColumnGroupReportType.Ranges)
				{
					if (_GroupProperties[i].ShowInStatistics == false)
					{
						break;
					}
					else
					{
						enabled = true;
						break;
					}
				}
			}
			if (!enabled)
			{
				return;
			}

			container.AddGap(5f);

			string[] header = new string[4];
			header[0] = DataManager.StringTable.Get("DataBrowserPdfFrom");
			header[1] = DataManager.StringTable.Get("DataBrowserPdfTo");
			header[2] = DataManager.StringTable.Get("DataBrowserPdfCategoryCount");
			header[3] = DataManager.StringTable.Get("DataBrowserPdfCategoryPart");
			// The four widths add up to 100, and all four columns are right-aligned because each
			// holds a number.
			float[] widths = new float[] { 30F, 30F, 20F, 20F };
			bool[] aligns = new bool[] { true, true, true, true };

			ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
			Color[] highlight = new Color[] { settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight, settings.GridCellBackgroundHighlight };


			container.AddTable(header,
													aligns,
													null,
													100F,
													widths,
													true);

			foreach (ColumnGroupProperties group in _GroupProperties)
			{
				if ((group.ReportType == ColumnGroupReportType.Ranges) && (group.ShowInStatistics))
				{
					container.AddTableRow(new string[] { group.GroupName, "", "", "" }, highlight, false);
					InsertGroupIntoGrid(container, group, settings.GridCellBackground);
				}
			}
			container.CloseTable();
		}

		/// <summary>
		/// Writes the data rows of one group into the table already open, with a row layout that
		/// depends on the group's report type; any other report type writes nothing.
		/// </summary>
		private void InsertGroupIntoGrid(ReportContainer container, ColumnGroupProperties group, Color col)
		{
			if (group.ReportType == ColumnGroupReportType.Statistics)
			{
				// The name cell is white, and the value cells use the background colour passed in
				// by the caller.
				Color[] colors = new Color[] { Color.White, col, col, col, col };
				string[] sub = new string[5];
				// One row per column of the group, each with the four calculated values in the
				// order of _Calculations.
				for (int i = 0; i < group.ColumnNames.Length; i++)
				{
					sub[0] = group.ColumnNames[i];
					sub[1] = GetValueString(group, i, _Calculations[0]);
					sub[2] = GetValueString(group, i, _Calculations[1]);
					sub[3] = GetValueString(group, i, _Calculations[2]);
					sub[4] = GetValueString(group, i, _Calculations[3]);
					container.AddTableRow(sub, colors, false);
				}

				ColumnGroupProperties compareGroup = FindGroupInCompare(group);
				if (compareGroup != null)
				{
					// A label row naming the compare layer separates the comparison rows;
					// _CompareLayer must be set whenever compare groups are present.
					container.AddTableRow(new string[] { DataManager.StringTable.Get("CompareWith", _CompareLayer.Name), "", "", "", "" }, null, false);
					for (int i = 0; i < compareGroup.ColumnNames.Length; i++)
					{
						sub[0] = compareGroup.ColumnNames[i];
						sub[1] = GetValueString(compareGroup, i, _Calculations[0]);
						sub[2] = GetValueString(compareGroup, i, _Calculations[1]);
						sub[3] = GetValueString(compareGroup, i, _Calculations[2]);
						sub[4] = GetValueString(compareGroup, i, _Calculations[3]);
						container.AddTableRow(sub, colors, false);
					}
				}
			}
			else if (group.ReportType == ColumnGroupReportType.Distribution)
			{
				Color[] colors = new Color[] { Color.White, col, col };
				string[] sub = new string[3];
				// Each column's distribution becomes one row per category: the category key, its
				// count with thousands separators and no decimals, and its share of the column
				// total.
				for (int columnIndex = 0; columnIndex < group.ColumnNames.Length; columnIndex++)
				{
					int sum = 0;
					for (int entryIndex = 0; entryIndex < group.Distributions[columnIndex].Length; entryIndex++)
					{
						sum += group.Distributions[columnIndex][entryIndex].Value;
					}
					for (int entryIndex = 0; entryIndex < group.Distributions[columnIndex].Length; entryIndex++)
					{
						sub[0] = group.Distributions[columnIndex][entryIndex].Key;
						sub[1] = group.Distributions[columnIndex][entryIndex].Value.ToString("n0");
						// Share in percent with two decimals. Example: categories with counts 3
						// and 1 give a sum of 4, shown as 75.00 and 25.00.
						sub[2] = (100.0 * group.Distributions[columnIndex][entryIndex].Value / sum).ToString("n2");
						container.AddTableRow(sub, colors, false);
					}
				}
			}
			else if (group.ReportType == ColumnGroupReportType.Ranges)
			{
				Color[] colors = new Color[] { Color.White, Color.White, col, col };
				string[] sub = new string[4];
				for (int columnIndex = 0; columnIndex < group.ColumnNames.Length; columnIndex++)
				{
					// One row per range of each column; the total is summed over all ranges of
					// that column before each row's share is computed.
					for (int entryIndex = 0; entryIndex < group.Ranges[columnIndex].Length; entryIndex++)
					{
						int sum = 0;
						for (int entryIndex2 = 0; entryIndex2 < group.Ranges[columnIndex].Length; entryIndex2++)
						{
							sum += group.Ranges[columnIndex][entryIndex2].Value;
						}

						// Bounds use the column's decimal count, so for Decimals 2 the "n2" format
						// writes the low value 1234.5 as 1,234.50 in a culture with comma
						// grouping.
						sub[0] = group.Ranges[columnIndex][entryIndex].Key.LowValue.ToString("n" + group.Decimals[columnIndex]);
						sub[1] = group.Ranges[columnIndex][entryIndex].Key.HighValue.ToString("n" + group.Decimals[columnIndex]);
						sub[2] = group.Ranges[columnIndex][entryIndex].Value.ToString();
						sub[3] = (100.0 * group.Ranges[columnIndex][entryIndex].Value / sum).ToString("n2");
						container.AddTableRow(sub, colors, false);
					}
				}
			}
		}

		/// <summary>
		/// Selects the statistic array for the calculation and formats the column's entry with the
		/// group's decimals; both percentage kinds always use two decimals.
		/// </summary>
		private string GetValueString(ColumnGroupProperties group, int column, Calculations calculations)
		{
			switch (calculations)
			{
				case Calculations.Avg:
					return group.Avgs[column].ToString("n" + group.Decimals[column]);
				case Calculations.Density:
					return group.Density[column].ToString("n" + group.Decimals[column]);
				case Calculations.Max:
					return group.Maxs[column].ToString("n" + group.Decimals[column]);
				case Calculations.Median:
					return group.Medians[column].ToString("n" + group.Decimals[column]);
				case Calculations.Min:
					return group.Mins[column].ToString("n" + group.Decimals[column]);
				case Calculations.PercentageOfColumn:
					return group.PercentageOfColumn[column].ToString("n2");
				case Calculations.PercentageOfGroup:
					return group.PercentageOfGroup[column].ToString("n2");
				case Calculations.Quantil25:
					return group.Quantil25[column].ToString("n" + group.Decimals[column]);
				case Calculations.Quantil75:
					return group.Quantil75[column].ToString("n" + group.Decimals[column]);
				case Calculations.StandardDeviationAbs:
					return group.StandardDeviationAbs[column].ToString("n" + group.Decimals[column]);
				case Calculations.StandardDeviationRel:
					return group.StandardDeviationRel[column].ToString("n" + group.Decimals[column]);
				case Calculations.Sum:
					return group.Sums[column].ToString("n" + group.Decimals[column]);

				// None, and any calculation without a case here, gives an empty cell.
				case Calculations.None:
				default:
					return "";
			}

		}

		/// <summary>
		/// Looks up the header text under "DataBrowser" followed by the enum member name, e.g.
		/// Calculations.Sum looks up "DataBrowserSum"; None gives an empty header.
		/// </summary>
		private string GetCalculationName(Calculations calculations)
		{
			if (calculations != Calculations.None)
			{
				return DataManager.StringTable.Get("DataBrowser" + calculations);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Adds one numbered subsection per group flagged ShowInCharts: heading, chart bitmap,
		/// optional description, then a table of the group's values and the column descriptions as
		/// captions.
		/// </summary>
		private void InsertChart(ReportContainer container)
		{
			// Returns before adding the heading when no group is flagged, so no empty chart
			// heading appears.
			bool enabled = false;
			foreach (ColumnGroupProperties group in _GroupProperties)
			{
				if (group.ShowInCharts)
				{
					enabled = true;
					break;
				}
			}
			if (!enabled)
			{
				return;
			}

			container.AddHeading2(DataManager.StringTable.Get("DataBrowserDataGroups"));
			container.AddGap(5f);

			ReportSettings reportSettings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
			// The chart width is the smaller of the section width and the configured chart width,
			// converted to pixels at the bitmap resolution like the height.
			int chartWidth = (int)UnitConverter.MmToPixel(Math.Min((int)container.GetSectionWidth(), reportSettings.ChartSize.Width), reportSettings.BitmapsResolution);
			int chartHeight = (int)UnitConverter.MmToPixel(reportSettings.ChartSize.Height, reportSettings.BitmapsResolution);
			int chartNumber = 1;
			foreach (ColumnGroupProperties group in _GroupProperties)
			{
				if (group.ShowInCharts)
				{
					container.CreateGroup();
					container.AddHeading3(chartNumber + ") " + group.GroupName);
					chartNumber++;
					container.AddGap(5f);
					ColumnGroupProperties comparegp = FindGroupInCompare(group);

					// The last argument scales fonts and extents relative to 96 DPI; for example a
					// 300 DPI resolution gives 3.125.
					Bitmap diagram = GetChart(group, comparegp, chartWidth, chartHeight, reportSettings.BitmapsResolution / 96F);
					container.AddBitmap(diagram, reportSettings.BitmapsResolution, null);
					container.AddGap(5f);

					// Description lines are joined with line breaks into one text block, and
					// nothing is added for a null or empty description.
					if ((group.GroupDescription != null) && (group.GroupDescription.Length > 0))
					{
						StringBuilder sb = new StringBuilder();
						for (int i = 0; i < group.GroupDescription.Length; i++)
						{
							sb.AppendLine(group.GroupDescription[i]);
						}
						container.AddText(sb.ToString());
						container.AddGap(5f);
					}

					container.AddHeading4(DataManager.StringTable.Get("DataBrowserReportSelection"));
					container.AddGap(5f);

					// The table header depends on the group's report type and matches the one in
					// the summary tables, but the table is opened with false as the last argument
					// where the summary tables pass true.
					if (group.ReportType == ColumnGroupReportType.Statistics)
					{
						string[] header = new string[5];
						header[0] = DataManager.StringTable.Get("DataBrowserPdfColumnName");
						header[1] = GetCalculationName(_Calculations[0]);
						header[2] = GetCalculationName(_Calculations[1]);
						header[3] = GetCalculationName(_Calculations[2]);
						header[4] = GetCalculationName(_Calculations[3]);
						float[] widths = new float[] { 36, 16, 16, 16, 16 };
						bool[] aligns = new bool[] { false, true, true, true, true };

						container.AddTable(header,
																aligns,
																null,
																100F,
																widths,
																false);
					}
					else if (group.ReportType == ColumnGroupReportType.Distribution)
					{
						string[] header = new string[3];
						header[0] = DataManager.StringTable.Get("DataBrowserPdfColumnName");
						header[1] = DataManager.StringTable.Get("DataBrowserPdfCategoryCount");
						header[2] = DataManager.StringTable.Get("DataBrowserPdfCategoryPart");
						float[] widths = new float[] { 40F, 30F, 30F };
						bool[] aligns = new bool[] { false, true, true };

						container.AddTable(header,
																aligns,
																null,
																100F,
																widths,
																false);
					}
					else if (group.ReportType == ColumnGroupReportType.Ranges)
					{
						string[] header = new string[4];
						header[0] = DataManager.StringTable.Get("DataBrowserPdfFrom");
						header[1] = DataManager.StringTable.Get("DataBrowserPdfTo");
						header[2] = DataManager.StringTable.Get("DataBrowserPdfCategoryCount");
						header[3] = DataManager.StringTable.Get("DataBrowserPdfCategoryPart");
						float[] widths = new float[] { 30F, 30F, 20F, 20F };
						bool[] aligns = new bool[] { true, true, true, true };

						container.AddTable(header,
																aligns,
																null,
																100F,
																widths,
																false);
					}

					InsertGroupIntoGrid(container, group, GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().GridCellBackground);

					container.CloseTable();
					container.AddGap(5f);

					// Descriptions that are empty or whitespace only are skipped, so no empty
					// captions are written.
					foreach (string descr in group.ColumnDescriptions)
					{
						if (descr.Trim() != "")
						{
							container.AddCaption(descr);
						}
					}

					container.CloseGroup();
				}
			}
		}

		/// <summary>
		/// Writes the list table of the selected objects, with one column per key in the list
		/// configuration and one row per resolvable selected key.
		/// </summary>
		private void InsertList(ReportContainer container)
		{
			container.AddGap(5f);
			container.AddHeading2(DataManager.StringTable.Get("DataBrowserSelectedObjects"));
			string[] header = new string[_ReportTargetConfiguration.ListColumnKeys.Count];
			float[] widths = new float[_ReportTargetConfiguration.ListColumnKeys.Count];
			bool[] aligns = new bool[_ReportTargetConfiguration.ListColumnKeys.Count];
			// Without stored widths, the first column gets 14 and each other column gets a width
			// computed from the column count.
			if (_TargetColumnWidths == null)
			{
				for (int i = 0; i < _ReportTargetConfiguration.ListColumnKeys.Count; i++)
				{
					if (i == 0)
					{
						widths[i] = 14;
						aligns[i] = false;
					}
					else
					{
						widths[i] = 86f / _ReportTargetConfiguration.ListColumnKeys.Count - 1;
						aligns[i] = false;
					}
					header[i] = _TargetLayer.Columns[_ReportTargetConfiguration.ListColumnKeys[i]].Name;
				}
			}
			else
			{
				for (int i = 0; i < _ReportTargetConfiguration.ListColumnKeys.Count; i++)
				{
					// The stored width is read by the column's Index in the target layer, so
					// _TargetColumnWidths must be long enough for the largest Index listed.
					int origIndex = _TargetLayer.Columns[_ReportTargetConfiguration.ListColumnKeys[i]].Index;
					widths[i] = (float)(_TargetColumnWidths[origIndex]);
					aligns[i] = false;
					header[i] = _TargetLayer.Columns[_ReportTargetConfiguration.ListColumnKeys[i]].Name;
				}
			}
			container.AddGap(5f);
			container.AddTable(header,
													aligns,
													null,
													100F,
													widths,
													false);

			// Lists the target selection when the layers are different instances; otherwise it
			// lists the source selection, since both describe the same layer.
			if (SourceLayer != TargetLayer)
			{
				// Resolves all keys to object indices first; keys with a negative index are then
				// skipped and give no row.
				int[] targetIndices = new int[_TargetObjectKeys.Length];

				for (int i = 0; i < _TargetObjectKeys.Length; i++)
				{
					targetIndices[i] = _TargetLayer.GetObjectIndex(_TargetObjectKeys[i]);
				}

				for (int rowIndex = 0; rowIndex < targetIndices.Length; rowIndex++)
				{
					if (targetIndices[rowIndex] < 0)
					{
						continue;
					}
					string[] sub = new string[header.Length];
					for (int i = 0; i < header.Length; i++)
					{
						sub[i] = _TargetLayer.GetFormattedValue(targetIndices[rowIndex],
																										_TargetLayer.Columns[_ReportTargetConfiguration.ListColumnKeys[i]].Index);
					}
					// Unlike the summary tables, list rows pass true as the last argument of
					// AddTableRow.
					container.AddTableRow(sub, null, true);
				}
			}
			else
			{
				int[] sourceIndices = new int[_SourceObjectKeys.Length];

				for (int i = 0; i < _SourceObjectKeys.Length; i++)
				{
					sourceIndices[i] = _SourceLayer.GetObjectIndex(_SourceObjectKeys[i]);
				}

				for (int rowIndex = 0; rowIndex < sourceIndices.Length; rowIndex++)
				{
					if (sourceIndices[rowIndex] < 0)
					{
						continue;
					}
					string[] sub = new string[header.Length];
					for (int i = 0; i < header.Length; i++)
					{
						sub[i] = _SourceLayer.GetFormattedValue(sourceIndices[rowIndex],
																										_SourceLayer.Columns[_ReportTargetConfiguration.ListColumnKeys[i]].Index);
					}
					container.AddTableRow(sub, null, true);
				}
			}
			container.CloseTable();
		}

		/// <summary>
		/// Opens a new section, landscape 297 × 210 or portrait 210 × 297 (the A4 sizes), and gives
		/// it the standard header, a heading and a footer.
		/// </summary>
		private void AddSection(ReportContainer container, bool landscape)
		{
			if (landscape)
			{
				container.CreateNewSection(297f, 210f);
			}
			else
			{
				container.CreateNewSection(210f, 297f);
			}

			// Two different layers get the heading naming both target and source; otherwise the
			// single-layer heading names only the target layer.
			if ((TargetLayer != null) && (SourceLayer != null) && (TargetLayer != SourceLayer))
			{
				container.AddSymeLorHeader("", null);
				container.AddHeading2(DataManager.StringTable.Get("DataBrowserReportHeaderText", TargetLayer.Name, SourceLayer.Name));
			}
			else
			{
				container.AddSymeLorHeader("", null);
				container.AddHeading2(DataManager.StringTable.Get("DataBrowserReportHeaderTextSingle", TargetLayer.Name));
			}

			container.AddFooter();
		}

		/// <summary>
		/// Builds an UltraChart in memory for one group, applies the shared styling scaled by
		/// factor, fills a DataTable according to the chart type, draws it into a new bitmap and
		/// disposes the chart and the two settings fonts before returning.
		/// </summary>
		private Bitmap GetChart(ColumnGroupProperties group, ColumnGroupProperties compareGp, int pixelWidth, int pixelHeight, float factor)
		{
			PaintElement pe = new PaintElement();
			GradientEffect ge = new GradientEffect();
			View3DAppearance view = new View3DAppearance();
			UltraChart chart = new UltraChart();

			// General appearance 
			chart.Axis.BackColor = BACKGROUND_COLOR;
			pe.ElementType = PaintElementType.Color;
			pe.Fill = CHART_COLOR;
			chart.Axis.PE = pe;

			// Appearance of X-Axis
			chart.Axis.X.Extent = (int)(30F * factor);
			chart.Axis.X.Labels.HorizontalAlign = StringAlignment.Near;

			chart.Axis.X.Labels.ItemFormatString = "";
			chart.Axis.X.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.X.Labels.Orientation = TextOrientation.Horizontal;
			chart.Axis.X.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
			chart.Axis.X.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.X.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.X.Labels.VerticalAlign = StringAlignment.Center;
			// Only the X axis labels are hidden; the series labels under the columns still name
			// each row.
			chart.Axis.X.Labels.Visible = false;
			chart.Axis.X.LineThickness = (int)(1F * factor);
			chart.Axis.X.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.X.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.X.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.X.MajorGridLines.Visible = true;
			chart.Axis.X.Margin.Far.MarginType = LocationType.Percentage;
			chart.Axis.X.Margin.Far.Value = 10;
			chart.Axis.X.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.X.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.X.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.X.MinorGridLines.Visible = false;
			chart.Axis.X.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.X.Visible = true;

			// Appearance of X2-Axis
			chart.Axis.X2.Labels.HorizontalAlign = StringAlignment.Far;
			chart.Axis.X2.Labels.ItemFormatString = "<ITEM_LABEL>";
			chart.Axis.X2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.X2.Labels.Orientation = TextOrientation.Horizontal;
			chart.Axis.X2.Labels.SeriesLabels.Font = new Font(FONT_NAME, (float)10 * factor);
			chart.Axis.X2.Labels.SeriesLabels.FontColor = Color.Gray;
			chart.Axis.X2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
			chart.Axis.X2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.X2.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.X2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.X2.Labels.VerticalAlign = StringAlignment.Center;
			chart.Axis.X2.LineThickness = (int)(1F * factor);
			chart.Axis.X2.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.X2.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.X2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.X2.MajorGridLines.Visible = true;
			chart.Axis.X2.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.X2.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.X2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.X2.MinorGridLines.Visible = false;
			chart.Axis.X2.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.X2.Visible = false;

			// Appearance of Y-Axis
			chart.Axis.Y.Extent = (int)(50F * factor);
			chart.Axis.Y.Labels.HorizontalAlign = StringAlignment.Far;
			// Replaced at the end of this method by a format with a 0 before the decimal point.
			chart.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:###,###,###.##>";
			chart.Axis.Y.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Y.Labels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Y.Labels.SeriesLabels.Font = new Font(FONT_NAME, (float)10 * factor);
			chart.Axis.Y.Labels.SeriesLabels.FontColor = Color.DimGray;
			chart.Axis.Y.Labels.SeriesLabels.FormatString = "";
			chart.Axis.Y.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Far;
			chart.Axis.Y.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Y.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
			chart.Axis.Y.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Y.Labels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Y.LineThickness = (int)(1F * factor);
			chart.Axis.Y.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Y.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.Y.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Y.MajorGridLines.Visible = true;
			chart.Axis.Y.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Y.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.Y.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Y.MinorGridLines.Visible = false;
			chart.Axis.Y.TickmarkInterval = 40;
			chart.Axis.Y.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.Y.Visible = true;

			// Appearance of Y2-Axis
			chart.Axis.Y2.Labels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Y2.Labels.ItemFormatString = "<DATA_VALUE:###,###,###.##>";
			chart.Axis.Y2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Y2.Labels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Y2.Labels.SeriesLabels.Font = new Font(FONT_NAME, (float)10 * factor);
			chart.Axis.Y2.Labels.SeriesLabels.FontColor = Color.Gray;
			chart.Axis.Y2.Labels.SeriesLabels.FormatString = "";
			chart.Axis.Y2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Y2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Y2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
			chart.Axis.Y2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Y2.Labels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Y2.LineThickness = (int)(1F * factor);
			chart.Axis.Y2.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Y2.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.Y2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Y2.MajorGridLines.Visible = true;
			chart.Axis.Y2.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Y2.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.Y2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Y2.MinorGridLines.Visible = false;
			chart.Axis.Y2.TickmarkInterval = 40;
			chart.Axis.Y2.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.Y2.Visible = false;

			// Appearance of Z-Axis
			chart.Axis.Z.Labels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Z.Labels.ItemFormatString = "<ITEM_LABEL>";
			chart.Axis.Z.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Z.Labels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Z.Labels.SeriesLabels.Font = new Font(FONT_NAME, (float)10 * factor);
			chart.Axis.Z.Labels.SeriesLabels.FontColor = Color.DimGray;
			chart.Axis.Z.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Z.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Z.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Z.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Z.Labels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Z.LineThickness = (int)(1F * factor);
			chart.Axis.Z.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Z.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.Z.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Z.MajorGridLines.Visible = true;
			chart.Axis.Z.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Z.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.Z.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Z.MinorGridLines.Visible = false;
			chart.Axis.Z.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.Z.Visible = false;

			// Appearance of Z2-Axis
			chart.Axis.Z2.Labels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Z2.Labels.ItemFormatString = "";
			chart.Axis.Z2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Z2.Labels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Z2.Labels.SeriesLabels.Font = new Font(FONT_NAME, (float)10 * factor);
			chart.Axis.Z2.Labels.SeriesLabels.FontColor = Color.Gray;
			chart.Axis.Z2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
			chart.Axis.Z2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
			chart.Axis.Z2.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
			chart.Axis.Z2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Z2.Labels.VerticalAlign = StringAlignment.Center;
			chart.Axis.Z2.LineThickness = (int)(1F * factor);
			chart.Axis.Z2.MajorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Z2.MajorGridLines.Color = MAJOR_GRID_COLOR;
			chart.Axis.Z2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Z2.MajorGridLines.Visible = true;
			chart.Axis.Z2.MinorGridLines.AlphaLevel = ALPHA_LEVEL;
			chart.Axis.Z2.MinorGridLines.Color = MINOR_GRID_COLOR;
			chart.Axis.Z2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
			chart.Axis.Z2.MinorGridLines.Visible = false;
			chart.Axis.Z2.TickmarkStyle = AxisTickStyle.Smart;
			chart.Axis.Z2.Visible = false;

			chart.BackgroundImageLayout = ImageLayout.Center;
			chart.ColorModel.ModelStyle = ColorModels.CustomRandom;

			chart.ColorModel.AlphaLevel = ALPHA_LEVEL;
			chart.Data.ZeroAligned = true;
			chart.Location = new System.Drawing.Point(0, 0);
			chart.Name = "ultraChart1";
			chart.Size = new System.Drawing.Size(pixelWidth, pixelHeight);
			chart.TabIndex = 8;
			chart.Tooltips.HighlightFillColor = Color.DimGray;
			chart.Tooltips.HighlightOutlineColor = Color.DarkGray;
			view.XRotation = 128F;
			view.YRotation = 0F;
			chart.Transform3D = view;

			chart.Border.Thickness = 0;

			// Scales the title area from the chart's current extent value, so it grows at the same
			// rate as the fonts.
			chart.TitleTop.Extent = (int)(chart.TitleTop.Extent * factor);

			ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();

			// Label and legend fonts come from the report settings and replace the fixed-font
			// series label fonts set above; both are disposed after drawing.
			Font labelFont = new Font(settings.Chart1.FontFamily, settings.Chart1.Size * factor, settings.Chart1.Style);
			Color labelColor = settings.Chart1.ForeColor;
			Font titleFont = new Font(settings.Chart2.FontFamily, settings.Chart2.Size * factor, settings.Chart2.Style);
			Color titleColor = settings.Chart2.ForeColor;

			chart.Axis.X.Labels.Font = labelFont;
			chart.Axis.X2.Labels.Font = labelFont;
			chart.Axis.Y.Labels.Font = labelFont;
			chart.Axis.Y2.Labels.Font = labelFont;
			chart.Axis.Z.Labels.Font = labelFont;
			chart.Axis.Z2.Labels.Font = labelFont;
			chart.Axis.X.Labels.FontColor = labelColor;
			chart.Axis.X2.Labels.FontColor = labelColor;
			chart.Axis.Y.Labels.FontColor = labelColor;
			chart.Axis.Y2.Labels.FontColor = labelColor;
			chart.Axis.Z.Labels.FontColor = labelColor;
			chart.Axis.Z2.Labels.FontColor = labelColor;
			chart.PieChart.Labels.Font = labelFont;
			chart.PieChart.Labels.FontColor = labelColor;
			chart.DoughnutChart.Labels.Font = labelFont;
			chart.DoughnutChart.Labels.FontColor = labelColor;
			chart.Axis.X.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.X2.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.Y.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.Y2.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.Z.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.Z2.Labels.SeriesLabels.Font = labelFont;
			chart.Axis.X.Labels.SeriesLabels.FontColor = labelColor;
			chart.Axis.X2.Labels.SeriesLabels.FontColor = labelColor;
			chart.Axis.Y.Labels.SeriesLabels.FontColor = labelColor;
			chart.Axis.Y2.Labels.SeriesLabels.FontColor = labelColor;
			chart.Axis.Z.Labels.SeriesLabels.FontColor = labelColor;
			chart.Axis.Z2.Labels.SeriesLabels.FontColor = labelColor;
			chart.TitleTop.Font = titleFont;
			chart.TitleTop.FontColor = titleColor;
			chart.Legend.Font = titleFont;
			chart.Legend.FontColor = titleColor;

			chart.Legend.BackgroundColor = settings.ChartLegendBackground;
			chart.Legend.BorderColor = settings.ChartLegendBorder;

			// Bar charts plot each column's sum, with a second series of compare sums when a
			// compare group exists.
			if (group.ChartType == ColumnGroupChartType.Bar)
			{
				DataTable dataSource = new DataTable(group.GroupName);
				dataSource.Columns.Add("Data", typeof(string));
				dataSource.Columns.Add("Value", typeof(double));
				int i;
				if (compareGp != null)
				{
					dataSource.Columns.Add("Compare", typeof(double));
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						// The compare group is read at the same column index i, so it needs at
						// least as many entries as the main group.
						dataSource.Rows.Add(group.ColumnNames[i], group.Sums[i], compareGp.Sums[i]);
					}
				}
				else
				{
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						dataSource.Rows.Add(group.ColumnNames[i], group.Sums[i]);
					}
				}

				// An empty group gets one placeholder row with empty text and zeros, so the chart
				// is bound to at least one row.
				if (dataSource.Rows.Count == 0)
				{
					if (compareGp != null)
					{
						dataSource.Rows.Add("", 0, 0);
					}
					else
					{
						dataSource.Rows.Add("", 0);
					}
				}

				// With exactly one row, the X axis is fixed to a custom range from -2 to 3 instead
				// of an automatic range.
				if (dataSource.Rows.Count == 1)
				{
					chart.Axis.X.RangeType = AxisRangeType.Custom;
					chart.Axis.X.RangeMin = -2;
					chart.Axis.X.RangeMax = 3;
				}
				else
				{
					chart.Axis.X.RangeType = AxisRangeType.Automatic;
					chart.Axis.X.RangeMin = 0;
					chart.Axis.X.RangeMax = 0;

				}
				// All bars get the same first chart colour.
				chart.ColorModel.CustomPalette = GetChartPalette(false, dataSource.Rows.Count);
				chart.ColorModel.AlphaLevel = byte.MaxValue;
				chart.DataSource = dataSource;
				chart.DataBind();
				chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
				chart.Legend.Visible = false;
				chart.TitleTop.Text = (DataManager.StringTable.Get("DataBrowserDiagramAbsolute", group.GroupUnit));
				chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
				chart.Axis.X.Extent = (int)(30F * factor);
			}
			else if (group.ChartType == ColumnGroupChartType.Pie)
			{
				// Pie charts show each column's share of the group; their value columns are named
				// from the string table, unlike the fixed names of the other chart types.
				DataTable dataSource = new DataTable(group.GroupName);
				dataSource.Columns.Add("Data", typeof(string));
				dataSource.Columns.Add(DataManager.StringTable.Get("DataBrowserValue"), typeof(double));
				int i;
				if (compareGp != null)
				{
					dataSource.Columns.Add(DataManager.StringTable.Get("DataBrowserCompare"), typeof(double));
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						dataSource.Rows.Add(group.ColumnNames[i], group.PercentageOfGroup[i], compareGp.PercentageOfGroup[i]);
					}
				}
				else
				{
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						dataSource.Rows.Add(group.ColumnNames[i], group.PercentageOfGroup[i]);
					}
				}

				if (dataSource.Rows.Count == 0)
				{
					if (compareGp != null)
					{
						dataSource.Rows.Add("", 0, 0);
					}
					else
					{
						dataSource.Rows.Add("", 0);
					}
				}

				// Uses distinct repeating colours, one more than the row count.
				chart.ColorModel.CustomPalette = GetChartPalette(true, dataSource.Rows.Count + 1);
				chart.ColorModel.AlphaLevel = byte.MaxValue;
				chart.DataSource = dataSource;
				chart.DataBind();

				// Two columns mean no comparison and a plain pie; three columns produce a
				// concentric doughnut with the compare shares as a second ring.
				if (dataSource.Columns.Count == 2)
				{
					chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.PieChart;
					chart.PieChart.OthersCategoryText = DataManager.StringTable.Get("DataBrowserPieOthersText");
					chart.PieChart.StartAngle = 270;
				}
				else
				{
					chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.DoughnutChart;
					chart.DoughnutChart.OthersCategoryText = DataManager.StringTable.Get("DataBrowserPieOthersText");
					chart.DoughnutChart.Concentric = true;
					chart.DoughnutChart.StartAngle = 270;
					chart.DoughnutChart.ConcentricSpacing = 0.1F;
				}
				chart.Legend.Visible = true;
				chart.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramPie", group.GroupUnit);
				chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
				chart.Axis.X.Extent = (int)(30F * factor);
			}
			else if ((group.ChartType == ColumnGroupChartType.Deviation) || (group.ChartType == ColumnGroupChartType.Quantile))
			{
				// Box charts need five values per row: minimum, lower box edge, middle, upper box
				// edge and maximum, in the column order below.
				DataTable dataSource = new DataTable(group.GroupName);
				dataSource.Columns.Add("Data", typeof(string));
				dataSource.Columns.Add("Minimum", typeof(double));
				dataSource.Columns.Add("Avg-Def", typeof(double));
				dataSource.Columns.Add("Avg", typeof(double));
				dataSource.Columns.Add("Avg+Def", typeof(double));
				dataSource.Columns.Add("Maximum", typeof(double));

				int i;
				// The quantile variant fills the box with the 25% quantile, median and 75%
				// quantile.
				if (group.ChartType == ColumnGroupChartType.Quantile)
				{
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						dataSource.Rows.Add(group.ColumnNames[i], group.Mins[i], group.Quantil25[i], group.Medians[i], group.Quantil75[i], group.Maxs[i]);
						// Compare rows follow each main row and are added only when the compare
						// group has sums, labelled by the reference column name from the string
						// table.
						if ((compareGp != null) && (compareGp.Sums.Length > 0))
						{
							dataSource.Rows.Add(DataManager.StringTable.Get("DataBrowserRefColName", compareGp.ColumnNames[i]), compareGp.Mins[i], compareGp.Quantil25[i], compareGp.Medians[i], compareGp.Quantil75[i], compareGp.Maxs[i]);
						}
					}
					chart.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramQuantil", group.GroupUnit, group.ObjectNames[0]);
				}
				else
				{
					for (i = 0; i < group.ColumnNames.Length; i++)
					{
						// The deviation box spans the average ± the absolute standard deviation,
						// clipped to the minimum and maximum. Example: average 50, deviation 20,
						// minimum 40 and maximum 100 give a box from 40 to 70 around 50.
						dataSource.Rows.Add(group.ColumnNames[i], group.Mins[i],
																Math.Max(group.Mins[i], group.Avgs[i] - group.StandardDeviationAbs[i]), group.Avgs[i], Math.Min(group.Maxs[i], group.Avgs[i] + group.StandardDeviationAbs[i]), group.Maxs[i]);
						if ((compareGp != null) && (compareGp.Sums.Length > 0))
						{
							dataSource.Rows.Add(DataManager.StringTable.Get("DataBrowserRefColName", compareGp.ColumnNames[i]), compareGp.Mins[i],
																	Math.Max(compareGp.Mins[i], compareGp.Avgs[i] - compareGp.StandardDeviationAbs[i]), compareGp.Avgs[i], Math.Min(compareGp.Maxs[i], compareGp.Avgs[i] + compareGp.StandardDeviationAbs[i]), compareGp.Maxs[i]);

						}
					}
					chart.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramDeviation", group.GroupUnit, group.ObjectNames[0]);
				}

				if (dataSource.Rows.Count == 0)
				{
					// An empty table gets a single all-zero placeholder row with empty text.
					dataSource.Rows.Add("", 0, 0, 0, 0, 0);
				}

				if (dataSource.Rows.Count == 1)
				{
					chart.Axis.X.RangeType = AxisRangeType.Custom;
					chart.Axis.X.RangeMin = -2;
					chart.Axis.X.RangeMax = 3;
				}
				else
				{
					chart.Axis.X.RangeType = AxisRangeType.Automatic;
					chart.Axis.X.RangeMin = 0;
					chart.Axis.X.RangeMax = 0;
				}
				chart.ColorModel.CustomPalette = GetChartPalette(true, dataSource.Rows.Count + 1);
				chart.ColorModel.AlphaLevel = byte.MaxValue;
				chart.DataSource = dataSource;
				chart.DataBind();
				chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.BoxChart;
				chart.BoxChart.BoxWidthFactor = 0.8;
				chart.Legend.Visible = true;
				chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
				chart.Axis.X.Extent = (int)(30F * factor);
			}
			else if (group.ChartType == ColumnGroupChartType.Distribution)
			{
				// Distribution charts draw every category count of every column as its own bar, in
				// one series.
				DataTable dataSource = new DataTable(group.GroupName);
				dataSource.Columns.Add("Data", typeof(string));
				dataSource.Columns.Add("Value", typeof(int));

				for (int iColumn = 0; iColumn < group.ColumnNames.Length; iColumn++)
				{
					KeyValuePair<string, int>[] pairs = group.Distributions[iColumn];
					for (int iCategory = 0; iCategory < pairs.Length; iCategory++)
					{
						dataSource.Rows.Add(pairs[iCategory].Key, pairs[iCategory].Value);
					}
					// A blank row of value 0 separates the columns, but none follows the last.
					// Example: columns with 3 and 2 categories give 3 + 1 + 2 = 6 rows.
					if (iColumn < group.ColumnNames.Length - 1)
					{
						dataSource.Rows.Add("", 0);
					}
				}

				if (dataSource.Rows.Count == 0)
				{
					dataSource.Rows.Add("", 0);
				}

				if (dataSource.Rows.Count == 1)
				{
					chart.Axis.X.RangeType = AxisRangeType.Custom;
					chart.Axis.X.RangeMin = -2;
					chart.Axis.X.RangeMax = 3;
				}
				else
				{
					chart.Axis.X.RangeType = AxisRangeType.Automatic;
					chart.Axis.X.RangeMin = 0;
					chart.Axis.X.RangeMax = 0;
				}
				chart.ColorModel.CustomPalette = GetChartPalette(false, dataSource.Rows.Count);
				chart.ColorModel.AlphaLevel = byte.MaxValue;
				chart.DataSource = dataSource;
				chart.DataBind();
				chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
				chart.Legend.Visible = false;
				chart.TitleTop.Text = (DataManager.StringTable.Get("DataBrowserDiagramDistribution", group.ObjectNames[1]));
				// Above 20 rows the series labels are rotated to 335 degrees and the axis extent
				// and far margin are enlarged in pixels; up to 20 rows they stay vertical with a
				// 10 percent margin.
				if (dataSource.Rows.Count > 20)
				{
					chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.Custom;
					chart.Axis.X.Labels.SeriesLabels.OrientationAngle = 335;
					chart.Axis.X.Extent = (int)(100F * factor);
					chart.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
					chart.Axis.X.Margin.Far.Value = 130F * factor;
				}
				else
				{
					chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
					chart.Axis.X.Extent = (int)(30F * factor);
					chart.Axis.X.Margin.Far.MarginType = LocationType.Percentage;
					chart.Axis.X.Margin.Far.Value = 10;
				}
			}
			else if (group.ChartType == ColumnGroupChartType.Ranges)
			{
				// Ranges charts work the same way, with each bar labelled by the range's low and
				// high values through the string table text.
				DataTable dataSource = new DataTable(group.GroupName);
				dataSource.Columns.Add("Data", typeof(string));
				dataSource.Columns.Add("Value", typeof(int));

				for (int iColumn = 0; iColumn < group.ColumnNames.Length; iColumn++)
				{
					KeyValuePair<Range, int>[] pairs = group.Ranges[iColumn];
					for (int iRange = 0; iRange < pairs.Length; iRange++)
					{
						Range r = pairs[iRange].Key;
						dataSource.Rows.Add(DataManager.StringTable.Get("DataBrowserRangesText", r.LowValue.ToString("N" + group.Decimals[iColumn]), r.HighValue.ToString("N" + group.Decimals[iColumn])), pairs[iRange].Value);
					}
					if (iColumn < group.ColumnNames.Length - 1)
					{
						dataSource.Rows.Add("", 0);
					}
				}

				if (dataSource.Rows.Count == 0)
				{
					dataSource.Rows.Add("", 0);
				}

				if (dataSource.Rows.Count == 1)
				{
					chart.Axis.X.RangeType = AxisRangeType.Custom;
					chart.Axis.X.RangeMin = -2;
					chart.Axis.X.RangeMax = 3;
				}
				else
				{
					chart.Axis.X.RangeType = AxisRangeType.Automatic;
					chart.Axis.X.RangeMin = 0;
					chart.Axis.X.RangeMax = 0;
				}
				chart.ColorModel.CustomPalette = GetChartPalette(false, dataSource.Rows.Count);
				chart.DataSource = dataSource;
				chart.DataBind();
				chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
				chart.Legend.Visible = false;
				chart.TitleTop.Text = (DataManager.StringTable.Get("DataBrowserDiagramRanges", group.ObjectNames[1]));
				if (dataSource.Rows.Count > 20)
				{
					chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.Custom;
					chart.Axis.X.Labels.SeriesLabels.OrientationAngle = 335;
					chart.Axis.X.Extent = (int)(100F * factor);
					chart.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
					chart.Axis.X.Margin.Far.Value = 130F * factor;
				}
				else
				{
					chart.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
					chart.Axis.X.Extent = (int)(30F * factor);
					chart.Axis.X.Margin.Far.MarginType = LocationType.Percentage;
					chart.Axis.X.Margin.Far.Value = 10;
				}
			}

			// Applied to every chart type; the 0 before the decimal point makes a zero value show
			// as "0".
			chart.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:###,###,##0.##>";
			chart.ColorModel.AlphaLevel = byte.MaxValue;
			// The bitmap has the same pixel size as the chart, and the caller owns it once it is
			// returned.
			Bitmap bitmap = new Bitmap(pixelWidth, pixelHeight);
			chart.DrawToBitmap(bitmap, new Rectangle(0, 0, pixelWidth, pixelHeight));
			chart.Dispose();
			labelFont.Dispose();
			titleFont.Dispose();
			return bitmap;

		}

		/// <summary>
		/// With differentCols, the colours repeat round robin over the two configured chart
		/// colours and a fixed third colour. Otherwise every entry gets ChartColor1. The result
		/// always has count entries.
		/// </summary>
		private Color[] GetChartPalette(bool differentCols, int count)
		{
			// The settings are read again on each call, so a change in the chart colour settings
			// shows up in the next chart drawn.
			ReportSettings settings = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
			if (differentCols)
			{
				RgColorRamp ramp = new RgColorRamp();
				ramp.Colors = new Color[] { settings.ChartColor1, settings.ChartColor2, Color.FromArgb(146, 133, 128) };
				ramp.ColorRampType = ColorRampType.Distinct;
				return ramp.GetColors(count, false);
			}
			else
			{
				// Single-colour case: count entries, each set to the first chart colour.
				Color[] cols = new Color[count];
				for (int i = 0; i < count; i++)
				{
					cols[i] = settings.ChartColor1;
				}
				return cols;
			}
		}


		#endregion

	}

}
