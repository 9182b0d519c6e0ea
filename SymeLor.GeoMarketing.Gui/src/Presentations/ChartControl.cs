using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Edits one chart (ChartDescriptions[part]) of the chart presentation its owner holds: chart
	/// type, data columns, sizes, labels and legend, each on its own tab. Every change is written
	/// straight into the owner's description and reported by ChartDescriptionChanged. Layout charts
	/// also pick the objects the chart is drawn from (data source mode and formula).
	/// </summary>
	internal class ChartControl : UserControl
	{
		public delegate void DrawGeoObjectEventHandler(bool draw);

		/// <summary>Raised when the user switches the drawing of the object outlines.</summary>
		public event DrawGeoObjectEventHandler DrawGeoObjectsChanged;
		/// <summary>Raised after the user changed the chart in the owner's description.</summary>
		public event EventHandler ChartDescriptionChanged;
		/// <summary>Raised when the user changed the legend texts.</summary>
		public event EventHandler LegendChanged;

		private IChartPresentationOwner _Owner;
		private MapLayer _MapLayer;
		private Layer _Layer;
		private int _Part;
		private bool _DualMode;
		private bool _Filling;
		private bool _ListenersActive;
		private bool _ReInitLegend;

		private UltraTabControl tabControl;
		private ListBox lbChartType;
		private CheckedListBox clbColumns;
		private ComboBox cbDataSource;
		private TextBox tbFormula;
		private NumericUpDown nudMaximumSize;
		private NumericUpDown nudUnitsPerCube;
		private ComboBox cbAlignment;
		private CheckBox ckbSingleObjects;
		private CheckBox ckbDrawGeoObjects;
		private ComboBox cbLabelType;
		private ComboBox cbLabelPosition;
		private NumericUpDown nudLabelSize;
		private ChartLegendControl legendControl;

		public ChartControl()
		{
			tabControl = new UltraTabControl();
			tabControl.Dock = DockStyle.Fill;

			lbChartType = new ListBox();
			lbChartType.Dock = DockStyle.Fill;
			// ChartType also holds other names of the same charts; each chart is listed once, under
			// its first name.
			List<ChartType> listed = new List<ChartType>();
			foreach (string name in Enum.GetNames(typeof(ChartType)))
			{
				ChartType type = (ChartType)Enum.Parse(typeof(ChartType), name);
				if (listed.Contains(type))
					continue;
				listed.Add(type);
				lbChartType.Items.Add(new ChartTypeEntry(type, name));
			}
			addTab("ChartType", GuiManager.StringTable.Get("PresentationText_Charts"), lbChartType);

			clbColumns = new CheckedListBox();
			clbColumns.Dock = DockStyle.Fill;
			clbColumns.CheckOnClick = true;
			cbDataSource = new ComboBox();
			cbDataSource.DropDownStyle = ComboBoxStyle.DropDownList;
			cbDataSource.Dock = DockStyle.Top;
			cbDataSource.Items.AddRange(new object[] { ChartDataSourceMode.All, ChartDataSourceMode.Selection, ChartDataSourceMode.Formula, ChartDataSourceMode.Visibility });
			cbDataSource.SelectedIndex = 0;
			tbFormula = new TextBox();
			tbFormula.Dock = DockStyle.Top;
			addTab("Data", GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiManager.StringTable.Get("PresentationText_Charts")), clbColumns, tbFormula, cbDataSource);

			nudMaximumSize = newNumber(0, 100000, 1);
			nudUnitsPerCube = newNumber(0, 1000000000, 0);
			cbAlignment = newCombo(Enum.GetValues(typeof(ContentAlignment)));
			ckbSingleObjects = new CheckBox();
			ckbSingleObjects.Text = GuiManager.StringTable.Get("ChartControl_CmbEntry_Single");
			ckbDrawGeoObjects = new CheckBox();
			ckbDrawGeoObjects.Text = GuiManager.StringTable.Get("DrawObjectOutlines");
			addTab("Presentation", GuiManager.StringTable.Get("TT_PresentationTab_Settings"), newRows(nudMaximumSize, nudUnitsPerCube, cbAlignment, ckbSingleObjects, ckbDrawGeoObjects));

			cbLabelType = newCombo(Enum.GetValues(typeof(ChartLabelType)));
			cbLabelPosition = newCombo(Enum.GetValues(typeof(ChartLabelPosition)));
			nudLabelSize = newNumber(1, 500, 1);
			addTab("Label", GuiManager.StringTable.Get("TT_PresentationTab_Font"), newRows(cbLabelType, cbLabelPosition, nudLabelSize));

			legendControl = new ChartLegendControl();
			legendControl.Dock = DockStyle.Fill;
			addTab("Legend", GuiManager.StringTable.Get("Legend"), legendControl);

			Controls.Add(tabControl);
			Size = new Size(366, 244);
		}

		#region properties
		public Layer Layer
		{
			get { return _Layer; }
		}

		/// <summary>
		/// Two charts are edited side by side (primary and secondary tab). Switching it shows the
		/// chart again, as the owner has just added or removed the second chart.
		/// </summary>
		public bool DualMode
		{
			get { return _DualMode; }
			set
			{
				if (_DualMode == value)
					return;
				_DualMode = value;
				if (_Owner != null)
				{
					initView();
					legendControl.init(_Owner, _MapLayer, _Part);
				}
			}
		}

		/// <summary>Whether the object outlines are drawn below the charts; setting it raises no event.</summary>
		public bool DrawGeoObjects
		{
			get { return ckbDrawGeoObjects.Checked; }
			set
			{
				_Filling = true;
				try { ckbDrawGeoObjects.Checked = value; }
				finally { _Filling = false; }
			}
		}

		public bool ShowLegend
		{
			get { return legendControl.ShowLegend; }
		}

		public ChartDataSourceMode DataSourceMode
		{
			get { return cbDataSource.SelectedItem != null ? (ChartDataSourceMode)cbDataSource.SelectedItem : ChartDataSourceMode.All; }
			set
			{
				if (!cbDataSource.Items.Contains(value))
					cbDataSource.Items.Add(value);
				cbDataSource.SelectedItem = value;
			}
		}

		/// <summary>The filter formula of a layout chart whose data source mode is Formula.</summary>
		public string Formula
		{
			get { return tbFormula.Text; }
			set { tbFormula.Text = value != null ? value : ""; }
		}

		/// <summary>The key of the selected tab: ChartType, Data, Presentation, Label, Legend or Format.</summary>
		public string ActiveTabKey
		{
			get { return tabControl.SelectedTab != null ? tabControl.SelectedTab.Key : ""; }
			set
			{
				if (value != null && tabControl.Tabs.Exists(value))
					tabControl.Tabs[value].Selected = true;
			}
		}

		public bool IsFormatControlActive
		{
			get { return ActiveTabKey == "Format"; }
		}
		#endregion

		#region init
		/// <summary>
		/// The version 13 panels put their format control into this control: a Format tab is added
		/// for it.
		/// </summary>
		public void UpgradeToVersion13()
		{
			if (!tabControl.Tabs.Exists("Format"))
				addTab("Format", GuiManager.StringTable.Get("TT_PresentationTab_Fill"));
		}

		/// <summary>
		/// Binds the control to chart number part of the owner's description. The data source
		/// settings are shown for layout charts only.
		/// </summary>
		public void Init(MapLayer mapLayer, Layer layer, IChartPresentationOwner owner, int part, bool layoutChart)
		{
			_MapLayer = mapLayer;
			_Layer = layer != null ? layer : (mapLayer != null ? mapLayer.Layer : null);
			_Owner = owner;
			_Part = part;
			cbDataSource.Visible = layoutChart;
			tbFormula.Visible = layoutChart;
			initView();
			legendControl.init(owner, mapLayer, part);
		}

		/// <summary>A new layout chart takes its data from all objects, without a filter.</summary>
		public void InitNew()
		{
			DataSourceMode = ChartDataSourceMode.All;
			Formula = "";
		}

		/// <summary>
		/// Starts reporting user changes. Called once the owner has filled the control.
		/// </summary>
		public void ActivateListeners()
		{
			if (_ListenersActive)
				return;
			lbChartType.SelectedIndexChanged += new EventHandler(handle_Changed);
			clbColumns.ItemCheck += new ItemCheckEventHandler(handle_clbColumns_ItemCheck);
			nudMaximumSize.ValueChanged += new EventHandler(handle_Changed);
			nudUnitsPerCube.ValueChanged += new EventHandler(handle_Changed);
			cbAlignment.SelectedIndexChanged += new EventHandler(handle_Changed);
			ckbSingleObjects.CheckedChanged += new EventHandler(handle_Changed);
			cbLabelType.SelectedIndexChanged += new EventHandler(handle_Changed);
			cbLabelPosition.SelectedIndexChanged += new EventHandler(handle_Changed);
			nudLabelSize.ValueChanged += new EventHandler(handle_Changed);
			ckbDrawGeoObjects.CheckedChanged += new EventHandler(handle_ckbDrawGeoObjects_CheckedChanged);
			legendControl.LegendChanged += new EventHandler(handle_legendControl_LegendChanged);
			_ListenersActive = true;
		}

		/// <summary>
		/// Shows the chart of the owner's description again (after the other chart control changed
		/// the shared description).
		/// </summary>
		public void initView()
		{
			if (_Owner == null || _Owner.PresentationDescription.ChartDescriptions.Length <= _Part)
				return;
			ChartDescription cd = _Owner.PresentationDescription.ChartDescriptions[_Part];
			_Filling = true;
			try
			{
				foreach (ChartTypeEntry entry in lbChartType.Items)
					if (entry.Type == cd.Type)
						lbChartType.SelectedItem = entry;

				clbColumns.Items.Clear();
				if (_Layer != null)
				{
					for (int i = 0; i < _Layer.Columns.Count; i++)
					{
						Column column = _Layer.Columns[i];
						if (column.IsNumeric)
							clbColumns.Items.Add(new ColumnEntry(column), Array.IndexOf(cd.ColumnKeys, column.Key) >= 0);
					}
				}
				nudMaximumSize.Value = clamp(nudMaximumSize, cd.MaximumChartSize);
				nudUnitsPerCube.Value = clamp(nudUnitsPerCube, cd.UnitsPerCube);
				cbAlignment.SelectedItem = cd.Alignment;
				ckbSingleObjects.Checked = cd.SingleObjects;
				cbLabelType.SelectedItem = cd.LabelType;
				cbLabelPosition.SelectedItem = cd.LabelPosition;
				if (cd.LabelFont != null)
					nudLabelSize.Value = clamp(nudLabelSize, cd.LabelFont.Size);
				ckbDrawGeoObjects.Checked = _Owner.PresentationDescription.DrawObjectOutlines;
			}
			finally
			{
				_Filling = false;
			}
		}

		/// <summary>Shows the chart size and label size again after a zoom changed them.</summary>
		public void UpdateSizes()
		{
			initView();
		}

		/// <summary>
		/// Shows the legend texts again after the other chart control changed them; this is not
		/// reported back as a change, or the two controls would update each other endlessly.
		/// </summary>
		public void reInitLegend(bool showLegend)
		{
			_ReInitLegend = true;
			try { legendControl.reInit(showLegend); }
			finally { _ReInitLegend = false; }
		}
		#endregion

		#region tabs and focus
		public UltraTabPageControl GetFormatTabPageControl()
		{
			return tabControl.Tabs.Exists("Format") ? tabControl.Tabs["Format"].TabPage : null;
		}

		public void ActivateFormatControl()
		{
			ActiveTabKey = "Format";
		}

		public void ActivateDefaultTab()
		{
			ActiveTabKey = "ChartType";
		}

		public bool HasAnyTextboxFocus()
		{
			return tbFormula.Focused || nudMaximumSize.Focused || nudUnitsPerCube.Focused || nudLabelSize.Focused || legendControl.HasAnyTextboxFocus();
		}

		public void SetFocusToCountOptions()
		{
			ActiveTabKey = "Presentation";
			nudUnitsPerCube.Focus();
		}

		public void SetFocusToColumnSelection()
		{
			ActiveTabKey = "Data";
			clbColumns.Focus();
		}

		public void FocusFilter()
		{
			ActiveTabKey = "Data";
			tbFormula.Focus();
		}
		#endregion

		#region event handling
		private void handle_Changed(object sender, EventArgs e)
		{
			try
			{
				if (_Filling || _Owner == null)
					return;
				ChartPresentationDescription pd = _Owner.PresentationDescription;
				ChartDescription cd = pd.ChartDescriptions[_Part];
				if (lbChartType.SelectedItem != null)
					cd.Type = ((ChartTypeEntry)lbChartType.SelectedItem).Type;
				cd.MaximumChartSize = (float)nudMaximumSize.Value;
				cd.UnitsPerCube = (float)nudUnitsPerCube.Value;
				if (cbAlignment.SelectedItem != null)
					cd.Alignment = (ContentAlignment)cbAlignment.SelectedItem;
				cd.SingleObjects = ckbSingleObjects.Checked;
				if (cbLabelType.SelectedItem != null)
					cd.LabelType = (ChartLabelType)cbLabelType.SelectedItem;
				if (cbLabelPosition.SelectedItem != null)
					cd.LabelPosition = (ChartLabelPosition)cbLabelPosition.SelectedItem;
				if (cd.LabelFont != null)
					cd.LabelFont.Size = (float)nudLabelSize.Value;
				storeChart(pd, cd);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// A checked column is appended with its own colour, its name as legend caption and a
		/// symbol; an unchecked one is removed with the caption, brush and symbol at its index.
		/// </summary>
		private void handle_clbColumns_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			try
			{
				if (_Filling || _Owner == null)
					return;
				ChartPresentationDescription pd = _Owner.PresentationDescription;
				ChartDescription cd = pd.ChartDescriptions[_Part];
				Column column = ((ColumnEntry)clbColumns.Items[e.Index]).Column;
				List<string> keys = new List<string>(cd.ColumnKeys);
				List<string> captions = new List<string>(cd.LegendColumnCaptions);
				List<RgBrush> brushes = new List<RgBrush>(cd.Brushes);
				List<RgSymbol> symbols = new List<RgSymbol>(cd.Symbols);
				int index = keys.IndexOf(column.Key);
				if (e.NewValue == CheckState.Checked && index < 0)
				{
					Color color = RgColorRamp.DefaultColors[keys.Count % RgColorRamp.DefaultColors.Length];
					keys.Add(column.Key);
					captions.Add(column.Name);
					brushes.Add(new RgBrush(color));
					symbols.Add(new RgSymbol(color));
				}
				else if (e.NewValue != CheckState.Checked && index >= 0)
				{
					keys.RemoveAt(index);
					if (index < captions.Count)
						captions.RemoveAt(index);
					if (index < brushes.Count)
						brushes.RemoveAt(index);
					if (index < symbols.Count)
						symbols.RemoveAt(index);
				}
				cd.ColumnKeys = keys.ToArray();
				cd.LegendColumnCaptions = captions.ToArray();
				cd.Brushes = brushes.ToArray();
				cd.Symbols = symbols.ToArray();
				storeChart(pd, cd);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_ckbDrawGeoObjects_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				if (_Filling || _Owner == null)
					return;
				ChartPresentationDescription pd = _Owner.PresentationDescription;
				pd.DrawObjectOutlines = ckbDrawGeoObjects.Checked;
				_Owner.PresentationDescription = pd;
				if (DrawGeoObjectsChanged != null)
					DrawGeoObjectsChanged(ckbDrawGeoObjects.Checked);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_legendControl_LegendChanged(object sender, EventArgs e)
		{
			if (!_ReInitLegend && LegendChanged != null)
				LegendChanged(this, e);
		}
		#endregion

		#region helpers
		/// <summary>
		/// The description is a struct: the changed chart is written back into the owner's array and
		/// the description handed back to the owner.
		/// </summary>
		private void storeChart(ChartPresentationDescription pd, ChartDescription cd)
		{
			pd.ChartDescriptions[_Part] = cd;
			_Owner.PresentationDescription = pd;
			if (ChartDescriptionChanged != null)
				ChartDescriptionChanged(this, EventArgs.Empty);
		}

		private void addTab(string key, string text, params Control[] controls)
		{
			UltraTab tab = new UltraTab(true);
			tab.Key = key;
			tab.Text = text;
			foreach (Control control in controls)
				tab.TabPage.Controls.Add(control);
			tabControl.Controls.Add(tab.TabPage);
			tabControl.Tabs.Add(tab);
		}

		private static NumericUpDown newNumber(decimal minimum, decimal maximum, int decimals)
		{
			NumericUpDown nud = new NumericUpDown();
			nud.Minimum = minimum;
			nud.Maximum = maximum;
			nud.DecimalPlaces = decimals;
			return nud;
		}

		private static ComboBox newCombo(Array values)
		{
			ComboBox cb = new ComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (object value in values)
				cb.Items.Add(value);
			return cb;
		}

		private static Control newRows(params Control[] controls)
		{
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Fill;
			panel.FlowDirection = FlowDirection.TopDown;
			panel.WrapContents = false;
			foreach (Control control in controls)
			{
				control.Width = 200;
				panel.Controls.Add(control);
			}
			return panel;
		}

		private static decimal clamp(NumericUpDown nud, float value)
		{
			return Math.Min(nud.Maximum, Math.Max(nud.Minimum, (decimal)value));
		}

		private class ChartTypeEntry
		{
			public readonly ChartType Type;
			private readonly string _Name;
			public ChartTypeEntry(ChartType type, string name) { Type = type; _Name = name; }
			// The texts are keyed by the singular (Bars2D -> ChartName_Bar2D, StarTies -> ChartName_StarTie).
			public override string ToString() { return GuiManager.StringTable.Get("ChartName_" + _Name.Replace("Bars", "Bar").Replace("Segments", "Segment").Replace("Ties", "Tie").Replace("Areas", "Area")); }
		}

		private class ColumnEntry
		{
			public readonly Column Column;
			public ColumnEntry(Column column) { Column = column; }
			public override string ToString() { return Column.Name; }
		}
		#endregion
	}
}
