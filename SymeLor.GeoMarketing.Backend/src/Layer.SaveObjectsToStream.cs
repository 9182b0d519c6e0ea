/*
 * Serializes a chosen set of this layer's objects into a stream so they can be loaded into a layer
 * of targetLayerType. A short uncompressed header holds the magic bytes and the target type byte.
 * A gzip body follows with the projection code, renderer resources or layout preparation data, a
 * marker byte, geometry converted for the source and target pair, the column schema, per-object
 * column values and per-object anchor and style records. Everything runs inside a transaction
 * under a read lock. The geometry, column-value and style passes number their progress steps from
 * 0, from n and from 2n, where n is the exported object count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Reflection;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		/// <summary>
		/// objectKeys are object keys of this layer; ml is the map layer whose projection and
		/// renderers are used and may be null; targetLayerType decides how geometry and style
		/// records are shaped. A reader has to expect exactly the sequence of records this method
		/// writes for that source and target pair.
		/// </summary>
		internal void SaveObjectsToStream(Stream stream, int[] objectKeys, MapLayer ml, bool showProgress, LayerType targetLayerType)
		{
			// Checked before the transaction starts, so a disposed layer never opens a transaction
			// or takes a lock.
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction tx = StartAndGetTransaction(null);
			try
			{
				try
				{
					// The read lock is taken inside the inner try, so a failure while locking also
					// reaches the rollback in the catch below.
					ReadLock(tx);

					// Disposing a BinaryWriter also disposes the stream it writes to, and stream
					// is written again below for the compressed body. Wrapping it in
					// StreamCloseBlocker lets this writer be disposed while stream stays usable.
					using (BinaryWriter writer = new BinaryWriter(new StreamCloseBlocker(stream)))
					{
						// The magic bytes and the target type byte are the only uncompressed data;
						// a reader can check both before it opens the gzip body.
						writer.Write(LOBJ_MAGIC_BYTES);
						writer.Write((byte) targetLayerType);
					}

					// Stays null; it is handed to PrepareExport and ExportResources as their
					// project member list argument.
					List<IProjectMember> projectMemberList = null;

					using (GZipWriteStream gzStream = new GZipWriteStream(stream))
					{
						// Strings in the body, such as column names, metadata and string cell
						// values, are written as length-prefixed UTF-8.
						using (BinaryWriter writer = new BinaryWriter(gzStream, Encoding.UTF8))
						{
							// With no map layer the default projection is written, so the body
							// always starts with a projection code.
							byte[] projectionCode = ml == null ? DefaultProjection.ProjectionCode : ml.Map.Projection.ProjectionCode;
							writer.Write(projectionCode);

							List<int> exportedObjectsList = new List<int>();
							// ir is the object renderer and lr the label renderer. Both stay null
							// on the layout path, and on the other paths they may still be null
							// after the fallbacks below, in which case default pens, fonts and
							// label positions are written.
							IBackendRenderer ir = null, lr = null;
							// Created only when showProgress is true, and reset in the finally
							// below whatever way the export ends.
							EventProgressParam progress = null;

							try
							{
								#region Build exported object place holder index list (map layer only)
								// Each key is turned into its sorted position, and sorting makes
								// the export follow the layer's sorted order and not the order of
								// the caller's array. Negative results are skipped by each loop
								// below.
								int[] sortedObjectKeys = new int[objectKeys.Length];
								for (int i = 0; i < objectKeys.Length; i++)
									sortedObjectKeys[i] = GetSortedObjectIndex(objectKeys[i]);
								Array.Sort(sortedObjectKeys);
								#endregion


								#region Write out layout geometry
								// Layout layers export template data and layout elements. Every
								// other layer type exports renderer resources and geo objects.
								if (_layerType == LayerType.Image)
								{
									using (ObjectOrderDictionary cacheMgr = new ObjectOrderDictionary(Backend.CacheManager))
									{
										// collect renderers used by the objects to be exported
										Dictionary<IBackendRenderer, object> rendererHandles = new Dictionary<IBackendRenderer, object>();
										// With a map layer, its active renderer is cast to
										// ObjectRenderer and passed to PrepareExport and Export;
										// without one, null is passed.
										ObjectRenderer ir_layout = null;
										if (ml != null)
											ir_layout = (ObjectRenderer)ml.ActiveRenderer;

										foreach (int key in sortedObjectKeys)
											if (key >= 0)
											{
												// _elements is indexed by sorted position, but
												// exportedObjectsList holds unsorted indices,
												// because the column values and anchors below are
												// looked up by unsorted index.
												int ui = SortedIndexToUnsortedIndex_Impl(key);
												// Deleted and grouped elements are left out here.
												// Grouped elements are added back by the group loop
												// below.
												if (!IsDeletedOrGrouped_Impl(ui))
												{
													exportedObjectsList.Add(ui);
													// PrepareExport requires a ref flag, but its result
													// is not used.
													bool dummy = false;
													// Preparation data goes straight to the gzip stream
													// under the writer, ahead of the marker byte and the
													// count. Both target the same stream, so the order
													// of bytes follows the order of calls.
													_elements[key].PrepareExport(writer.BaseStream, cacheMgr, LayoutExportCoverage.AsTemplate, rendererHandles, ir_layout, projectMemberList, ref dummy);
												}
											}

										// Write export marker
										writer.Write((byte)1);

										// Write number of exported objects
										writer.Write(exportedObjectsList.Count);

										// The progress total is set from the count before group
										// children are spliced in below.
										if (showProgress)
										{
											Progress prog = new Progress("Progress_CopyGeoObjects", 0, 2 * exportedObjectsList.Count, 0);
											progress = _project.Backend.CreateProgress(prog);
											progress.FireStart();
										}

										// The list can grow while this loop runs, so Count is read
										// again on every pass, not cached.
										for (int i = 0; i < exportedObjectsList.Count; i++)
										{
											if (showProgress)
											{
												progress.FireStep(i);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}
											#region Write out layout geometry
											// Converts the unsorted index back to the sorted
											// position that _elements needs.
											int si = UnsortedIndexToSortedIndex_Impl(exportedObjectsList[i]);
											LayoutElement le = _elements[si];
											le.Export(writer, ir_layout);
											if (le is GroupElement)
											{
												// The group's child indices are inserted right after
												// the group and i jumps past them. Their layout is
												// therefore not exported by this loop, and the count
												// written above leaves them out, but they do get
												// rows in the column-value pass below. For example,
												// a group with 3 children at i = 0 makes the list
												// grow by 3 and the next pass uses i = 4.
												List<int> exportedChildIds = Export_GetChildIndices((GroupElement) le);
												exportedObjectsList.InsertRange(i + 1, exportedChildIds);
												i += exportedChildIds.Count;
											}
											#endregion
										}
									}
								}
								#endregion

								else
								{
									#region Write out renderer definitions
									if (ml != null)
									{
										// Only the first IndividualRenderer among the map layer's
										// renderers is used; any renderers after it are ignored.
										foreach (ILayerRenderer renderer in ml.Renderers)
										{
											IBackendRenderer backendrenderer = (IBackendRenderer)renderer;
											if (backendrenderer is IndividualRenderer)
											{
												ir = backendrenderer;
												break;
											}
										}

										lr = (IBackendRenderer)ml.LabelRenderer;
									}

									// Fallbacks when there is no map layer or it has no matching
									// renderer. The defaults may also be null, and every later use
									// checks for that.
									if (ir == null)
										ir = (IBackendRenderer)DefaultRenderer;
									if (lr == null)
										lr = (IBackendRenderer)DefaultLabelRenderer;
									#endregion

									using (ObjectOrderDictionary cacheMgr = new ObjectOrderDictionary(Backend.CacheManager))
									{
										// ExportResources requires an out argument, but its value
										// is not used.
										object dummy;
										// Renderer resources go straight to the gzip stream before
										// the marker byte, object renderer first and label
										// renderer second. A reader has to consume them in that
										// order.
										if (ir != null)
											ir.ExportResources(writer.BaseStream, cacheMgr, out dummy, projectMemberList);
										if (lr != null)
											lr.ExportResources(writer.BaseStream, cacheMgr, out dummy, projectMemberList);

										#region Write export marker
										// The marker byte separates resources or preparation data
										// from the geometry section.
										writer.Write((byte) 1);
										#endregion

										#region Write out geometry in the correct format.
										// Outside-world objects going to a map layer are split. In
										// a segmented layer each segment becomes its own object;
										// otherwise each part is closed by repeating its first
										// point.
										if (targetLayerType == LayerType.Map && _layerType == LayerType.OutsideWorld) // write exploded to singlepart objects to map
										{
											if (_segmented)
											{
												// count totals the points and parts counts the
												// segments. Both are written before any geometry, so
												// a reader can allocate ahead.
												int count = 0;
												int parts = 0;

												foreach (int key in sortedObjectKeys)
													if (key >= 0)
													{
														int ui = SortedIndexToUnsortedIndex_Impl(key);
														// The list holds source objects, not segments, so
														// progress steps here count objects even though more
														// records than that are written.
														exportedObjectsList.Add(ui);
														ISegmentedGeoObject sgo = (ISegmentedGeoObject)GetGeoObject_Unsorted_Impl(ui);
														foreach (SGO_SegmentDescription[] ssdArr in sgo.GetSegmentedCoords())
															foreach (SGO_SegmentDescription ssd in ssdArr)
															{
																// Example: one object with segments of 3 and 4
																// points gives parts = 2 and count = 7.
																count += ssd.Length;
																parts++;
															}
													}

												// Here the object count written is the number of
												// segments, not the number of source objects.
												writer.Write(parts);
												writer.Write(count);

												if (showProgress)
												{
													Progress prog = new Progress("Progress_CopyGeoObjects", 0, 2 * exportedObjectsList.Count, 0);
													progress = _project.Backend.CreateProgress(prog);
													progress.FireStart();
												}
												int j=0;
												foreach (int i in exportedObjectsList)
												{
													if (showProgress)
													{
														progress.FireStep(j++);
														if (progress.Cancelled)
															throw new TransactionCancelledException();
													}

													// The objects are read again in list order, so the
													// record order matches the counts written above.
													ISegmentedGeoObject sgo = (ISegmentedGeoObject)GetGeoObject_Unsorted_Impl(i);
													foreach (SGO_SegmentDescription[] ssdArr in sgo.GetSegmentedCoords())
														foreach (SGO_SegmentDescription ssd in ssdArr)
														{
															// Each segment is wrapped as a single-part unbound
															// object, so it gets its own centroid calculated for
															// a map layer. The same centroid is used again below
															// as the segment's anchor.
															Point[] coords = sgo.GetSegment(ssd.Offset, ssd.Length);
															UnboundGeoObject ugo = new UnboundGeoObject(new [] { coords }, new Point());
															ugo.CalcCentroid(LayerType.Map);
															writer.Write(ugo.Centroid.X);
															writer.Write(ugo.Centroid.Y);
															// Each geometry record is centroid X and Y, the part
															// count, and then each part as a point count
															// followed by X and Y pairs.
															writer.Write(ugo.PartCount);
															Point[][] uCoords = ugo.GetCoords();
															foreach (Point[] pts in uCoords)
															{
																writer.Write(pts.Length);
																foreach (Point pt in pts)
																{
																	writer.Write(pt.X);
																	writer.Write(pt.Y);
																}
															}
														}
												}
											}
											else
											{
												int count = 0;
												int parts = 0;

												foreach (int key in sortedObjectKeys)
													if (key >= 0)
													{
														int ui = SortedIndexToUnsortedIndex_Impl(key);
														exportedObjectsList.Add(ui);
														// Each part gains a closing point when written, so
														// after the loop the part total is added to the
														// point total.
														count += GetGeoObjectSize_Unsorted_Impl(ui);
														parts += GetGeoObject_Unsorted_Impl(ui).PartCount;
													}
												// Example: one object with a single 4-point part
												// gives 4 + 1 = 5, and the same part is written
												// below with length 5.
												count += parts;

												writer.Write(exportedObjectsList.Count);
												writer.Write(count);

												if (showProgress)
												{
													Progress prog = new Progress("Progress_CopyGeoObjects", 0, 2 * exportedObjectsList.Count, 0);
													progress = _project.Backend.CreateProgress(prog);
													progress.FireStart();
												}
												int k=0;
												foreach (int i in exportedObjectsList)
												{
													if (showProgress)
													{
														progress.FireStep(k++);
														if (progress.Cancelled)
															throw new TransactionCancelledException();
													}

													IGeoObject mlObj = GetGeoObject_Unsorted_Impl(i);
													writer.Write(mlObj.Centroid.X);
													writer.Write(mlObj.Centroid.Y);
													writer.Write(mlObj.PartCount);
													foreach (Point[] pts in mlObj.GetCoords())
													{
														// The length includes the repeated first point that
														// closes the part.
														writer.Write(pts.Length + 1);
														for (int j = 0; j < pts.Length; j++)
														{
															writer.Write(pts[j].X);
															writer.Write(pts[j].Y);
														}
														// Reads pts[0], so this branch expects each part to
														// hold at least one point.
														writer.Write(pts[0].X);
														writer.Write(pts[0].Y);
													}
												}
											}
										}
										else if (targetLayerType == LayerType.OutsideWorld && _layerType == LayerType.Map)
										{
											// Map parts going to an outside-world layer drop their
											// closing point when the last point equals the first.
											// Parts with fewer than 2 points are written
											// unchanged.
											int geoObjectCount = 0;
											foreach(int i in sortedObjectKeys)
												if(i>=0)
												{
													int ui = SortedIndexToUnsortedIndex_Impl(i);
													exportedObjectsList.Add(ui);
													Point[][] parts = GetGeoObject(ui).GetCoords();
													for(int j=0; j<parts.Length;j++)
													{
														// Example: a 5-point part whose last point equals
														// its first adds 4; an open 5-point part adds 5; a
														// 1-point part adds 1.
														if(parts[j].Length < 2)
															geoObjectCount += parts[j].Length;
														else if(parts[j][0].Equals(parts[j][parts[j].Length-1]))
															geoObjectCount += parts[j].Length-1;
														else
															geoObjectCount += parts[j].Length;
													}
												}
											// The point total is worked out with the same three
											// rules as the write loop below, so the header count
											// matches the points written.
											writer.Write(exportedObjectsList.Count);
											writer.Write(geoObjectCount);

											if (showProgress)
											{
												Progress prog = new Progress("Progress_CopyGeoObjects", 0, 2 * exportedObjectsList.Count, 0);
												progress = _project.Backend.CreateProgress(prog);
												progress.FireStart();
											}
											int k=0;
											foreach (int i in exportedObjectsList)
											{
												if (showProgress)
												{
													progress.FireStep(k++);
													if (progress.Cancelled)
														throw new TransactionCancelledException();
												}

												IGeoObject geoObject = GetGeoObject_Unsorted_Impl(i);
												writer.Write(geoObject.Centroid.X);
												writer.Write(geoObject.Centroid.Y);
												writer.Write(geoObject.PartCount);
												foreach (Point[] pts in geoObject.GetCoords())
												{
													// The length written is the number of points that
													// follow, which is the rule the counting loop above
													// used.
													if(pts.Length < 2)
													{
														writer.Write(pts.Length);
														foreach (Point pt in pts)
														{
															writer.Write(pt.X);
															writer.Write(pt.Y);
														}
													}
													else if(pts[0].Equals(pts[pts.Length-1]))
													{
														writer.Write(pts.Length-1);
														for (int j = 0; j < pts.Length-1; j++)
														{
															writer.Write(pts[j].X);
															writer.Write(pts[j].Y);
														}
													}
													else
													{
														writer.Write(pts.Length);
														foreach (Point pt in pts)
														{
															writer.Write(pt.X);
															writer.Write(pt.Y);
														}
													}
												}
											}
										}
										else
										{
											// Every other source and target pair copies geometry
											// unchanged, with count taken from the stored object
											// sizes.
											int count = 0;
											foreach (int i in sortedObjectKeys)
												if (i >= 0)
												{
													int ui = SortedIndexToUnsortedIndex_Impl(i);
													exportedObjectsList.Add(ui);
													count += GetGeoObjectSize_Unsorted_Impl(ui);
												}
											writer.Write(exportedObjectsList.Count);
											writer.Write(count);

											if (showProgress)
											{
												Progress prog = new Progress("Progress_CopyGeoObjects", 0, 2 * exportedObjectsList.Count, 0);
												progress = _project.Backend.CreateProgress(prog);
												progress.FireStart();
											}
											int j=0;
											foreach (int i in exportedObjectsList)
											{
												if (showProgress)
												{
													progress.FireStep(j++);
													if (progress.Cancelled)
														throw new TransactionCancelledException();
												}

												IGeoObject mlObj = GetGeoObject_Unsorted_Impl(i);
												writer.Write(mlObj.Centroid.X);
												writer.Write(mlObj.Centroid.Y);
												writer.Write(mlObj.PartCount);
												foreach (Point[] pts in mlObj.GetCoords())
												{
													// Parts are written as stored, with no closing point
													// added or removed.
													writer.Write(pts.Length);
													foreach (Point pt in pts)
													{
														writer.Write(pt.X);
														writer.Write(pt.Y);
													}
												}
											}
										}
										#endregion
									}
								}

								#region Writing out column information
								// Owner and alternative owner columns are left out of both the
								// schema and the values, so this count has to subtract them before
								// it is written.
								int columnCount = _columns.Count;
								foreach (Column column in _columns)
									if (column.IsOwnerColumn || column.IsAlternativeOwnerColumn)
										columnCount--;
								
								writer.Write(columnCount);
								foreach (Column column in _columns)
								{
									if (!column.IsOwnerColumn && !column.IsAlternativeOwnerColumn)
									{
										// Each schema record is the ID flag, name, type byte,
										// length, nullable flag, then the metadata count and its
										// key and value strings.
										writer.Write(column.IsIDColumn);
										writer.Write(column.Name);
										writer.Write((byte) column.Type);
										writer.Write(column.Length);
										writer.Write(column.IsNullable_Impl);
										writer.Write(column.Metadata.Count);
										foreach (KeyValuePair<string, string> kvp in column.Metadata)
										{
											writer.Write(kvp.Key);
											writer.Write(kvp.Value);
										}
									}
								}
								#endregion

								#region Write out user data
								// The user data section writes the column values of every exported
								// object and then an anchor and style record for each one. How
								// these records are shaped depends on the source and target pair.
								if (_layerType == LayerType.OutsideWorld && targetLayerType == LayerType.Map)
								{
									#region Write out user data from outside layer to map layer
									if (_segmented)
									{
										// These progress steps start at n, continuing from the
										// geometry pass.
										int index = exportedObjectsList.Count;
										foreach (int i in exportedObjectsList)
										{
											if (showProgress)
											{
												progress.FireStep(index++);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}
											// Each source object's row is written again for every
											// segment, so there is one row per segment object and
											// the rows line up with the segment count written in
											// the geometry section.
											ISegmentedGeoObject sgo = (ISegmentedGeoObject) GetGeoObject_Unsorted_Impl(i);
											foreach (SGO_SegmentDescription[] ssdArr in sgo.GetSegmentedCoords())
												foreach (SGO_SegmentDescription ssd in ssdArr)
												{
													foreach (Column column in _columns)
														if (!column.IsOwnerColumn && !column.IsAlternativeOwnerColumn)
														{
															// A nullable column writes a bool null flag first;
															// the value follows only when that flag is false.
															if (column.IsNullable_Impl)
															{
																if (column.IsNull_Impl(i))
																	writer.Write(true);
																else
																{
																	writer.Write(false);
																	// DateTime is written as its Ticks long. A column
																	// type that this switch does not list writes no
																	// value at all, so reader and writer have to agree
																	// on the same set of types.
																	switch (column.Type)
																	{
																		case ColumnType.Integer   : writer.Write((int) column[i]); break;
																		case ColumnType.Bigint    : writer.Write((long) column[i]); break;
																		case ColumnType.Float     : writer.Write((double) column[i]); break;
																		case ColumnType.Decimal   : writer.Write((decimal) column[i]); break;
																		case ColumnType.DateTime  : writer.Write(((DateTime) column[i]).Ticks); break;
																		case ColumnType.String    : writer.Write((string) column[i]); break;
																	}
																}
															}
															else
															{
																switch (column.Type)
																{
																	case ColumnType.Integer   : writer.Write((int) column[i]); break;
																	case ColumnType.Bigint    : writer.Write((long) column[i]); break;
																	case ColumnType.Float     : writer.Write((double) column[i]); break;
																	case ColumnType.Decimal   : writer.Write((decimal) column[i]); break;
																	case ColumnType.DateTime  : writer.Write(((DateTime) column[i]).Ticks); break;
																	case ColumnType.String    : writer.Write((string) column[i]); break;
																}
															}
														}
												}
										}

										//		sgo anchor
										//		layer
										//			renderer
										//			pen:
										//		label layer, label anchor
										//			renderer
										//			font, pen, position:
										int next = 2 * exportedObjectsList.Count;
										// Style records take progress steps from 2n onward.
										foreach (int i in exportedObjectsList)
										{
											if (showProgress)
											{
												progress.FireStep(next++);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}

											// The segments are walked in the same order as in the
											// geometry pass, so every style record pairs with its
											// segment object.
											ISegmentedGeoObject sgo = (ISegmentedGeoObject) GetGeoObject_Unsorted_Impl(i);
											foreach (SGO_SegmentDescription[] ssdArr in sgo.GetSegmentedCoords())
												foreach (SGO_SegmentDescription ssd in ssdArr)
												{
													// The segment's centroid is worked out again here
													// and used both as the anchor and as the absolute
													// label anchor. The renderers are still asked by the
													// source object's index i, so all segments of one
													// object share its pen, font and label position.
													Point[] coords = sgo.GetSegment(ssd.Offset, ssd.Length);
													UnboundGeoObject ugo = new UnboundGeoObject(new [] { coords }, new Point());
													ugo.CalcCentroid(LayerType.Map);

													//		sgo anchor
													writer.Write(ugo.Centroid.X);
													writer.Write(ugo.Centroid.Y);

													//		layer
													//			renderer
													if (ir == null)
														new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
													else
														new RGX_PenDescription((PenDescription) ir.GetParameter("PEN_I", i)).WriteTo(writer);

													//		label layer
													//			label renderer
													if (lr == null)
													{
														// With no label renderer, the label record holds the
														// default font and pen, angle 0, MiddleCenter inner
														// and TopCenter outer alignment, the centroid as the
														// anchor, and 0 for position type and visibility.
														new RGX_FontDescription(FontDescription.CreateDefault()).WriteTo(writer);
														new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
														new Export_LabelPosition
														{
															Angle					= 0,
															InnerAlignment			= Tools.ToByteCode(ContentAlignment.MiddleCenter),
															OuterAlignment			= Tools.ToByteCode(ContentAlignment.TopCenter),
															AbsoluteLabelAnchor		= ugo.Centroid,
															LabelPositionType		= 0,
															Visibility				= 0
														}.WriteTo(writer);
													}
													else
													{
														// The label font, pen and position are fetched with
														// the same index i as the object pen, so they have
														// to be stored under the source object's unsorted
														// index.
														new RGX_FontDescription((FontDescription) lr.GetParameter("FONT_I", i)).WriteTo(writer);
														new RGX_PenDescription((PenDescription) lr.GetParameter("PEN_I", i)).WriteTo(writer);

														Export_LabelPosition ep = new Export_LabelPosition();
														LabelPosition lp = (LabelPosition) lr.GetParameter("POSITION_I", i);
														ep.Angle			= lp.Angle;
														ep.InnerAlignment	= Tools.ToByteCode(lp.InnerAlignment);
														ep.OuterAlignment	= Tools.ToByteCode(lp.OuterAlignment);
														ep.Visibility		= (byte) lp.Visibility;
														ep.LabelPositionType = (byte) lp.PositionType;
														ep.AbsoluteLabelAnchor	= ugo.Centroid;
														ep.WriteTo(writer);
													}
												}
										}
									}
									else
									{
										//		layer
										//			renderer
										//		label layer, label anchor
										//			renderer
										//			font, pen, position:
										int index = exportedObjectsList.Count;
										// Without segments each object keeps a single row, written
										// in exportedObjectsList order.
										foreach (int i in exportedObjectsList)
										{
											if (showProgress)
											{
												progress.FireStep(index++);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}
											foreach (Column column in _columns)
												if (!column.IsOwnerColumn && !column.IsAlternativeOwnerColumn)
												{
													if (column.IsNullable_Impl)
													{
														if (column.IsNull_Impl(i))
															writer.Write(true);
														else
														{
															writer.Write(false);
															switch (column.Type)
															{
																case ColumnType.Integer		: writer.Write((int) column[i]); break;
																case ColumnType.Bigint		: writer.Write((long) column[i]); break;
																case ColumnType.Float		: writer.Write((double) column[i]); break;
																case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
																case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
																case ColumnType.String		: writer.Write((string) column[i]); break;
															}
														}
													}
													else
													{
														switch (column.Type)
														{
															case ColumnType.Integer		: writer.Write((int) column[i]); break;
															case ColumnType.Bigint		: writer.Write((long) column[i]); break;
															case ColumnType.Float		: writer.Write((double) column[i]); break;
															case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
															case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
															case ColumnType.String		: writer.Write((string) column[i]); break;
														}
													}
												}
										}

										// Non-segmented outside-world objects going to a map layer
										// get a map anchor and a pen, and no brush, since a map
										// target record holds no brush.
										int next = 2 * exportedObjectsList.Count;
										foreach (int i in exportedObjectsList)
										{
											if (showProgress)
											{
												progress.FireStep(next++);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}

											//		geo objects anchor
											writer.Write(GetMapAnchor_Unsorted_Impl(i).X);
											// The label position keeps its stored label anchor
											// here. Only the default record, used when lr is null,
											// falls back to the object's centroid.
											writer.Write(GetMapAnchor_Unsorted_Impl(i).Y);

											//		layer
											//			renderer
											if (ir == null)
												new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
											else
												new RGX_PenDescription((PenDescription) ir.GetParameter("PEN_I", i)).WriteTo(writer);
											//		label layer
											//			label renderer

											if (lr == null)
											{
												// Same default label record as in the other
												// branches, except that the anchor is the object's
												// stored centroid.
												new RGX_FontDescription(FontDescription.CreateDefault()).WriteTo(writer);
												new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
												new Export_LabelPosition
												{
													Angle					= 0,
													InnerAlignment			= Tools.ToByteCode(ContentAlignment.MiddleCenter),
													OuterAlignment			= Tools.ToByteCode(ContentAlignment.TopCenter),
													AbsoluteLabelAnchor		= GetGeoObjectCentroid_Unsorted_Impl(i),
													LabelPositionType		= 0,
													Visibility				= 0
												}.WriteTo(writer);
											}
											else
											{
												new RGX_FontDescription((FontDescription) lr.GetParameter("FONT_I", i)).WriteTo(writer);
												new RGX_PenDescription((PenDescription) lr.GetParameter("PEN_I", i)).WriteTo(writer);

												Export_LabelPosition ep = new Export_LabelPosition();
												LabelPosition lp = (LabelPosition) lr.GetParameter("POSITION_I", i);
												ep.Angle				= lp.Angle;
												ep.InnerAlignment		= Tools.ToByteCode(lp.InnerAlignment);
												ep.OuterAlignment		= Tools.ToByteCode(lp.OuterAlignment);
												ep.Visibility			= (byte) lp.Visibility;
												ep.LabelPositionType	= (byte) lp.PositionType;
												ep.AbsoluteLabelAnchor	= lp.LabelAnchor;
												ep.WriteTo(writer);
											}
										}
									}
									#endregion
								}
								else if (targetLayerType == LayerType.OutsideWorld && _layerType == LayerType.Map) // to outside world layer
								{
									#region Write out user data from map layer to outside layer
									// Map objects going to an outside-world layer write one row
									// per object, in the same order as the geometry.
									int index = exportedObjectsList.Count;
									foreach (int i in exportedObjectsList)
									{
										if (showProgress)
										{
											progress.FireStep(index++);
											if (progress.Cancelled)
												throw new TransactionCancelledException();
										}
										foreach (Column column in _columns)
											if (!column.IsOwnerColumn && !column.IsAlternativeOwnerColumn)
											{
												if (column.IsNullable_Impl)
												{
													if (column.IsNull_Impl(i))
														writer.Write(true);
													else
													{
														writer.Write(false);
														switch (column.Type)
														{
															case ColumnType.Integer		: writer.Write((int) column[i]); break;
															case ColumnType.Bigint		: writer.Write((long) column[i]); break;
															case ColumnType.Float		: writer.Write((double) column[i]); break;
															case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
															case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
															case ColumnType.String		: writer.Write((string) column[i]); break;
														}
													}
												}
												else
												{
													switch (column.Type)
													{
														case ColumnType.Integer		: writer.Write((int) column[i]); break;
														case ColumnType.Bigint		: writer.Write((long) column[i]); break;
														case ColumnType.Float		: writer.Write((double) column[i]); break;
														case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
														case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
														case ColumnType.String		: writer.Write((string) column[i]); break;
													}
												}
											}
									}

									int next = 2 * exportedObjectsList.Count;
									// Each record is the anchor, a default brush, the pen and then
									// the label.
									foreach (int i in exportedObjectsList)
									{
										if (showProgress)
										{
											progress.FireStep(next++);
											if (progress.Cancelled)
												throw new TransactionCancelledException();
										}

										#region Write out orientation and anchor+position
										writer.Write(GetMapAnchor_Unsorted_Impl(i).X);
										writer.Write(GetMapAnchor_Unsorted_Impl(i).Y);

										// The brush is always the default, because the source map
										// layer has no brush to carry over.
										new RGX_BrushDescription(BrushDescription.CreateDefault()).WriteTo(writer);

										if (ir == null)
											new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
										else
											new RGX_PenDescription((PenDescription) ir.GetParameter("PEN_I", i)).WriteTo(writer);
										#endregion

										if (lr == null)
										{
											new RGX_FontDescription(FontDescription.CreateDefault()).WriteTo(writer);
											new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
											new Export_LabelPosition
											{
												Angle				= 0,
												InnerAlignment		= Tools.ToByteCode(ContentAlignment.MiddleCenter),
												OuterAlignment		= Tools.ToByteCode(ContentAlignment.TopCenter),
												AbsoluteLabelAnchor = GetGeoObjectCentroid_Unsorted_Impl(i),
												LabelPositionType	= 0,
												Visibility			= 0
											}.WriteTo(writer);
										}
										else
										{
											new RGX_FontDescription((FontDescription) lr.GetParameter("FONT_I", i)).WriteTo(writer);
											new RGX_PenDescription((PenDescription) lr.GetParameter("PEN_I", i)).WriteTo(writer);

											Export_LabelPosition ep = new Export_LabelPosition();
											LabelPosition lp = (LabelPosition) lr.GetParameter("POSITION_I", i);
											ep.Angle = lp.Angle;
											ep.InnerAlignment = Tools.ToByteCode(lp.InnerAlignment);
											ep.OuterAlignment = Tools.ToByteCode(lp.OuterAlignment);
											ep.Visibility = (byte) lp.Visibility;
											ep.LabelPositionType = (byte) lp.PositionType;
											ep.AbsoluteLabelAnchor = lp.LabelAnchor;
											ep.WriteTo(writer);
										}
									}
									#endregion
								}
								else // same layer type or one is an image layer
								{
									#region Write out user data from PC to PC, map to map, or from image to image layer
									// This branch takes every source and target pair not matched
									// above, and its style records follow the source layer's type,
									// not targetLayerType.
									int index = exportedObjectsList.Count;
									// In the layout case this list includes the group children
									// spliced in above, so they get rows even though their count
									// was not written.
									foreach (int i in exportedObjectsList)
									{
										if (showProgress)
										{
											progress.FireStep(index++);
											if (progress.Cancelled)
												throw new TransactionCancelledException();
										}
										foreach (Column column in _columns)
											if (!column.IsOwnerColumn && !column.IsAlternativeOwnerColumn)
											{
												if (column.IsNullable_Impl)
												{
													if (column.IsNull_Impl(i))
														writer.Write(true);
													else
													{
														writer.Write(false);
														switch (column.Type)
														{
															case ColumnType.Integer		: writer.Write((int) column[i]); break;
															case ColumnType.Bigint		: writer.Write((long) column[i]); break;
															case ColumnType.Float		: writer.Write((double) column[i]); break;
															case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
															case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
															case ColumnType.String		: writer.Write((string) column[i]); break;
														}
													}
												}
												else
												{
													switch (column.Type)
													{
														case ColumnType.Integer		: writer.Write((int) column[i]); break;
														case ColumnType.Bigint		: writer.Write((long) column[i]); break;
														case ColumnType.Float		: writer.Write((double) column[i]); break;
														case ColumnType.Decimal		: writer.Write((decimal) column[i]); break;
														case ColumnType.DateTime	: writer.Write(((DateTime) column[i]).Ticks); break;
														case ColumnType.String		: writer.Write((string) column[i]); break;
													}
												}
											}
									}

									// Layout layers write only column values and no anchor or
									// style records.
									if(_layerType != LayerType.Image)
									{
										int next = 2 * exportedObjectsList.Count;
										foreach (int i in exportedObjectsList)
										{
											if (showProgress)
											{
												progress.FireStep(next++);
												if (progress.Cancelled)
													throw new TransactionCancelledException();
											}

											//		geo objects anchor
											writer.Write(GetMapAnchor_Unsorted_Impl(i).X);
											// Reads the anchor twice, once for X and once for Y.
											writer.Write(GetMapAnchor_Unsorted_Impl(i).Y);

											//		layer
											//			renderer
											switch(_layerType)
											{
												// Point layers write a symbol description, which
												// also needs the project to build.
												case LayerType.Point: // PC
												{
													if (ir == null)
														new RGX_SymbolDescription(SymbolDescription.CreateDefault(), _project).WriteTo(writer);
													else
														new RGX_SymbolDescription((SymbolDescription) ir.GetParameter("SYMBOL_I", i), _project).WriteTo(writer);
													break;
												}

												case LayerType.Map: // Map
												{
													if (ir == null)
														new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
													else
														new RGX_PenDescription((PenDescription) ir.GetParameter("PEN_I", i)).WriteTo(writer);
													break;
												}

												// Outside-world records write the brush before the
												// pen, so a reader has to read them in that order.
												case LayerType.OutsideWorld: // Outside world
												{
													if (ir == null)
													{
														new RGX_BrushDescription(BrushDescription.CreateDefault()).WriteTo(writer);
														new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
													}
													else
													{
														new RGX_BrushDescription((BrushDescription) ir.GetParameter("BRUSH_I", i)).WriteTo(writer);
														new RGX_PenDescription((PenDescription) ir.GetParameter("PEN_I", i)).WriteTo(writer);
													}
													break;
												}
											}

											//		label layer
											//			label renderer
											if (lr == null)
											{
												// Default label record: font, pen and a centered
												// position at the object's centroid.
												new RGX_FontDescription(FontDescription.CreateDefault()).WriteTo(writer);
												new RGX_PenDescription(PenDescription.CreateDefault()).WriteTo(writer);
												new Export_LabelPosition
												{
													Angle				= 0,
													InnerAlignment		= Tools.ToByteCode(ContentAlignment.MiddleCenter),
													OuterAlignment		= Tools.ToByteCode(ContentAlignment.TopCenter),
													AbsoluteLabelAnchor = GetGeoObjectCentroid_Unsorted_Impl(i),
													LabelPositionType	= 0,
													Visibility			= 0
												}.WriteTo(writer);
											}
											else
											{
												new RGX_FontDescription((FontDescription) lr.GetParameter("FONT_I", i)).WriteTo(writer);
												new RGX_PenDescription((PenDescription) lr.GetParameter("PEN_I", i)).WriteTo(writer);

												Export_LabelPosition ep = new Export_LabelPosition();
												LabelPosition lp = (LabelPosition) lr.GetParameter("POSITION_I", i);
												ep.Angle			= lp.Angle;
												ep.InnerAlignment	= Tools.ToByteCode(lp.InnerAlignment);
												ep.OuterAlignment	= Tools.ToByteCode(lp.OuterAlignment);
												ep.Visibility		= (byte) lp.Visibility;
												ep.LabelPositionType = (byte) lp.PositionType;
												ep.AbsoluteLabelAnchor = lp.LabelAnchor;
												ep.WriteTo(writer);
											}
										}
									}
									#endregion
								}
								#endregion
							}
							finally
							{
								// Runs on success, on cancellation and on any other exception, but
								// only when a progress object was created.
								if (progress != null) progress.FireReset();
							}
						}
					}
				}
				catch
				{
					// Cancellation from the progress checks comes through here too, so a cancelled
					// export is rolled back and the exception is passed on to the caller.
					RollbackTransaction();
					throw;
				}
			}
			finally
			{
				CommitTransaction();
			}
		}
	}
}
