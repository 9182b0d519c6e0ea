using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using NorthArrowDescription = SymeLor.GeoMarketing.Api.NorthArrowDescription;
using MapScaleDescription = SymeLor.GeoMarketing.Api.MapScaleDescription;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Gui.Forms;
using SymeLor.GeoMarketing.Gui.Wizards;

namespace SymeLor.GeoMarketing.Gui {
	/// <summary>
	/// Manages application behaviour. Allows access to all important GUI elements. Notifies GUI elements about changes.
	/// </summary>
	internal partial class GuiManager : IGuiManager, IGuiContext {

		#region Static fields and properties

		/// <summary>
		/// Applies the current shadow to the selected items.
		/// </summary>
		/// <param name="shadow">
		/// The shadow.
		/// </param>
		internal void ApplyShadow( RgShadow shadow )
		{
			// Get the active objects
			Layout layout = this.GetActiveLayout();
			// The branches are tried in order: an active map wins over an active layout, so layout
			// elements are never formatted while a map is active.
			Map map = this.GetActiveMap();
			LayoutControl layoutControl = this.GetActiveLayoutControl();

			// Shadow for map
			if(map != null) {
				MapLayer[] mapLayers = this.getMapLayersToApplyAttributes();
				if(mapLayers == null)
					return;
				// Apply shadow
				map.Layout.StartTransaction("TA_Layout_ChangeElementShadow");
				try {
					for(int i = 0; i < mapLayers.Length; i++) {
						int assignIndex = this.GetAssignIndex(mapLayers[i].Layer);
						// Only text layers get the shadow. Other layer types in the selection are
						// skipped without a message.
						if(mapLayers[i].Layer.Type == LayerType.Object) {
							mapLayers[i].Presentations.Individual.SetShadow(assignIndex, shadow);
						}
					}
				} catch {
					// The shadow changes for all selected layers share one transaction, so they
					// undo as a single step.
					map.Layout.RollbackTransaction();
				} finally {
					map.Layout.CommitTransaction();
				}
			} else if(layout != null) {
				// Shadow for layout pages (i.e. change attribute of elements)
				layout.StartTransaction("TA_Layout_ChangeElementShadow");
				try {
					foreach(int key in layoutControl.SelectedObjectKeys) {
						LayoutElement element = layoutControl.ActivePage.SearchElement(key);
						// Elements that were not found or that have no shadow are skipped, so a
						// mixed selection still formats the elements that can take a shadow.
						if(element != null && element.HasShadow)
							element.Shadow = shadow;
					}
				} catch {
					layout.RollbackTransaction();
				} finally {
					layout.CommitTransaction();
				}
			}

			// Refresh text editor
			if(layoutControl != null)
				layoutControl.ResetEditModeTextbox();

		}

