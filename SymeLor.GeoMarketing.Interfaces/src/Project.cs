using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	#region RGX types
	/// <summary>
	/// Fixed-size file header of 32 bytes; the explicit offsets and Pack = 1 keep the bytes
	/// matching the file regardless of the platform's alignment.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_ProjectHeader
	{
		/// <summary>
		/// Compared on load to recognise the file format; it must not change.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(0)]
		public UInt32 MagicBytes; //12, C1, B8, 06
		[System.Runtime.InteropServices.FieldOffset(4)]
		public UInt16 Version; // * 0.01
		[System.Runtime.InteropServices.FieldOffset(6)]
		public byte Flags; // ?; 0x01: flag1, 0x02: flag2
		[System.Runtime.InteropServices.FieldOffset(7)]
		public byte Reserved1; //0xFF
		/// <summary>
		/// File position of the first free block, which is reused before the file grows.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(8)]
		public Int64 FirstFreeBlockOffset;
		/// <summary>
		/// File position where the table of contents starts.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(16)]
		public Int64 TocOffset;
		[System.Runtime.InteropServices.FieldOffset(24)]
		public Int64 Reserved2; //0
	}

	/// <summary>
	/// Precedes each block; it is 12 bytes long (a 4-byte owner and an 8-byte size), and Size does
	/// not count these 12 bytes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_BlockHeader
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public int Owner;
		/// <summary>
		/// Starts at offset 4 with no padding, which only the explicit layout allows for an Int64.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(4)]
		public Int64 Size; // byte count (without these 12 bytes/bytecount)
	}

	/// <summary>
	/// Every table-of-contents entry is 150 bytes (offsets 0 to 149); all RGX_Toc* structs share
	/// this size and the first byte, MemberType, so an entry can be read before its kind is known.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocProjectMember
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte SubType;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public Int16 Reserved;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int ParentKey;
		/// <summary>
		/// Occupies bytes 12 to 19, which is why the name starts at 20.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		/// <summary>
		/// Marks only the start of the inline name buffer, which runs up to offset 148; the name is
		/// read and written through this address, not through the field.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		/// <summary>
		/// Fixes the struct size at 150 bytes; removing this field would shrink entries and break
		/// reading of existing files.
		/// </summary>
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Layer entry; it has the same 150-byte layout as the other entries and differs only in bytes
	/// 1 to 3.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocLayer
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte LayerType;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public byte AggregationLevel; // -1 no data, 0 member, 1 object, 2 area, 3 district, 4 province
		[System.Runtime.InteropServices.FieldOffset(3)]
		public byte Reserved;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int ParentKey;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Geocoder entry; it has no parent, so bytes 8 to 11 are reserved.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocGeocoder
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved3;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Slide show entry; it has no parent key.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocSlideShow
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved3;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Metadata entry; it has no name buffer, but _LastByte still keeps it at 150 bytes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocMetadata
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType; // 0: custom, 1: metalayer, 2: legend, 3: possible legend
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte ReferencedMemberType; // valid only for custom metadata
		[System.Runtime.InteropServices.FieldOffset(2)]
		public byte FolderMemberType; // valid only for custom metadata
		[System.Runtime.InteropServices.FieldOffset(3)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved2;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Layout entry; it is tied to its parent through ParentKey.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocLayout
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int ParentKey;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Routing index entry; it has no parent key.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocRoutingIndex
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved3;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Resource entry; the bytes after Offset hold the data length, a 16-byte hash area (24 to 39)
	/// and an external key running from 40 up to 148.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocResource
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Exclusive;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved3;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head
		[System.Runtime.InteropServices.FieldOffset(20)]
		public Int32 DataLength; // in bytes
		[System.Runtime.InteropServices.FieldOffset(24)]
		public byte _HashStart;
		[System.Runtime.InteropServices.FieldOffset(40)]
		public byte _ExternalKeyStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Go-to index entry; it has the same layout as the other named entries.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocGoToIndex
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte Reserved1;
		[System.Runtime.InteropServices.FieldOffset(2)]
		public UInt16 Reserved2; // 0
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int Key;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int Reserved3; // 0
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Offset; // of header start from head << 10
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}

	/// <summary>
	/// Folder entry; it has no data block, so bytes 12 to 19, which hold Offset in the other
	/// entries, are reserved as 0.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	public struct RGX_TocFolder
	{
		[System.Runtime.InteropServices.FieldOffset(0)]
		public byte MemberType;
		[System.Runtime.InteropServices.FieldOffset(1)]
		public byte FolderType;//0: project folder; 1: slideshow folder; 2: result folder
		[System.Runtime.InteropServices.FieldOffset(2)]
		public Int16 Reserved1; // 0
		[System.Runtime.InteropServices.FieldOffset(4)]
		public int FolderKey;
		[System.Runtime.InteropServices.FieldOffset(8)]
		public int ParentKey;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Int64 Reserved2; // 0
		[System.Runtime.InteropServices.FieldOffset(20)]
		public char _NameStart;
		[System.Runtime.InteropServices.FieldOffset(149)]
		public byte _LastByte; // used for IO operations
	}
	#endregion

	#region Enums
	/// <summary>
	/// Kind of entry shown in a map legend.
	/// </summary>
	public enum MapLegendItemType
	{
		MapItem,
		FreeText
	}

	/// <summary>
	/// parameters for smoothing
	/// </summary>
	public struct SizeStagger
	{
		/// <summary>
		/// symbol size change between successive features on the map
		/// </summary>
		public SizeStaggerType Type;
		/// <summary>
		/// desired size of the symbol used for the smallest feature on the map
		/// </summary>
		public float FirstSize;
		/// <summary>
		/// desired size of the symbol used for the biggest feature on the map
		/// </summary>
		public float LastSize;
	}

	/// <summary>
	/// Controls how symbol sizes scale across features; used by SizeStagger.
	/// </summary>
	public enum SizeStaggerType
	{
		/// <summary>
		/// don't change the symbol size at all
		/// </summary>
		None,
		/// <summary>
		/// desired size of the symbol used for the biggest feature on the map is desired size of the symbol used for the smallest feature on the map times the largest evidence dimension divided by the smallest evidence dimension
		/// </summary>
		Constant,
		/// <summary>
		/// all sizes are equally distributed from the smallest to the largest size. The biggest size is FirstSize while the smallest size is LastSize
		/// </summary>
		Staggered,
		/// <summary>
		/// sizes are taken from the evidence dimension (the range must be given in the relationship manager)
		/// </summary>
		UseIndividual
	}

	/// <summary>
	/// Ways to split a value range into classes for the map display.
	/// </summary>
	public enum PartitionType
	{
		/// <summary>
		/// equally sized ranges
		/// </summary>
		EqualDistance,
		/// <summary>
		/// equally many object per range
		/// </summary>
		EqualNumber,
		/// <summary>
		/// Jenks Natural Breaks
		/// </summary>
		NaturalBreaks,
		/// <summary>
		/// logarithmically growing sizes from the first to the last range
		/// </summary>
		Logarithmic,
		/// <summary>
		/// statistical snap points - not available at the moment
		/// </summary>
		Statistical,
		// Other versions' names of these values, which callers in this code use:
		EqualCount = EqualNumber,
		Jenks = NaturalBreaks
	}

	/// <summary>
	/// guaranteed to not change
	/// </summary>
	public enum ProjectionClass
	{
		/// <summary>
		/// Values are persisted, so the numbers must stay as they are.
		/// </summary>
		Unknown = 0,
		Cylindrical = 1,
		Conic = 2,
		Azimuthal = 3,
		Pseudocylindrical = 4,
		Pseudoconic = 5,
		Miscellaneous = 6
	}

	/// <summary>
	/// kind of relation between layers
	/// </summary>
	public enum RelationType
	{
		/// <summary>
		/// Values are fixed explicitly because they are persisted; new kinds must take new numbers.
		/// </summary>
		AggregationHierarchy = 0,
		// Other versions' names of these values, which callers in this code use:
		Hierarchy = AggregationHierarchy,
		GeoPosition = 1,
		ColumnValue = ColumnValues,
		Column = ColumnValues,
		ColumnValues = 2,
		MANY_TO_MANY = Custom,
		CustomRelation = Custom,
		Custom = 3,
		Inferred = 4,
		NearestPoint = 5
	}

	/// <summary>
	/// Result of checking whether the rendering settings apply to every object.
	/// </summary>
	public enum SettingValidity
	{
		/// <summary>
		/// not tested whether all settings can be applied, valid iff Progress.Status is null
		/// </summary>
		NoObjectsTested,
		/// <summary>
		/// no object has an invalid value or is unpicked, so rendering and choroplething will work
		/// </summary>
		ValidForAll,
		/// <summary>
		/// at least one value is invalid (even if the displayshape is unpicked but the column might be valid)
		/// </summary>
		Invalid,
		// Other versions' names of these values, which callers in this code use:
		Valid = ValidForAll
	}

	/// <summary>
	/// specifies what changed on a slide show
	/// </summary>
	[Flags]
	public enum SlideShowChangeTypes
	{
		/// <summary>
		/// nothing has changed
		/// </summary>
		Unchanged		= 0,
		/// <summary>
		/// the parent folder has changed
		/// </summary>
		ParentChanged	= 1 << 0,
		/// <summary>
		/// the name has changed
		/// </summary>
		NameChanged		= 1 << 1,
		// Other versions' names of these values, which callers in this code use:
		Slides = SlidesChanged,
		/// <summary>
		/// the page collection has changed
		/// </summary>
		SlidesChanged	= 1 << 2,
	}
	#endregion

	/// <summary>
	/// Receives the progress object of a running operation.
	/// </summary>
	public delegate void ProgressHandler(Progress p);

	/// <summary>
	/// a line of a quickinfo: a column value with text before and after it
	/// </summary>
	public struct QuickinfoLine
	{
		/// <summary>
		/// column to show the value of
		/// </summary>
		public int ColumnID;
		/// <summary>
		/// text shown before the value
		/// </summary>
		public string Prefix;
		/// <summary>
		/// text shown after the value
		/// </summary>
		public string Suffix;
	}

	/// <summary>
	/// specify how a table will be matched and transfered to a layer in an import operation
	/// </summary>
	public struct MatchConfiguration
	{
		/// <summary>
		/// what type of match to perform
		/// </summary>
		public ImportPositionMode MatchMode;
		/// <summary>
		/// configuration data for identifying object by id from an imported table
		/// </summary>
		public MatchColumnConfiguration[] MatchColumns;
		/// <summary>
		/// source table column index containing the latitude coordinate of a position
		/// </summary>
		public int SourceLatitudeColumnIndex;
		/// <summary>
		/// source table column index containing the longitude coordinate of a position
		/// </summary>
		public int SourceLongitudeColumnIndex;
		/// <summary>
		/// source table column index containing the ip address of a host
		/// </summary>
		public int SourceIPColumnIndex;
		/// <summary>
		/// source table column index containing the street serial input of an address
		/// </summary>
		public int SourceStreetColumnIndex;
		/// <summary>
		/// source table column index containing the postcode input of an address
		/// </summary>
		public int SourcePostcodeColumnIndex;
		/// <summary>
		/// source table column index containing the city input of an address
		/// </summary>
		public int SourceCityColumnIndex;
		/// <summary>
		/// accept city matches at most this bad when geocoding (lower values mean better restriciton)
		/// </summary>
		public int MinimumCityQuality;
		/// <summary>
		/// accept street matches at most this bad when geocoding (lower values mean better restriction)
		/// </summary>
		public int MinimumStreetQuality;
		/// <summary>
		/// list of geocoders that should be used for additional geocoding steps
		/// </summary>
		public IGeocoder[] Geocoders;
		/// <summary>
		/// list of ip geocoders that should be used for additional geocoding steps
		/// </summary>
		public IIPGeocoder[] IPGeocoders;
		/// <summary>
		/// choose from multiple matches the one at the closest distance to the source position
		/// </summary>
		public double MaxLocationDistance;
		/// <summary>
		/// layers that need to be transfered for a successful transfer
		/// </summary>
		public ILayer[] TransferLayers; // all layers that are dependecies on the transfered columns
	}

	/// <summary>
	/// configuration for a single table column to match
	/// </summary>
	public struct MatchColumnConfiguration
	{
		/// <summary>
		/// target layer column that should be matched against
		/// </summary>
		public IColumn LayerColumn;
		/// <summary>
		/// source table column index to transfer data from
		/// </summary>
		public int SourceColumnIndex;
		/// <summary>
		/// how the values of both columns should be compared
		/// </summary>
		public bool CompareAsText;
		/// <summary>
		/// how many characters to ignore from both values at the end for text comparison
		/// </summary>
		public int TrimmedCharacters;
		/// <summary>
		/// how the matching should be executed
		/// </summary>
		public ImportMatchType MatchType;
		/// <summary>
		/// whether to use the match synonyms given on the column itself in the comparison
		/// </summary>
		public bool UseAdditionalMatchings;
	}

	/// <summary>
	/// configuration for a target column for an import
	/// </summary>
	public struct TargetColumnConfiguration
	{
		/// <summary>
		/// source table column of the input file
		/// </summary>
		public int SourceColumnIndex;
		/// <summary>
		/// target column in the project database
		/// </summary>
		public IColumn TargetColumn; //may be null, if target column should be created
		/// <summary>
		/// column name, if a new column has to be created
		/// </summary>
		public string TargetColumnName; // Name of the new column, if TargetColumn is null
		/// <summary>
		/// action to perform with the column
		/// </summary>
		public ImportAction Action;
		/// <summary>
		/// regenerate column from a source file replacing the old data
		/// </summary>
		public bool ClearBeforeImport;
		/// <summary>
		/// overwrite the first geocode match coordinates with source file values
		/// </summary>
		public bool UpdateGeocodeMatch;
	}

	/// <summary>
	/// the minimum and maximum scales on that an object will be shown
	/// </summary>
	public struct VisibilityScaleBounds
	{
		/// <summary>
		/// minimum scale for object to become invisible
		/// </summary>
		public float MinimumObjectScale;
		/// <summary>
		/// maximum scale for objects to become invisible
		/// </summary>
		public float MaximumObjectScale;

		/// <summary>
		/// minimum scale for labels to become invisible
		/// </summary>
		public float MinimumLabelScale;
		/// <summary>
		/// maximum scale for labels to become invisible
		/// </summary>
		public float MaximumLabelScale;
	}

	/// <summary>
	/// callback invoked on undo, redo, paste events
	/// </summary>
	/// <param name="sender">project, which the undo is connected to (old project on undo/redo, new project on paste)</param>
	public delegate void UndoEventHandler(object sender);
}
