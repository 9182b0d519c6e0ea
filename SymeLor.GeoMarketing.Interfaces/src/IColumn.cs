using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// The changes value is a bit mask, for example ColumnChangeTypes. causedByYou marks a change
    /// started by the receiving side.
    /// </summary>
    public delegate void ChangeEventHandler(object sender, int changes, bool causedByYou, object[] data);

    /// <summary>
    /// Each flag is one changed column property, and listeners test the bits. Unspecified is -1,
    /// which sets every bit and means anything may have changed.
    /// </summary>
    [Flags]
    public enum ColumnChangeTypes
    {
        Unchanged=0,
        // Other versions' names of these values, which callers in this code use:
        AggregationMode = AggregationModeChanged,
        AggregationModeChanged=0x01,
        Name = NameChanged,
        NameChanged=0x02,
        DecimalPlaces = DecimalsChanged,
        DecimalsChanged=0x04,
        ShowSeparator = SeparatorChanged,
        ThousandsSeparator = SeparatorChanged,
        SeparatorChanged=0x08,
        Textcolor = ForeColorChanged,
        ForeColorChanged=0x10,
        Backcolor = BackColorChanged,
        BackColorChanged=0x20,
        Font = FontChanged,
        BoldFlag = FontChanged,
        ItalicFlag = FontChanged,
        FontChanged=0x40,
        PositiveBarColor = PositiveBarColorChanged,
        PositiveBarColorChanged=0x80,
        NegativeBarColor = NegativeBarColorChanged,
        NegativeBarColorChanged=0x100,
        DisplayStyle = DisplayModeChanged,
        DisplayMode = DisplayModeChanged,
        DisplayModeChanged=0x200,
        Visible = VisibilityChanged,
        Visibility = VisibilityChanged,
        VisibilityChanged=0x400,
        Width = DisplayWidthChanged,
        DisplayWidthChanged=0x800,
        Locked = LockedChanged,
        LockedChanged=0x1000,
        MultiLine = MultilineChanged,
        Multiline = MultilineChanged,
        MultilineChanged=0x2000,
        Addition = ColumnSumChanged,
        Sums = ColumnSumChanged,
        ColumnSumChanged=0x4000,
        Extrema = ExtremaChanged,
        MinMax = ExtremaChanged,
        ExtremaChanged=0x8000,
        Alignment = AlignmentChanged,
        AlignmentChanged=0x10000,
        Formula = FormulaChanged,
        FormulaChanged=0x20000,
        Length = LengthChanged,
        LengthChanged=0x40000,
        Prefix = PrefixChanged,
        PrefixChanged=0x80000,
        Suffix = SuffixChanged,
        SuffixChanged=0x100000,
        // Callers in this code report a column's new name as Metadata, its metadata as Attributes.
        Metadata = NameChanged,
        Attributes = MetadataChanged,
        MetadataChanged=0x200000,
        Nullable = NullableChanged,
        NullableChanged=0x400000,
        Indexed = IndexedChanged,
        IndexedChanged=0x800000,
        Type = TypeChanged,
        TypeChanged=0x1000000,
        OwnerColumnIsAggregate = OwnerStatusChanged,
        OwnerStatusChanged=0x2000000,
        Data = Unspecified,

        Unspecified=-1,
    }

    /// <summary>
    /// Represents a typed column within a layer.
    /// </summary>
    public interface IColumn
    {
        /// <summary>
        /// Identifies the column inside its layer. Other code refers to columns by this value, for
        /// example in ColumnIDs.
        /// </summary>
        int ColumnID { get; set; }

        string Name { get; set; }

        /// <summary>
        /// Gets or sets the column type
        /// <br/>
        /// If this property is set do different type then the actual one, the 
        /// column values are converted to the new type. At the moment this is
        /// only supported for numeric column types (integer, decimal..).
        /// </summary>
        ColumnType Type { get; set; }

        /// <summary>
        /// How values are combined when objects are aggregated into an owner.
        /// </summary>
        ColumnAggregationMode AggregationMode { get; set; }

        /// <summary>
        /// Whether the column's statistics are kept up to date on each change; switched off during bulk imports.
        /// </summary>
        bool StatCalculationActive { get; set; }

        /// <summary>
        /// Gets or sets a column value. The object type corresponds to the column
        /// type:
        /// <br/>for layer columns: 
        /// <br/>ColumnType.Integer => long
        /// <br/>ColumnType.Decimal => decimal
        /// <br/>ColumnType.DateTime => DateTime
        /// <br/>ColumnType.String => string (possibly with markup: 
        /// {\VRML\DIAGRAM3D=diagram.wmt}{/VRML}
        /// </summary>
        object this[int unsortedIndex] { get; set; }

        /// <summary>
        /// Gets the layer of this IColumn is an owner column. Null if the IColumn is not an owner column.
        /// </summary>
        ILayer OwnerLayer { get; }

        /// <summary>
        /// Creates a new layer that has as many elements as there are different values
        /// in this column. For each element a single value in this column is the owner.
        /// </summary>
        void CreateOwnerLayer();

        /// <summary>
        /// Creates a link between a layer and the new owner layer.
        /// </summary>
        void InsertOwnerLayer(string name);

        /// <summary>
        /// Aggregates the object at a sorted index into the owner given by value and returns a key.
        /// </summary>
        int AggregateObject(int sortedIndex, string value, object aggregationStatus);

        /// <summary>
        /// Aggregates the given objects under a new owner ID and returns a key.
        /// </summary>
        int AggregateObjects(int[] keys, string newOwnerID);

        /// <summary>
        /// Whether a column with this name exists in a lower layer of the owner hierarchy, and
        /// whether this column's values are aggregated from there.
        /// </summary>
        bool ExistsBelow { get; }

        bool IsAggregatedFromBelow { get; }

        /// <summary>
        /// True when the values come from a linked source column.
        /// </summary>
        bool IsLinkedIn { get; }

        IColumn[] GetLinkTargets();

        string LinkFilterFormula { get; set; }

        IRelation LinkRelation { get; }

        IColumn LinkSource { get; }

        /// <summary>
        /// Whether the column serves as the layer's ID.
        /// </summary>
        bool IsIDColumn { get; }

        /// <summary>
        /// Checks whether the current values could serve as IDs.
        /// </summary>
        bool ValuesOkayForID();

        bool IsOwnerColumn { get; }

        bool IsAlternativeOwnerColumn { get; }

        /// <summary>
        /// The width in the table display.
        /// </summary>
        int DisplayWidth { get; set; }

        /// <summary>
        /// Text placed before and after formatted values.
        /// </summary>
        string Prefix { get; set; }

        string Suffix { get; set; }

        /// <summary>
        /// Probably used to size the display width.
        /// </summary>
        string GetLongestString();

        bool IsVisible { get; set; }

        bool IsLocked { get; set; }

        bool IsMultiline { get; set; }

        /// <summary>
        /// Gets or sets the column display mode.
        /// <br/>A numeric column may be drawed as IconBar. The minimum bar
        /// height corresponds to the minimum value and the maximum bar height
        /// to the maximum value.
        /// <br/>A numeric column may be drawed as Balloon. The minimum
        /// balloon size in the table corresponds to the minimum value
        /// and the maximum balloon size to the maximum value.
        /// <br/>A column of Type.DateTime may be drawed as FlagCalendar
        /// </summary>
        ColumnDisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Gets or sets the font used in the GeoDataTable.
        /// </summary>
        FontDescription TableFont { get; set; }
        /// <summary>
        /// Gets of sets the color of positive bars.
        /// </summary>
        Color PositiveBarColor { get; set; }
        /// <summary>
        /// Gets of sets the color of negative bars.
        /// </summary>
        Color NegativeBarColor { get; set; }

        /// <summary>
        /// Maximum length, mainly for string columns.
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Gets the column sum.
        /// </summary>
        decimal ColumnSum { get; }

        /// <summary>
        /// Gets the column average.
        /// </summary>
        decimal Average { get; }

        /// <summary>
        /// Gets the column minimum.
        /// </summary>
        decimal Minimum { get; }

        /// <summary>
        /// The column maximum.
        /// </summary>
        decimal Maximum { get; }

        /// <summary>
        /// Whether null values are allowed. IsNull tests one object.
        /// </summary>
        bool Nullable { get; set; }

        bool IsNull(int objectIndex);

        /// <summary>
        /// Whether an index is kept for this column.
        /// </summary>
        bool Indexed { get; set; }

        /// <summary>
        /// Calculates different statistics for the
        /// object subset that is selected in this column's user
        /// interface. Valid only for object and data columns.
        /// </summary>
        /// <param name="stat">Statistic type</param>
        /// <returns>The calculated statistic</returns>
        object CalcStatForSelectedObjects(ImportAction stat);

        /// <summary>
        /// Calculates different statistics for a given object
        /// subset. Even faster algorithm than CalcStatForSelectedObjects,
        /// but weaker in power and not very user friendly, primarily serves
        /// backend purposes, like TransferStatsToLayoutVariables
        /// </summary>
        /// <param name="objectKeys"> list of object record numbers, this methods
        /// calculates the statistics for, null if all objects are to be
        /// taken</param>
        /// <param name="sum"> sum of the column values </param>
        /// <param name="minimum"> the minimum value </param>
        /// <param name="maximum"> the maximum value </param>
        /// <returns> the number of objects that have been taken for
        /// calculation</returns>
        int CalcPartialStats(int[] objectKeys, out decimal sum, out decimal minimum, out decimal maximum);

        /// <summary>
        /// Decimal places used when formatting.
        /// </summary>
        int DecimalPlaces { get; set; }

        bool ShowThousandSeparator { get; set; }

        /// <summary>
        /// Raised with a ColumnChangeTypes mask.
        /// </summary>
        event ChangeEventHandler Changed;

        /// <summary>
        /// Partitions the column into classes by the given ranges for the map layer.
        /// </summary>
        void CreatePartition(PartitionType type, BoundInclusionMode boundInclusion, CategoryRange[] classBounds, IMapLayer mapLayer);

        /// <summary>
        /// Returns at most maxCount distinct values. incomplete is set when the limit cut the
        /// result short.
        /// </summary>
        object[] GetDistinctValues(int maxCount, out bool incomplete, IMapLayer mapLayer, bool returnEmptyClass);

        object[] GetDistinctValues(int maxValueCount, int maxObjectCount, out bool incomplete, IMapLayer mapLayer, bool returnEmptyClass);

        /// <summary>
        /// The same, limited to the given selected keys.
        /// </summary>
        object[] GetDistinctValues(int maxValueCount, int maxObjectCount, out bool incomplete, bool returnEmptyClass, int[] selectedKeys);

        object[] GetDistinctValuesInSelection(int maxCount, out bool incomplete);

        /// <summary>
        /// Fills objectCount with the number of objects per range. The array must be as long as
        /// classBounds.
        /// </summary>
        void CountPartition(CategoryRange[] classBounds, int[] objectCount, IMapLayer mapLayer);

        void CountPartition(CategoryRange[] classBounds, int[] objectCount, int[] selectedKeys);

        /// <summary>
        /// Counts objects per value. objectCount must be as long as values.
        /// </summary>
        void CountValues(object[] values, int[] objectCount, IMapLayer mapLayer);

        void CountValues(object[] values, int[] objectCount, int[] selectedKeys);

        /// <summary>
        /// Recalculates sum, average and the extremes.
        /// </summary>
        void RecalcStats();

        ContentAlignment Alignment { get; set; }

        /// <summary>
        /// Creates a Stream for data of the column. This is a function meant for backend purposes and it have to
        /// be handled carefully (unlocking of column after writing...)
        /// </summary>
        System.IO.Stream GetDataStream(bool readOnly);

        /// <summary>
        /// Whether values come from FormulaString.
        /// </summary>
        bool UseFormula { get; set; }

        string FormulaString { get; set; }
        /// <summary>
        /// Creates a formula from the given formula string. Values will be created for all objects in the layer, since no indices are
        /// specified.
        /// </summary>
        void FillFromFormula(string formulaString);

        /// <summary>
        /// Maps the formula's column references through columnKeys into the target layer and
        /// returns the rewritten formula.
        /// </summary>
        string TransferFormula(Dictionary<string, string> columnKeys, ILayer layer);

        /// <summary>
        /// Returns the parse error, or presumably null if the formula parses.
        /// </summary>
        ParseException TestFormula(string formulaString);

        /// <summary>
        /// Converts an object to the column output type
        /// (before Format is called).
        /// </summary>
        object ConvertToColumnType(object obj);

        /// <summary>
        /// Converts using the invariant culture instead of the current culture.
        /// </summary>
        object ConvertToColumnType_Invariant(object obj);

        /// <summary>
        /// Formats an object of this column accoding to all column settings.
        /// </summary>
        string Format(object obj);

        /// <summary>
        /// Retrieving a histogram for a numerical value column. Number of boundaries is equal to heights.length - 1. Minimum value is
        /// obtained from the column's minimum, maximum value from the column's maximum value. Boundaries do not include
        /// smallest or largest objects, they are counted into the first and the last bin.
        /// </summary>
        void CreateHistogram(uint[] heights, IMapLayer mapLayer, out decimal minValue, out decimal maxValue);

        /// <summary>
        /// Free key/value metadata, reported through MetadataChanged.
        /// </summary>
        IDictionary<string, string> Metadata { get; }

        /// <summary>
        /// True once the column is disposed. Do not use it after that.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Decides if a relation can be used as the relation of a link.
        /// Returns boolean value if linking this column using
        /// the specified relation would create a circular reference.
        /// Note that aggregation does not count to the link path. This
        /// is necessary to allow (aggregate) links (links with a filter).
        /// Circular references are checked properly for links with a
        /// filter, the filter formula is regarded then.
        /// </summary>
        bool LinkCreatesCircularReference(IRelation relation, IColumn linkSourceColumn, string filterFormula);

        /// <summary>
        /// Gets if the column already has an aggregation mode and therefore has a hidden "IDentical aggregator"
        /// </summary>
        bool AggregationCreatesCircularReference();

        /// <summary>
        /// Links this owner column to another column with the specified relation.
        /// </summary>
        void LinkToSourceColumn(IRelation relation, IColumn linkSource, ColumnAggregationMode aggregationMode);

        /// <summary>
        /// Links this owner column to another column with the specified relation.
        /// </summary>
        void LinkToSourceColumn(IRelation relation, IColumn linkSource, ColumnAggregationMode aggregationMode, string filterFormula);

        /// <summary>
        /// Unlinks this column if it is a linked column.
        /// </summary>
        void Unlink();

        /// <summary>
        /// Reads a value as a decimal. The index kind is not stated.
        /// </summary>
        decimal GetValueAsDecimal(int index);

        ILayer Layer { get; }

        /// <summary>
        /// Gets the owner key for a table index of a member column.
        /// </summary>
        int GetOwnerKey(int memberIndex);
    }
}