		/// <summary>
		/// Applies the current brush to the selected individual style.
		/// </summary>
		/// <param name="brush">
		/// The brush.
		/// </param>
		internal void ApplyBrush(RgBrush brush)
		{
			ApplyBrush(brush, true);
		}
		/// <summary>
		/// When askForChangeToIndividual is false, the brush is written into the individual
		/// presentation, but the user is never asked to activate it.
		/// </summary>
		internal void ApplyBrush( RgBrush brush, bool askForChangeToIndividual )
		{
			// A null brush returns before any transaction starts, so nothing is recorded for undo.
			if(brush == null) return;

			// Remind ~which~ objects to format
			Map map = this.GetActiveMap();
			Layout layout = this.GetActiveLayout();
			LayoutControl layoutControl = this.GetActiveLayoutControl();

			// Format for map
			if(map != null) {
				MapLayer[] mapLayers = this.getMapLayersToApplyAttributes();
				if(mapLayers == null)
					return;
				// ArrayList for Individuals, which possibly have to be activated
				System.Collections.ObjectModel.Collection<MapLayer> layersToApplyIndividualsTo = new System.Collections.ObjectModel.Collection<MapLayer>();
				// Apply brush
				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try {
					for(int i = 0; i < mapLayers.Length; i++) {
						int assignIndex = this.GetAssignIndex(mapLayers[i].Layer);
                        SymeLor.GeoMarketing.Api.Presentation presentation = mapLayers[i].Presentations.ActivePresentation;

						// Request Individual-presentation from Thematics-layer (RG 1.9.0 SP)
						if(mapLayers[i].Layer.Type == LayerType.Polygon ||
							mapLayers[i].Layer.Type == LayerType.Object) {
							// Polygon and text layers are the only types that take a brush here.
							// Other types keep their formatting.
							mapLayers[i].Presentations.Individual.SetBrush(assignIndex, brush);
							presentation.EnableIndividualBrushes();
							// Visibility is read after EnableIndividualBrushes has run, so only
							// layers that still hide individual brushes are queued for the prompt.
							if(!mapLayers[i].Presentations.ActivePresentation.IndividualBrushsVisible) {
								layersToApplyIndividualsTo.Add(mapLayers[i]);
							}
						}
					}

					// Possibly let the user select an individual
					if(askForChangeToIndividual && layersToApplyIndividualsTo.Count > 0) {
						// The prompt runs inside the open transaction, so the brush changes and
						// any activation chosen by the user undo together.
						DialogResult dialogResult = MessageBox.Show(
							null,
							StringTable.Get("FormatAskForIndividual"),
							StringTable.Get("FormatAskForIndividualHeader"),
							MessageBoxButtons.YesNo);

						if(dialogResult == DialogResult.Yes) {
							for(int i = 0; i < layersToApplyIndividualsTo.Count; i++) {
								// Transparent is cleared before Activate, so the activated
								// individual presentation shows the new brush.
								layersToApplyIndividualsTo[i].Presentations.Individual.Transparent = false;
								layersToApplyIndividualsTo[i].Presentations.Individual.Activate();
							}
						}
					}
				} catch {
					map.Layout.RollbackTransaction();
				} finally {
					map.Layout.CommitTransaction();
				}
			}	// Format for layout pages (i.e. change attribute of elements)
			else if(layout != null) {
				layout.StartTransaction("TA_Layout_ChangeElementBrush");
				try {
					foreach(int key in layoutControl.SelectedObjectKeys) {
						LayoutElement element = layoutControl.ActivePage.SearchElement(key);
						if(element.HasBrush)
							element.Brush = brush;
					}
					// Resets the text editor while the transaction is still open. It is reset
					// again after the commit below.
					layoutControl.ResetEditModeTextbox();
				} catch {
					layout.RollbackTransaction();
				} finally {
					layout.CommitTransaction();
				}
			}

			// Refresh text editor
			if(layoutControl!=null)
			  layoutControl.ResetEditModeTextbox();
		}

