/*
 * Writes a map layer's vector objects to a KML file: each object becomes a named Placemark, and
 * area and line objects get shared Style elements built from the renderer's brush and pen. The
 * public file-name Export overloads pass through a private Export that checks the KMLExport
 * feature, then into ExportLicensed, which does all the writing inside a layer transaction. The
 * stream overloads always throw NotSupportedException. CanExport applies the same feature check
 * and turns down raster layers; the map-layer form also requires the active renderer to support
 * attribute queries.
 */
namespace SymeLor.GeoMarketing.Filters
{
	using System;
	using System.IO;
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.Shared;
	using System.Xml;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Drawing;


	public class KMLExportFilter : IExportFilter
	{
		public string Name
		{
			get { return StringManager.GetString("Filter_KML"); }
		}

		public string FileFilter
		{
			get { return "*.kml"; }
		}

		/// <summary>
		/// A raster layer or a disabled feature gives false. Otherwise the active renderer decides,
		/// because ExportLicensed asks the renderer for Q_BRUSH and Q_PEN for each object.
		/// </summary>
		public bool CanExport(IMapLayer mapLayer)
		{
			if (!FeatureManager.SupportsFeature("KMLExport"))
				return false;

			if (mapLayer.Layer.Type == LayerType.Raster)
				return false;

			// Actually, all layers which
			// support attribute query should
			// be exportable...
			ILayerRenderer activeRenderer = mapLayer.ActiveRenderer;
			return activeRenderer.SupportsAttributeQuery;
		}

		/// <summary>
		/// Only the layer is checked here, because without a map layer ExportLicensed falls back to
		/// the layer's default renderer.
		/// </summary>
		public bool CanExport(ILayer layer)
		{
			if (!FeatureManager.SupportsFeature("KMLExport"))
				return false;

            return layer.Type != LayerType.Raster;
        }

		public bool SupportsHierarchies
		{
			get	{ return false;	}
		}

		public bool IsDefault
		{
			get { return false;	}
		}

		public bool SupportsStreams
		{
			get	{ return false;	}
		}
		public bool SupportsLogicalNames
		{
			get { return false; }
		}
		public void Export(IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress, string logicalName)
		{			
			// The map layer is passed along so that its active renderer supplies the styles.
			// withOwners is passed as false.
			this.Export(mapLayer.Layer, mapLayer, filename, backend, project, outerProgress, false,logicalName);
		}


		public void Export(IMapLayer mapLayer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, string logicalName)
		{
			throw new NotSupportedException();
		}


		public void Export(ILayer layer, string filename, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName)
		{
			// A null map layer is passed, so objects are styled by layer.DefaultRenderer. The
			// withOwners argument is replaced by false.
			this.Export(layer, null, filename, backend, project, outerProgress, false,logicalName);
		}

		private void Export(ILayer layer, IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName)
		{
			// Checked again because the public Export overloads can be called without CanExport
			// first. A disabled feature throws before the file is created.
			if (!FeatureManager.SupportsFeature("KMLExport"))
				throw new NotSupportedException();
			ExportLicensed(layer, mapLayer, filename, backend, project, outerProgress, withOwners, logicalName);
		}

