/*
 * Drives bulk writes of tabular rows into a map layer. A Begin method opens a write-locked layer
 * transaction, prepares the target columns and builds search trees. The caller then feeds rows one
 * at a time, and EndImport commits or rolls back. BeginImport pairs with ImportData, which updates
 * existing objects found by a compare value. The geocode Begin methods pair with the GeocodeData
 * overloads, which append point or line objects straight to the layer's append streams. Fields
 * carry the run's state: counters, growing bounding boxes, pending Sum totals, aggregation state
 * and update flags, all settled in EndImport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using System.Globalization;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Implementation of the IImportAdapter interface.
	/// </summary>
	internal class ImportAdapter : IImportAdapter
	{

		/// <summary>
		/// The format of an import column is kept as a culture name; null or empty means none.
		/// </summary>
		static IFormatProvider FormatProvider(string cultureName)
		{
			// A null or empty culture name gives a null provider, which is passed on unchanged to
			// the conversion, formatting and parsing calls below; an unknown culture name makes
			// CultureInfo.GetCultureInfo throw.
			return string.IsNullOrEmpty(cultureName) ? null : CultureInfo.GetCultureInfo(cultureName);
		}

		#region BBox Update status constants... don't change these unless you know all the possible implications!!!
    /// <summary>
    /// Each flag is one bit of _bboxUpdateNeeded and marks one edge of the geographic box that a
    /// reposition may have left too wide. The values must stay distinct powers of two so each can
    /// be OR-ed in and masked out on its own.
    /// </summary>
    private const int UNPROJECTED_NORTH_INVALID = 1;
    private const int UNPROJECTED_SOUTH_INVALID = 2;
    private const int UNPROJECTED_WEST_INVALID = 4;
    private const int UNPROJECTED_EAST_INVALID = 8;

    /// <summary>
    /// The same scheme for the projected box, in the bits above the geographic ones. At EndImport
    /// any set bit, geographic or projected, forces a full recomputation of the layer's bounding
    /// box.
    /// </summary>
    private const int PROJECTED_TOP_INVALID = 16;
    private const int PROJECTED_BOTTOM_INVALID = 32;
    private const int PROJECTED_LEFT_INVALID = 64;
    private const int PROJECTED_RIGHT_INVALID = 128;
		#endregion

		/// <summary>
		/// Objects are written to _targetLayer, while compare values and reposition targets are
		/// looked up in _matchLayer, which starts as the same layer.
		/// </summary>
		Layer _targetLayer,
			_matchLayer;

		/// <summary>
		/// The four _is flags record which Begin method opened the current run. ImportInProgress is
		/// true while any of them is set, and each ImportData or GeocodeData overload accepts rows
		/// only under its own flag.
		/// </summary>
		bool _compareAsText = true,
			_isImporting,
			_isGeocoding_XY,
			_isGeocoding_Address,
			_isGeocoding_Match;

		ImportMatchType _matchType;

		/// <summary>
		/// Created lazily by StartMultiAggregation on the first owner-column value worth
		/// aggregating. It is held as object and cast to AggregationHelperSet where it is
		/// configured, and EndImport hands it to FinishMultiAggregation.
		/// </summary>
		object _aggregationHelperSet = null;

		/// <summary>
		/// Parallel to _columnObjects: value ii of each data row goes to the column resolved from
		/// _importColumns[ii]. Values beyond the shorter of the row and this array are ignored by
		/// every loop below.
		/// </summary>
		ImportColumnConfig[] _importColumns = new ImportColumnConfig[0];

		/// <summary>
		/// A placeholder compare configuration with target key int.MinValue, replaced through
		/// LayerCompareColumn; CheckColumns resolves its key against the match layer.
		/// </summary>
		ImportColumnConfig _compareColumn =
			new ImportColumnConfig(null, int.MinValue, null, ColumnType.Text, ImportAction.Change, int.MinValue, false, null);

		/// <summary>
		/// Physical index from which each newly appended object triggers an AllocationHint for the
		/// columns. The geocode Begin methods set it to the object capacity they preallocated.
		/// </summary>
		int _columnReallocIndex = -1;

		/// <summary>
		/// Target-layer column IDs supplied by the caller. CheckColumns resolves them into the
		/// Column fields below, and every writer skips an entry that resolved to null.
		/// </summary>
		int _countColumnID = -1;
		int[] _addressColumnIDs = new int[0],
			_qualityColumnIDs = new int[0];

		Column[] _columnObjects = null;
		Column _compareColumnObject = null,
			_countColumnObject = null;
		Column[] _addressColumnObjects = new Column[0],
			_qualityColumnObjects = new Column[0];

		/// <summary>
		/// Start as the layer's own boxes and only grow as objects are appended or moved. EndImport
		/// stores them directly unless _bboxUpdateNeeded says an edge may now be too wide.
		/// </summary>
		BoundingBox _newBoundingBox;
		RectF _newProjectedBoundingBox;

		IProjection _targetLayerProjection;
		/// <summary>
		/// Search tree over the match column, keyed by value, holding physical row indexes. A
		/// negative stored index is a complemented entry added from additional matchings. When
		/// null, Find falls back to the column's own FindValue.
		/// </summary>
		CachedBTree<double, int> _compareIndex;
		/// <summary>
		/// Opened by the outermost Begin call. Every column write, undo snapshot and event of the
		/// run goes through it, and EndImport commits or rolls it back and then drops it.
		/// </summary>
		Transaction _transaction;

		/// <summary>
		/// The geocode Begin methods replace this with the layer's append streams. Each created
		/// object gets one record in every stream, written in the GeocodePoint methods and the
		/// match overloads.
		/// </summary>
		LayerStreamBundle _targetLayerStreamBundle = new LayerStreamBundle();
		/// <summary>
		/// The _next counters start at the layer's physical and logical counts and at the maximum
		/// key plus one. They are post-incremented once per created object, so a new object's
		/// physical index equals the physical count before it was added.
		/// </summary>
		int _nextObjectKey = -1,
			_firstCreatedKey = -1,
			_nextLogicalIndex = -1,
			_nextPhysicalIndex = -1;

		/// <summary>
		/// Number of new objects the caller expects. The geocode Begin methods read it once to
		/// reserve space, treating a negative value as zero.
		/// </summary>
		int _objectCountHint = 0;
		IGeocoder[] _geocoders;
		/// <summary>
		/// Geocoder results whose city or street quality is below these thresholds are rejected.
		/// BeginGeocodeAddress overwrites the defaults of 90.
		/// </summary>
		int _minCityQuality = 90,
			_minStreetQuality = 90;

		/// <summary>
		/// Second tree used by extended geocoding, built over the extended compare column of the
		/// target layer. Each created object is added to it, so a later row with the same value
		/// finds that object.
		/// </summary>
		CachedBTree<double, int> _extendedGcCompareIndex;
		ImportColumnConfig _extendedGcCompareColumn = new Shared.ImportColumnConfig(null, int.MinValue,
			null, ColumnType.Text, ImportAction.Change, int.MinValue, false, null);
		Column _updateTimestampColumnObject = null,
			_createTimestampColumnObject = null,
			_extendedGcCompareColumnObject = null;
		bool _extendedGeocode;
		bool _updateDataOnGeocode;
		bool _repositionUpdatedObjects;
		bool _removeUnupdatedObjects;
		int _updateTimestampColumnID = -1,
			_createTimestampColumnID = -1;
		/// <summary>
		/// Position in each data row of the value looked up through the extended tree. CheckColumns
		/// sets it from the first import column whose target key equals the extended compare
		/// column's key.
		/// </summary>
		int _extendedGcComparePosInData = -1;
		string _importTimestamp = "";
		/// <summary>
		/// Bit set of the *_INVALID flags. Each geocode Begin method resets it to zero, and
		/// UpdateBBoxOnReposition sets and clears bits as objects move.
		/// </summary>
		int _bboxUpdateNeeded = 0;
		/// <summary>
		/// One flag per physical index, created only for extended geocoding with
		/// RemoveUnupdatedObjects. At a successful EndImport, rows whose flag is not set are
		/// deleted.
		/// </summary>
		CachedList<bool> _wasUpdated;

		bool _createObjectsOnGeocode = true;

		/// <summary>
		/// Source-to-destination value pairs taken from the match layer and merged into the compare
		/// tree, so that a source value finds the destination's object. _additionalMatchCount
		/// counts the rows matched this way in the current run.
		/// </summary>
		bool _useAdditionalMatchings = true;
		Dictionary<string, string> _additionalMatchings;
		int _additionalMatchCount = 0;

		/// <summary>
		/// Creates a data import adapter for a specified layer.
		/// </summary>
		/// <param name="layer">The layer.</param>
		public ImportAdapter(Layer layer)
		{
			// The match layer defaults to the target. Without a MatchLayer assignment, compare
			// values are therefore looked up in the same layer that is written.
			this._targetLayer = layer;
			this._matchLayer = layer;

			this._importColumns = new ImportColumnConfig[0];
			this._aggregationHelperSet = null;

			this._compareAsText = true;
			this._compareColumn = new ImportColumnConfig(null, int.MinValue, null, ColumnType.Text, ImportAction.Change, int.MinValue, false, null);

			this._countColumnID = -1;
			this._addressColumnIDs = new int[0];
			this._qualityColumnIDs = new int[0];

			// Exact matching is the default. ChooseNearest is refused by BeginImport and
			// BeginGeocodeMatch for a text match column compared as text.
			this._matchType = ImportMatchType.Exact;

			this._isImporting = false;
			this._isGeocoding_XY = false;
			this._isGeocoding_Address = false;
			this._isGeocoding_Match = false;

			this._columnObjects = null;
			this._compareColumnObject = null;
			this._countColumnObject = null;
			this._qualityColumnObjects = new Column[0];

			this._compareIndex = null;

			this._objectCountHint = 0;
		}

		bool ImportInProgress
		{
			get
			{
				// True from a successful outermost Begin call until the run is committed or rolled
				// back in EndImport.
				return this._isImporting || this._isGeocoding_XY || this._isGeocoding_Match || this._isGeocoding_Address;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how imported data is matched against existing geo objects.
		/// </summary>
		public ImportMatchType MatchType
		{
			get
			{
				return this._matchType;
			}
			set
			{
				// Throws while a run is active. Find reads the match type on every row, so it
				// stays fixed for a whole run.
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				this._matchType = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how many objects will be created - will modify the time to read and write the data
		/// </summary>
		public int ObjectCountHint
		{
			get
			{
				return this._objectCountHint;
			}
			set
			{
				// Not guarded. It only affects the next geocode Begin call, which reads it once
				// for preallocation.
				this._objectCountHint = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the search column is treated as text.
		/// </summary>
		public bool CompareAsText
		{
			get
			{
				return this._compareAsText;
			}
			set
			{
				// Decides whether the Begin methods build a text-keyed or a double-keyed compare
				// tree. It also decides which key type Find converts compare values to, so it
				// cannot change while a run is active.
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				this._compareAsText = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to allow extended Geocode for this import.
		/// </summary>
		public bool ExtendedGeocode
		{
			get
			{
				return this._extendedGeocode;
			}
			set
			{
				// CheckColumns sets this back to false when the extended compare column is not
				// found in the target layer. That change stays in effect for later runs.
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				this._extendedGeocode = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to create objects in geocoding, default = true
		/// </summary>
		public bool CreateObjectsOnGeocode
		{
			get
			{
				return this._createObjectsOnGeocode;
			}
			set
			{
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				// When false, an extended geocoding row without a match returns OK without
				// creating an object.
				this._createObjectsOnGeocode = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to update imported data columns with Extended Geocode,
		/// default = false
		/// </summary>
		public bool UpdateDataOnGeocode
		{
			get
			{
				return this._updateDataOnGeocode;
			}
			set
			{
				// Read per row by the XY, address and line-match overloads. When an extended match
				// is found, it decides whether the row's data is also written into the matched
				// object. The single-value match overload always writes the data.
				this._updateDataOnGeocode = value;
			}
		}

		/// <summary>
		/// Gets the flag meaning remove unupdated objects
		/// </summary>
		public bool RemoveUnupdatedObjects
		{
			get
			{
				return this._removeUnupdatedObjects;
			}
			set
			{
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				// Only takes effect together with ExtendedGeocode. The geocode Begin methods then
				// create _wasUpdated, and EndImport deletes objects not touched during the run.
				this._removeUnupdatedObjects = value;
			}
		}
		/// <summary>
		/// Gets the flag meaning reposition updated objects
		/// </summary>
		public bool RepositionUpdatedObjects
		{
			get
			{
				return this._repositionUpdatedObjects;
			}
			set
			{
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				// With extended geocoding, a matched object is moved to the row's new position. It
				// also makes the address overloads skip their own early extended check, so the
				// position is computed before GeocodePoint looks the object up.
				this._repositionUpdatedObjects = value;
			}
		}

		/// <summary>
		/// Gets the configuration for comparing imported data with extended geocode data for unique identification
		/// </summary>
		public ImportColumnConfig ExtendedGcCompareColumn
		{
			get
			{
				return this._extendedGcCompareColumn;
			}
			set
			{
				// Read by CheckColumns at Begin; a null Format is replaced there by the current
				// culture's name.
				this._extendedGcCompareColumn = value;
			}
		}

		public int UpdateTimestampColumnID
		{
			get
			{
				return this._updateTimestampColumnID;
			}
			set
			{
				// Resolved by InitTimestampColumn at Begin. MarkObjectUpdated writes the run's
				// timestamp into it for created and for updated objects.
				this._updateTimestampColumnID = value;
			}
		}

		public int CreateTimestampColumnID
		{
			get
			{
				return this._createTimestampColumnID;
			}
			set
			{
				// Resolved like the update timestamp column, but MarkObjectUpdated writes to it
				// only for objects created in this run.
				this._createTimestampColumnID = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to additional matchings during import.
		/// </summary>
		public bool UseAdditionalMatchings
		{
			get
			{
				return this._useAdditionalMatchings;
			}
			set
			{
				if (this.ImportInProgress)
					throw new InvalidOperationException("Err_Importing");
				// When false, CheckColumns passes no matching pairs to the index builders. Those
				// builders can then return null for an already indexed column, so Find uses
				// FindValue.
				this._useAdditionalMatchings = value;
			}
		}
		/// <summary>
		/// Gets the number of objects that have been found through additional matching.
		/// </summary>
		public int AdditionalMatchCount
		{
			get
			{
				// Reset by each outermost Begin call and incremented once per row whose match came
				// from an additional matching and whose import went through.
				return this._additionalMatchCount;
			}
		}


		/// <summary>
		/// Moves a point object at physical index targetIndex into match object matchIndex. If
		/// PointStillValid says the current centroid still belongs to that object, nothing changes.
		/// Otherwise a random point of the match object becomes the single-point geometry, written
		/// in the run's transaction with the object's aggregation lock kept. The bounding-box flags
		/// are then updated.
		/// </summary>
		void RepositionObject(int targetIndex, int matchIndex)
		{
			Point previousPosition = this._targetLayer.GetGeoObjectCentroid_Unsorted_Impl(targetIndex);
			if (this.PointStillValid(previousPosition, matchIndex))
				return;
			Point position = this._matchLayer.GetGeoRandomPoint_Unsorted(matchIndex);
			var newGeoObject = new UnboundGeoObject(new Point[][] { new Point[] { position } }, position);
			long modifiedSize = -1;
			this._targetLayer.SetGeoObject_Impl(this._targetLayer.UnsortedIndexToKey_Impl(targetIndex), newGeoObject,
				this._transaction, this._targetLayer.IsObjectAggregationLocked_Unsorted_Impl(targetIndex), this._aggregationHelperSet, -1, ref modifiedSize);
			this.UpdateBBoxOnReposition(previousPosition, position);
		}

		/// <summary>
		/// Explicit-position version used by the extended geocode paths. An unchanged position
		/// returns early, so no write and no bounding-box change happens.
		/// </summary>
		void RepositionObject(int targetIndex, Point newPosition)
		{
			Point previousPosition = this._targetLayer.GetGeoObjectCentroid_Unsorted_Impl(targetIndex);
			if (previousPosition.Equals(newPosition))
				return;
			var newGeoObject = new UnboundGeoObject(new Point[][] { new Point[] { newPosition } }, newPosition);
			long modifiedSize = -1;
			this._targetLayer.SetGeoObject_Impl(this._targetLayer.UnsortedIndexToKey_Impl(targetIndex), newGeoObject,
				this._transaction, this._targetLayer.IsObjectAggregationLocked_Unsorted_Impl(targetIndex), this._aggregationHelperSet, -1, ref modifiedSize);
			this.UpdateBBoxOnReposition(previousPosition, newPosition);
		}

		/// <summary>
		/// Two-point line version. Each end is kept if PointStillValid accepts it for its own match
		/// object, and otherwise replaced by a random point of that object. The object is rewritten
		/// only if at least one end moved, and the bounding-box update runs per moved end.
		/// </summary>
		void RepositionObject(int targetIndex, int matchIndexFrom, int matchIndexTo)
		{
			IGeoObject geoObject = this._targetLayer.GetGeoObject_Unsorted_Impl(targetIndex);
			// The first and last coordinates of the first part are the line's ends.
			Point[] p = geoObject.GetCoords(0);
			Point fromPos = p[0];
			Point toPos = p[p.Length - 1];
			bool geoObjectChanged = false;

			// A part with other than two points is replaced by a new two-point array, so any
			// middle vertices are dropped once an end moves.
			if (p.Length != 2)
				p = new Point[2];

			if (this.PointStillValid(fromPos, matchIndexFrom))
				p[0] = fromPos;
			else
			{
				p[0] = this._matchLayer.GetGeoRandomPoint_Unsorted(matchIndexFrom);
				UpdateBBoxOnReposition(fromPos, p[0]);
				geoObjectChanged = true;
			}

			if (this.PointStillValid(toPos, matchIndexTo))
				p[1] = toPos;
			else
			{
				p[1] = this._matchLayer.GetGeoRandomPoint_Unsorted(matchIndexTo);
				UpdateBBoxOnReposition(toPos, p[1]);
				geoObjectChanged = true;
			}

			if (!geoObjectChanged)
				return;

			var newGeoObject = new UnboundGeoObject(new Point[][] { p }, p[0]);
			long modifiedSize = -1;
			this._targetLayer.SetGeoObject_Impl(this._targetLayer.UnsortedIndexToKey_Impl(targetIndex), newGeoObject,
				this._transaction, this._targetLayer.IsObjectAggregationLocked_Unsorted_Impl(targetIndex), this._aggregationHelperSet, -1, ref modifiedSize);
		}

		/// <summary>
		/// Rewrites a line as exactly the two given ends unless both already match. Both ends then
		/// go through UpdateBBoxOnReposition. An unchanged end sets and then clears the same flags,
		/// so it leaves the result as it was.
		/// </summary>
		void RepositionObject(int targetIndex, Point newFromPosition, Point newToPosition)
		{
			IGeoObject geoObject = this._targetLayer.GetGeoObject_Unsorted_Impl(targetIndex);
			Point[] p = geoObject.GetCoords(0);
			Point fromPos = p[0];
			Point toPos = p[p.Length - 1];
			if (fromPos.Equals(newFromPosition) && toPos.Equals(newToPosition))
				return;
			if (p.Length != 2)
				p = new Point[2];
			p[0] = newFromPosition;
			p[1] = newToPosition;
			var newGeoObject = new UnboundGeoObject(new Point[][] { p }, p[0]);
			long modifiedSize = -1;
			this._targetLayer.SetGeoObject_Impl(this._targetLayer.UnsortedIndexToKey_Impl(targetIndex), newGeoObject,
				this._transaction, this._targetLayer.IsObjectAggregationLocked_Unsorted_Impl(targetIndex), this._aggregationHelperSet, -1, ref modifiedSize);
			UpdateBBoxOnReposition(fromPos, newFromPosition);
			UpdateBBoxOnReposition(toPos, newToPosition);
		}

		/// <summary>
		/// Keeps the run's boxes usable while objects move. The boxes only grow, so when the old
		/// position lay exactly on an edge, that edge may now be too wide and its bit is set. When
		/// the new position reaches or passes the same edge, the edge is still exact and the bit is
		/// cleared. For example, with North at 500, moving a point from Y 500 to 480 leaves
		/// UNPROJECTED_NORTH_INVALID set. Moving it to 520 sets and clears the bit, and North
		/// becomes 520.
		/// </summary>
		void UpdateBBoxOnReposition(Point oldPosition, Point newPosition)
		{
			PointF oldProjectedPosition = this._targetLayerProjection.Project(oldPosition);
			PointF newProjectedPosition = this._targetLayerProjection.Project(newPosition);

			if (oldPosition.Y == this._newBoundingBox.North)
			{
				this._bboxUpdateNeeded |= UNPROJECTED_NORTH_INVALID;
			}
			if (oldPosition.Y == this._newBoundingBox.South)
			{
				this._bboxUpdateNeeded |= UNPROJECTED_SOUTH_INVALID;
			}
			if (newPosition.Y >= this._newBoundingBox.North)
			{
				this._bboxUpdateNeeded &= ~UNPROJECTED_NORTH_INVALID;
			}
			if (newPosition.Y <= this._newBoundingBox.South)
			{
				this._bboxUpdateNeeded &= ~UNPROJECTED_SOUTH_INVALID;
			}
			// When the box reports SmallerFromBack, the west and east checks use BackWest and
			// BackEast on a shifted axis. Negative X values get 360000000 added first, so X
			// -170000000 is compared as 190000000.
			if (this._newBoundingBox.SmallerFromBack)
			{
				int localX = oldPosition.X;
				if (localX < 0)
					localX += 360000000;
				if (localX == this._newBoundingBox.BackWest)
				{
					this._bboxUpdateNeeded |= UNPROJECTED_WEST_INVALID;
				}
				if (localX == this._newBoundingBox.BackEast)
				{
					this._bboxUpdateNeeded |= UNPROJECTED_EAST_INVALID;
				}
				int localNewX = newPosition.X;
				if (localNewX < 0)
					localNewX += 360000000;
				if (localNewX <= this._newBoundingBox.BackWest)
				{
					this._bboxUpdateNeeded &= ~UNPROJECTED_WEST_INVALID;
				}
				if (localNewX >= this._newBoundingBox.BackEast)
				{
					this._bboxUpdateNeeded &= ~UNPROJECTED_EAST_INVALID;
				}
			}
			else
			{
				if (oldPosition.X == this._newBoundingBox.West)
				{
					this._bboxUpdateNeeded |= UNPROJECTED_WEST_INVALID;
				}
				if (oldPosition.X == this._newBoundingBox.East)
				{
					this._bboxUpdateNeeded |= UNPROJECTED_EAST_INVALID;
				}
				if (newPosition.X <= this._newBoundingBox.West)
				{
					this._bboxUpdateNeeded &= ~UNPROJECTED_WEST_INVALID;
				}
				if (newPosition.X >= this._newBoundingBox.East)
				{
					this._bboxUpdateNeeded &= ~UNPROJECTED_EAST_INVALID;
				}
			}
			// Adding the new position only after the checks matters, because the checks compare
			// against the edges as they were before this move.
			this._newBoundingBox.Add(newPosition);

			// The projected checks mirror the geographic ones. On Y, Top is the lower bound and
			// Bottom the upper one, so reaching Top means a projected Y at or below it.
			if (oldProjectedPosition.X == this._newProjectedBoundingBox.Left)
			{
				this._bboxUpdateNeeded |= PROJECTED_LEFT_INVALID;
			}
			if (oldProjectedPosition.X == this._newProjectedBoundingBox.Right)
			{
				this._bboxUpdateNeeded |= PROJECTED_RIGHT_INVALID;
			}
			if (newProjectedPosition.X <= this._newProjectedBoundingBox.Left)
			{
				this._bboxUpdateNeeded &= ~PROJECTED_LEFT_INVALID;
			}
			if (newProjectedPosition.X >= this._newProjectedBoundingBox.Right)
			{
				this._bboxUpdateNeeded &= ~PROJECTED_RIGHT_INVALID;
			}

			if (oldProjectedPosition.Y == this._newProjectedBoundingBox.Top)
			{
				this._bboxUpdateNeeded |= PROJECTED_TOP_INVALID;
			}
			if (oldProjectedPosition.Y == this._newProjectedBoundingBox.Bottom)
			{
				this._bboxUpdateNeeded |= PROJECTED_BOTTOM_INVALID;
			}
			if (newProjectedPosition.Y <= this._newProjectedBoundingBox.Top)
			{
				this._bboxUpdateNeeded &= ~PROJECTED_TOP_INVALID;
			}
			if (newProjectedPosition.Y >= this._newProjectedBoundingBox.Bottom)
			{
				this._bboxUpdateNeeded &= ~PROJECTED_BOTTOM_INVALID;
			}
			// AddL returns the grown rectangle, which is stored back into the field.
			this._newProjectedBoundingBox = this._newProjectedBoundingBox.AddL(newProjectedPosition);
		}

		/// <summary>
		/// Decides whether an existing position still belongs to match object matchIndex. A sample
		/// object accepts it only when it equals the object's centroid, and a line object when it
		/// equals any vertex. An area object uses an even-odd count of the parts containing the
		/// point, so a point inside an outer ring and inside a hole counts as outside. Any other
		/// match layer type answers true, so its objects are never moved.
		/// </summary>
		bool PointStillValid(Point position, int matchIndex)
		{
			switch (this._matchLayer.Type)
			{
				case LayerType.Sample :
					{
						Point sampleCoordinates = this._matchLayer.GetGeoObjectCentroid_Unsorted_Impl(matchIndex);
						return position.Equals(sampleCoordinates);
					}
				case LayerType.Line :
					{
						IGeoObject lineObject =
							this._matchLayer.GetGeoObject_Unsorted_Impl(matchIndex);
						foreach (Point[] parts in lineObject.GetCoords())
							foreach (Point p in parts)
							{
								if (position.Equals(p))
									return true;
							}
						return false;
					}
				case LayerType.Area :
					{
						IGeoObject polygonObject =
							this._matchLayer.GetGeoObject_Unsorted_Impl(matchIndex);
						bool inPolygon = false;
						foreach (Point[] parts in polygonObject.GetCoords())
						{
							if (SymeLor.GeoMarketing.Shared.GeometryTools.PointInPolygon(position,
								parts))
								inPolygon = !inPolygon;
						}
						return inPolygon;
					}
			}
			return true;
		}

		/// <summary>
		/// Records that the row at physicalIndex was written in this run. The create timestamp is
		/// stamped only for new objects and the update timestamp for every touched object. When
		/// removal of unupdated objects is active, the row's flag in _wasUpdated is also set so
		/// that EndImport keeps it.
		/// </summary>
		void MarkObjectUpdated(int physicalIndex, bool created)
		{
			if (created && (this._createTimestampColumnObject != null))
				this._createTimestampColumnObject.SetValue(physicalIndex, this._importTimestamp, this._transaction);
			if (this._updateTimestampColumnObject != null)
				this._updateTimestampColumnObject.SetValue(physicalIndex, this._importTimestamp, this._transaction);
			if (this._wasUpdated != null)
			{
				// Growing to physicalIndex + 1 makes physicalIndex addressable; marking row 9 on a
				// list of 5 entries grows it to at least 10.
				this._wasUpdated.MinimumResize(physicalIndex + 1);
				this._wasUpdated[physicalIndex] = true;
			}
		}

		/// <summary>
		/// _beginCount counts the Begin calls of the current run and _endCount the EndImport calls.
		/// Begin calls after the first only increment the count.
		/// </summary>
		int _beginCount = 0,
			_endCount = 0;
		/// <summary>
		/// Number of matching Begin and End calls after which EndImport actually finishes the run.
		/// With the default of 1, a single Begin and a single EndImport form one run.
		/// </summary>
		int _beginEndTransactionCounts = 1;
		/// <summary>
		/// Gets or sets the number of nested Begin...()/End() transactions to really announce to observers
		/// </summary>
		public int BeginEndTransactionsCounts
		{
			get { return this._beginEndTransactionCounts; }
			set { this._beginEndTransactionCounts = value; }
		}

		/// <summary>
		/// Finishes importing or geocoding data into a layer.
		/// </summary>
		/// <param name="canceled">true, if the import was canceled and its changes are rolled back.</param>
		public void EndImport(bool canceled)
		{
			// With BeginEndTransactionsCounts at 2, two Begin calls bring _beginCount to 2. The
			// first EndImport leaves _endCount at 1 and returns. The second brings it to 2,
			// finishes the run and resets both counts.
			this._endCount++;
			if (!(this._beginCount == this._beginEndTransactionCounts
				&& this._endCount == this._beginEndTransactionCounts))
				return;
			this._beginCount = 0;
			this._endCount = 0;
			// Without an active run, only the disposal of trees and the update list below takes
			// place.
			if (this.ImportInProgress)
			{
				// Only the geocode Begin methods install the append stream bundle. Its streams are
				// closed and the bundle replaced, and then the layer's box is either recomputed,
				// when a reposition flagged an edge, or set from the boxes grown during the run.
				if (this._targetLayerStreamBundle.GeoDataStream != null)
				{
					((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.GeoPointerStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.GeoPointerStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.KeyIndexStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.KeyIndexStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.ObjectKeyStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.ObjectKeyStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.SortIndexStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.SortIndexStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.SortOrderStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.SortOrderStream).CloseWithoutSaving();
					if (this._targetLayerStreamBundle.MapAnchorsStream != null)
						((CacheBlockStream)this._targetLayerStreamBundle.MapAnchorsStream).CloseWithoutSaving();
					this._targetLayerStreamBundle = new LayerStreamBundle();
					if (this._bboxUpdateNeeded != 0)
						this._targetLayer.UpdateGeoBoundingBox(this._transaction);
					else
						this._targetLayer.SetBoundingBox(this._newBoundingBox, this._newProjectedBoundingBox);
				}
				this._geocoders = null;

				// Run flags are cleared and pending Sum values dropped before the rollback, so
				// nothing held in _unroundedValues reaches the columns.
				if (canceled)
				{
					this._isImporting = false;
					this._isGeocoding_Match = false;
					this._isGeocoding_XY = false;
					this._isGeocoding_Address = false;
					this._unroundedValues.Clear();
					this._targetLayer.RollbackTransaction();
				}
				else
				{
					// Pending Sum results are written once each, through the column indexer keyed
					// by physical row, before aggregation finishes and the transaction is
					// committed.
					foreach (KeyValuePair<int, Dictionary<int, double>> kp in this._unroundedValues)
					{
						Column col = this._columnObjects[kp.Key];
						foreach (KeyValuePair<int, double> idx_val in kp.Value)
							col[idx_val.Key] = idx_val.Value;
					}
					this._unroundedValues.Clear();
					bool aggregateDone = false;
					// If owner columns were aggregated, point layers with cells get their
					// aggregation cells rebuilt before FinishMultiAggregation. aggregateDone
					// prevents a second rebuild further down.
					if (this._aggregationHelperSet != null)
					{
						if (this._targetLayer.IsPointLayerWithCells_Impl)
						{
							this._targetLayer.RebuildAggregationCells_Impl(this._transaction);
							aggregateDone = true;
						}
						this._targetLayer.FinishMultiAggregation(this._aggregationHelperSet);
					}
					// Objects that are neither deleted nor grouped and were never marked by
					// MarkObjectUpdated are collected and deleted in one call. Resizing to the
					// physical count first makes every index in the loop addressable.
					if (this._wasUpdated != null)
					{
						this._wasUpdated.MinimumResize(this._targetLayer.PhysicalObjectCount_Impl);
						List<int> indexToDelete = new List<int>();
						for (int pos = 0; pos < this._targetLayer.PhysicalObjectCount_Impl; ++pos)
						{
							if ((!this._targetLayer.IsDeletedOrGrouped_Impl(pos)) && (!this._wasUpdated[pos]))
								indexToDelete.Add(pos);
						}
						if (indexToDelete.Count > 0)
							this._targetLayer.DeleteGeoObjects_Unsorted_Impl(indexToDelete.ToArray(), this._transaction, true);
					}
					// A run that may change geometry, as decided by CanChangeGeoObjects, rebuilds
					// aggregation cells of point layers with cells, unless that already happened
					// above.
					if ((this.CanChangeGeoObjects) && (this._targetLayer.IsPointLayerWithCells_Impl) && (!aggregateDone))
						this._targetLayer.RebuildAggregationCells_Impl(this._transaction);
					this._isImporting = false;
					this._isGeocoding_Match = false;
					this._isGeocoding_XY = false;
					this._isGeocoding_Address = false;
					// Run flags are cleared before the commit, so ImportInProgress is already
					// false when the commit runs.
					this._targetLayer.CommitTransaction();
				}
			}
			// The trees and the update list are disposed after every EndImport that passes the
			// count check: committed, canceled, or with no run active.
			if (this._compareIndex != null)
			{
				this._compareIndex.Dispose();
				this._compareIndex = null;
			}
			if (this._extendedGcCompareIndex != null)
			{
				this._extendedGcCompareIndex.Dispose();
				this._extendedGcCompareIndex = null;
			}
			if (this._wasUpdated != null)
			{
				this._wasUpdated.Dispose();
				this._wasUpdated = null;
			}
			this._transaction = null;
		}

		/// <summary>
		/// False for plain import runs, which only write columns. Also false for extended geocoding
		/// that neither creates, removes nor repositions objects. Every other geocoding run counts
		/// as one that changes geometry.
		/// </summary>
		bool CanChangeGeoObjects
		{
			get
			{
				if ((!this._isGeocoding_Address) && (!this._isGeocoding_Match) && (!this._isGeocoding_XY))
					return false;
				if (this._extendedGeocode && (!this._createObjectsOnGeocode) && (!this._removeUnupdatedObjects) && (!this._repositionUpdatedObjects))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Resolves and prepares every column a run will touch. checkMatchColumn asks for the match
		/// column, used only when NeedsMatchColumn holds. performClear allows clearing of
		/// Initialize-flagged import columns and of the count, quality and address columns.
		/// BeginImport passes true for both, the geocode Begin methods pass false for clearing. A
		/// missing import or match column throws NullReferenceException("Err_ImportColumnIsNull").
		/// </summary>
		void CheckColumns(bool checkMatchColumn, bool performClear)
		{
			if (checkMatchColumn && this.NeedsMatchColumn)
			{
				this._compareColumnObject =
							(Column)this._matchLayer.GetColumnByID(this._compareColumn.TargetColKey);
				if (this._compareColumnObject == null)
					throw new NullReferenceException("Err_ImportColumnIsNull");
				// A missing culture name defaults to the current culture's name. All compare
				// values of the run are then converted with that one culture.
				if (this._compareColumn.Format == null)
				{
					CultureInfo fmt = CultureInfo.CurrentCulture;
					this._compareColumn.Format = fmt.Name;
				}
			}

			// The matching pairs are read again at every Begin, so changes to the match layer's
			// pairs take effect with the next run.
			if (this._useAdditionalMatchings && this._matchLayer != null)
				this._additionalMatchings = this._matchLayer.AdditionalMatchings;
			else
				this._additionalMatchings = null;

			// Configures every target column for direct writes: formulas are switched off and
			// linked columns unlinked, and values aggregated from below are switched to
			// NoAggregation. Undo state is stored before any clear happens.
			this._columnObjects =
				new Column[this._importColumns.Length];
			for (int ii = 0; ii < this._importColumns.Length; ++ii)
			{
				this._columnObjects[ii] = (Column)this._targetLayer.GetColumnByID(this._importColumns[ii].TargetColKey);
				if (this._columnObjects[ii] == null)
					throw new NullReferenceException("Err_ImportColumnIsNull");
				// Import into the ID column of a layer that has a member column is refused with
				// ArgumentException("Err_CantImportIntoIDColumn").
				if (this._columnObjects[ii].IsIDColumn && this._targetLayer.MemberColumn != null)
					throw new ArgumentException("Err_CantImportIntoIDColumn");
				if (this._columnObjects[ii].IsAggregatedFromBelow)
					this._columnObjects[ii].AggregationMode = ColumnAggregationMode.UseSpecial;
				if (this._columnObjects[ii].UseFormula)
					this._columnObjects[ii].UseFormula = false;
				if (this._columnObjects[ii].IsLinkedIn)
					this._columnObjects[ii].Unlink();
				// Text, DateTime and owner columns cannot be summed, so any action other than
				// AddUp (appending text) is forced to Overwrite.
				if ((this._columnObjects[ii].Type == ColumnType.Text) ||
					(this._columnObjects[ii].Type == ColumnType.DateTime) ||
					(this._columnObjects[ii].IsOwnerColumn) ||
					(this._columnObjects[ii].IsAlternativeOwnerColumn))
				{
					if (this._importColumns[ii].Action != ImportAction.Append)
						this._importColumns[ii].Action = ImportAction.Change;
				}

				this._columnObjects[ii].StoreAllForUndo(this._transaction);
				// Initialize clears a column only when performClear is set. The geocode Begin
				// methods therefore keep existing values even for columns flagged Initialize.
				if (this._importColumns[ii].Initialize)
				{
					if (performClear)
						this._columnObjects[ii].Clear();
				}
				// The defaulted culture name is stored in the configuration itself, so later runs
				// reuse it.
				if (this._importColumns[ii].Format == null)
					this._importColumns[ii].Format = System.Globalization.CultureInfo.CurrentCulture.Name;
			}

			// Count and quality columns must be numeric and timestamp columns text. The helpers
			// return null for the wrong type, and every writer then skips that column.
			this._countColumnObject = this.InitSpecialColumn(this._countColumnID, performClear);
			this._updateTimestampColumnObject = this.InitTimestampColumn(this._updateTimestampColumnID);
			this._createTimestampColumnObject = this.InitTimestampColumn(this._createTimestampColumnID);
			// The extended compare column is looked up in the target layer, not the match layer,
			// because extended matching finds objects created by earlier imports into the same
			// layer.
			if (this._extendedGeocode)
			{
				this._extendedGcCompareColumnObject = (Column)this._targetLayer.GetColumnByID(this._extendedGcCompareColumn.TargetColKey);
				for (int ii = 0; ii < this._importColumns.Length; ++ii)
					if (this._importColumns[ii].TargetColKey == this._extendedGcCompareColumn.TargetColKey)
					{
						this._extendedGcComparePosInData = ii;
						break;
					}
				// Without the extended compare column in the target layer, extended geocoding is
				// switched off for this and later runs.
				if (this._extendedGcCompareColumnObject == null)
					this._extendedGeocode = false;
				else if (this._extendedGcCompareColumn.Format == null)
				{
					CultureInfo fmt = CultureInfo.CurrentCulture;
					this._extendedGcCompareColumn.Format = fmt.Name;
				}
			}
			// For points, entries 0 to 2 receive postcode, city and street. For lines, entries 0
			// to 5 receive the from address followed by the to address.
			this._addressColumnObjects =
				new Column[this._addressColumnIDs.Length];
			for (int ii = 0; ii < this._addressColumnIDs.Length; ++ii)
			{
				this._addressColumnObjects[ii] = (Column)this._targetLayer.GetColumnByID(this._addressColumnIDs[ii]);
				if (this._addressColumnObjects[ii] != null)
				{
					this._addressColumnObjects[ii].UseFormula = false;
					this._addressColumnObjects[ii].Unlink();
					if (this._addressColumnObjects[ii].IsAggregatedFromBelow)
						this._addressColumnObjects[ii].AggregationMode = ColumnAggregationMode.UseSpecial;
					if (performClear)
						this._addressColumnObjects[ii].Clear();
				}
			}
			// For points, entries 0 and 1 receive city and street quality. For lines, entries 0 to
			// 3 receive from-city, from-street, to-city and to-street quality.
			this._qualityColumnObjects = new Column[this._qualityColumnIDs.Length];
			for (int ii = 0; ii < this._qualityColumnIDs.Length; ++ii)
				this._qualityColumnObjects[ii] = this.InitSpecialColumn(this._qualityColumnIDs[ii], performClear);
		}

		/// <summary>
		/// Prepares a numeric helper column the same way as an import column: aggregation mode,
		/// formula, link, undo snapshot and optional clear. Text and DateTime columns yield null,
		/// so a text count column is ignored instead of failing.
		/// </summary>
		Column InitSpecialColumn(int columnID, bool performClear)
		{
			Column col = (Column)this._targetLayer.GetColumnByID(columnID);
			if (col != null)
			{
				if ((col.Type == ColumnType.Text) ||
					(col.Type == ColumnType.DateTime))
				{
					col = null;
				}
				else
				{
					if (col.IsAggregatedFromBelow)
						col.AggregationMode = ColumnAggregationMode.UseSpecial;
					if (col.UseFormula)
						col.UseFormula = false;
					if (col.IsLinkedIn)
						col.Unlink();
					col.StoreAllForUndo(this._transaction);
					if (performClear)
						col.Clear();
				}
			}
			return col;
		}

		/// <summary>
		/// Accepts only text columns. The length is raised to at least 16 because
		/// SetImportTimestamp's pattern, yyyy-MM-dd HH:mm, has 16 characters.
		/// </summary>
		Column InitTimestampColumn(int columnID)
		{
			Column col = (Column)this._targetLayer.GetColumnByID(columnID);
			if (col != null)
			{
				if (col.Type != ColumnType.Text)
				{
					col = null;
				}
				else
				{
					if (col.Length < 16)
						col.Length = 16;
					col.StoreAllForUndo(this._transaction);
				}
			}
			return col;
		}

		/// <summary>
		/// Imports or geocodes data on a map layer (point).
		/// The position is used for geographical placement, and the data is imported
		/// into the layers columns.
		/// </summary>
		/// <param name="position">The geographical coordinates.</param>
		/// <param name="data">The data to be imported.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException">Import or Geocode not started.</exception>
		public ImportResult GeocodeData(Point position, object[] data)
		{
			// Coordinate rows are accepted only in a run opened by BeginGeocodeXY, and only on a
			// sample layer.
			if (!this._isGeocoding_XY)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Sample)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			// matchColumns 2 shifts any reported column index past the two coordinate values, so a
			// bad data value at index 0 is reported as column 2.
			return this.GeocodePoint(position, data, 2, null, null, null, 0, 0);
		}

		/// <summary>
		/// Geocodes data on a map layer (point).
		/// </summary>
		/// <param name="postcode">Postal code value.</param>
		/// <param name="city">City name.</param>
		/// <param name="street">Street name.</param>
		/// <param name="data">The data to be geocoded.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException"><ul><li>Geocode not started.</li>
		/// <li>The geocoding address adapter is not initialized.</li></ul></exception>
		public ImportResult GeocodeData(string postcode, string city, string street, object[] data)
		{
			if (!this._isGeocoding_Address)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Sample)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			int importIndex;
			// Unless repositioning, an extended match is handled here before any geocoder runs, so
			// rows for existing objects skip the geocoder calls entirely.
			if (this._extendedGeocode && !this._repositionUpdatedObjects)
			{
				importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
				if (importIndex >= 0)
				{
					if (this._updateDataOnGeocode)
					{
						ImportResult ir = this.ImportData_Index(importIndex, data);
						if (ir.ResultType != ImportResultType.OK)
						{
							// ImportData_Index reports ii + 1, and adding 2 gives ii + 3. This
							// matches GeocodePoint with matchColumns 3, so a bad value at data
							// index 1 is reported as 4 either way.
							ir.ColumnIndex += 2;
							return ir;
						}
					}
					this.MarkObjectUpdated(importIndex, false);
					return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
				}
				// With no match and creation switched off, the row is accepted without an object
				// being created.
				if (!this._createObjectsOnGeocode)
					return new ImportResult(ImportResultType.OK, -1, -1);
			}
			string formattedStreet, formattedCity;
			GeocodeResult gc = GeocodeBest(postcode, city, street, out formattedStreet, out formattedCity);
			// The city check runs first and reports column 1, and the street check reports column
			// 0. With both thresholds at 90, a result with city 95 and street 80 fails on the
			// street.
			if (gc.CityQuality < this._minCityQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 1, -1);
			if (gc.StreetQuality < this._minStreetQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
			// The geocoder's postcode and its formatted city and street are stored, not the
			// caller's input strings.
			return this.GeocodePoint(gc.GeoPosition, data, 3, gc.Postcode, formattedCity, formattedStreet, gc.CityQuality, gc.StreetQuality);
		}

		/// <summary>
		/// Geocodes data on a map layer (point) with an extra function for geocode-address
		/// </summary>
		/// <param name="position">The geographical coordinates.</param>
		/// <param name="data">The data to be imported.</param>
		/// <param name="postcode">Postal code value.</param>
		/// <param name="city">City name.</param>
		/// <param name="street">Street name.</param>
		/// <param name="cityQuality">Quality of city geocoding.</param>
		/// <param name="streetQuality">Quality of street geocoding.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		public ImportResult GeocodeData(Point position, object[] data, string postcode,
				string city, string street, int cityQuality, int streetQuality)
		{
			// The caller already supplies a position and qualities, so no geocoder is consulted.
			// The early extended check mirrors the address overload above.
			if (!this._isGeocoding_Address)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Sample)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			if (this._extendedGeocode && !this._repositionUpdatedObjects)
			{
				int importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
				if (importIndex >= 0)
				{
					if (this._updateDataOnGeocode)
					{
						ImportResult ir = this.ImportData_Index(importIndex, data);
						if (ir.ResultType != ImportResultType.OK)
						{
							ir.ColumnIndex += 2;
							return ir;
						}
					}
					this.MarkObjectUpdated(importIndex, false);
					return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
				}
				if (!this._createObjectsOnGeocode)
					return new ImportResult(ImportResultType.OK, -1, -1);
			}
			return this.GeocodePoint(position, data, 3, postcode, city, street, cityQuality, streetQuality);
		}

		/// <summary>
		/// Appends one new point object for a row, shared by the XY and address point overloads.
		/// After normalising the position and handling an extended match, it converts all values
		/// and writes the object's records to the append streams. It then raises the counts, grows
		/// the boxes, and writes the column, count, address and quality values. A FormatException
		/// is reported as InputInWrongFormat at column ii + matchColumns.
		/// </summary>
		unsafe ImportResult GeocodePoint(Point position, object[] data, int matchColumns, string postcode,
			string city, string street, int cityQuality, int streetQuality)
		{
			int ii = 0;
			try
			{
				// X is wrapped by whole multiples of 360000000 into the range above -180000000 up
				// to 180000000, and Y is clamped to ±90000000. For example, X 190000000 becomes
				// -170000000 and Y 95000000 becomes 90000000.
				if (position.X <= -180000000)
				{
					while (position.X <= -180000000)
						position.X += 360000000;
				}
				else if (position.X > 180000000)
				{
					while (position.X > 180000000)
						position.X -= 360000000;
				}
				if (position.Y > 90000000)
					position.Y = 90000000;
				else if (position.Y < -90000000)
					position.Y = -90000000;
				// This check runs for every XY row and for address rows when repositioning. A
				// found object is updated in place and, with RepositionUpdatedObjects, moved to
				// the normalised position and given the new qualities.
				if (this._extendedGeocode)
				{
					int importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
					if (importIndex >= 0)
					{
						if (this._updateDataOnGeocode)
						{
							ImportResult ir = this.ImportData_Index(importIndex, data);
							if (ir.ResultType != ImportResultType.OK)
							{
								// ImportData_Index reports ii + 1, so adding matchColumns - 1
								// yields the same ii + matchColumns numbering as the catch below.
								ir.ColumnIndex += (matchColumns - 1);
								return ir;
							}
						}
						if (this._repositionUpdatedObjects)
						{
							this.RepositionObject(importIndex, position);
							if (this._qualityColumnObjects.Length >= 1 && this._qualityColumnObjects[0] != null)
								this._qualityColumnObjects[0].SetValue(importIndex, cityQuality, this._transaction);
							if (this._qualityColumnObjects.Length >= 2 && this._qualityColumnObjects[1] != null)
								this._qualityColumnObjects[1].SetValue(importIndex, streetQuality, this._transaction);
						}
						this.MarkObjectUpdated(importIndex, false);
						return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
					}
					if (!this._createObjectsOnGeocode)
						return new ImportResult(ImportResultType.OK, -1, -1);
				}
				// Every value is converted before any stream is written, so a conversion failure
				// here returns without a partly appended object.
				object[] convertedData = new object[data.Length];
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
					convertedData[ii] = (this._columnObjects[ii].ConvertToColumnType(data[ii],
						FormatProvider(this._importColumns[ii].Format)));


				// Post-increment: the new object takes the current counter values and the counters
				// move on. With 50 physical objects, the new one gets physical index 50 and the
				// count becomes 51.
				int newKey = this._nextObjectKey++;
				int newPhysicalIndex = this._nextPhysicalIndex++;
				int newLogicalIndex = this._nextLogicalIndex++;

				var newObjectRange = new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey);

				// ObjectsChanged is fired with false before the records are written and with true
				// once counts and boxes are updated, both times for the same object range.
				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, false,
					new object[] { newObjectRange });


				// performance critical code...

				((CacheBlockStream)this._targetLayerStreamBundle.ObjectKeyStream).Write((byte*)&newKey,
					sizeof(int));

				((CacheBlockStream)this._targetLayerStreamBundle.KeyIndexStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortOrderStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortIndexStream).Write((byte*)&newLogicalIndex, 4);

				// The geo pointer stored for this object is the data stream position before its
				// header is written, which is where its record starts. Reading it after the header
				// write would point past the header.
				long geoPointerValue = this._targetLayerStreamBundle.GeoDataStream.Position;

				((CacheBlockStream)this._targetLayerStreamBundle.GeoPointerStream).Write((byte*)&geoPointerValue,
					8);

				// Each new object gets an 8-byte zero entry in the map anchors stream, keeping
				// that stream at one entry per object like the others.
				long zero = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.MapAnchorsStream).Write((byte*)&zero, 8);

				RGX_GeoObjectHeader obj = new RGX_GeoObjectHeader();
				var bb = new BoundingBox(position);
				obj.BoundingBox = new RGX_BoundingBox(bb);
				obj.Centroid = position;
				obj.ChildCount = 1;
				obj.ObjectIndex = newPhysicalIndex;
				// The record is the header followed by one Point, so ObjectSize covers exactly
				// those two.
				obj.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(Point);
				obj.AggregationLocked = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&obj,
					sizeof(RGX_GeoObjectHeader));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&position, sizeof(Point));

				// -----



				// update 'exposed' / public collections
				this._targetLayer.UpdateObjectCount(this._nextPhysicalIndex,
					this._nextLogicalIndex, this._transaction);
				// realloc columns...
				if (newPhysicalIndex >= this._columnReallocIndex)
					this._targetLayer.AllocationHint(this._nextPhysicalIndex, this._targetLayer.ColumnCount,
						0, -1);
				// The counts passed above are the already advanced counters, that is, the new
				// totals. When the new physical index reaches _columnReallocIndex, columns are
				// grown to the new count. For example, a hint of 100 on 50 objects sets that index
				// to 150, so growth starts with the object at index 150.
				this._targetLayer.ClearColumns_Impl(newPhysicalIndex, true, this._transaction);

				// The geographic box grows in place, while the projected one takes the projected
				// position and is reassigned from AddL.
				this._newBoundingBox.Add(position);
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(position));

				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, true, 
					new object[] { new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey) });

				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					// test double and int separately
					if (this._columnObjects[ii].Type == ColumnType.Integer)
					{
						// Non-int values for Integer columns must parse as a whole number. Doubles
						// and decimals are formatted with "f0" first, so 3.7 passes as "4". A
						// string must parse as it is, so "3.7" fails under a culture with a period
						// as decimal separator and raises FormatException for this column. Null,
						// DBNull and blank strings pass.
						if (data[ii] != null && (!Convert.IsDBNull(data[ii])) && (!(data[ii] is int)))
						{
							bool testInvalid = true;
							if (data[ii] is string)
							{
								if ((data[ii].ToString().Trim()).Equals(string.Empty))
									testInvalid = false;
							}
							if (testInvalid)
							{
								string formatOnString;
								if (data[ii] is double)
									formatOnString = ((double)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
								else
									if (data[ii] is decimal)
										formatOnString = ((decimal)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
									else
										formatOnString = data[ii].ToString();
								int throwAwayParsedValue;
								if (!int.TryParse(formatOnString, NumberStyles.Number,
									FormatProvider(this._importColumns[ii].Format),
									out throwAwayParsedValue))
								{
									throw new FormatException();
								}
							}
						}
					}
					// Owner columns are not written directly. The value is passed as text to
					// AggregateObject with the logical index. The helper set is started on the
					// first owner value that is non-empty or whose column has an owner layer, with
					// UpdateDuringAggregation off.
					if (this._columnObjects[ii].IsOwnerColumn ||
						this._columnObjects[ii].IsAlternativeOwnerColumn)
					{
						if (this._aggregationHelperSet == null)
						{
							if (convertedData[ii] != null && !convertedData[ii].Equals("") ||
								this._columnObjects[ii].OwnerLayer != null)
							{
								this._aggregationHelperSet = this._targetLayer.StartMultiAggregation();
								((AggregationHelperSet)this._aggregationHelperSet).UpdateDuringAggregation = false;
							}
						}
						this._columnObjects[ii].AggregateObject(newLogicalIndex,
							(string)Column.ConvertToColumnType(convertedData[ii], ColumnType.Text, null, false),
							this._aggregationHelperSet);
					}
					else
						this._columnObjects[ii].SetValue(newPhysicalIndex,
							this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
							FormatProvider(this._importColumns[ii].Format)), this._transaction);
				}
				// A created object counts as one imported row. ImportData_Index increments the
				// same column for later rows that hit the object.
				if (this._countColumnObject != null)
					this._countColumnObject.SetValue(newPhysicalIndex, 1, this._transaction);
				// Adding the new object to the extended tree lets a later row with the same
				// compare value find it instead of creating a second object.
				if (this._extendedGcCompareIndex != null)
					this.ExtendedGc_Add(data[this._extendedGcComparePosInData], newPhysicalIndex);
				this.MarkObjectUpdated(newPhysicalIndex, true);
				// Address and quality entries are written only where CheckColumns resolved a
				// column, and only up to the number of IDs supplied.
				if (this._addressColumnObjects.Length >= 1 && this._addressColumnObjects[0] != null)
					this._addressColumnObjects[0].SetValue(newPhysicalIndex, postcode, this._transaction);
				if (this._addressColumnObjects.Length >= 2 && this._addressColumnObjects[1] != null)
					this._addressColumnObjects[1].SetValue(newPhysicalIndex, city, this._transaction);
				if (this._addressColumnObjects.Length >= 3 && this._addressColumnObjects[2] != null)
					this._addressColumnObjects[2].SetValue(newPhysicalIndex, street, this._transaction);
				if (this._qualityColumnObjects.Length >= 1 && this._qualityColumnObjects[0] != null)
					this._qualityColumnObjects[0].SetValue(newPhysicalIndex, cityQuality, this._transaction);
				if (this._qualityColumnObjects.Length >= 2 && this._qualityColumnObjects[1] != null)
					this._qualityColumnObjects[1].SetValue(newPhysicalIndex, streetQuality, this._transaction);
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat,
					ii + matchColumns, -1);
			}
			return new ImportResult(ImportResultType.OK, -1, -1);
		}

		/// <summary>
		/// Imports or geocodes data on a map layer (line).
		/// The fromPosition /toPosition pair is used for geographical placement, and the data is imported
		/// into the layers columns.
		/// </summary>
		/// <param name="fromPosition">The geographical coordinates of the start point.</param>
		/// <param name="toPosition">The geographical coordinates of the end point.</param>
		/// <param name="data">The data to be imported.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException">Import or Geocode not started.</exception>
		public ImportResult GeocodeData(Point fromPosition,
			Point toPosition, object[] data)
		{
			if (!this._isGeocoding_XY)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Line)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			// matchColumns 4 shifts reported column indexes past the four coordinate values of the
			// two ends.
			return this.GeocodePoint(fromPosition, toPosition, data, 4,
				null, null, null, null, null, null, 0, 0, 0, 0);
		}

		/// <summary>
		/// Geocodes data on a map layer (line).
		/// </summary>
		/// <param name="fromPostcode">The from zip code.</param>
		/// <param name="fromCity">The from city.</param>
		/// <param name="fromStreet">The from street.</param>
		/// <param name="toPostcode">The to zip code.</param>
		/// <param name="toCity">To city.</param>
		/// <param name="toStreet">To street.</param>
		/// <param name="data">The data to be geocoded.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		public ImportResult GeocodeData(string fromPostcode, string fromCity,
			string fromStreet, string toPostcode,
			string toCity, string toStreet, object[] data)
		{
			// Line rows from addresses are accepted only in a BeginGeocodeAddress run on a line
			// layer.
			if (!this._isGeocoding_Address)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Line)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			int importIndex;
			if (this._extendedGeocode && !this._repositionUpdatedObjects)
			{
				importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
				if (importIndex >= 0)
				{
					if (this._updateDataOnGeocode)
					{
						ImportResult ir = this.ImportData_Index(importIndex, data);
						if (ir.ResultType != ImportResultType.OK)
						{
							// ImportData_Index reports ii + 1, and adding 5 matches the ii + 6
							// numbering GeocodePoint uses here with matchColumns 6.
							ir.ColumnIndex += 5;
							return ir;
						}
					}
					this.MarkObjectUpdated(importIndex, false);
					return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
				}
				if (!this._createObjectsOnGeocode)
					return new ImportResult(ImportResultType.OK, -1, -1);
			}
			string fromFormattedStreet, fromFormattedCity;
			GeocodeResult fromGc = GeocodeBest(fromPostcode, fromCity,
				fromStreet, out fromFormattedStreet, out fromFormattedCity);
			// From-address failures are reported as columns 1 and 0, like the point overload. The
			// to-address is geocoded only once the from-address has passed.
			if (fromGc.CityQuality < this._minCityQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 1, -1);
			if (fromGc.StreetQuality < this._minStreetQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
			string toFormattedStreet, toFormattedCity;
			GeocodeResult toGc = GeocodeBest(toPostcode, toCity,
				toStreet, out toFormattedStreet, out toFormattedCity);
			// To-address failures use the from-address codes shifted by three: 4 for the city and
			// 3 for the street.
			if (toGc.CityQuality < this._minCityQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 4, -1);
			if (toGc.StreetQuality < this._minStreetQuality)
				return new ImportResult(ImportResultType.MatchNotFound, 3, -1);
			// The geocoders' postcodes and formatted strings, not the caller's input, go into the
			// six address columns.
			return this.GeocodePoint(fromGc.GeoPosition, toGc.GeoPosition, data,
				6, fromGc.Postcode, fromFormattedCity, fromFormattedStreet,
				toGc.Postcode, toFormattedCity, toFormattedStreet,
				fromGc.CityQuality, fromGc.StreetQuality, toGc.CityQuality, toGc.StreetQuality);
		}

		/// <summary>
		/// Geocodes data on a map layer (line) with an extra function for geocode-address
		/// </summary>
		/// <param name="fromPosition">The geographical coordinates.</param>
		/// <param name="toPosition">The geographical coordinates.</param>
		/// <param name="data">The data to be imported.</param>
		/// <param name="fromPostcode">The from zip code.</param>
		/// <param name="fromCity">The from city.</param>
		/// <param name="fromStreet">The from street.</param>
		/// <param name="toPostcode">The to zip code.</param>
		/// <param name="toCity">To city.</param>
		/// <param name="toStreet">To street.</param>
		/// <param name="fromCityQuality">Quality of city geocoding.</param>
		/// <param name="fromStreetQuality">Quality of street geocoding.</param>
		/// <param name="toCityQuality">Quality of city geocoding.</param>
		/// <param name="toStreetQuality">Quality of street geocoding.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		public ImportResult GeocodeData(Point fromPosition,
			Point toPosition, object[] data, string fromPostcode, string fromCity,
			string fromStreet, string toPostcode,
			string toCity, string toStreet, int fromCityQuality, int fromStreetQuality,
			int toCityQuality, int toStreetQuality)
		{
			if (!this._isGeocoding_Address)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Line)
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			// Caller-supplied positions and qualities. The early extended check is the same as in
			// the address-string line overload.
			if (this._extendedGeocode && !this._repositionUpdatedObjects)
			{
				int importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
				if (importIndex >= 0)
				{
					if (this._updateDataOnGeocode)
					{
						ImportResult ir = this.ImportData_Index(importIndex, data);
						if (ir.ResultType != ImportResultType.OK)
						{
							ir.ColumnIndex += 5;
							return ir;
						}
					}
					this.MarkObjectUpdated(importIndex, false);
					return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
				}
				if (!this._createObjectsOnGeocode)
					return new ImportResult(ImportResultType.OK, -1, -1);
			}
			return this.GeocodePoint(fromPosition, toPosition, data, 6, fromPostcode, fromCity, fromStreet,
				toPostcode, toCity, toStreet, fromCityQuality, fromStreetQuality, toCityQuality, toStreetQuality);
		}

		/// <summary>
		/// Asks each non-null geocoder in array order. With no geocoders it returns
		/// GeocodeResult.CreateEmpty() and null strings.
		/// </summary>
		GeocodeResult GeocodeBest(string postcode,
			string city, string street, out string formattedStreet,
			out string formattedCity)
		{
			GeocodeResult result = GeocodeResult.CreateEmpty();
			formattedStreet = null;
			formattedCity = null;
			if (this._geocoders == null)
				return result;
			foreach (IGeocoder g_aux in this._geocoders)
			{
				if (g_aux != null)
				{
					GeocodeResult gr = g_aux.Geocode(postcode, city, street);
					// A later geocoder replaces the kept result only with a strictly higher
					// AddressQuality, so ties keep the earlier one. The formatted strings always
					// come from the geocoder that produced the kept result.
					if (gr.AddressQuality > result.AddressQuality)
					{
						result = gr;
						formattedStreet = g_aux.FormatStreetAddress(gr.Street,
							gr.HouseNumber);
						formattedCity = g_aux.FormatCityAddress(null, gr.City, gr.District);
					}
					// Once the kept result has city and street quality 100, the remaining
					// geocoders are not asked.
					if (result.CityQuality == 100 && result.StreetQuality == 100)
						return result;
				}
			}
			return result;
		}
		/// <summary>
		/// Line counterpart of the point GeocodePoint. Both ends are normalised, and an extended
		/// match may move both ends and take four qualities. A new object is written as an object
		/// header, one part header and two points, with its centroid at the centre of the ends'
		/// bounding box.
		/// </summary>
		unsafe ImportResult GeocodePoint(Point fromPosition, Point toPosition, object[] data,
			int matchColumns, string fromPostcode,
			string fromCity, string fromStreet, string toPostcode,
			string toCity, string toStreet, int fromCityQuality, int fromStreetQuality,
			int toCityQuality, int toStreetQuality)
		{
			int ii = 0;
			try
			{
				// Each end is wrapped and clamped separately, with the same rules as the point
				// version.
				if (fromPosition.X <= -180000000)
				{
					while (fromPosition.X <= -180000000)
						fromPosition.X += 360000000;
				}
				else if (fromPosition.X > 180000000)
				{
					while (fromPosition.X > 180000000)
						fromPosition.X -= 360000000;
				}
				if (fromPosition.Y > 90000000)
					fromPosition.Y = 90000000;
				else if (fromPosition.Y < -90000000)
					fromPosition.Y = -90000000;
				if (toPosition.X <= -180000000)
				{
					while (toPosition.X <= -180000000)
						toPosition.X += 360000000;
				}
				else if (toPosition.X > 180000000)
				{
					while (toPosition.X > 180000000)
						toPosition.X -= 360000000;
				}
				if (toPosition.Y > 90000000)
					toPosition.Y = 90000000;
				else if (toPosition.Y < -90000000)
					toPosition.Y = -90000000;
				// As in the point version, this check also covers address rows when repositioning.
				// Here RepositionObject replaces both ends.
				if (this._extendedGeocode)
				{
					int importIndex = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
					if (importIndex >= 0)
					{
						if (this._updateDataOnGeocode)
						{
							ImportResult ir = this.ImportData_Index(importIndex, data);
							if (ir.ResultType != ImportResultType.OK)
							{
								ir.ColumnIndex += (matchColumns - 1);
								return ir;
							}
						}
						if (this._repositionUpdatedObjects)
						{
							this.RepositionObject(importIndex, fromPosition, toPosition);
							if (this._qualityColumnObjects.Length >= 1 && this._qualityColumnObjects[0] != null)
								this._qualityColumnObjects[0].SetValue(importIndex, fromCityQuality, this._transaction);
							if (this._qualityColumnObjects.Length >= 2 && this._qualityColumnObjects[1] != null)
								this._qualityColumnObjects[1].SetValue(importIndex, fromStreetQuality, this._transaction);
							if (this._qualityColumnObjects.Length >= 3 && this._qualityColumnObjects[2] != null)
								this._qualityColumnObjects[2].SetValue(importIndex, toCityQuality, this._transaction);
							if (this._qualityColumnObjects.Length >= 4 && this._qualityColumnObjects[3] != null)
								this._qualityColumnObjects[3].SetValue(importIndex, toStreetQuality, this._transaction);
						}
						this.MarkObjectUpdated(importIndex, false);
						return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
					}
					if (!this._createObjectsOnGeocode)
						return new ImportResult(ImportResultType.OK, -1, -1);
				}


				// All values are converted before any stream write, so a conversion failure leaves
				// nothing appended.
				object[] convertedData = new object[data.Length];

				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
					convertedData[ii] = (this._columnObjects[ii].ConvertToColumnType(data[ii],
						FormatProvider(this._importColumns[ii].Format)));


				int newKey = this._nextObjectKey++;
				int newPhysicalIndex = this._nextPhysicalIndex++;
				int newLogicalIndex = this._nextLogicalIndex++;

				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, false,
					new object[] { new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey) });

				// peformance critical code...

				((CacheBlockStream)this._targetLayerStreamBundle.ObjectKeyStream).Write((byte*)&newKey,
					sizeof(int));

				((CacheBlockStream)this._targetLayerStreamBundle.KeyIndexStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortOrderStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortIndexStream).Write((byte*)&newLogicalIndex, 4);

				// The pointer must be read before the header write, so it holds the offset of this
				// object's record.
				long geoPointerValue = this._targetLayerStreamBundle.GeoDataStream.Position;

				((CacheBlockStream)this._targetLayerStreamBundle.GeoPointerStream).Write((byte*)&geoPointerValue,
					8);

				long zero = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.MapAnchorsStream).Write((byte*)&zero, 8);

				RGX_GeoObjectHeader obj = new RGX_GeoObjectHeader();
				var bb = new BoundingBox(fromPosition);
				bb.Add(toPosition);
				obj.BoundingBox = new RGX_BoundingBox(bb);
				obj.Centroid = bb.Center;
				obj.ChildCount = 1;
				obj.ObjectIndex = newPhysicalIndex;
				// The object's ObjectSize counts the object header, the part header and both
				// points.
				obj.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) +
					(2 * sizeof(Point));
				obj.AggregationLocked = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&obj,
					sizeof(RGX_GeoObjectHeader));
				RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
				part.BoundingBox = obj.BoundingBox;
				part.ChildCount = 2;
				// The part's ObjectSize counts only the part header and its two points, without
				// the object header.
				part.ObjectSize = sizeof(RGX_ObjectPartHeader) + 2 * sizeof(Point);
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&part,
					sizeof(RGX_ObjectPartHeader));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&fromPosition, sizeof(Point));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&toPosition, sizeof(Point));

				// -----



				// update 'exposed' / public collections
				this._targetLayer.UpdateObjectCount(this._nextPhysicalIndex,
					this._nextLogicalIndex, this._transaction);

				// realloc columns...
				if (newPhysicalIndex >= this._columnReallocIndex)
					this._targetLayer.AllocationHint(this._nextPhysicalIndex, this._targetLayer.ColumnCount,
						0, -1);
				// Same counting, column growth and row clearing as the point version.
				this._targetLayer.ClearColumns_Impl(newPhysicalIndex, true, this._transaction);

				// Both ends grow the geographic box and, after projection, the projected box.
				this._newBoundingBox.Add(fromPosition);
				this._newBoundingBox.Extend(toPosition);
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(fromPosition));
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(toPosition));

				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, true,
					new object[] { new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey) });

				// Same validation and writing loop as the point version, including the integer
				// check and owner-column aggregation.
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					// test double and int separately
					if (this._columnObjects[ii].Type == ColumnType.Integer)
					{
						if (data[ii] != null && (!Convert.IsDBNull(data[ii])) && (!(data[ii] is int)))
						{
							bool testInvalid = true;
							if (data[ii] is string)
							{
								if ((data[ii].ToString().Trim()).Equals(string.Empty))
									testInvalid = false;
							}
							if (testInvalid)
							{
								string formatOnString;
								if (data[ii] is double)
									formatOnString = ((double)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
								else
									if (data[ii] is decimal)
										formatOnString = ((decimal)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
									else
										formatOnString = data[ii].ToString();
								int throwAwayParsedValue;
								if (!int.TryParse(formatOnString, NumberStyles.Number,
									FormatProvider(this._importColumns[ii].Format),
									out throwAwayParsedValue))
								{
									throw new FormatException();
								}
							}
						}
					}
					if (this._columnObjects[ii].IsOwnerColumn ||
						this._columnObjects[ii].IsAlternativeOwnerColumn)
					{
						if (this._aggregationHelperSet == null)
						{
							if (convertedData[ii] != null && !convertedData[ii].Equals("") ||
								this._columnObjects[ii].OwnerLayer != null)
							{
								this._aggregationHelperSet = this._targetLayer.StartMultiAggregation();
							}
						}
						this._columnObjects[ii].AggregateObject(newLogicalIndex,
							(string)Column.ConvertToColumnType(convertedData[ii], ColumnType.Text, null, false),
							this._aggregationHelperSet);
					}
					else
						this._columnObjects[ii].SetValue(newPhysicalIndex,
							this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
							FormatProvider(this._importColumns[ii].Format)), this._transaction);
				}
				if (this._countColumnObject != null)
					this._countColumnObject.SetValue(newPhysicalIndex, 1, this._transaction);
				if (this._extendedGcCompareIndex != null)
					this.ExtendedGc_Add(data[this._extendedGcComparePosInData], newPhysicalIndex);
				this.MarkObjectUpdated(newPhysicalIndex, true);
				// Six address entries hold the from address and then the to address, each written
				// only if that column resolved.
				if (this._addressColumnObjects.Length >= 1 && this._addressColumnObjects[0] != null)
					this._addressColumnObjects[0].SetValue(newPhysicalIndex,
						(object)fromPostcode, this._transaction);
				if (this._addressColumnObjects.Length >= 2 && this._addressColumnObjects[1] != null)
					this._addressColumnObjects[1].SetValue(newPhysicalIndex,
						(object)fromCity, this._transaction);
				if (this._addressColumnObjects.Length >= 3 && this._addressColumnObjects[2] != null)
					this._addressColumnObjects[2].SetValue(newPhysicalIndex,
						(object)fromStreet, this._transaction);
				if (this._addressColumnObjects.Length >= 4 && this._addressColumnObjects[3] != null)
					this._addressColumnObjects[3].SetValue(newPhysicalIndex,
						(object)toPostcode, this._transaction);
				if (this._addressColumnObjects.Length >= 5 && this._addressColumnObjects[4] != null)
					this._addressColumnObjects[4].SetValue(newPhysicalIndex,
						(object)toCity, this._transaction);
				if (this._addressColumnObjects.Length >= 6 && this._addressColumnObjects[5] != null)
					this._addressColumnObjects[5].SetValue(newPhysicalIndex,
						(object)toStreet, this._transaction);
				// Four quality entries hold from-city, from-street, to-city and to-street quality.
				if (this._qualityColumnObjects.Length >= 1 && this._qualityColumnObjects[0] != null)
					this._qualityColumnObjects[0].SetValue(newPhysicalIndex, fromCityQuality, this._transaction);
				if (this._qualityColumnObjects.Length >= 2 && this._qualityColumnObjects[1] != null)
					this._qualityColumnObjects[1].SetValue(newPhysicalIndex, fromStreetQuality, this._transaction);
				if (this._qualityColumnObjects.Length >= 3 && this._qualityColumnObjects[2] != null)
					this._qualityColumnObjects[2].SetValue(newPhysicalIndex, toCityQuality, this._transaction);
				if (this._qualityColumnObjects.Length >= 4 && this._qualityColumnObjects[3] != null)
					this._qualityColumnObjects[3].SetValue(newPhysicalIndex, toStreetQuality, this._transaction);
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat,
					ii + matchColumns, -1);
			}
			return new ImportResult(ImportResultType.OK, -1, -1);
		}

		/// <summary>
		/// Imports or geocodes data on a sample/line/area layer (match).
		/// </summary>
		/// <param name="compareValue">The match value.</param>
		/// <param name="data">The data to be imported.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException"><ul><li>Import or Geocode not started.</li>
		/// <li>The target layer type is not sample-layer.</li></ul></exception>
		/// <exception cref="InvalidCastException">Compare value is in the wrong column DataType.</exception>
		/// <exception cref="FormatException">Import data is in the wrong format</exception>
		unsafe public ImportResult GeocodeData(object compareValue, object[] data)
		{
			if (!this._isGeocoding_Match)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Sample)
				throw new InvalidOperationException("Err_WrongTargetLayerType");

			// ii starts at -1, so a FormatException from Find, before the column loops run, is
			// reported as column 0, the compare value. A failure at data column ii is reported as
			// ii + 1.
			int ii = -1;
			try
			{
				bool additionalMatchingUsed = false;
				// An extended match here always writes the row's data, whatever
				// UpdateDataOnGeocode says. With repositioning, the compare value must also find a
				// match object, into which the object is then moved.
				if (this._extendedGeocode)
				{
					int importIndexCompare = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
					if (importIndexCompare >= 0)
					{
						int foundIndex = -1;
						if (this._repositionUpdatedObjects)
						{
							// A repositioning row whose compare value finds no match object is
							// reported as MatchNotFound at column 0, and the existing object is
							// left as it was.
							foundIndex = this.Find(compareValue, out additionalMatchingUsed);
							if (foundIndex < 0)
								return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
						}

						ImportResult ir = this.ImportData_Index(importIndexCompare, data);
						if (ir.ResultType != ImportResultType.OK)
							return ir;

						if (foundIndex >= 0)
							this.RepositionObject(importIndexCompare, foundIndex);
						this.MarkObjectUpdated(importIndexCompare, false);
						if (additionalMatchingUsed)
							this._additionalMatchCount++;
						return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
					}
					if (!this._createObjectsOnGeocode)
						return new ImportResult(ImportResultType.OK, -1, -1);
				}
				// A compare value that finds no match object yields MatchNotFound at column 0, and
				// nothing is written.
				int foundIndex2 = this.Find(compareValue, out additionalMatchingUsed);
				if (foundIndex2 < 0)
					return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
				// The new point is a random point of the match object, so the same compare value
				// can place two rows at different positions.
				Point position = this._matchLayer.GetGeoRandomPoint_Unsorted(foundIndex2);
				object[] convertedData = new object[data.Length];
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
					convertedData[ii] = (this._columnObjects[ii].ConvertToColumnType(data[ii],
						FormatProvider(this._importColumns[ii].Format)));


				int newKey = this._nextObjectKey++;
				int newPhysicalIndex = this._nextPhysicalIndex++;
				int newLogicalIndex = this._nextLogicalIndex++;

				long zero;

				// performance critical code...

				((CacheBlockStream)this._targetLayerStreamBundle.ObjectKeyStream).Write((byte*)&newKey,
					sizeof(int));

				((CacheBlockStream)this._targetLayerStreamBundle.KeyIndexStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortOrderStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortIndexStream).Write((byte*)&newLogicalIndex, 4);

				long geoPointerValue = this._targetLayerStreamBundle.GeoDataStream.Position;

				((CacheBlockStream)this._targetLayerStreamBundle.GeoPointerStream).Write((byte*)&geoPointerValue,
					8);

				zero = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.MapAnchorsStream).Write((byte*)&zero, 8);

				RGX_GeoObjectHeader obj = new RGX_GeoObjectHeader();
				var bb = new BoundingBox(position);
				obj.BoundingBox = new RGX_BoundingBox(bb);
				obj.Centroid = position;
				obj.ChildCount = 1;
				obj.ObjectIndex = newPhysicalIndex;
				obj.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(Point);
				obj.AggregationLocked = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&obj,
					sizeof(RGX_GeoObjectHeader));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&position, sizeof(Point));

				// -----

				// update 'exposed' / public collections
				this._targetLayer.UpdateObjectCount(this._nextPhysicalIndex,
					this._nextLogicalIndex, this._transaction);

				// realloc columns...
				if (newPhysicalIndex >= this._columnReallocIndex)
					this._targetLayer.AllocationHint(this._nextPhysicalIndex, this._targetLayer.ColumnCount,
						0, -1);
				this._targetLayer.ClearColumns_Impl(newPhysicalIndex, true, this._transaction);

				this._newBoundingBox.Add(position);
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(position));

				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, true,
					new object[] { new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey) });

				// The data values are written after the object exists, like in the coordinate
				// paths. Owner columns go through aggregation, everything else through SetValue.
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					if (this._columnObjects[ii].IsOwnerColumn ||
						this._columnObjects[ii].IsAlternativeOwnerColumn)
					{
						if (this._aggregationHelperSet == null)
						{
							if (convertedData[ii] != null && !convertedData[ii].Equals("") ||
								this._columnObjects[ii].OwnerLayer != null)
							{
								this._aggregationHelperSet = this._targetLayer.StartMultiAggregation();
								((AggregationHelperSet)this._aggregationHelperSet).UpdateDuringAggregation = false;
							}
						}
						this._columnObjects[ii].AggregateObject(newLogicalIndex,
							(string)Column.ConvertToColumnType(convertedData[ii], ColumnType.Text, null, false),
							this._aggregationHelperSet);
					}
					else
						this._columnObjects[ii].SetValue(newPhysicalIndex,
							this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
							FormatProvider(this._importColumns[ii].Format)), this._transaction);
				}
				if (this._countColumnObject != null)
					this._countColumnObject.SetValue(newPhysicalIndex, 1, this._transaction);
				if (this._extendedGcCompareIndex != null)
					this.ExtendedGc_Add(data[this._extendedGcComparePosInData], newPhysicalIndex);
				this.MarkObjectUpdated(newPhysicalIndex, true);
				// The additional-match counter rises only after the new object has been written
				// successfully.
				if (additionalMatchingUsed)
					this._additionalMatchCount++;
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat, ii + 1, -1);
			}
			return new ImportResult(ImportResultType.OK, -1, -1);
		}

		/// <summary>
		/// Imports or geocodes data on a line layer (matches from column).
		/// </summary>
		/// <param name="compareFrom">The match value for the start point of the line.</param>
		/// <param name="compareTo">The match value for the end point of the line.</param>
		/// <param name="data">The data to be imported.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException">Import or Geocode not started.</exception>
		/// <exception cref="InvalidCastException">Compare value is in the wrong column DataType.</exception>
		/// <exception cref="FormatException">Import data is in the wrong format</exception>
		unsafe public ImportResult GeocodeData(object compareFrom,
			object compareTo, object[] data)
		{
			if (!this._isGeocoding_Match)
				throw new InvalidOperationException("Err_NotImporting");
			if (this._targetLayer.Type != LayerType.Line)
				throw new InvalidOperationException("Err_WrongTargetLayerType");

			// ii moves from -2 to -1 across the two Find calls. A FormatException in compareFrom
			// is reported as column 0, one in compareTo as column 1, and data column ii as ii + 2.
			int ii = -2;
			try
			{
				bool additionalMatchingUsed = false;
				if (this._extendedGeocode)
				{
					int importIndexCompare = this.ExtendedGc_Find(data[this._extendedGcComparePosInData]);
					if (importIndexCompare >= 0)
					{
						int foundIndexA = -1,
							foundIndexB = -1;
						// When repositioning, both compare values must find match objects. A
						// failed from value is reported as column 0 and a failed to value as
						// column 1.
						if (this._repositionUpdatedObjects)
						{
							foundIndexA = this.Find(compareFrom, out additionalMatchingUsed);
							if (foundIndexA < 0)
								return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
							bool additionalMatchingUsedB;
							foundIndexB = this.Find(compareTo, out additionalMatchingUsedB);
							additionalMatchingUsed |= additionalMatchingUsedB;
							if (foundIndexB < 0)
								return new ImportResult(ImportResultType.MatchNotFound, 1, -1);
						}
						// Unlike the single-value match overload, data is written here only when
						// UpdateDataOnGeocode is set.
						if (this._updateDataOnGeocode)
						{
							ImportResult ir = this.ImportData_Index(importIndexCompare, data);
							if (ir.ResultType != ImportResultType.OK)
								return ir;
						}
						if ((foundIndexA >= 0) && (foundIndexB >= 0))
							this.RepositionObject(importIndexCompare, foundIndexA, foundIndexB);
						this.MarkObjectUpdated(importIndexCompare, false);
						if (additionalMatchingUsed)
							this._additionalMatchCount++;
						return new ImportResult(ImportResultType.MatchedNotChanged, -1, -1);
					}
					if (!this._createObjectsOnGeocode)
						return new ImportResult(ImportResultType.OK, -1, -1);
				}
				// Both lookups run before either result is checked, so a missing from match is
				// reported even when the to match is also missing.
				int foundIndex = this.Find(compareFrom, out additionalMatchingUsed);
				ii = -1;
				bool tmpAdditionalMatchingUsed = false;
				int foundIndex_2 = this.Find(compareTo, out tmpAdditionalMatchingUsed);
				additionalMatchingUsed |= tmpAdditionalMatchingUsed;
				if (foundIndex < 0)
					return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
				if (foundIndex_2 < 0)
					return new ImportResult(ImportResultType.MatchNotFound, 1, -1);

				object[] convertedData = new object[data.Length];
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
					convertedData[ii] = (this._columnObjects[ii].ConvertToColumnType(data[ii],
						FormatProvider(this._importColumns[ii].Format)));

				// The ends are the centroids of the two match objects, unlike the point overload,
				// which picks a random point.
				Point fromPosition = this._matchLayer.GetGeoObjectCentroid_Unsorted_Impl(foundIndex);
				Point toPosition = this._matchLayer.GetGeoObjectCentroid_Unsorted_Impl(foundIndex_2);

				int newKey = this._nextObjectKey++;
				int newPhysicalIndex = this._nextPhysicalIndex++;
				int newLogicalIndex = this._nextLogicalIndex++;

				// performance critical code...

				((CacheBlockStream)this._targetLayerStreamBundle.ObjectKeyStream).Write((byte*)&newKey,
					sizeof(int));

				((CacheBlockStream)this._targetLayerStreamBundle.KeyIndexStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortOrderStream).Write((byte*)&newPhysicalIndex, 4);
				((CacheBlockStream)this._targetLayerStreamBundle.SortIndexStream).Write((byte*)&newLogicalIndex, 4);

				long geoPointerValue = this._targetLayerStreamBundle.GeoDataStream.Position;

				((CacheBlockStream)this._targetLayerStreamBundle.GeoPointerStream).Write((byte*)&geoPointerValue,
					8);

				long zero = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.MapAnchorsStream).Write((byte*)&zero, 8);

				RGX_GeoObjectHeader obj = new RGX_GeoObjectHeader();
				var bb = new BoundingBox(fromPosition);
				bb.Add(toPosition);
				obj.BoundingBox = new RGX_BoundingBox(bb);
				obj.Centroid = bb.Center;
				obj.ChildCount = 1;
				obj.ObjectIndex = newPhysicalIndex;
				obj.ObjectSize = sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) +
					(2 * sizeof(Point));
				obj.AggregationLocked = 0;
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&obj,
					sizeof(RGX_GeoObjectHeader));
				RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
				part.BoundingBox = obj.BoundingBox;
				part.ChildCount = 2;
				part.ObjectSize = sizeof(RGX_ObjectPartHeader) + 2 * sizeof(Point);
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&part,
					sizeof(RGX_ObjectPartHeader));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&fromPosition, sizeof(Point));
				((CacheBlockStream)this._targetLayerStreamBundle.GeoDataStream).Write((byte*)&toPosition, sizeof(Point));

				// -----


				// update 'exposed' / public collections
				this._targetLayer.UpdateObjectCount(this._nextPhysicalIndex,
					this._nextLogicalIndex, this._transaction);

				// realloc columns...
				if (newPhysicalIndex >= this._columnReallocIndex)
					this._targetLayer.AllocationHint(this._nextPhysicalIndex, this._targetLayer.ColumnCount,
						0, -1);
				this._targetLayer.ClearColumns_Impl(newPhysicalIndex, true, this._transaction);

				this._newBoundingBox.Add(fromPosition);
				this._newBoundingBox.Extend(toPosition);
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(fromPosition));
				this._newProjectedBoundingBox =
					this._newProjectedBoundingBox.AddL(this._targetLayerProjection.Project(toPosition));
				EventHub.FireEvent(this._transaction, this._targetLayer, EventHub.EventType.ObjectsChanged, true,
					new object[] { new EventHub.ObjectRange(newPhysicalIndex, newLogicalIndex, newKey) });

				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					if (this._columnObjects[ii].IsOwnerColumn ||
						this._columnObjects[ii].IsAlternativeOwnerColumn)
					{
						if (this._aggregationHelperSet == null)
						{
							if (convertedData[ii] != null && !convertedData[ii].Equals("") ||
								this._columnObjects[ii].OwnerLayer != null)
							{
								this._aggregationHelperSet = this._targetLayer.StartMultiAggregation();
							}
						}
						this._columnObjects[ii].AggregateObject(newLogicalIndex,
							(string)Column.ConvertToColumnType(convertedData[ii], ColumnType.Text, null, false),
							this._aggregationHelperSet);
					}
					else
						this._columnObjects[ii].SetValue(newPhysicalIndex,
							this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
							FormatProvider(this._importColumns[ii].Format)), this._transaction);
				}
				if (this._countColumnObject != null)
					this._countColumnObject.SetValue(newPhysicalIndex, 1, this._transaction);
				if (this._extendedGcCompareIndex != null)
					this.ExtendedGc_Add(data[this._extendedGcComparePosInData], newPhysicalIndex);
				this.MarkObjectUpdated(newPhysicalIndex, true);
				if (additionalMatchingUsed)
					this._additionalMatchCount++;
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat, ii + 2, -1);
			}
			return new ImportResult(ImportResultType.OK, -1, -1);
		}

		/// <summary>
		/// Imports data into an existing geo object.
		/// </summary>
		/// <param name="compareValue">The match value.</param>
		/// <param name="data">The data to import.</param>
		/// <returns>ImportResult tells the success of the operation.</returns>
		/// <exception cref="InvalidOperationException">Import or Geocode not started.</exception>
		/// <exception cref="InvalidCastException">Compare value is in the wrong column DataType.</exception>
		/// <exception cref="FormatException">Import data is in the wrong format</exception>
		public ImportResult ImportData(object compareValue, object[] data)
		{
			// Looks up an existing object by compareValue and updates it through ImportData_Index.
			// No object is ever created.
			if (!this._isImporting)
				throw new InvalidOperationException("Err_NotImporting");

			int foundIndex;
			bool additionalMatchingUsed = false;
			try
			{
				// A compare value in the wrong format is reported as column 0.
				foundIndex = this.Find(compareValue, out additionalMatchingUsed);
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat,
					0, -1);
			}
			if (foundIndex < 0)
				return new ImportResult(ImportResultType.MatchNotFound, 0, -1);
			// The count rises before the data is written, so a row that later fails in
			// ImportData_Index still counts as an additional match.
			if (additionalMatchingUsed)
				this._additionalMatchCount++;
			return this.ImportData_Index(foundIndex, data);
		}

		/// <summary>
		/// Writes one row into the existing object at physical index importIndex. A first pass
		/// validates and converts every value, so a FormatException there returns before any column
		/// of the row is written. A second pass writes the values, summing for AddUp columns, then
		/// the count column is incremented and the object marked updated. Failures are reported as
		/// column ii + 1.
		/// </summary>
		internal ImportResult ImportData_Index(int importIndex, object[] data)
		{
			int ii = 0;
			try
			{
				object[] convertedData = new object[data.Length];
				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					// test double and int separately
					if (this._columnObjects[ii].Type == ColumnType.Integer)
					{
						if (data[ii] != null && (!Convert.IsDBNull(data[ii])) && (!(data[ii] is int)))
						{
							bool testInvalid = true;
							if (data[ii] is string)
							{
								if ((data[ii].ToString().Trim()).Equals(string.Empty))
									testInvalid = false;
							}
							if (testInvalid)
							{
								string formatOnString;
								if (data[ii] is double)
									formatOnString = ((double)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
								else
									if (data[ii] is decimal)
										formatOnString = ((decimal)data[ii]).ToString("f0", FormatProvider(this._importColumns[ii].Format));
									else
										formatOnString = data[ii].ToString();
								int throwAwayParsedValue;
								if (!int.TryParse(formatOnString, NumberStyles.Number,
									FormatProvider(this._importColumns[ii].Format),
									out throwAwayParsedValue))
								{
									throw new FormatException();
								}
							}
						}
					}

					// AddUp values are converted to DoubleByte, whatever the column type, so they
					// can be added to the current value as doubles.
					if (this._importColumns[ii].Action == ImportAction.AddUp)
						convertedData[ii] = Column.ConvertToColumnType(data[ii], ColumnType.DoubleByte,
							FormatProvider(this._importColumns[ii].Format), true);
					else
						convertedData[ii] = (this._columnObjects[ii].ConvertToColumnType(data[ii],
							FormatProvider(this._importColumns[ii].Format)));
				}

				for (ii = 0; ii < Math.Min(data.Length, this._importColumns.Length); ii++)
				{
					if (this._columnObjects[ii].IsOwnerColumn ||
						this._columnObjects[ii].IsAlternativeOwnerColumn)
					{
						if (this._aggregationHelperSet == null)
						{
							if (convertedData[ii] != null && !convertedData[ii].Equals("") ||
								this._columnObjects[ii].OwnerLayer != null)
							{
								this._aggregationHelperSet = this._targetLayer.StartMultiAggregation();
								((AggregationHelperSet)this._aggregationHelperSet).UpdateDuringAggregation = false;
							}
						}
						// AggregateObject expects a logical index, so the physical importIndex is
						// mapped through the target layer first.
						this._columnObjects[ii].AggregateObject(this._targetLayer.UnsortedIndexToSortedIndex_Impl(importIndex),
							(string)Column.ConvertToColumnType(convertedData[ii], ColumnType.Text, null, false),
							this._aggregationHelperSet);
					}
					else if (this._importColumns[ii].Action == ImportAction.AddUp)
					{
						// for sum columns, this will actually add the values, not simply perform a change of a value...
						if (convertedData[ii] != null && !Convert.IsDBNull(convertedData[ii]))
						{
							// Integer and Decimal sums are held unrounded in _unroundedValues and
							// written only at EndImport. For example, two rows adding 2.4 to a row
							// holding 10 accumulate to 14.8, which is written once.
							if (this._columnObjects[ii].Type == ColumnType.Integer ||
								this._columnObjects[ii].Type == ColumnType.Decimal)
							{
								if (!this._unroundedValues.ContainsKey(ii))
									this._unroundedValues[ii] = new Dictionary<int, double>();
								// The running total starts from the column's stored value on the
								// first hit of a row and continues from the held total after that.
								if (this._unroundedValues[ii].ContainsKey(importIndex))
								{
									double value = this._unroundedValues[ii][importIndex];
									value += (double)convertedData[ii];
									this._unroundedValues[ii][importIndex] = value;
								}
								else
								{
									double value = this._columnObjects[ii].GetValueAsDouble(importIndex);
									value += (double)convertedData[ii];
									this._unroundedValues[ii][importIndex] = value;
								}
							}
							else
							{
								// For other column types, a null cell in a nullable column takes
								// the imported value as it is. Otherwise the value is added to the
								// stored double and written back at once.
								if (this._columnObjects[ii].IsNullable_Impl && this._columnObjects[ii].IsNull_Impl(importIndex))
									this._columnObjects[ii].SetValue(importIndex,
										this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
										FormatProvider(this._importColumns[ii].Format)), this._transaction);
								else
								{
									double value = this._columnObjects[ii].GetValueAsDouble(importIndex);
									value += (double)convertedData[ii];
									this._columnObjects[ii].SetValue(importIndex,
										this._columnObjects[ii].ConvertToColumnType(value,
										FormatProvider(this._importColumns[ii].Format)), this._transaction);
								}
							}
						}
					}
					else
						this._columnObjects[ii].SetValue(importIndex,
							this._columnObjects[ii].ConvertToColumnType(convertedData[ii],
							FormatProvider(this._importColumns[ii].Format)), this._transaction);
				}
				// Each row that hits the object adds 1, so three rows matching one object raise a
				// count that started at 0 to 3.
				if (this._countColumnObject != null)
					this._countColumnObject.SetValue(importIndex,
						1 + (this._countColumnObject.GetValueAsDouble(importIndex)), this._transaction);
				this.MarkObjectUpdated(importIndex, false);
			}
			catch (FormatException)
			{
				return new ImportResult(ImportResultType.InputInWrongFormat,
					ii + 1, -1);
			}
			return new ImportResult(ImportResultType.OK, -1, -1);
		}

		/// <summary>
		/// Resolves a compare value to a physical index in the match layer, or returns -1. Without
		/// a tree, the column's FindValue is called with the converted value. With a tree, the
		/// value is converted to text or a double according to CompareAsText and searched with the
		/// current match type.
		/// </summary>
		int Find(object compareValue, out bool additionalMatchingUsed)
		{
			additionalMatchingUsed = false;
			// Null and DBNull never match, so rows without a compare value yield MatchNotFound.
			if (compareValue == null || Convert.IsDBNull(compareValue))
				return -1;

			int foundIndex = -1;
			if (this._compareIndex == null)
			{
				object convertedCompareValue;
				convertedCompareValue = this._compareColumnObject.ConvertToColumnType(compareValue,
					FormatProvider(this._compareColumn.Format));
				if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
					return -1;
				foundIndex = this._compareColumnObject.FindValue(convertedCompareValue, this._matchType, 0);
			}
			else
			{
				if (this._compareAsText)
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.Text,
						FormatProvider(this._compareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return -1;

					bool wasFound = false;
					foundIndex = this._compareIndex.Search((string)convertedCompareValue,
						this._matchType, out wasFound);
					// A negative stored index marks an entry from additional matchings. It is
					// complemented back, so a stored -8 gives row 7, and additionalMatchingUsed is
					// set.
					if (!wasFound)
						foundIndex = -1;
					else if (foundIndex < 0)
					{
						foundIndex = ~foundIndex;
						additionalMatchingUsed = true;
					}
				}
				else
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.DoubleByte,
						FormatProvider(this._compareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return -1;
					bool wasFound = false;
					foundIndex = this._compareIndex.Search((double)convertedCompareValue,
						this._matchType, out wasFound);
					if (!wasFound)
						foundIndex = -1;
					else if (foundIndex < 0)
					{
						foundIndex = ~foundIndex;
						additionalMatchingUsed = true;
					}
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// Finds a best index match for a given compare value
		/// </summary>
		/// <param name="compareValue">the value to be compared for</param>
		/// <param name="matchType">the type of match to apply</param>
		/// <returns>a best match index for the given value</returns>
		public int FindBestMatch(object compareValue, ImportMatchType matchType)
		{
			// Public lookup with a caller-chosen match type. Unlike Find, it does not report
			// additional matchings, it catches FormatException only for numeric keys, and it
			// returns a sorted index of the match layer.
			if (compareValue == null || compareValue is DBNull)
				return -1;

			int foundIndex = -1;
			if (this._compareIndex == null)
			{
				object convertedCompareValue;
				convertedCompareValue = this._compareColumnObject.ConvertToColumnType(compareValue,
					FormatProvider(this._compareColumn.Format));
				foundIndex = this._compareColumnObject.FindValue(convertedCompareValue, matchType, 0);
			}
			else
			{
				if (this._compareAsText)
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.Text,
						FormatProvider(this._compareColumn.Format), true);
					if (convertedCompareValue == null || convertedCompareValue is DBNull)
						return -1;

					bool wasFound = false;
					foundIndex = this._compareIndex.Search((string)convertedCompareValue, matchType, out wasFound);
					if (!wasFound)
						foundIndex = -1;
					else if (foundIndex < 0)
						foundIndex = ~foundIndex;
				}
				else
				{
					try
					{
						object convertedCompareValue;
						convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.DoubleByte,
							FormatProvider(this._compareColumn.Format), true);
						if (convertedCompareValue == null || convertedCompareValue is DBNull)
							return -1;
						bool wasFound = false;
						foundIndex = this._compareIndex.Search((double)convertedCompareValue, matchType, out wasFound);
						if (!wasFound)
							foundIndex = -1;
						else if (foundIndex < 0)
							foundIndex = ~foundIndex;
					}
					catch (FormatException)
					{
						return -1;
					}
				}
			}
			return this._matchLayer.UnsortedIndexToSortedIndex_Impl(foundIndex);
		}


		/// <summary>
		/// Looks up a data value in the extended tree. Text or numeric keys are chosen by the
		/// extended compare column's type rather than by CompareAsText. Returns -1 for null or
		/// DBNull values, values that convert to nothing, no tree, or no hit.
		/// </summary>
		int ExtendedGc_Find(object compareValue)
		{
			if (compareValue == null || Convert.IsDBNull(compareValue))
				return -1;

			int foundIndex = -1;
			if (this._extendedGcCompareIndex != null)
			{
				// The Search overload without a match type is used, so extended lookups never take
				// the nearest-key path.
				if (this._extendedGcCompareColumnObject.Type == ColumnType.Text)
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.Text,
						FormatProvider(this._extendedGcCompareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return -1;

					bool wasFound = false;
					foundIndex = this._extendedGcCompareIndex.Search((string)convertedCompareValue,
						out wasFound);
					if (!wasFound)
						foundIndex = -1;
				}
				else
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.DoubleByte,
						FormatProvider(this._extendedGcCompareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return -1;
					bool wasFound = false;
					foundIndex = this._extendedGcCompareIndex.Search((double)convertedCompareValue,
						out wasFound);
					if (!wasFound)
						foundIndex = -1;
				}
			}
			return foundIndex;
		}

		/// <summary>
		/// Inserts a newly created object's compare value using the same conversion as
		/// ExtendedGc_Find, so inserts and lookups produce identical keys. Null values are not
		/// indexed.
		/// </summary>
		void ExtendedGc_Add(object compareValue, int index)
		{
			if (compareValue == null || Convert.IsDBNull(compareValue))
				return;

			if (this._extendedGcCompareIndex != null)
			{
				if (this._extendedGcCompareColumnObject.Type == ColumnType.Text)
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.Text,
						FormatProvider(this._extendedGcCompareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return;

					this._extendedGcCompareIndex.Insert((string)convertedCompareValue, index);
				}
				else
				{
					object convertedCompareValue;
					convertedCompareValue = Column.ConvertToColumnType(compareValue, ColumnType.DoubleByte,
						FormatProvider(this._extendedGcCompareColumn.Format), true);
					if (convertedCompareValue == null || Convert.IsDBNull(convertedCompareValue))
						return;
					this._extendedGcCompareIndex.Insert((double)convertedCompareValue, index);
				}
			}
		}


		/// <summary>
		/// Initializes a new import.
		/// </summary>
		/// <exception cref="InvalidOperationException">Another import or geocode is in progress.</exception>
		/// <exception cref="FormatException">a configured columnformat could not be parsed.</exception>
		/// <exception cref="ArgumentException">Unsupported Action/Type/Length combination.</exception>
		public void BeginImport()
		{
			BeginImport(true);
		}
		/// <summary>
		/// Opens a plain import run. It starts and write-locks a transaction, then prepares and
		/// clears columns. It refuses ChooseNearest on a text match column compared as text, builds
		/// the compare tree when the match column is used, and stamps the run's timestamp. Without
		/// the match column, _compareIndex stays null.
		/// </summary>
		internal void BeginImport(bool checkMatchColumn)
		{
			// A nested call only counts and returns. The run is opened by the first call and
			// finished when EndImport reaches the configured count.
			if (this._beginCount > 0)
			{
				this._beginCount++;
				return;
			}
			this._beginCount++;
			if (this.ImportInProgress)
				throw new InvalidOperationException("Err_Importing");
			this._additionalMatchCount = 0;
			this._transaction = this._targetLayer.StartAndGetTransaction("TA_ImportData");
			this._targetLayer.WriteLock(this._transaction);
			this.CheckColumns(checkMatchColumn, true);

			if (checkMatchColumn)
			{
				if (this._matchType == ImportMatchType.ChooseNearest)
				{
					// Before throwing, the begin count is reset and the already started
					// transaction rolled back, so a later Begin starts a fresh run.
					if (this._compareColumnObject.Type == ColumnType.Text && this._compareAsText)
					{
						this._beginCount = 0;
						this._targetLayer.RollbackTransaction();
						throw new ArgumentException("Err_CantFindNearestOnStringColumn");
					}
				}
				// The tree can come back null when the column is already indexed and no additional
				// matchings apply. Find then uses the column's FindValue.
				if (this._compareAsText)
					this._compareIndex = this.CreateStringIndex(FormatProvider(this._compareColumn.Format), this._compareColumnObject,
						this._additionalMatchings, false);
				else
					this._compareIndex = this.CreateNumericIndex(FormatProvider(this._compareColumn.Format), this._compareColumnObject,
						this._additionalMatchings, false);
			}
			else
				this._compareIndex = null;

			this._isImporting = true;
			this._aggregationHelperSet = null;
			this.SetImportTimestamp();
		}

		/// <summary>
		/// Tells the numeric tree, when choosing the nearest key, whether the previous key is
		/// nearer than the next one. Ties go to the next key: for 4 between 3 and 5 the result is
		/// false, while for 5 between 3 and 8 it is true, since 2 &lt; 3.
		/// </summary>
		private static bool PrevKeyCloser(double compKey, double prevKey, double nextKey)
		{
			return (Math.Abs(compKey - prevKey) < Math.Abs(nextKey - compKey));
		}

		/// <summary>
		/// Builds a double-keyed tree over the column values of every physical row that is neither
		/// deleted, grouped nor null, storing the physical row as the value. Rows whose value
		/// cannot become a double are skipped without error.
		/// </summary>
		CachedBTree<double, int> CreateNumericIndex(IFormatProvider format, Column column,
			IEnumerable<KeyValuePair<string, string>> additionalMatches, bool forceCreation)
		{
			// Unless forced, null is returned for an already indexed non-text column without
			// additional matchings. Find then falls back to FindValue.
			if ((!forceCreation) && column.Indexed && column.Type != ColumnType.Text &&
				(additionalMatches == null))
				return null;

			CachedBTree<double, int> compareIndex = new CachedBTree<double, int>(Backend.CacheManager, true);

			Layer layer = column.Layer;
			Progress perf = new Progress("Progress_CreateSearchIndex", 0, layer.PhysicalObjectCount_Impl,
				0, false);
			var progEv = ((IProgress)(layer.Project.Backend)).CreateProgress(perf);

			progEv.FireStart();
			try
			{
				for (int ii = 0; ii < layer.PhysicalObjectCount_Impl; ++ii)
				{
					if (layer.IsDeletedOrGrouped_Impl(ii))
						continue;
					if (column.IsNullable_Impl && column.IsNull_Impl(ii))
						continue;
					progEv.FireStep(ii);
					try
					{
						double val = (double)Column.ConvertToColumnType(column[ii], ColumnType.DoubleByte, format, false);
						compareIndex.Insert(val, ii);
					}
					catch (Exception)
					{
						// wrong type probably,... go on.
					}
				}
				// Pairs whose values cannot become doubles are skipped. A source key already
				// present is left alone. Otherwise it takes its destination's row, stored
				// complemented so Find can tell it apart: destination row 7 is stored as -8.
				if (additionalMatches != null)
					foreach (KeyValuePair<string, string> entry in additionalMatches)
					{
						bool wasFound = false;
						double srcKey;
						double destKey;
						try
						{
							srcKey = (double)Column.ConvertToColumnType(entry.Key, ColumnType.DoubleByte, format, false);
							destKey = (double)Column.ConvertToColumnType(entry.Value, ColumnType.DoubleByte, format, false);
						}
						catch
						{
							continue;
						}
						compareIndex.Search(srcKey, out wasFound);
						if (!wasFound)
						{
							int destIndex = compareIndex.Search(destKey, out wasFound);
							if (wasFound)
							{
								// If the destination was itself added earlier in this loop, its
								// stored value is already negative and is copied as it is, so
								// chained pairs still lead to a real row.
								if (destIndex >= 0)
									compareIndex.Insert(srcKey, ~destIndex);
								else
									compareIndex.Insert(srcKey, destIndex);
							}
						}
					}
			}
			finally
			{
				progEv.FireReset();
			}

			// Only the numeric tree gets this callback, which matches ChooseNearest being refused
			// for text columns compared as text.
			compareIndex.PreviousKeyIsCloser = PrevKeyCloser;

			return compareIndex;
		}

		/// <summary>
		/// Text-keyed counterpart. Keys are the column's values formatted with the given culture,
		/// so numeric columns can also be matched as text. Unless forced, null is returned for an
		/// already indexed text column without additional matchings.
		/// </summary>
		CachedBTree<double, int> CreateStringIndex(IFormatProvider format, Column column,
			IEnumerable<KeyValuePair<string, string>> additionalMatches, bool forceCreation)
		{
			if ((!forceCreation) && column.Indexed && column.Type == ColumnType.Text &&
				(additionalMatches == null))
				return null;

			// The margin passed to the tree is the column length for text columns and 32 for
			// Integer and DoubleByte columns, and stays 0 for any other type.
			int margin = 0;
			switch (column.Type)
			{
				case ColumnType.Text:
					margin = column.Length;
					break;
				case ColumnType.Integer:
				case ColumnType.DoubleByte:
					margin = 32;
					break;
			}
			CachedBTree<double, int> compareIndex = new CachedBTree<double, int>(Backend.CacheManager,
				true, margin);
			Layer layer = column.Layer;
			Progress perf = new Progress("Progress_CreateSearchIndex", 0, layer.PhysicalObjectCount_Impl,
				0, false);
			var progEv = ((IProgress)(layer.Project.Backend)).CreateProgress(perf);

			progEv.FireStart();
			try
			{
				for (int ii = 0; ii < layer.PhysicalObjectCount_Impl; ++ii)
				{
					if (layer.IsDeletedOrGrouped_Impl(ii))
						continue;
					if (column.IsNullable_Impl && column.IsNull_Impl(ii))
						continue;
					progEv.FireStep(ii);
					compareIndex.Insert(column.GetFormattedValue(ii, format), ii);
				}
				if (additionalMatches != null)
					foreach (KeyValuePair<string, string> entry in additionalMatches)
					{
						bool wasFound = false;
						// Additional pairs are applied as in CreateNumericIndex, using the pair
						// strings directly as keys without formatting.
						compareIndex.Search(entry.Key, out wasFound);
						if (!wasFound)
						{
							int destIndex = compareIndex.Search(entry.Value, out wasFound);
							if (wasFound)
							{
								if (destIndex >= 0)
									compareIndex.Insert(entry.Key, ~destIndex);
								else
									compareIndex.Insert(entry.Key, destIndex);
							}
						}
					}
			}
			finally
			{
				progEv.FireReset();
			}
			return compareIndex;
		}

		/// <summary>
		/// Initializes geocoding of xy coordinates.
		/// </summary>
		/// <exception cref="InvalidOperationException">Another import or geocode is in progress.</exception>
		public unsafe void BeginGeocodeXY()
		{
			// Opens a coordinate geocoding run on a sample or line layer. Any other layer type
			// rolls back the already started transaction, resets the begin count and throws.
			if (this._beginCount > 0)
			{
				this._beginCount++;
				return;
			}
			this._beginCount++;
			if (this.ImportInProgress)
				throw new InvalidOperationException("Err_Importing");
			this._additionalMatchCount = 0;
			this._transaction = this._targetLayer.StartAndGetTransaction("TA_Geocode");
			this._targetLayer.WriteLock(this._transaction);
			if (this._targetLayer.Type == LayerType.Sample)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				// Geo space is reserved for ObjectCountHint point records plus 1024 bytes on top
				// of the existing data block size. Object capacity is the hint plus the larger of
				// the layer's own hint and its physical count: a hint of 100 on a layer with 50
				// objects and a layer hint of 0 gives 150.
				int descrByteSize = (this._objectCountHint)
					* (sizeof(RGX_GeoObjectHeader) + sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0,
					geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else if (this._targetLayer.Type == LayerType.Line)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				// A line record is an object header, a part header and two points, so the
				// per-object reservation is larger than for points.
				int descrByteSize = this._objectCountHint
					* (sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) +
					2 * sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0,
					geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else
			{
				// The begin count is reset and the transaction is rolled back before throwing,
				// because it has already been started and locked.
				this._beginCount = 0;
				this._targetLayer.RollbackTransaction();
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			}
			// Columns are prepared without clearing and without the match column. Undo snapshots
			// of the data blocks and of reserved column space are taken before the append streams
			// are opened.
			this.CheckColumns(false, false);
			this._targetLayer.SaveAllDataBlocksForUndo(this._transaction);
			foreach (Column col in this._targetLayer.Columns)
				col.StoreAllReservedForUndo(this._transaction);

			// From here on, the GeocodeData overloads append records to these streams; EndImport
			// closes them.
			this._targetLayerStreamBundle = this._targetLayer.GetAppendStreamBundle();

			// Counters start at the current counts and the maximum key plus one, so created
			// objects continue each sequence without gaps.
			this._nextPhysicalIndex = this._targetLayer.PhysicalObjectCount_Impl;
			this._nextLogicalIndex = this._targetLayer.LogicalObjectCount_Impl;
			this._nextObjectKey = this._targetLayer.GetMaximumKey_Impl() + 1;
			this._firstCreatedKey = this._nextObjectKey;
			this._targetLayerProjection = this._targetLayer.DefaultProjection;

			// The run's boxes start from the layer's boxes and only grow, see
			// UpdateBBoxOnReposition.
			this._newBoundingBox = this._targetLayer.BoundingBox;
			this._newProjectedBoundingBox = this._targetLayer.ProjectedBoundingBox;

			this._isGeocoding_XY = true;
			this._aggregationHelperSet = null;
			this._bboxUpdateNeeded = 0;

			this.SetImportTimestamp();
			// The extended tree is always built, even over an indexed column, and without
			// additional matchings, so ExtendedGc_Find only matches real values of the target
			// layer.
			if (this._extendedGeocode)
			{
				if (this._extendedGcCompareColumnObject.Type == ColumnType.Text)
					this._extendedGcCompareIndex = this.CreateStringIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				else
					this._extendedGcCompareIndex = this.CreateNumericIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				// The update list exists only when both extended geocoding and removal are on.
				// MarkObjectUpdated and EndImport check it for null.
				if (this._removeUnupdatedObjects)
				{
					this._wasUpdated = new CachedList<bool>(Backend.CacheManager);
				}
			}
		}
		/// <summary>
		/// Initializes geocoding of addresses.
		/// </summary>
		/// <param name="minCityQuality">min. Quality for City</param>
		/// <param name="minStreetQuality">min. Quality for Street</param>
		/// <param name="geocoders">Geocoders</param>
		/// <exception cref="InvalidOperationException">Another import or geocode is in progress.</exception>
		public unsafe void BeginGeocodeAddress(int minCityQuality, int minStreetQuality, IGeocoder[] geocoders)
		{
			if (this._beginCount > 0)
			{
				this._beginCount++;
				return;
			}
			this._beginCount++;
			if (this.ImportInProgress)
				throw new InvalidOperationException("Err_Importing");
			this._additionalMatchCount = 0;
			// Geocoders and quality thresholds are stored for the GeocodeData overloads that take
			// address strings. The rest of the setup matches BeginGeocodeXY.
			this._geocoders = geocoders;
			this._minCityQuality = minCityQuality;
			this._minStreetQuality = minStreetQuality;
			this._transaction = this._targetLayer.StartAndGetTransaction("TA_Geocode");
			this._targetLayer.WriteLock(this._transaction);
			// Same preallocation per layer type as BeginGeocodeXY, with the same rollback for
			// other layer types.
			if (this._targetLayer.Type == LayerType.Sample)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				int descrByteSize = (this._objectCountHint)
					* (sizeof(RGX_GeoObjectHeader) + sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0, geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else if (this._targetLayer.Type == LayerType.Line)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				int descrByteSize = this._objectCountHint
					* (sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 2 * sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0, geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else
			{
				this._beginCount = 0;
				this._targetLayer.RollbackTransaction();
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			}
			this.CheckColumns(false, false);
			this._targetLayer.SaveAllDataBlocksForUndo(this._transaction);
			foreach (Column col in this._targetLayer.Columns)
				col.StoreAllReservedForUndo(this._transaction);

			this._targetLayerStreamBundle = this._targetLayer.GetAppendStreamBundle();


			this._nextPhysicalIndex = this._targetLayer.PhysicalObjectCount_Impl;
			this._nextLogicalIndex = this._targetLayer.LogicalObjectCount_Impl;
			this._nextObjectKey = this._targetLayer.GetMaximumKey_Impl() + 1;
			this._firstCreatedKey = this._nextObjectKey;
			this._targetLayerProjection = this._targetLayer.DefaultProjection;

			this._newBoundingBox = this._targetLayer.BoundingBox;
			this._newProjectedBoundingBox = this._targetLayer.ProjectedBoundingBox;

			this._isGeocoding_Address = true;
			this._aggregationHelperSet = null;
			this._bboxUpdateNeeded = 0;

			this.SetImportTimestamp();
			if (this._extendedGeocode)
			{
				if (this._extendedGcCompareColumnObject.Type == ColumnType.Text)
					this._extendedGcCompareIndex = this.CreateStringIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				else
					this._extendedGcCompareIndex = this.CreateNumericIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				if (this._removeUnupdatedObjects)
				{
					this._wasUpdated = new CachedList<bool>(Backend.CacheManager);
				}
			}
		}

		/// <summary>
		/// Taken once per Begin, so every object touched in one run carries the same local time, to
		/// the minute.
		/// </summary>
		void SetImportTimestamp()
		{
			DateTime now = DateTime.Now;
			this._importTimestamp = string.Format("{0:yyyy-MM-dd HH:mm}", now);
		}

		/// <summary>
		/// Without extended geocoding, the match column is always needed. With it, the column is
		/// needed only when rows may create or reposition objects, since both call Find. Extended
		/// geocoding with creation and repositioning both off needs no match column and builds no
		/// compare tree.
		/// </summary>
		bool NeedsMatchColumn
		{
			get
			{
				return (!this._extendedGeocode) || this._createObjectsOnGeocode || this._repositionUpdatedObjects;
			}
		}
		/// <summary>
		/// Initializes geocoding based on match operation using column matching.
		/// </summary>
		/// <exception cref="InvalidOperationException">Another import or geocode is in progress.</exception>
		unsafe public void BeginGeocodeMatch()
		{
			if (this._beginCount > 0)
			{
				this._beginCount++;
				return;
			}
			this._beginCount++;
			if (this.ImportInProgress)
				throw new InvalidOperationException("Err_Importing");

			// Object layers are refused as match layers before any transaction starts.
			if (this._matchLayer.Type == LayerType.Object)
				throw new InvalidOperationException("Err_CantGeocodeOnObjectLayer");

			this._additionalMatchCount = 0;
			this._transaction = this._targetLayer.StartAndGetTransaction("TA_Geocode");
			this._targetLayer.WriteLock(this._transaction);
			// The match layer is read-locked in the same transaction that write-locks the target,
			// so both locks end with the commit or rollback.
			this._matchLayer.ReadLock(this._transaction);

			// Columns are prepared with the match column but without clearing.
			this.CheckColumns(true, false);

			// The ChooseNearest check runs only when the match column is in use, since otherwise
			// no compare tree is searched.
			if (this.NeedsMatchColumn)
			{
				if (this._matchType == ImportMatchType.ChooseNearest)
				{
					if (this._compareColumnObject.Type == ColumnType.Text && this._compareAsText)
					{
						this._beginCount = 0;
						this._targetLayer.RollbackTransaction();
						throw new ArgumentException("Err_CantFindNearestOnStringColumn");
					}
				}
			}
			if (this._targetLayer.Type == LayerType.Sample)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				int descrByteSize = (this._objectCountHint)
					* (sizeof(RGX_GeoObjectHeader) + sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0, geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else if (this._targetLayer.Type == LayerType.Line)
			{
				if (this._objectCountHint < 0)
					this._objectCountHint = 0;
				int descrByteSize = this._objectCountHint
					* (sizeof(RGX_GeoObjectHeader) + sizeof(RGX_ObjectPartHeader) + 2 * sizeof(Point)) + 1024;
				long geoByteSize = this._targetLayer.GeodataBlockSize;
				int objectCount = Math.Max(this._targetLayer.ObjectCountHint,
					this._targetLayer.PhysicalObjectCount_Impl);
				this._targetLayer.AllocationHint(this._objectCountHint + objectCount, 0, geoByteSize + descrByteSize, 0);
				this._columnReallocIndex = this._objectCountHint + objectCount;
				this._targetLayer.ReallocMapLayers();
			}
			else
			{
				this._beginCount = 0;
				this._targetLayer.RollbackTransaction();
				throw new InvalidOperationException("Err_WrongTargetLayerType");
			}

			this._targetLayer.SaveAllDataBlocksForUndo(this._transaction);
			foreach (Column col in this._targetLayer.Columns)
				col.StoreAllReservedForUndo(this._transaction);

			this._targetLayerStreamBundle = this._targetLayer.GetAppendStreamBundle();


			this._nextPhysicalIndex = this._targetLayer.PhysicalObjectCount_Impl;
			this._nextLogicalIndex = this._targetLayer.LogicalObjectCount_Impl;
			this._nextObjectKey = this._targetLayer.GetMaximumKey_Impl() + 1;
			this._firstCreatedKey = this._nextObjectKey;
			this._targetLayerProjection = this._targetLayer.DefaultProjection;

			this._newBoundingBox = this._targetLayer.BoundingBox;
			this._newProjectedBoundingBox = this._targetLayer.ProjectedBoundingBox;

			this._isGeocoding_Match = true;

			// The compare tree is built only when NeedsMatchColumn holds; otherwise _compareIndex
			// keeps its current value.
			if (this.NeedsMatchColumn)
			{
				if (this._compareAsText)
					this._compareIndex = this.CreateStringIndex(FormatProvider(this._compareColumn.Format),
						this._compareColumnObject, this._additionalMatchings, false);
				else
					this._compareIndex = this.CreateNumericIndex(FormatProvider(this._compareColumn.Format),
						this._compareColumnObject, this._additionalMatchings, false);
			}

			this._bboxUpdateNeeded = 0;
			this.SetImportTimestamp();
			if (this._extendedGeocode)
			{
				if (this._extendedGcCompareColumnObject.Type == ColumnType.Text)
					this._extendedGcCompareIndex = this.CreateStringIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				else
					this._extendedGcCompareIndex = this.CreateNumericIndex(FormatProvider(this._extendedGcCompareColumn.Format),
						this._extendedGcCompareColumnObject, null, true);
				if (this._removeUnupdatedObjects)
				{
					this._wasUpdated = new CachedList<bool>(Backend.CacheManager);
				}
			}
			this._aggregationHelperSet = null;
		}


		/// <summary>
		/// The column used for comparison during import/geocode.
		/// </summary>
		public ImportColumnConfig LayerCompareColumn
		{
			get
			{
				return this._compareColumn;
			}
			set
			{
				// Not guarded against running imports. CheckColumns reads it at Begin, and Find
				// and the index builders read it during the run.
				this._compareColumn = value;
			}
		}

		/// <summary>
		/// gets the target layer
		/// </summary>
		internal Layer TargetLayer
		{
			get
			{
				return this._targetLayer;
			}
		}

		/// <summary>
		/// Gets or sets the matching layer.
		/// </summary>
		public ILayer MatchLayer
		{
			get
			{
				return this._matchLayer;
			}
			set
			{
				// Only Layer instances are accepted, and the cast throws InvalidCastException for
				// any other ILayer.
				this._matchLayer = (Layer)value;
			}
		}

		/// <summary>
		/// Gets or sets the import column configurations.
		/// </summary>
		/// <value>The import column configurations.</value>
		public ImportColumnConfig[] ImportColumnConfigs
		{
			get
			{
				// The array is shallow-copied on get and on set, so callers cannot replace or
				// resize the adapter's own array.
				return (ImportColumnConfig[])this._importColumns.Clone();
			}
			set
			{
				if (value == null)
					this._importColumns = new ImportColumnConfig[0];
				else
					this._importColumns = (ImportColumnConfig[])value.Clone();
			}
		}

		/// <summary>
		/// Gets or sets the count column ID in the current target layer.
		/// </summary>
		/// <value>The count column ID.</value>
		public int CountColumnID
		{
			get
			{
				return this._countColumnID;
			}
			set
			{
				this._countColumnID = value;
			}
		}

		/// <summary>
		/// Gets or sets the address column IDs in the current target layer.
		/// </summary>
		/// <value>The address column IDs.</value>
		public int[] AddressColumnIDs
		{
			get
			{
				return (int[])this._addressColumnIDs.Clone();
			}
			set
			{
				if (value == null)
					this._addressColumnIDs = new int[0];
				else
					this._addressColumnIDs = (int[])value.Clone();
			}
		}

		/// <summary>
		/// Gets or sets the quality column IDs in the current target layer.
		/// </summary>
		/// <value>The quality column IDs.</value>
		public int[] QualityColumnIDs
		{
			get
			{
				return (int[])this._qualityColumnIDs.Clone();
			}
			set
			{
				if (value == null)
					this._qualityColumnIDs = new int[0];
				else
					this._qualityColumnIDs = (int[])value.Clone();
			}
		}

		/// <summary>
		/// Holds Sum results for Integer and Decimal columns as doubles keyed by import-column
		/// index, then by physical row. They are written to the columns only on a successful
		/// EndImport, so repeated sums on one row add up unrounded and are rounded only once. A
		/// cancel discards them.
		/// </summary>
		Dictionary<int, Dictionary<int, double>> _unroundedValues = new Dictionary<int, Dictionary<int, double>>();
	}
}
