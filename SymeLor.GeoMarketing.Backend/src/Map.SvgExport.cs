/*
 * Exports the map as an SVG web application and returns the paths of the files it wrote. Under a
 * read lock it first creates one BuilderSet per distinct filter value of the clickable layers, or
 * a single unnamed set. It then renders the map at a base level and at extra zoom levels; each
 * level doubles the magnification about the map centre and splits the view into a grid of tiles,
 * and each tile's renderers are grouped by clickable layer into SVG elements. Each clickable layer
 * then adds a click map, CSS and JavaScript or PHP data to the sets. Last, it writes the SVG, data
 * scripts, template files and geo files into the target directory or into one folder per filter
 * value.
 */
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Globalization;
using System.Reflection;
using System;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Represents a map that consists of map layers.
	/// </summary>
	
	public partial class Map:FilledLayoutElement, IMap
	{
		/// <remarks>
		/// Note: This function returns a list of npaths(directly under targetdirectory) of created files, without targetdir(the drillheadfile) needed by app. wizard.
		/// Do not make targetdir. a part of the path returned!
		/// </remarks>
		public string[] CreateSVG(
			SVGLayerDescription[] clickableLayerConfig,
			float dpi,
			int additionalZoomLevels,
			bool inlineImages,
			string templateDirectory,
			string targetDirectory,
            SvgDynamicMode dynamicMode
			)
		{
			// A disposed map throws before any lock is taken, and the exception is named after the
			// declaring type's full name.
			if (this._disposed)
			{
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			}

			// The export runs only when the feature manager reports the web application export
			// feature as available.
			if (!FeatureManager.SupportsFeature("WebApplicationExport"))
			{
				throw new NotSupportedException("WebApplicationWizard not supported");
			}

			return WriteSVG(clickableLayerConfig, dpi, additionalZoomLevels, inlineImages, templateDirectory, targetDirectory, dynamicMode);
		}

		/// <summary>
		/// The export that CreateSVG runs after its checks.
		/// </summary>
		private string[] WriteSVG(SVGLayerDescription[] clickableLayerConfig, float dpi, int additionalZoomLevels, bool inlineImages, string templateDirectory, string targetDirectory, SvgDynamicMode dynamicMode)
		{
			// The tiling loop doubles ZoomFactor once per level, so the value is saved here and
			// restored after the loop and again in the outer finally.
			float oldZoomFactor = ZoomFactor;

			Transaction ta =  _owner.StartAndGetTransaction(null);
			try
			{
				// The read lock is taken inside the transaction and held for the whole export,
				// including writing the files.
				_owner.ReadLock(ta);

				List<string> r = new List<string>();

				// The total of additionalZoomLevels + layer count + 1 uses the value passed in,
				// before the clamping further down, and matches the three step sources: one step
				// per zoom level, one per click map layer and one final step before saving.
				Progress progress = new Progress(
					"Progress_CreateSVG",
					0,
					additionalZoomLevels + clickableLayerConfig.Length + 1,
					1,
					true
					);
				EventProgressParam progressFireable =
					((IProgress)_owner.Project.Backend).CreateProgress(progress);
				progressFireable.FireStart();
				try
				{
					// create SVG file for entire map
					// the SVG is resolution independend, so just calcualte the corresponding 
					// physical size for the given DPI
					SizeF pagesize = new SizeF(
						(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, EffectiveRectangle.AbsWidth) * dpi,
						(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, EffectiveRectangle.AbsHeight) * dpi
						);
					// The render bounds are the page size in whole pixels: for example, a map 4
					// inches wide at 96 dpi gives 384 pixels, and the cast truncates any fraction.
					RECTANGLE renderBounds = new RECTANGLE(
						0,
						0,
						(int)pagesize.Width,
						(int)pagesize.Height);

					// mapRect keeps the base-level pixel rectangle for the click map tile
					// rectangles and for the fit rectangle, while renderBounds is recomputed for
					// each zoom level.
					RECTANGLE mapRect = renderBounds;
					// The layer keys are in configuration order, so an index into this list is
					// also an index into clickableLayerConfig, as the click map pass relies on.
					List<int> layers = new List<int>();
					foreach (SVGLayerDescription cc in clickableLayerConfig)
					{
						layers.Add(cc.MapLayerKey);
					}
					LayerKeyConverter lkc = new LayerKeyConverter();

					String mapname = "map";
					
					// --- BuilderSet pre-pass
					Dictionary<string, BuilderSet> bsets = new Dictionary<string, BuilderSet>();
					Dictionary<string,bool> bisEmpty = new Dictionary<string, bool>();

					// One geo text buffer per zoom level, level 0 included; it is passed to every
					// CreateSVGElement and CreateSVGClickMap call and written out later as
					// map_geo_N.dat files.
					StringBuilder[] geofiles = new StringBuilder[additionalZoomLevels+1];
					// The flag stays true only when the unnamed set is not created below, and it
					// is handed to CreateSVGElement.
					bool includeEmptyBuilderSet = true;

					foreach (SVGLayerDescription cc in clickableLayerConfig)
					{
						
						// Only layers with a filter column (a key of 0 or more) add filter values;
						// a missing layer or column is skipped without error.
						if (cc.FilterColumnKey >= 0)
						{
							MapLayer ml = this.GetItemByKey(cc.MapLayerKey) as MapLayer;
							if (ml != null)
							{
								Column c = ml.Layer.GetColumnByID(cc.FilterColumnKey) as Column;
								if (c != null)
								{
									bool dummy;
									Array values = c.GetDistinctValues(
										ml.Layer.ObjectCount,
										out dummy,
										ml,
										false
									);
									foreach (object ov in values)
									{
										// A value can hold several filter names separated by '|':
										// "North | South" gives the keys "North" and "South". A
										// repeated name keeps its first BuilderSet.
										string ms = ov.ToString();
										string[] msplit = ms.Split('|');
										for (int i = 0; i < msplit.Length; i++)
										{
											msplit[i] = msplit[i].Trim();
										}
										foreach (string sv in msplit)
										{
											if (!bsets.ContainsKey(sv))
											{
												// Builder sets are created in dynamic form in every
												// mode except FullyStatic.
												bsets[sv] = new BuilderSet(dynamicMode != SvgDynamicMode.FullyStatic);
												bisEmpty[sv] = false;
											}
										}
									}
								}
							}
						}
					}
					// The unnamed set "" is added when no filter value was found, or always
					// outside FullyStatic mode. It is the only set marked empty here, and it is
					// the one saved straight into targetDirectory.
					if (bsets.Count == 0 || dynamicMode != SvgDynamicMode.FullyStatic)
					{
						bsets[""] = new BuilderSet(dynamicMode != SvgDynamicMode.FullyStatic);
						bisEmpty[""] = true;
						includeEmptyBuilderSet = false;
					}

					// --- SVG info
				
					// create root element
					XmlDocument document = new XmlDocument();
					// With no resolver, the external SVG DTD named in the DOCTYPE is not fetched
					// while the root is parsed.
					document.XmlResolver = null;
					string rootelemCode =
					    	"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
					    	"<!DOCTYPE svg PUBLIC \"-//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\">\n" +
					    	"<!-- Created with " + AppConfig.ApplicationAndVersionName + " -->\n" +
					    	"<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" version=\"1.1\"/>";
					document.LoadXml(rootelemCode);

					XmlElement rootelem = document.DocumentElement;



					// build title element
					XmlElement titleelem = document.CreateElement("title", SVG_NAMESPACE_URI);
					rootelem.AppendChild(titleelem);
					titleelem.InnerText = _owner.Name;

					
					XmlElement defs = document.CreateElement("defs", SVG_NAMESPACE_URI);
					rootelem.AppendChild(defs);

					XmlElement stylechild = document.CreateElement("style", SVG_NAMESPACE_URI);
					stylechild.SetAttribute("type", "text/css");
					defs.AppendChild(stylechild);

					// All map content goes under the zoomPanRoot group; in FullyStatic mode each
					// zoom level adds its own group beneath it.
					XmlElement groot = document.CreateElement("g", SVG_NAMESPACE_URI);
					groot.SetAttribute("id", "zoomPanRoot");
					rootelem.AppendChild(groot);

					if (dynamicMode != SvgDynamicMode.FullyStatic)
					{
						XmlElement dgroot = document.CreateElement("g", SVG_NAMESPACE_URI);
						dgroot.SetAttribute("id", "dynamicContents");
						groot.AppendChild(dgroot);
					}

					// A negative count is treated as 0, so only the base level is rendered.
					if (additionalZoomLevels < 0)
					{
						additionalZoomLevels = 0;
					}

					// don't create inline zoom levels
					// it makes no sense because firefox only shows inline images
					// if they are already in the cache.
					if (inlineImages && (additionalZoomLevels > 1))
					{
						additionalZoomLevels = 1;
					}

					float scale = Scale;

					// create a special display context for coordinate calcualtion
					LayoutDisplayContext ldc = new LayoutDisplayContext();

					// hack: Move center if Page rect has an odd size
					// This changes how Maps behave:
					// Print: Map is cut slightly asymmetric
					// SVG: Map is not cut at all. That means an Image OR crossing the right edge
					// will be missed.
					// For both cases the map must be moved slightly to the lower right.
					// Try to control the drawing behaviour, don't just get rid of the split pixel...
					// (use center of rect for calualtions in SVG)

					RECTANGLE zoomedMapRect = this.EffectiveRectangle;
					// The centre of the unzoomed rectangle stays fixed for all levels, and each
					// level's zoomed rectangle grows around it.
					Point center = RectCenter(this.EffectiveRectangle);

					// The grid size per axis doubles every level (1, 2, 4, ...), so level n has
					// 4^n tiles. With two additional levels that is 1 + 4 + 16 = 21 tile passes.
					int currentLevelZoom = 1;

					// This is set when a renderer group with no clickable layer (filter variable
					// below 0) gives an element, and it adds the "vlbgr" Background entry to
					// MAP_LEVELS.
					bool emptyBSetPresent = false;


					for (int zoomLevel = 0; zoomLevel <= additionalZoomLevels; zoomLevel++)
					{
						progressFireable.FireStep(zoomLevel);
						if (progressFireable.Cancelled)
						{
							throw new TransactionCancelledException();
						}

						// The child progress counts the currentLevelZoom² tiles of this level, and
						// the level number fills its format argument.
						Progress subProgress = progress.CreateChild(
							"Progress_SVGZoomLevel",
							0,
							currentLevelZoom * currentLevelZoom
						);
						subProgress.SetFormatArgs(new object[] { zoomLevel.ToString() });
						EventProgressParam subProgressFireable =
							((IProgress)_owner.Project.Backend).CreateProgress(subProgress);
						subProgressFireable.FireStart();
						try
						{
							int gidx = 0;
							int subI = 0;

							
							XmlElement levelGroot;
							// In FullyStatic mode each level gets a group with class "z<level>",
							// and only level 0 is displayed at first. In the other modes the
							// elements made for the tiles are never added to the document.
							if (dynamicMode == SvgDynamicMode.FullyStatic)
							{
								levelGroot = document.CreateElement("g", SVG_NAMESPACE_URI);
								levelGroot.SetAttribute("class", "z" + zoomLevel);
								levelGroot.SetAttribute(
									"display",
									zoomLevel == 0 ? "inline" : "none"
								);

								groot.AppendChild(levelGroot);
							}
							else
							{
								levelGroot = groot;
							}

						
							// The pixel size is taken from the zoomed rectangle, so each level's
							// render bounds are about twice as wide and high as the last.
							pagesize = new SizeF(
								(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, zoomedMapRect.AbsWidth) * dpi,
								(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, zoomedMapRect.AbsHeight) * dpi
							);
							renderBounds = new RECTANGLE(
								0,
								0,
								(int)pagesize.Width,
								(int)pagesize.Height);


							// get sub rectangle
							// this rectangle is used as viewport (clipbox)
							RECTANGLE subViewPort = renderBounds;

							// iterate over sub rectangle s
							// each sub rectangle defines a single SVG file
							for (int subX = 0; subX < currentLevelZoom; subX++)
							{
								// Column edges are rounded from the exact fraction so that columns
								// meet without gaps. With a width of 385 at zoom 2,
								// Math.Round(192.5) gives 192 (rounding to even) and the second
								// column ends at 385.
								subViewPort.Right = renderBounds.Left + (int)Math.Round((double)(renderBounds.AbsWidth) / (double)(currentLevelZoom) * (double)(subX+1));
								// Top goes back to the top edge at the start of each column and
								// then moves down one row at a time.
								subViewPort.Top = renderBounds.Top;

								for (int subY = 0; subY < currentLevelZoom; subY++)
								{

									subProgressFireable.FireStep(subI++);
									if (subProgressFireable.Cancelled)
									{
										throw new TransactionCancelledException();
									}

									// The click map tile uses base-level pixels. The factor 1.001
									// pushes the right and bottom edges a little past the next
									// tile's start: with a width of 400 at zoom 2, tile 0 spans 0
									// to 200.2, so tiles overlap slightly.
									RectF subClickMapRect =
										new RectF(
											mapRect.Left + (float)(mapRect.AbsWidth) / (float)(currentLevelZoom) * subX,
											mapRect.Top + (float)(mapRect.AbsHeight) / (float)(currentLevelZoom) * subY,
											mapRect.Left + (float)(mapRect.AbsWidth) / (float)(currentLevelZoom) * (subX + 1.001f),
											mapRect.Top + (float)(mapRect.AbsHeight) / (float)(currentLevelZoom) * (subY + 1.001f)
										);

									// for even sized rects calculate the bottom of the clipbox from the height
									// otherwise move last clip box up one pixel using 
									// math.round() this is needed to get the last column.(was 1 pixel wide)
									subViewPort.Bottom = renderBounds.Top + (int)Math.Round((double)(renderBounds.AbsHeight) / (double)(currentLevelZoom) * (double)(subY+1));

									// calculate zoom factor
									// so that layout coordianstes==outpu coordinates (pixel)
									ldc.Init(
										zoomedMapRect,
										renderBounds,
										1
									);

									// get layout coordinates
									RECTANGLE subViewPortLayout = ldc.FromClipBoxPixelToLayout(subViewPort);

									// create a rect with the new coordinates but starting at 0,0
									RECTANGLE zeroBasedLayoutRect = new RECTANGLE(
										0,
										0,
										subViewPort.AbsWidth,
										subViewPort.AbsHeight);


									// calcualte transform
									ldc.Init(
										subViewPortLayout,
										zeroBasedLayoutRect,
										1
									);


									// *** now assemble the coordinates for clickable areas

									// first iterate through all drawn renderes 

									List<KeyValuePair<IBackendRenderer, MapMixin>> ormList =
										new List<KeyValuePair<IBackendRenderer, MapMixin>>();

									// Renderers are collected in drawing order, and each run that
									// shares a filter variable becomes one SVG element. The value
									// -1 marks renderers that have a mixin or whose layer is not
									// clickable.
									int filterVariable = -1;

									foreach (KeyValuePair<IBackendRenderer, MapMixin> pair in
										this.AllDrawnRenderers(scale, false))
									{
										if (pair.Key != null)
										{
											int nextVariable = -1;
											if (pair.Value==null && layers.Contains(pair.Key.MapLayer.Key))
											{
												nextVariable = lkc.ConvertLayerKey(pair.Key.MapLayer.Key);
											}
											
											// write all collected rendererss into svg file
											// and restart collection
											if (filterVariable!=nextVariable && ormList.Count>0)
											{
												XmlElement child =
													CreateSVGElement(
														dpi,
														subViewPortLayout, zeroBasedLayoutRect,
														subClickMapRect,
														ldc,
														ormList,
														filterVariable,
														document,
														targetDirectory,
														inlineImages,
														includeEmptyBuilderSet,
														zoomLevel,
														gidx++,
														r,
														dynamicMode,
														geofiles
													);
												if (child != null)
												{
													if (filterVariable < 0)
													{
														// A run with a negative filter variable that gave an
														// element means background content exists, which
														// adds the Background level entry.
														emptyBSetPresent = true;
													}
													if (dynamicMode == SvgDynamicMode.FullyStatic)
													{
														levelGroot.AppendChild(child);
													}
												}
												// Clearing the list lets the next run start empty,
												// while gidx keeps counting so every element in a
												// level gets a distinct index.
												ormList.Clear();
											}
											filterVariable = nextVariable;
											ormList.Add(pair);
										}
									}

									// write last rest of collected renders to svg file
									if (ormList.Count>0)
									{
										XmlElement child =
											CreateSVGElement(
												dpi,
												subViewPortLayout, zeroBasedLayoutRect,
												subClickMapRect,
												ldc,
												ormList,
												filterVariable,
												document,
												targetDirectory,
												inlineImages,
												includeEmptyBuilderSet,
												zoomLevel,
												gidx++,
												r,
												dynamicMode,
												geofiles
											);
										if (child != null)
										{
											if (filterVariable < 0)
											{
												emptyBSetPresent = true;
											}
											if (dynamicMode == SvgDynamicMode.FullyStatic)
											{
												levelGroot.AppendChild(child);
											}
										}
									}

									// The next row starts where this row's rounded bottom ended.
									subViewPort.Top = subViewPort.Bottom;
								} // y loop for svg files

								// The next column starts at this column's rounded right edge.
								subViewPort.Left = subViewPort.Right;
							} // x loop for svg files
						}
						finally
						{
							subProgressFireable.FireReset();
						}


						// Halving the scale and doubling ZoomFactor together make the next level
						// render at twice the magnification.
						scale /= 2;
						// Each edge is moved away from the fixed centre by its own distance to it:
						// with Left 0, Right 100 and centre 50, the new edges are -50 and 150, so
						// the width doubles and the centre stays at 50.
						zoomedMapRect.Left = zoomedMapRect.Left - (center.X - zoomedMapRect.Left);
						zoomedMapRect.Right = zoomedMapRect.Right - (center.X - zoomedMapRect.Right);

						zoomedMapRect.Top = zoomedMapRect.Top - (center.Y - zoomedMapRect.Top);
						zoomedMapRect.Bottom = zoomedMapRect.Bottom - (center.Y - zoomedMapRect.Bottom);


						ZoomFactor *= 2;
						currentLevelZoom *= 2;
					}


					
					// The click maps below are built at the original zoom factor, which is why it
					// is restored before the final display context is set up.
					ZoomFactor = oldZoomFactor;


					pagesize = new SizeF(
						(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, EffectiveRectangle.AbsWidth) * dpi,
						(float)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Inch, EffectiveRectangle.AbsHeight) * dpi
						);
					renderBounds = new RECTANGLE(
						0,
						0,
						(int)pagesize.Width,
						(int)pagesize.Height);

					
					// init final display context
					ldc.Init(
						this.EffectiveRectangle,
						renderBounds,
						1
					);

					// finish JavaScript code

					foreach (BuilderSet bset in bsets.Values)
					{
						// Every set gets the same header lines; the zoom level count is the value
						// after clamping, so it gives the highest level actually rendered.
						bset.AppendJavaScriptLine("var MAP_TITLE = " + MapLayer.ToJSON(_owner.Name) + ";");
						bset.AppendJavaScriptLine("var MAP_MAXZOOMLEVEL = " + additionalZoomLevels + ";");
						bset.AppendJavaScriptLine("var MAP_LANGUAGE = \"" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower() + "\";");
						bset.AppendJavaScriptLine();

						bset.AppendJavaScriptLine("var MAP_LEVELS = { ");

						// Pushing onto a stack and then iterating it lists the clickable layers in
						// reverse MapLayers order.
						Stack<MapLayer> layerz = new Stack<MapLayer>();
						foreach (MapLayer ml in MapLayers)
						{
							if (layers.Contains(ml.Key))
							{
								layerz.Push(ml);
							}
						}

						foreach (MapLayer ml in layerz)
						{
							MapLayer rml = ml;
							// Layer names are written as JavaScript strings with only double
							// quotes escaped, keyed by "vl" and the converted layer key.
							bset.AppendJavaScriptLine("\t\"vl" + lkc.ConvertLayerKey(rml.Key) + "\" : \"" + rml.Layer.Name.Replace("\"", "\\\"") + "\",");
						}
						if (emptyBSetPresent)
						{
							bset.AppendJavaScriptLine("\t\"vlbgr\" : \"Background\",");
						}
						
						bset.AppendJavaScriptLine("};");
						bset.AppendJavaScriptLine();

						// The MAP_DATA object opened here is filled by the click map pass and
						// closed in the loop after it.
						bset.AppendJavaScriptLine("var MAP_DATA = {");
					}

					StringBuilder svgClickMaps = new StringBuilder();

					int cmgidx = 0;
					Dictionary<string, RectF> clickMapMaxRecs = new Dictionary<string, RectF>();
					foreach (string key in bsets.Keys)
					{
						// Each set's bounding rectangle starts inverted (left and top at
						// +infinity, right and bottom at -infinity), so if no click map widens it,
						// Left stays greater than Right.
						clickMapMaxRecs[key] = new RectF(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
					}
					foreach (MapLayer ml in MapLayers)
					{
						int layerId = layers.IndexOf(ml.Key);

						if (layerId >= 0)
						{
							// The step index continues after the zoom level steps, one step per
							// clickable layer found in MapLayers.
							progressFireable.FireStep(additionalZoomLevels + cmgidx);
							if (progressFireable.Cancelled)
							{
								throw new TransactionCancelledException();
							}

							cmgidx++;

							string clickMapScriptCode;
							// The layer's config entry is found by its index in the key list, and
							// the click map may add to every builder set, the bounding rectangles
							// and the geo buffers.
							XmlElement child = ml.CreateSVGClickMap(
								document,
								ldc,
								clickableLayerConfig[layerId],
								additionalZoomLevels,
								dynamicMode,
								bsets,
								bisEmpty,
								clickMapMaxRecs,
								out clickMapScriptCode,
								progress,
								geofiles,
								lkc.ConvertLayerKey(ml.Key)
							);

							if (child!=null)
							{
								if (dynamicMode == SvgDynamicMode.FullyStatic)
								{
									groot.AppendChild(child);
								}
								// Each layer's returned code is collected for the CSS style
								// section. In FullyStatic mode its element also goes straight
								// under zoomPanRoot, not under a level group.
								svgClickMaps.AppendLine(clickMapScriptCode);
							}
						}
					}
					foreach (KeyValuePair<string, BuilderSet> bpair in bsets)
					{
						BuilderSet bset = bpair.Value;

						RectF finalrect;
						// An inverted rectangle means no click map content for this set, so the
						// whole base map is used as the fit rectangle; otherwise the bounds are
						// clipped to the map.
						if (clickMapMaxRecs[bpair.Key].Left > clickMapMaxRecs[bpair.Key].Right)
						{
							finalrect = new RectF(mapRect);
						}
						else
						{
							finalrect = clickMapMaxRecs[bpair.Key].IntersectP(new RectF(mapRect));
						}

						bset.AppendJavaScriptLine("};");
						bset.AppendJavaScriptLine();
						switch (dynamicMode)
						{
							case SvgDynamicMode.FullyStatic:
								// The fit rectangle is written as "left top width height" with one
								// decimal and invariant culture, so decimal points stay '.' in
								// every UI language.
								bset.AppendJavaScriptLine(
									"var MAP_FITRECT = \"" +
									finalrect.Left.ToString("F1", CultureInfo.InvariantCulture) + " " +
									finalrect.Top.ToString("F1", CultureInfo.InvariantCulture) + " " +
									finalrect.AbsWidth.ToString("F1", CultureInfo.InvariantCulture) + " " +
									finalrect.AbsHeight.ToString("F1", CultureInfo.InvariantCulture) + "\";");
								break;
							case SvgDynamicMode.FullyDynamic:
								// In FullyDynamic mode the fit rectangle goes into JavaScript only
								// for a lone unnamed set; otherwise the script gets null and the
								// value goes to the set's "fitrect" PHP server output.
								if (bpair.Key.Equals("") && bsets.Count == 1)
								{
									bset.AppendJavaScriptLine(
										"var MAP_FITRECT = \"" +
										finalrect.Left.ToString("F1", CultureInfo.InvariantCulture) + " " +
										finalrect.Top.ToString("F1", CultureInfo.InvariantCulture) + " " +
										finalrect.AbsWidth.ToString("F1", CultureInfo.InvariantCulture) + " " +
										finalrect.AbsHeight.ToString("F1", CultureInfo.InvariantCulture) + "\";"
									);
								}
								else
								{
									bset.AppendJavaScriptLine("var MAP_FITRECT = null;");
									bset.AppendServerLine("fitrect",
										"<?php $fitrect=[" +
										MapLayer.ToPhp(
											finalrect.Left.ToString("F1", CultureInfo.InvariantCulture) + " " +
											finalrect.Top.ToString("F1", CultureInfo.InvariantCulture) + " " +
											finalrect.AbsWidth.ToString("F1", CultureInfo.InvariantCulture) + " " +
											finalrect.AbsHeight.ToString("F1", CultureInfo.InvariantCulture)
										)
									);
								}
								break;
						}
						// Each non-null per-layer server builder is closed with "];" and the PHP
						// end tag, once all click maps have been added.
						if (bset.ServerBuildersPerLayer != null)
						{
							foreach (StringBuilder serverBuilder in bset.ServerBuildersPerLayer.Values)
							{
								if (serverBuilder != null)
								{
									serverBuilder.AppendLine("];");
									serverBuilder.AppendLine();
									serverBuilder.Append("?>");
								}
							}
						}
					}

					// The collected click map code becomes the CDATA content of the CSS style
					// element created under defs.
					stylechild.AppendChild(document.CreateCDataSection(svgClickMaps.ToString()));

					progressFireable.FireStep(additionalZoomLevels + clickableLayerConfig.Length);
					if (progressFireable.Cancelled)
					{
						throw new TransactionCancelledException();
					}

					string subtargetDir;
					// The save phase has one progress step per builder set.
					Progress fileProgress = progress.CreateChild(
						"Progress_SVGSave",
						0, bsets.Count
					);
					EventProgressParam fileProgressFireable =
						((IProgress)_owner.Project.Backend).CreateProgress(fileProgress);
					fileProgressFireable.FireStart();
					try
					{
						int fileprogressIndex = 0;
						// Folder and file names already taken by earlier filter sets, so that two
						// filter values that clean to the same name get distinct outputs.
						Dictionary<string, bool> collisionDebuggingAndAvoidanceArray = new Dictionary<string, bool>();
						Regex collisionDebuggingRegex = new Regex("[^a-zA-Z0-9]", RegexOptions.CultureInvariant);
						foreach (KeyValuePair<string, BuilderSet> setpair in bsets)
						{
							fileProgressFireable.FireStep(fileprogressIndex++);
							if (fileProgressFireable.Cancelled)
							{
								throw new TransactionCancelledException();
							}

							// The unnamed set writes straight into targetDirectory, so the
							// returned paths are bare file names.
							if (setpair.Key.Equals(""))
							{
								// do not create SVG-Folders if there are no MapFilters defined
								subtargetDir = targetDirectory;

									
								// Template files are copied without version.txt, and then the
								// files of a subfolder named after the lower-cased mode, such as
								// "fullystatic"; any copy that fails is skipped without a trace.
								Directory.CreateDirectory(subtargetDir);


								// --- containing files
								foreach (string f in Directory.GetFiles(templateDirectory))
								{
									if (!Path.GetFileName(f).Equals("version.txt"))
									{
										try
										{
											System.IO.File.Copy(
												f,
												Path.Combine(subtargetDir, Path.GetFileName(f)),
												true
											);
											r.Add(Path.GetFileName(f));
										}
										catch (Exception)
										{
											// ignore errors for optional files
										}
									}

								}
								if (System.IO.Directory.Exists(Path.Combine(templateDirectory, dynamicMode.ToString().ToLowerInvariant())))
								{
									foreach (string f in Directory.GetFiles(Path.Combine(templateDirectory, dynamicMode.ToString().ToLowerInvariant())))
									{
										try
										{
											System.IO.File.Copy(
												f,
												Path.Combine(subtargetDir, Path.GetFileName(f)),
												true
											);
											r.Add(Path.GetFileName(f));
										}
										catch (Exception)
										{
											// ignore errors for optional files
										}

									}
								}

								
								// The shared document holds the content of every zoom level and
								// click map, and each set saves it under the same name map.svg.
								document.Save(
										Path.Combine(subtargetDir, mapname + ".svg")
								);
								r.Add(mapname + ".svg");


								// added for geo-operator feature 4.3.8 
								if(geofiles != null)
								{
									switch(dynamicMode)
									{
										case SvgDynamicMode.FullyStatic:
											break;
										case SvgDynamicMode.FullyDynamic:
											// Geo data files are written only in FullyDynamic
											// mode, one per non-null level buffer, named
											// map_geo_<level>.dat and in UTF-8 without a byte
											// order mark.
											for(int i = 0; i < geofiles.Length; i++)
											{
									    	if(geofiles[i] != null){
						    				using (TextWriter stmgeoop = new StreamWriter(
												 Path.Combine(targetDirectory, mapname + "_geo_" + i 
													 + ".dat"), false, new UTF8Encoding(false)
									    		))
											{
										    	stmgeoop.WriteLine(
										        	geofiles[i].ToString()
											    );
											}
											r.Add(mapname + "_geo_" + i + ".dat");
									    }
										}
										break;
								}
								}
								// end of added for geo-operator feature 4.3.8
								

								using (TextWriter stm = new StreamWriter(
								    Path.Combine(targetDirectory, mapname + "_data.js"), false, new UTF8Encoding(false)
								))
								{
									stm.WriteLine(
										setpair.Value.JavaScriptBuilder.ToString()
									);
								}
								r.Add(mapname + "_data.js");

								switch (dynamicMode)
								{
									case SvgDynamicMode.FullyStatic:
										break;
									case SvgDynamicMode.FullyDynamic:
										// In FullyDynamic mode each per-layer server builder
										// becomes map_data_<layer key>.inc.php beside the SVG.
										foreach (KeyValuePair<string, StringBuilder> pair in setpair.Value.ServerBuildersPerLayer)
										{
											using (TextWriter stm = new StreamWriter(
											    Path.Combine(targetDirectory, mapname + "_data_" + pair.Key + ".inc.php"),
												false, new UTF8Encoding(false)
											))
											{
												stm.WriteLine(
													pair.Value.ToString()
												);
											}
											r.Add(mapname + "_data_" + pair.Key + ".inc.php");
										}
										break;
								}
							}
							else if (bisEmpty[setpair.Key])
							{
								// use individual filters every time
								{
									string teststring = setpair.Key;
									// FormD decomposes accented letters, and the regex then strips
									// everything but ASCII letters and digits: "Köln" becomes
									// "Koln", and "A-B" becomes "AB".
									teststring = collisionDebuggingRegex.Replace(teststring.Normalize(NormalizationForm.FormD), "");
									string testString = teststring;
									int idx = 1;
									// A name already taken gets the first free numbered suffix:
									// the second "AB" becomes "AB_1", the third "AB_2".
									while (collisionDebuggingAndAvoidanceArray.ContainsKey(testString))
									{
										testString = teststring + "_" + idx++;
									}
									collisionDebuggingAndAvoidanceArray[testString] = true;
									switch (dynamicMode)
									{
									case SvgDynamicMode.FullyStatic:
										// In FullyStatic mode each filter set gets its own folder
										// with the template files, tile pictures, SVG and data
										// script, and each returned path is prefixed with the
										// folder name.
										subtargetDir = Path.Combine(targetDirectory, testString);
										Directory.CreateDirectory(subtargetDir);
										
										// --- containing files
										foreach (string f in Directory.GetFiles(templateDirectory))
										{
											if (!Path.GetFileName(f).Equals("version.txt"))
											{
												try
												{
													System.IO.File.Copy(
														f,
														Path.Combine(subtargetDir, Path.GetFileName(f)),
														true
													);
													r.Add(Path.Combine(testString, Path.GetFileName(f)));
												}
												catch (Exception)
												{
													// ignore errors for optional files
												}
											}
										}
										if (System.IO.Directory.Exists(Path.Combine(templateDirectory, dynamicMode.ToString().ToLowerInvariant())))
										{
											foreach (string f in Directory.GetFiles(Path.Combine(templateDirectory, dynamicMode.ToString().ToLowerInvariant())))
											{
												try
												{
													System.IO.File.Copy(
														f,
														Path.Combine(subtargetDir, Path.GetFileName(f)),
														true
													);
													r.Add(Path.Combine(testString, Path.GetFileName(f)));
												}
												catch (Exception)
												{
													// ignore errors for optional files
												}
											}
										}
											
										// the map's pictures lie in targetDirectory, and the SVG names them beside it
										foreach (string f in Directory.GetFiles(targetDirectory, mapname + "_z*.png"))
										{
											System.IO.File.Copy(f, Path.Combine(subtargetDir, Path.GetFileName(f)), true);
											r.Add(Path.Combine(testString, Path.GetFileName(f)));
										}

										// --- SVG file

										document.Save(
											Path.Combine(subtargetDir, mapname + ".svg")
										);
										r.Add(Path.Combine(testString, mapname + ".svg"));
										
										// --- JavaScript data file
										using (TextWriter stm = new StreamWriter(
											Path.Combine(subtargetDir, mapname + "_data.js"), false, new UTF8Encoding(false)
										))
										{
											stm.WriteLine(
												setpair.Value.ToString()
											);
										}
										r.Add(Path.Combine(testString, mapname + "_data.js"));
										break;
									case SvgDynamicMode.FullyDynamic:
										// In FullyDynamic mode no folder is made; the PHP files
										// stay in targetDirectory, with the cleaned filter name
										// added to each file name.
										foreach (KeyValuePair<string, StringBuilder> pair in setpair.Value.ServerBuildersPerLayer)
										{
											using (TextWriter stm = new StreamWriter(
												Path.Combine(targetDirectory, mapname + "_data_" + pair.Key + "_" + testString + ".inc.php"),
												false, new UTF8Encoding(false)
											))
											{
												stm.WriteLine(
													pair.Value.ToString()
												);
											}
											r.Add(mapname + "_data_" + pair.Key + "_" + testString + ".inc.php");
										}
										break;
									}
								}
							}
						}
					}
					finally
					{
						fileProgressFireable.FireReset();
					}

		        }
				finally
				{
					progressFireable.FireReset();
				}
				
			    return r.ToArray();
		    }
			catch (Exception ex)
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				// Restoring the zoom factor here also covers cancellation and errors raised inside
				// the tiling loop.
				ZoomFactor = oldZoomFactor;
				_owner.CommitTransaction();
			}
		}
	}
}