		private void ExportLicensed(ILayer layer, IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName)
		{
			
			// All writing runs inside a layer transaction. It is committed only after the writer
			// is disposed and the file closed; any exception rolls it back and is rethrown
			// unchanged.
			layer.StartTransaction(null);
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;

				// Find ID column
				int colID = 0;
				// The first column flagged as the ID column supplies each Placemark name. If no
				// column is flagged, column 0 is used.
				for (int i = 0; i < layer.ColumnCount; i++)
				{
					if (layer.GetColumn(i).IsIDColumn)
					{
						colID = i;
						break;
					}
				}

				// The active renderer is used only if it supports attribute queries; otherwise, or
				// with no map layer, the layer's default renderer is used.
				ILayerRenderer renderer = null;

				if (mapLayer != null)
				{
					renderer = mapLayer.ActiveRenderer;

					// Actually, all layers which
					// support attribute query should
					// be exportable...
					if (!renderer.SupportsAttributeQuery)
						renderer = null;
				}

				if (renderer == null)
				{
					renderer = layer.DefaultRenderer;
				}


				// XmlWriter.Create with a file name creates or overwrites the file, and the using
				// block closes it before the commit.
				using (XmlWriter writer = XmlWriter.Create(filename, settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("kml", "http://earth.google.com/kml/2.0");
					writer.WriteStartElement("Document");
					writer.WriteElementString("name", logicalName);

					// Only area, line and point layers produce Placemarks. Any other type yields a
					// Document holding just its name.
					switch (layer.Type)
					{
						case LayerType.Area:
							// Brushes and pens are numbered separately in the order they first
							// appear. The pair of numbers identifies a style, and the third map
							// keeps the first brush and pen seen for each pair, so one Style
							// element is written per distinct combination.
							Dictionary<BrushDescription,int> areaBrushStylesToIndices = new Dictionary<BrushDescription,int>();
							Dictionary<PenDescription,int> areaPenStylesToIndices = new Dictionary<PenDescription,int>();
							Dictionary<PairOf<int>,KeyValuePair<BrushDescription,PenDescription>> areaStyleKeysToStyles = new Dictionary<PairOf<int>,KeyValuePair<BrushDescription,PenDescription>>();
                     

							// areas
							for (int i = 0; i < layer.ObjectCount; i++)
							{
								IGeoObject obj = layer.GetGeoObject(i);
								Point[][] coords = obj.GetCoords();
								// CalcHoles flags each ring of the object. Each ring that is not a
								// hole becomes its own Polygon, and their count decides whether a
								// MultiGeometry wrapper is needed.
								bool[] holes = UnboundGeoObject.CalcHoles(coords);
								int multiGeometryCount = 0;
								foreach (bool isHole in holes)
								{
									if (!isHole)
										multiGeometryCount += 1;
								}

								writer.WriteStartElement("Placemark");
								writer.WriteElementString("name", layer.GetFormattedValue(colID, i));

								// Renderer parameters are looked up by this mapped index, while
								// the geometry and the name use the loop index i.
								int priIndex = layer.SortedIndexToUnsortedIndex_Impl(i);

								int areaBrushStyleIndex;
								BrushDescription brushDescription = (BrushDescription)renderer.GetParameter("Q_BRUSH", priIndex);
								if (areaBrushStylesToIndices.ContainsKey(brushDescription))
								{
									areaBrushStyleIndex = areaBrushStylesToIndices[brushDescription];
								}
								else
								{
									// A new description gets the next number: the first distinct
									// brush is 0, the second is 1, and so on.
									areaBrushStyleIndex = areaBrushStylesToIndices.Count;
									areaBrushStylesToIndices[brushDescription] = areaBrushStyleIndex;
								}
                                
								int areaPenStyleIndex;
								PenDescription penDescription = (PenDescription)renderer.GetParameter("Q_PEN", priIndex);
								if (areaPenStylesToIndices.ContainsKey(penDescription))
								{
									areaPenStyleIndex = areaPenStylesToIndices[penDescription];
								}
								else
								{
									areaPenStyleIndex = areaPenStylesToIndices.Count;
									areaPenStylesToIndices[penDescription] = areaPenStyleIndex;
								}

								{
									PairOf<int> styleKey = new PairOf<int>(areaBrushStyleIndex, areaPenStyleIndex);
									if (!areaStyleKeysToStyles.ContainsKey(styleKey))
									{
										areaStyleKeysToStyles[styleKey] = new KeyValuePair<BrushDescription,PenDescription>(brushDescription, penDescription);
									}
								}
								
								// For brush index 2 and pen index 0 this writes #style_2_0, which
								// matches the id of the Style element written after all
								// Placemarks.
								writer.WriteElementString("styleUrl", "#style_" + areaBrushStyleIndex + "_" + areaPenStyleIndex);
                        
								// save polygons
								if (multiGeometryCount > 1)
								{
									// Opened only when there are two or more outer rings. A single
									// outer ring is written as a bare Polygon.
									writer.WriteStartElement("MultiGeometry");
								}
								for (int j = 0; j < coords.Length; j++)
								{
									if (!holes[j])
									{
										writer.WriteStartElement("Polygon");
										writer.WriteElementString("tessellate", "1");

										writer.WriteStartElement("outerBoundaryIs");
										writer.WriteStartElement("LinearRing");
										writer.WriteStartElement("coordinates");
										for (int k = 0; k < coords[j].Length; k++)
										{
											if (k > 0)
												writer.WriteWhitespace(" ");
											// Coordinates are integers scaled by a million, so
											// X=13404954 and Y=52520008 become
											// 13.404954,52.520008,0. The invariant culture keeps
											// the dot as the decimal separator, and the altitude
											// is fixed at 0.
											writer.WriteString((((decimal)coords[j][k].X * 0.000001M).ToString(CultureInfo.InvariantCulture)) + "," + (((decimal)coords[j][k].Y * 0.000001M).ToString(CultureInfo.InvariantCulture)) + ",0");
										}
										writer.WriteEndElement();
										writer.WriteEndElement();
										writer.WriteEndElement();

										if (multiGeometryCount < coords.Length) // don't go through this if there are no holes
										{
											// A hole is attached to every outer ring that contains
											// the hole's centroid. innerBoundaryIs is opened on
											// the first match only, so an outer ring that contains
											// no hole gets no such element.
											bool hasInnerBoundaries = false;
											for (int k = 0; k < coords.Length; k++)
											{
												if (holes[k] && GeometryTools.PointInPolygon(GeometryTools.PolygonCentroid(coords[k]), coords[j]))
												{
													if (!hasInnerBoundaries)
													{
														writer.WriteStartElement("innerBoundaryIs");
														hasInnerBoundaries = true;
													}
													writer.WriteStartElement("LinearRing");
													writer.WriteStartElement("coordinates");
													for (int l = 0; l < coords[k].Length; l++)
													{
														if (l > 0)
															writer.WriteWhitespace(" ");
														writer.WriteString((((decimal)coords[k][l].X * 0.000001M).ToString(CultureInfo.InvariantCulture)) + "," + (((decimal)coords[k][l].Y * 0.000001M).ToString(CultureInfo.InvariantCulture)) + ",0");
													}
													writer.WriteEndElement();
													writer.WriteEndElement();
												}
											}
											if (hasInnerBoundaries)
											{
												writer.WriteEndElement();
											}
										}
									
										writer.WriteEndElement();                                

									}
								}
								if (multiGeometryCount > 1)
								{
									// Closes the MultiGeometry under the same condition that
									// opened it, which keeps the element nesting balanced.
									writer.WriteEndElement();
								}

								writer.WriteEndElement();
							}

							// One Style is written per brush and pen pair after all Placemarks.
							// PolyStyle takes the brush foreground color and LineStyle the pen
							// main color, both converted by ToKMLHex.
							foreach(KeyValuePair<PairOf<int>,KeyValuePair<BrushDescription,PenDescription>> keyAndStyle in areaStyleKeysToStyles)
							{
								writer.WriteStartElement("Style");
								writer.WriteAttributeString("id","style_" + keyAndStyle.Key[0] + "_" + keyAndStyle.Key[1]);
								writer.WriteStartElement("PolyStyle");
								BrushDescription brush = keyAndStyle.Value.Key;
								PenDescription pen = keyAndStyle.Value.Value;
								writer.WriteElementString("color", ToKMLHex(brush.Foreground));
								writer.WriteEndElement();
								writer.WriteStartElement("LineStyle");
								writer.WriteElementString("color", ToKMLHex(pen.MainColor));
								writer.WriteEndElement();
								writer.WriteEndElement();

							}
							break;

						case LayerType.Line:
							// Lines are styled by pen only, so style ids carry one number, such as
							// #style_0 for the first distinct pen.
							Dictionary<PenDescription, int> styles = new Dictionary<PenDescription, int>();

							// lines
							for (int i = 0; i < layer.ObjectCount; i++)
							{
								IGeoObject obj = layer.GetGeoObject(i);
								Point[][] coords = obj.GetCoords();
								writer.WriteStartElement("Placemark");
								writer.WriteElementString("name", layer.GetFormattedValue(colID,i));
								int priIdx = layer.SortedIndexToUnsortedIndex_Impl(i);

								int styleIndex;

								PenDescription penDescription = (PenDescription)renderer.GetParameter("Q_PEN", priIdx);

								if (styles.ContainsKey(penDescription))
								{
									styleIndex = styles[penDescription];
								}
								else
								{
									styleIndex = styles.Count;
									styles[penDescription] = styleIndex;
								}

								writer.WriteElementString("styleUrl","#style_"+ styleIndex);

								// save lines
								if (coords.Length > 1)
								{
									// Several parts share one MultiGeometry; a single part is
									// written as a bare LineString.
									writer.WriteStartElement("MultiGeometry");
								}
								for (int j = 0; j < coords.Length; j++)
								{
									writer.WriteStartElement("LineString");
									writer.WriteElementString("tessellate", "1");
									writer.WriteStartElement("coordinates");
									for (int k = 0; k < coords[j].Length; k++)
									{
										if (k > 0)
											writer.WriteWhitespace(" ");
										writer.WriteString((((decimal)coords[j][k].X * 0.000001M).ToString(CultureInfo.InvariantCulture)) + "," + (((decimal)coords[j][k].Y * 0.000001M).ToString(CultureInfo.InvariantCulture)) + ",0");
									}
									writer.WriteEndElement();
									writer.WriteEndElement();
								}
								if (coords.Length > 1)
								{
									writer.WriteEndElement();
								}

								writer.WriteEndElement();
							}

							foreach (KeyValuePair<PenDescription, int> penAndIndex in styles)
							{
								writer.WriteStartElement("Style");
								writer.WriteAttributeString("id", "style_" + penAndIndex.Value);
								writer.WriteStartElement("LineStyle");
								writer.WriteElementString("color", ToKMLHex(penAndIndex.Key.MainColor));
								writer.WriteEndElement();
								writer.WriteEndElement();
							}
							break;

						case LayerType.Point:
							// points
							for (int i = 0; i < layer.ObjectCount; i++)
							{
								IGeoObject obj = layer.GetGeoObject(i);
								// Only the first point of the first part is exported. Point
								// Placemarks get no styleUrl, and the renderer is not consulted.
								Point point = obj.GetCoords(0, 0);
								writer.WriteStartElement("Placemark");
								writer.WriteElementString("name", layer.GetFormattedValue(colID, i));
								writer.WriteStartElement("Point");
								writer.WriteStartElement("coordinates");
								writer.WriteString((((decimal)point.X * 0.000001M).ToString(CultureInfo.InvariantCulture)) + "," + (((decimal)point.Y * 0.000001M).ToString(CultureInfo.InvariantCulture)) + ",0");
								writer.WriteEndElement();
								writer.WriteEndElement();
								writer.WriteEndElement();
							}
							break;
					}

					// Closes Document and then the kml root, in that order.
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				layer.CommitTransaction();
			}
			catch
			{
				layer.RollbackTransaction();
				throw;
			}
		}

		private string ToKMLHex(Color color)
		{
			// KML expects aabbggrr, so red and blue are swapped
			uint argb = (uint)color.ToArgb();
			// For ARGB 0xFF112233 the alpha and green bytes stay in place as 0xFF002200. Red 0x11
			// moves down to the low byte and blue 0x33 moves up to bits 16 to 23, which gives
			// 0xFF332211.
			uint abgr = (argb & 0xFF00FF00u) | ((argb & 0x00FF0000u) >> 16) | ((argb & 0x000000FFu) << 16);
			// Lowercase and zero-padded to eight digits, so an ARGB value of 0x00000001 gives
			// "00010000".
			return string.Format("{0:x8}", abgr);
		}

		public void Export(ILayer layer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName)
		{
			// Stream targets are not supported, matching SupportsStreams returning false.
			throw new NotSupportedException();
		}
	}
}
