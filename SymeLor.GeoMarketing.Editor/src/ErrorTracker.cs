/*
 * Finds geometry and topology errors in one work layer, compares it against a set of reference
 * layers, and keeps the errors in an ordered list that listeners follow through the Added, Removed
 * and Changed events. InitErrorList runs a full scan inside a read transaction. It loads
 * reference-layer segments into a spatial index, runs per-part checks on each work-layer object,
 * and inserts each part's segments into the same index, so later objects are compared against
 * earlier ones. It then walks the left-over polygon edges for gaps and overlaps, and checks gaps
 * and hierarchy against polygon reference layers. Layer change events reach WorkLayerIndexChanged
 * and CheckBoundingBox, which mark or drop the affected errors, recheck the changed objects and
 * area, and sweep out marked errors that were not confirmed again. CorrectAll drives the same
 * handlers after each automatic correction, and AddIfNew is the single place where errors enter
 * the list and ids are handed out.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using Backend = SymeLor.GeoMarketing.Backend;
using Shared = SymeLor.GeoMarketing.Shared;
using Drawing = System.Drawing;

namespace SymeLor.GeoMarketing.Editor
{
	/// <summary>
	/// Holds the error list of one work layer and the reference layers it is compared with. Its
	/// constructor registers an event listener on the work layer at once, and each reference layer
	/// gets its own listener when ReferenceLayers is set. Dispose, or the finalizer, detaches them
	/// all again. Error positions used by the events are positions in the internal list, while
	/// object indices inside errors are unsorted physical indices of the layers.
	/// </summary>
	public class ErrorTracker: IErrorTracker
	{
		/// <summary>
		/// Source of the preferences (tested error types, distance and angle limits, maximum error
		/// count, on-the-fly updating) and of the editor map. The preferences are read again on
		/// every pass, so a changed value takes effect at the next check.
		/// </summary>
		private EditorSession _session;

        /// <summary>
        /// The work layer whose objects are tested; all checks that add errors for "this layer" use
        /// its integer key from GetIntKey.
        /// </summary>
        private Backend.Layer _layer;

        /// <summary>
        /// Set by Dispose so that a second call, or the finalizer after an explicit Dispose, does
        /// not detach the listeners twice.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Null means every live object of the work layer is tested. Otherwise it holds the
        /// selected unsorted indices, and every lookup uses Array.BinarySearch, which only gives
        /// correct answers when the array is in ascending order.
        /// </summary>
        private int[] _testedObjects;
        /// <summary>
        /// Positions in this list are what Added and Removed report, so any insertion or removal
        /// shifts the positions of the later errors.
        /// </summary>
        private List<IEditorError> _errorList;
        /// <summary>
        /// Id given to the next error that is created; it is stepped up only when AddIfNew really
        /// stores an error, and InitErrorList resets it to 0.
        /// </summary>
        private int _nextId;

        // Forces the change handlers to recheck the changed objects while autocorrecting
        private bool _autoCorrectMode;

        /// <summary>
        /// Area that change handlers are limited to: CheckBoundingBox intersects every changed box
        /// with it. It covers the whole earth until InitErrorList narrows it to the selected
        /// objects.
        /// </summary>
        private BoundingBox _testedBBox = BoundingBox.CreateWholeEarth();

        /// <summary>
        /// Field initializers, including the empty reference-layer dictionary and the whole-earth
        /// tested box, run before this body. The listener routes the work layer's box changes to
        /// WorkLayerBBoxChanged and its changed object indices to WorkLayerIndexChanged.
        /// </summary>
        public ErrorTracker (EditorSession session, Backend.Layer layer)
		{
			_session = session;
            _layer = layer;

            _layerListener = new LayerChangeListener(_layer, WorkLayerBBoxChanged, WorkLayerIndexChanged);

            _errorList = new List<IEditorError>();
        }

        /// <summary>
        /// (Part of <see cref="IErrorTracker" /> interface)
        /// </summary>
        public IEditorSession Session
        {
            get { return _session; }
        }

        public ILayer TrackedLayer
        {
            // The backend layer is handed out through the ILayer interface it implements.
            get { return (ILayer)_layer; }
        }

        /// <summary>
		/// (Part of <see cref="IErrorTracker" /> interface)
		/// </summary>
		public int Count
		{
			get { return _errorList.Count; }
		}

		/// <summary>
		/// (Part of <see cref="IErrorTracker" /> interface)
		/// </summary>
		public IEditorError this [int index]
		{
			get { return _errorList [index]; }
		}
    
        /// <summary>
        /// Raised with the list position of a newly stored error, only when AddIfNew is called with
        /// fireAdded true, as the change handlers and CheckLineGaps do.
        /// </summary>
        public event ErrorTrackerChangeDelegate Added;

        /// <summary>
        /// Raised with the position the error had before it was removed, so a listener must shift
        /// its own view of all later positions down by one.
        /// </summary>
        public event ErrorTrackerChangeDelegate Removed;

        /// <summary>
        /// Raised by FireChanged with a list position, not an error id.
        /// </summary>
        public event ErrorTrackerChangeDelegate Changed;

        // ########################################################


        internal void FireAdded (int index)
        {
            // Handlers are invoked only when at least one is attached; the same guard is used by
            // the other Fire methods.
            if (null != Added)
                Added (index);
        }
        
        internal void FireRemoved (int index)
        {
            if (null != Removed)
                Removed (index);
        }

        /// <summary>
        /// Translates an error id into its current list position with a linear search and raises
        /// Changed for the first match only. Nothing is raised when no handlers are attached or no
        /// stored error has that id.
        /// </summary>
        internal void FireChanged (int id)
        {
            if (null == Changed) return;
            for (int i = 0; i < _errorList.Count; i++)
                 if (_errorList [i].Id == id)
                 {
                    Changed (i);
                    break;
                 }
        }

        #region IEnumerable Member

        /// <summary>
        /// Needed for implementing IEnumerable interface.
        /// (Part of <see cref="IErrorTracker" /> interface)
        /// </summary>
        public IEnumerator<IEditorError> GetEnumerator()
        {
            // Enumerates the live list. Per List<T> rules, adding or removing an error while a
            // caller is still enumerating throws InvalidOperationException.
            return _errorList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _errorList.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Init error list of current layer.
        /// (Part of <see cref="IErrorTracker" /> interface)
        /// </summary>
        public void InitErrorList (bool onlySelectedObjects)
        {
            // The tested types are read once here and passed down to every check, so all checks of
            // one pass agree on the same set.
            ErrorTypes testedErrors = _session.Facade.Preferences.TestedErrorTypes;

			// The catch block rolls back and rethrows. The finally block calls CommitTransaction
			// on every exit, including the early returns below and the exception path after the
			// rollback.
			Backend.Transaction transaction = _layer.StartAndGetTransaction (null);

			try
			{
				_layer.ReadLock (transaction);

				// Image layers return before the list is cleared, so the errors of an earlier pass
				// stay in the list.
				if (_layer.Type == Shared.LayerType.ImageLayer)
					return;

                // The list is cleared without raising Removed for each entry, so listeners have to
                // read the list again after this method.
                _errorList.Clear();
                _nextId = 0;
                // Starts as the layer's bounding box; when only selected objects are tested it is
                // replaced by the union of their boxes.
                BoundingBox bbox = _layer.BoundingBox;

                // limit tested objects
				if (onlySelectedObjects)
				{
                    // These indices are later searched with Array.BinarySearch, so they have to be
                    // in ascending order.
                    _testedObjects = ((Backend.UserLayerView)_layer.CurrentUserView).SelectedUnsortedIndices;
                    // Starts empty so that it grows only by the boxes of live selected objects; if
                    // every selected object is deleted or grouped it stays empty.
                    bbox = BoundingBox.CreateEmptyBoundingBox();
                    foreach (int objIndex in _testedObjects)
                    {
                        // wir wollen nicht die Bounding-Box des gelöschten Objektes aufaddieren
                        if (!_layer.IsDeletedOrGrouped_Impl (objIndex))
                            bbox.Merge(_layer.GetGeoObjectBox_Unsorted_Impl(objIndex));
                    }
					// The change handlers later clip every changed area to this box, so edits
					// outside the selection never trigger rechecks.
					_testedBBox = bbox;
                }
				else
				{
					_testedObjects = null;
					_testedBBox = _layer.BoundingBox;
				}

                // The angle preference is in degrees. It is turned into radians and its sine is
                // taken once, so CheckAcuteAngles compares sines directly. Example: 10° gives
                // 10/180·π ≈ 0.1745 rad and a sine of about 0.1736.
                double minSinAngle = Math.Sin (_session.Facade.Preferences.MinimumAngle / 180.0 * Math.PI);

                
                // Shared by all objects of this pass. It first receives the reference-layer
                // segments, then each work-layer part's segments right after that part has been
                // checked, so each part is only compared with parts inserted before it.
                ErrorGeoIndex geoIndex = new ErrorGeoIndex();

                // Stays 0 for any other layer type, so CheckDegeneratedPart never reports a part
                // there.
                int minVertexCount = 0;
                switch (_layer.Type)
                {
                    case Shared.LayerType.LineLayer:
                        minVertexCount = 2;
                        break;
                    case Shared.LayerType.Polygon:
                        minVertexCount = 3;
                        break;
                    case Shared.LayerType.Point:
                        minVertexCount = 1;
                        break;
                }

                // One scratch list reused by every CheckPartAgainstIndex call, which clears it
                // before each query.
                List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();

                // Integer form of the work layer's key. Index elements and error involvement pairs
                // identify layers by this number.
                int layerKey = Shared.Tools.GetIntKey (_layer.Key);

                float minDistance = (float) _session.Facade.Preferences.MinimumDistance;
                float minLineDistance =
                    (float)_session.Facade.Preferences.MinimumLineEndDistance;
                // Upper limit for a single segment, used by CheckVerticesTooWide; MinimumDistance
                // and MinimumLineEndDistance above are lower limits.
                double maxDistance = _session.Facade.Preferences.MaximumDistance;

                // index of duplicate candidates, if there are identical lines, they may be part of a bigger duplicate
                Dictionary<int, bool> duplicateCandidates = new Dictionary<int, bool>();

                // Stays null unless the layer holds polygons and gap/overlap errors are tested. A
                // null index makes CheckPartAgainstIndex skip edge collection and skips the gap
                // walk after the object loop.
                ErrorGeoIndex gapOverlapIndex = null;

                if (_layer.Type == Shared.LayerType.Polygon && (_session.Facade.Preferences.TestedErrorTypes &
                     ErrorTypes.GapOrOverlap) != 0)
                {
                    gapOverlapIndex = new ErrorGeoIndex();
                }

                // Reference layers are indexed before any work-layer object is checked, so every
                // part is compared against all of them. The same bbox is passed for each layer,
                // and AddOverlappingObjects widens the box passed to it by the minimum distance.
                foreach (RefLayerData rlData in _refLayers.Values)
                {
                    Backend.Layer rl = rlData.Layer;
                    AddOverlappingObjects (rl, bbox, geoIndex, true);
                }

                // now read all points from work layer and all line reference layers into the line gap index
                ErrorGeoIndex lineGapIndex = new ErrorGeoIndex();
                // Stays empty for layers other than line layers, so the CheckLineGaps call below
                // then has nothing to test.
                List <Drawing.Point> singlePoints = new List<Drawing.Point>();
                if (_layer.Type == Shared.LayerType.LineLayer)
                {
                    // Endpoints of tested work-layer lines that may be loose ends; only those
                    // whose coordinate occurs once across all counted vertices are kept.
                    List<ErrorGeoIndexElement> possibleSinglePoints = new List<ErrorGeoIndexElement>();
                    // Occurrence count of each coordinate over the vertices of the reference line
                    // layers and the work layer that lie in the box.
                    Dictionary<Drawing.Point, int> pointCounter = new Dictionary<Drawing.Point, int>();
                    // Reference lines only add to the counts and the index; their endpoints are
                    // never candidates for a gap.
                    foreach (RefLayerData rlData in _refLayers.Values)
                    {
                        Backend.Layer rl = rlData.Layer;
                        if (rl.Type == Shared.LayerType.LineLayer)
                            AddPoints (rl, bbox, lineGapIndex, pointCounter, true);
                    }

                    // nun alle Punkte des Arbeitslayers
                    possibleSinglePoints.Clear();
                    // This overload also collects the first and last vertices of tested objects
                    // into possibleSinglePoints.
                    AddPoints (_layer, bbox, lineGapIndex, possibleSinglePoints, pointCounter, true);
                    
                    // Punkte im Arbeitslayer, die nur einmal vorkommen => single Points
                    foreach (ErrorGeoIndexElement gi in possibleSinglePoints)
                       if (pointCounter[gi.P] == 1)
                           singlePoints.Add (gi.P);
                }

                // The limit is checked between checks, so one check that adds several errors (such
                // as duplicate vertices) can leave the list somewhat longer than the limit.
                int maxErrorCount = _session.Facade.Preferences.MaximumErrorCount;

                // One progress step per physical object index, deleted ones included, matching the
                // loop below.
                Shared.Progress progress = new Shared.Progress (
                	"Progress_InitErrorList", 0, _layer.PhysicalObjectCount_Impl, 0, true);
                Interfaces.EventProgressParam progressParam =
                	_layer.Project.Backend.CreateProgress (progress);
                // FireReset in the finally block below pairs with this start, so the progress is
                // closed even when the pass is cancelled.
                progressParam.FireStart();
                try
                {
                // linegap detection is out here, because it is not necessary individually for geometry parts
                CheckLineGaps (singlePoints.ToArray(), lineGapIndex, minLineDistance, true, testedErrors);

                // Physical indices include deleted and grouped objects; those are skipped inside
                // the loop, not removed from the count.
                for (int fwdObjIndex = 0; fwdObjIndex < _layer.PhysicalObjectCount_Impl; fwdObjIndex++)
                {
                    progressParam.FireStep (fwdObjIndex);
                    // A cancel turns into TransactionCancelledException, which the outer catch
                    // rolls back and rethrows.
                    if (progressParam.Cancelled)
                        throw new Shared.TransactionCancelledException();
                    if (_errorList.Count >= maxErrorCount)
                        break;
                    if (!_layer.IsDeletedOrGrouped_Impl (fwdObjIndex))
                    {
                        // Unselected objects are not checked, but their segments also never enter
                        // the index, so they are not compared with the selected ones.
                        if (_testedObjects != null && Array.BinarySearch<int> (_testedObjects, fwdObjIndex) < 0)
                            continue;

                    	// Unsorted access matches the physical index used everywhere else in this
                    	// pass.
                    	IGeoObject go = _layer.GetGeoObject_Unsorted_Impl (fwdObjIndex);

						// Empty object
						// --------------------------------
						if (CheckEmptyObject (fwdObjIndex, go, false, testedErrors))
							continue;

						// The empty-object check may have just filled the list up to the limit.
						if (_errorList.Count >= maxErrorCount)
							break;

                        // RotateParts below reverses parts of this array in place, so the
                        // orientations seen by all later checks of this object are the rotated
                        // ones.
                        Drawing.Point[][] coords = go.GetCoords();

						// reverse parts to make all clockwise
						bool[] rotated = new bool[coords.Length];
						// Every part starts as not reversed; for polygons RotateParts replaces the
						// whole array with its own result.
						for (int rotPrt = 0; rotPrt < coords.Length; rotPrt++)
							rotated[rotPrt] = false;
						// Polygon outer parts are made clockwise and holes counter-clockwise so
						// that gap and overlap edges from neighbouring objects run in opposite
						// directions and can cancel out.
						if (_layer.Type == Shared.LayerType.Polygon)
							RotateParts (coords, null, ref rotated);

						// Candidates are per object: they collect other objects of this layer that
						// share a segment with any part of this one.
						duplicateCandidates.Clear();

                        // Each part is checked on its own; a break here leaves the part loop, and
                        // the checks after it test the limit again.
                        for (int partIdx = 0; partIdx < coords.Length; partIdx++)
                        {
							// The checks that report a vertex index receive rotated[partIdx], so
							// they can map the index back to the stored vertex order.
							if (_errorList.Count >= maxErrorCount)
								break;

							// DEGENERATED FEATURE
							// -------------------
							if (CheckDegeneratedPart (
								coords [partIdx], minVertexCount, fwdObjIndex, partIdx, false, testedErrors))
								continue;

							// The degenerated part check runs first because the checks after it
							// read a part's second and second-to-last vertices, which need at
							// least two or three vertices.
							if (_errorList.Count >= maxErrorCount)
								break;

                            // Required for the other tests on the part
                            if (_layer.Type == Shared.LayerType.LineLayer
                            	|| _layer.Type == Shared.LayerType.Polygon)
                            {
								// DUPLICATE VERTEX
								// ---------------
								CheckDuplicateVertices (
									coords [partIdx], fwdObjIndex, false, testedErrors);

								// A single part may have produced several duplicate vertex errors,
								// so the limit is checked before the next test.
								if (_errorList.Count >= maxErrorCount)
									break;

								// ACUTE ANGLES
								// ------------
								CheckAcuteAngles (coords [partIdx], minSinAngle,
                                	fwdObjIndex, partIdx, false, testedErrors, rotated [partIdx]);

								// The too-wide test is followed directly by the index tests,
								// because CheckPartAgainstIndex both reports errors and inserts
								// this part's segments into the index for the objects that follow.
								if (_errorList.Count >= maxErrorCount)
									break;

								// VERTICES TOO WIDE
								// -----------------
								CheckVerticesTooWide (coords [partIdx], maxDistance,
													  fwdObjIndex, partIdx, false, testedErrors, rotated [partIdx]);

								// INDEX-TESTS
								// -----------
								CheckPartAgainstIndex (coords [partIdx], minDistance, geoIndex,
													   duplicateCandidates, giList, gapOverlapIndex,
													   layerKey, fwdObjIndex, partIdx, _layer.Type, false,
													   testedErrors, rotated [partIdx]);

                                // Point layers never enter this branch here, so their parts get
                                // only the empty and degenerated checks in this loop.
                                if (_errorList.Count >= maxErrorCount)
                                    break;
                            }
                        }

						// DUPLICATE
						// ---------
						CheckDuplicates(coords, fwdObjIndex, duplicateCandidates, false, testedErrors);

						// CheckDuplicates compares the whole object against the candidates
						// collected over all of its parts.
						if (_errorList.Count >= maxErrorCount)
							break;

						// CENTROID OUTSIDE OBJECT
						// -----------------------
						if (_layer.Type == Shared.LayerType.Polygon)
						{
							// Uses the part list after rotation; the centroid comes from the geo
							// object itself.
							CheckCentroidOutside (coords, go.Centroid, fwdObjIndex, false, testedErrors);

							if (_errorList.Count >= maxErrorCount)
								break;
						}
                    }
                }
                }
                finally
                {
                 	// Runs on every exit from the object loop, including cancellation and an
                 	// exception from one of the checks.
                 	progressParam.FireReset();
                }

				// Skips the gap, overlap and inter-layer passes once the limit has been reached.
				if (_errorList.Count >= maxErrorCount)
					return;

                // check gaps between parts and objects
				if (gapOverlapIndex != null)
				{
					// The whole-earth box keeps every ring found by the walk; no ring is dropped
					// for lying outside a changed area.
					CheckGapsOverlaps (gapOverlapIndex, BoundingBox.CreateWholeEarth(),
										true, false, testedErrors, true);

					if (_errorList.Count >= maxErrorCount)
						return;
				}

                // check gaps between areas and reference areas
                if (_refLayers.Count > 0)
				{
					// Both kinds of inter-layer test share the same set of objects and the same
					// list of polygon reference layers.
					if ((testedErrors & ErrorTypes.GapOrOverlap) != 0 ||
						(testedErrors & ErrorTypes.Hierarchy) != 0)
					{
						// First we add all objects from this layers to a bool[]
						Dictionary<int, bool> origOverlappingObjects = new Dictionary<int, bool>();

						// Every live object of the work layer is passed on, regardless of a
						// selection made with onlySelectedObjects.
						for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
							if (!_layer.IsDeletedOrGrouped_Impl(i))
								origOverlappingObjects[i] = true;

						//start parsing through all layers
						List<Backend.Layer> refLayer = new List<Backend.Layer>();

						// Only polygon reference layers take part in gap and hierarchy tests.
						foreach (RefLayerData rlData in _refLayers.Values)
							if (rlData.Layer.Type == Shared.LayerType.Polygon)
								refLayer.Add(rlData.Layer);

						if (refLayer.Count > 0)
							CheckInterlayerGaps(refLayer.ToArray (), origOverlappingObjects, _layer.BoundingBox, false, testedErrors);
					}
				}

			} // try
			catch
			{
                _layer.RollbackTransaction();
			    throw;
			}
			finally
			{
				// Runs after the catch as well, so a commit follows the rollback when an exception
				// is rethrown.
				_layer.CommitTransaction();
			}
		} // InitErrorList

        // Dreht die Teile so, dass äußere Teile im Uhrzeigersinn und Löcher
        // gegen den Uhrzeigersinn verlaufen
        private void RotateParts (
			Drawing.Point[][] coords, bool[] holes, ref bool[] rotated)
        {
			// Hole flags are computed from the parts when the caller has none. A part is reversed
			// when its hole flag equals its clockwise flag. Example: an outer part (hole false)
			// running counter-clockwise, or a hole running clockwise, is reversed.
			if (holes == null)
				holes = UnboundGeoObject.CalcHoles (coords);

			// The rotated array passed in is replaced by a new one, which is why it is a ref
			// parameter; callers must read it after this call.
			rotated = new bool [coords.Length];
            for (int i = 0; i < coords.Length; i++)
            {
				if (holes [i] == Shared.GeometryTools.RunsClockwise (coords [i]))
                {
                    // Reverses the caller's part array in place, so every later use of these
                    // coordinates sees the new order.
                    Array.Reverse (coords[i]);
                    rotated [i] = true;
                }
				else
                    rotated [i] = false;
            }
        }

        /// <summary>
        /// Inserts each segment of every live object of the given layer that lies near boundingBox
        /// into geoIndex, each with a box widened by the minimum distance. Segments become
        /// single-point elements where a line part has no closing segment or either layer holds
        /// points. The VertexIndex of an element is the index of the segment's start vertex.
        /// </summary>
        private void AddOverlappingObjects (
        	Backend.Layer l, BoundingBox boundingBox,
			ErrorGeoIndex geoIndex, bool withProgress)
        {
			// Elements carry the integer layer key so errors can refer back to the layer the
			// segment came from.
			int layerKey = Shared.Tools.GetIntKey (l.Key);
            Shared.LayerType lType = l.Type;
			Shared.LayerType layerType = _layer.Type;
            Interfaces.EventProgressParam progressParam = null;
            double minDistance = _session.Facade.Preferences.MinimumDistance;

            // Bounding Box um sein eigenes MinimumDistance aufblasen wg. Parallelen
			boundingBox.ExtendBuffer((float) minDistance);
            // Progress is optional because the change handlers call this without progress bars.
            if (withProgress)
            {
                Shared.Progress progress = new Shared.Progress (
                	"Progress_InitReferenceLayer", 0, l.PhysicalObjectCount_Impl, 0, true);
				progress.SetFormatArgs (l.Name);
				progressParam = l.Project.Backend.CreateProgress (progress);
                progressParam.FireStart();
            }
            try
            {
                for (int objIdx = 0; objIdx < l.PhysicalObjectCount_Impl; objIdx++)
                {
                    if (withProgress)
                    {
                    	progressParam.FireStep (objIdx);
                        if (progressParam.Cancelled)
                            throw new Shared.TransactionCancelledException();
                    }
                    if (!l.IsDeletedOrGrouped_Impl (objIdx))
                    {
						BoundingBox bbox = l.GetGeoObjectBox_Unsorted_Impl (objIdx);
						// Whole objects are skipped by a cheap box test before their coordinates
						// are read.
						if (!bbox.Overlaps (boundingBox))
							continue;

						IGeoObject io = l.GetGeoObject_Unsorted_Impl (objIdx);
                        Drawing.Point[][] coords = io.GetCoords();
                        
						for (int partIdx = 0; partIdx < coords.Length; partIdx++)
                        {
                            // Starting with the last vertex makes the first iteration form the
                            // closing segment from the last vertex back to the first.
                            int fwdPrev = coords[partIdx].Length - 1;   // index of previous vertex
                            // For line layers the first iteration would be that closing segment,
                            // which lines do not have, so it is stored as a point element instead.
                            int loopEnd;    // first vertex to be compared (skipped for lines)
                            if (l.Type == Shared.LayerType.LineLayer)
                                loopEnd = 1;
                            else
                                loopEnd = 0;

                            // Holds the start of the current segment; it is moved forward together
                            // with fwdPrev at the end of each iteration.
                            Drawing.Point fwdPrevCoord = coords[partIdx][fwdPrev];

						    for (int fwdVerIdx = 0; fwdVerIdx < coords[partIdx].Length; fwdVerIdx++)
						    {
						        Drawing.Point currentCoord = coords[partIdx][fwdVerIdx];

						        // Flächengeometrie um Mindestabstand erweitern
						        BoundingBox eSegBox = BoundingBox.CreateBuffer (fwdPrevCoord, (float) minDistance);

						        //nun Index-Element anlegen

								if (fwdVerIdx < loopEnd ||
									lType == Shared.LayerType.Point ||
									layerType == Shared.LayerType.Point)
								{
									ErrorGeoIndexElement idxElem
										= new ErrorGeoIndexElement (
											fwdPrevCoord, fwdPrevCoord, layerKey,
											objIdx, partIdx, fwdPrev, eSegBox);
									geoIndex.Add (idxElem); // index assigned later
								}
								else
								{
									// Extending the buffered start box by the end point covers the
									// whole segment plus the buffer around its start.
									eSegBox.Extend (currentCoord);
									ErrorGeoIndexElement idxElem
										= new ErrorGeoIndexElement (
											fwdPrevCoord, currentCoord, layerKey,
											objIdx, partIdx, fwdPrev, eSegBox);
									geoIndex.Add (idxElem); // index assigned later
								}

						        fwdPrev = fwdVerIdx;
						        fwdPrevCoord = currentCoord;

						    } // end for j
					    } // end for polygons
                    } // end active layer area object
                } // end for over layer
            } // end try
            finally
            {
            	if (withProgress)
                	progressParam.FireReset();
            }
        } // AddOverlappingObjects

        /// <summary>
        /// Indexes every vertex of live objects near boundingBox as a point element with a buffer
        /// of MinimumLineEndDistance and counts each coordinate in pointCounter. The first and last
        /// vertices of tested objects are also added to list as candidates for loose line ends.
        /// </summary>
        private void AddPoints (
			Backend.Layer l, BoundingBox boundingBox,
        	ErrorGeoIndex geoIndex, List<ErrorGeoIndexElement> list,
			Dictionary<Drawing.Point, int> pointCounter, bool withProgress)
        {
			int layerKey = Shared.Tools.GetIntKey (l.Key);
			Shared.LayerType lType = l.Type;
            Interfaces.EventProgressParam progressParam = null;
            // The line-end distance is used here, not MinimumDistance, because these points feed
            // only the line gap test.
            float minDistance = (float)_session.Facade.Preferences.MinimumLineEndDistance;

            // Bounding Box um min. Linienlänge wg. Parallelen
            boundingBox.ExtendBuffer (minDistance);

            if (withProgress)
            {
                Shared.Progress progress = new Shared.Progress (
                    "Progress_InitReferenceLayer", 0, l.PhysicalObjectCount_Impl, 0, true);
				progress.SetFormatArgs (l.Name);
                progressParam = l.Project.Backend.CreateProgress (progress);
                progressParam.FireStart();
            }
            try
            {
                for (int objIdx = 0; objIdx < l.PhysicalObjectCount_Impl; objIdx++)
                {
                    if (withProgress)
                    {
                        progressParam.FireStep (objIdx);
                        if (progressParam.Cancelled)
                            throw new Shared.TransactionCancelledException();
                    }
                    if (!l.IsDeletedOrGrouped_Impl (objIdx))
                    {
						// we can ignore all objects that definitely do not overlap the required distance to points
						BoundingBox bbox = l.GetGeoObjectBox_Unsorted_Impl (objIdx);
						if (!bbox.Overlaps (boundingBox))
							continue;

						// start vertices count only for tested objects
						bool checkOverlaps = true;
						// Objects outside the selection still add their vertices to the index and
						// the counts; they only give no candidates of their own.
						if (_testedObjects != null && Array.BinarySearch <int> (_testedObjects, objIdx) < 0)
							checkOverlaps = false;

						IGeoObject io = l.GetGeoObject_Unsorted_Impl (objIdx);
                        Drawing.Point[][] coords = io.GetCoords();
                        BoundingBox eSegBox = new BoundingBox();

						for (int partIdx = 0; partIdx < coords.Length; partIdx++)
						{
							for (int vertIdx = 0; vertIdx < coords [partIdx].Length; vertIdx++)
							{
								Drawing.Point currentCoord = coords [partIdx] [vertIdx];
								// Only vertices inside the widened box are indexed and counted,
								// even for objects that overlap it.
								if (!boundingBox.Contains (currentCoord))
									continue;

								// build extended point bounding box
								eSegBox = BoundingBox.CreateBuffer (currentCoord, minDistance);

                                //now we create a geoindex element
								ErrorGeoIndexElement idxElem
									= new ErrorGeoIndexElement (currentCoord, currentCoord, layerKey,
																objIdx, partIdx, vertIdx, eSegBox);
								// Interior vertices are indexed too, so a loose end can be matched
								// against any vertex of a nearby line, not only its ends.
								geoIndex.Add (idxElem); // index assigned later

								// check also if we want to do overlap tests only on first and last vertices
								if (checkOverlaps && (vertIdx == 0 || vertIdx == coords [partIdx].Length - 1))
									list.Add (idxElem);

								// Counts every indexed vertex, interior ones included, so a line
								// end lying on another line's interior vertex also counts twice.
								if (pointCounter.ContainsKey (currentCoord))
									pointCounter [currentCoord] = pointCounter [currentCoord] + 1;
								else
									pointCounter.Add (currentCoord, 1);
							} // end for vertices
						} // end for parts
					} // end active layer object
				} // end for over layer objects
			}
			finally
			{
				if (withProgress)
					progressParam.FireReset();
			}
		}

        /// <summary>
        /// Same as the overload above but without candidate collection; used for reference layers,
        /// whose endpoints are only counted and indexed.
        /// </summary>
        private void AddPoints (
            Backend.Layer l, BoundingBox boundingBox, ErrorGeoIndex geoIndex,
			Dictionary<Drawing.Point, int> pointCounter, bool withProgress)
		{
			int layerKey = Shared.Tools.GetIntKey (l.Key);
			Shared.LayerType lType = l.Type;
			Interfaces.EventProgressParam progressParam = null;
			float minDistance = (float) _session.Facade.Preferences.MinimumLineEndDistance;

			// Bounding Box um min. Linienlänge wg. Parallelen
			boundingBox.ExtendBuffer (minDistance);

			if (withProgress)
			{
				Shared.Progress progress = new Shared.Progress (
					"Progress_InitReferenceLayer", 0, l.PhysicalObjectCount_Impl, 0, true);
				progress.SetFormatArgs (l.Name);
				progressParam = l.Project.Backend.CreateProgress (progress);
				progressParam.FireStart();
			}
			try
			{
				for (int objIdx = 0; objIdx < l.PhysicalObjectCount_Impl; objIdx++)
				{
					if (withProgress)
					{
						progressParam.FireStep (objIdx);
						if (progressParam.Cancelled)
							throw new Shared.TransactionCancelledException();
					}
					if (!l.IsDeletedOrGrouped_Impl (objIdx))
					{
						// we can ignore all objects that definitely do not overlap the required distance to points
						BoundingBox bbox = l.GetGeoObjectBox_Unsorted_Impl (objIdx);
						if (!bbox.Overlaps (boundingBox))
							continue;

						IGeoObject io = l.GetGeoObject_Unsorted_Impl (objIdx);
						Drawing.Point[][] coords = io.GetCoords();
						BoundingBox eSegBox = new BoundingBox();

						for (int partIdx = 0; partIdx < coords.Length; partIdx++)
						{
							for (int vertIdx = 0; vertIdx < coords [partIdx].Length; vertIdx++)
							{
								Drawing.Point currentCoord = coords [partIdx] [vertIdx];
								if (!boundingBox.Contains (currentCoord))
									continue;

								// build extended point bounding box
								eSegBox = BoundingBox.CreateBuffer (currentCoord, minDistance);

								//now we create a geoindex element
								ErrorGeoIndexElement idxElem
										= new ErrorGeoIndexElement (currentCoord, currentCoord, layerKey,
																	objIdx, partIdx, vertIdx, eSegBox);
								geoIndex.Add (idxElem); // index assigned later

								if (pointCounter.ContainsKey (currentCoord))
									pointCounter [currentCoord] = pointCounter [currentCoord] + 1;
								else
									pointCounter.Add (currentCoord, 1);
							} // end for vertices
						} // end for parts
					} // end active layer object
				} // end for over layer objects
			}
			finally
			{
				if (withProgress)
					progressParam.FireReset();
			}
		}

        /// <summary>
        /// Returns true for an object without parts even when the error type is not tested and
        /// AddIfNew drops the error, so callers skip the rest of the object's checks either way.
        /// </summary>
        private bool CheckEmptyObject (
        	int objIdx, IGeoObject go,
        	bool fireAdded, ErrorTypes testedTypes)
        {
            if (go.PartCount == 0)
            {
                EditorError err = new EmptyObjectError (this, _nextId, objIdx);
                AddIfNew (err, fireAdded, testedTypes);
                return true;
            }
            return false;
        } // CheckEmptyObject

        /// <summary>
        /// Returns true when the part has fewer vertices than the layer type needs; callers then
        /// skip the tests that index into the part. Example: a polygon part with 2 vertices against
        /// a minimum of 3 is reported and skipped.
        /// </summary>
        private bool CheckDegeneratedPart (
        	Drawing.Point[] coords, int minVertexCount, int objIdx, int partIdx,
        	bool fireAdded, ErrorTypes testedTypes)
        {
            if (coords.Length < minVertexCount)
            {
                EditorError err =
                    new DegeneratedObjectError (this, _nextId, objIdx, partIdx);
                AddIfNew (err, fireAdded, testedTypes);
                return true;
            }
            return false;
        } // CheckDegeneratedPart

        /// <summary>
        /// Reports each pair of consecutive identical vertices; the error holds the repeated
        /// coordinate, not a vertex index.
        /// </summary>
        private void CheckDuplicateVertices (
			Drawing.Point[] coords, int objIdx,
			bool fireAdded, ErrorTypes testedTypes)
        {
			if ((int)(testedTypes & ErrorTypes.DuplicateVertex) == 0)
				return;

            int vertIdx;
            Drawing.Point prev;
            // Polygons start with the pair formed by the last and the first vertex, so the closing
            // pair is compared too.
            if (_layer.Type == Shared.LayerType.Polygon)
            {
                vertIdx = 0;
				prev = coords [coords.Length - 1];
            }
            else
            {
                // Lines have no closing pair, so comparison starts with the first and second
                // vertex.
                vertIdx = 1;
				prev = coords [0];
            }

            for (; vertIdx < coords.Length; vertIdx++)
            {
                Drawing.Point curr = coords [vertIdx];
                if (prev.Equals(curr))
                {
                    EditorError err =
                        new DuplicateVertexError (this, _nextId, objIdx, curr);
                    AddIfNew (err, fireAdded, testedTypes);
                }
                prev = curr;
            }
        } // CheckDuplicateVertices

        /// <summary>
        /// Walks each vertex with its two neighbours and reports the vertex when the sine of the
        /// angle there is below the limit. A small sine arises both for sharp turns and for nearly
        /// straight ones, so a second test on the side lengths separates them.
        /// </summary>
        private void CheckAcuteAngles (
        	Drawing.Point[] coords, double sinMinAngle, int objIdx,
			int partIdx, bool fireAdded, ErrorTypes testedTypes,
			bool isRotated)
        {
			if ((int)(testedTypes & ErrorTypes.AcuteAngle) == 0)
				return;

            Drawing.Point prev, curr, next;
            Shared.GeometryTools.Vector3D vect1, vect2;
            // The distance is divided by the same constant as every other distance in this method,
            // so comparisons between them do not depend on it.
            double refDistance;      // Entfernung last-curr in rad
            int indexWithoutClosureVertex;
            // The examined vertex is always curr; next is coords[vertIdx], and the three points
            // move forward by one each iteration.
            if (_layer.Type == Shared.LayerType.Polygon)
            {
            	// For polygons the first examined vertex is the last one, with the second-to-last
            	// and the first vertex as neighbours, so every vertex of the closed ring is
            	// examined once.
            	prev = coords [coords.Length - 2];
            	vect1 = Shared.GeometryTools.ToPoint3D (prev);
                curr = coords [coords.Length - 1];
                vect2 = Shared.GeometryTools.ToPoint3D (curr);
				refDistance = Shared.GeometryTools.GeoDistance (prev, curr) / 6378.137f;

				indexWithoutClosureVertex = 0;
            }
            else
            {
            	// Lines start at their second vertex; the end vertices have only one neighbour and
            	// are never examined.
            	prev = coords [0];
            	vect1 = Shared.GeometryTools.ToPoint3D (prev);
                curr = coords [1];
                vect2 = Shared.GeometryTools.ToPoint3D (curr);
				refDistance = Shared.GeometryTools.GeoDistance (prev, curr) / 6378.137f;

                indexWithoutClosureVertex = 2;
            }
            // CalcAngle time (the two segment consecutive to the examined vertex are compared)
            for (int vertIdx = indexWithoutClosureVertex; vertIdx < coords.Length; vertIdx++)
            {
                next = coords [vertIdx];
                double distance = Shared.GeometryTools.GeoDistance (curr, next) / 6378.137f;

                Shared.GeometryTools.Vector3D vect3 = Shared.GeometryTools.ToPoint3D (next);
                // The vectors are built from the points by ToPoint3D, and the angle's sine is
                // computed from them by SinGeoAngle.
                if (Shared.GeometryTools.SinGeoAngle (vect1, vect2, vect3) < sinMinAngle)
                {
                    double distance3 = Shared.GeometryTools.GeoDistance (prev, next) / 6378.137f;
                    // so it doesn't give an error
                    if (distance3 < refDistance || distance3 < distance)
                    {
                        // The parts were reversed before this check, so the index is mirrored back
                        // to the stored order with Length - i - 1.
                        if (isRotated)
                        {
                            EditorError err =
                                new AcuteAngleError (
                                	this, _nextId, objIdx, partIdx,
                                    coords.Length - (vertIdx + coords.Length - 1) % coords.Length - 1,
									curr);
                            AddIfNew (err, fireAdded, testedTypes);
                        }
                        else
                        {
                            EditorError err =
                                new AcuteAngleError (
                                	this, _nextId, objIdx, partIdx,
                                    (vertIdx + coords.Length - 1) % coords.Length,
									curr);
                            AddIfNew (err, fireAdded, testedTypes);
                        }
                    }
                }
                vect1 = vect2;
                vect2 = vect3;
                prev = curr;
                curr = next;
                // The second leg of this vertex becomes the first leg of the next vertex, so each
                // distance is computed once.
                refDistance = distance;
            }
        } // CheckAcuteAngles

        /// <summary>
        /// Reports every segment whose GeoDistance exceeds maxDistance; the reported vertex is the
        /// segment's start vertex, mapped back to the stored order when the part was reversed.
        /// Unlike the acute angle test, distances here are used unscaled.
        /// </summary>
        private void CheckVerticesTooWide (
			Drawing.Point[] coords, double maxDistance, int objIdx,
			int partIdx, bool fireAdded, ErrorTypes testedTypes,
			bool isRotated)
        {
			if ((int)(testedTypes & ErrorTypes.VerticesTooWide) == 0)
				return;

            Drawing.Point lastVert;
            int relFirstVert;
            // Polygons include the closing segment from the last vertex back to the first; lines
            // start with their first segment.
            if (_layer.Type == Shared.LayerType.Polygon)
            {
                lastVert = coords [coords.Length - 1];
                relFirstVert = 0;
            }
            else
            {
                lastVert = coords [0];
                relFirstVert = 1;
            }

            //CalcDistance time
            for (int vertIndex = relFirstVert; vertIndex < coords.Length; vertIndex++)
            {
                Drawing.Point currVert = coords [vertIndex];
                if (Shared.GeometryTools.GeoDistance (lastVert, currVert) > maxDistance)
                {
                    EditorError err;
                    if (isRotated)
                    {
                        err = new VerticesTooWideError (
                        	this, _nextId, objIdx, partIdx,
                            coords.Length - (vertIndex + coords.Length - 1) % coords.Length - 1,
							lastVert, currVert);
                    }
                    else
                    {
                        err = new VerticesTooWideError (
                        	this, _nextId, objIdx, partIdx,
                            (vertIndex + coords.Length - 1) % coords.Length,
							lastVert, currVert);
                    }
                    AddIfNew (err, fireAdded, testedTypes);
                }
                lastVert = currVert;
            }
        } // CheckVerticesTooWide

        // needs no indexing if parts are checkes in order
        private void CheckConnectedLineParts(
			Drawing.Point[][] coords, int objIdx,
			bool fireAdded, ErrorTypes testedTypes)
        {
            // Reports pairs of parts of one multi-part line object whose end points meet at
            // exactly one shared point. A single-part object returns at once.
            if ((int)(testedTypes & ErrorTypes.ConnectedObjectParts) == 0)
                return;

			if (coords.Length < 2)	// ganz alleine in seinem Objekt?
				return;

            // Parts, die nur am Rande verbunden sind, müssen nicht untersucht werden
            Dictionary <Drawing.Point, Shared.PairOf <int>> vertices =
				new Dictionary <Drawing.Point, Shared.PairOf <int>>();

            // Each part's first and last vertex are recorded with the parts that end there, kept
            // in a PairOf of two part indices.
            int idx;
            for (idx = 0; idx < coords.Length; idx++)
            {
                // A closed part puts (-1,-1) at its start point; that blocks the point from being
                // reported for any open parts that end there later.
                if (coords [idx][0].Equals (coords [idx][coords [idx].Length - 1]))
                    vertices [coords [idx][0]] = new Shared.PairOf <int> (-1, -1);
                else
                {
                    // start vertex
                    CCLP_AddVertex (vertices, coords [idx][0], idx);
                    // end vertex
                    CCLP_AddVertex (vertices, coords[idx][coords [idx].Length - 1], idx);
                }
            }

            foreach (KeyValuePair <Drawing.Point, Shared.PairOf <int>> vv in vertices)
            {
                Shared.PairOf <int> pp = vv.Value;
                // Only points shared by exactly two part ends still hold a second part index.
                // Example: part 0 ends at P and part 1 starts at P, so P holds (0,1) and is
                // reported.
                if (pp [1] >= 0)
                {
                    EditorError err =
                        new ConnectedPartsError (
                            this, _nextId, objIdx,
							vv.Value [0], vv.Value [1],
							new Shared.PairOf <Drawing.Point> (vv.Key, vv.Key));
                    AddIfNew (err, fireAdded, testedTypes);
                }
            }
        } // CheckConnectedLineParts

        /// <summary>
        /// Updates the pair for one part end. A new point gets (partIdx,-1), a second end fills the
        /// second slot, and a third end or a blocked point gives or keeps (-1,-1), which is never
        /// reported.
        /// </summary>
        private void CCLP_AddVertex(
			Dictionary <Drawing.Point, Shared.PairOf <int>> vertices,
			Drawing.Point point, int partIdx)
        {
            if (!vertices.ContainsKey (point))
            {
                vertices [point] = new Shared.PairOf <int> (partIdx, -1);
                return;
            }
            Shared.PairOf <int> pp = vertices [point];
            if (pp [0] == -1)
                return; // condition 4

            if (pp [1] == -1)
            {
                // condition 3
                pp [1] = partIdx;
                // The pair is written back into the dictionary, so the change is stored whether
                // PairOf is a class or a struct.
                vertices [point] = pp;
                return;
            }
            // only if the three conditions are not satisfied
            // so triple points also are considered as error
            vertices [point] = new Shared.PairOf <int> (-1, -1);
        }

        /// <summary>
        /// Walks the segments of one part, starting with the closing segment, and queries the index
        /// around each one. It reports intersections, connected parts and too narrow vertices or
        /// objects, and records duplicate candidates. Then it inserts the segment into the index so
        /// later parts are compared with it. For polygons it also keeps a set of unshared edges in
        /// gapOverlapIndex for the gap and overlap walk.
        /// </summary>
        private void CheckPartAgainstIndex(
			Drawing.Point[] coords, float minDistance,
			ErrorGeoIndex geoIndex, Dictionary <int, bool> duplicateCandidates,
			List<ErrorGeoIndexElement> giList, ErrorGeoIndex gapOverlapIndex,
			int layerKey, int objIdx, int partIdx,
			Shared.LayerType layerType,
			bool fireAdded, ErrorTypes testedTypes, bool rotated)
        {
			// fwdPrev is the index of the segment's start vertex in the possibly reversed part; it
			// is also the VertexIndex stored in the new index element.
			int fwdPrev = coords.Length - 1;
			Drawing.Point fwdPrevCoord = coords [fwdPrev];

			for (int fwdVerIdx = 0; fwdVerIdx < coords.Length; fwdVerIdx++)
			{
				Drawing.Point fwdCurrCoord = coords [fwdVerIdx];

				// List of GeoIndexElements to be examined
				// executes IntersectionTest, FindingDuplicates, CalcShortestDistance

				// delete List
				giList.Clear();

				// extend Bounding Box to minimum distance for vertices of lines or areas,
				// but not for points
				BoundingBox examBox = BoundingBox.CreateBuffer (fwdPrevCoord, minDistance);
				// Points keep a plain buffer around their coordinate, and a line's first
				// iteration, the closing segment, is also kept as a point. Every other segment is
				// extended to its end vertex.
				bool extendExamBox = false;
				switch (layerType)
				{
					case Shared.LayerType.Polygon:
						extendExamBox = true;
						break;
					case Shared.LayerType.LineLayer:
						// no vertex-vertex comparison from beginning of the line
						if (fwdVerIdx != 0)
							extendExamBox = true;
						break;
				}
				if (extendExamBox)
					examBox.Extend (fwdCurrCoord);

				// get list of overlapping indexelements
				geoIndex.GetOverlapping (examBox, giList);

                // Elements of this part inserted in earlier iterations are also found here, so
                // vertices of the same part are compared with each other.
                foreach (ErrorGeoIndexElement examIndExt in giList)
                {
                    // extended segments (line and area layers)
					if (extendExamBox)
					{
						Drawing.Point examIndCoordFrom = examIndExt.P;

						// Only segment-to-segment pairs are tested for intersection; point
						// elements have P equal to Q.
						if (examIndCoordFrom != examIndExt.Q)
						{
							// only line-to-line comparison
							// not line - extended point
							if (IntersectionError.SegmentsIntersect (
									fwdPrevCoord, fwdCurrCoord, examIndExt.P, examIndExt.Q))
							{
								EditorError err;
								if (rotated)
								{
									int aa = -1;
									// Mirrors the start vertex back to the stored order; a
									// reversed segment's start maps to Length - fwdPrev - 2.
									// Example: 5 vertices and fwdPrev 4 gives -1, so the index
									// wraps to 4; fwdPrev 3 gives 0.
									if (coords.Length - fwdPrev - 2  < 0)
										aa = coords.Length - 1;
									else
										aa = coords.Length - fwdPrev - 2;
									err =
										new IntersectionError (
											this, _nextId, objIdx, partIdx, aa,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex,
											new Drawing.Point [] {
												fwdCurrCoord, fwdPrevCoord, examIndExt.P, examIndExt.Q}
											);
								}
								else
								{
									err =
										new IntersectionError (
											this, _nextId, objIdx, partIdx, fwdPrev,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex,
											new Drawing.Point [] {
												fwdPrevCoord, fwdCurrCoord, examIndExt.P, examIndExt.Q}
											);
								}
								AddIfNew (err, fireAdded, testedTypes);
							}

							// punkte mit strecken werden in einem anderen teil untersucht
							if (fwdPrevCoord.Equals (examIndExt.P)
									&& fwdCurrCoord.Equals (examIndExt.Q)
									&& examIndExt.LayerKey == layerKey
									&& examIndExt.ObjectIndex != objIdx)
								duplicateCandidates [examIndExt.ObjectIndex] = true;
						}
					}

					// For point layers a coincident point of another object in the same layer is a
					// duplicate candidate.
					if (layerType == Shared.LayerType.Point)
					{
						if (fwdPrevCoord.Equals (examIndExt.P) &&
							examIndExt.LayerKey == layerKey && examIndExt.ObjectIndex != objIdx)
							duplicateCandidates [examIndExt.ObjectIndex] = true;
					}
					else if (layerType == Shared.LayerType.Polygon)
					{
						// connected parts
						if (examIndExt.LayerKey == layerKey && examIndExt.ObjectIndex == objIdx
						    && examIndExt.PartIndex != partIdx &&
						    (fwdPrevCoord.Equals (examIndExt.P) && fwdCurrCoord.Equals (examIndExt.Q) ||
						     fwdPrevCoord.Equals (examIndExt.Q) && fwdCurrCoord.Equals (examIndExt.P)))
						{
							EditorError err =
								new ConnectedPartsError (
									this, _nextId, objIdx,
									examIndExt.PartIndex, partIdx,
									new Shared.PairOf <Drawing.Point> (examIndExt.P, examIndExt.Q));
							AddIfNew (err, fireAdded, testedTypes);
						}
					}

					BoundingBox examIndBox = examIndExt.BoundingBox;
                    // The element's box is its buffered start point, extended to the end point for
                    // segments. Only vertices other than the element's own start vertex are
                    // measured, and only against that start vertex.
                    if (examIndBox.Contains (fwdPrevCoord) &&
						!fwdPrevCoord.Equals (examIndExt.P))
                    {
						float distance =
							Shared.GeometryTools.GeoDistance (fwdPrevCoord, examIndExt.P);

						if (distance < minDistance)
						{
							// check if end points overlap endpoints with too narrow angle such as T's
							// so if there is a point that has the same coords as one endpoint
							// of the line piece in question, one of the endpoints has too narrow an angle
							// with the other segment
							// so then we resign from checking the line piece combination
							bool endPointSharedMore = false;
							// Looks for an element of another layer that starts or ends at this
							// vertex; the layer key is compared in its string form "LY" followed
							// by the integer key.
							for (int ii = 0; ii < giList.Count; ii++)
							{
								Drawing.Point geoA = giList [ii].P;
								Drawing.Point geoE = giList [ii].Q;
								if (!geoA.Equals (fwdPrevCoord) && !geoE.Equals (fwdPrevCoord))
									continue;
								string name = "LY" + giList [ii].LayerKey.ToString();
								if (!name.Equals (_layer.Key))
								{
									endPointSharedMore = true;
									break;
								}
							}
							// The continue leaves out the remaining tests for this element, but
							// the segment is still inserted into the index after the loop.
							if (endPointSharedMore)
							{
								// vertex too narrow error would produce annoying warnings for T's
								// so we skip the rest of the operation
								// and we don't set shortest distance either
								continue;
							}

                            // Another vertex of the same part too close gives a too narrow
                            // vertices error; any other nearby vertex gives a too narrow objects
                            // error.
                            if (examIndExt.LayerKey == layerKey &&
								examIndExt.ObjectIndex == objIdx &&
								examIndExt.PartIndex == partIdx)
							{
								EditorError err;
								if (rotated)
								{
									err =
										new VerticesTooNarrowError (
											this, _nextId, objIdx, partIdx,
											coords.Length - fwdPrev - 1,
											fwdPrevCoord,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex, examIndExt.P,
											distance);
								}
								else
								{
									err =
										new VerticesTooNarrowError (
											this, _nextId, objIdx, partIdx, fwdPrev, fwdPrevCoord,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex, examIndExt.P,
											distance);
								}
								AddIfNew (err, fireAdded, testedTypes);
                            }
                            //hier jetzt Test zw. den 2 teilen, wenn Abstand der Linien zu gering, aber Distanz nicht Intersect
                            //Nachbarn und own-Teile nicht testen

							else
							{
								Interfaces.IGeoObject io =
                                    _layer.GetGeoObject_Unsorted_Impl (objIdx);
								// A vertex that is part of this part itself is a neighbour, not a
								// separate object, so no error is reported.
								if (ContainsVertex(io, examIndExt.P, partIdx))
									continue;

								// The other element's layer is looked up through the project by a
								// resource key built from its integer layer key.
								Backend.Layer l = (Backend.Layer)_layer.Project.GetLayer (
									Shared.Tools.CreateResourceKey (
										Shared.ProjectResourceType.Layer, examIndExt.LayerKey));
                                io = l.GetGeoObject_Unsorted_Impl (examIndExt.ObjectIndex);
                                // Also skipped when this vertex is one of the other part's own
                                // vertices, so parts that share a vertex are not reported as too
                                // close.
                                if (ContainsVertex(io, fwdPrevCoord, examIndExt.PartIndex))
                                    continue;

								EditorError err;
								if (rotated)
								{
									err =
										new ObjectsTooNarrowError (
											this, _nextId, objIdx, partIdx, coords.Length - fwdPrev - 1,
											fwdPrevCoord,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex, examIndExt.P,
											distance);
								}
								else
								{
									err =
										new ObjectsTooNarrowError (
											this, _nextId, objIdx, partIdx, fwdPrev,
											fwdPrevCoord,
											new Shared.PairOf <int> (examIndExt.LayerKey, examIndExt.ObjectIndex),
											examIndExt.PartIndex, examIndExt.VertexIndex, examIndExt.P,
											distance);
								}
								AddIfNew (err, fireAdded, testedTypes);
							}
						}
					} // endpoint overlaps index element
				} // end foreach

				// Hier jetzt das GeoIndex-Wesen einsetzen
				ErrorGeoIndexElement idxElem
					= new ErrorGeoIndexElement (
						fwdPrevCoord, extendExamBox ? fwdCurrCoord : fwdPrevCoord,
						layerKey, objIdx, partIdx, fwdPrev, examBox);

				// Inserted after the queries, so this segment is never compared with itself.
				geoIndex.Add (idxElem);

				// Zero-length edges are left out of the gap and overlap set; they would add
				// nothing to the edge walk.
				if (gapOverlapIndex != null && layerType == Shared.LayerType.Polygon
					&& !fwdPrevCoord.Equals (fwdCurrCoord))
				{
					// create bbox for lines
					BoundingBox gapOverlapBBox = new BoundingBox (fwdPrevCoord);
					gapOverlapBBox.Extend (fwdCurrCoord);

					// search for opposite index element
					giList.Clear();
					// An edge running the opposite way, from the current point back to the
					// previous one, means two polygons share this border.
					gapOverlapIndex.GetStartingAt (fwdCurrCoord, giList);
					bool foundElement = true;
					foreach (ErrorGeoIndexElement gigi in giList)
					{
						Drawing.Point gigiP = gigi.Q;

						// remove line if opposite element found
						if (gigiP.Equals (fwdPrevCoord))
						{
							// Egal in welcher Reihenfolge die Punkte im Indexelement stehen,
							// wir schauen ob fwdPrevCoord den startwert hat
							gapOverlapIndex.Remove (gigi);
							foundElement = false;
							break;
						}
					}

					if (foundElement)
					{
						// add geo index element if no opposite element found
						idxElem.BoundingBox = gapOverlapBBox;
						// The edge is stored with a box around the edge itself, without the
						// distance buffer used for the other tests.
						gapOverlapIndex.Add (idxElem);
					}
				}

				fwdPrev = fwdVerIdx;
				fwdPrevCoord = fwdCurrCoord;

			} // end for i
        }

		/// <summary>
		/// Checks whether an object contains a vertex. The (x,y)-coordinates of the first
		/// vertex of a geometry part and the last vertex have to be identical for this method
		/// to be reliable.
		/// </summary>
		protected static bool ContainsVertex (IGeoObject go, Drawing.Point vertex, int partIndex)
		{
			// The check only searches the given part and returns false when the object has fewer
			// parts than partIndex.
			Drawing.Point[][] coords = go.GetCoords();
			if (partIndex < coords.Length)
				for (int i = 0; i < coords[partIndex].Length; i++)
					if (coords [partIndex][i].Equals (vertex)) return true;

			return false;
		}

		//BEI FLÄCHEN (CENTROID-LAGE)
		private void CheckCentroidOutside (
			Drawing.Point[][] coords, Drawing.Point centroid, int objIdx,
			bool fireAdded, ErrorTypes testedTypes)
        {
			// Only the centroid given by the geo object is tested; no new centroid is computed.
			if ((int)(testedTypes & ErrorTypes.CentroidOutsidePolygon) == 0)
				return;

			// needed for holes, because they count as inside an area, so there are two more polygon edges that are intersected by the X line
            bool inside = false;
            // Each part containing the centroid flips the state. Example: a centroid inside the
            // outer ring and inside one hole flips twice and ends outside, so an error is
            // reported.
            foreach (Drawing.Point [] polygon in coords)
				if (Shared.GeometryTools.PointInPolygon (centroid, polygon))
					inside = !inside;
            
			if (!inside)
			{
				EditorError err = new CentroidOutsideError (this, _nextId, objIdx);
				AddIfNew (err, fireAdded, testedTypes);
			}
        } // CheckCentroidOutside

        /// <summary>
        /// Compares the object with each candidate collected by the index tests and reports the
        /// pair when DuplicateObjectError.IsDuplicate accepts them.
        /// </summary>
        private void CheckDuplicates(
			Drawing.Point[][] coords, int objIdx,
			Dictionary <int, bool> duplicateCandidates,
			bool fireAdded, ErrorTypes testedTypes)
		{
            if ((int)(testedTypes & ErrorTypes.DuplicateObject) == 0)
                return;

            foreach (int candidate in duplicateCandidates.Keys)
            {
                // Candidates are indices in the work layer, because CheckPartAgainstIndex records
                // only elements of the same layer key.
                Interfaces.IGeoObject io = _layer.GetGeoObject_Unsorted_Impl (candidate);
                Drawing.Point [][] compareCoords = io.GetCoords();
                // coords are turned by RotateParts, so the candidate's parts are turned alike
                bool[] turned = null;
                // The object's own parts were reoriented before the checks, so a polygon
                // candidate's parts are reoriented the same way before comparing.
                if (_layer.Type == Shared.LayerType.Polygon)
                    RotateParts (compareCoords, null, ref turned);
                if (DuplicateObjectError.IsDuplicate(coords, compareCoords))
                {
                    EditorError err =
                        new DuplicateObjectError (
							this, _nextId,
							new Shared.PairOf <int> (objIdx, candidate));
                    AddIfNew (err, fireAdded, testedTypes);
                }
            }
        } // CheckDuplicates

        #region Gap and overlay detection part

        /// <summary>
        /// In this method the gap and overlay information is examined.
        /// The gapOverlapIndex geoIndex is walked like a graph: edge by edge is added
        /// to a list in which the polygon is built, at branches the edge with the smallest
        /// right hand angle is taken. If the polygon is closed, its edges are removed from the
        /// index and the polygon is examined as a possible gap or overlay.
        /// </summary>
        /// <param name="gapOverlapIndex">geoIndex to be examined for gaps and overlayes</param>
        /// <param name="bbox">boundingBox of all already checked elements, newly added area</param>
        /// <param name="testLayerInternal">indication to search inside the work layer</param>
        /// <param name="showProgress">false: no progressbars to be created(because LayerDraw cannot handle two)</param>
        private void CheckGapsOverlaps(ErrorGeoIndex gapOverlapIndex, BoundingBox bbox, bool testLayerInternal,
			bool fireAdded, ErrorTypes testedTypes, bool showProgress)
		{
            // Returns at once when gap/overlap errors are not tested.
            if ((int)(testedTypes & ErrorTypes.GapOrOverlap) == 0 &&
				(int)(testedTypes & ErrorTypes.GapOrOverlap) == 0 &&
                (int)(testedTypes & ErrorTypes.GapOrOverlap) == 0)
                // if there are no gap or overlap backend errors there is nothing to do
                return;

            // The edges of the ring being built, in the order walked.
            List<ErrorGeoIndexElement> edgeList = new List<ErrorGeoIndexElement>();
            List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
            List<ErrorGeoIndexElement> giIncoming = new List<ErrorGeoIndexElement>();
            // Maps each vertex reached in the current walk to the position in edgeList of the edge
            // that starts there, so a return to a vertex closes a ring from that position on.
            Dictionary<Drawing.Point, int> indexTable = new Dictionary<Drawing.Point, int>();
            // Boxes of all live work-layer objects, built once per call so
            // CheckGapsOverlaps_Polygon can find objects at a point quickly.
            Interfaces.GenericGeoIndex<int> layerObjectIndex = null;

            // precalculate geoIndex for layerInternal check
            if (testLayerInternal)
            {
                layerObjectIndex = new Interfaces.GenericGeoIndex<int>();
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                    if (!_layer.IsDeletedOrGrouped_Impl (i))
                        layerObjectIndex.Add(_layer.GetGeoObjectBox_Unsorted_Impl (i), i);
            }

			// Progress counts removed edges against the number of edges present at the start.
			int progressMaximum = gapOverlapIndex.Count;
			int progressValue = 0;
			Interfaces.EventProgressParam progressParam = null;
			if (showProgress)
			{
				Shared.Progress progress =
					new Shared.Progress ("Progress_CheckGapOverlap", 0, progressMaximum, 0);
				progressParam =
					_layer.Project.Backend.CreateProgress (progress);
				progressParam.FireStart();
			}
			try
			{
				// Each outer pass takes an edge, follows edges head to tail until a vertex
				// repeats, checks the ring found there and removes its edges. It runs until no
				// edges remain. The walk relies on the index holding closed rings, so that every
				// vertex reached has an outgoing edge.
				while (!gapOverlapIndex.IsEmpty)
				{
					#region BuildRegion
					// examine for a gap/overlap
					edgeList.Clear();
					indexTable.Clear();

					ErrorGeoIndexElement currentElement = gapOverlapIndex.GetFirst();
					// The first edge's start gets position 0 and its end position 1, matching the
					// positions of the next edges appended to edgeList.
					indexTable[currentElement.P] = 0;
					indexTable[currentElement.Q] = 1;

					// add root element
					edgeList.Add (currentElement);

					while (true)
					{
						if (showProgress)
						{
							progressParam.FireStep (progressValue);
							if (progressParam.Cancelled)
								throw new Shared.TransactionCancelledException();
						}

						giList.Clear();
						// All edges whose start is the end of the current edge are the possible
						// next steps.
						gapOverlapIndex.GetStartingAt (currentElement.Q, giList);

						// examine path search angle
						if (giList.Count > 1)
						{
							// At a branch, the continuation with the smallest angle returned by
							// CalcRightHandAngle is taken, which keeps the walk on the tightest
							// ring. An edge coming into the vertex at a smaller angle (or along the
							// same edge) claims the next continuation after it, so the rings found
							// do not cross.
							giIncoming.Clear();
							gapOverlapIndex.GetOverlapping (new BoundingBox (currentElement.Q), giIncoming);
							double[] angles = new double[giList.Count];
							for (int i = 0; i < giList.Count; i++)
								angles[i] = CalcRightHandAngle (
									currentElement.P, currentElement.Q, giList[i].Q);
							int selected = 0;
							double minimum = Double.PositiveInfinity;
							for (int i = 0; i < giList.Count; i++)
							{
								double angle = angles[i];

								// Outgoing edges at a smaller angle lower the count and incoming
								// edges that arrive at a smaller angle raise it. A candidate is
								// free when the counts match. Example: one other incoming edge at
								// a smaller angle and outgoing edges at angles 1 and 2 give 1 for
								// the first and 0 for the second, so the second is taken.
								int claimed = 0;
								for (int j = 0; j < giList.Count; j++)
									if (angles[j] < angle || angles[j] == angle && j < i)
										claimed--;
								// The current edge itself is excluded; an incoming edge that comes
								// from the same point as the current one always counts as arriving
								// at a smaller angle.
								foreach (ErrorGeoIndexElement other in giIncoming)
									if (other.Q.Equals (currentElement.Q) && !other.Equals (currentElement) &&
										(other.P.Equals (currentElement.P) ||
										 CalcRightHandAngle (currentElement.P, currentElement.Q, other.P) < angle))
										claimed++;

								// If no candidate is free, the first one in giList is taken.
								if (claimed == 0 && angle < minimum)
								{
									minimum = angle;
									selected = i;
								}
							}
							currentElement = giList [selected];
						}
						else
							currentElement = giList [0];

						// connect edges
						edgeList.Add (currentElement);
						// Reaching a vertex already in the walk closes a ring; the edges before
						// that vertex's position stay in the index and are walked again in a later
						// pass.
						if (indexTable.ContainsKey (currentElement.Q))
						{
							// Only the ring is passed on, from the repeated vertex's position to
							// the end of edgeList.
							CheckGapsOverlaps_Polygon (edgeList, indexTable[currentElement.Q],
													   bbox, testLayerInternal, fireAdded, testedTypes,
													   layerObjectIndex);

							// remove found polygon from list
							for (int i = indexTable [currentElement.Q]; i < edgeList.Count; i++)
							{
								gapOverlapIndex.Remove (edgeList[i]);
								progressValue++;
							}
							break;
						}
						else
							indexTable [currentElement.Q] = edgeList.Count;
					}
					#endregion
				} // while
			}
			finally
			{
				if (showProgress)
					progressParam.FireReset();
			}
		} // CheckGapsOverlaps

        //FindingSuccessor finds the next vertex with minimum angle using the right hand rule
        //CalcRightHandAngle Methode bestimmt den rechtsdrehenden Winkel der zwischen den Verbindungsstrecken
        //PointPrev nach aktPunkt und aktPunkt nach PointNext auftritt. 
        //in rechts drehender Winkel innerhalb folgender Berechnungen auftritt in ( 0...2Pi) 
        private double CalcRightHandAngle(Drawing.Point comingFrom, Drawing.Point vertex, Drawing.Point goingTo)
        {
            // The first vector points along the incoming edge, the second from goingTo back to the
            // vertex, against the outgoing edge.
            double dverx = (double)vertex.X - (double)comingFrom.X;
            double dvery = (double)vertex.Y - (double)comingFrom.Y;
            double dservx = (double)vertex.X - (double)goingTo.X;
            double dservy = (double)vertex.Y - (double)goingTo.Y;
            // The angle turning the first vector clockwise onto the second. Example:
            // (0,0)→(1,0)→(2,0) gives vectors (1,0) and (-1,0), so the angle is π; a left turn
            // gives less, a right turn more, and an edge back to comingFrom 2π.
            double angle = -Math.Atan2(dverx * dservy - dvery * dservx, dverx * dservx + dvery * dservy);
            // The result lies in (0, 2π]. A result of 0 becomes 2π, so going straight back is the
            // largest angle and is picked last.
            if (angle <= 0)
                angle = 2 * Math.PI + angle;

            return angle;
        }

        // examines if the gaps/overlays are valid
        private void CheckGapsOverlaps_Polygon (
        	List <ErrorGeoIndexElement> edgeList, int startIndex,
        	BoundingBox bbox, bool testLayerInternal,
        	bool fireAdded, ErrorTypes testedTypes,
        	Interfaces.GenericGeoIndex <int> layerObjectIndex)
        {
            // The ring's vertices are the start points of its edges, in walk order.
            Drawing.Point[] goGeom = new Drawing.Point[edgeList.Count - startIndex];
            // Distinct object and part pairs on the ring; a single pair means the whole ring comes
            // from one part of one object. The layer key is not part of this key.
            Dictionary <Shared.PairOf <int>, bool> objIndices =
				new Dictionary <Shared.PairOf <int>, bool>();

            //first check if the Bounding Box lies within the actual added area
            int idx;
            for (idx = 0; idx < goGeom.Length; idx++)
            {
                goGeom [idx] = edgeList [startIndex + idx].P;
                objIndices [new Shared.PairOf <int>
				    (edgeList [startIndex + idx].ObjectIndex,
				     edgeList [startIndex + idx].PartIndex)] = true;
            }
            BoundingBox boundingBox = new BoundingBox (goGeom);

            // Rings outside the area being checked are ignored; the full scan passes the whole
            // earth.
            if (!bbox.Overlaps (boundingBox))
                return;

			if (testLayerInternal)
            {
                //find a point inside the polygon, PolygonCentroid may yield
                //a point outside if the polygon is not convex
                Drawing.Point centroid =
					Shared.GeometryTools.PolygonCentroid (goGeom);

				// Up to 100 random points inside the ring's box are tried. If none lies in the
				// ring, the last random point is used anyway.
				int retry = 0;
                while (!Shared.GeometryTools.PointInPolygon (centroid, goGeom))
                {
                    centroid = boundingBox.GetRandomPoint();
                    retry++;
                    if (retry >= 100)
                        break;
                }

                // A clockwise ring must lie inside at least two work-layer objects before anything
                // is reported for it; a counter-clockwise ring goes to the branch below.
                if (Shared.GeometryTools.RunsClockwise (goGeom))
                {
                    //find all objects of the layer that contain the centroid
                    List <int> testGeom = new List<int>();
                    // Objects whose box contains the interior point; the loop below tests whether
                    // the point is really inside each of them.
                    layerObjectIndex.GetOverlapping (new BoundingBox (centroid), testGeom);

                    Dictionary<Shared.PairOf <int>, Drawing.Point[]> possibleAreas =
					    new Dictionary <Shared.PairOf <int>, Drawing.Point[]>();
                    foreach (int objIdx in testGeom)
                    {
                        // Check if its in the Centroid, NOT if it overlaps
                        // check if there are objects that lay inside the gap/overlap (if not it is the external border)

                        // Find the smallest part of the object containing the centroid
					    Interfaces.IGeoObject io =
                            _layer.GetGeoObject_Unsorted_Impl (objIdx);
                        Drawing.Point[][] ioCoords = io.GetCoords();

                        bool inside = false;
                        int outerPart = -1;
					    double smallestArea = double.PositiveInfinity;
					    for (int i = 0; i < ioCoords.Length; i++)
					    {
                            // Containment toggles per part so that a point in a hole counts as
                            // outside, while the smallest containing part is remembered.
                            if (Shared.GeometryTools.PointInPolygon (centroid, ioCoords [i]))
						    {
							    inside = !inside;
							    double area =
								    Shared.GeometryTools.PolygonArea (ioCoords [i]);
							    if (area < smallestArea)
							    {
								    smallestArea = area;
								    outerPart = i;
							    }
						    }
					    }

                        if (inside)
                            possibleAreas[new Shared.PairOf<int>(objIdx, outerPart)] = ioCoords[outerPart];

                        // Two containing objects are enough; the search stops there.
                        if (possibleAreas.Count > 1)
                            break;
                    }

                    // With fewer than two containing objects the ring is not inside any overlap,
                    // so nothing is reported.
                    if (possibleAreas.Count < 2)
                        return;

                    // The centroid of the outline around overlapping objects may lie in their
                    // overlap; every corner of an overlap lies in two objects, while that outline
                    // has corners in one object only.
                    foreach (Drawing.Point corner in goGeom)
                    {
                        testGeom.Clear();
                        layerObjectIndex.GetOverlapping (new BoundingBox (corner), testGeom);
                        int containing = 0;
                        foreach (int objIdx in testGeom)
                        {
                            Drawing.Point[][] ioCoords = _layer.GetGeoObject_Unsorted_Impl (objIdx).GetCoords();
                            // A corner of a part counts as inside, and holes toggle.
                            bool inside = false;
                            foreach (Drawing.Point[] part in ioCoords)
                            {
                                // A corner that is a vertex of a part counts as inside that
                                // object, since PointInPolygon alone may not count boundary
                                // points.
                                if (Array.IndexOf (part, corner) >= 0)
                                {
                                    inside = true;
                                    break;
                                }
                                if (Shared.GeometryTools.PointInPolygon (corner, part))
                                    inside = !inside;
                            }
                            if (inside)
                                containing++;
                        }
                        // A single corner lying in fewer than two objects stops the check without
                        // any error.
                        if (containing < 2)
                            return;
                    }

				    // A ring made from one part of one object, lying inside another object's part,
				    // is tested as an enclave first.
				    if (objIndices.Count == 1)
				    {
					    int iiidx = -1;
					    int iiiidx = -1;
					    int id = edgeList [startIndex].ObjectIndex;
					    int pidx = edgeList [startIndex].PartIndex;
					    Drawing.Point[] emptyHole = null;
					    // The last containing object other than the ring's own object gives the
					    // part that may enclose the ring.
					    foreach (Shared.PairOf <int> index in possibleAreas.Keys)
					    {
						    if (id != index [0])
						    {
							    iiidx = index [0];
							    iiiidx = index [1];
							    emptyHole = possibleAreas [index];
						    }
					    }

					    // emptyHole should have a bigger area than the original polygon
					    // else it is only a "hole" of an area
					    float originalArea =
						    (float)Math.Abs (Shared.GeometryTools.PolygonArea (goGeom));
					    float emptyHoleArea =
						    (float)Math.Abs (Shared.GeometryTools.PolygonArea (emptyHole));
					    // The ring is not an enclave when its area is larger than the enclosing
					    // part's.
					    if (originalArea > emptyHoleArea)
						    return;

					    // every point of orig must lay insed emptyHole
					    bool insideEmpty = true;
					    foreach (Drawing.Point point2d in goGeom)
						    if (!Shared.GeometryTools.PointInPolygon (point2d, emptyHole))
						    {
							    insideEmpty = false;
							    break;
						    }
					    // An enclave is reported only when every ring vertex lies inside the
					    // enclosing part; otherwise a gap/overlap error follows.
					    if (insideEmpty)
					    {
						    EditorError err = new InvalidEnclaveError (
							    this, _nextId, id, pidx, iiidx, iiiidx);
						    AddIfNew (err, fireAdded, testedTypes);
						    return;
					    }
				    }

				    Dictionary <Shared.PairOf <int>, bool> involvedObjects =
					    new Dictionary <Shared.PairOf <int>, bool>();
				    // Involved objects are the distinct layer and object pairs of the ring's
				    // edges.
				    for (int i = startIndex; i < edgeList.Count; i++)
					    involvedObjects [new Shared.PairOf <int>
						    (edgeList [i].LayerKey, edgeList [i].ObjectIndex)] = true;
				    Shared.PairOf <int>[] involvedObjectsArray =
					    new Shared.PairOf <int> [involvedObjects.Count];
				    involvedObjects.Keys.CopyTo (involvedObjectsArray, 0);
				    EditorError err2 =
					    new GapOverlapError (
						    this, _nextId, involvedObjectsArray, goGeom);
				    AddIfNew (err2, fireAdded, testedTypes);
                }
                else
                {
					// a polygon of a single object lying inside another part of the same object
					// is an empty hole
					if (objIndices.Count == 1)
					{
					// The absolute area is used so that the ring's orientation does not change the
					// comparison.
					float areaSmall = (float)Math.Abs (Shared.GeometryTools.PolygonArea (goGeom));

						Interfaces.IGeoObject io =
							_layer.GetGeoObject_Unsorted_Impl (edgeList[startIndex].ObjectIndex);
						Drawing.Point[][] ioCoords = io.GetCoords();
						int oucha = -1;
						double oarea = Double.PositiveInfinity;
					for (int i = 0; i < ioCoords.Length; i++)
					{
							// The ring's own part is skipped; only other parts of the same object
							// around the interior point are considered.
							if (i != edgeList[startIndex].PartIndex
							    && Shared.GeometryTools.PointInPolygon (centroid, ioCoords [i]))
							{
								double fArea =
									Shared.GeometryTools.PolygonArea (ioCoords [i]);
								// Parts smaller than the ring cannot enclose it; the smallest part
								// that is large enough is kept.
								if (fArea < areaSmall)
									continue;
								if (fArea < oarea)
								{
									oarea = fArea;
									oucha = i;
								}
							}
						}

						if (oucha >= 0)
						{
							// every point of orig must lay inside emptyHole
							bool insideEmpty = true;
							foreach (Drawing.Point point2d in goGeom)
								if (!Shared.GeometryTools.PointInPolygon (point2d, ioCoords [oucha]))
								{
									insideEmpty = false;
									break;
								}
							// A hole lying completely inside another part of the same object is
							// reported as an empty hole instead of a gap.
							if (insideEmpty)
							{
								EditorError err = new EmptyHoleError (
									this, _nextId, edgeList [startIndex].ObjectIndex,
											edgeList[startIndex].PartIndex);
								AddIfNew (err, fireAdded, testedTypes);
								return;
							}
						}
					}

					Dictionary <Shared.PairOf <int>, bool> involvedObjects =
						new Dictionary <Shared.PairOf <int>, bool>();
					for (int i = startIndex; i < edgeList.Count; i++)
						involvedObjects [new Shared.PairOf <int>
							(edgeList [i].LayerKey, edgeList [i].ObjectIndex)] = true;
					Shared.PairOf <int>[] involvedObjectsArray =
						new Shared.PairOf <int> [involvedObjects.Count];
					involvedObjects.Keys.CopyTo (involvedObjectsArray, 0);
					EditorError err2 =
						new GapOverlapError (
							this, _nextId, involvedObjectsArray, goGeom);
					AddIfNew (err2, fireAdded, testedTypes);
				}
			}
			else
			{
				// Without internal testing every ring becomes a gap/overlap error, with no
				// containment tests.
				Dictionary <Shared.PairOf <int>, bool> involvedObjects =
					new Dictionary <Shared.PairOf <int>, bool>();
				for (int i = startIndex; i < edgeList.Count; i++)
					involvedObjects [new Shared.PairOf <int>
						(edgeList [i].LayerKey, edgeList [i].ObjectIndex)] = true;
				Shared.PairOf <int>[] involvedObjectsArray =
					new Shared.PairOf <int> [involvedObjects.Count];
				involvedObjects.Keys.CopyTo (involvedObjectsArray, 0);
				EditorError err2 =
					new GapOverlapError (
						this, _nextId, involvedObjectsArray, goGeom);
				AddIfNew (err2, fireAdded, testedTypes);
			} // end testLayerInternal
		}

		#endregion

		// fireAdded is true when errors are rechecked after changes of the layers
		private void AddIfNew (
			EditorError err, bool fireAdded, ErrorTypes testedTypes)
        {
			// ignore errors of untested types
			if ((testedTypes & err.Type) == 0)
				return;

			// Errors are matched by type and IsIdentical, so the same problem found twice is
			// stored once.
			EditorError dbl = FindInList (err);
            if (dbl == null)
            {
                // A new intersection error is compared with stored intersection errors of the same
                // objects: a longer stored error is replaced by the new one, and a stored error
                // that is not longer keeps the new one out.
                if (err.Type == ErrorTypes.Intersection || err.Type == ErrorTypes.Intersection)
                {
                    bool addIt = true;

					//	comparison earlier when an error can be deleted
					//  means a shorter error is added
					for (int i = _errorList.Count - 1; i >= 0; i--)
						if (err.Type == _errorList[i].Type)
						{
							EditorError errl = (EditorError)_errorList[i];
                            // Errors with a different first involved object or a different number
                            // of involved objects are not compared.
                            if (err.InvolvedObjects.Length == errl.InvolvedObjects.Length &&
								err.InvolvedObjects[0].Equals(errl.InvolvedObjects[0]))
							{
								if (err.InvolvedObjects.Length == 2 && !err.InvolvedObjects[1].Equals(errl.InvolvedObjects[1]))
									continue;

								if (err.IsShorter(errl))
								{
									// Removed even during InitErrorList; the loop goes backwards,
									// so removing position i does not move the positions still to
									// be visited.
									_errorList.RemoveAt(i);
									// _nextId is left as it is when a longer intersection error is
									// replaced. It is stepped up when the shorter one is added,
									// because that error already uses the current value.
									FireRemoved(i);
								}
								else
								{
									// One stored error that is not longer is enough to reject the
									// new one.
									addIt = false;
									break;
								}
							}
						}

                    if (addIt)
                    {
                        // The new error already carries the current _nextId, so the counter is
                        // stepped up only after it has been stored.
                        _errorList.Add (err);
                        _nextId++;
                        if (fireAdded)
                            FireAdded (_errorList.Count - 1);
                    }
                }
                else
                {
                    _errorList.Add (err);
                    _nextId++;
                    if (fireAdded)
                        FireAdded (_errorList.Count - 1);
                }
            }
            else if (dbl.UsesMarkAndDelete)
            {
                // keep the error a little bit longer until its proven false
                dbl.MarkedForDeletion = false;
            }
        } // AddIfNew

        /// <summary>
        /// Linear search, so each add costs a pass over the list; the maximum error count bounds
        /// this during InitErrorList.
        /// </summary>
        private EditorError FindInList (EditorError err)
        {
            foreach (EditorError e in _errorList)
                if (e.Type == err.Type && e.IsIdentical (err))
                    return e;

            return null;
        } // FindInList

        #region Disposable test

        ~ErrorTracker()
        { 
            // Detaches the listeners if Dispose was not called.
            if (!_disposed)
                Dispose();
        }
        
        /// <summary>
        /// Detaches the work-layer listener and every reference-layer listener from the EventHub,
        /// then suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _layerListener.Detach();
            foreach (RefLayerData bl in _refLayers.Values)
                bl.Delegate.Detach();
            GC.SuppressFinalize(this);
            _disposed = true;
        }

        #endregion

        #region Reference layers

        /// <summary>
        /// Keyed by layer key, so each reference layer is registered once; the iteration order of
        /// this dictionary is the order of the ReferenceLayers getter and of the reference checks.
        /// </summary>
        private Dictionary<string, RefLayerData> _refLayers = new Dictionary<string, RefLayerData>();

        public ILayer [] ReferenceLayers
        {
            get
            {
                // Builds a new array on each read, so changing it does not change the tracked set.
                ILayer[] result = new ILayer[_refLayers.Count];
                int idx = 0;
                foreach (RefLayerData box in _refLayers.Values)
                    result[idx++] = box.Layer;
                return result;
            }
            // Replaces the whole set: old listeners are detached first. Every entry must be a
            // Backend.Layer, because the result of the as-cast is used without a null check.
            // Errors already in the list are left as they are.
            set
            {
                // remove old handlers
				foreach (RefLayerData rld in _refLayers.Values)
					rld.Delegate.Detach();

                _refLayers.Clear();

                foreach (ILayer l in value)
                {
                    Backend.Layer bl = l as Backend.Layer;
                    // Layers with the same base layer as the work layer are not used as
                    // references.
                    if (bl.BaseLayer == _layer.BaseLayer)
                        continue;

					string key = bl.Key;
					if (_refLayers.ContainsKey (key))
						continue;

                    // No indices callback is given, so a reference layer change only triggers a
                    // recheck of the changed area. bl is declared inside the loop body, so each
                    // delegate captures its own layer.
                    LayerChangeListener handler = new LayerChangeListener(bl,
                        delegate(BoundingBox bbox)
                        {
                            RefLayerBBoxChanged (bbox, bl);
                        }, null);
                    _refLayers[key] = new RefLayerData (bl, handler);
                }
            }
        }

        /// <summary>
        /// Pairs a reference layer with the listener that has to be detached when the set changes
        /// or the tracker is disposed.
        /// </summary>
        private struct RefLayerData
        {
            public Backend.Layer Layer;
            public LayerChangeListener Delegate;

            public RefLayerData(Backend.Layer layer, LayerChangeListener handler)
            {
                this.Layer = layer;
                this.Delegate = handler;
            }
        } // struct RefLayerData

        /// <summary>
        /// Hands on the changes a layer reports through the EventHub: the indices of the changed
        /// objects, then the box they covered before and after the change.
        /// </summary>
        private class LayerChangeListener
        {
            private Backend.Layer _layer;
            /// <summary>
            /// Called with the union of the boxes before and after a change.
            /// </summary>
            private Action<BoundingBox> _boxChanged;
            /// <summary>
            /// May be null; reference layers pass null and get only box callbacks.
            /// </summary>
            private Action<int[]> _indicesChanged;
            /// <summary>
            /// Collects the boxes reported by events sent before a change, until the matching event
            /// after the change arrives.
            /// </summary>
            private BoundingBox _boxBefore = BoundingBox.CreateEmptyBoundingBox();

            public LayerChangeListener(Backend.Layer layer, Action<BoundingBox> boxChanged, Action<int[]> indicesChanged)
            {
                _layer = layer;
                _boxChanged = boxChanged;
                _indicesChanged = indicesChanged;
                // Geometry changes and object changes go to the same handler.
                Backend.EventHub.Register(Handle, layer, Backend.EventHub.EventType.GeometryChanged);
                Backend.EventHub.Register(Handle, layer, Backend.EventHub.EventType.ObjectsChanged);
            }

            public void Detach()
            {
                Backend.EventHub.Deregister(Handle, _layer, Backend.EventHub.EventType.GeometryChanged);
                Backend.EventHub.Deregister(Handle, _layer, Backend.EventHub.EventType.ObjectsChanged);
            }

            /// <summary>
            /// Takes the object range from the first event argument; events without one are
            /// ignored. The range is clamped to existing physical indices, and deleted or grouped
            /// objects count as changed but add no box.
            /// </summary>
            private void Handle(Backend.Transaction ta, Backend.IEventSource sender, Backend.EventHub.EventType type, bool postEvent, object[] args)
            {
                if (args.Length == 0 || !(args[0] is Backend.EventHub.ObjectRange))
                    return;
                Backend.EventHub.ObjectRange range = (Backend.EventHub.ObjectRange)args[0];
                List<int> indices = new List<int>();
                BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
                for (int i = Math.Max(0, range.FromUnsorted); i <= range.ToUnsorted && i < _layer.PhysicalObjectCount_Impl; i++)
                {
                    indices.Add(i);
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                        box.Merge(_layer.GetGeoObjectBox_Unsorted_Impl(i));
                }
                // The event before the change gives the old box; the one after reports both.
                if (!postEvent)
                {
                    // Before the change only the old box is kept; the callbacks wait for the event
                    // after the change.
                    _boxBefore.Merge(box);
                    return;
                }
                // The indices callback runs before the box callback.
                if (_indicesChanged != null)
                    _indicesChanged(indices.ToArray());
                // The callback box covers both old and new positions. Example: an object moved
                // from box A to box B reports A before the change and B after it, so the callback
                // gets A merged with B.
                box.Merge(_boxBefore);
                // Reset so the next change starts with an empty old box.
                _boxBefore = BoundingBox.CreateEmptyBoundingBox();
                if (!box.IsEmpty())
                    _boxChanged(box);
            }
        }

        private LayerChangeListener _layerListener;

        #endregion // Reference Layers 

        #region Change handlers

        /// <summary>
        /// First marks or drops every error that involves a changed object of the work layer. When
        /// updating on the fly or autocorrecting, it then reruns the per-object checks, hands the
        /// changed area to the area checks, and removes marked errors that were not confirmed
        /// again.
        /// </summary>
        private void WorkLayerIndexChanged (int[] objectIndices)
        {
            int layerKey = Shared.Tools.GetIntKey (_layer.Key);

            // mark or remove the errors of the changed objects
            for (int i = _errorList.Count - 1; i >= 0; i--)
            {
                EditorError err = _errorList [i] as EditorError;
                bool involved = false;
                foreach (Shared.PairOf <int> pair in err.InvolvedObjects)
                {
                    // Only involvement pairs whose layer key is the work layer's count; pair[1] is
                    // the object index.
                    if (pair [0] == layerKey)
                    {
                        foreach (int objIdx in objectIndices)
                            if (pair [1] == objIdx)
                            {
                                involved = true;
                                break;
                            }
                        if (involved)
                            break;
                    }
                }
                if (involved)
                {
                    // Mark-and-delete errors stay in the list until a recheck either confirms them
                    // through AddIfNew or the final sweep removes them; other errors are tested at
                    // once with StillValid.
                    if (err.UsesMarkAndDelete)
                        err.MarkedForDeletion = true;
                    else if (!err.StillValid())
                    {
                        _errorList.RemoveAt (i);
                        FireRemoved (i);
                    }
                }
            }

            // Without on-the-fly updating, marked errors stay in the list with their mark until a
            // later pass.
            if (!_session.Facade.Preferences.UpDateOnTheFly && !_autoCorrectMode)
                return;

            double minSinAngle = Math.Sin (_session.Facade.Preferences.MinimumAngle / 180.0 * Math.PI);
            ErrorTypes testedErrors = _session.Facade.Preferences.TestedErrorTypes;

            int minVertexCount = 0;
            switch (_layer.Type)
            {
                case Shared.LayerType.Point:
                    minVertexCount = 1;
                    break;
                case Shared.LayerType.LineLayer:
                    minVertexCount = 2;
                    break;
                case Shared.LayerType.Polygon:
                    minVertexCount = 3;
                    break;
            }

            double maxDistance = _session.Facade.Preferences.MaximumDistance;

            BoundingBox changedBBox = BoundingBox.CreateEmptyBoundingBox();
            foreach (int objIdx in objectIndices)
            {
                // Indices from the event may be deleted, grouped or beyond the current count;
                // those are skipped.
                if (objIdx < 0 || objIdx >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl (objIdx))
                    continue;
                if (_testedObjects != null && Array.BinarySearch<int> (_testedObjects, objIdx) < 0)
                    continue;

                changedBBox.Merge (_layer.GetGeoObjectBox_Unsorted_Impl (objIdx));
                IGeoObject go = _layer.GetGeoObject_Unsorted_Impl (objIdx);

                if (CheckEmptyObject (objIdx, go, true, testedErrors))
                    continue;

                Drawing.Point[][] coords = go.GetCoords();
                // The parts are not reoriented here, so every rotated flag stays false and indices
                // are reported as stored.
                bool[] rotated = new bool [coords.Length];

                for (int partIdx = 0; partIdx < coords.Length; partIdx++)
                {
                    if (CheckDegeneratedPart (coords [partIdx], minVertexCount, objIdx, partIdx, true, testedErrors))
                        continue;

                    if (_layer.Type == Shared.LayerType.LineLayer
                        || _layer.Type == Shared.LayerType.Polygon)
                    {
                        CheckDuplicateVertices (coords [partIdx], objIdx, true, testedErrors);
                        CheckAcuteAngles (coords [partIdx], minSinAngle, objIdx, partIdx, true, testedErrors, rotated [partIdx]);
                        CheckVerticesTooWide (coords [partIdx], maxDistance, objIdx, partIdx, true, testedErrors, rotated [partIdx]);
                    }
                }

                if (_layer.Type == Shared.LayerType.Polygon)
                    CheckCentroidOutside (coords, go.Centroid, objIdx, true, testedErrors);
            }

            // The index tests, duplicates and gaps for the changed area run through the same path
            // as a box change. CheckBoundingBox marks the errors in that area again and does its
            // own sweep.
            WorkLayerBBoxChanged (changedBBox);

            // remove errors that were not confirmed again
            for (int i = _errorList.Count - 1; i >= 0; i--)
            {
                EditorError err = _errorList [i] as EditorError;
                if (err.UsesMarkAndDelete && err.MarkedForDeletion)
                {
                    _errorList.RemoveAt (i);
                    FireRemoved (i);
                }
            }
        } // WorkLayerIndexChanged

        /// <summary>
        /// A work-layer box change rechecks the area with the work layer as the calling layer.
        /// </summary>
        private void WorkLayerBBoxChanged (BoundingBox bbox)
        {
            CheckBoundingBox (bbox, _layer);
        }

        /// <summary>
        /// A reference layer's box change rechecks the area with that layer as the calling layer,
        /// so only errors involving it are marked.
        /// </summary>
        private void RefLayerBBoxChanged (BoundingBox bbox, Backend.Layer refLayer)
        {
            CheckBoundingBox (bbox, refLayer);
        }

        /// <summary>
        /// Rechecks one changed area. It marks or drops errors in the area that involve the calling
        /// layer, rebuilds a local index from the reference layers and the work-layer objects in
        /// the area, and reruns the index, line gap, gap/overlap and inter-layer checks with
        /// events. Then it sweeps out marked errors that were not confirmed again.
        /// </summary>
        private void CheckBoundingBox (BoundingBox bbox, Backend.Layer callingLayer)
        {
            // Intersect changes the box passed in; after this it is the part of the change inside
            // the tested area, and an empty result means nothing to do.
            bbox.Intersect (_testedBBox);
            if (bbox.IsEmpty())
                return;

            int layerKey = Shared.Tools.GetIntKey (_layer.Key);
            int callingKey = Shared.Tools.GetIntKey (callingLayer.Key);

            // mark or remove the errors of the calling layer in the changed area
            for (int i = _errorList.Count - 1; i >= 0; i--)
            {
                EditorError err = _errorList [i] as EditorError;
                // Errors whose box does not overlap the area are kept unchanged.
                if (!err.BoundingBox.Overlaps (bbox))
                    continue;

                bool notInvolved = true;
                foreach (Shared.PairOf <int> pair in err.InvolvedObjects)
                    if (pair [0] == callingKey)
                    {
                        notInvolved = false;
                        break;
                    }
                if (notInvolved)
                    continue;

                if (err.UsesMarkAndDelete)
                    err.MarkedForDeletion = true;
                else if (!err.StillValid())
                {
                    _errorList.RemoveAt (i);
                    FireRemoved (i);
                }
            }

            if (!_session.Facade.Preferences.UpDateOnTheFly && !_autoCorrectMode)
                return;

            List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
            float minDistance = (float) _session.Facade.Preferences.MinimumDistance;
            float minLineDistance = (float) _session.Facade.Preferences.MinimumLineEndDistance;
            ErrorTypes testedErrors = _session.Facade.Preferences.TestedErrorTypes;
            ErrorGeoIndex geoIndex = new ErrorGeoIndex();
            Dictionary<int, bool> duplicateCandidates = new Dictionary<int, bool>();

            ErrorGeoIndex gapOverlapIndex = null;
            // The gap and overlap walk runs only when the work layer itself changed.
            if (_layer.Type == Shared.LayerType.Polygon && callingLayer == _layer &&
                (testedErrors & ErrorTypes.GapOrOverlap) != 0)
            {
                gapOverlapIndex = new ErrorGeoIndex();
            }

            foreach (RefLayerData rlData in _refLayers.Values)
            {
                Backend.Layer rl = rlData.Layer;
                // No progress bars are shown during change handling.
                AddOverlappingObjects (rl, bbox, geoIndex, false);
            }

            // Loose line ends are searched again in the area, with the same counting as in
            // InitErrorList.
            if (_layer.Type == Shared.LayerType.LineLayer)
            {
                ErrorGeoIndex lineGapIndex = new ErrorGeoIndex();
                Dictionary<Drawing.Point, int> pointCounter = new Dictionary<Drawing.Point, int>();
                List<ErrorGeoIndexElement> possibleSinglePoints = new List<ErrorGeoIndexElement>();
                foreach (RefLayerData rlData in _refLayers.Values)
                {
                    Backend.Layer rl = rlData.Layer;
                    if (rl.Type == Shared.LayerType.LineLayer)
                        AddPoints (rl, bbox, lineGapIndex, pointCounter, false);
                }

                List<Drawing.Point> singlePoints = new List<Drawing.Point>();
                possibleSinglePoints.Clear();
                AddPoints (_layer, bbox, lineGapIndex, possibleSinglePoints, pointCounter, false);
                foreach (ErrorGeoIndexElement gi in possibleSinglePoints)
                    if (pointCounter [gi.P] == 1)
                        singlePoints.Add (gi.P);

                CheckLineGaps (singlePoints.ToArray(), lineGapIndex, minLineDistance, true, testedErrors);
            }

            // objects of the work layer in the changed area
            Dictionary<int, bool> overlappingObjects = new Dictionary<int, bool>();
            // All work-layer objects in the area are checked against one another, since each is
            // added to the local index after being checked.
            for (int objIdx = 0; objIdx < _layer.PhysicalObjectCount_Impl; objIdx++)
            {
                if (_layer.IsDeletedOrGrouped_Impl (objIdx))
                    continue;

                BoundingBox objBox = _layer.GetGeoObjectBox_Unsorted_Impl (objIdx);
                if (!objBox.Overlaps (bbox))
                    continue;
                if (_testedObjects != null && Array.BinarySearch<int> (_testedObjects, objIdx) < 0)
                    continue;

                overlappingObjects [objIdx] = true;
                IGeoObject go = _layer.GetGeoObject_Unsorted_Impl (objIdx);
                Drawing.Point[][] coords = go.GetCoords();
                bool[] rotated = new bool [coords.Length];
                // Parts are reoriented only when edges are collected for the gap walk; otherwise
                // the rotated flags stay false.
                if (gapOverlapIndex != null)
                    RotateParts (coords, null, ref rotated);

                duplicateCandidates.Clear();
                for (int partIdx = 0; partIdx < coords.Length; partIdx++)
                    CheckPartAgainstIndex (coords [partIdx], minDistance, geoIndex,
                                           duplicateCandidates, giList, gapOverlapIndex,
                                           layerKey, objIdx, partIdx, _layer.Type, true,
                                           testedErrors, rotated [partIdx]);

                // Duplicates are checked only when the work layer itself changed.
                if (callingLayer == _layer)
                    CheckDuplicates (coords, objIdx, duplicateCandidates, true, testedErrors);
            }

            // The walk is limited to rings that overlap the changed area.
            if (gapOverlapIndex != null)
                CheckGapsOverlaps (gapOverlapIndex, bbox, true, true, testedErrors, false);

            if (_layer.Type == Shared.LayerType.Polygon &&
                ((testedErrors & ErrorTypes.GapOrOverlap) != 0 || (testedErrors & ErrorTypes.Hierarchy) != 0))
            {
                // A work-layer change compares with all polygon reference layers; a polygon
                // reference layer change compares with that layer only.
                if (callingLayer == _layer)
                {
                    List<Backend.Layer> refLayer = new List<Backend.Layer>();
                    foreach (RefLayerData rlData in _refLayers.Values)
                        if (rlData.Layer.Type == Shared.LayerType.Polygon)
                            refLayer.Add (rlData.Layer);
                    CheckInterlayerGaps (refLayer.ToArray(), overlappingObjects, bbox, true, testedErrors);
                }
                else if (callingLayer.Type == Shared.LayerType.Polygon)
                {
                    CheckInterlayerGaps (new Backend.Layer[] { callingLayer }, overlappingObjects, bbox, true, testedErrors);
                }
            }

            // remove errors that were not confirmed again
            for (int i = _errorList.Count - 1; i >= 0; i--)
            {
                EditorError err = _errorList [i] as EditorError;
                if (err.UsesMarkAndDelete && err.MarkedForDeletion)
                {
                    _errorList.RemoveAt (i);
                    FireRemoved (i);
                }
            }
        } // CheckBoundingBox

        #endregion

        #region Line gaps and interlayer gaps

        /// <summary>
        /// For each loose line end it finds the nearest vertex, in the index, that is closer than
        /// minLineDistance, belongs to another part and is not reached through the other end of the
        /// start line, and reports the pair as a line gap.
        /// </summary>
        private void CheckLineGaps (
            Drawing.Point[] singlePoints, ErrorGeoIndex geoIndex, float minLineDistance,
            bool fireAdded, ErrorTypes testedTypes)
        {
            for (int i = 0; i < singlePoints.Length; i++)
            {
                Drawing.Point singlePoint = singlePoints [i];
                // The search box is the end point buffered by the line-end distance.
                BoundingBox searchBox = BoundingBox.CreateBuffer (singlePoint, minLineDistance);
                List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
                geoIndex.GetOverlapping (searchBox, giList);

                ErrorGeoIndexElement start = new ErrorGeoIndexElement();
                ErrorGeoIndexElement nearest = new ErrorGeoIndexElement();
                bool found = false;
                // Only vertices closer than the limit can become the nearest one, and each
                // accepted vertex lowers the limit to its own distance.
                float nearestDistance = minLineDistance;

                foreach (ErrorGeoIndexElement gi in giList)
                {
                    float distance = Shared.GeometryTools.GeoDistance (singlePoint, gi.P);
                    // A distance of 0 is skipped, which leaves out the end's own element and any
                    // coincident vertex.
                    if (distance >= nearestDistance || distance == 0f)
                        continue;

                    // find the index element of the single point in the work layer
                    if (start.P.IsEmpty)
                    {
                        // The element of the loose end in the work layer is found once, matched by
                        // coordinates and by a layer key of "LY" followed by the integer key.
                        foreach (ErrorGeoIndexElement candidate in giList)
                        {
                            if (candidate.P.X == singlePoint.X && candidate.P.Y == singlePoint.Y &&
                                ("LY" + candidate.LayerKey.ToString()).Equals (_layer.Key))
                            {
                                start = candidate;
                                break;
                            }
                        }
                    }

                    // Vertices of the loose end's own part are not gap partners.
                    if (start.LayerKey == gi.LayerKey && start.ObjectIndex == gi.ObjectIndex &&
                        start.PartIndex == gi.PartIndex)
                        continue;

                    Drawing.Point[] startPart =
                        _layer.GetGeoObject_Unsorted_Impl (start.ObjectIndex).GetCoords() [start.PartIndex];

                    Backend.Layer otherLayer = null;
                    // The index holds only the work layer and reference layers, so any other key
                    // is looked up in the reference dictionary.
                    if (_layer.Key == "LY" + Convert.ToString (gi.LayerKey))
                        otherLayer = _layer;
                    else
                        otherLayer = _refLayers ["LY" + Convert.ToString (gi.LayerKey)].Layer;

                    Drawing.Point[] otherPart =
                        otherLayer.GetGeoObject_Unsorted_Impl (gi.ObjectIndex).GetCoords() [gi.PartIndex];

                    // lines connected at the other end of the start part don't have a gap
                    bool connected = false;
                    // When the loose end is not the first vertex of its part it is the last one,
                    // so the opposite end is the first vertex, and the reverse. If the other part
                    // touches that opposite end, the two lines are already connected and no gap is
                    // reported.
                    if (!startPart [0].Equals (start.P))
                    {
                        for (int j = 0; j < otherPart.Length; j++)
                            if (otherPart [j].Equals (startPart [0]))
                            {
                                connected = true;
                                break;
                            }
                    }
                    else
                    {
                        for (int j = 0; j < otherPart.Length; j++)
                            if (otherPart [j].Equals (startPart [startPart.Length - 1]))
                            {
                                connected = true;
                                break;
                            }
                    }

                    if (!connected)
                    {
                        nearestDistance = distance;
                        nearest = gi;
                        found = true;
                    }
                }

                if (found)
                {
                    EditorError err = new LineGapError (
                        this, _nextId,
                        new Shared.PairOf<int> (start.LayerKey, start.ObjectIndex),
                        start.PartIndex, start.VertexIndex, start.P,
                        new Shared.PairOf<int> (nearest.LayerKey, nearest.ObjectIndex),
                        nearest.PartIndex, nearest.VertexIndex, nearest.P);
                    AddIfNew (err, fireAdded, testedTypes);
                }
            }
        } // CheckLineGaps

        /// <summary>
        /// Runs the horizontal gap test and the hierarchy test, each with its own progress. The
        /// progress has one step for the work layer and one for each reference layer. Example: two
        /// reference layers give a maximum of 3.
        /// </summary>
        private void CheckInterlayerGaps (
            Backend.Layer[] refLayers, Dictionary<int, bool> origOverlappingObjects,
            BoundingBox bbox, bool fireAdded, ErrorTypes testedTypes)
        {
            if ((int)(testedTypes & ErrorTypes.GapOrOverlap) != 0)
            {
                Shared.Progress progress = new Shared.Progress (
                    "Progress_CheckInterlayerGaps", 0, 1 + refLayers.Length, 0, true);
                Interfaces.EventProgressParam progressParam =
                    _layer.Project.Backend.CreateProgress (progress);
                progress.SetFormatArgs (_layer.Name);
                progressParam.FireStart();
                try
                {
                    CheckHorizontalInterlayerGaps (refLayers, origOverlappingObjects, bbox, fireAdded, progressParam, testedTypes);
                }
                finally
                {
                    progressParam.FireReset();
                }
            }

            if ((int)(testedTypes & ErrorTypes.Hierarchy) != 0)
            {
                Shared.Progress progress = new Shared.Progress (
                    "Progress_CheckInterlayerGaps", 0, 1 + refLayers.Length, 0, true);
                Interfaces.EventProgressParam progressParam =
                    _layer.Project.Backend.CreateProgress (progress);
                progress.SetFormatArgs (_layer.Name);
                progressParam.FireStart();
                try
                {
                    CheckVerticalInterLayerGaps (refLayers, origOverlappingObjects, bbox, fireAdded, progressParam, testedTypes);
                }
                finally
                {
                    progressParam.FireReset();
                }
            }
        } // CheckInterlayerGaps

        /// <summary>
        /// Decides for each polygon reference layer which layer holds the smaller objects on
        /// average, and checks the borders of the larger ones against the smaller ones. It returns
        /// when the work layer has no live objects and skips reference layers without live objects.
        /// </summary>
        private void CheckVerticalInterLayerGaps (
            Backend.Layer[] refLayers, Dictionary<int, bool> origOverlappingObjects,
            BoundingBox bbox, bool fireAdded, Interfaces.EventProgressParam progress, ErrorTypes testedTypes)
        {
            if ((int)(testedTypes & ErrorTypes.Hierarchy) == 0)
                return;

            int progressValue = 0;
            if (progress != null)
                progressValue = progress.Progress.Maximum - 1 - refLayers.Length;

            // The key without its first two characters, parsed as an integer.
            int layerKey = Convert.ToInt32 (_layer.Key.Substring (2));

            // average object area of the work layer
            int count = 0;
            double averageArea = 0.0;
            for (int objIdx = 0; objIdx < _layer.PhysicalObjectCount_Impl; objIdx++)
            {
                if (!_layer.IsDeletedOrGrouped_Impl (objIdx))
                {
                    averageArea += _layer.GetGeoArea_Unsorted_Impl (objIdx);
                    count++;
                }
            }
            if (count == 0)
                return;
            averageArea /= count;

            if (progress != null)
            {
                progress.FireStep (progressValue++);
                if (progress.Cancelled)
                    throw new Shared.TransactionCancelledException();
            }

            foreach (Backend.Layer refLayer in refLayers)
            {
                if (progress != null)
                {
                    progress.FireStep (progressValue++);
                    if (progress.Cancelled)
                        throw new Shared.TransactionCancelledException();
                }

                count = 0;
                double refAverageArea = 0.0;
                for (int objIdx = 0; objIdx < refLayer.PhysicalObjectCount_Impl; objIdx++)
                {
                    if (!refLayer.IsDeletedOrGrouped_Impl (objIdx))
                    {
                        refAverageArea += refLayer.GetGeoArea_Unsorted_Impl (objIdx);
                        count++;
                    }
                }
                if (count == 0)
                    continue;
                refAverageArea /= count;

                int refKey = Convert.ToInt32 (refLayer.Key.Substring (2));

                // the layer with the smaller objects lies inside the other one
                if (averageArea < refAverageArea)
                    CheckBorder (layerKey, refKey, _layer, refLayer, fireAdded);
                else
                    CheckBorder (refKey, layerKey, refLayer, _layer, fireAdded);
            }
        } // CheckVerticalInterLayerGaps

        /// <summary>
        /// For each live outer object it checks that the inner objects returned by
        /// GetOverlappedCentroids cover it. Its border has to be cancelled completely by their
        /// edges, and their total area has to match its area within a tolerance. Otherwise a
        /// hierarchy error is reported.
        /// </summary>
        private void CheckBorder (
            int innerKey, int outerKey, Backend.Layer innerLayer, Backend.Layer outerLayer, bool fireAdded)
        {
            for (int objIdx = 0; objIdx < outerLayer.PhysicalObjectCount_Impl; objIdx++)
            {
                if (outerLayer.IsDeletedOrGrouped_Impl (objIdx))
                    continue;

                double outerArea = outerLayer.GetGeoArea_Unsorted_Impl (objIdx);
                Drawing.Point[][] coords = outerLayer.GetGeoObject_Unsorted_Impl (objIdx).GetCoords();
                bool[] holes = UnboundGeoObject.CalcHoles (coords);

                // the border of the outer object has to be covered completely by the inner objects
                ErrorGeoIndex borderIndex = new ErrorGeoIndex();
                // Outer edges are stored reversed, so an inner edge running the same way along the
                // border matches and removes them.
                AddToIndex (borderIndex, coords, holes, outerKey, objIdx, true);

                int[] outerKeys = new int[] { outerLayer.UnsortedIndexToKey_Impl (objIdx) };
                int[] innerObjects = innerLayer.GetOverlappedCentroids (outerLayer, outerKeys, false);

                double innerArea = 0.0;
                foreach (int innerIdx in innerObjects)
                {
                    innerArea += innerLayer.GetGeoArea_Unsorted_Impl (innerIdx);
                    Drawing.Point[][] innerCoords = innerLayer.GetGeoObject_Unsorted_Impl (innerIdx).GetCoords();
                    bool[] innerHoles = UnboundGeoObject.CalcHoles (innerCoords);
                    // Inner edges that do not lie on the outer border find no partner and leave
                    // the index unchanged.
                    RemoveFromIndex (borderIndex, innerCoords, innerHoles, innerKey, innerIdx, false);
                }

                double areaDifference = Math.Abs (innerArea - outerArea);
                // The tolerance grows by 0.1 area units per inner object. Example: 3 inner objects
                // allow a difference of 0.3.
                double tolerance = 0.1 * innerObjects.Length;

                if (borderIndex.Count > 0 || areaDifference > tolerance)
                {
                    for (int partIdx = 0; partIdx < coords.Length; partIdx++)
                    {
                        EditorError err = new HierarchyError (
                            this, _nextId, new Shared.PairOf<int> (outerKey, objIdx), coords);
                        // The Hierarchy type is passed as the tested set, so AddIfNew's type
                        // filter always lets hierarchy errors through.
                        AddIfNew (err, fireAdded, ErrorTypes.Hierarchy);
                    }
                }
            }
        } // CheckBorder

        /// <summary>
        /// Builds one combined outline of the tested work-layer objects and one of each polygon
        /// reference layer. It collects the parts of both that touch each other by sharing
        /// vertices, cancels their shared edges, and walks the remaining edges into rings. Rings
        /// that CalcHoles flags as holes are reported as gaps between the layers.
        /// </summary>
        private void CheckHorizontalInterlayerGaps (
            Backend.Layer[] refLayers, Dictionary<int, bool> origOverlappingObjects,
            BoundingBox bbox, bool fireAdded, Interfaces.EventProgressParam progress, ErrorTypes testedTypes)
        {
            if ((int)(testedTypes & ErrorTypes.GapOrOverlap) == 0)
                return;

            int layerKey = Convert.ToInt32 (_layer.Key.Substring (2));
            int progressValue = 0;
            if (progress != null)
                progressValue = progress.Progress.Maximum - 1 - refLayers.Length;

            // union of the tested objects of the work layer
            Drawing.Point[][] layerCoords = null;
            // Segmented layers are combined with the aggregation helper, all others with the
            // polygon clipper; both give plain coordinate parts afterwards.
            if (_layer.Segmented)
            {
                Backend.AggregationHelper aggregation = new Backend.AggregationHelper();
                foreach (int objIdx in origOverlappingObjects.Keys)
                {
                    Backend.SegmentedGeoObject sgo =
                        (Backend.SegmentedGeoObject)_layer.GetGeoObject_Unsorted_Impl (objIdx);
                    aggregation.XorWithObject (sgo.GetSegmentedCoords(), false);
                }
                Backend.SegmentedGeoObject union =
                    new Backend.SegmentedGeoObject (_layer, aggregation.GetResult(), new Drawing.Point (0, 0));
                layerCoords = union.GetCoords();
            }
            else
            {
                Backend.PolygonClipper clipper = new Backend.PolygonClipper();
                foreach (int objIdx in origOverlappingObjects.Keys)
                {
                    IGeoObject go = _layer.GetGeoObject_Unsorted_Impl (objIdx);
                    Drawing.Point[][] coords = go.GetCoords();
                    bool[] holes = UnboundGeoObject.CalcHoles (coords);
                    clipper.Union (coords, holes);
                }
                UnboundGeoObject union = new UnboundGeoObject (clipper.GetResult(), new Drawing.Point (0, 0));
                layerCoords = union.GetCoords();
            }

            bool[] layerHoles = UnboundGeoObject.CalcHoles (layerCoords);
            // Maps each vertex of the combined work-layer outline to the part it belongs to, so
            // touching reference parts can name the work parts they meet.
            Dictionary<Drawing.Point, int> layerVertices = new Dictionary<Drawing.Point, int>();
            BoundingBox layerBox = BoundingBox.CreateEmptyBoundingBox();
            for (int partIdx = 0; partIdx < layerCoords.Length; partIdx++)
            {
                for (int vertIdx = 0; vertIdx < layerCoords [partIdx].Length; vertIdx++)
                {
                    layerVertices [layerCoords [partIdx][vertIdx]] = partIdx;
                    layerBox.Add (layerCoords [partIdx][vertIdx]);
                }
            }

            if (progress != null)
            {
                progress.FireStep (progressValue++);
                if (progress.Cancelled)
                    throw new Shared.TransactionCancelledException();
            }

            foreach (Backend.Layer refLayer in refLayers)
            {
                ErrorGeoIndex borderIndex = new ErrorGeoIndex();
                List<int> touchedParts = new List<int>();
                int refKey = Convert.ToInt32 (refLayer.Key.Substring (2));

                // union of all objects of the reference layer
                Drawing.Point[][] refCoords = null;
                if (refLayer.Segmented)
                {
                    Backend.AggregationHelper aggregation = new Backend.AggregationHelper();
                    for (int objIdx = 0; objIdx < refLayer.PhysicalObjectCount_Impl; objIdx++)
                    {
                        if (!refLayer.IsDeletedOrGrouped_Impl (objIdx))
                        {
                            Backend.SegmentedGeoObject sgo =
                                (Backend.SegmentedGeoObject)refLayer.GetGeoObject_Unsorted_Impl (objIdx);
                            aggregation.XorWithObject (sgo.GetSegmentedCoords(), false);
                        }
                    }
                    Backend.SegmentedGeoObject union =
                        new Backend.SegmentedGeoObject (refLayer, aggregation.GetResult(), new Drawing.Point (0, 0));
                    refCoords = union.GetCoords();
                }
                else
                {
                    Backend.PolygonClipper clipper = new Backend.PolygonClipper();
                    for (int objIdx = 0; objIdx < refLayer.PhysicalObjectCount_Impl; objIdx++)
                    {
                        if (!refLayer.IsDeletedOrGrouped_Impl (objIdx))
                        {
                            IGeoObject go = refLayer.GetGeoObject_Unsorted_Impl (objIdx);
                            Drawing.Point[][] coords = go.GetCoords();
                            bool[] holes = UnboundGeoObject.CalcHoles (coords);
                            clipper.Union (coords, holes);
                        }
                    }
                    UnboundGeoObject union = new UnboundGeoObject (clipper.GetResult(), new Drawing.Point (0, 0));
                    refCoords = union.GetCoords();
                }

                if (progress != null)
                {
                    progress.FireStep (progressValue++);
                    if (progress.Cancelled)
                        throw new Shared.TransactionCancelledException();
                }

                BoundingBox refBox = BoundingBox.CreateEmptyBoundingBox();
                for (int partIdx = 0; partIdx < refCoords.Length; partIdx++)
                    for (int vertIdx = 0; vertIdx < refCoords [partIdx].Length; vertIdx++)
                        refBox.Add (refCoords [partIdx][vertIdx]);

                // A reference layer whose outline box misses the work outline's box has no shared
                // border and is skipped.
                if (!refBox.Overlaps (layerBox))
                    continue;

                // parts of the reference layer touching the work layer
                bool[] refHoles = UnboundGeoObject.CalcHoles (refCoords);
                for (int partIdx = 0; partIdx < refCoords.Length; partIdx++)
                {
                    BoundingBox partBox = BoundingBox.CreateEmptyBoundingBox();
                    for (int vertIdx = 0; vertIdx < refCoords [partIdx].Length; vertIdx++)
                        partBox.Add (refCoords [partIdx][vertIdx]);

                    if (!partBox.Overlaps (layerBox))
                        continue;

                    bool touching = false;
                    for (int vertIdx = 0; vertIdx < refCoords [partIdx].Length; vertIdx++)
                    {
                        // Touching means sharing an exact vertex with the work outline; parts that
                        // only come close are not used.
                        if (layerVertices.ContainsKey (refCoords [partIdx][vertIdx]))
                        {
                            touching = true;
                            if (!touchedParts.Contains (layerVertices [refCoords [partIdx][vertIdx]]))
                                touchedParts.Add (layerVertices [refCoords [partIdx][vertIdx]]);
                        }
                    }

                    // Each touching part is added alone, with object index 0, because the outline
                    // is no longer split into objects.
                    if (touching)
                        AddToIndex (borderIndex, new Drawing.Point[][] { refCoords [partIdx] },
                                    new bool[] { refHoles [partIdx] }, refKey, 0, partIdx, false);
                }

                // Only work parts that met a reference part are added, so unrelated parts of the
                // work outline do not form rings.
                foreach (int partIdx in touchedParts)
                    AddToIndex (borderIndex, new Drawing.Point[][] { layerCoords [partIdx] },
                                new bool[] { layerHoles [partIdx] }, layerKey, 0, partIdx, false);

                // build the closed polygons of the remaining edges
                List<ErrorGeoIndexElement[]> polygons = new List<ErrorGeoIndexElement[]>();
                List<ErrorGeoIndexElement> edgeList = new List<ErrorGeoIndexElement>();
                List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
                Dictionary<Drawing.Point, int> indexTable = new Dictionary<Drawing.Point, int>();
                while (!borderIndex.IsEmpty)
                {
                    edgeList.Clear();
                    indexTable.Clear();

                    ErrorGeoIndexElement currentElement = borderIndex.GetFirst();
                    indexTable [currentElement.P] = 0;
                    indexTable [currentElement.Q] = 1;
                    edgeList.Add (currentElement);

                    while (true)
                    {
                        giList.Clear();
                        borderIndex.GetStartingAt (currentElement.Q, giList);

                        // Unlike CheckGapsOverlaps, branches are resolved by the smallest angle
                        // alone, without counting incoming edges.
                        if (giList.Count == 1)
                            currentElement = giList [0];
                        else
                        {
                            int selected = 0;
                            double minimum = Double.PositiveInfinity;
                            for (int i = 0; i < giList.Count; i++)
                            {
                                double angle = CalcRightHandAngle (
                                    currentElement.P, currentElement.Q, giList [i].Q);
                                if (angle < minimum)
                                {
                                    minimum = angle;
                                    selected = i;
                                }
                            }
                            currentElement = giList [selected];
                        }

                        edgeList.Add (currentElement);
                        // A repeated vertex closes a ring; its edges are removed and stored, while
                        // the edges before it stay in the index for later passes.
                        if (indexTable.ContainsKey (currentElement.Q))
                        {
                            int startIndex = indexTable [currentElement.Q];
                            for (int i = startIndex; i < edgeList.Count; i++)
                                borderIndex.Remove (edgeList [i]);

                            ErrorGeoIndexElement[] polygon = new ErrorGeoIndexElement [edgeList.Count - startIndex];
                            edgeList.CopyTo (startIndex, polygon, 0, polygon.Length);
                            polygons.Add (polygon);
                            break;
                        }
                        indexTable [currentElement.Q] = edgeList.Count;
                    }
                }

                // With fewer than two rings there is no ring between the layers to report.
                if (polygons.Count < 2)
                    continue;

                Drawing.Point[][] polygonCoords = new Drawing.Point [polygons.Count][];
                for (int i = 0; i < polygons.Count; i++)
                {
                    polygonCoords [i] = new Drawing.Point [polygons [i].Length];
                    for (int j = 0; j < polygons [i].Length; j++)
                        polygonCoords [i][j] = polygons [i][j].P;
                }

                // holes between the layers are gaps
                bool[] polygonHoles = UnboundGeoObject.CalcHoles (polygonCoords);
                for (int i = 0; i < polygonCoords.Length; i++)
                {
                    if (!polygonHoles [i])
                        continue;

                    // No involved objects are given, because the rings come from combined outlines
                    // and not from single objects.
                    EditorError err = new GapOverlapError (
                        this, _nextId, new Shared.PairOf<int> [0], polygonCoords [i]);
                    AddIfNew (err, fireAdded, ErrorTypes.GapOrOverlap);
                }
            }
        } // CheckHorizontalInterlayerGaps

        /// <summary>
        /// Adds only the first part of polygon, under the given part index. The parts are
        /// reoriented first and zero-length edges are skipped. A new edge cancels a stored edge
        /// running the opposite way instead of being added. VertexIndex holds the index of the
        /// edge's end vertex.
        /// </summary>
        private void AddToIndex (
            ErrorGeoIndex geoIndex, Drawing.Point[][] polygon, bool[] holes,
            int layerKey, int objIdx, int partIdx, bool reverse)
        {
            List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
            bool[] rotated = new bool [polygon.Length];
            // RotateParts reverses parts of the caller's arrays in place.
            RotateParts (polygon, holes, ref rotated);

            Drawing.Point[] part = polygon [0];
            Drawing.Point prevCoord = part [part.Length - 1];
            for (int vertIdx = 0; vertIdx < polygon [0].Length; vertIdx++)
            {
                Drawing.Point currCoord = polygon [0][vertIdx];
                if (!currCoord.Equals (prevCoord))
                {
                    BoundingBox edgeBox = new BoundingBox (prevCoord);
                    edgeBox.Extend (currCoord);

                    ErrorGeoIndexElement edge;
                    if (reverse)
                        edge = new ErrorGeoIndexElement (currCoord, prevCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);
                    else
                        edge = new ErrorGeoIndexElement (prevCoord, currCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);

                    // an opposite edge cancels out the new one
                    bool addEdge = true;
                    giList.Clear();
                    geoIndex.GetStartingAt (edge.Q, giList);
                    foreach (ErrorGeoIndexElement gi in giList)
                    {
                        if (gi.Q.Equals (edge.P))
                        {
                            geoIndex.Remove (gi);
                            addEdge = false;
                            break;
                        }
                    }
                    if (addEdge)
                        geoIndex.Add (edge);
                }
                prevCoord = currCoord;
            }
        } // AddToIndex

        /// <summary>
        /// Removes, for each edge of every part, one stored edge running the opposite way; edges
        /// with no opposite partner leave the index unchanged and nothing is ever added.
        /// </summary>
        private void RemoveFromIndex (
            ErrorGeoIndex geoIndex, Drawing.Point[][] polygon, bool[] holes,
            int layerKey, int objIdx, bool reverse)
        {
            List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
            bool[] rotated = new bool [polygon.Length];
            RotateParts (polygon, holes, ref rotated);

            for (int partIdx = 0; partIdx < polygon.Length; partIdx++)
            {
                Drawing.Point[] part = polygon [partIdx];
                Drawing.Point prevCoord = part [part.Length - 1];
                for (int vertIdx = 0; vertIdx < polygon [partIdx].Length; vertIdx++)
                {
                    Drawing.Point currCoord = polygon [partIdx][vertIdx];
                    if (!currCoord.Equals (prevCoord))
                    {
                        BoundingBox edgeBox = new BoundingBox (prevCoord);
                        edgeBox.Extend (currCoord);

                        ErrorGeoIndexElement edge;
                        if (reverse)
                            edge = new ErrorGeoIndexElement (currCoord, prevCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);
                        else
                            edge = new ErrorGeoIndexElement (prevCoord, currCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);

                        // remove the opposite edge
                        giList.Clear();
                        geoIndex.GetStartingAt (edge.Q, giList);
                        foreach (ErrorGeoIndexElement gi in giList)
                        {
                            if (gi.Q.Equals (edge.P))
                            {
                                geoIndex.Remove (gi);
                                break;
                            }
                        }
                    }
                    prevCoord = currCoord;
                }
            }
        } // RemoveFromIndex

        /// <summary>
        /// Same as the overload above, but adds every part, each under its own part index.
        /// </summary>
        private void AddToIndex (
            ErrorGeoIndex geoIndex, Drawing.Point[][] polygon, bool[] holes,
            int layerKey, int objIdx, bool reverse)
        {
            List<ErrorGeoIndexElement> giList = new List<ErrorGeoIndexElement>();
            bool[] rotated = new bool [polygon.Length];
            RotateParts (polygon, holes, ref rotated);

            for (int partIdx = 0; partIdx < polygon.Length; partIdx++)
            {
                Drawing.Point[] part = polygon [partIdx];
                Drawing.Point prevCoord = part [part.Length - 1];
                for (int vertIdx = 0; vertIdx < polygon [partIdx].Length; vertIdx++)
                {
                    Drawing.Point currCoord = polygon [partIdx][vertIdx];
                    if (!currCoord.Equals (prevCoord))
                    {
                        BoundingBox edgeBox = new BoundingBox (prevCoord);
                        edgeBox.Extend (currCoord);

                        ErrorGeoIndexElement edge;
                        if (reverse)
                            edge = new ErrorGeoIndexElement (currCoord, prevCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);
                        else
                            edge = new ErrorGeoIndexElement (prevCoord, currCoord, layerKey, objIdx, partIdx, vertIdx, edgeBox);

                        // an opposite edge cancels out the new one
                        bool addEdge = true;
                        giList.Clear();
                        geoIndex.GetStartingAt (edge.Q, giList);
                        foreach (ErrorGeoIndexElement gi in giList)
                        {
                            if (gi.Q.Equals (edge.P))
                            {
                                geoIndex.Remove (gi);
                                addEdge = false;
                                break;
                            }
                        }
                        if (addEdge)
                            geoIndex.Add (edge);
                    }
                    prevCoord = currCoord;
                }
            }
        } // AddToIndex

        /// <summary>
        /// Returns true when the intersection of the two polygon sets, computed by the polygon
        /// clipper, is not empty.
        /// </summary>
        private bool Overlaps (Drawing.Point[][] p1, bool[] holes1, Drawing.Point[][] p2, bool[] holes2)
        {
            Backend.PolygonClipper clipper = new Backend.PolygonClipper();
            clipper.Union (p1, holes1);
            clipper.Intersect (p2, holes2);
            return !clipper.IsEmpty;
        }

        #endregion

        /// <summary>
        /// Automatically corrects all errors of the work layer that can be corrected.
        /// </summary>
        public void CorrectAll()
		{
			// We only do autocorrect on workLayer, not on refLayer.
			if (_layer.MemberLayer != null)
				return;

			// Returns at once for layers with a member layer, so only work layers are corrected.
			// Each correctable error is corrected inside one named write transaction, and the
			// change handlers are run directly on the corrected objects before the loop goes on.
			Backend.Transaction transaction = _layer.StartAndGetTransaction ("TA_Autocorrect");

			try
			{
				_layer.WriteLock (transaction);

				int layerKey = Shared.Tools.GetIntKey (_layer.Key);

				int idx = 0;

				int progressCount = 0;
				Shared.Progress progress = new Shared.Progress (
					"Progress_Autocorrect", 0, 100, 0, true);
				Interfaces.EventProgressParam progressParam =
					_layer.Project.Backend.CreateProgress (progress);
				progressParam.FireStart();
				try
				{
					// first redraw all possibly corrected objects
					BoundingBox redrawBBox = BoundingBox.CreateEmptyBoundingBox();
                    // The union of all correctable errors' boxes is redrawn once before any
                    // change, because corrected errors may leave the list and their boxes would be
                    // lost.
                    foreach (EditorError err in _errorList)
                        if (err.CanAutoCorrect)
                            redrawBBox.Merge(err.BoundingBox);

                    // do this before modifications because some errors might disappear during correction
                    _session.EditorMap.FireRedraw (redrawBBox);

					while (idx < _errorList.Count)
					{
						// The value never goes down. Example: 3 errors handled and 7 remaining
						// give floor(3·100/10) = 30.
						int remainingErrors = _errorList.Count - idx;
						int newValue =
							(int) Math.Floor ((double) (progressCount * 100.0f / (progressCount + remainingErrors)));

						if (newValue > progress.Value)
							progress.Value = newValue;

						progressParam.FireStep();
						if (progressParam.Cancelled)
							throw new Shared.TransactionCancelledException();

						progressCount++;

						EditorError item = (EditorError) _errorList [idx];

                        // Errors that cannot be corrected automatically stay in the list and are
                        // stepped over.
                        if (!item.CanAutoCorrect)
                        {
                            idx++;
                            continue;
                        }

						// collect indices
						List <int> changedObjects = new List<int>();
                        BoundingBox changedBBox = item.BoundingBox;
                        // Only objects of the work layer are handed to the index handler
                        // afterwards.
                        foreach (Shared.PairOf<int> pair in item.InvolvedObjects)
							if (pair [0] == layerKey)
								changedObjects.Add (pair [1]);

						int oldCount = _errorList.Count;
						// The list is not empty here because idx is below its count; the last id
						// tells whether errors were added or removed at the end.
						int lastErrorId = _errorList [oldCount - 1].Id;

						item.AutoCorrect();
						// Set after the correction so the handlers below recheck even when
						// on-the-fly updating is off.
						_autoCorrectMode = true;

						// The area is rechecked before the objects, using the box the error had
						// before the correction.
						WorkLayerBBoxChanged (changedBBox);
						WorkLayerIndexChanged (changedObjects.ToArray());

						_autoCorrectMode = false;

						// if the error disappeared, the next element has index idx
						if (_errorList.Count == oldCount &&
							_errorList[_errorList.Count - 1].Id == lastErrorId)
							idx++;

						// otherwise we should start at 0 because indexes might have changed
						// due to the corrections
						// which are not handled in a way that lets us know which errors changed
						// what are the new indices
						// so we assume the worst and start over
						else
							idx = 0;
					}
				}
				finally
				{
					progressParam.FireReset();
				}
			} // try
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
			finally
			{
				_layer.CommitTransaction();
			}
		} // CorrectAll

        /// <summary>
        /// Centres the editor map on the enabled errors and zooms it to their fit rectangles in up
        /// to five passes. It stops early once the frame is between a tenth and ten times the
        /// original frame, and redraws the map page when the zoom loop has finished.
        /// </summary>
        public void FitInEnabledErrors()
        {
            Backend.Transaction transaction = _layer.StartAndGetTransaction (null);

			try
			{
				_layer.ReadLock (transaction);

                Backend.Map workMap = _session.EditorMap;
                Shared.RECTANGLE origFrame = workMap.EffectiveRectangle;

                BoundingBox allErrorBox = BoundingBox.CreateEmptyBoundingBox();
                foreach (EditorError err in _errorList)
                    if (err.Enabled)
                        allErrorBox.Merge (err.BoundingBox);

                // Without enabled errors the map is not moved.
                if (!allErrorBox.IsEmpty())
                    workMap.CentralPoint = allErrorBox.Center;

                // Bei mehr als 5 Iterationen wird abgebrochen
                // falls immer noch nicht alle Fehler sichtbar sind
                for (int i = 5; i > 0; i--)
                {
                    // Kastengröße auf ErrorList umlegen
                    Shared.RECTANGLE rectangle =
                        new Shared.RECTANGLE (
							int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
                    foreach (EditorError err in _errorList)
                        if (err.Enabled)
                            rectangle = rectangle.CombineL (
                                err.GetFitRectangle (_layer, workMap));

                    // Still inverted means no enabled error; the method returns without zooming
                    // and without the final redraw.
                    if (rectangle.Left > rectangle.Right || rectangle.Bottom > rectangle.Top)
                        return;

                    workMap.SetZoomRectangle (rectangle); // Fensterkasten anpassen

                    // Check for infinite loop
                    // abweichung 10, 5 resp. 1 , da Zoomstufen nur
                    // bestimmte Kastengrößen annehmen
                    double xRatio = 1.0 * rectangle.AbsWidth / origFrame.AbsWidth;
                    double yRatio = 1.0 * rectangle.AbsHeight / origFrame.AbsHeight;
                    if ( (xRatio < 10 && yRatio < 10) &&
                        (xRatio > 0.1 || yRatio > 0.1) )
                        // Größe passt, keine weiteren Durchgänge
                        i = 0;  // Schleife ist mit i-- am Ende beendet.
                }
            }
			catch
			{
				_layer.RollbackTransaction();
				throw;
			}
            finally
			{
				_layer.CommitTransaction();
			}

            ((Backend.LayoutElement)_session.EditorMap).ManagedPage.FireRedrawNeeded (_session.EditorMap.EffectiveRectangle, true);

        } // FitInEnabledErrors
    }
}
