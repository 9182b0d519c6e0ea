/*
 * Runs the import wizard: it registers the chain of named import steps when the form loads its
 * steps, and if the form closes with OK it builds a new layout that shows the imported layer. On
 * OK, a map is added to the layout's first page, background maps and the import layer are
 * inserted, one quick info is made per layer column, and the layer gets a simple, symbol or chart
 * presentation. The presentation is chosen by the Presentation, InternalColumnKeys and
 * ExternalColumns properties, so these must hold their final values before the form closes. The
 * map work runs in a transaction, and the layout is saved and shown even after a failure.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class StartImporterWizard : DataHandlerWizard
	{
		internal enum WizardPresentation
		{
			Simple,
			Symbol,
			Chart
		}

		/// <summary>
		/// Shared by every instance of the wizard; the country strings come from a resource
		/// embedded in this assembly.
		/// </summary>
		public static StringTable CountryTable = new StringTable("SymeLor.GeoMarketing.Gui.Countries", System.Reflection.Assembly.GetExecutingAssembly());

		/// <summary>
		/// Holds designer-created components, which Dispose releases along with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private WizardPresentation _Presentation;
		/// <summary>
		/// Keys of existing layer columns to present; SetPresentation uses only the first one for
		/// Simple and Symbol and all of them for Chart.
		/// </summary>
		private string[] _InternalColumnKeys;
		/// <summary>
		/// Number of columns at the end of the layer's column list to add to a chart after the
		/// internal keys.
		/// </summary>
		private int _ExternalColumns;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Vom Windows Form Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode
		/// muss mit dem Code-Editor nicht geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartImporterWizard));
			this.SuspendLayout();
			// 
			// panelStep
			// 
			this.panelStep.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.panelStep, "panelStep");
			// 
			// StartImporterWizard
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.FirstStepName = "StartImporterFileName";
			this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
			this.Name = "StartImporterWizard";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SideBarImage = ((System.Drawing.Image)(resources.GetObject("$this.SideBarImage")));
			this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));

			this.LoadSteps += new System.EventHandler(this.StartImporterWizard_LoadSteps);
			this.ResumeLayout(false);
		}
		#endregion

		public WizardPresentation Presentation
		{
			get { return _Presentation; }
			set { _Presentation = value; }
		}

		public string[] InternalColumnKeys
		{
			get { return _InternalColumnKeys; }
			set { _InternalColumnKeys = value; }
		}

		public int ExternalColumns
		{
			get { return _ExternalColumns; }
			set { _ExternalColumns = value; }
		}

		/// <summary>
		/// InitializeComponent must run first because it sets FirstStepName and subscribes the
		/// LoadSteps handler that builds the step chain.
		/// </summary>
		public StartImporterWizard(string projectPath)
		{
			InitializeComponent();
			ProjectPath = projectPath;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StartImporterWizard_WizardClosing);
			_HelpTopic = "importieren.htm";
		}

		#region load steps

		/// <summary>
		/// Steps are linked by the string keys passed to AddStep, not by their class names, so
		/// PreviousStep and NextStep must match those keys exactly. An exception is reported and
		/// not rethrown, which leaves only the steps added before it.
		/// </summary>
		private void StartImporterWizard_LoadSteps(object sender, System.EventArgs e)
		{
			try
			{	
				// No Previous or Next link is set here for the first step.
				BaseStep stepStartImporterFileName = new StartImporterFileName();
				AddStep("StartImporterFileName", stepStartImporterFileName);

				BaseStep stepChooseTable = new ChooseTable();
				((BaseStep)stepChooseTable).PreviousStep = "StartImporterFileName";
				((BaseStep)stepChooseTable).NextStep = "MatchColumns";
				AddStep("ChooseTable", stepChooseTable);

				BaseStep stepStartImporterFilterTargetLayer = new StartImporterFilterTargetLayer();
				((BaseStep)stepStartImporterFilterTargetLayer).PreviousStep = "ChooseTable";
				((BaseStep)stepStartImporterFilterTargetLayer).NextStep = "SetColumns";
				// Registered under "MatchColumns", which is the key ChooseTable names as its next
				// step, even though the class is the target-layer filter step.
				AddStep("MatchColumns", stepStartImporterFilterTargetLayer);

				BaseStep stepStartImporterColumnsAndPresentation = new StartImporterColumnsAndPresentation();
				((BaseStep)stepStartImporterColumnsAndPresentation).PreviousStep = "MatchColumns";
				((BaseStep)stepStartImporterColumnsAndPresentation).NextStep = "ImportFinished";
				AddStep("SetColumns", stepStartImporterColumnsAndPresentation);

				// The last step marks the wizard as finished and hides its save controls.
				BaseStep stepImportFinished = new ImportFinished12();
				((BaseStep)stepImportFinished).PreviousStep = "SetColumns";
				((BaseStep)stepImportFinished).IsFinished=true;
			    ((ImportFinished12)stepImportFinished).ShowSaveControls=false;
			    AddStep("ImportFinished", stepImportFinished);

				// for data file:
				BaseStep textWizardDataDefintion = new TextWizardDataDefinition();
				// These four text-file steps get no Previous or Next link here.
				AddStep("TextWizardDataDefinition", textWizardDataDefintion);

				BaseStep textWizardDataSeparation = new TextWizardDataSeparation();
				AddStep("TextWizardDataSeparation", textWizardDataSeparation);

				BaseStep textWizardFixedWidthSeparation = new TextWizardFixedWidthSeparation();
				AddStep("TextWizardFixedWidthSeparation", textWizardFixedWidthSeparation);

				BaseStep textWizardColumnDefinition = new TextWizardColumnDefinition();
				AddStep("TextWizardColumnDefinition", textWizardColumnDefinition);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
		#endregion

		#region outer events

		/// <summary>
		/// Runs only after a close with DialogResult.OK; any other close leaves the project
		/// unchanged.
		/// </summary>
		private void StartImporterWizard_WizardClosing(object sender, System.EventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Created before the try block so the same layout is saved, closed and shown on
				// both the success path and the failure path.
				Layout layout = DataHandler.Project.NewLayout(GuiManager.StringTable.Get("ParameterizedLayoutName", DataHandler.ImportLayer.Name), null);
				try
				{
					GuiManager.Instance.SetResourceVisible(DataHandler.ImportLayer, true);
					if (GuiManager.Instance.ActivatedLayerTable != null)
					{
						GuiManager.Instance.GetActiveLayerTableControl().AdjustColumnWidth(GuiManager.Instance.ActivatedLayerTable.Columns.ToArray());
					}
					// The layout is loaded as a resource before the transaction starts;
					// CloseResource below releases it.
					layout.Project.LoadResource(layout);
					layout.StartTransaction("TA_Map_AddLayer");               
					// The map rectangle keeps a margin of 500 units on every side of the page
					// section; for example, a 21000 by 29700 section gives (500, 29200, 20500,
					// 500).
					Map map = layout.GetFirstPage().AddMap(new RECTANGLE(500, layout.GetFirstPage().Section.Height - 500, layout.GetFirstPage().Section.Width - 500, 500),new string[0]);

					// Background maps are filled in before the import layer is inserted with
					// InsertSorted.
					GuiManager.Instance.FillWithBackgroundMaps(map, DataHandler.Project.Application.BackgroundProjectTree.Root, true);
				
					MapLayer newMl = map.InsertSorted(DataHandler.ImportLayer);

					#region Quickinfos anlegen
                    // default-Quickinfos erzeugen
					System.Collections.Generic.List<QuickInfoDescription> qi = new System.Collections.Generic.List<QuickInfoDescription>();
					// One quick info per layer column, labelled with the column name and a colon,
					// so a column "Revenue" shows as "Revenue: ".
					for (int pos = 0; pos < newMl.Layer.Columns.Count; pos++)
					{
						QuickInfoDescription layerQI = new QuickInfoDescription( newMl.Layer.Columns[pos].Key, 
							newMl.Layer.Columns[pos].Name + ": ", "");
						qi.Add(layerQI);
					}
					newMl.QuickInfos = qi.ToArray();
					#endregion

					// Called inside the transaction, so a failure here also rolls back the map
					// that was just added.
					SetPresentation(newMl);
					layout.CommitTransaction();
				}
				catch (Exception ex)
				{
					// The error is reported after the rollback, and the layout is still saved
					// and shown.
					layout.RollbackTransaction();
					GuiTools.HandleUnexpectedException(this, ex);
				}
				// Reached after both the commit and the rollback.
				layout.Save();
				layout.Project.CloseResource(layout);

				GuiComponentAccessor.Instance.SetResourceVisible(layout, true);
				Page firstPage = layout.GetFirstPage();
				// The new map is activated only when the page's first element is a Map.
				if (firstPage.ElementCount > 0 && firstPage.Element(0) is Map)
				{
					GuiComponentAccessor.Instance.ActivatedMap = firstPage.Element(0) as Map;
				}
			}
		}

		/// <summary>
		/// Simple and Symbol both build a SimplePresentationDescription keyed on one column with
		/// computed value ranges. Simple fills the ranges with brushes, and Symbol fills them with
		/// colored symbols. Chart builds a single 2D bar chart over several columns. Any other
		/// value returns without changing the layer.
		/// </summary>
		private void SetPresentation(MapLayer ml)
		{
			frmColorGradient colors;
			System.Drawing.Color[] ssColors;
			SymeLor.GeoMarketing.Api.Range[] ranges;
			string key;
			SimplePresentationDescription pDesc;

			switch(_Presentation)
			{
				case WizardPresentation.Simple:
				{
					key = "-2147483648"; // IdentityColumnKey
					// Uses the first internal key if one is given; otherwise it uses the layer's
					// last column.
					if (_InternalColumnKeys != null && _InternalColumnKeys.Length > 0)
					{
						key = _InternalColumnKeys[0];
					}
					else
					{
						// last added column
						key = ml.Layer.Columns[ml.Layer.Columns.Count -1].Key;
					}

					pDesc = SimplePresentationDescription.CreateDefault();
					pDesc.ColumnKey = key;
					pDesc.DrawObjectOutlines = true;
					pDesc.LegendColumns = 1;
					pDesc.RangeBoundsMode = RangeBoundsMode.Smart;

					// The number of classes comes from GuiTools and depends on the layer's object
					// count, unlike Symbol, which always uses 8.
					ranges = new SymeLor.GeoMarketing.Api.Range[GuiTools.GetPresentationClassCount(ml.Layer.ObjectCount)];
					for (int i = 0; i < ranges.Length; i++)
					{
						ranges[i] = new SymeLor.GeoMarketing.Api.Range();
					}

					// CreateRanges fills the range objects allocated above, so they must exist
					// first.
					ml.CreateRanges(pDesc.ColumnKey, RangeCalcMode.Natural, RangeBoundsMode.GreaterEqualA_SmallerB, ranges);
					
					pDesc.Ranges = ranges;

					//objectCount ignorieren
					colors = new frmColorGradient();
					// The gradient form is created here only to read its color settings and
					// compute the colors; it is disposed straight afterwards.
					if (colors.ShowIntermediate)
					{
						ssColors = colors.calculateThreeColors(ranges.Length, colors.UseHLS, colors.StartColor,
							colors.IntermediateColor, colors.EndColor);
					}
					else
					{
						ssColors = colors.calculateTwoColors(ranges.Length, colors.UseHLS, colors.StartColor,
							colors.EndColor);	
					}
					colors.Dispose();

					// One brush per computed color, indexed in step with the ranges.
					for (int i = 0; i < ssColors.Length;i ++)
					{
						pDesc.Ranges[i].Brush = new RgBrush(ssColors[i]);
					}

					pDesc.ShowLegendObjectCounts = true;
					pDesc.UseDefaultLegendText = true;

					// no outlines:
					RgPen p = new RgPen(System.Drawing.Color.Transparent);
					ml.Presentations.Individual.SetPen(-3, p, AttributeUpdateType.All);

					ml.Presentations.Simple.Initialize(pDesc);
					ml.Presentations.Simple.Activate();
				}
					break;
				case WizardPresentation.Chart:
				{
					SymeLor.GeoMarketing.Api.ChartPresentationDescription chartDesc = SymeLor.GeoMarketing.Api.ChartPresentationDescription.CreateDefault();

					// Keys are the internal keys followed by the last ExternalColumns layer
					// columns. Here InternalColumnKeys must not be null, unlike in the Simple and
					// Symbol cases.
					string[] keys = new string[(InternalColumnKeys.Length + ExternalColumns)];
					for (int i = 0; i < InternalColumnKeys.Length; i++)
					{
						keys[i] = InternalColumnKeys[i];
					}

					for (int i = InternalColumnKeys.Length; i < (InternalColumnKeys.Length + ExternalColumns); i++)
					{
						// For example, with internal keys ["A","B"], ExternalColumns 2 and 10
						// layer columns, i=2 gives index 10-2+0=8 and i=3 gives index 9.
						keys[i] = ml.Layer.Columns[ml.Layer.Columns.Count - ExternalColumns + (i - InternalColumnKeys.Length)].Key;
					}				

					// brushes
					RgBrush[] brushes;
					brushes = new RgBrush[keys.Length];

					//objectCount ignorieren
					colors = new frmColorGradient();
					// The chart gets one color per column key, so each bar series has its own
					// brush.
					colors.ColorCount = brushes.Length;
					if (colors.ShowIntermediate)
					{
						ssColors = colors.calculateThreeColors(brushes.Length, colors.UseHLS, colors.StartColor,
							colors.IntermediateColor, colors.EndColor);
					}
					else
					{
						ssColors = colors.calculateTwoColors(brushes.Length, colors.UseHLS, colors.StartColor,
							colors.EndColor);	
					}
					colors.Dispose();

					for (int i = 0; i < brushes.Length;i ++)
					{
						brushes[i] = new RgBrush(ssColors[i]);
					}
					
					// One chart per object: 2D bars compared within columns, centered, at most
					// size 15, with a base line and no Y axis.
					chartDesc.ChartDescriptions = new ChartDescription[1];
					chartDesc.ChartDescriptions[0].Alignment = System.Drawing.ContentAlignment.MiddleCenter;
					chartDesc.ChartDescriptions[0].ColumnKeys = keys;
					chartDesc.ChartDescriptions[0].Brushes = brushes;
					chartDesc.ChartDescriptions[0].CompareType = ChartCompareType.InColumn;
					chartDesc.ChartDescriptions[0].DrawBase = true;
					chartDesc.ChartDescriptions[0].DrawYAxis = false;
					chartDesc.ChartDescriptions[0].MaximumChartSize = 15;
					chartDesc.ChartDescriptions[0].Type = ChartType.Bars2D;
					chartDesc.DrawObjectOutlines = true;
					chartDesc.UseDefaultLegendItemStrings = true;
					
					// HasConstantSymbols is set before the chart presentation is initialized and
					// activated.
					ml.HasConstantSymbols = true;
					ml.Presentations.Charts.Initialize(chartDesc);
					ml.Presentations.Charts.Activate();
				}
					break;
				case WizardPresentation.Symbol:
				{
					key ="-2147483648"; // IdentityColumnKey
					if (_InternalColumnKeys != null && _InternalColumnKeys.Length > 0)
					{
						key = _InternalColumnKeys[0];
					}
					else
					{
						// last added column
						key = ml.Layer.Columns[ml.Layer.Columns.Count - 1].Key;
					}

					pDesc = SimplePresentationDescription.CreateDefault();
					pDesc.ColumnKey = key;
					pDesc.DrawObjectOutlines = true;
					pDesc.LegendColumns = 1;
					pDesc.RangeBoundsMode = RangeBoundsMode.Smart;
				
					// The symbol presentation always uses eight classes, whatever the object
					// count.
					ranges = new SymeLor.GeoMarketing.Api.Range[8];
					for (int i = 0; i < ranges.Length; i++)
					{
						ranges[i] = new SymeLor.GeoMarketing.Api.Range();
					}

					ml.CreateRanges(pDesc.ColumnKey, RangeCalcMode.Natural, RangeBoundsMode.GreaterEqualA_SmallerB, ranges);
					
					pDesc.Ranges = ranges;

					//objectCount ignorieren
					colors = new frmColorGradient();
					colors.ColorCount = ranges.Length;
					if (colors.ShowIntermediate)
					{
						ssColors = colors.calculateThreeColors(ranges.Length, colors.UseHLS, colors.StartColor,
							colors.IntermediateColor, colors.EndColor);
					}
					else
					{
						ssColors = colors.calculateTwoColors(ranges.Length, colors.UseHLS, colors.StartColor,
							colors.EndColor);	
					}
					colors.Dispose();

					for (int i = 0; i < ssColors.Length;i ++)
					{
						// Each class gets a new size-3 symbol in its gradient color, with variable
						// color on and original color off.
						pDesc.Ranges[i].Symbol = new RgSymbol();
						pDesc.Ranges[i].Symbol.Color = ssColors[i];
						pDesc.Ranges[i].Symbol.Size = 3;
						pDesc.Ranges[i].Symbol.UsesVariableColor = true;
						pDesc.Ranges[i].Symbol.UsesOriginalColor = false;
					}
					
					pDesc.ShowLegendObjectCounts = true;
					pDesc.UseDefaultLegendText = true;
					ml.HasConstantSymbols = true;

					ml.Presentations.Symbol.Initialize(pDesc);
					ml.Presentations.Symbol.Activate();
				}
					break;
				default:
				{
					// Other presentation values leave the layer's presentations unchanged.
					return;
				} 
			}
		}
		#endregion
	}
}
