#region Using Directives
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Shared;
#endregion
namespace SymeLor.GeoMarketing.Backend
{
	public partial class Map : FilledLayoutElement, IMap
	{
		#region local label placement

		public void ArrangeLabels(    					
    			int[]								changedLayers,
    			bool								allowEnable,
    			bool								allowShift,
    			bool								allowDisable,
    			bool								includeObjects,
    			bool								hardSettings
		)
		{

			if(_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction t = _owner.StartAndGetTransaction("TA_ArrangeLabels");
			try
			{
				_owner.WriteLock(t);
				
				// find the layers for which the object has to be blocked
				List<int> layersToBlock = new List<int>(); 

				System.Collections.IList mapLayers = MapLayers;
				// Walk from the highest index down, so layersToBlock is in descending index order
				// and index 0, if present, comes last. progress2.IsLast relies on this order.
				for(int i = mapLayers.Count - 1; i >= 0; --i)
				{
					MapLayer mapLayer = (MapLayer) mapLayers[i];
					if(mapLayer.Visible && Array.IndexOf(changedLayers, ((MapLayer) mapLayers[i]).Key) >= 0)
					{
						layersToBlock.Add(i);
					}
				}

				// This return still runs the finally block, which commits the empty transaction.
				if(layersToBlock.Count == 0) 
					return; // nothing todo
				
				IProjection	proj		= Projection;
				Transformation tf		= Transformation;
				Point		centPoint	= CentralPoint;

				// local 2dIndex temporarily for object
				Generic2DIndex<ulong> object2dIndex = new Generic2DIndex<ulong>();
				// local 2dIndex temporarily for labels
				Generic2DIndex<ulong> label2dIndex = new Generic2DIndex<ulong>();

				// prepare progress
				float currentScale = Scale;
				Progress mainProgress = new Progress("Progress_ArrangeLabels", 0, layersToBlock.Count, 1);
				EventProgressParam mainEvProg = (EventProgressParam)((IProgress) (_owner.Project.Backend)).CreateProgress(mainProgress); 
				mainEvProg.FireStart();
				try
				{
					// don't allow blocking by objects, otherwise:
					// first put in all visible objects (those in the changed map layers with bigger priority) 
					// in the 2d map layer object index
					if(!includeObjects)
					{
						MarkObjectsForBlocking(changedLayers, 
							layersToBlock, 
							mapLayers, 
							proj, 
							tf, 
							centPoint, 
							object2dIndex, 
							currentScale,
							mainProgress);
					}

					int i = 0;
					foreach(int chLayerIndex in layersToBlock) 
					{
						mainEvProg.FireStep(i++);
						if(mainEvProg.Cancelled)
							throw new TransactionCancelledException();
					
						MapLayer mapLayer = (MapLayer) mapLayers[chLayerIndex];
						// The map layer key goes in the upper 32 bits and the object index in the
						// lower 32, so one ulong identifies an object across all layers. Key 3 and
						// index 7 give 0x0000000300000007.
						ulong mapLayerMask = ((ulong) mapLayer.Key) << 32;

						// check if label is visible
						if(mapLayer.Visible)
						{
 							// check if label scale range contains the current scale
							VisibilityScaleBounds bounds = mapLayer.VisibilityScaleBounds;
							// A bound of 0 means no limit. Minimum scales are inclusive and
							// maximum scales exclusive, so a layer with maximum 5000 is skipped at
							// scale 5000.
							if(!((bounds.MinimumObjectScale > 0f && bounds.MinimumObjectScale>currentScale) ||
								(bounds.MaximumObjectScale > 0f && bounds.MaximumObjectScale <= currentScale) ||
								(bounds.MinimumLabelScale > 0f && bounds.MinimumLabelScale > currentScale) ||
								(bounds.MaximumLabelScale > 0f && bounds.MaximumLabelScale <= currentScale)))
							{
   							// does the layer have a label renderer
							   if(mapLayer.LabelRenderer != null && Array.IndexOf(changedLayers, mapLayer.Key) >= 0)
							   {
								   IBackendRenderer activeRend = (IBackendRenderer) mapLayer.ActiveRenderer;
								   SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer lblRend = ((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer) mapLayer.LabelRenderer);
								   int[] usedColumns = (int[]) lblRend.GetParameter("COLUMNS");
				                
								   if(usedColumns.Length > 0) // only if label columns are set
								   {
									   Dictionary<string, List<Point>> positionLableDict = null;
							           float sqMinDist = 0f;
	
									   if(hardSettings)
									   {
										   int minimum_label_dist_mm = (int) lblRend.GetParameter("MINIMUM_DISTANCE");
										   if(minimum_label_dist_mm != 0)
										   {
											   // The minimum distance is stored squared so the
											   // check at the overlap test needs no square root. A
											   // distance of 4 gives 16. A distance of 0 leaves the
											   // dictionary null, which switches duplicate checks
											   // off.
											   sqMinDist = ((float) minimum_label_dist_mm) * ((float) minimum_label_dist_mm);
											   positionLableDict = new Dictionary<string,List<Point>>();
										   }
									   }
	
									   Layer layer = (Layer) mapLayer.Layer;
    
									   bool supportsRect = activeRend.SupportsRectangle;
									   if(supportsRect)
									   {
											// 2d index for blocking objects does not exist, 
											// because objects shall not block labels
										   if(includeObjects)
										   {
											   object2dIndex = new Generic2DIndex<ulong>();
											   AddObjectsToIndex(proj, tf, centPoint, object2dIndex, 
												   mainProgress, activeRend, false);
										   }
										   else
										   {
											   // objects are empty at this point (important, 
											   // because they are the only to remove with 
											   // exact matches based on map-datasetIndex)
											   AddObjectsToIndex(proj, tf, centPoint, label2dIndex, 
												   mainProgress, activeRend, true);
										   }
									   }
    
									   Column idCol = (Column) layer.IDColumn;
									   
    								   
									   // prepare progress
									   Progress progress2 = mainProgress.CreateChild("Progress_ArrangeLabelsChild", 0, layer.LogicalObjectCount_Impl);
									   progress2.IsLast = chLayerIndex == 0;
									   progress2.SetFormatArgs(layer.Name);
									   EventProgressParam progress2EvnPar = ((IProgress) (_owner.Project.Backend)).CreateProgress(progress2); 
									   progress2EvnPar.FireStart();
									   try
									   {
										   Dictionary<int, bool> forceDisabledLabels = new Dictionary<int,bool>();
										   // temporarily enable blocking layer, 
										   // because labels of blocked
										   // objects shall not be set visible
										   // if there are too few objects in the 
										   // block layer, but enough labels
										   // in the block layer
										   // it is not possible to use bigger
										   // object scale ranges and 
										   // also not possible to change
										   // renderer parameters on a per-object basis
										   if(allowEnable && includeObjects && supportsRect)
										   {
    										   // Record which objects were hidden before all of
    										   // them are switched on. Only these may later be
    										   // hidden again, even when allowDisable is false.
    										   for(int i2 = 0; i2 < layer.PhysicalObjectCount_Impl; i2++)
    										   {
    										       if(!mapLayer.IsObjectVisible_Impl(i2))
    										       {
    										           // store which
    										           forceDisabledLabels[i2] = true;
    										       }
    										   }
    										   // -3 is passed to SetObjectVisible to make all
    										   // objects visible.
    										   mapLayer.SetObjectVisible(-3, true);
										   }
										   List<ulong> objs = new List<ulong>(); // reusable list

										   List<Column> usedColumnsList = null;

										   if(positionLableDict != null)
										   {
											   usedColumnsList = lblRend.GetUsedColumns();
										   }

										   // Iterate in sorted (logical) order, so objects earlier
										   // in the sort claim free space first and later ones
										   // must yield.
										   for(int j = 0; j < layer.LogicalObjectCount_Impl; ++j)
										   {
											   progress2EvnPar.FireStep(j);
											   if(progress2EvnPar.Cancelled)
												   throw new TransactionCancelledException();
											   int sortedContainerIndex = layer.SortedIndexToUnsortedIndex_Impl(j);
											   // if object is visible...
											   if(mapLayer.IsObjectVisible_Impl(sortedContainerIndex))
											   {
												   // get current label position
												   LabelPosition labelPos = (LabelPosition) 
													   lblRend.GetParameter("POSITION_I", sortedContainerIndex);

												   // skip if objekt is blocking label
												   LabelPositionType pt = labelPos.PositionType;
												   // Labels placed on a line keep their position
												   // and are not entered in the label index.
												   if(pt == LabelPositionType.OnLine)
													   continue;
												   
												   // skip if user does not allow hidden labels to be enabled
												   if(labelPos.Visibility == LabelVisibility.DONT_DRAW && !allowEnable) 
													   continue;

												   // get label layout rectangle
												   string positionLabelText = null;
												   RECTANGLE layoutLabelRect = new RECTANGLE(((RectF) lblRend.GetParameter("LAYOUT_RECT_I", sortedContainerIndex, null)));

												   if(positionLableDict != null)
												   {
													   bool isEmpty = true;
													   int columnCount, rowCount;
													   string[] labelTextStrArray = SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer.GetLabelText(usedColumnsList, sortedContainerIndex, out columnCount, out rowCount, out isEmpty);

													   // check if anything of the label is visible
													   if(isEmpty)
													   {
														   // A label with no visible text is always hidden,
														   // whatever the other flags say.
														   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.DONT_DRAW); // always set for empty labels
														   continue;
													   }

													   StringBuilder positionLabelTextStrBld = new StringBuilder();

													   // Null cells still append a line break, so rows stay
													   // in place and texts that differ only in which row
													   // is empty get different keys.
													   for(int k = 0; k < labelTextStrArray.Length; k++)
													   {
														   if(labelTextStrArray[k] != null)
															   positionLabelTextStrBld.AppendLine(labelTextStrArray[k]);
														   else
															   positionLabelTextStrBld.AppendLine();
													   }

													   positionLabelText = positionLabelTextStrBld.ToString();

													   Point rectCent = RectCenter(layoutLabelRect);
													   // Only labels with identical text are compared. A
													   // copy closer than the minimum distance to an
													   // already placed one is hidden.
													   if(positionLableDict.ContainsKey(positionLabelText))
													   {
														   bool overlap = false;
														   foreach(Point p in positionLableDict[positionLabelText])
														   {
															   float dx = rectCent.X - p.X;
															   float dy = rectCent.Y - p.Y;
															   if(dx * dx + dy * dy < sqMinDist)
															   {
																   overlap = true;
																   break;
															   }
														   }
					
														   if(overlap)
														   {
															   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.DONT_DRAW);
															   continue; // skip this label
														   }
													   }
												   }
													     
												   // if does nore exist or it is not from the same map
												   RECTANGLE rectObj = new RECTANGLE(); // for handling if objects are allowed to block labels or not
												   bool forceLayer = false;
												   bool objSameMapScale = false;
												   bool labelSameMapScale = false;

												   // reusable or newly calculated from polyline thickness
												   ulong currLabelObjIndex = mapLayerMask | ((ulong) sortedContainerIndex);

												   // if objects should be respected, the check has to be done here, because
												   // the blocking rectangle is also the labeling rectangle
												   if(supportsRect)
												   {
													   rectObj = new RECTANGLE(activeRend.GetLayoutRectangle(sortedContainerIndex, mapLayer));
													   rectObj.Top -= 5;
													   rectObj.Bottom += 5;
													   rectObj.Left += 5;
													   rectObj.Right -= 5;
      
													   // smaller, smaller/equal or equal
													   objs.Clear();
													   object2dIndex.GetExactMatches(rectObj, objs);

													   // Exact matches only: the object's own rectangle is
													   // taken out of the index so that it does not block
													   // its own label. It is put back after placement,
													   // when objSameMapScale is set.
													   if(objs.Contains(currLabelObjIndex))
													   {
														   objSameMapScale = true;
														   object2dIndex.Remove(rectObj, currLabelObjIndex);
													   }

													   // bigger, bigger/equal or equal
													   objs.Clear();
													   label2dIndex.GetExactMatches(rectObj, objs);
													   // Same as above for the label index. Without this
													   // removal the label would always collide with its
													   // own object area and could never stay in the
													   // middle.
													   if(objs.Contains(currLabelObjIndex))
													   {
														   labelSameMapScale = true;
														   label2dIndex.Remove(rectObj, currLabelObjIndex);
													   }

													   // case: no overlap at all, or overlap with blocking objects
													   if(includeObjects)
													   {
														   if(allowDisable && label2dIndex.OverlapsAny(rectObj))
															   forceLayer = true;
													   }
												   }

												   // initialization
												   int	collObjectLabelCount		= int.MaxValue;
												   ContentAlignment	labelAlignment	= ContentAlignment.MiddleCenter;
												   RECTANGLE bestFitRect			= rectObj;

												   // FIRST TRY: if there are no labels close by
												   if(forceLayer == false)
												   {
													   idCol.GetFormattedValue(sortedContainerIndex);

													   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.FORCE_VISIBLE);
													   AddToDict(positionLableDict, positionLabelText, layoutLabelRect, sortedContainerIndex, sqMinDist);
													   bestFitRect=layoutLabelRect;
													   
													   // check if label has collision
													   if(!label2dIndex.OverlapsAny(layoutLabelRect) && (!supportsRect || (!rectObj.OverlapsL(layoutLabelRect))))
													   {
														   collObjectLabelCount = (object2dIndex.OverlapsAny(layoutLabelRect))? 1 : 0;
														   labelAlignment = ContentAlignment.MiddleCenter;
														   bestFitRect=layoutLabelRect;
													   }

													   // SECOND TRY: try to find free position for text, shift label
													   if(allowShift && collObjectLabelCount > 0)
													   {																						  
														   // The first alignment in ALIGNMENT_ORDER free of
														   // labels and objects wins at once. Otherwise the one
														   // with the fewest object overlaps is remembered in
														   // bestFitRect.
														   foreach(ContentAlignment alignment in ALIGNMENT_ORDER)
														   {
															   // get label layout rect. for alignment
															   layoutLabelRect = new RECTANGLE(((RectF) lblRend.GetParameter("LAYOUT_RECT_I", sortedContainerIndex, null, alignment)));
    
															   if(!label2dIndex.OverlapsAny(layoutLabelRect))
															   {
                                                                   // check if overlaps with map layer obj
                                                                   int thisCollObjLayerCount = (object2dIndex.OverlapsAny(layoutLabelRect))? 1 : 0;
															       if(thisCollObjLayerCount == 0)
															       {
																	   // alignment has priority to force layer: shift
																	   labelPos.OuterAlignment = alignment;
																	   // With hard settings a shifted label is forced
																	   // visible. Otherwise a hidden label only returns to
																	   // OverlapControl, so the renderer still decides.
																	   labelPos.PositionType = LabelPositionType.Aligned;
																	   if(hardSettings)
																		   labelPos.Visibility = LabelVisibility.FORCE_VISIBLE;
																	   else if(labelPos.Visibility == LabelVisibility.DONT_DRAW)
																		   labelPos.Visibility = LabelVisibility.DEFAULT;
																	   lblRend.SetParameter("POSITION_I", sortedContainerIndex, labelPos);

																	   AddToDict(positionLableDict, positionLabelText, layoutLabelRect, sortedContainerIndex, sqMinDist);																	   
															           // The id ulong -1 marks a reserved area. It never
															           // equals a layer/object id, so the exact-match
															           // removals by currLabelObjIndex below never take
															           // these entries out again.
															           label2dIndex.Add(layoutLabelRect, unchecked((ulong)(-1)));
															           
															           if(supportsRect)
															           {
                                                                           // Reserve the object area too, so later labels do
                                                                           // not cover the object this label belongs to.
                                                                           label2dIndex.Add(rectObj, unchecked((ulong)(-1)));
															           }
															
																	   bestFitRect = layoutLabelRect;
																	   collObjectLabelCount = 0;
																	   break;
															       }
															   
															       if(thisCollObjLayerCount < collObjectLabelCount)
															       {
																	   collObjectLabelCount = thisCollObjLayerCount;
																	   labelAlignment = alignment;
																       bestFitRect=layoutLabelRect;
															       }
                                                               }
														   }
													   }
												   }

												   // Hard settings turn every OverlapControl visibility into
												   // AlwaysVisible before it is written back.
												   if(hardSettings && labelPos.Visibility == LabelVisibility.DEFAULT)
													   labelPos.Visibility = LabelVisibility.FORCE_VISIBLE;

												   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, labelPos.Visibility);
												   if(labelPos.Visibility == LabelVisibility.DONT_DRAW)
                                                   {
													   // A hidden label must not keep its position in the
													   // dictionary. Otherwise it would suppress a
													   // duplicate that could still be shown.
													   if(positionLableDict!=null && positionLabelText!=null && positionLableDict.ContainsKey(positionLabelText))
													       positionLableDict[positionLabelText].Remove(RectCenter(layoutLabelRect));
                                                   }
												   else
													   AddToDict(positionLableDict, positionLabelText, layoutLabelRect, sortedContainerIndex, sqMinDist);
												   
												   // FALLBACK COLLISION STRATEGIES:
												   // not yet been resolved, decide wether to 
												   // keep in viewport or drop
												   if(collObjectLabelCount == int.MaxValue)
												   {
													   // Unresolved collisions are dropped only if
													   // disabling is allowed or the object was hidden
													   // before the temporary enabling above.
													   if(allowDisable || forceDisabledLabels.ContainsKey(sortedContainerIndex))
													   {
														   // When objects take part, the whole object is hidden
														   // for this transaction. Otherwise only its label is
														   // hidden.
														   if(includeObjects && supportsRect)
														   {
															   // prim: hopefully disables the object
															   mapLayer.SetOneVisible(sortedContainerIndex, false, t);
														   }
														   else
														   {
		 													   // bot: disables drawing of the label
															   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.DONT_DRAW);
                                                               
													           if(positionLableDict != null && positionLabelText != null && positionLableDict.ContainsKey(positionLabelText))
													               positionLableDict[positionLabelText].Remove(RectCenter(layoutLabelRect));
															   
															   // Clearing the text keeps the AddToDict calls for
															   // this label from adding the dropped position again.
															   positionLabelText = null;
														       if(supportsRect)
														           label2dIndex.Add(rectObj, unchecked((ulong)(-1)));
														   }
													   }
													   else
													   {
														   // Without a drop, the label keeps its best position
														   // and that area is reserved so later labels avoid
														   // it.
														   label2dIndex.Add(bestFitRect, unchecked((ulong)(-1))); // add finally chosen layout rect
														   if(supportsRect)
														   {
															   label2dIndex.Add(rectObj, unchecked((ulong)(-1)));
														   }
													   }
												   }
												   else if(collObjectLabelCount >= 0) // no object collision, use standard label position
												   {
													   // A position other than MiddleCenter came from the
													   // shift search and is stored as SHIFTED with the
													   // chosen outer alignment.
													   if(labelAlignment != ContentAlignment.MiddleCenter)
													   {
														   // prim: if user does not allow hard disabling, do not disable             
														   // bot: but force the renderer to not draw things outside the viewport  
														   // if no object and label intersect
														   labelPos.OuterAlignment = labelAlignment;
														   labelPos.PositionType = LabelPositionType.Aligned;
														   
														   if(hardSettings)
															   labelPos.Visibility = LabelVisibility.FORCE_VISIBLE;
														   else if(labelPos.Visibility == LabelVisibility.DONT_DRAW)
															   labelPos.Visibility = LabelVisibility.DEFAULT;
														   
														   lblRend.SetParameter("POSITION_I", sortedContainerIndex, labelPos);
														   
	     	 											   if(labelPos.Visibility == LabelVisibility.DONT_DRAW)
		                                                   {
															   if(positionLableDict != null && positionLabelText != null && positionLableDict.ContainsKey(positionLabelText))
			                                                   {
																   positionLableDict[positionLabelText].Remove(RectCenter(layoutLabelRect)); // if hard disable drops the label, delete its position from the dict
			                                                   }
		                                                   }
														   else
														   {
															   AddToDict(positionLableDict, positionLabelText, layoutLabelRect, sortedContainerIndex, sqMinDist);
														   }
													   }
													   else if(hardSettings)
													   {
														   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.FORCE_VISIBLE);
														   AddToDict(positionLableDict, positionLabelText, layoutLabelRect, sortedContainerIndex, sqMinDist);
													   }
													   else if(labelPos.Visibility == LabelVisibility.DONT_DRAW)
														   lblRend.SetParameter("VISIBILITY_I", sortedContainerIndex, LabelVisibility.DEFAULT);
													       
													   label2dIndex.Add(bestFitRect, unchecked((ulong)(-1))); // add finally chosen layout rect
													   if(supportsRect)
													   {
														   label2dIndex.Add(rectObj, unchecked((ulong)(-1)));
													   }
												   }

												   // Put back the entries removed above with their real
												   // id, so objects and labels placed later still
												   // collide with them.
												   if(objSameMapScale) // dont drop objects just because they are too small - useful if scale is zoomed in
													   object2dIndex.Add(rectObj, currLabelObjIndex);
												   if(labelSameMapScale) // dont drop labels as well
													   label2dIndex.Add(rectObj, currLabelObjIndex);
											   }
										   }
									   }
									   catch
									   {
										   // tell caller that we are done
										   progress2EvnPar.Progress.IsLast = true;
										   // Mark this child as last before rethrowing, so
										   // progress listeners see the end even on cancel or
										   // error.
										   throw;
									   }
									   finally
									   {
										   progress2EvnPar.FireReset();
									   }
								   }		   
							   }
							}
						}
					}
				}
				finally 
				{
					mainEvProg.FireReset();
				}
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		private void AddObjectsToIndex(
				IProjection proj, 
				Transformation tf, 
				Point centralPoint, 
    			Generic2DIndex<ulong> index,
    			Progress p,
				IBackendRenderer activeRend,
				bool checkVisible
    			)
		{
			MapLayer layer = activeRend.MapLayer as MapLayer;
			Layer backLayer = layer.Layer as Layer;
			// The same key layout as the label ids, so exact matches with currLabelObjIndex find
			// these entries.
			ulong layerKey = ((ulong) layer.Key) << 32;
			Progress innerProgress = p.CreateChild("Progress_ArrangeLabelsPrepare", 0, backLayer.PhysicalObjectCount_Impl);
			innerProgress.SetFormatArgs(backLayer.Name);
			innerProgress.IsLast = false;
			EventProgressParam evnPar = ((IProgress) (_owner.Project.Backend)).CreateProgress(innerProgress); 
			evnPar.FireStart();
			try
			{
				for(int i = 0; i < backLayer.PhysicalObjectCount_Impl; i++)
				{
					evnPar.FireStep(i);
					if(evnPar.Cancelled)
						throw new TransactionCancelledException();
					// Deleted or grouped objects never block.
					if(!backLayer.IsDeletedOrGrouped_Impl(i))
					{
						// With checkVisible set, only objects that are currently visible are
						// indexed. Otherwise every object that is not deleted or grouped is
						// indexed.
						if(!checkVisible || layer.IsObjectVisible_Impl(i))
						{
							RECTANGLE boundingRect = new RECTANGLE(activeRend.GetLayoutRectangle(i, layer));

							boundingRect.Top -= 5;
							boundingRect.Bottom += 5;
							boundingRect.Left += 5;
							boundingRect.Right -= 5;
							ulong objectIndex = layerKey | ((ulong) i);
													   
							// Kommentar: ab hier ist bbox:PixelKoordinatenbezogen
							index.Add(boundingRect, objectIndex);
						}
					}
				}
			}
			catch
			{
				evnPar.Progress.IsLast = true;
				throw;
			}
			finally
			{
				evnPar.FireReset();
			}
		}

    	private void MarkObjectsForBlocking(
			int[] changedLayers, 
    		List<int> changedLayerIndices, 
			System.Collections.IList mapLayers, 
			IProjection proj, 
			Transformation tf, 
			Point centralPoint, 
			Generic2DIndex<ulong> object2dIndex, 
			float currentScale,
			Progress p
		)
		{
			// search for changed layers in the same layer group 
			foreach(int mapLayerIndex in changedLayerIndices) 
			{
				MapLayer mapLayer = (MapLayer) mapLayers[mapLayerIndex];
				
				// check if layer is visible
				if(mapLayer.Visible)
				{
					// check if label scale range contains the current scale
					VisibilityScaleBounds bounds = mapLayer.VisibilityScaleBounds;
					if(!((bounds.MinimumObjectScale > 0f && bounds.MinimumObjectScale>currentScale) ||
						(bounds.MaximumObjectScale > 0f && bounds.MaximumObjectScale <= currentScale) ||
						(bounds.MinimumLabelScale > 0f && bounds.MinimumLabelScale > currentScale) ||
						(bounds.MaximumLabelScale > 0f && bounds.MaximumLabelScale <= currentScale)))
					{
   						// does the layer have a label renderer
						if(mapLayer.LabelRenderer != null && Array.IndexOf(changedLayers, mapLayer.Key) >= 0)
						{
							IBackendRenderer activeRend = (IBackendRenderer) mapLayer.ActiveRenderer;
							IBackendRenderer lblRend = (IBackendRenderer) mapLayer.LabelRenderer;
							int[] usedColumns = (int[]) lblRend.GetParameter("COLUMNS");
				                
							if(usedColumns.Length > 0) // only if label columns are set
							{
								Layer layer = (Layer) mapLayer.Layer;
								ulong layerKey = ((ulong) mapLayer.Key) << 32;
								
								bool supportsRect = activeRend.SupportsRectangle;
								if(supportsRect)
								{
									// prepare progress
									Progress innerProgress = p.CreateChild("Progress_ArrangeLabelsPrepare", 0, layer.PhysicalObjectCount_Impl);
									innerProgress.SetFormatArgs(layer.Name);
									innerProgress.IsLast = false;
									EventProgressParam evnPar = ((IProgress) (_owner.Project.Backend)).CreateProgress(innerProgress); 
									evnPar.FireStart();
									try
									{
										for(int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
										{
											evnPar.FireStep(i);
											if(evnPar.Cancelled)
												throw new TransactionCancelledException();
											// Only visible, non-deleted, ungrouped objects of
											// changed layers with labels block labels.
											if(!layer.IsDeletedOrGrouped_Impl(i) && 
												mapLayer.IsObjectVisible_Impl(i))
											{
												RECTANGLE boundingRect = new RECTANGLE(activeRend.GetLayoutRectangle(i, mapLayer));
												
												boundingRect.Top -= 5;
												boundingRect.Bottom += 5;
												boundingRect.Left += 5;
												boundingRect.Right -= 5;
												
												ulong objectIndex = layerKey | ((ulong) i);
													   
												// Kommentar: ab hier ist bbox:PixelKoordinatenbezogen
												object2dIndex.Add(boundingRect, objectIndex);
											}
										}
									}
									catch
									{
										evnPar.Progress.IsLast = true;
										throw;
									}
									finally
									{
										evnPar.FireReset();
									}
								}
							}		   
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the labels textextent in the corresponding dictionary with its current string.
		/// To avoid, that labels with the same text overlap in a short distance.
		/// </summary>
		private static void AddToDict(Dictionary<string, List<Point>> labelPositions, 
			string labelText, RECTANGLE layoutLabelRect, int unsortedIndex, float sqMinDist)
		{
			Point rectCenter = RectCenter(layoutLabelRect);
			//positions are calculated with nonroundded core slot items (3.333 instead of 3.0), calculation 
			//has to be new, to avoid small jigs, especially for the same labels in concrete small areas

			if(labelPositions != null && labelText != null)
			{
				//first try to add to existing dictionary element
				if(!labelPositions.ContainsKey(labelText))
					labelPositions[labelText] = new List<Point>();

				//then add the current (non overlapping) posx/x to the list
				if(!labelPositions[labelText].Contains(rectCenter))
					labelPositions[labelText].Add(rectCenter); 
			}
		}
		
		private static Point RectCenter(RECTANGLE rect)
		{
			// Each coordinate is halved before adding, so large values cannot overflow the sum.
			// The +1 rounds up on one side. Left 3 and Right 8 give (3+1)/2 + 8/2 = 2 + 4 = 6.
			return new Point((rect.Left+1)/2 + rect.Right/2, rect.Top/2 + (rect.Bottom+1)/2);
		}

		#endregion

		
		public void FireRedraw(BoundingBox bbox)
		{
			if(_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Redraw runs in its own transaction under a read lock, because it only reads
			// projection and transformation.
			_owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock();
				IProjection	proj = Projection;
				Transformation tf	= Transformation;
				
				// Project the geographic box, then transform it to page coordinates before the
				// redraw is requested.
				RECTANGLE r = new RECTANGLE(tf.ApplyForward(proj.Project(bbox), true));
				_page.FireRedrawNeeded(r, true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}

		}

		public IMapLegendElement CreateIndividualLegend(int columnCount, int[] mapLayerKeys, string[] captions,
			FontDescription itemFont, string legendTitle, FontDescription titleFont, string legendSubtitle, FontDescription subtitleFont)
		{
			return null;
		}

		public override ushort GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
		{
			// The result is the highest version any used feature needs. Each check can only raise
			// it, never lower it.
			ushort minVersion = 0x100;
			if(branchIntoMapLayers)
			{
				// A stored XML draw cache raises the minimum version.
				if(Backend.DrawCache.HasXmlCache(this))
				{
					minVersion = Math.Max((ushort) 0xC00, minVersion);
				}
				minVersion = Math.Max(this._rootGroup.GetMinimumVersion(branchIntoLayers, forExport), minVersion);
			}
			// Automatic projection adjustment or a background scale factor other than 1 raises the
			// minimum version as well.
			if(_autoAdjustProjection || _backgroundScaleFactor != 1f)
			{
				minVersion = Math.Max((ushort) 0xC00, minVersion);
			}
			return minVersion;
		}
		
		public virtual event BeforeAndAfterFiringHandler MapLayersFiring { add {
			if(_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			// Handlers are kept per user object, keyed by project ID and owner key plus map key.
			// The entry is created on first subscribe.
			MapUserData uo = (MapUserData) MultiUserManager.GetUserObject(((Project) _owner.Project).ID, _owner.Key + "\\" + _key);
			if(uo == null)
			{
				uo = new MapUserData();
				MultiUserManager.SetUserObject(((Project) _owner.Project).ID, _owner.Key + "\\" + _key, uo);
			}
			if(uo.MapLayersFiring == null)
				uo.MapLayersFiring = value;
			else
				uo.MapLayersFiring += value;
		} remove {
			// Removing a handler after dispose does nothing and throws nothing, unlike add.
			if(_disposed) 
				return;
			MapUserData uo = (MapUserData) MultiUserManager.GetUserObject(((Project) _owner.Project).ID, _owner.Key + "\\" + _key);
			if(uo == null)
				return;
			if(uo.MapLayersFiring == null)
				return;
			uo.MapLayersFiring -= value;
		}}

		public override void ReallocMapLayers(Layer layer, Dictionary<string, long> updates)
		{
			foreach(MapLayer m in this.MapLayers)
			{
				if(m.Layer == layer)
				{
					// Only map layers showing this exact layer instance are reallocated.
					m.TestRealloc(updates);
				}
			}
		}

	}
}
