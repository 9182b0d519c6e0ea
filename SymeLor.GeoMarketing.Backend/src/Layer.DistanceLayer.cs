/*
 * Builds distance results between the objects of this layer and a location layer, and holds the
 * low-level helpers that this work uses. CreateDistanceLayer checks licences, then
 * CreateDistanceLayerLicensed validates the settings through DistanceLayerSanityChecks and opens
 * one transaction. It then streams each DistanceMatrixPair from RouteDistanceMatrix into a
 * temporary matrix file and, when a result layer is set, into that line layer. Finally it sets up
 * selection, renderers and labels, and can hide some lines with ReduceVisibleLines, which uses a
 * Delaunay triangulation of the line endpoints. ReallocBlock moves one of the layer's stored
 * blocks and persists its new offset, ReadGeoObject and WriteGeoObject share one header, part and
 * vertex layout, GetGroups pairs target objects with location objects by column value, and
 * CalculateDistances computes airline distances with progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SymeLor.GeoMarketing.Interfaces;
using System.Data.OleDb;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Collections;
using SymeLor.GeoMarketing.Projections;
using System.Globalization;
using System.Drawing;
using System.Reflection;
using System.Xml.XPath;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Text;
using System.Xml.Serialization;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		/// <summary>
		/// Finds which of the layer's tracked blocks starts at oldOffset by comparing it against
		/// each offset in _allocData in turn, so if two fields held the same offset the first match
		/// wins. It reallocates that block through the project and stores the new offset back into
		/// the matching field. The new offset is then persisted, either as an XML offset update or
		/// by rewriting the allocation record, and is returned to the caller.
		/// </summary>
		private unsafe long ReallocBlock(long oldOffset, long newSize)
		{
			long blockOffset = 0;
			string xmlOffsetXPath = null;
			if(oldOffset == _allocData.GeoDataOffset)
			{
				blockOffset = _allocData.GeoDataOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"geoData\"]";
			}
			else if(oldOffset == _allocData.GeoIndexOffset)
			{
				blockOffset = _allocData.GeoIndexOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"geoIndex\"]";
			}
			else if(oldOffset == _allocData.GeoPointerListOffset)
			{
				blockOffset = _allocData.GeoPointerListOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"geoPointers\"]";
			}
			else if(oldOffset == _allocData.MapAnchorsOffset)
			{
				blockOffset = _allocData.MapAnchorsOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"mapAnchors\"]";
			}
			else if(oldOffset == _allocData.ObjectKeyIndexOffset)
			{
				blockOffset = _allocData.ObjectKeyIndexOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"objectKeyIndex\"]";
			}
			else if(oldOffset == _allocData.ObjectKeyOffset)
			{
				blockOffset = _allocData.ObjectKeyOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"objectKeys\"]";
			}
			else if(oldOffset == _allocData.SegmentDataOffset)
			{
				blockOffset = _allocData.SegmentDataOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"segmentData\"]";
			}
			else if(oldOffset == _allocData.SortIndexOffset)
			{
				blockOffset = _allocData.SortIndexOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"sortIndex\"]";
			}
			else if(oldOffset == _allocData.SortOrderOffset)
			{
				blockOffset = _allocData.SortOrderOffset = _project.ReallocateBlock(oldOffset, newSize, true);
				xmlOffsetXPath = "/layer/dataBlock[@type=\"sortOrder\"]";
			}
			else
			{
				// An offset that matches none of the tracked blocks is still reallocated, but no
				// record of it is updated here, so the caller alone keeps the returned offset.
				return _project.ReallocateBlock(oldOffset, newSize, true);
			}
			#region Update changed block size and offset
			// The offset field has already been updated above, so the XML entry or the rewritten
			// struct both carry the new offset.
			if(StoredInXml)
			{
				// Only the XPath of the single block that moved is sent, so the other block
				// entries stay as they are.
				Dictionary<string, long> offsetXpaths = new Dictionary<string, long>();
				offsetXpaths[xmlOffsetXPath] = blockOffset;
				_project.UpdateXmlOffsets(_dataOffset, _key, offsetXpaths);
			}
			else
			{
				unsafe
				{
					// _allocData is pinned so that its address can be handed to WriteFrom. The
					// whole struct is written directly after the RGX_BlockHeader at _dataOffset,
					// and Save then flushes exactly that range.
					fixed(RGX_LayerAllocationData* pAlloc = &_allocData)
					{
						_project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader), pAlloc, sizeof(RGX_LayerAllocationData), _key);
						_project.Save(_dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LayerAllocationData), _key);
					}
				}
			}
			#endregion
			return blockOffset;
		}

		/// <summary>
		/// Reads one geo object in the layout that WriteGeoObject produces: an object header, then
		/// for each part a part header followed by ChildCount pairs of Int32 X and Y. Only the
		/// vertex positions and the centroid are kept, and the bounding boxes stored in the headers
		/// are read past.
		/// </summary>
		static UnboundGeoObject ReadGeoObject(BinaryReader geoDataReader)
		{
			RGX_GeoObjectHeader objHeader = RGX_GeoObjectHeader.ReadFrom(geoDataReader);
			Point[][] positions = new Point[objHeader.ChildCount][];
			for(int i = 0; i < objHeader.ChildCount; i++)
			{
				RGX_ObjectPartHeader partHeader = RGX_ObjectPartHeader.ReadFrom(geoDataReader);
				positions[i] = new Point[partHeader.ChildCount];
				for(int j = 0; j < partHeader.ChildCount; j++)
				{
					positions[i][j].X = geoDataReader.ReadInt32();
					positions[i][j].Y = geoDataReader.ReadInt32();
				}
			}
			return  new UnboundGeoObject(positions, objHeader.Centroid);
		}

		/// <summary>
		/// Serializes one geo object and computes its bounding boxes in one pass. Each part gets
		/// its own box, and these are merged into the object box, which is then merged into
		/// layerBBox. Every vertex is also projected through proj into layerPBox. The object header
		/// goes first, then each part header followed by its vertices as two Int32 values each. The
		/// object's own bounding box is returned.
		/// </summary>
		static unsafe BoundingBox WriteGeoObject(Point[][] coords, 
			Point centroid,
			int targetIndex, 
			BinaryWriter geoDataWriter, 
			ref BoundingBox layerBBox, 
			ref RectF layerPBox,
			IProjection proj,
			bool locked)
		{
			int numVertices = 0;
			BoundingBox geoBB = BoundingBox.CreateEmptyBoundingBox();
			BoundingBox[] partsBB = new BoundingBox[coords.Length];
			for(int i = 0; i < coords.Length; i++)
			{
				partsBB[i] = BoundingBox.CreateEmptyBoundingBox();
				for(int j = 0; j < coords[i].Length; j++)
				{
					partsBB[i].Extend(coords[i][j]);
					// AddL returns the enlarged rectangle rather than changing layerPBox in place,
					// so the result must be assigned back.
					layerPBox = layerPBox.AddL(proj.Project(coords[i][j]));
				}
				geoBB.Merge(partsBB[i]);
				numVertices += coords[i].Length;
			}
			layerBBox.Merge(geoBB);
			RGX_GeoObjectHeader objHeader = new RGX_GeoObjectHeader();
			objHeader.BoundingBox = new RGX_BoundingBox(geoBB);
			objHeader.Centroid = centroid;
			objHeader.ChildCount = coords.Length;
			objHeader.ObjectIndex = targetIndex;
			// Each vertex takes 8 bytes, one Int32 for X and one for Y. For example, two parts
			// with 3 and 4 vertices give sizeof(RGX_GeoObjectHeader) + 2 *
			// sizeof(RGX_ObjectPartHeader) + 7 * 8 bytes.
			objHeader.ObjectSize = sizeof(RGX_GeoObjectHeader) + objHeader.ChildCount * sizeof(RGX_ObjectPartHeader) + numVertices * 8;
			// The lock state is stored as 1 or 0 in the header.
			if(locked) objHeader.AggregationLocked = 1;
			else objHeader.AggregationLocked = 0;
			objHeader.WriteTo(geoDataWriter);
			for(int i = 0; i < coords.Length; i++)
			{
				RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
				partHeader.BoundingBox = new RGX_BoundingBox(partsBB[i]);
				partHeader.ChildCount = coords[i].Length;
				partHeader.ObjectSize = sizeof(RGX_ObjectPartHeader) + partHeader.ChildCount * 8;
				partHeader.WriteTo(geoDataWriter);
				for(int j = 0; j < coords[i].Length; j++)
				{
					geoDataWriter.Write(coords[i][j].X);
					geoDataWriter.Write(coords[i][j].Y);
				}
			}
			return geoBB;
		}

		/// <summary>
		/// Chooses which objects of each layer take part, then delegates to the overload that does
		/// the matching. With onlySelected set, each layer uses its own selection when it has one
		/// and falls back to all live objects otherwise, so the two layers decide independently.
		/// The selection count is taken by casting SelectedUnsortedIndices to int[], so that
		/// property must return an array.
		/// </summary>
		Dictionary<object, GroupDescription> GetGroups(Layer locationLayer, Column locationColumn, Column targetColumn, bool onlySelected)
		{
			IEnumerable<int> locationUnsortedIndices, targetUnsortedIndices;
			int locationCount, targetCount;
			if(onlySelected)
			{
				UserLayerView ulv = locationLayer.CurrentUserView as UserLayerView;
				if(ulv.IsAnySelected())
				{
					locationUnsortedIndices = ulv.SelectedUnsortedIndices;
					locationCount = ((int[])locationUnsortedIndices).Length;
				}
				else
				{
					locationUnsortedIndices = locationLayer.AllUnsortedIndices;
					locationCount = locationLayer.LogicalObjectCount_Impl;
				}
				ulv = CurrentUserView as UserLayerView;
				if(ulv.IsAnySelected())
				{
					targetUnsortedIndices = ulv.SelectedUnsortedIndices;
					targetCount = ((int[])targetUnsortedIndices).Length;
				}
				else
				{
					targetUnsortedIndices = AllUnsortedIndices;
					targetCount = LogicalObjectCount_Impl;
				}
			}
			else
			{
				locationUnsortedIndices = locationLayer.AllUnsortedIndices;
				locationCount = locationLayer.LogicalObjectCount_Impl;
				targetUnsortedIndices = AllUnsortedIndices;
				targetCount = LogicalObjectCount_Impl;
			}
			return GetGroups(locationLayer, locationColumn, targetColumn, 
				locationUnsortedIndices, targetUnsortedIndices,
				locationCount, targetCount);
		}

		/// <summary>
		/// Lazily yields every physical index from 0 to PhysicalObjectCount_Impl - 1 whose object
		/// is neither deleted nor grouped. It is re-evaluated each time it is enumerated.
		/// </summary>
		IEnumerable<int> AllUnsortedIndices
		{
			get
			{
				for(int i = 0;i < PhysicalObjectCount_Impl;i++)
				{
					if(!IsDeletedOrGrouped_Impl(i))
					{
						yield return i;
					}
				}
			}
		}

		/// <summary>
		/// Matches objects in two passes. The first pass buckets target objects by their
		/// targetColumn value, keeping each object's unsorted index and its ordinal in the input
		/// sequence. The second pass converts each location value to the target column's type and
		/// looks up its bucket. For example, target values A, A, B give bucket A holding the first
		/// two objects at inputs 0 and 1, and bucket B holding the third at input 2.
		/// </summary>
		Dictionary<object, GroupDescription> GetGroups(Layer locationLayer, Column locationColumn, Column targetColumn, 
			IEnumerable<int> locationUnsortedIndices, 
			IEnumerable<int> targetUnsortedIndices,
			int locationCount, int targetCount)
		{
			Dictionary<object, GroupDescription> groups = new Dictionary<object, GroupDescription>();
			Dictionary<object, PairOf<List<int>>> groupableObjectsInTarget = 
				new Dictionary<object, PairOf<List<int>>>();
			// The progress range covers both passes: the target pass steps through 0 to
			// targetCount - 1, and the location pass continues from targetCount.
			Progress progress = new Progress("Progress_GroupValues", 0, locationCount + targetCount, 0, false);
			EventProgressParam ep = _project.Backend.CreateProgress(progress);
			ep.FireStart();
			try
			{
				#region Collect selected or all objects of target layer
				int inputIndex = -1;
				foreach(int i in targetUnsortedIndices)
				{
					inputIndex++;
					ep.FireStep(inputIndex);
					#region Omit current object if it has no valid link to the location layer
					// Null and empty-string target values cannot link to any location object, so
					// they are left out of every bucket.
					if(targetColumn.IsNullable_Impl && targetColumn.IsNull_Impl(i)) continue;
					object val = targetColumn[i];
					if("".Equals(val)) continue;
					#endregion
					PairOf<List<int>> inds;
					if(groupableObjectsInTarget.ContainsKey(val))
					{
						inds = groupableObjectsInTarget[val];
					}
					else
					{
						inds = new PairOf<List<int>>();
						inds[0] = new List<int>();
						inds[1] = new List<int>();
						groupableObjectsInTarget[val] = inds;
					}
					inds[0].Add(i);
					inds[1].Add(inputIndex);
				}
				#endregion
				#region Collect corresponding objects in location layer for groupable target objects
				inputIndex = -1;
				foreach(int i in locationUnsortedIndices)
				{
					inputIndex++;
					ep.FireStep(inputIndex + targetCount);
					#region Omit current object if it has no valid link to the target layer
					if(locationColumn.IsNullable_Impl && locationColumn.IsNull_Impl(i)) continue;
					object val = null;
					try
					{
						// The location value is converted to the target column's type so that it
						// compares equal to the keys of the dictionary built from targetColumn
						// values.
						val = targetColumn.ConvertToColumnType_TypeSafe(locationColumn[i]);
						if(Convert.IsDBNull(val)) continue;
					}
					catch(FormatException)
					{
						#region still required for pre v14.0 projects
						continue;
						#endregion
					}
					#endregion
					// A bucket is removed as soon as it is claimed, so only the first location
					// object with a given value gets the group. A later location object with value
					// A finds no bucket and is skipped.
					if(groupableObjectsInTarget.ContainsKey(val))
					{
						GroupDescription gd = new GroupDescription();
						gd.LocationIndex = i;
						gd.LocationInputIndex = inputIndex;
						gd.Value = val;
						gd.TargetIndices = groupableObjectsInTarget[val][0].ToArray();
						gd.TargetInputIndices = groupableObjectsInTarget[val][1].ToArray();
						groups[gd.Value] = gd;
						groupableObjectsInTarget.Remove(val);
						// Once every bucket has been claimed, the remaining location objects
						// cannot match anything, so the loop ends early.
						if(groupableObjectsInTarget.Count == 0) break;
					}
				}
				#endregion
			}
			catch
			{
			}
			finally
			{
				ep.FireReset();
			}
			return groups;
		}

		/// <summary>
		/// Fills result with the airline distance from geoFrom to each point in geoTo. Every entry
		/// starts at positive infinity. When showProgress is set, progress runs either standalone
		/// or as a child of outerProgress, with nameFrom as its format argument, and cancellation
		/// is checked before each point.
		/// </summary>
		void CalculateDistances(Point geoFrom, Point[] geoTo, bool showProgress, Progress outerProgress, string nameFrom, out float[] result)
		{
			result = new float[geoTo.Length];
			for(int i = 0; i < geoTo.Length; i++)
			{
				result[i] = float.PositiveInfinity;
			}
			EventProgressParam ep = null;
			try
			{
				if(showProgress)
				{
					Progress progress = null;
					if(outerProgress == null)
					{
						progress = new Progress("Progress_DirectRoute", 0, geoTo.Length, 0, true);
					}
					else
					{
						progress = outerProgress.CreateChild("Progress_DirectRoute", 0, geoTo.Length);
					}
					progress.SetFormatArgs(new object[] { nameFrom });
					ep = _project.Backend.CreateProgress(progress);
					ep.FireStart();
				}
				for(int i = 0; i < geoTo.Length; i++)
				{
					if(showProgress)
					{
						ep.FireStep(i);
						if(ep.Cancelled) throw new TransactionCancelledException();
					}
					result[i] = GeometryTools.GeoDistance(geoFrom, geoTo[i]);
				}
			}
			catch
			{
				// Any failure here, including a user cancel or an error inside GeoDistance,
				// surfaces to the caller as a TransactionCancelledException.
				throw new TransactionCancelledException();
			}
			finally
			{
				// The progress object exists only when showProgress was set, so it is reset only
				// in that case.
				if(ep != null) ep.FireReset();
			}
		}

		/// <summary>
		/// Public entry point. It rejects a disposed layer, requires the DistanceMatrix feature,
		/// and additionally requires DistanceMatrixOnStreets when routed lines are to be drawn.
		/// </summary>
		public unsafe void CreateDistanceLayer(DistanceMatrixSettings settings, out DistanceMatrixData data)
		{
			#region Sanity checks for arguments and licenses
			if(this._disposed)
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			if(!FeatureManager.SupportsFeature("DistanceMatrix"))
					throw new NotSupportedException("Err_UnsupportedFeature");
			if(!FeatureManager.SupportsFeature("DistanceMatrixOnStreets") && settings.DrawRoutedLines)
					throw new NotSupportedException("Err_UnsupportedFeature");
			#endregion
			CreateDistanceLayerLicensed(settings, out data);
		}

		/// <summary>
		/// CreateDistanceLayer behind its licence checks.
		/// </summary>
		unsafe void CreateDistanceLayerLicensed(DistanceMatrixSettings settings, out DistanceMatrixData data)
		{
			// The location layer may be null, and the checks below allow for that.
			Layer locationLayer = DistanceLayerSanityChecks(settings);
			#region Prepare Framework objects for calculation task
			// Cache prefetching is turned off for the duration of the calculation and turned back
			// on at the end.
			bool wasPrefetching = Backend.CacheManager.PrefetchEnabled;
			if(wasPrefetching) Backend.CacheManager.PrefetchEnabled = false;
			// The start objects are routed from their centroids, so the area and line layers the
			// wizard offers as start layers are taken as well as point layers.
			if(this._layerType != LayerType.Point && this._layerType != LayerType.TextPoint &&
			   this._layerType != LayerType.UnloadedPoint && this._layerType != LayerType.Polygon && this._layerType != LayerType.Line)
				throw new NotSupportedException("Chosen Layer is not point layer.");
			// Whatever type the start layer has, a location layer, when one is given, must be one
			// of the point layer types.
			if(locationLayer != null && locationLayer.Type != LayerType.Point  && 
			   locationLayer.Type != LayerType.TextPoint  && locationLayer.Type != LayerType.UnloadedPoint)
				throw new NotSupportedException("Chosen location layer is not a point layer.");

			Transaction tMaster = null;
			Layer resultLayer = null;
			// When a result layer exists, the work runs in that layer's named transaction, and
			// rollback is disabled when the layer is new. In every other case a transaction is
			// started on this layer instead.
			if(settings.ResultLayerKey != null)
			{
				resultLayer = _project.GetLayer(settings.ResultLayerKey) as Layer;
				if(resultLayer != null)
				{
					tMaster = resultLayer.StartAndGetTransaction("TA_Calculate_DistanceTable");
					if(settings.IsNewLayer) tMaster.DisableRollback();
				}
				else tMaster = this.StartAndGetTransaction(null);
			}
			else tMaster = this.StartAndGetTransaction(null);
			#endregion
			#region Main task of distance result generation
			try
			{
				List<long> dataFilePositions = new List<long>();
				long currentFilePosition = 0;
				List<string> objectNames = new List<string>();
				// Matrix rows are written to a temporary file, and the path of that file is passed
				// on to InitDistanceMatrix.
				string tempMatrixPath = Path.GetTempFileName();
				data = null;

				long firstResultFileId = -1;
				List<int> newSelectedResultObjectIndices = new List<int>();

				DistanceMatrixSources sources = InitDistanceSources(settings);
				Column locationNameColumnTemp = null, 
					baseNameColumnTemp = null, 
					resultIdColumnTemp = null,
					optimizedDistanceColumnTemp = null,
					dependentDistanceColumnTemp = null;
				// The key counter starts at -1 and is advanced by reference inside
				// WriteToDistanceMatrix across all pairs.
				int resultGeoObjectKey_Unsorted = 0;
				using(FileStream fs = new FileStream(tempMatrixPath, FileMode.Create))
				{
					using(BinaryWriter bw = new BinaryWriter(fs))
					{
						#region  Prepare
						// Init index storage variables
						resultGeoObjectKey_Unsorted = -1;
						InitDistanceResultColumns(settings, sources, resultLayer, out firstResultFileId,
						                          out locationNameColumnTemp,
						                          out baseNameColumnTemp,
						                          out resultIdColumnTemp,
						                          out optimizedDistanceColumnTemp,
						                          out dependentDistanceColumnTemp);
						bool first = true;
						#endregion
						#region Loop matrix calculations (heavy lifting)
						// Loop over location layer objects and calculate Distance Matrix
						// and corresponding award column values, write both resources
						// to hard disk media
						foreach(DistanceMatrixPair nextLine in RouteDistanceMatrix(settings, sources))
						{
							#region Init resources before first run
							// Set-up that depends on a pair existing is done only once, before the
							// first pair is written.
							if(first)
							{
								data = InitDistanceMatrix(sources, tempMatrixPath);
								if(resultLayer != null)
								{
									// The space hint assumes one part per new object, matching the
									// layout WriteGeoObject writes. For example, 100 new results
									// in a layer of 20 objects give 120 objects, so the hint is
									// the larger of a block header or the current geodata size,
									// plus 120 times the object and part header sizes, plus 8
									// bytes per vertex.
									int newObjectCount = sources.ResultCount + resultLayer.PhysicalObjectCount_Impl;
									long sizeHint = Math.Max(sizeof(RGX_BlockHeader), resultLayer.GeodataBlockSize);
									sizeHint += (long)newObjectCount * 
										(sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader)) + 
										8 * sources.VertexCount;
									resultLayer.AllocationHint(newObjectCount, -1, sizeHint, -1);
								}
								first = false;
							}
							#endregion
							#region Write store data (heavy lifting)
							WriteToDistanceMatrix(nextLine, settings, sources, data, bw, dataFilePositions, ref currentFilePosition, objectNames, ref resultGeoObjectKey_Unsorted);
							#endregion
							#region Write Distance Layer
							if(resultLayer != null)
							{
								int i = WriteToDistanceLayer(nextLine, resultLayer, locationNameColumnTemp, 
								                             dependentDistanceColumnTemp, 
								                             optimizedDistanceColumnTemp, 
								                             baseNameColumnTemp,
								                             resultIdColumnTemp,
								                             ref firstResultFileId,
								                             tMaster);
								// Only non-negative indices returned by WriteToDistanceLayer are
								// kept, and these become the selection used later.
								if(i >= 0) newSelectedResultObjectIndices.Add(i);
							}
							#endregion
						}
						#region Consider degenerated case of no coordinate combinations of any pair
						// Degenerated cases are: 
						// 	. no points in the LocationLayer or
						// 	. empty speed profile 
						//	  with no routed pairs or
						// 	. no points in the DestinationLayer
						// but the user may still want a matrix table file
						if(first)
						{
							// Init only the resources required for the matrix support file
							data = InitDistanceMatrix(sources, tempMatrixPath);
						}
						#endregion
						#endregion
					}
				}
				#region Write and sort indices of matrix support file
				data.FilePositions = dataFilePositions.ToArray();
				#endregion
				#region Sort object names on fly
				string[] sortedOutNames = objectNames.ToArray();
				// Array.Sort with a keys array and an items array sorts the names and moves each
				// file position along with its name, so the position at index k belongs to the
				// k-th name in sorted order. This requires objectNames and dataFilePositions to
				// have the same length.
				Array.Sort(sortedOutNames, data.FilePositions);
				#endregion
				#region Switch to distance manager selection and visibility and column column display properties
				UserLayerView ulv;
				if(resultLayer != null)
				{
					// The newly written objects are selected so that ReduceVisibleLines can read
					// them through the view and the highlight styles apply to them. The selection
					// is cleared again at the end.
					ulv = resultLayer.CurrentUserView as UserLayerView;
					// report view
					ulv.DeselectAll();
					foreach(int i in newSelectedResultObjectIndices) ulv.SetSelected_Unsorted(i, true);
					// GIS view
					if(resultLayer.DefaultRenderer == null)
					{
						// A default pen is set only when the renderer is created here. The
						// highlight pen below is set on every run.
						resultLayer.DefaultRenderer = this.Project.CreateLayerRenderer((ushort)Renderers.BuiltinLayerRendererType.IndividualRenderer, resultLayer);
						PenDescription pd = PenDescription.CreateDefault();
						resultLayer.DefaultRenderer.SetParameter("PEN_I", new object[2] { -3, pd } );
					}
					PenDescription hilightPen = PenDescription.CreateDefault();
					hilightPen.Parts[0].Foreground = Color.FromArgb(78, 96, 166);
					hilightPen.Fixation = SizeFixationType.Layout;
					// 0.7 mm is converted to layout units, and the width stays fixed in layout
					// space.
					hilightPen.Size = (float)UnitConverter.MmToLayoutUnits(0.7d);
					resultLayer.DefaultRenderer.SetParameter("PEN_I", new object[2] { -2, hilightPen } );
					// GIS label
					if(resultLayer.DefaultLabelRenderer == null)
					{
						resultLayer.DefaultLabelRenderer = this.Project.CreateLayerRenderer((ushort)Renderers.BuiltinLayerRendererType.LabelRenderer, resultLayer);
						FontDescription fullScaleFontLabel = FontDescription.CreateDefault();
						resultLayer.DefaultLabelRenderer.SetParameter("FONT_I", new object[] { -3, fullScaleFontLabel });
						// New label renderers start with the ID column, but the COLUMNS parameter
						// is replaced further down by the distance columns.
						resultLayer.DefaultLabelRenderer.SetParameter("COLUMNS", new object[] { new int[] { resultLayer.IDColumn.ColumnID } });
					}
					resultLayer.DefaultLabelRenderer.SetParameter("VISIBILITY_I", new object[2] { -2, LabelVisibility.WhenSelected } );
					FontDescription minimumScaleFontLabel = FontDescription.CreateDefault();
					minimumScaleFontLabel.Foreground = Color.FromArgb(78, 96, 166);
					resultLayer.DefaultLabelRenderer.SetParameter("FONT_I", new object[2] { -2, minimumScaleFontLabel });
					// Do not generate labels on the fly. If we omit the following paramenter access,
					// the label excluder will generate labels on the fly.
					resultLayer.DefaultLabelRenderer.SetParameter("ONLINE_I", new object[1] { -2 });
					resultLayer.DefaultLabelRenderer.SetParameter("MINIMUM_DISTANCE", new object[1] { 30000 });
					// Take over the main default projection if defined
					resultLayer.DefaultProjection = DefaultProjection;
					List<int> subjectColumnIDs = new List<int>();
					if(optimizedDistanceColumnTemp != null)
					{
						// Optimized distances get a " min" suffix, and dependent distances get one
						// of the configured length unit strings.
						optimizedDistanceColumnTemp.Suffix = " min";
						subjectColumnIDs.Add(optimizedDistanceColumnTemp.ColumnID);
					}
					if(dependentDistanceColumnTemp != null)
					{
						dependentDistanceColumnTemp.Suffix = " " + settings.ExportLengthUnitStrings[3];
						subjectColumnIDs.Add(dependentDistanceColumnTemp.ColumnID);
					}
					// The distance columns replace the label columns set earlier. If neither
					// column exists, an empty list is passed.
					resultLayer.DefaultLabelRenderer.SetParameter("COLUMNS", new object[] { subjectColumnIDs.ToArray() });
					// Perform triangulation if user wants it for better view
					// Only triangulate, if at least 3 objects were tailored in result layer
					if(settings.UseTriangulation && ulv.SelectionCount > 2)
					{
						ReduceVisibleLines(resultLayer, ulv);
					}
					ulv.DeselectAll();
				}
				#endregion
			}
			catch
			{
				// Any failure rolls the transaction back, and the exception is rethrown to the
				// caller.
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
			if(wasPrefetching) Backend.CacheManager.PrefetchEnabled = true;
			#endregion	Main task of distance result generation
		}

		/// <summary>
		/// Validates the settings for the chosen routing and export options, and returns the
		/// location layer, which may be null. It adds missing .pdf and .csv extensions to the paths
		/// in place. A configured result layer must be a line layer with a Double distance
		/// column and Text start and end name columns.
		/// </summary>
		Layer DistanceLayerSanityChecks(DistanceMatrixSettings settings)
		{
			// Routing parameters are checked only for routed distances. Airline distance needs
			// none of them.
			if(!settings.UseAirLineDistance)
			{
				if(settings.RoutingIndices == null || settings.RoutingIndices.Length == 0)
				{
					throw new ArgumentNullException("Err_NoBackgroundProjectChosen");
				}
				// NaN is tested separately because the comparison NaN <= 0 evaluates to false.
				if(settings.RoutingLimit <= 0f || float.IsNaN(settings.RoutingLimit))
				{
					throw new ArgumentOutOfRangeException("Err_NoRoutingLimit");
				}
				if(settings.SpeedProfile == null)
				{
					throw new ArgumentNullException("Err_NoSpeedProfile");
				}
				if(settings.MaxSnapDistance < 0f || settings.MaxStreetSnapDistance < 0f)
				{
					throw new ArgumentOutOfRangeException("Err_MaxSnapDistanceNotValid");
				}
			}
			if(settings.ExportExcel && string.IsNullOrEmpty(settings.ExcelPath))
			{
				throw new ArgumentException("Err_NoExcelPath");
			}
			if(settings.ExportPdf)
			{
				if(string.IsNullOrEmpty(settings.PdfPath) || string.IsNullOrEmpty(settings.PdfReportName))
				{
					throw new ArgumentException("Err_NoPdfPath");
				}
				// The extension test ignores case, so "report.PDF" is kept as it is, while
				// "report" becomes "report.pdf".
				if(!settings.PdfPath.ToLower(CultureInfo.InvariantCulture).EndsWith(".pdf"))
				{
					settings.PdfPath += ".pdf";
				}
				if(settings.PdfColumnNumberPerTable < 2 || settings.PdfColumnNumberPerTable > 30) 
					settings.PdfColumnNumberPerTable = BLOCKCODE_HIDDENOBJECTS;
			}
			if(settings.ExportCSVList || settings.ExportCSVMatrix)
			{
				if(string.IsNullOrEmpty(settings.CSVPath))
				{
					throw new ArgumentException("Err_NoCSVPath");
				}
				// The CSV path gets the same treatment, so "list" becomes "list.csv".
				if(!settings.CSVPath.ToLower(CultureInfo.InvariantCulture).EndsWith(".csv"))
				{
					settings.CSVPath += ".csv";
				}
			}
			// Every export needs an optimized table name, and routed exports also need a dependent
			// table name.
			if(settings.ExportPdf || settings.ExportExcel || settings.ExportCSVMatrix || settings.ExportCSVList)
			{
				if(string.IsNullOrEmpty(settings.OptimizedTableName))
				{
					throw new ArgumentException("Err_NoDistanceTableName");
				}
				if(!settings.UseAirLineDistance && string.IsNullOrEmpty(settings.DependentTableName))
				{
					throw new ArgumentException("Err_NoDistanceTableName");
				}
			}
			Layer locationLayer = null;
			if(!string.IsNullOrEmpty(settings.LocationLayerKey))
			{
				try
				{
					// A failed layer lookup leaves the value null. A result layer key that finds
					// no layer is reported by the checks further down.
					locationLayer = _project.Layers[settings.LocationLayerKey] as Layer;
				}
				catch
				{
				}
			}
			Layer resultLayer = null;
			if(!string.IsNullOrEmpty(settings.ResultLayerKey) && settings.ResultLayerKey != "")
			{
				try
				{
					resultLayer = _project.Layers[settings.ResultLayerKey] as Layer;
				}
				catch
				{
				}
			}
			IColumn optimizedDistanceColumn = null;
			// Columns are looked up only when a result layer was found and a non-negative column
			// id is configured.
			if(resultLayer != null && settings.OptimizedDistanceColumnId > -1)
			{
				try
				{
					optimizedDistanceColumn = resultLayer.GetColumnByID(settings.OptimizedDistanceColumnId);
				}
				catch
				{
				}
			}
			IColumn dependentDistanceColumn;
			if(!settings.UseAirLineDistance)
			{
				dependentDistanceColumn = null;
				// For routed distances, a dependent column id that is given must name an existing
				// Double column. Unlike the other columns, this is enforced as soon as the id is
				// set.
				if(resultLayer != null && settings.DependentDistanceColumnId > -1)
				{
					try
					{
						dependentDistanceColumn = resultLayer.GetColumnByID(settings.DependentDistanceColumnId);
					}
					catch
					{
					}
					if(dependentDistanceColumn == null || dependentDistanceColumn.Type != ColumnType.Double)
					{
						throw new ArgumentException("Err_WrongDependentDistanceColumNType");
					}
				}
			}
			IColumn locationNameColumn = null;
			if(resultLayer != null && settings.LocationNameColumnId > -1)
			{
				try
				{
					locationNameColumn = resultLayer.GetColumnByID(settings.LocationNameColumnId);
				}
				catch
				{
				}
			}
			IColumn baseNameColumn = null;
			if(resultLayer != null && settings.BaseNameColumnId > -1)
			{
				try
				{
					baseNameColumn = resultLayer.GetColumnByID(settings.BaseNameColumnId);
				}
				catch
				{
				}
			}
			// The result-layer requirements apply only when a result layer key is configured, and
			// they are checked in order, so the first missing or mistyped item decides the
			// exception thrown.
			if(!string.IsNullOrEmpty(settings.ResultLayerKey))
			{
				if(resultLayer == null)
				{
					throw new NullReferenceException("Err_NoDistanceLayer");
				}
				if(resultLayer.Type != LayerType.Line)
				{
					throw new ArgumentOutOfRangeException("Err_WrongDistanceLayerType");
				}
				if(optimizedDistanceColumn == null)
				{
					throw new NullReferenceException("Err_NoDistanceColumn");
				}
				if(optimizedDistanceColumn.Type != ColumnType.Double)
				{
					throw new ArgumentException("Err_WrongDistanceColumnType");
				}
				if(locationNameColumn == null)
				{
					throw new NullReferenceException("Err_NoStartNameColumn");
				}
				if(locationNameColumn.Type != ColumnType.Text)
				{
					throw new ArgumentException("Err_WrongStartNameColumnType");
				}
				if(baseNameColumn == null)
				{
					throw new NullReferenceException("Err_NoEndNameColumn");
				}
				if(baseNameColumn.Type != ColumnType.Text)
				{
					throw new ArgumentException("Err_WrongEndNameColumnType");
				}
			}
			return locationLayer;
		}

		/// <summary>
		/// Hides selected result lines that cut across a Delaunay triangulation of all line
		/// endpoints, in three passes, so progress counts three steps per selected line. Only the
		/// first part of each line is read, and its first and last points are taken as the line's
		/// endpoints.
		/// </summary>
		private void ReduceVisibleLines(Layer resultLayer, UserLayerView ulv)
		{
			Progress progress = new Progress("Progress_Import", 0, 3*ulv.SelectionCount, 0, true);
			progress.SetFormatArgs(new object[] { resultLayer.Name });
			EventProgressParam ep = _project.Backend.CreateProgress(progress);
			ep.FireStart();
			int currStep = 0;
			try
			{
				// The dictionary serves as a set, so an endpoint shared by several lines is
				// triangulated only once.
				Dictionary<Point, bool> allVertices = new Dictionary<Point, bool>();
				Point[] geoObjCoords = new Point[0];
				#region stage 1: retrieve triangulation input
				foreach(int i in ulv.SelectedUnsortedIndices)
				{
					ep.FireStep(currStep++);
					if(ep.Cancelled) throw new TransactionCancelledException();
					geoObjCoords = resultLayer.GetGeoObject_Unsorted_Impl(i).GetCoords()[0];
					allVertices[geoObjCoords[0]] = true;
					allVertices[geoObjCoords[geoObjCoords.Length - 1]] = true;
				}
				#endregion
				// The keys are copied into an array because triangles refer to their corners by
				// index into this array.
				Point[] unscannedVertices = new Point[allVertices.Count];
				int j = 0;
				foreach(Point p in allVertices.Keys)
				{
					unscannedVertices[j] = p;
					j ++;
				}
				DelaunayTriangulation triangulator = new DelaunayTriangulation();
				Triangle[] triangulation = triangulator.Triangulate(unscannedVertices);
				// Build connectivity index on result set
				Dictionary<Point, List<Point>> connectivityMatrix = new Dictionary<Point, List<Point>>();
				Dictionary<Point, bool> verticesInUse = new Dictionary<Point, bool>();
				Point[] verticesOfTriangle = new Point[3];
				#region stage 2: build connectivity index
				// Each triangle edge is recorded in both directions, so the lookup works from
				// either endpoint. An edge shared by two triangles appears twice in the lists,
				// which does not change what Contains reports.
				for(j = 0; j < triangulation.Length; j++)
				{
					int[] currentPoints = triangulation[j].GetPoints();
					verticesOfTriangle = new Point[3];
					verticesOfTriangle[0] = unscannedVertices[currentPoints[0]];
					verticesOfTriangle[1] = unscannedVertices[currentPoints[1]];
					verticesOfTriangle[2] = unscannedVertices[currentPoints[2]];
					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[0])) connectivityMatrix.Add(verticesOfTriangle[0], new List<Point>());
					connectivityMatrix[verticesOfTriangle[0]].Add(verticesOfTriangle[1]);

					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[1])) connectivityMatrix.Add(verticesOfTriangle[1], new List<Point>());
					connectivityMatrix[verticesOfTriangle[1]].Add(verticesOfTriangle[0]);

					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[1])) connectivityMatrix.Add(verticesOfTriangle[1], new List<Point>());
					connectivityMatrix[verticesOfTriangle[1]].Add(verticesOfTriangle[2]);

					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[2])) connectivityMatrix.Add(verticesOfTriangle[2], new List<Point>());
					connectivityMatrix[verticesOfTriangle[2]].Add(verticesOfTriangle[1]);

					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[0])) connectivityMatrix.Add(verticesOfTriangle[0], new List<Point>());
					connectivityMatrix[verticesOfTriangle[0]].Add(verticesOfTriangle[2]);

					if(!connectivityMatrix.ContainsKey(verticesOfTriangle[2])) connectivityMatrix.Add(verticesOfTriangle[2], new List<Point>());
					connectivityMatrix[verticesOfTriangle[2]].Add(verticesOfTriangle[0]);
				}

				// Both endpoints of each line that lies on a triangulation edge are marked as in
				// use.
				foreach(int i in ulv.SelectedUnsortedIndices)
				{
					ep.FireStep(currStep++);
					if(ep.Cancelled) throw new TransactionCancelledException();
					geoObjCoords = resultLayer.GetGeoObject_Unsorted_Impl(i).GetCoords()[0];
					// Decide on both vertices of a polyline, whether this polyline
					// triangulation border element in both vertices
					if(connectivityMatrix.ContainsKey(geoObjCoords[0]) && 
						connectivityMatrix[geoObjCoords[0]].Contains(geoObjCoords[geoObjCoords.Length - 1]))
					{
						if(!verticesInUse.ContainsKey(geoObjCoords[0])) verticesInUse.Add(geoObjCoords[0], true);
						if(!verticesInUse.ContainsKey(geoObjCoords[geoObjCoords.Length - 1])) verticesInUse.Add(geoObjCoords[geoObjCoords.Length - 1], true);
					}
				}
				#endregion
				#region stage 3 reduce lines of result layer in case more than one start node emanates for each end node
				// A line that does not lie on a triangulation edge is hidden only when both its
				// endpoints are already touched by kept lines. For example, with triangulation
				// edges AB, BC, CD and DA but no edge BD, a line from B to D is hidden, while a
				// line to an endpoint that no edge line touches stays visible.
				foreach(int i in ulv.SelectedUnsortedIndices)
				{
					ep.FireStep(currStep++);
					if(ep.Cancelled) throw new TransactionCancelledException();
					geoObjCoords = resultLayer.GetGeoObject_Unsorted_Impl(i).GetCoords()[0];
					if(!connectivityMatrix.ContainsKey(geoObjCoords[0]) || 
					  !connectivityMatrix[geoObjCoords[0]].Contains(geoObjCoords[geoObjCoords.Length - 1]))
					{
						if(verticesInUse.ContainsKey(geoObjCoords[0]) && verticesInUse.ContainsKey(geoObjCoords[geoObjCoords.Length - 1]))
						{
							// Vertices are not a border element and are in use by the triangulation. Hence they have to be hidden.
							resultLayer.SetObjectDefaultHidden_Impl(i);
						}
					}
				}
				#endregion
			}
			catch
			{
				throw;
			}
			finally
			{
				// The progress is reset on every exit, including a cancel.
				if(ep != null) ep.FireReset();
			}
		}
	}
}