		/// <summary>
		/// Applies brushDistribution to the map.
		/// </summary>
		/// <param name="brushes"></param>
		internal void ApplyBrushDistribution(RgBrush[] brushes)
		{
			Map map = this.GetActiveMap();
			// Returns without a transaction when there is no map or the map has no work layer.
			if(map == null || map.WorkLayer == null) return;

			MapLayer[] activeMapLayersForMap = this.getMapLayersToApplyAttributes();
			List<MapLayer> mapLayers = new List<MapLayer>();
			foreach(MapLayer mapLayer in activeMapLayersForMap) {
				// Only polygon layers receive a brush distribution. If none are selected, the
				// method returns before a transaction starts.
				if(mapLayer.Layer.Type == LayerType.Polygon)
					mapLayers.Add(mapLayer);
			}
			if(mapLayers.Count == 0)
				return;

			map.Layout.StartTransaction("TA_FormatObject");
			try {
				for(int i = 0; i < mapLayers.Count; i++) {
					// Whether anything is selected on the layer is passed on, so the distribution
					// can depend on the current selection of that layer.
					bool inQuery = mapLayers[i].Layer.IsAnySelected();
					mapLayers[i].Presentations.Individual.SetMultiBrush(brushes, inQuery);
					mapLayers[i].Presentations.ActivePresentation.EnableIndividualBrushes();
				}
			} catch {
				map.Layout.RollbackTransaction();
			} finally {
				map.Layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Applies the current cellformat to all selected cells off the active table
		/// </summary>
		/// <param name="cellFormat">
		/// The cell Format.
		/// </param>
		internal void ApplyTableCellFormat(RgCellFormat cellFormat)
		{
			// Get the active Table from the Presentations-control
			TableElement tableElement = _mainForm.PresentationsControl.GetActiveTableElement();

			if(tableElement == null)
				// Error occured during Update, so can't format properly
				return;
			else {
				// Apply cellFormat here
				TableArea[] cellSelection = tableElement.GetSelectedTableAreas();
				// A null or empty cell selection is treated as the whole table.
				if(cellSelection == null || cellSelection.Length == 0) {
					//use ALL cells
					cellSelection = new TableArea[1];
					// For example, a table with 5 columns and 10 rows gives columns 0 to 4 and
					// rows 0 to 9.
					cellSelection[0] = new TableArea(0, tableElement.ColumnCount - 1, 0, tableElement.GetRowCount() - 1);
				}
				foreach(TableArea currentCellSelection in cellSelection) {
					// apply for each selection seperately to ease tracking
					tableElement.ApplyCellFormat(cellFormat, currentCellSelection);
				}

			}
		}

		/// <summary>
		/// Applies a tableTheme to the active layoutelement
		/// </summary>
		/// <param name="tableFormat"></param>
		internal void ApplyTableTheme(RgTableFormat tableFormat)
		{
			GuiComponentAccessor currentMainFormalGui = GuiComponentAccessor.Instance;
			LayoutControl layoutControl = (LayoutControl)currentMainFormalGui.ActivatedLayoutControl;
			if(layoutControl != null) {
				// The keys are copied into an array first, so changes to SelectedObjectKeys during
				// ApplyTableFormat do not change which elements are visited.
				int[] selectedObjectKeys = new int[layoutControl.SelectedObjectKeys.Count];
				for(int keyIdx = 0; keyIdx < selectedObjectKeys.Length; keyIdx++) {
					selectedObjectKeys[keyIdx] = layoutControl.SelectedObjectKeys[keyIdx];
				}

				foreach(int selectedObjectKey in selectedObjectKeys) {
					LayoutElement layoutElement = layoutControl.ActivePage.SearchElement(selectedObjectKey);
					// Selected elements that are not tables are skipped. This method does not open
					// a transaction itself.
					if(layoutElement is TableElement)
						((TableElement)layoutElement).ApplyTableFormat(tableFormat);
				}
			}
		}

		/// <summary>
		/// Applies the current solid color to the selected individual style.
		/// </summary>
		private void ApplySolidColor(Color color)
		{
			// Remind ~which~ objects to format
			Map activeMap = this.GetActiveMap();
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			// The layer table is used only when there is neither an active map nor an active
			// layout control.
			Layer activeLayerTable = this.GetActiveLayerTable();

			// Format for map
			if(activeMap != null) {
				MapLayer[] mapLayers = this.getMapLayersToApplyAttributes();
				if(mapLayers == null)
					return;
				// ArrayList for Individuals, which possibly have to be activated
				ArrayList individualsToActivate = new ArrayList();
				// Apply brush
				activeMap.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try {
					for(int i = 0; i < mapLayers.Length; i++) {
						int assignIndex = this.GetAssignIndex(mapLayers[i].Layer);
                        SymeLor.GeoMarketing.Api.Presentation presentation = mapLayers[i].Presentations.ActivePresentation;

						if(mapLayers[i].Layer.Type == LayerType.Polygon) {
							// Polygon layers get the colour as a solid brush, line layers as a pen
							// and point layers as a symbol colour. Each type checks its own
							// visibility flag before it is queued for activation.
							mapLayers[i].Presentations.Individual.SetBrush(assignIndex, new RgBrush(color));
							if(!mapLayers[i].Presentations.ActivePresentation.IndividualBrushsVisible) {
								individualsToActivate.Add(mapLayers[i]);
							}
						}
                        else if (mapLayers[i].Layer.Type == LayerType.Line) {
                            mapLayers[i].Presentations.Individual.SetPen(assignIndex, new RgPen(color), AttributeUpdateType.OnlyColor);
							if(!mapLayers[i].Presentations.ActivePresentation.IndividualPensVisible) {
								individualsToActivate.Add(mapLayers[i]);
							}
						} else if(mapLayers[i].Layer.Type == LayerType.Point) {
							RgSymbol symbol = new RgSymbol();
							// UsesOriginalColor is turned off, so the symbol is drawn in the given
							// colour.
							symbol.UsesOriginalColor = false;
							symbol.Color = color;
                            mapLayers[i].Presentations.Individual.SetSymbol(assignIndex, symbol, AttributeUpdateType.OnlyColor);
							if(!mapLayers[i].Presentations.ActivePresentation.IndividualSymbolsVisible) {
								individualsToActivate.Add(mapLayers[i]);
							}
						}	// Text layers get the color as background brush
						else if(mapLayers[i].Layer.Type == LayerType.Object) {
							// Text layers are never queued for activation, so a text-only
							// selection never shows the prompt.
							mapLayers[i].Presentations.Individual.SetBrush(assignIndex, new RgBrush(color));
						}
					}

					// Possibly let the user select an individual
					if(individualsToActivate.Count > 0) {
						// Unlike ApplyBrush, this prompt cannot be suppressed by the caller. It
						// appears whenever at least one layer was queued.
						DialogResult dialogResult = MessageBox.Show(
							null,
							StringTable.Get("FormatAskForIndividual"), 
							StringTable.Get("FormatAskForIndividualHeader"),
							MessageBoxButtons.YesNo);

						if(dialogResult == DialogResult.Yes) {
							for(int i = 0; i < individualsToActivate.Count; i++) {
								MapLayer mapLayer = (MapLayer)individualsToActivate[i];
								mapLayer.Presentations.Individual.Transparent = false;
								mapLayer.Presentations.Individual.Activate();
							}
						}
					}	// ArrayList individualsToActivate
				} catch {
					activeMap.Layout.RollbackTransaction();
				} finally {
					activeMap.Layout.CommitTransaction();
				}
			}	// Format for layout pages (i.e. change attribute of elements)
			else if(layoutControl != null) {
				layoutControl.ApiLayout.StartTransaction("TA_Layout_ChangeElementBrush");
				try {
					foreach(int key in layoutControl.SelectedObjectKeys) {
						LayoutElement element = layoutControl.ActivePage.SearchElement(key);
						if(element.HasBrush)
							element.Brush = new RgBrush(color);
					}
				} catch {
					layoutControl.ApiLayout.RollbackTransaction();
				} finally {
					layoutControl.ApiLayout.CommitTransaction();
				}
			} else if(activeLayerTable != null) {
				// Sets the background colour of every selected column of the layer table within
				// one transaction. With no selected columns, an empty transaction is committed.
				LayerTableControl layerTableControl = GetLayerTableControl(activeLayerTable);
				int[] selectedColumns = layerTableControl.GetSelectedColumnIndices();
				activeLayerTable.StartTransaction("TA_Column_ChangeProps");
				for(int i = 0; i < selectedColumns.Length; i++) {
					activeLayerTable.Columns[selectedColumns[i]].Backcolor = color;
				}
				activeLayerTable.CommitTransaction();
			}

			// Refresh text editor
			if(layoutControl != null)
				layoutControl.ResetEditModeTextbox();
		}

		/// <summary>
		/// Applies the current text color to the selected individual style.
		/// </summary>
		private void ApplyTextColor(Color color)
		{
			// Remind ~which~ objects to format
			Map map = this.GetActiveMap();
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			Layer layer = this.GetActiveLayerTable();

			// Format for map
			if(map != null) {
				MapLayer[] mapLayers = getMapLayersToApplyAttributes();
				if(mapLayers == null)
					return;
				// Only ForeColor is set on the font. It is passed with OnlyColor, the same
				// as the other partial updates in this file.
				RgFont font = new RgFont();
				font.ForeColor = color;
				// Apply text
				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try {
					for(int i = 0; i < mapLayers.Length; i++) {
						int assignIndex = this.GetAssignIndex(mapLayers[i].Layer);
						// Non-text layers receive the colour as their label font. Text layers
						// receive it through their individual presentation font.
						if(mapLayers[i].Layer.Type != LayerType.Object) {
							mapLayers[i].SetLabelFont(assignIndex, font, AttributeUpdateType.OnlyColor);
						} else {
                            mapLayers[i].Presentations.Individual.SetFont(assignIndex, font, AttributeUpdateType.OnlyColor);
						}
					}
				} catch {
					map.Layout.RollbackTransaction();
				} finally {
					map.Layout.CommitTransaction();
				}
			}	// Format for layout pages (i.e. change attribute of elements)
			else if(layoutControl != null) {
				layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
				try {
					foreach(int key in layoutControl.SelectedObjectKeys) {
						LayoutElement element = layoutControl.ActivePage.SearchElement(key);
						if(element != null)
							element.SetFontColor(color);
					}
				} catch {
					layoutControl.ApiLayout.RollbackTransaction();
				} finally {
					layoutControl.ApiLayout.CommitTransaction();
				}
			} else if(layer != null) {
				// selected columns
				LayerTableControl layerTableControl = GetLayerTableControl(layer);					
				int[] selectedColumns = layerTableControl.GetSelectedColumnIndices();
				layer.StartTransaction("TA_Column_ChangeProps");
				for(int i = 0; i < selectedColumns.Length; i++) {
					layer.Columns[selectedColumns[i]].Textcolor = color;
				}
				layer.CommitTransaction();
			}

			// Refresh text editor
			if(layoutControl != null)
				layoutControl.ResetEditModeTextbox();
		}

		/// <summary>
		/// Applies the current pen color to the selected individual style.
		/// </summary>
		private void ApplyPenColor( Color color )
		{
			// The overload without a flag always asks before activating individual presentations.
			ApplyPenColor(color, true);
		}

		private void ApplyPenColor( Color color, bool askForChangeToIndividual )
		{
			// Remind ~which~ objects to format
			Map map = this.GetActiveMap();
			LayoutControl layoutControl = this.GetActiveLayoutControl();

			// Format for map
			if(map != null) {
				MapLayer[] mapLayers = this.getMapLayersToApplyAttributes();
				if(mapLayers == null)
					return;
				// ArrayList for Individuals, which possibly have to be activated
				System.Collections.ObjectModel.Collection<MapLayer> individualsToActivate = new System.Collections.ObjectModel.Collection<MapLayer>();
				// Apply pen
				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try {
					for(int i = 0; i < mapLayers.Length; i++) {
						// The assign index is taken from the layer in the loop, so every layer
						// receives the pen at its own index.
						int assignIndex = this.GetAssignIndex(mapLayers[i].Layer);
                        SymeLor.GeoMarketing.Api.Presentation presentation = mapLayers[i].Presentations.ActivePresentation;
						// Every layer type except point gets the pen, including polygon and text
						// layers.
						if(mapLayers[i].Layer.Type != LayerType.Point) {
							mapLayers[i].Presentations.Individual.SetPen(assignIndex, new RgPen(color), AttributeUpdateType.OnlyColor);
							if(!mapLayers[i].Presentations.ActivePresentation.IndividualPensVisible)
								individualsToActivate.Add(mapLayers[i]);
						}
					}

					// Possibly let the user select an individual
					if(askForChangeToIndividual && individualsToActivate.Count > 0) {
						DialogResult dialogResult = MessageBox.Show(
									null,
							StringTable.Get("FormatAskForIndividual"),
							StringTable.Get("FormatAskForIndividualHeader"),
							MessageBoxButtons.YesNo);

						if(dialogResult == DialogResult.Yes) {
							for(int i = 0; i < individualsToActivate.Count; i++) {
								// Only Activate is called here. Transparent is not reset as it is
								// in ApplyBrush and ApplySolidColor.
								individualsToActivate[i].Presentations.Individual.Activate();
							}
						}
					}	// ArrayList individualsToActivate
				} catch {
					map.Layout.RollbackTransaction();
				} finally {
					map.Layout.CommitTransaction();
				}
			}	// Format for layout pages (i.e. change attribute of elements)
			else if(layoutControl != null) {
				layoutControl.ApiLayout.StartTransaction("TA_Layout_ChangeElementPen");
				try {
					foreach(int key in layoutControl.SelectedObjectKeys) {
						LayoutElement element = layoutControl.ActivePage.SearchElement(key);
						if(element != null) {
							// Each element decides how SetPenColor applies. Missing keys are
							// skipped.
							element.SetPenColor(color);
						}
					}
				} catch {
					layoutControl.ApiLayout.RollbackTransaction();
				} finally {
					layoutControl.ApiLayout.CommitTransaction();
				}
			}

			// Refresh text editor
			if(layoutControl != null)
				layoutControl.ResetEditModeTextbox();
		}

		/// <summary>
		/// Applies the current contentAlignment for labels in the map or text-elements in a layout.
		/// </summary>
		/// <param name="contentAlignment">
		/// The content alignment.
		/// </param>
		internal void ApplyTextContentAlignment(ContentAlignment contentAlignment)
		{
			// An active work layer takes priority. If it is not a text layer, nothing is aligned
			// and the layout is not considered.
			MapLayer workLayer = this.GetActiveWorkLayer();
			if(workLayer != null) {
				if(workLayer.Layer.Type == LayerType.Object) {
					workLayer.Layer.StartTransaction("TA_TextElement_ChangeAlignment");
					try {
						// Only the selected objects of the text layer are changed. Objects that
						// are not TextElement are skipped.
						int[] selectedIndices = workLayer.Layer.SelectedIndices;
						for(int i = 0; i < selectedIndices.Length; i++) {
							LayoutElement element = workLayer.Layer.GetObjectLayerElement(selectedIndices[i]);
							if(element != null && element is TextElement) {
								((TextElement)element).Alignment = contentAlignment;
							}
						}
					} catch {
						workLayer.Layer.RollbackTransaction();
					} finally {
						workLayer.Layer.CommitTransaction();
					}
				}
			} else {
				LayoutControl layoutControl = this.GetActiveLayoutControl();
				if(layoutControl != null) {
					layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeAlignment");
					try {
						System.Collections.ObjectModel.Collection<int> selectedkeys = layoutControl.SelectedObjectKeys;
						for(int i = 0; i < selectedkeys.Count; i++) {
							LayoutElement element = layoutControl.ActivePage.SearchElement(selectedkeys[i]);
							if(element != null && element is TextElement) {
								((TextElement)element).Alignment = contentAlignment;
							}
							// On layout pages, table elements take the alignment as well as text
							// elements.
							if(element != null && element is TableElement) {
								((TableElement)element).Alignment = contentAlignment;
							}
						}
					} catch {
						layoutControl.ApiLayout.RollbackTransaction();
					} finally {
						layoutControl.ApiLayout.CommitTransaction();
					}
				}

			}

		}

		/// <summary>
		/// Applies the current heading level (if any) for text-elements in a layout.
		/// </summary>
		internal void ApplyTextHeadingLevel(TextElementCategory headingLevel)
		{
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			if(layoutControl == null) return;
			// Unknown means that no heading level was chosen. The method returns before a
			// transaction starts, so existing levels stay unchanged.
			if(headingLevel == TextElementCategory.NotSet) return;
			layoutControl.ApiLayout.StartTransaction("TA_ChangeLayoutobjectProperties");
			try {
				ReportSettings reportSettings = RegioApplication.Settings.GetReportSettings();
				System.Collections.ObjectModel.Collection<int> selectedkeys = layoutControl.SelectedObjectKeys;
				for(int i = 0; i < selectedkeys.Count; i++) {
					LayoutElement element = layoutControl.ActivePage.SearchElement(selectedkeys[i]);
					if(element != null && element is TextElement) {
						((TextElement)element).HeadingLevel = headingLevel;
					}
				}
			} catch {
				layoutControl.ApiLayout.RollbackTransaction();
			} finally {
				layoutControl.ApiLayout.CommitTransaction();
			}
		}
		#endregion

		#region LabelZoomRangeDialogLocation
		/// <summary>
		/// Static, so the dialog position is shared by all GuiManager instances for the rest of the
		/// session.
		/// </summary>
		internal static Point LabelZoomRangeDialogLocation { get { return _LabelZoomRangeDialogLocation; } set { _LabelZoomRangeDialogLocation = value; } }
		#endregion  LabelZoomRangeDialogLocation

		/// <summary>
		/// Adds a new chart to the selected layout page.
		/// </summary>
		/// <param name="r"></param>
		internal void AddNewLayoutChart(RECTANGLE r)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null) return;
			// The presentations control creates the chart. A null result means nothing was added,
			// and the selection and panels stay unchanged.
			ChartElement element = _mainForm.PresentationsControl.AddNewLayoutChart(layoutControl.ActivePage, r);
			if(element != null) {
				// The selection is cleared first, so the new element ends up as the only selected
				// element.
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				// The tab path is set last, after the panel has been activated.
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.ChartData);

			}
		}

