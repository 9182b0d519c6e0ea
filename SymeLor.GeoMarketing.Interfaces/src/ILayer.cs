using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Represents an ILayer for information in the GIS which can possess certain attributes. Objects on ILayers appear as dots, lines, polygones, symbols, ovals, squares
	/// or texts on the map. Also allows the inspection of column values as well as the retrieval and manipulation of geo objects associated with certain index numbers.
	/// </summary>
	public interface ILayer : IProjectMember
	{

		#region Properties

		/// <summary>
		/// Gets the type of the layer.
		/// </summary>
		LayerType Type { get; }

		///<summary>
		/// Gets/Sets the count of objects.
		///</summary>
		int ObjectCount { get; set; }
		#endregion

		#region Functions
		/// <summary>
		/// Adds an Objet to the Layer.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Index of the created Object</returns>
		int InsertGeoObject(IGeoObject obj);

		/// <summary>
		/// Creates a Rectangle.
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <returns>Index of the created Rectangle</returns>
		int AddRectangle(RectF mapRect, IProjection proj);

		/// <summary>
		/// Creates a Rectangle with round edges.
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="roundRadius"></param>
		/// <param name="proj"></param>
		/// <returns>Index of the created Rectangle</returns>
		int AddRoundedRectangle(RectF mapRect, float roundRadius, IProjection proj);

		/// <summary>
		/// Creates an Ellipse.
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <returns>Index of the created Ellipse</returns>
		int AddEllipse(RectF mapRect, IProjection proj);

		/// <summary>
		/// Creates a Polygon.
		/// </summary>
		/// <param name="geoPoints"></param>
		/// <returns>Index of the created Polygon</returns>
		int AddPolygon(Point[] geoPoints);

		/// <summary>
		/// Creates a Polyline.
		/// </summary>
		/// <param name="geoPoints"></param>
		/// <returns>Index of the created Polyline</returns>
		int AddPolyline(Point[] geoPoints);

		/// <summary>
		/// Creates a Text on layer.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="font"></param>
		/// <returns>Index of the created Text.</returns>
		[Obsolete]
		int AddText(RectF mapRect, IProjection proj, string text, FontDescription font);

		/// <summary>
		/// Creates a Text on layer.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="font"></param>
		/// <returns>Index of the created Text.</returns>
		int AddText(RectF mapRect, IProjection proj, string text, FontDescription font, int headingLevel);

		/// <summary>
		/// Creates an image Object from memory byte array
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <param name="imageData"></param>
		/// <returns></returns>
		int AddImage(RectF mapRect, IProjection proj, byte[] imageData);

		/// <summary>
		/// Creates an image object from file
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <param name="filename"></param>
		/// <returns></returns>
		int AddImage(RectF mapRect, IProjection proj, string filename);

		/// <summary>
		/// Creates an OLE object from file
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <param name="filename"></param>
		/// <param name="asLink"></param>
		/// <returns></returns>
		int AddOleObject(RectF mapRect, IProjection proj, string filename, bool asLink);

		/// <summary>
		/// Creates an OLE object from IDataObject
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <param name="iDataObject"></param>
		/// <returns></returns>
		int AddOleObject(RectF mapRect, IProjection proj, System.Runtime.InteropServices.ComTypes.IDataObject iDataObject);

		/// <summary>
		/// Creates an OLE object from OLEUIINSERTOBJECT structure
		/// </summary>
		/// <param name="mapRect"></param>
		/// <param name="proj"></param>
		/// <param name="oleData"></param>
		/// <param name="filenameBuffer"></param>
		/// <param name="activateImmediately"></param>
		/// <returns></returns>
		int AddOleObject(RectF mapRect, IProjection proj,
			Shared.WinTypes.OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately);

		/// <summary>
		/// Creates an OLE object from IEmbeddedResource
		/// </summary>
		/// <param name="mapRectangle"></param>
		/// <param name="projection"></param>
		/// <param name="resource"></param>
		/// <param name="displayAsIcon"></param>
		/// <returns></returns>
		int AddOleObject(RectF mapRectangle, IProjection projection, IEmbeddedResource resource, bool displayAsIcon);

		/// <summary>
		/// Group objects.
		/// </summary>
		/// <param name="objectKeys"></param>
		/// <returns></returns>
		int Group(int[] objectKeys);

		/// <summary>
		/// Moves objects by a given vector.
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="v"></param>
		void ShiftElements(int[] keys, VectorF v, IProjection projection);

		/// <summary>
		/// Moves and/or enlarges elements.
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="v"></param>
		/// <param name="st"></param>
		void StretchElements(int[] keys, VectorF v, StretchType st, bool proportional, IProjection projection);

		/// <summary>
		/// Deletes an object from Layer.
		/// </summary>
		/// <param name="index"></param>
		void DeleteObject(int index);
		#endregion

		#region Owner Layer Functions

		/// <summary>
		/// Returns the Layer that is a member if given Layer is an owner layer.
		/// </summary>
		ILayer MemberLayer { get; }

		/// <summary>
		/// The member column in the owner layer.
		/// </summary>
		IColumn MemberColumn { get; }

		/// <summary>
		/// Returns Member count from member Layer with given set.
		/// </summary>
		/// <param name="ownerIndex"></param>
		/// <returns></returns>
		int GetMemberCount(int ownerIndex);
		#endregion

		#region Member Layer Functions

		/// <summary>
		/// Returns the "owner" Layer If given ILayer is a member of an owner Layer.
		/// </summary>
		ILayer OwnerLayer { get; }

		/// <summary>
		/// returns all layers that could reference this layer by a {layerliteral:columnname} column.
		/// </summary>
		IProjectMemberCollection AlternativeOwnerLayers { get; }

		/// <summary>
		/// The owner column in master layer.
		/// </summary>
		IColumn OwnerColumn { get; set; }

		/// <summary>
		/// all columns in all alternative owner layers that could reference this layer by a {layerliteral:columnname} column.
		/// </summary>
		IEnumerable<IColumn> AlternativeOwnerColumns { get; }

		/// <summary>
		/// creates a sceenario copy of a layer. when the layer is an owner layer or a member layer, all other members 
		/// will reference the new layer.
		/// </summary>
		/// <param name="newLayerName"></param>
		/// <returns></returns>
		ILayer CreateScenarioCopy(string newLayerName);

		/// <summary>
		/// creates an empty scenario column.
		/// </summary>
		/// <returns></returns>
		IColumn CreateEmptyScenario();

		#endregion

		#region Column Functions

		/// <summary>
		/// Returns Number of Columns.
		/// </summary>
		int ColumnCount { get; }

		///<summary>
		/// Returns an IColumn by ID.
		///</summary>
		///<param name="index"></param>
		///<returns></returns>
		IColumn GetColumn(int index);

		/// <summary>
		/// Returns an IColumn by ID.
		/// </summary>
		/// <param name="columnID"></param>
		/// <returns></returns>
		IColumn GetColumnByID(int columnID);

		/// <summary>
		/// gets a list of all columns.
		/// </summary>
		/// <returns></returns>
		IEnumerable<IColumn> Columns { get; }

		/// <summary>
		/// Primary key column.
		/// </summary>
		IColumn IDColumn { get; set; }

		/// <summary>
		/// Adds a column.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="length"></param>
		IColumn AddColumn(int beforeIndex, string name, ColumnType type, int length);

		/// <summary>
		/// Removes a column.
		/// </summary>
		/// <param name="columnID"></param>
		void RemoveColumn(int columnID);

		/// <summary>
		/// Changes the position of an existing column by copying values.
		/// </summary>
		/// <param name="columnID"></param>
		/// <param name="newPosition"></param>
		void SetColumnPosition(int columnID, int newPosition);
		#endregion

		#region Column Values

		///<summary>
		/// Gets/Sets a column value by column index and object index.
		///</summary>
		///<param name="column"></param>
		///<param name="objectIndex"></param>
		///<returns></returns>
		object this[int column, int objectIndex] { get; set; }

		/// <summary>
		/// Gets a column value and a string that contains the column value.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		DisplayedValueAndBounds GetDisplayedValue(int column, int objectIndex);

		/// <summary>
		/// Gets a column value formatted as string.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		string GetFormattedValue(int column, int objectIndex);
		#endregion

		#region Location Objects
		/// <summary>
		/// Gets the geo object at a specified index.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		IGeoObject GetGeoObject(int objectIndex);

		/// <summary>
		/// Sets a geo object.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <param name="obj"></param>
		void SetGeoObject(int objectIndex, IGeoObject obj);

		/// <summary>
		/// Gets an element from this layer.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		ILayoutElement GetElement(int objectIndex);

		/// <summary>
        /// gets the first position in the
        /// geoobject that can is reported be not overlappened by overlying objects
        /// </summary>
        /// <param name="objectIndex"></param>
        /// <returns></returns>
        Point GetObjectCentroid(int objectIndex);

		/// <summary>
		/// Gets the bounding box of a geo object.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		BoundingBox GetGeoObjectBox(int objectIndex);

		/// <summary>
		/// Sets an object centroid.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <param name="centroid"></param>
		void SetGeoObjectCentroid(int objectIndex, Point centroid);
		#endregion

		#region Bounding Box
		/// <summary>
		/// Bounding box of content.
		/// </summary>
		BoundingBox BoundingBox { get; }
		#endregion

		#region Projection

		/// <summary>
		/// Projection of this layer.
		/// </summary>
		IProjection DefaultProjection { get; set; }

		///<summary>
		/// Gets the bounding box under given projection.
		///</summary>
		RectF ProjectedBoundingBox { get; }
		#endregion

		#region Rendering
		/// <summary>
		/// Renderer to draw the data of this layer. -1 if not applicable/draw invisble (no rendering possible, like for undisplayable DB tables).
		/// When no renderer is selected (value is null), nothing must be drawn, too.
		/// </summary>
		ILayerRenderer DefaultRenderer
		{
			// May be null. With null nothing is drawn.
			get;
			set;
		}

		/// <summary>
		/// Renderer to draw the names of geo objects on the map. null for "don't draw names"
		/// When no renderer is selected (value is null), nothing must be drawn, too.
		/// </summary>
		ILayerRenderer DefaultLabelRenderer
		{
			// May be null. With null no names are drawn.
			get;
			set;
		}
		#endregion

		/// <summary>
		/// Gets object key for specific index in sorted order.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		int GetObjectKey(int index);

		/// <summary>
		/// The keys of all objects. Keys are distinct from sorted indices, as GetSortedObjectIndex
		/// shows.
		/// </summary>
		int[] GetAllObjectKeys();

		/// <summary>
		/// The keys of member-layer objects that belong to the given owner key.
		/// </summary>
		int[] GetMemberKeys(int ownerKey);

		/// <summary>
		/// Maps an object key to its position in the current sort order, the reverse of
		/// GetObjectKey.
		/// </summary>
		int GetSortedObjectIndex(int key);

		/// <summary>
		/// Segmented mode: the StreetCenter layer has the GIPS ID number as its key, so the data layer only contains the segment points for its streets. Effect: more data is read
		/// from the layer, and transformed objects are not cached. Non-segmented mode: the Geo object number (namely GIPS ID) is BiasedIndex, so only the required objects are
		/// returned, without even read-probing them. Furthermore, transformed objects are cached in segmented mode. 
		/// </summary>
		bool Segmented { get; set; }

		/// <summary>
		/// Segment count in segmented layers. May involve a lot of work. 0 in non-segmented layers.
		/// </summary>
		int SegmentPointCount { get; }

		/// <summary>
		/// Gets a reference to the currently active user view on this layer.
		/// </summary>
		IUserLayerView CurrentUserView { get; }

		/// <summary>
		/// Allows to update the values of existing entries by specifying a data key column and a data columns and pushing the data. Returns a token that holds information relevant for the
		/// various set functions.
		/// </summary>
		IImportAdapter CreateImportAdapter();

		/// <summary>
		/// Tells about a chunk of data that will be requested to be filled into the layered database.
		/// </summary>
		/// <param name="firstRow"></param>
		/// <param name="rowCount"></param>
		void CacheHint(int firstRow, int rowCount);

		/// <summary>
		/// Sorts a layer according to the values in given columns.
		/// </summary>
		/// <param name="columnIndices"></param>
		void Sort(params int[] columnIndices);

		/// <summary>
		/// Gets a re-sorted layer view for a given sort order.
		/// </summary>
		/// <param name="columnIndices"></param>
		/// <returns></returns>
		IResortedLayerView GetResortedLayerView(params int[] columnIndices);

		/// <summary>
		/// Gets a random point within a layer object.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		Point GetGeoRandomPoint(int objectIndex);

		/// <summary>
		/// benutzt, damit wir den index der unsortierten tabelle aus den
		/// ausschnitten plus keys bekommen.
		/// </summary>
		/// <param name="sortedIndex"></param>
		/// <returns></returns>
		int SortedIndexToUnsortedIndex_Impl(int sortedIndex);

		/// <summary>
		/// Hints the implementating layer about the allocation ample it should prepare before import.
		/// </summary>
		/// <param name="objectCount"></param>
		/// <param name="columnCount"></param>
		/// <param name="geodataSizeHint"></param>
		/// <param name="segmentDataSizeHint"></param>
		void AllocationHint(int objectCount, int columnCount, long geodataSizeHint, long segmentDataSizeHint);

		/// <summary>
		/// Provides access to the data streams of this layer.
		/// </summary>
		/// <param name="readOnly"></param>
		/// <param name="segmentsFromBase"></param>
		/// <returns></returns>
		LayerStreamBundle GetStreamBundle(bool readOnly, bool segmentsFromBase);

		/// <summary>
		/// Sets the extent after inserting a vast number of objects.
		/// </summary>
		/// <param name="geoBBox"></param>
		/// <param name="projectedBBox"></param>
		void SetBoundingBox(BoundingBox geoBBox, RectF projectedBBox);

		/// <summary>
		/// creates a geo index from scratch.
		/// </summary>
		/// <param name="sortedObjects"></param>
		/// <param name="totalGeoLength"></param>
		/// <param name="objectCount"></param>
		void CreateGeoIndex(IList<ImportObjectDescription> sortedObjects,
			long totalGeoLength, int objectCount);

		/// <summary>
		/// Aggregates the objects of this layer together by owner id.
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="newOwnerID"></param>
		/// <returns></returns>
		int AggregateObjects(int[] keys, string newOwnerID);

		/// <summary>
		/// Call this to receive an object that must be passed to all subsequent calls in the multi aggregiation sequence.
		/// </summary>
		/// <returns></returns>
		object StartMultiAggregation();

		/// <summary>
		/// Aggregates the two objects. This is used in market share and reallocation, i.e. in batches.
		/// </summary>
		/// <param name="sortedIndex"></param>
		/// <param name="value"></param>
		/// <param name="aggregationStatus"></param>
		int AggregateObject(int sortedIndex, string value, object aggregationStatus);

		/// <summary>
		/// Completes a failed aggregation sequence.
		/// </summary>
		/// <param name="aggregationStatus"></param>
		void CleanupMultiAggregation(object aggregationStatus);

		/// <summary>
		/// Completes a successful aggregation sequence.
		/// </summary>
		/// <param name="aggregationStatus"></param>
		void FinishMultiAggregation(object aggregationStatus);

		/// <summary>
		/// total marker of object layer.
		/// </summary>
		void MarkDataBlocksDirty();

		/// <summary>
		/// Creates an emtpy aggregation level.
		/// </summary>
		void CreateOwnerLayer();

		/// <summary>
		/// Inserts an aggregation level above this layer.
		/// </summary>
		/// <param name="name"></param>
		void InsertOwnerLayer(string name);

		/// <summary>
		/// Returns the considered type of hte selected owner layer. You should leave one space between the suffix.
		/// </summary>
		/// <returns></returns>
		string FindOwnerLayerName();

		/// <summary>
		/// Returns a list of indizes of columns whose references must be fixed before deleting a layer. An exception is thrown if deleting is not possible.
		/// </summary>
		/// <returns></returns>
		int[] ProblematicColumnsOnLevelDelete();

		/// <summary>
		/// Deletes an aggregation level.
		/// </summary>
		void DeleteAggregationLevel();

		/// <summary>
		/// Sets a value at a (column, objectIndex) position.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="index"></param>
		/// <param name="value"></param>
		void SetValue_Bulk(int column, int index, object value);

		/// <summary>
		/// Gets or sets a reference to visibility scale bounds.
		/// </summary>
		VisibilityScaleBounds VisibilityScaleBounds
		{
			// Limits the scales at which the layer is drawn.
			get;
			set;
		}

		/// <summary>
		/// Switches layout fixation of pens, symbols and fonts.
		/// </summary>
		/// <param name="pensAreLayoutFixed"></param>
		/// <param name="symbolsAreLayoutFixed"></param>
		/// <param name="fontsAreLayoutFixed"></param>
		void AdjustFixation(bool pensAreLayoutFixed, bool symbolsAreLayoutFixed, bool fontsAreLayoutFixed);

		/// <summary>
		/// Indicates whether pens are used as they were drawn on a layout
		/// </summary>
		bool PensAreLayoutFixed
		{
			// Changed only through AdjustFixation.
			get;
		}

		/// <summary>
		/// Indicates whether symbols are used as they were drawn on a layout
		/// </summary>
		bool SymbolsAreLayoutFixed
		{
			// Changed only through AdjustFixation.
			get;
		}

		/// <summary>
		/// Indicates whether fonts are used as they were drawn on a layout
		/// </summary>
		bool FontsAreLayoutFixed
		{
			// Changed only through AdjustFixation.
			get;
		}

		/// <summary>
		/// Provides statistical data.
		/// </summary>
		/// <param name="xColumnID"></param>
		/// <param name="xClassBounds"></param>
		/// <param name="yColumnID"></param>
		/// <param name="yClassBounds"></param>
		/// <param name="objectCount"></param>
		/// <param name="mapLayer"></param>
		void CountPartition2D(int xColumnID, CategoryRange[] xClassBounds, int yColumnID, CategoryRange[] yClassBounds, int[,] objectCount, IMapLayer mapLayer);

		/// <summary>
		/// verifies that a formula string as used in <see cref="NormalizeFormula"/>
		/// is valid. a <see cref="ParseException"/> is returned when there
		/// is a parsing problem in the term.
		/// </summary>
		/// <param name="formulaString"></param>
		/// <returns></returns>
		ParseException TestSelectionFormula(string formulaString);

		/// <summary>
		/// verifies that a formula string as used in <see cref="NormalizeFormula"/>
		/// is valid - when 
		/// </summary>
		/// <param name="formulaString"></param>
		/// <param name="requiredType"></param>
		/// <returns></returns>
		ParseException TestFormula(string formulaString, FormulaDataType requiredType);

		/// <summary>
		/// replaces layernames in a formula that are leaded by # directly with &gt;&gt; when the layer is a member layer
		/// of the current layer
		/// </summary>
		/// <param name="formulaString"></param>
		/// <returns></returns>
		string NormalizeFormula(string formulaString);

		/// <summary>
		/// verifies that a formula string as used in <see cref="NormalizeFormula"/>
		/// is valid - when 
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="formulaType"></param>
		/// <param name="dataType"></param>
		/// <param name="name"></param>
		/// <param name="children"></param>
		void AnalyzeFormula(string formula, out FormulaType formulaType,
			out FormulaDataType dataType, out string name, out string[] children);

		/// <summary>
		/// computes the set of object keys of all objects that match a given selection formula.
		/// </summary>
		/// <param name="formulaString"></param>
		/// <returns></returns>
		int[] GetMatchingKeys(string formulaString);

		/// <summary>
		/// takes a set of object keys of which only those that match a given selection formula.
		/// </summary>
		/// <param name="formulaString"></param>
		/// <param name="keyList"></param>
		/// <returns></returns>
		int[] FilterKeys(string formulaString, int[] keyList);

		/// <summary>
		/// finds a value across multiple columns.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnIDs"></param>
		/// <param name="findFlags"></param>
		void FindValue(string value, int[] columnIDs, FindFlags findFlags, ref int matchIndex, ref int matchColumn);

		/// <summary>
		/// finds the object index of the first object that matches a certain value in a single column.
		/// </summary>
		/// <param name="columnIndex"></param>
		/// <param name="value"></param>
		int FindValue(int columnIndex, object value);

		/// <summary>
		/// Finds the object index of the first object that matches a certain value in a single column.
		/// </summary>
		/// <param name="columnIndex">the index of the column to search along</param>
		/// <param name="value">the value to search inside the column</param>
		/// <param name="matchType">given data is supposed to match this match type</param>
		int FindValue(int columnIndex, object value, ImportMatchType matchType);

		/// <summary>
		/// replaces a set of values by another (across multiple columns). value must not be null and is not allowed to be
		/// entirely empty. set replacement to null or empty to delete where values are found.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="replacement"></param>
		/// <param name="columnID"></param>
		/// <param name="objectIndex"></param>
		/// <param name="findFlags"></param>
		void Replace(string value, string replacement, int columnID, int objectIndex, FindFlags findFlags);

		/// <summary>
		/// Returns a count, unlike Replace, which works on a single object.
		/// </summary>
		int ReplaceGlobally(string value, string replacement, int[] columnIDs, FindFlags findFlags);

		#region Internal allocation code
		/// <summary>
		/// This function pushes data from a contained objects transfer stream to the contained objects,
		/// replacing the values where found. The <see cref="MatchingImportErrorCode.MultipleMatchingObjects"/> error is
		/// used when data in the compare column is the same for several data rows!
		/// what happens then is that the last column pushed wins the race.
		/// </summary>
		/// <returns></returns>
		ImportResult[] PushData(IImportAdapter adapter, int cutDigits);

		/// <summary>
		/// marks the items in the importer to perform object wise comparsion.
		/// </summary>
		/// <returns></returns>
		ImportResult[] PushData_NearestLocation(IImportAdapter adapter, double maxDistance);

		/// <summary>
		/// marks the items in the importer to perform object wise comparsion.
		/// </summary>
		/// <returns></returns>
		ImportResult[] PushData_ContainedObjects(IImportAdapter adapter);

		/// <summary>
		/// finish matching with user input.
		/// </summary>
		/// <param name="originalResult"></param>
		/// <returns></returns>
		ImportResult PushData_ContainedObjects_Correct(ImportResult originalResult,
			IImportAdapter adapter, object[] correctedData);

		/// <summary>
		/// marks the items in the importer to perform object wise comparsion.
		/// </summary>
		/// <returns></returns>
		ImportResult[] PushData_ContainingObject(IImportAdapter adapter);

		/// <summary>
		/// finish matching with user input.
		/// </summary>
		/// <param name="originalResult"></param>
		/// <returns></returns>
		ImportResult PushData_ContainingObject_Correct(ImportResult originalResult,
			IImportAdapter adapter, object[] correctedData);

		/// <summary>
		/// A further PushData variant. Like the others, it returns one ImportResult per pushed
		/// item.
		/// </summary>
		ImportResult[] PushData_Clipped(IImportAdapter adapter);

		/// <summary>
		/// used to start distribution mode on multiple source layers and check and prepare all
		/// comparing the neccessary settings.
		/// </summary>
		/// <param name="adapter"></param>
		/// <returns></returns>
		ImportResult[] PushData_PointDistribution(IImportAdapter adapter, ILayer[] transferLayer, IColumn[] weightsColumn);

		/// <summary>
		/// finish matching with user input.
		/// </summary>
		/// <param name="originalResult"></param>
		/// <returns></returns>
		ImportResult PushData_PointDistribution_Correct(ImportResult originalResult,
			IImportAdapter adapter, object[] correctedData, ILayer[] itransferLayer, IColumn[] iweightsColumn);

		/// <summary>
		/// Performs hierarchical matching.
		/// </summary>
		/// <param name="adapter"></param>
		/// <returns></returns>
		ImportResult[] PushData_Hierarchy(IImportAdapter adapter);

		/// <summary>
		/// finish matching with user input.
		/// </summary>
		/// <param name="originalResult"></param>
		/// <param name="adapter"></param>
		/// <param name="correctedData"></param>
		/// <returns></returns>
		ImportResult PushData_Hierarchy_Correct(ImportResult originalResult,
			IImportAdapter adapter, object[] correctedData);
		#endregion

		/// <summary>
		/// Geographically distributes potential of a shop location layer to a target layer. Usually used to allocated potential from zipcodes to streetCenters.
		/// In most cases, the distribution will be useful only within a layer region.
		/// <param name="sourceColumns">The data to be distributed</param>
		/// <param name="targetLayer">the layer to receive the data</param>
		/// <param name="targetColumns">always one data column per candidate</param>
		/// <param name="backgroundProject">project in which the target layer resides: This project's background will be switched temporarily.</param>
		/// <param name="onlySelected">When true, only selected objects in the source layer are considered, but all objects receive potential</param>
		/// </summary>
		void DistributePotentialToStreetCentroids(IColumn[] sourceColumns, ILayer targetLayer, IColumn[] targetColumns, IProject backgroundProject, bool onlySelected);

		/// <summary>
		/// creates a voronoi layer for a given table of locations.
		/// </summary>
		/// <param name="bounds"></param>
		/// <param name="name"></param>
		/// <param name="projection"></param>
		/// <param name="extendedVoronoi"></param>
		ILayer CreateVoronoiLayer(ILayer bounds, string name, IProjection projection, bool extendedVoronoi);

		/// <summary>
		/// Creats clircles around locations (in cartesian space).
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="onlySelected"></param>
		/// <param name="radii"></param>
		/// <param name="unit"></param>
		/// <param name="sourceColID"></param>
		/// <param name="targetColID"></param>
		/// <param name="radiusColID"></param>
		void CreateCircles(ILayer locationLayer, bool onlySelected, double[] radii, GeoLengthUnit unit, int sourceColID, int targetColID, int radiusColID);

		/// <summary>
		/// Internal export code, use only for save and import code
		/// When stream will be disposed, you should notify the MapLayer.
		/// </summary>
		void Internal_ExportTo(Stream stream, object exportedKeyTable, 
			IMapLayer formatsFrom, bool withOwners, string logicalName, List<IProjectMember> exportedMembers);

		/// <summary>
		/// Returns an array of columns that are contained in the defaul quickinfo,
		/// and needed for it.
		/// </summary>
		QuickinfoLine[] DefaultQuickinfo { get; set; }

		/// <summary>
		/// Returns the area of the object
		/// </summary>
		double GetGeoArea(int index);

		/// <summary>
		/// Returns the perimeter of the object
		/// </summary>
		double GetGeoLength(int index);

		/// <summary>
		/// copies objects to a stream.
		/// </summary>
		void SaveObjectsToStream(Stream stream, int[] objectKeys);

		/// <summary>
		/// inserts objects previously created by <see cref="SaveObjectsToStream"/>
		/// into this layer.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		int InsertObjectsFromStream(Stream stream);

		/// <summary>
		/// calculates isochrone areas for an complete array of isochron line layers.
		/// </summary>
		/// <param name="lineLayers"></param>
		/// <returns></returns>
		int CalculateIsochrones(IsochronesLayerData[] lineLayers, bool useSpeed, bool cumulateData,
			GeoLengthUnit lengthUnit, double[] zones, int locationColumnID, ILayer areaLayer,
			int areaBoundColumn, int areaLocationColumn);

		/// <summary>
		/// Creates arbitrary isochron areas around given center points
		/// </summary>
		/// <param name="routingIndices">routing indices to be used for calculations</param>
		/// <param name="geoCenters">geographic positions (center points) of centers to calculate isochron areas for</param>
		/// <param name="centerNames">names corresponding to the center points</param>
		/// <param name="calcMode">isochron calculation mode</param>
		/// <param name="direction">isochron calculation direction</param>
		/// <param name="brushes">brushes for filling isochron areas</param>
		/// <param name="overlap">given center overlap handling</param>
		/// <param name="speedProfile">speed profile to use for travel speed calculation</param>
		/// <returns></returns>
		int[] InsertFreeIsochronAreas(IRoutingIndex[] routingIndices, Point[] geoCenters, string[] centerNames,
			IsochronCalcMode calcMode, IsochronDirection direction, BrushDescription[] brushes, IsochronOverlapMode overlap,
			SpeedProfile speedProfile, bool makeCompact, int smoothingFactor, int idColumnId, int centerColumnId, IsochronBounds bounds,
			ILayer centerLayer, int[] centerKeys, Dictionary<long, float>[] distanceFactors);

		/// <summary>
		/// Creates a layer with a distance matrix from an entire layer to one or more locations.
		/// </summary>
		/// <param name="settings">the settings of the distance matrix</param>
		/// <param name="data">the resulting distance matrix data</param>
		void CreateDistanceLayer(DistanceMatrixSettings settings, out DistanceMatrixData data);

		/// <summary>
		/// Populates a column with the distance to a certain location object; each middle layer object
		/// is associated with a location object in the locationMatchColumn.
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="localMatchColumnID"></param>
		/// <param name="locationMatchColumnID"></param>
		/// <param name="targetColumnID">the column receiving distances. It is assumed that has been created withe the correct distance unit.</param>
		/// <param name="lengthUnit">the length unit in which the distance is calculated</param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are assigned (null or empty: all)</param>
		void CalculateDistanceToAssignedLocation(ILayer locationLayer, int localMatchColumnID, int locationMatchColumnID, int targetColumnID, GeoLengthUnit lengthUnit, string locationFilter);

		/// <summary>
		/// for all middle layer (this layer) objects, the location layer neighbor is searched
		/// resulting in an "reversed voronoi" from a central layer
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="targetColumnIDs">the columns receiving distances, one per rank: the nearest, the second nearest, ...</param>
		/// <param name="lengthUnit">the length unit in which the distance is calculated</param>
		/// <param name="locationTargetColumnIDs">per rank, if this is != -1, the location key of that rank is copied to this column</param>
		/// <param name="locationMatchColumnID">if this is != -1, the nearest location key is copied to this column</param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are searched (null or empty: all)</param>
		void CalculateDistanceToNearestLocation(ILayer locationLayer,
			int[] targetColumnIDs, GeoLengthUnit lengthUnit,
			int[] locationTargetColumnIDs, int locationMatchColumnID, string locationFilter);

		/// <summary>
		/// routes the center pton of each object of this layer with a certain location where the layer and the location are linked by {layer:idcolumn}::{location:matchcolumn}
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="localMatchColumnID"></param>
		/// <param name="locationMatchColumnID"></param>
		/// <param name="targetColumnID"></param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are assigned (null or empty: all)</param>
		void CalculateRoutedDistanceToAssignedLocation(ILayer locationLayer,
			int localMatchColumnID, int locationMatchColumnID, int targetColumnID, GeoLengthUnit lengthUnit, IRoutingIndex[] routingIndices, float routingLimit,
			IsochronDirection direction, bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter);

		/// <summary>
		/// for all middle layer (this layer) objects, the location layer neighbor is searched
		/// resulting in an "reversed voronoi" from a central layer
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="targetColumnIDs">the columns receiving distances, one per rank: the nearest, the second nearest, ...</param>
		/// <param name="lengthUnit">the length unit in which the distance is calculated</param>
		/// <param name="locationTargetColumnIDs">per rank, if this is != -1, the location key of that rank is copied to this column</param>
		/// <param name="locationMatchColumnID">if this is != -1, the nearest location key is copied to this column</param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are searched (null or empty: all)</param>
		void CalculateRoutedDistanceToNearestLocation(ILayer locationLayer,
			int[] targetColumnIDs, GeoLengthUnit lengthUnit,
			int[] locationTargetColumnIDs, int locationMatchColumnID, IRoutingIndex[] routingIndices, float routingLimit,
			IsochronDirection direction, bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter);

		/// <summary>
		/// routes the center pton of each object of this layer with a certain location where the layer and the location are linked by {layer:idcolumn}::{location:matchcolumn};
		/// the column receiving times is assumed to have correct time units.
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="localMatchColumnID"></param>
		/// <param name="locationMatchColumnID"></param>
		/// <param name="targetColumnID"></param>
		/// <param name="speedProfile"></param>
		/// <param name="routingIndices"></param>
		/// <param name="routingLimit"></param>
		/// <param name="direction"></param>
		/// <param name="maxStreetSnapDistance"></param>
		/// <param name="maxSnapDistance"></param>
		/// <param name="distanceFactors"></param>
		/// <param name="biasFactor"></param>
		/// <param name="collectDistanceFactors"></param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are assigned (null or empty: all)</param>
		void CalculateRoutedTimeToAssignedLocation(ILayer locationLayer,
			int localMatchColumnID, int locationMatchColumnID, int targetColumnID, SpeedProfile speedProfile, IRoutingIndex[] routingIndices, float routingLimit,
			IsochronDirection direction, float maxStreetSnapDistance, float maxSnapDistance,
			Dictionary<string, Dictionary<long, float>> distanceFactors, float biasFactor, bool collectDistanceFactors, string locationFilter);

		/// <summary>
		/// routes the center pton of each object of this layer with a certain location where the layer and the location are linked by {layer:idcolumn}::{location:matchcolumn};
		/// the column receiving times is assumed to have correct time units.
		/// </summary>
		/// <param name="locationLayer"></param>
		/// <param name="targetColumnIDs">the columns receiving times, one per rank: the nearest, the second nearest, ...</param>
		/// <param name="speedProfile"></param>
		/// <param name="locationTargetColumnIDs">per rank, the column receiving the location key of that rank (-1: none)</param>
		/// <param name="locationMatchColumnID"></param>
		/// <param name="routingIndices"></param>
		/// <param name="routingLimit"></param>
		/// <param name="direction"></param>
		/// <param name="maxStreetSnapDistance"></param>
		/// <param name="maxSnapDistance"></param>
		/// <param name="locationFilter">a predicate on the location layer: only the locations it matches are searched (null or empty: all)</param>
		void CalculateRoutedTimeToNearestLocation(ILayer locationLayer,
			int[] targetColumnIDs, SpeedProfile speedProfile,
			int[] locationTargetColumnIDs, int locationMatchColumnID, IRoutingIndex[] routingIndices, float routingLimit,
			IsochronDirection direction, float maxStreetSnapDistance, float maxSnapDistance, string locationFilter);

		/// <summary>
		/// Assigns quantile based classes to two columns from all objects on this (middle) layer or all of their base layers/objects
		/// a 2D histogram is created to visualize the relative distribution. Array dimension arraysize is given by class count in both columns in above mentioned order.
		/// </summary>
		/// <param name="classes"></param>
		/// <param name="colX"></param>
		/// <param name="colY"></param>
		/// <param name="mapLayer"></param>
		/// <param name="minValueX"></param>
		/// <param name="minValueY"></param>
		/// <param name="maxValueX"></param>
		/// <param name="maxValueY"></param>
		void Create2DHistogram(uint[,] classes, IColumn colX, IColumn colY, IMapLayer mapLayer,
			out decimal minValueX, out decimal minValueY, out decimal maxValueX, out decimal maxValueY);

		/// <summary>
		/// Builds an ABC classification from a sorted column.
		/// </summary>
		/// <param name="valueColumnID"></param>
		/// <param name="labelColumnID"></param>
		/// <param name="percentages"></param>
		/// <param name="labels"></param>
		void ClassifyABC(int valueColumnID, int labelColumnID, float[] percentages, object[] labels);

		/// <summary>
		/// Builds a ranking from a sorted column.
		/// </summary>
		/// <param name="valueColumnID"></param>
		/// <param name="rankColumnID"></param>
		/// <param name="ascending"></param>
		void CreateRanking(int valueColumnID, int rankColumnID, bool ascending);

		/// <summary>
		/// Returns key of object containing the given point. The layer is supposed to contain polygon or ellipse geo objects.
		/// </summary>
		/// <param name="geoPoint">point for comparison in geo coordinate space.</param>
		/// <returns>Object key of object containing geoPoint.</returns>
		int GetPolygonKeyAt(Point geoPoint);

		/// <summary>
		/// Returns object key of object that is nearest to the given point. The layer is supposed to contain polygon or ellipse, but is not required to.
		/// </summary>
		/// <param name="geoPoint"></param>
		/// <returns>Object key of object that is nearest to given point.</returns>
		int GetClosestCentroidKeyTo(Point geoPoint);

		/// <summary>
		/// Creates a unique ID based on the passed value.
		/// </summary>
		/// <param name="pattern"></param>
		/// <returns></returns>
		string CreateUniqueID(string pattern);

		/// <summary>
		/// Query the aggregation lock state of a single object.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <returns></returns>
		bool IsObjectAggregationLocked(int objectIndex);

		/// <summary>
		/// The indices whose aggregation lock is set, as a batch form of IsObjectAggregationLocked.
		/// </summary>
		int[] GetAggregationLockedIndices();

		/// <summary>
		/// Updates the aggregation lock state of a single object.
		/// </summary>
		/// <param name="objectIndex"></param>
		/// <param name="value"></param>
		void SetObjectAggregationLocked(int objectIndex, bool value);

		/// <summary>
		/// Sets an object's visibility state for rendering at default scales.
		/// </summary>
		/// <param name="unsortedIndex"></param>
		void SetObjectDefaultHidden_Impl(int unsortedIndex);

		/// <summary>
		/// Query the hidden marker of a single object.
		/// </summary>
		/// <param name="sortedIndex"></param>
		/// <returns></returns>
		bool IsObjectDefaultVisible(int sortedIndex);

		/// <summary>
		/// Copies the selected objects to another layer.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="formatFrom"></param>
		void CopySelectedObjectsTo(ILayer target, IMapLayer formatFrom);

		/// <summary>
		/// Like CopySelectedObjectsTo, but for the given keys instead of the current selection.
		/// </summary>
		void CopyObjectsTo(ILayer target, IMapLayer formatFrom, int[] objectKeys);

		/// <summary>
		/// Returns the new layer created in the target project.
		/// </summary>
		ILayer DuplicateToProject(IProject targetProject);

		/// <summary>
		/// Fills the layer metadata from its content.
		/// </summary>
		void AutoFillMetadata();

		/// <summary>
		/// Converts an aggregation (multipart polygons) to split sub polygons.
		/// </summary>
		void ConvertAggregationToCells();

		/// <summary>
		/// Draws the partial charts into a new bitmap of the given size. highlightedPart picks one
		/// part to emphasise.
		/// </summary>
		Bitmap GetChartPreview(ChartDescription[] partialCharts, Size size,
			bool drawAlignmentLines, int highlightedPart);

		/// <summary>
		/// Indicates if the current layer is an ancestor (owner) of the <paramref name="descendant"/> layer.
		/// When both layers are beloging to the same layer thread, the result might be undefined.
		/// </summary>
		/// <param name="descendant"></param>
		/// <returns></returns>
		bool IsAncestorOf(ILayer descendant);

		/// <summary>
		/// The chain of layers from this layer up to the given owner layer.
		/// </summary>
		IList<ILayer> GetOwnerPath(ILayer ownerLayer);

		/// <summary>
		/// Gates the UseAdditionalMatchings option of import adapters for this layer.
		/// </summary>
		bool SupportsAdditionalMatchings { get; }

		/// <summary>
		/// Finds which objects of a selected subset (keys) overlap with any other object in the layer.
		/// </summary>
		/// <param name="ilayer"></param>
		/// <param name="keys"></param>
		/// <returns></returns>
		int[] GetOverlappedObjectKeys(ILayer ilayer, int[] keys, bool showProgress, Progress outerProgress);

		/// <summary>
		/// gets an IImportGeoDataSource that exposes the backend data source of this layer.
		/// </summary>
		IImportGeoDataSource GetDataSource(bool primaryKeyNeeded);
	}
}
