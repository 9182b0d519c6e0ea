/*
 * Builds the map and table pages of a location report: per-location flow maps with flow tables, a
 * coverage map, an overview map and a colour-coded location table, plus the symbol-classified map
 * layers those pages draw on. The flow methods work on the live map: inside a layout transaction
 * they hide objects, show the ones belonging to one location and set up a stream presentation,
 * then copy the map into the report, fit it, drop invisible layers, add a legend and hand the
 * table part to AddLocationFlowTable. Layer visibility is shared state: AddAllocationLayersToMap
 * returns its layers hidden, and the flow and coverage methods switch their layers on before
 * adding the map and hide them again afterwards. Every report map goes through
 * RemoveInvisibleMapLayers before its legend is created.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting.Layout;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal partial class HuffHandler
	{

		/// <summary>
		/// Zu einer isolierten Darstellung der Flows zu einem neuen Standort müssen
		/// - die neue Standort visible sein
		/// - und die alten Standorte auf denen der "Flow-Index" steht
		/// Das bedeutet schrittweise abwechselnd neue und alte Standorte sichtbar und
		/// den Strom einfärben.
		/// </summary>
		/// <param name="report"></param>
		/// <param name="newLocationsMapLayer"></param>
		/// <param name="reallocationSourceMapLayer"></param>
		/// <param name="newLocationsColor"></param>
		private void AddFlowToNewLocationsMapAndTable(LayoutReport report,
			MapLayer newLocationsMapLayer, MapLayer reallocationSourceMapLayer, Color newLocationsColor)
		{
			//Layer undMapLyer auslesen
			Layer allocatedLayer = reallocationSourceMapLayer.Layer;
			Layer newLocationsLayer = newLocationsMapLayer.Layer;
			Map map = reallocationSourceMapLayer.Map;

			// Both columns are looked up by the string form of their IDs; locationColumn is
			// compared with each location name and reallocationColumn with the localised
			// unassigned-potential text in the filter below.
			Column reallocationColumn = allocatedLayer.Columns[ReallocationSourceFromColumnID.ToString()];
			Column locationColumn = allocatedLayer.Columns[ReallocationSourceToColumnID.ToString()];
			string toColumnKey = ReallocationSourceToColumnID.ToString();
			string flowColumnKey = this.ReallocationSourceFlowColumnIDs[0].ToString();

			// With no allocated objects nothing happens: no pages are added and no layer state is
			// changed.
			if (allocatedLayer.ObjectCount > 0)
			{
				reallocationSourceMapLayer.IsVisible = true;

				// alle bisher ausgewählten Standorte zurücksetzen
				for (int j = 0; j < this.NewLocations.Length; j++)
				{
					string newLocationName = this.NewLocations[j].Name;
					Point locationCentroid = this.NewLocations[j].Position;

					// Each location gets its own transaction, so its visibility and presentation
					// changes are committed before the map is copied into the report; on any
					// exception they are rolled back and the exception is rethrown unchanged,
					// which aborts the whole report.
					map.Layout.StartTransaction("Set flows visible");
					try
					{
						//locationNamen auslesen
						int lastSetObjectKeys = 0;
						
						// Visibility is reset on both layers before the matching objects are
						// switched on, and the same call with true after the last location undoes
						// it.
						newLocationsMapLayer.SetObjectsVisible(-3, false);
						reallocationSourceMapLayer.SetObjectsVisible(-3, false);
						// setze alle Objekte, bei denen in der newLocations-Spalte eintrag = newLocationName
						for (int i = 0; i < allocatedLayer.ObjectCount; i++)
						{
							// An object is shown when its formatted location value equals the
							// location name exactly (case-sensitive) and its reallocation value is
							// not the unassigned-potential text; lastSetObjectKeys counts these
							// shown objects.
							if (newLocationName.Equals(allocatedLayer.GetFormattedValue(i, locationColumn.Index))
								&& !RegioApplication.StringTable.Get("Huff_WhatIfScenario_UnassignedPotential")
								.Equals( allocatedLayer.GetFormattedValue( i, reallocationColumn.Index)))
							{
								lastSetObjectKeys++;
								// SetObjectsVisible receives the object key here, not the row
								// index i.
								reallocationSourceMapLayer.SetObjectsVisible(allocatedLayer.GetObjectKey(i), true);
							}
						}

						// den neuen Standort visible machen
						newLocationsMapLayer.SetObjectsVisible(j, true);
						// die Flows der alten Standorte eintrag = newLocationName auf einen neuen StreamColor setzen
						FlowPresentationDescription desc = new FlowPresentationDescription();
						// Stream settings: arrows point into the location, the flow amount comes
						// from the first flow column only, values are absolute, labels are shown
						// with a minimum size of 8, objects themselves are not drawn and all
						// legend texts are empty.
						desc.LocationColumnKey = toColumnKey;
						desc.SourceColumnKey = newLocationsLayer.IdColumn.Key;
						desc.SourceLayerKey = this.NewLocationLayerKey;
						desc.ArrowsIncoming = true;
						desc.DrawObjects = false;
						desc.Font = new RgFont();
						desc.MinimumLabelSize = 8f;
						desc.ShowLabels = true;
						desc.StreamColumnKey = flowColumnKey;
						desc.ValuesAbsolute = true;
						desc.LegendColumns = 1;
						desc.LegendSubtitle = string.Empty;
						desc.LegendTitle = string.Empty;
						desc.ShowLegendObjectCounts = false;
						desc.UseDefaultLegendText = false;
						bool valuesRelativeFlag;
						// Characteristic values come from the new-locations ID column with
						// lastSetObjectKeys as the second argument; the out flag is not used
						// afterwards.
						desc.Values = newLocationsLayer.GetCharacteristicValues(
							newLocationsLayer.IdColumn.Key, lastSetObjectKeys, false, out valuesRelativeFlag);

						// One brush per value, all in newLocationsColor, so every flow to this
						// location is drawn in the same colour whatever its class.
						desc.Brushes = new RgBrush[desc.Values.Length];
						for (int i = 0; i < desc.Brushes.Length; i++)
						{
							desc.Brushes[i] = new RgBrush(newLocationsColor);
						}

						// The stream presentation stays active on the flow layer until the
						// Individual presentation is reactivated after the loop.
						reallocationSourceMapLayer.Presentations.Stream.Initialize(desc);
						reallocationSourceMapLayer.Presentations.Stream.Activate();
						map.Layout.CommitTransaction();
					}
					catch
					{
						// irgendwas ist schief gelaufen, dann transaction abbrechen und
						map.Layout.RollbackTransaction();
						throw;
					}

					//Karte erzeugen
					report.AddHeading1(Gui.GuiManager.StringTable.Get("Huff_Report_FlowsToNewLocation", newLocationName), ReportAlignment.Left, true);
					// The map fills the remaining page area and is added only after the commit, so
					// it shows this location's visibility and stream settings.
					Size size = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
					Map reportMap = report.AddMap(size, map, ReportAlignment.Left);

					// The extent covers only the flow layer and the new-locations layer, and the
					// fitted scale is then multiplied by SCALE_FACTOR.
					reportMap.FitInMapLayers(new string[] { 
						reallocationSourceMapLayer.Key, newLocationsMapLayer.Key
					});
					reportMap.Scale = reportMap.Scale * SCALE_FACTOR;

					//Invissible MapLayer Visible false entfernen
					RemoveInvisibleMapLayers(reportMap);

					//styles beschrieben
					RECTANGLE rectangle = new RECTANGLE(
						reportMap.Rectangle.Left,
						reportMap.Rectangle.Top,
						reportMap.Rectangle.Right - PADDING,
						reportMap.Rectangle.Bottom + PADDING);
					//Legende erzeugen
					MapLegendElement legend = reportMap.CreateLegend(rectangle, reportMap.Page);

					//ShowLabels
					foreach (MapLayer layer in reportMap.MapLayers)
					{
						// The flow layer is kept out of the legend while every other remaining
						// layer is listed.
						if (layer.Key == reallocationSourceMapLayer.Key)
						{
							// das Ziel der Flows wird nicht im Legend angezeigt, 
							// sondern in der Map
							legend.SetMapItemShown(layer, false, false);
						}
						else
						{
							// alle anderen werden angezeigt
							legend.SetMapItemShown(layer, true, false);
						}
					}

					//Optimise legend
					legend.OptimizeSize(System.Drawing.ContentAlignment.TopLeft);
					// Map and legend get their own page; the flow table starts on the next one.
					report.AddPageBreak();

					//Reportinfo
					string description = Gui.GuiManager.StringTable.Get("Huff_Report_FlowsToNewLocationDescription");
					string sumHeader = Gui.GuiManager.StringTable.Get("Huff_Report_InFlowSum");
					// AddLocationFlowTable receives the To column ID before the From column ID
					// here; the closing-locations method passes them the other way round.
					AddLocationFlowTable(report, map,
						allocatedLayer, this.ReallocationSourceToColumnID, this.ReallocationSourceFromColumnID,
						this.ReallocationSourceFlowColumnIDs, locationCentroid, newLocationName, description, sumHeader);

					// Each location ends with a section break, so the next location's heading
					// starts a new section.
					report.AddSectionBreak();
				}

				// After the last location, visibility on the new-locations layer is restored and
				// the flow layer is hidden and switched back to its Individual presentation, so
				// later pages do not show this stream.
				newLocationsMapLayer.SetObjectsVisible(-3, true);
				reallocationSourceMapLayer.IsVisible = false;
				reallocationSourceMapLayer.Presentations.Individual.Activate();
			}
		}

		/// <summary>
		/// Zu einer isolierten Darstellung der Flows zu einem aufgelösten Standort müssen
		/// - die eliminierten Standorte visible sein
		/// - und alle anderen neuen Standorte auf denen der "Flow-Index" steht eintrag = source-Name
		/// Das bedeutet schrittweise abwechselnd neue und alte Standorte sichtbar und
		/// den Strom einfärben.
		/// </summary>
		/// <param name="report"></param>
		/// <param name="closingLocationsMapLayer"></param>
		/// <param name="reallocationTargetMapLayer"></param>
		/// <param name="closingLocationsColor"></param>
		private void AddFlowFromClosingLocationsMapAndTable(LayoutReport report,
			MapLayer closingLocationsMapLayer, MapLayer reallocationTargetMapLayer, Color closingLocationsColor)
		{
			//Layer und MapLayer auslesen
			Layer allocatedLayer = reallocationTargetMapLayer.Layer;
			// newLocationsLayer holds the closing-locations layer here; its ID column and key
			// become the stream source.
			Layer newLocationsLayer = closingLocationsMapLayer.Layer;
			Map map = closingLocationsMapLayer.Map;

			Column reallocationColumn = allocatedLayer.Columns[ReallocationTargetFromColumnID.ToString()];
			Column locationColumn = allocatedLayer.Columns[this.ReallocationTargetToColumnID.ToString()];
			string flowColumnKey = this.ReallocationTargetFlowColumnIDs[0].ToString();

			// The list combines the explicit closing locations with every location that a new
			// location relocates (RelocationIndex >= 0); an ID present in both produces two
			// sections. The IDs are used as the row argument into SourceLayer below.
			List<int> closingObjectIDs = new List<int>();
			foreach (int id in this.ClosingLocations)
			{
				closingObjectIDs.Add(id);
			}
			foreach (Location location in this.NewLocations)
			{
				if (location.RelocationIndex >= 0)
				{
					closingObjectIDs.Add(location.RelocationIndex);
				}
			}

			// searching the column index
			int sourceIdColumn = -1;
			// sourceIdColumn stays -1 when no column key matches SourceIDColumn.
			foreach (Column column in this.SourceLayer.Columns)
			{
				if (column.Key == this.SourceIDColumn.ToString())
				{
					sourceIdColumn = column.Index;
					break;
				}
			}
			
			if (allocatedLayer.ObjectCount > 0)
			{
				reallocationTargetMapLayer.IsVisible = true;
				//get closing location as MapLayer
				foreach (int closingObjectID in closingObjectIDs)
				{
					// The closing location's name is its formatted ID-column value; it is matched
					// against the reallocation column text below.
					string closingLocationName = SourceLayer.GetFormattedValue(
						closingObjectID, sourceIdColumn);
					Point locationCentroid = SourceLayer.GetObjectCentroid(closingObjectID);

					map.Layout.StartTransaction("Set closing locations visible");
					try
					{
						// Here lastSetObjectKeys counts every row whose location value is not the
						// unassigned-potential text, whether or not it belongs to this closing
						// location; only rows whose reallocation value equals the name are shown.
						int lastSetObjectKeys = 0;
						closingLocationsMapLayer.SetObjectsVisible(-3, false);
						reallocationTargetMapLayer.SetObjectsVisible(-3, false);

						// setze alle Objekte, bei denen in der newLocations-Spalte eintrag = closingLocationName
						for (int i = 0; i < allocatedLayer.ObjectCount; i++)
						{
							//prüfen ob Gebiet unassigned ist, geht auch bei unassigned areas una area attraction gleich null ist
							if (!RegioApplication.StringTable.Get("Huff_WhatIfScenario_UnassignedPotential")
								.Equals(allocatedLayer.GetFormattedValue(i, locationColumn.Index)))
							{
								lastSetObjectKeys++;
								string nameValue = allocatedLayer.GetFormattedValue(i, reallocationColumn.Index);

								if (closingLocationName.Equals(nameValue))
								{
									reallocationTargetMapLayer.SetObjectsVisible(allocatedLayer.GetObjectKey(i), true);
								}
							}
						}

						// den closingLocation visible machen
						closingLocationsMapLayer.SetObjectsVisible(this.SourceLayer.GetObjectKey(closingObjectID), true);
						// die Flows der alten Standorte eintrag = newLocationName auf einen neuen StreamColor setzen
						FlowPresentationDescription desc = new FlowPresentationDescription();
						// The stream is keyed on the reallocation column with arrows pointing
						// away, the mirror of the new-locations method; the remaining settings
						// match it.
						desc.LocationColumnKey = reallocationColumn.Key;
						desc.StreamColumnKey = flowColumnKey;
						desc.SourceColumnKey = newLocationsLayer.IdColumn.Key;
						desc.SourceLayerKey = newLocationsLayer.Key;
						desc.ArrowsIncoming = false;
						desc.DrawObjects = false;
						desc.Font = new RgFont();
						desc.MinimumLabelSize = 8f;
						desc.ShowLabels = true;
						desc.ValuesAbsolute = true;
						desc.LegendColumns = 1;
						desc.LegendSubtitle = string.Empty;
						desc.LegendTitle = string.Empty;
						desc.ShowLegendObjectCounts = false;
						desc.UseDefaultLegendText = false;
						bool valuesRelativeFlag;
						// Values come from the map layer's reallocation column, not from the
						// source layer's ID column as in the new-locations method.
						desc.Values = reallocationTargetMapLayer.GetCharacteristicValues(reallocationColumn.Key,
							lastSetObjectKeys, false, out valuesRelativeFlag);

						desc.Brushes = new RgBrush[desc.Values.Length];
						for (int i = 0; i < desc.Brushes.Length; i++)
						{
							desc.Brushes[i] = new RgBrush(closingLocationsColor);
						}

						// As in the new-locations method, one brush colour for all values and a
						// stream presentation that stays active until the Individual presentation
						// is reactivated after the loop.
						reallocationTargetMapLayer.Presentations.Stream.Initialize(desc);
						reallocationTargetMapLayer.Presentations.Stream.Activate();
						map.Layout.CommitTransaction();
					}
					catch
					{
						// irgendwas ist schief gelaufen, dann transaction abbrechen und
						map.Layout.RollbackTransaction();
						throw;
					}

					//Karte erzeugen
					report.AddHeading1(Gui.GuiManager.StringTable.Get("Huff_Report_FlowsFromClosingLocation", closingLocationName), ReportAlignment.Left, true);
					Size size = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
					Map reportMap = report.AddMap(size, map, ReportAlignment.Left);

					// The extent covers only the flow layer and the closing-locations layer before
					// the SCALE_FACTOR zoom.
					reportMap.FitInMapLayers(new string[] {
						reallocationTargetMapLayer.Key, closingLocationsMapLayer.Key});
					reportMap.Scale = reportMap.Scale * SCALE_FACTOR;

					//Invissible MapLayer Visible false entfernen
					RemoveInvisibleMapLayers(reportMap);

					RECTANGLE rectangle = new RECTANGLE(
						reportMap.Rectangle.Left,
						reportMap.Rectangle.Top,
						reportMap.Rectangle.Right - PADDING,
						reportMap.Rectangle.Bottom + PADDING);
					//Legende erzeugen
					MapLegendElement legend = reportMap.CreateLegend(rectangle, reportMap.Page);

					foreach (MapLayer layer in reportMap.MapLayers)
					{
						if (layer.Key == reallocationTargetMapLayer.Key)
						{
							// das Ziel der Flows wird nicht im Legend angezeigt, 
							// sondern in der Map
							legend.SetMapItemShown(layer, false, false);
						}
						else
						{
							// alle anderen werden angezeigt
							legend.SetMapItemShown(layer, true, false);
						}
					}

					//Optimise legend
					legend.OptimizeSize(System.Drawing.ContentAlignment.TopLeft);
					report.AddPageBreak();

					//Reportinfo
					string description = Gui.GuiManager.StringTable.Get("Huff_Report_FlowsFromClosingLocationDescription");
					string sumHeader = Gui.GuiManager.StringTable.Get("Huff_Report_OutFlowSum");
					// From and To column IDs are passed in the opposite order to
					// AddFlowToNewLocationsMapAndTable, with the out-flow sum header.
					AddLocationFlowTable(report, map,
						allocatedLayer, this.ReallocationTargetFromColumnID, this.ReallocationTargetToColumnID,
						this.ReallocationTargetFlowColumnIDs, locationCentroid, closingLocationName, description, sumHeader);

					report.AddSectionBreak();
				}

				// Besides restoring the closing layer, this also resets object visibility on the
				// target layer before hiding it and reactivating its Individual presentation.
				closingLocationsMapLayer.SetObjectsVisible(-3, true);
				reallocationTargetMapLayer.IsVisible = false;
				reallocationTargetMapLayer.SetObjectsVisible(-3, true);
				reallocationTargetMapLayer.Presentations.Individual.Activate();
			}
		}



		/// <summary>
		/// Inserts each allocated layer at position 0 of the map's element root and gives it a
		/// symbol presentation on the column whose key equals AllocatedPotentialColumnIDs[i].
		/// AllocatedPotentialColumnIDs and AllocationLayerKeys are indexed in step with
		/// allocatedLayers, so both need at least as many entries. Layers are visible only during
		/// setup and are returned hidden, so report pages must switch on the ones they use.
		/// </summary>
		private MapLayer[] AddAllocationLayersToMap(Layer[] allocatedLayers, Map map)
		{
			MapLayer[] allocatedMapLayers = new MapLayer[allocatedLayers.Length];
			for (int i = 0; i < allocatedLayers.Length; i++)
			{
				allocatedMapLayers[i] = map.ElementRoot.InsertLayer(allocatedLayers[i], 0);
				allocatedMapLayers[i].IsVisible = true;
				for (int j = 0; j < allocatedLayers[i].Columns.Count; j++)
				{
					// Only the matching column gets a presentation; if none matches, the layer
					// keeps its existing presentation and is still returned hidden.
					if (allocatedLayers[i].Columns[j].Key == this.AllocatedPotentialColumnIDs[i].ToString())
					{
						string allocatedColumnKey = allocatedLayers[i].Columns[j].Key;
						SimplePresentationDescription desc =
							DialogManager.Instance.GetSymbolPresentationDescription(
							this.AllocationLayerKeys[i], allocatedColumnKey);



						// create range classification
						if (desc.ColumnKey == int.MinValue.ToString())
						{
							// how many ranges
							int rangeCount = 8;
							// Eight ranges by default; for 1 to 42 objects the count is the
							// truncated square root, e.g. 20 objects give 4 ranges (sqrt 4.47) and
							// 42 give 6, while 0 or 43 and more keep 8. One to three objects yield
							// a single range.
							if (allocatedLayers[i].ObjectCount > 0 &&
								allocatedLayers[i].ObjectCount < 43)
							{
								rangeCount = (int)Math.Sqrt(allocatedLayers[i].ObjectCount);
							}

							// create ranges with different symbols and colors
							Range[] newRanges = new Range[rangeCount];
							// The loop runs over the colours from GetPresentationColors; each
							// range gets a solid brush, a symbol and a 0.6 pen, all in that
							// colour.
							Color[] colors = GetPresentationColors(rangeCount);
							for (int k = 0; k < colors.Length; k++)
							{
								RgBrush brush = new RgBrush();
								brush.Type = RegioBrushType.Solid;
								brush.ForeColor = colors[k];
								RgSymbol symbol = new RgSymbol();
								// try to get the first symbol from the default symbol palette
								ArrayList symbols = PaletteManager.GetManager().GetSymbolPalette();
								if (symbols != null && symbols.Count > 0 && symbols[0] is RgSymbol)
								{
									symbol = (RgSymbol)symbols[0];
								}
								symbol.UsesOriginalColor = false;
								symbol.Color = colors[k];
								symbol.Size = 2.0f;
								RgPen pen = new RgPen();
								pen.Size = 0.6f;
								pen.Color = colors[k];
								newRanges[k] = new Range();
								newRanges[k].Brush = brush;
								newRanges[k].Pen = pen;
								newRanges[k].Symbol = symbol;
							}
							// Range bounds are computed over the column with equal distances and
							// half-open bounds, then the description takes the ranges with Integer
							// bounds mode and the real column key in place of the int.MinValue
							// key.
							allocatedLayers[i].CreateRanges(allocatedColumnKey, RangeCalcMode.EqualDistance, RangeBoundsMode.GreaterEqualA_SmallerB, newRanges);
							desc.ColumnKey = allocatedColumnKey;
							desc.RangeBoundsMode = RangeBoundsMode.Integer;
							desc.Ranges = newRanges;
							desc.LegendSubtitle = string.Empty;
						}
						// Whether built here or returned by the dialog manager, the description is
						// applied and activated as the symbol presentation.
						allocatedMapLayers[i].Presentations.Symbol.Initialize(desc);
						allocatedMapLayers[i].Presentations.Symbol.Activate();
					}
				}
				// Hidden again so this layer only appears where a page switches it on.
				allocatedMapLayers[i].IsVisible = false;
			}
			return allocatedMapLayers;
		}


		/// <summary>
		/// A null coverage layer adds nothing. Otherwise the layer is visible only for this page:
		/// heading, description text, a full-page map fitted to the coverage layer and scaled by
		/// SCALE_FACTOR, and a legend of the layers left after invisible ones are removed.
		/// </summary>
		private void AddCoverageMap(LayoutReport report, MapLayer coverageMapLayer)
		{
			if (coverageMapLayer != null)
			{
				coverageMapLayer.IsVisible = true;
				report.AddHeading1(Gui.GuiManager.StringTable.Get("Huff_Report_Coverage"), ReportAlignment.Left, true);
				report.AddText(Gui.GuiManager.StringTable.Get("Huff_Report_CoverageDescription"), ReportAlignment.Left);

				//Free map
				Size size = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
				Map reportMap = report.AddMap(size, coverageMapLayer.Map, ReportAlignment.Left);

				reportMap.FitInMapLayers(new string[] {coverageMapLayer.Key});
				reportMap.Scale = reportMap.Scale * SCALE_FACTOR;

				//Invissible MapLayer Visible false entfernen
				RemoveInvisibleMapLayers(reportMap);

				RECTANGLE rectangle = new RECTANGLE(
						reportMap.Rectangle.Left,
						reportMap.Rectangle.Top,
						reportMap.Rectangle.Right - PADDING,
						reportMap.Rectangle.Bottom + PADDING);

				//Legende erzeugen
				MapLegendElement legend = reportMap.CreateLegend(rectangle, reportMap.Page);

				//Optimise legend
				legend.OptimizeSize(System.Drawing.ContentAlignment.TopLeft);
				report.AddPageBreak();

				// Hiding the layer again keeps the coverage out of maps added later.
				coverageMapLayer.IsVisible = false;

			}

		}

		/// <summary>
		/// Advances the progress by one and reports it before checking cancellation, so a cancelled
		/// step is still reported before TransactionCancelledException unwinds the caller.
		/// </summary>
		private static void NextProgressStep(Progress progress)
		{
			++progress.Value;
			GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
			if (progress.Cancelled)
			{
				throw new SymeLor.GeoMarketing.Shared.TransactionCancelledException();
			}
		}

		/// <summary>
		/// Creates table at end of the table per company for own locations
		/// </summary>
		/// <param name="report"></param>
		/// <param name="closingKeys"></param>
		private void AddLocationInfoTable(LayoutReport report,
			System.Collections.Generic.List<int> closingKeys,
			Color newLocationsColor,
			Color closedLocationsColor)
		{

			// cells, colors and sortables are parallel lists: entry n of each belongs to the same
			// table row, which lets the sort below reorder rows through one index array.
			List<string[]> cells = new List<string[]>();
			List<Color> colors = new List<Color>();
			List<string> sortables = new List<string>();

			// search attraction column index
			int attractionColumnIndex = -1;
			// attractionColumnIndex stays -1 when the source layer has no attraction column;
			// competitionColumnIndex below behaves the same.
			foreach (Column column in this._SourceLayer.Columns)
			{
				if (column.Key.Equals(this._AttractionColumnID.ToString()))
				{
					attractionColumnIndex = column.Index;
					break;
				}
			}

			// search competition column index
			int competitionColumnIndex = -1;
			foreach (Column column in this._SourceLayer.Columns)
			{
				if (column.Key.Equals(this._CompetitionColumnID.ToString()))
				{
					competitionColumnIndex = column.Index;
					break;
				}
			}

			// Table
			// add user locations to the table

			foreach (Location location in this.NewLocations)
			{
				{
					// get attraction value
					string attractionValue = string.Empty;
					// Own locations' attraction is formatted from the Location value: ToString
					// when there is no attraction column or it is INTEGER, the column's decimal
					// places when FLOAT, e.g. 2 places give n2 with separators (1,234.50 in an
					// English culture) or f2 without (1234.50); any other column type leaves the
					// cell empty.
					if (attractionColumnIndex == -1 ||
						this._SourceLayer.Columns[attractionColumnIndex].Type == LayerColumnType.INTEGER)
					{
						attractionValue = location.Attraction.ToString();
					}
					else if (this._SourceLayer.Columns[attractionColumnIndex].Type == LayerColumnType.FLOAT)
					{
						if (this._SourceLayer.Columns[attractionColumnIndex].ShowSeparator)
						{
							attractionValue = string.Format("{0:n" + this._SourceLayer.Columns[attractionColumnIndex].DecimalPlaces + "}", location.Attraction);
						}
						else
						{
							attractionValue = string.Format("{0:f" + this._SourceLayer.Columns[attractionColumnIndex].DecimalPlaces + "}", location.Attraction);
						}
					}
					// Own locations are labelled with _OwnLocationsString and coloured with
					// newLocationsColor.
					cells.Add(new string[] { location.Name, this._OwnLocationsString, attractionValue });
					sortables.Add(location.Name);
					colors.Add(newLocationsColor);
				}
			}

			// add other locations to table
			for (int j = 0; j < this.SourceKeys.Length; j++)
			{
				// Negative source keys are skipped; for the rest the row index is looked up from
				// the key, and SourceKeys and _SourceNames must line up by position.
				if (this.SourceKeys[j] > -1)
				{
					{
						int sourceRowIndex = this.SourceLayer.GetObjectIndex(
							this.SourceKeys[j]);

						string attraction;
						if (attractionColumnIndex > -1)
						{
							attraction = this.SourceLayer.GetFormattedValue(sourceRowIndex, attractionColumnIndex);
						}
						else
						{
							// Without an attraction column every other location shows 100.
							attraction = 100.ToString();
						}
						cells.Add(new string[] { _SourceNames[j], 
							this.SourceLayer.GetFormattedValue(sourceRowIndex, competitionColumnIndex), attraction });
						sortables.Add(_SourceNames[j]);
						// Locations whose key is in closingKeys get the closed colour; the rest
						// use the report grid cell text colour from the settings.
						if (closingKeys.Contains(this.SourceKeys[j]))
						{
							colors.Add(closedLocationsColor);
						}
						else
						{
							colors.Add(Gui.GuiManager.RegioApplication.Settings.GetReportSettings().GridCell.ForeColor);
						}
					}
				}
			}

			// count_sort starts as 0..n-1; Array.Sort orders a copy of the names with
			// NaturalStringComparer and moves count_sort entries along, so count_sort[k] is the
			// original index of the k-th name. Example: names B, A give count_sort 1, 0 if the
			// comparer puts A first.
			int[] count_sort = new int[sortables.Count];
			for (int i = 0; i < sortables.Count; i++)
			{
				count_sort[i] = i;
			}
			NaturalStringComparer comparer = new NaturalStringComparer();
			System.Array.Sort(sortables.ToArray(), count_sort, comparer);

			// Name and belonging columns take 40% of the width each, attractiveness 20%.
			float[] columnProportions = new float[] { 0.4f, 0.4f, 0.2f };

			// create text table
			string[,] texts = new string[count_sort.Length + 1, 3];
			texts[0, 0] = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_LocationName");
			texts[0, 1] = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_Belonging");
			texts[0, 2] = SymeLor.GeoMarketing.Gui.GuiManager.StringTable.Get("Huff_Report_Attractiveness");

			for (int k = 0; k < count_sort.Length; k++)
			{
				int i = count_sort[k];
				texts[k + 1, 0] = cells[i][0];
				texts[k + 1, 1] = cells[i][1];
				texts[k + 1, 2] = cells[i][2];
			}
			//Tabelle erzeugen
			TableElement table = report.AddTable(report.GetAvailableWidth(),
				ReportAlignment.Center, texts, columnProportions, null, true, true);
			// One data cell format is reused for every row: only the font flag is marked valid and
			// PensSet is an all-false array, and its fore colour is changed before each
			// ApplyRowCellFormat.
			RgCellFormat format = table.GetTableFormat().DataCellFormat;
			format.FormatValid = CellFormat.UpdateFlags.Font;
			format.PensSet = new bool[6];

			// set colors
			for (int k = 0; k < count_sort.Length; k++)
			{
				// colors[count_sort[k]] picks the colour of the same original entry that filled
				// row k+1.
				format.Font.ForeColor = colors[count_sort[k]];
				table.ApplyRowCellFormat(format, k + 1, k + 1);
			}

		}

		/// <summary>
		/// Unlike the other map pages this adds no heading and no page break, and every remaining
		/// layer is listed in the legend.
		/// </summary>
		private void AddOverviewMap(LayoutReport report, Map map,
			int[] layerIndices, int[][] keys)
		{
			int pageWidth = report.GetAvailableWidth();
			int pageHeight = report.GetAvailableHeight();
			Map reportMap = report.AddMap(new Size(pageWidth, pageHeight),
				map, ReportAlignment.Left);

			// The map is fitted to the given objects, with each layer index paired with its key
			// array.
			reportMap.FitInByKeys(layerIndices, keys);
			reportMap.Scale = reportMap.Scale * SCALE_FACTOR;
			// Scales below 20000 are raised to 20000, e.g. a fitted 12000 becomes 20000 while
			// 50000 stays.
			if (reportMap.Scale < 20000)
			{//prevent too large scale for small layers
				reportMap.Scale = 20000;
			}

			//Invissible MapLayer Visible false entfernen
			RemoveInvisibleMapLayers(reportMap);

			RECTANGLE rectangle = new RECTANGLE(
				reportMap.Rectangle.Left,
				reportMap.Rectangle.Top,
				reportMap.Rectangle.Right - PADDING,
				reportMap.Rectangle.Bottom + PADDING);
			//styles werden beschrieben
			MapLegendElement legend = reportMap.CreateLegend(rectangle, reportMap.Page);
			//ShowLabels
			foreach (MapLayer layer in reportMap.MapLayers)
			{
				legend.SetMapItemShown(layer, true, false);
			}
			//Optimise legend
			legend.OptimizeSize(System.Drawing.ContentAlignment.TopLeft);

		}

		/// <summary>
		/// Walks the report map's layers from last to first so Remove does not shift the positions
		/// of layers not yet checked; only this report map's layer list is changed.
		/// </summary>
		private void RemoveInvisibleMapLayers(Map reportMap)
		{
			for (int i = reportMap.MapLayers.Count - 1; i >= 0; i--)
			{
				if (!reportMap.MapLayers[i].IsVisible)
				{
					reportMap.MapLayers[i].Remove();
				}
			}
		}

	}
}