		/// <summary>
		/// Adds a new table to the selected layout page.
		/// </summary>
		/// <param name="r"></param>
		internal void AddNewLayoutTable(RECTANGLE r)
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null) return;
			TableElement element = _mainForm.PresentationsControl.AddNewLayoutTable(layoutControl.ActivePage, r);
			if(element != null) {
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				// Opens the table settings tab for the new table.
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutTableSettings);
			}
		}
      
		/// <summary>
		/// Adds a new legend to the selected layout page.
		/// </summary>
		/// <param name="r"></param>
		internal void AddNewLegend( RECTANGLE r )
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null || layoutControl.ActivePage == null) return;
			// Legends, map scales and north arrows need a reference map. Cancelling returns
			// silently, and a layout without maps shows a hint instead.
			AskForReferenceMapResult referenceMapResult = GuiTools.AskForReferenceMap(layoutControl.ApiLayout, _mainForm);
			if(referenceMapResult.Cancelled) {
				return;
			} else if(referenceMapResult.NoMapInDocument) {
				GuiMessages.ShowHint(StringTable.Get("NoMapsInLayoutForLegend"));
				return;
			}
			// The legend is created by the reference map, not by the page.
			MapLegendElement element = referenceMapResult.ReferenceMap.CreateLegend(r, layoutControl.ActivePage);
			if(element != null) {
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutLegendSettings);
			}
		}

		/// <summary>
		/// Adds a new TOC to the selected layout page.
		/// </summary>
		/// <param name="rectangle"></param>
		internal void AddNewToc( RECTANGLE rectangle )
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null || layoutControl.ActivePage == null)
				return;

			// A contents list needs no reference map and is created with the default format.
			SymeLor.GeoMarketing.Api.TOCElement element = layoutControl.ActivePage.AddTOC(rectangle, TOCFormat.CreateDefault());
			if(element != null) {
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutTocSettings);
			}
		}

		/// <summary>
		/// Adds a new mapscale to the selected layout page.
		/// </summary>
		/// <param name="rectangle"></param>
		private void AddNewMapScale( RECTANGLE rectangle )
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null || layoutControl.ActivePage == null) return;

			AskForReferenceMapResult referenceMapResult = GuiTools.AskForReferenceMap(layoutControl.ApiLayout, _mainForm);
			if(referenceMapResult.Cancelled) {
				return;
			} else if(referenceMapResult.NoMapInDocument) {
				GuiMessages.ShowHint(StringTable.Get("NoMapsInLayoutForMapScale"));
				return;
			}

			// The scale element is bound to the chosen reference map and starts with the default
			// description.
			MapScaleElement element = layoutControl.ActivePage.AddMapScale(rectangle, referenceMapResult.ReferenceMap, MapScaleDescription.CreateDefault());
			if(element != null) {
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutMapScaleSettings);
			}
		}

		/// <summary>
		/// Adds a new north arrow to the selected layout page.
		/// </summary>
		/// <param name="rectangle"></param>
		private void AddNewNorthArrow( RECTANGLE rectangle )
		{
			LayoutControl layoutControl = GetActiveLayoutControl();
			if(layoutControl == null || layoutControl.ActivePage == null) return;

			AskForReferenceMapResult referenceMapResult = GuiTools.AskForReferenceMap(layoutControl.ApiLayout, _mainForm);
			if(referenceMapResult.Cancelled) {
				return;
			} else if(referenceMapResult.NoMapInDocument) {
				GuiMessages.ShowHint(StringTable.Get("NoMapsInLayoutForNorthArrow"));
				return;
			}

			// The north arrow is bound to the chosen reference map and starts with the default
			// description.
			NorthArrowElement element = layoutControl.ActivePage.AddNorthArrow(rectangle, referenceMapResult.ReferenceMap, NorthArrowDescription.CreateDefault());
			if(element != null) {
				layoutControl.SelectAllElements(false);
				layoutControl.SelectElement(element.Key, true);
				// The second line (using the event) is a fix. The event is fired after all elements are selected and keeps the path in
				// the presenationscontrol, otherwise, the wrond TabPath is set some when within the method (the ObjectGP is activated).
				SetDockableComponentVisible(DockableComponent.TAM_Presentations, true);
				ActivateDockableComponent(DockableComponent.TAM_Presentations);
				_mainForm.PresentationsControl.SetActivePath(Gui.Presentations.TabPath.LayoutNorthArrowSettings);
			}
		}

	}
}
