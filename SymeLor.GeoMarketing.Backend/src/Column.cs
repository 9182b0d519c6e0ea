/*
 * Represents one column of a layer and builds it in one of five ways: from type defaults, from the
 * matching column of the member layer below, from a binary column description read from a stream,
 * from an XML element, or as a copy of another column. Each constructor fills the same display,
 * statistics and storage fields and sets the change path to the layer and then the column. The
 * binary, XML and copy constructors subscribe to the matching column below only for non-String,
 * non-Pixelvalue columns in a layer that has a member layer; the member-layer constructor always
 * subscribes. FinishImport, ReconnectToOwnerLayer and ActivateFormula finish a column after
 * construction. They move imported data blocks into the project, rebind division columns to their
 * owning layer, and either build the expression formula or resolve the link sources.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Xml;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend.Formulas;


namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Abstracts a column in a layer
	/// </summary>
	public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource
	{
		#region Constants
		/// <summary>
		/// Bit masks for the single Flags byte of the binary column description. The binary
		/// constructor tests each bit on its own, so Flags 0x06 gives a visible column that uses
		/// separators and is neither locked nor multiline.
		/// </summary>
		public const byte FLAG_LOCKED = 0x01;
		public const byte FLAG_VISIBLE = 0x02;
		public const byte FLAG_USESEPARATOR = 0x04;
		public const byte FLAG_MULTILINE = 0x08;
		#endregion Constants

		#region Fields

		/// <summary>
		/// Owning layer. Its project provides block storage and relations, and its member layer
		/// supplies the column below.
		/// </summary>
		Layer _layer;

		private bool _disposed;

		/// <summary>
		/// <c>-1</c> if column doesn't exist in memory (not written back),
		/// <c>0</c> if column exists as a block in memory but not in the file,
		/// otherwise position of the ColumnDefinition in the file
		/// </summary>
		private long _writeBackInternalOffset;
		/// <summary>
		/// Project block offset of the column's value data, or -1 when the column has no data
		/// block. The copy constructor checks this value before allocating or copying anything.
		/// </summary>
		private long _dataOffset;


		/// <summary>
		/// Column id. The member-layer constructor takes it from the column below's ColumnID, and
		/// the other constructors use it to look up the matching column in the member layer.
		/// </summary>
		int _key;
		ColumnType _type;
		string _name;
		int _decimals;
		int _length;
		bool _locked;
		bool _visible;
		bool _useSeparator;
		bool _multiline;
		ColumnAggregationMode _aggregationMode;
		int _displayWidth;
		System.Drawing.ContentAlignment _alignment;
		SymeLor.GeoMarketing.Shared.FontDescription _font;
		ColumnDisplayMode _displayMode;
		Color _positiveBarColor;
		Color _negativeBarColor;
		/// <summary>
		/// Value statistics. With no values, the minimum starts at decimal.MaxValue and the maximum
		/// at decimal.MinValue, so any real value lies between them.
		/// </summary>
		decimal _columnSum, _minimum, _maximum;

		/// <summary>
		/// Formula source text. _formula holds the parsed form, which ActivateFormula builds only
		/// in expression aggregation mode.
		/// </summary>
		string _formulaString;

		private const int BLOCKCODE_DATA = 0;
		private const int BLOCKCODE_INDEX = 1;

		FormulaBrick _formula;
		string _prefix;
		string _suffix;
		/// <summary>
		/// Used as a set of column ids; the bool values carry no meaning here.
		/// </summary>
		Dictionary<int, bool> _referencedColumns;
		bool _isReferenced;

		/// <summary>
		/// Object path of the layer followed by this column, built the same way in every
		/// constructor.
		/// </summary>
		object[] _changePath;
		/// <summary>
		/// Matching column in the member layer that this column aggregates from; null when the
		/// layer has no member layer or the column is a String or DateTime column.
		/// </summary>
		Column _thisColumnBelow;

		/// <summary>
		/// Key/value metadata owned by this column. The copy constructor copies every prototype
		/// entry into it through SetInternal.
		/// </summary>
		MetadataDictionary _metadata;


		#endregion Fields

		#region CTOR

		// for brand new columns
		public Column(Layer layer, string name, ColumnType type, int length, int key)
		{
			// Sets defaults by type. String keeps the given length, is not nullable and starts
			// with no nulls. Every other type is nullable and starts with all logical objects
			// counted as null, so a new numeric column reads as empty until values are written.
			_layer = layer;

			// No data block is allocated yet.
			_dataOffset = -1;

			_key = key;
			_type = type;
			_name = name;
			switch (type)
			{
				case ColumnType.String:
					_length = length;
					_decimals = 0;
					_alignment = System.Drawing.ContentAlignment.MiddleLeft;
					_nullable = false;
					_nullObjectCount = 0;
					break;

				case ColumnType.NumberInt:
				case ColumnType.NumberBoolean:
					_length = 0;
					_decimals = 0;
					_alignment = System.Drawing.ContentAlignment.MiddleRight;
					_nullable = true;
					_nullObjectCount = _layer.LogicalObjectCount_Impl;
					break;

				case ColumnType.Pixelvalue:
					_length = length;
					_decimals = 0;
					_alignment = System.Drawing.ContentAlignment.MiddleLeft;
					_nullable = true;
					_nullObjectCount = _layer.LogicalObjectCount_Impl;
					break;

				default:
					_length = 0;
					_decimals = 2;
					_alignment = System.Drawing.ContentAlignment.MiddleRight;
					_nullable = true;
					_nullObjectCount = _layer.LogicalObjectCount_Impl;
					break;
			}

			_statsFixed = true;

			_visible = true;
			_useSeparator = true;
			_locked = false;
			_multiline = false;
			_aggregationMode = ColumnAggregationMode.eDisabled;
			_displayWidth = 3000;
			_font = SymeLor.GeoMarketing.Shared.FontDescription.CreateDefault();
			// Size, minimum size and maximum size are all pinned to 9 points converted to layout
			// units.
			_font.Size = _font.MaxSize = _font.MinSize = (float)SymeLor.GeoMarketing.Shared.UnitConverter.PointToLayoutUnits(9.0);
			_font.Background = Color.White;
			_displayMode = ColumnDisplayMode.eRegular;
			_positiveBarColor = Color.Lime;
			_negativeBarColor = Color.Red;
			_prefix = _suffix = "";
			this._columnSum = (decimal)0;
			// With no non-null values, minimum and maximum get the empty sentinels; otherwise both
			// start at zero.
			if (NonNullObjectCount_Impl == 0)
			{
				_maximum = decimal.MinValue;
				_minimum = decimal.MaxValue;
			}
			else
			{
				_minimum = (decimal)0;
				_maximum = (decimal)0;
			}
			// -1 marks the column as not yet written back.
			this._writeBackInternalOffset = -1;
			this._disposed = false;

			this._changePath = new object[] { _layer, this };
			this._formulaString = "";

			this._referencedColumns = new Dictionary<int, bool>();

			this._indexed = false;

			this._metadata = new MetadataDictionary(this);
		}


		/// <summary>
		/// Creates the aggregate counterpart of a member-layer column. The chained constructor
		/// first applies type defaults. The body then copies the display settings of the column
		/// below, keeps its nullability, counts every object of this layer as null and subscribes
		/// to the events that call for recomputing the aggregate.
		/// </summary>
		public Column(Layer layer, Column columnBelow)
			: this(layer, columnBelow.Name, columnBelow.Type, columnBelow.Length, columnBelow.ColumnID)
		{
			// Columns below that have no numeric aggregation of their own, computed by expression
			// or linked in, fall back to Sum when aggregated upward.
			if (columnBelow.AggregationMode == ColumnAggregationMode.eDisabled ||
				columnBelow.AggregationMode == ColumnAggregationMode.eExpression ||
				columnBelow.IsLinkedIn)
			{
				_aggregationMode = ColumnAggregationMode.eEqualDistribution;
			}
			else
			{
				// Any other aggregation mode of the column below carries over unchanged.
				_aggregationMode = columnBelow.AggregationMode;
			}

			// An empty layer or a nullable source column starts with the empty min/max sentinels.
			if (_layer.LogicalObjectCount_Impl == 0 || columnBelow.Nullable)
			{
				_maximum = decimal.MinValue;
				_minimum = decimal.MaxValue;
			}
			else
			{
				_minimum = (decimal)0;
				_maximum = (decimal)0;
			}

			this._columnSum = (decimal)0;

			_dataOffset = -1;
			_thisColumnBelow = columnBelow;
			_writeBackInternalOffset = -1;
			_indexed = false;

			_nullable = columnBelow.Nullable;
			// Overrides the chained constructor's count, using ObjectCount rather than
			// LogicalObjectCount_Impl.
			_nullObjectCount = _layer.ObjectCount;
			_statsFixed = true;

			_alignment = columnBelow._alignment;
			_decimals = columnBelow._decimals;
			_displayMode = columnBelow._displayMode;
			_displayWidth = columnBelow._displayWidth;
			_font = columnBelow._font;
			_locked = columnBelow._locked;
			_multiline = columnBelow._multiline;
			_negativeBarColor = columnBelow._negativeBarColor;
			_positiveBarColor = columnBelow._positiveBarColor;
			_prefix = columnBelow._prefix;
			_suffix = columnBelow._suffix;
			_useSeparator = columnBelow._useSeparator;
			_visible = columnBelow._visible;

			// Must follow the assignment of _thisColumnBelow, because the registrations use it as
			// an event source.
			this.RegisterColumnBelowEvents();
		}

		/// <summary>
		/// Subscribes AggregationUpdateHandler to six sources: data changes, pending updates and
		/// type changes of the column below; member-object changes of this layer; pending updates
		/// of the layer's member column; and object changes of the member layer.
		/// DeregisterColumnBelowEvents mirrors this list, so the two must change together.
		/// </summary>
		private void RegisterColumnBelowEvents()
		{
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.DataChanged);
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.DataUpdatePending);
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _layer, EventHub.EventType.MemberObjectsChanged);
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _layer.MemberColumn as Column, EventHub.EventType.DataUpdatePending);
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.TypeChanged);
			EventHub.Register(new EventHub.Listener(this.AggregationUpdateHandler), _layer.MemberLayer as Layer, EventHub.EventType.ObjectsChanged);
		}

		/// <summary>
		/// Removes the six subscriptions that RegisterColumnBelowEvents made. It resolves the
		/// member column and member layer from the layer at call time, so it matches the
		/// registrations only while those are still the same objects.
		/// </summary>
		private void DeregisterColumnBelowEvents()
		{
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.DataChanged);
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.DataUpdatePending);
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _layer, EventHub.EventType.MemberObjectsChanged);
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _layer.MemberColumn as Column, EventHub.EventType.DataUpdatePending);
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _thisColumnBelow, EventHub.EventType.TypeChanged);
			EventHub.Deregister(new EventHub.Listener(this.AggregationUpdateHandler), _layer.MemberLayer as Layer, EventHub.EventType.ObjectsChanged);
		}

		/// <summary>
		/// Reads a fixed RGX_ColumnDescription record, then the prefix and suffix bytes whose
		/// lengths the record gives, then an Int32 formula length and the formula bytes, all
		/// decoded as UTF-8. The reader ends just past the formula text, and writeBackOffset is
		/// stored as the definition's position.
		/// </summary>
		public Column(Layer layer, BinaryReader br, long writeBackOffset)
		{
			_layer = layer;

			_writeBackInternalOffset = writeBackOffset;

			unsafe
			{
				RGX_ColumnDescription rawData = RGX_ColumnDescription.ReadFrom(br);

				_dataOffset = rawData.DataOffset;

				_key = rawData.Key;
				_type = (ColumnType)rawData.Type;
				// The name is read from the record's inline character buffer up to its first null
				// character.
				_name = new string(&rawData._NameStart);
				_decimals = rawData.Decimals;
				_length = rawData.Length;
				_locked = ((rawData.Flags & FLAG_LOCKED) != 0);
				_visible = ((rawData.Flags & FLAG_VISIBLE) != 0);
				_useSeparator = ((rawData.Flags & FLAG_USESEPARATOR) != 0);
				_multiline = ((rawData.Flags & FLAG_MULTILINE) != 0);

				_aggregationMode = (ColumnAggregationMode)rawData.AggregationMode;

				_displayWidth = rawData.DisplayWidth;
				_alignment = (System.Drawing.ContentAlignment)rawData.Alignment;
				_font = rawData.Font.ToFontDescription();
				_displayMode = (ColumnDisplayMode)rawData.DisplayMode;
				// Bar colors are stored as packed ARGB integers.
				_positiveBarColor = Color.FromArgb(rawData.PositiveBarColor);
				_negativeBarColor = Color.FromArgb(rawData.NegativeBarColor);

				_columnSum = rawData.ColumnSum;
				_minimum = rawData.ColumnMinimum;
				_maximum = rawData.ColumnMaximum;

				_prefix = System.Text.Encoding.UTF8.GetString(br.ReadBytes((int)rawData.PrefixLength));
				_suffix = System.Text.Encoding.UTF8.GetString(br.ReadBytes((int)rawData.SuffixLength));

				// The formula length comes from the stream rather than from the record, so the
				// formula must be read after the prefix and suffix.
				int formulalen = br.ReadInt32();
				_formulaString = System.Text.Encoding.UTF8.GetString(br.ReadBytes(formulalen));
			}
			this._disposed = false;

			this._changePath = new object[] { _layer, this };

			// Only numeric columns aggregate from a member layer, so String and DateTime columns
			// never subscribe.
			if (layer.MemberLayer != null && _type != ColumnType.String && _type != ColumnType.Pixelvalue)
			{
				_thisColumnBelow = layer.MemberLayer.GetColumnByID(_key) as Column;
				this.RegisterColumnBelowEvents();
			}

			this._referencedColumns = new Dictionary<int, bool>();

			// Nullability is not stored in the record. It is derived from the type, and only
			// String columns are non-nullable.
			if (_type == ColumnType.String)
			{
				_nullable = false;
			}
			else
			{
				_nullable = true;
			}

			if (_type == ColumnType.NumberInt && _minimum == int.MinValue)
			{
				_nullObjectCount = 0;
			}
			else
			{
				_nullObjectCount = 0;
			}

			_statsFixed = true;

			_indexed = false;

			_metadata = new MetadataDictionary(this);
		}

		/// <summary>
		/// Offset of the lookup index block, or -1 when the column has no index.
		/// </summary>
		long _lookupIndexOffset = -1;
		/// <summary>
		/// Used as a set of the columns whose changes affect this linked column: the link source,
		/// the columns named by the link filter and the columns the relation collects.
		/// RefreshLinkSources fills it.
		/// </summary>
		Dictionary<Column, bool> _linkSources = new Dictionary<Column, bool>();
		/// <summary>
		/// Id of the linked column in the source layer, or -1 when the column is unlinked.
		/// </summary>
		int _linkSourceColumnId = -1;

		/// <summary>
		/// imports a column from an XML element using enclosing layer and project
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="element"></param>
		internal Column(Layer layer, XmlElement element)
		{
			_layer = layer;

			// Missing attributes fall back to defaults: id 0, type String, width 3000, visible and
			// separator on, alignment MiddleLeft, aggregation disabled, and nullable and
			// statsFixed off.
			_key = XmlTools.ParseIntAttribute(element, "id", 0);

			_type = XmlTools.ParseEnumAttribute<ColumnType>(element, "type", ColumnType.String);

			_name = XmlTools.GetStringAttribute(element, "name", "");

			_length = XmlTools.ParseIntAttribute(element, "length", 0);

			// flags
			_multiline = XmlTools.ParseBooleanAttribute(element, "multiline", false);

			_decimals = XmlTools.ParseIntAttribute(element, "decimals", 0);
			_useSeparator = XmlTools.ParseBooleanAttribute(element, "separator", true);
			_columnSum = XmlTools.ParseDecimalAttribute(element, "sum", 0);
			_minimum = XmlTools.ParseDecimalAttribute(element, "minimum", 0);
			_maximum = XmlTools.ParseDecimalAttribute(element, "maximum", 0);

			_locked = XmlTools.ParseBooleanAttribute(element, "locked", false);
			_visible = XmlTools.ParseBooleanAttribute(element, "visible", true);

			_aggregationMode = XmlTools.ParseEnumAttribute<ColumnAggregationMode>(element, "aggregation", ColumnAggregationMode.eDisabled);
			_formulaString = XmlTools.GetStringAttribute(element, "formula", "");

			_displayWidth = XmlTools.ParseIntAttribute(element, "width", 3000);

			_alignment = XmlTools.ParseEnumAttribute<System.Drawing.ContentAlignment>(element, "alignment", System.Drawing.ContentAlignment.MiddleLeft);
			_displayMode = XmlTools.ParseEnumAttribute<ColumnDisplayMode>(element, "displayMode", ColumnDisplayMode.eRegular);

			_positiveBarColor = XmlTools.ConvertColor(element.GetAttribute("barColorPos"));
			_negativeBarColor = XmlTools.ConvertColor(element.GetAttribute("barColorNeg"));

			_prefix = XmlTools.GetStringAttribute(element, "prefix", "");
			_suffix = XmlTools.GetStringAttribute(element, "suffix", "");

			// The font child element, or null when there is none, is handed to ParseFontElement.
			_font = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("font"));

			_dataOffset = XmlTools.GetDataBlockOffset(element, "values");

			_nullable = XmlTools.ParseBooleanAttribute(element, "nullable", false);
			_nullObjectCount = XmlTools.ParseIntAttribute(element, "nullObjectCount", 0);
			_statsFixed = XmlTools.ParseBooleanAttribute(element, "statsFixed", false);

			_indexed = XmlTools.ParseBooleanAttribute(element, "indexed", false);

			// A link relation key makes this a linked column. The relation is looked up in the
			// project, and the source layer is whichever end of it is not this layer.
			_linkRelationKey = XmlTools.GetStringAttribute(element, "linkRelation", null);

			if (_linkRelationKey != null)
			{
				_linkRelation = _layer.Project.GetRelation(_linkRelationKey) as Relation;
				_linkSourceColumnId = XmlTools.ParseIntAttribute(element, "linkColumn", -1);
				_linkFilterFormulaString = XmlTools.GetStringAttribute(element, "linkFilterFormula", null);

				if (_linkRelation != null)
				{
					if (_linkRelation.FromLayer == _layer)
					{
						_linkSourceLayer = _linkRelation.ToLayer as Layer;
					}
					else if (_linkRelation.ToLayer == _layer)
					{
						_linkSourceLayer = _linkRelation.FromLayer as Layer;
					}
					else
					{
						// This layer is on neither end of the relation, so the link is dropped and
						// aggregation is disabled.
						_linkSourceLayer = null;
						_linkRelation = null;
						_aggregationMode = ColumnAggregationMode.eDisabled;
					}

					if (_linkRelation != null)
					{
						// Registered without an event type, so the handler listens to the relation
						// as a whole.
						EventHub.Register(new EventHub.Listener(this.LocalLinkUpdateHandler), _linkRelation);
					}

					if (_linkSourceLayer == null)
					{
						_linkFilterFormula = null;
					}
					else
					{
						// Filter text that fails to parse leaves the column linked but unfiltered,
						// because the ParseException is caught and discarded.
						if (_linkFilterFormulaString != null && !_linkFilterFormulaString.Equals(""))
						{
							try
							{
								_linkFilterFormula = _linkSourceLayer.ParsePredicate(_linkFilterFormulaString);
								EventHub.Register(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkFilterFormula);
							}
							catch (ParseException)
							{
								_linkFilterFormula = null;
							}
						}
					}
				}
			}

			// The index offset is read only for a column marked indexed, and the index object is
			// built only for a non-negative offset.
			if (_indexed)
			{
				_lookupIndexOffset = XmlTools.GetDataBlockOffset(element, "lookupIndex");
			}
			else
			{
				_lookupIndexOffset = -1;
			}

			if (_lookupIndexOffset >= 0)
			{
				_lookupIndex = new ColumnLookupIndex(this, _lookupIndexOffset);
			}

			// Set to 1 rather than -1, so the imported column does not count as unwritten.
			_writeBackInternalOffset = 1;
			this._disposed = false;

			this._changePath = new object[] { _layer, this };

			// Applies the same member-layer subscription rule as the binary constructor.
			if (layer.MemberLayer != null && _type != ColumnType.String && _type != ColumnType.Pixelvalue)
			{
				_thisColumnBelow = layer.MemberLayer.GetColumnByID(_key) as Column;
				this.RegisterColumnBelowEvents();
			}

			this._referencedColumns = new Dictionary<int, bool>();
			this._metadata = new MetadataDictionary(this);
		}

		// create a copy of the given prototype, set name and key to new values
		internal Column(Column prototype, string name, int columnId, bool copyData)
		{
			// Copies every setting of the prototype under a new name and id, then gives the copy
			// its own listeners, metadata and data block.
			_layer = prototype._layer;

			_key = columnId;
			_type = prototype._type;
			_name = name;
			_length = prototype._length;
			_multiline = prototype._multiline;
			_decimals = prototype._decimals;
			_useSeparator = prototype._useSeparator;
			_columnSum = prototype._columnSum;
			_minimum = prototype._minimum;
			_maximum = prototype._maximum;
			_locked = prototype._locked;
			_visible = prototype._visible;
			// Division mode becomes DivisionWithFactor in the copy; every other mode is copied
			// unchanged.
			if (prototype._aggregationMode == ColumnAggregationMode.eDivision)
			{
				_aggregationMode = ColumnAggregationMode.eDivisionWithFactor;
			}
			else
			{
				_aggregationMode = prototype._aggregationMode;
			}
			_formulaString = prototype._formulaString;
			_displayWidth = prototype._displayWidth;
			_alignment = prototype._alignment;
			_displayMode = prototype._displayMode;
			_positiveBarColor = prototype._positiveBarColor;
			_negativeBarColor = prototype._negativeBarColor;
			_prefix = prototype._prefix;
			_suffix = prototype._suffix;
			_font = prototype._font;

			_nullable = prototype._nullable;
			_nullObjectCount = prototype._nullObjectCount;
			_statsFixed = prototype._statsFixed;

			_indexed = prototype._indexed;

			// Link settings are shared with the prototype. The copy registers its own relation
			// listener and parses the filter again, so it gets a filter formula object of its own.
			_linkRelationKey = prototype._linkRelationKey;
			_linkRelation = prototype._linkRelation;
			_linkSourceColumnId = prototype._linkSourceColumnId;
			_linkFilterFormulaString = prototype._linkFilterFormulaString;
			_linkSourceLayer = prototype._linkSourceLayer;

			if (_linkRelation != null)
			{
				EventHub.Register(new EventHub.Listener(this.LocalLinkUpdateHandler), _linkRelation);
			}

			if (_linkSourceLayer == null)
			{
				_linkFilterFormula = null;
			}
			else
			{
				if (_linkFilterFormulaString != null && !_linkFilterFormulaString.Equals(""))
				{
					try
					{
						_linkFilterFormula = _linkSourceLayer.ParsePredicate(_linkFilterFormulaString);
						EventHub.Register(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkFilterFormula);
					}
					catch (ParseException)
					{
						_linkFilterFormula = null;
					}
				}
			}

			this._writeBackInternalOffset = -1;
			this._disposed = false;

			this._changePath = new object[] { _layer, this };

			if (this._layer.MemberLayer != null && this._type != ColumnType.String && _type != ColumnType.Pixelvalue)
			{
				this._thisColumnBelow = this._layer.MemberLayer.GetColumnByID(this._key) as Column;
				this.RegisterColumnBelowEvents();
			}

			this._referencedColumns = new Dictionary<int, bool>();
			this._metadata = new MetadataDictionary(this);
			foreach (KeyValuePair<string, string> item in prototype._metadata)
			{
				_metadata.SetInternal(item.Key, item.Value);
			}

			// A new block of the prototype's size is allocated under this layer's key. With
			// copyData, the body after the block header is copied; otherwise the body is filled
			// and the statistics may be reset.
			Project proj = (Project)this._layer.Project;
			unsafe
			{
				if (prototype._dataOffset >= 0)
				{
					long size = proj.GetBlockSize(prototype._dataOffset);

					_dataOffset = proj.AllocateBlock(Tools.GetIntKey(this._layer.Key), size);

					if (copyData)
					{
						proj.CopyBlockTo(prototype._dataOffset, sizeof(RGX_BlockHeader), proj, this._dataOffset, sizeof(RGX_BlockHeader), size - sizeof(RGX_BlockHeader), false, this._layer.Key, this._layer.Key);
					}
					else
					{
						// A nullable column is filled with 0xff bytes, all logical objects count
						// as null and the statistics return to the empty sentinels. For example,
						// in a layer of 500 logical objects the copy starts with 500 nulls and a
						// sum of 0.
						if (_nullable)
						{
							proj.FillBlock(this._dataOffset, sizeof(RGX_BlockHeader), size - sizeof(RGX_BlockHeader), 0xff, this._layer.Key);
							_nullObjectCount = _layer.LogicalObjectCount_Impl;

							this._columnSum = 0;
							_minimum = decimal.MaxValue;
							_maximum = decimal.MinValue;
						}
						else if (_aggregationMode == ColumnAggregationMode.eDivision ||
							_aggregationMode == ColumnAggregationMode.eDivisionWithFactor)
						{
							// Non-nullable division columns get the same 0xff fill but keep the
							// prototype's sum, minimum, maximum and null count.
							proj.FillBlock(_dataOffset, sizeof(RGX_BlockHeader), size - sizeof(RGX_BlockHeader), 0xff, _layer.Key);
						}
						else
						{
							// Other non-nullable columns are zero-filled, and their sum, minimum
							// and maximum are set to zero.
							proj.FillBlock(_dataOffset, sizeof(RGX_BlockHeader), size - sizeof(RGX_BlockHeader), 0, _layer.Key);

							this._columnSum = 0;
							_minimum = 0;
							_maximum = 0;
						}
					}
				}
				else
				{
					this._dataOffset = -1;
				}

				// The lookup index is duplicated only together with the data; otherwise the copy
				// is unindexed even if the prototype was indexed.
				if (copyData && prototype._lookupIndexOffset >= 0)
				{
					long size = proj.GetBlockSize(prototype._lookupIndexOffset);

					_lookupIndexOffset = proj.AllocateBlock(Tools.GetIntKey(this._layer.Key), size);
					proj.CopyBlockTo(prototype._lookupIndexOffset, sizeof(RGX_BlockHeader), proj, _lookupIndexOffset, sizeof(RGX_BlockHeader), size - sizeof(RGX_BlockHeader), false, this._layer.Key, this._layer.Key);
					_lookupIndex = new ColumnLookupIndex (this, _lookupIndexOffset);
				}
				else
				{
					this._indexed = false;
					_lookupIndexOffset = -1;
				}
			}
		}

		/// <summary>
		/// Rebuilds the link state from _linkRelationKey, _linkSourceColumnId and
		/// _linkFilterFormulaString. It tears down the old listeners, resolves the relation, source
		/// layer and source column, registers new listeners and collects every column that affects
		/// the link into _linkSources.
		/// </summary>
		internal void RefreshLinkSources()
		{
			// Drops the previous filter formula and its listener before parsing the filter again.
			if (_linkFilterFormula != null)
			{
				_linkFilterFormula.Dispose();
				EventHub.Deregister(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkFilterFormula);
			}

			// Old source subscriptions are removed only when a source column was resolved earlier.
			if (_linkSource != null)
			{
				EventHub.Deregister(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkSource, EventHub.EventType.DataChanged);
				EventHub.Deregister(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkSource, EventHub.EventType.DataUpdatePending);
				EventHub.Deregister(new EventHub.Listener(this.SourceRevertHandler), _linkSourceLayer, EventHub.EventType.Reverted);
				EventHub.DeregisterAllForListener(new EventHub.Listener(this.LocalLinkUpdateHandler));
			}

			_linkSources.Clear();
			_linkSource = null;

			// The relation is looked up again only when it is not resolved yet. A key that names
			// no relation disables aggregation.
			if (_linkRelation == null && _linkRelationKey != null && !_linkRelationKey.Equals(""))
			{
				_linkRelation = _layer.Project.GetRelation(_linkRelationKey) as Relation;
				if (_linkRelation == null)
				{
					_aggregationMode = ColumnAggregationMode.eDisabled;
				}
			}

			// Without a relation, every link field is cleared, so the column ends up unlinked.
			if (_linkRelation == null)
			{
				_linkRelationKey = null;
				_linkSourceColumnId = -1;
				_linkSourceLayer = null;
				_linkFilterFormula = null;
				return;
			}

			// The source layer is derived again when it is missing or disposed.
			if (_linkSourceLayer == null || _linkSourceLayer.Disposed)
			{
				if (_linkRelation.FromLayer == _layer)
				{
					_linkSourceLayer = _linkRelation.ToLayer as Layer;
				}
				else if (_linkRelation.ToLayer == _layer)
				{
					_linkSourceLayer = _linkRelation.FromLayer as Layer;
				}
				else
				{
					_linkSourceLayer = null;
				}

				// A source layer with a different base layer has its undo stack cleared and is
				// connected to this layer within the current transaction.
				if (_linkSourceLayer != null && _linkSourceLayer.BaseLayer != _layer.BaseLayer)
				{
					_linkSourceLayer.ClearUndoStack();
					_layer.ConnectByLink(_linkSourceLayer, Backend.CurrentTransaction);
				}
			}

			if (_linkSourceLayer != null)
			{
				if (_linkSourceColumnId >= 0)
				{
					_linkSource = _linkSourceLayer.GetColumnByID(_linkSourceColumnId) as Column;
					if (_linkSource == null)
					{
						// Falls back to the source layer's deleted columns when the id is not
						// found among its current columns.
						_linkSource = _linkSourceLayer.GetDeletedColumn(_linkSourceColumnId);
					}

					if (_linkSource != null)
					{
						_linkSources[_linkSource] = true;

						EventHub.Register(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkSource, EventHub.EventType.DataChanged);
						EventHub.Register(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkSource, EventHub.EventType.DataUpdatePending);
						EventHub.Register(new EventHub.Listener(this.SourceRevertHandler), _linkSourceLayer, EventHub.EventType.Reverted);

						// Subscribes to relation changes only for the side that this layer
						// occupies.
						if (_linkRelation.FromLayer == _layer)
						{
							EventHub.Register(new EventHub.Listener(this.LocalLinkUpdateHandler), _linkRelation, EventHub.EventType.RelationChanged_FromSide);
						}
						else if (_linkRelation.ToLayer == _layer)
						{
							EventHub.Register(new EventHub.Listener(this.LocalLinkUpdateHandler), _linkRelation, EventHub.EventType.RelationChanged_ToSide);
						}
					}
				}

				if (_linkFilterFormulaString != null && !_linkFilterFormulaString.Equals(""))
				{
					try
					{
						_linkFilterFormula = _linkSourceLayer.ParsePredicate(_linkFilterFormulaString);
						if (_linkFilterFormula != null)
						{
							EventHub.Register(new EventHub.Listener(this.RemoteLinkUpdateHandler), _linkFilterFormula);
						}

						// Columns referenced by the filter join the link sources only if the
						// source layer currently has a column with that id.
						Dictionary<int, bool> cols = new Dictionary<int, bool>();
						_linkFilterFormula.GetReferencedColumns(cols);

						foreach (int key in cols.Keys)
						{
							Column col = _linkSourceLayer.GetColumnByID(key) as Column;
							if (col != null)
							{
								_linkSources[col] = true;
							}
						}
					}
					catch (ParseException)
					{
						_linkFilterFormula = null;
					}
				}
				else
				{
					_linkFilterFormula = null;
				}
			}

			// Reached only with a resolved relation, because of the earlier return; the relation
			// adds its own columns to the set.
			_linkRelation.CollectColumns(_linkSources);
		}

		/// <summary>
		/// Finishes an XML import from another source stream. Link state from the source is
		/// discarded, and aggregation is disabled if the column had a link. Existing data and index
		/// blocks are imported into this project, and division columns are queued for owner hookup.
		/// </summary>
		internal unsafe void FinishImport(XmlElement colElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue, Stream source, Stack<Column> ownerCols)
		{
			if (source != null)
			{
				// clear up any relation that used to exist in the source
				if (_linkRelationKey != null)
				{
					_aggregationMode = ColumnAggregationMode.eDisabled;
				}
				_linkFilterFormula = null;
				_linkFilterFormulaString = null;
				_linkRelation = null;
				_linkRelationKey = null;
				_linkSource = null;
				_linkSourceColumnId = -1;
				_linkSourceLayer = null;
				_linkSources.Clear();

				// Only a block the column already has is imported, and the new project offset
				// replaces the source offset.
				if (_dataOffset >= 0)
				{
					_dataOffset = ((Project)_layer.Project).ImportXmlDataBlock(colElement, "values", pathQueue, source, _layer.Key);
				}

				if (_lookupIndexOffset >= 0)
				{
					// The index is imported using the cache block size and a header of block
					// header plus tree header.
					_lookupIndexOffset = ((Project)_layer.Project).ImportXmlDataBlock(colElement, "lookupIndex", pathQueue, source, Backend.CacheManager.BlockSize, sizeof(RGX_BlockHeader) + sizeof(ProjectBTree.TreeHeader), _layer.Key);
				}

				if (_aggregationMode == ColumnAggregationMode.eDivision ||
					_aggregationMode == ColumnAggregationMode.eDivisionWithFactor)
				{
					// The column is queued unless hasOwnerLayer is explicitly false.
					if (XmlTools.ParseBooleanAttribute(colElement, "hasOwnerLayer", true))
					{
						ownerCols.Push(this);
					}
				}
			}
		}

		/// <summary>
		/// Binary counterpart of the XML import. It replaces the data offset with a block imported
		/// from the stream under the layer's int key, and does nothing when the source is null or
		/// the column has no block.
		/// </summary>
		internal void FinishImport(Stream source)
		{
			if (source != null)
			{
				if (_dataOffset >= 0)
				{
					_dataOffset = ((Project)_layer.Project).ImportBlock(source, Tools.GetIntKey(_layer.Key), false);
				}
			}
		}

		/// <summary>
		/// Binds a division column to the layer that aggregates from it; for other modes the owner
		/// fields are just cleared.
		/// </summary>
		internal void ReconnectToOwnerLayer()
		{
			_ownerLayer = null;
			_revertedOwnerLayer = null;

			if (_aggregationMode != ColumnAggregationMode.eDivision &&
				_aggregationMode != ColumnAggregationMode.eDivisionWithFactor)
			{
				return;
			}

			// The first matching layer wins: its member layer must be this column's layer and its
			// member column id must equal this key. That layer becomes both the owner and the
			// reverted owner.
			foreach (Layer layer in _layer.Project.Layers)
			{
				if (layer.MemberLayer == _layer && layer.MemberColumn.ColumnID == _key)
				{
					layer.SetMemberColumn(this, null);
					_ownerLayer = layer;
					_revertedOwnerLayer = layer;
					break;
				}
			}
		}

		/// <summary>
		/// Final activation step. Expression mode builds the formula and subscribes only if one
		/// results; any other mode refreshes the link sources. Both paths then update the columns
		/// below and above, so relations and columns must already be resolvable.
		/// </summary>
		internal void ActivateFormula()
		{
			if (_aggregationMode == ColumnAggregationMode.eExpression)
			{
				CreateFormula(false);
				// only register when we actually get a formula
				if (_formula != null)
				{
					EventHub.Register(new EventHub.Listener(this.FormulaUpdateHandler), _formula);
				}
			}
			else
			{
				RefreshLinkSources();
			}

			UpdateColumnsBelowAndAbove_Impl();
		}
		#endregion CTOR
		private Layer _ownerLayer;
		private Layer _revertedOwnerLayer;
		/// <summary>
		/// Whether the column can hold nulls; the new-column and binary constructors make only
		/// String columns non-nullable.
		/// </summary>
		private bool _nullable;
		private bool _indexed;
		private ColumnLookupIndex _lookupIndex;
		/// <summary>
		/// Number of objects whose value in this column is null.
		/// </summary>
		private int _nullObjectCount;
		private bool _statsFixed;
		/// <summary>
		/// Resolved source column of the link, possibly a deleted column of the source layer.
		/// </summary>
		private Column _linkSource;
		private Layer _linkSourceLayer;
		private string _linkRelationKey;
		private Relation _linkRelation;
		private string _linkFilterFormulaString;
		/// <summary>
		/// Parsed form of _linkFilterFormulaString, evaluated on the source layer; null when absent
		/// or unparsable.
		/// </summary>
		private FormulaBrick _linkFilterFormula;
		internal bool _isDirty;
	}
}
