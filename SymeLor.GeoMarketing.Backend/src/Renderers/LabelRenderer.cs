using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;



namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// A layer renderer for text labels
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        #region Constant definitions

        // Rectangle flags
        /// <summary>
        /// The last visibility value is used as default for the new label
        /// </summary>
        const byte FLAG_LASTVISIBLE = 0x0001;

        /// <summary>
        /// The global overlap is enabled
        /// </summary>
        const byte FLAG_GLOBALOVERLAP = 0x0002;

        /// <summary>
        /// The distance control is enabled
        /// </summary>
        const byte FLAG_DISTANCECONTROL = 0x0004;

        /// <summary>
        /// The lastVisibility value is forced to be used for ambiguous cases
        /// </summary>
        const byte FLAG_LASTFORCED = 0x0008;

        /// <summary>
        /// The rectangle describing the maximum label offset is present
        /// </summary>
        const byte FLAG_MAXOFFSETPRESENT = 0x0010;

        const double EPSILON = 0.00001;    // minimum angle allowed between polygon segments
        private const float RIVER_TO_NAME_GAP = 0.8f;       // space inserted between labels

        private const string LABEL_WHITESPACE = " ";

        const float SHIFT_LENGTH = 5f;   // length of a curved label bow (when shifted)
        private const float INNER_MARGIN_SMOOTH_FACTOR = 0.2f;  // outer margins smaller than this factor of inner margin imply a line is too strongly curved
        private const float OUTER_MARGIN_SMOOTH_FACTOR = 0.1f;  // outer margins smaller than this factor of element length imply a line is too strongly curved
        private const float PADDING_FACTOR = 1.1f;              // minimum allowed label padding factor (if lower, a line's curvature is too high)
        private const float SIGMA = 1f;                  // line smoothing parameter
        private const float MAX_CURVATURE = 1.2f;             // maximum allowed line curvature
        private const float MAX_ANGLE = 45;                   // maximum allowed label to line angle
        private const int BLOCKCODE_DATA = 0;

        #endregion

        #region Variable declarations

        private ProjectMember _owner;
        /// <summary>
        /// Gets the renderer's MapLayer. May return null if the renderer is connected to a Layer!
        /// </summary>
        public IMapLayer MapLayer { get { return _mapLayer; } }
        private MapLayer _mapLayer;
        private Layer _layer;
        private bool _disposed;

        private List<int> _columns;
        private List<FontDescription[]> _fonts;
        private List<PenDescription> _pens;

        private int _projectID;
        private bool _referenceFixingActive = true;

        private long _writeBackInternalOffset;        //only valid, if the renderer is connected to a Layer (name: "Backward compatibility")
        private long _dataOffset;

        private int _lastFontUsed;
        private int _lastPenUsed;
        private LabelVisibility _lastVisibility;

        private bool _overlapControl;
        private int _minimumLabelDistance;

        private bool _noAutoOverlap;
        private RECTANGLE _maximumLabelOffset;
        #endregion

        #region Renderers stuff...

        #region Constructors, destructor and initializations

        /// <summary>
        /// Constructor used by a Layer. This version does not connect to the layout
        /// </summary>
        /// <param name="owner">The Layer object owning this renderer (the binary data is written into the owner Layer)</param>
        /// <param name="br">An open BinaryReader connected to the project database (may be null, if no constructor is called!)</param>
        /// <param name="offset">the raw database offset of the block (used only for backward compatibility)</param>
        public LabelRenderer(Layer owner, BinaryReader br, long offset)
        {
            _owner = owner;         // type could actually be verified to be a Layer!   (omit cast...)
            _mapLayer = null;
            _layer = owner;

            _fonts = new List<FontDescription[]>();
            _pens = new List<PenDescription>();
            _columns = new List<int>();

            _writeBackInternalOffset = offset;
            _projectID = ((Project)_owner.Project).ID;

            _overlapControl = false;
            _minimumLabelDistance = 0;

            _disposed = false;

            LoadData(br);
        }

        /// <summary>
        /// Constructor used by  a MapLayer. This version connects the renderer to the layout as well.
        /// </summary>
        /// <param name="owner">The MapLayer object owning and using this renderer (the binary data is written into the Layer object itself)</param>
        /// <param name="br">An open BinaryReader connected to the project database (may be null, if no constructor is called!)</param>
        /// <param name="offset">the raw database offset of the block (used only for backward compatibility)</param>     
        public LabelRenderer(MapLayer owner, BinaryReader br, long offset)
        {
            _owner = (ProjectMember)owner.Map.Layout;     // type could actually be verified to be a MapLayer!
            _mapLayer = owner;
            _layer = (Layer)owner.Layer;

            _fonts = new List<FontDescription[]>();
            _pens = new List<PenDescription>();
            _columns = new List<int>();

            _writeBackInternalOffset = offset;
            _projectID = ((Project)_owner.Project).ID;

            _overlapControl = false;
            _minimumLabelDistance = 0;

            _disposed = false;

            LoadData(br);
        }

        public LabelRenderer(Layer owner, XmlElement element)
        {
            _owner = owner;         // type could actually be verified to be a Layer!   (omit cast...)
            _mapLayer = null;
            _layer = owner;

            _fonts = new List<FontDescription[]>();
            _pens = new List<PenDescription>();
            _columns = new List<int>();

            _writeBackInternalOffset = 1L;      //Part of the XML file, hence not in the database
            _projectID = ((Project)_owner.Project).ID;

            _disposed = false;

            LoadData(element);
        }

        public LabelRenderer(MapLayer owner, XmlElement element)
        {
            _owner = (Layout)owner.Map.Layout;     // type could actually be verified to be a MapLayer!
            _mapLayer = owner;
            _layer = (Layer)owner.Layer;

            _fonts = new List<FontDescription[]>();
            _pens = new List<PenDescription>();
            _columns = new List<int>();

            _writeBackInternalOffset = 1L;      //Part of the XML file, hence not in the database
            _projectID = ((Project)_owner.Project).ID;

            _disposed = false;

            LoadData(element);
        }

        #endregion
        #region EventHub support

        public object[] ChangePath
        {
            get
            {
                if (_mapLayer != null)
                    return _mapLayer.ChangePath;
                return _layer.ChangePath;
            }
        }

        public bool SaveForReplay(EventHub.EventType type)
        {
            return true;
        }

        #endregion #region EventHub support
        /// <summary>
        /// Gets the attributes of a renderer from a node in an XML file.
        /// </summary>
        /// <param name="element">the XmlElement describing the renderer style</param>
        private void LoadData(XmlElement element)
        {
            _dataOffset = XmlTools.GetDataBlockOffset(element, "formats");

            _lastFontUsed = XmlTools.ParseIntAttribute(element, "lastFont", 0);
            _lastPenUsed = XmlTools.ParseIntAttribute(element, "lastPen", 0);

            _lastVisibility = (LabelVisibility)XmlTools.ParseEnumAttribute<LabelVisibility>(element, "lastVisibility", LabelVisibility.Invisible);
            _overlapControl = XmlTools.ParseBooleanAttribute(element, "globalOverlap", false);
            _minimumLabelDistance = XmlTools.ParseIntAttribute(element, "minDistance", 0);

            _noAutoOverlap = XmlTools.ParseBooleanAttribute(element, "noAutoOverlap", false);

            // Load the maximum label's offset rectangle (if present)
            XmlElement offsetNode = (XmlElement)element.SelectSingleNode("maxOffset");
            if (offsetNode != null)
            {
                this._maximumLabelOffset = XmlTools.ParseRectangleElement(offsetNode);

                if (_maximumLabelOffset.Left < -360000000 ||
                    _maximumLabelOffset.Right > 360000000 ||
                    _maximumLabelOffset.Top > 180000000 ||
                    _maximumLabelOffset.Bottom < -180000000 ||
                    _maximumLabelOffset.Top < _maximumLabelOffset.Bottom ||
                    _maximumLabelOffset.Right < _maximumLabelOffset.Left)
                    // In case some old project was saved erroneously, re-compute the region...
                    if (_mapLayer != null && ((Layout)_mapLayer.Map.Layout).BlockReferencesValid)
                        InitMaxLabelOffset();
                    else
                    {
                        this._maximumLabelOffset = new RECTANGLE();
                        this._maximumLabelOffset.Left = 1;
                        this._maximumLabelOffset.Top = -1;
                        this._maximumLabelOffset.Right = -1;
                        this._maximumLabelOffset.Bottom = 1;
                    }
            }
            else
                // No Offset element? try to re-compute everything! Since project version 14.2.599.4530 
                if (_mapLayer != null && ((Layout)_mapLayer.Map.Layout).BlockReferencesValid)
                    InitMaxLabelOffset();
                else
                {
                    this._maximumLabelOffset = new RECTANGLE();
                    this._maximumLabelOffset.Left = 1;
                    this._maximumLabelOffset.Top = -1;
                    this._maximumLabelOffset.Right = -1;
                    this._maximumLabelOffset.Bottom = 1;
                }

            // all font resources
            _fonts.Clear();
            _pens.Clear();
            _columns.Clear();

            // Look up the column, we are using here
            foreach (XmlElement element1 in element.SelectNodes("columnRef"))
            {
                _columns.Add(XmlTools.ParseIntAttribute(element1, "columnId", -1));
            }

            foreach (XmlElement element1 in element.SelectNodes("font"))
            {
                FontDescription[] f = new FontDescription[Math.Max(1, _columns.Count)];
                FontDescription fd = XmlTools.ParseFontElement(element1);
                for (int i = 0; i < f.Length; i++)     // copy the Font for every column..
                    f[i] = fd;
                _fonts.Add(f);
            }


            // preserve compatibility with different arrangement of styles in metadata
            // fill in missing columns with the first element

            List<FontDescription> fonts = new List<FontDescription>();

            foreach (XmlElement element1 in element.SelectNodes("arrayFont"))
                fonts.Add(XmlTools.ParseFontElement(element1));

            int index = 0;
            while (index < fonts.Count)
            {
                FontDescription[] f;

                if (_columns.Count > 0)
                {
                    f = new FontDescription[_columns.Count];
                    for (int i = 0; i < _columns.Count; i++)
                    {
                        if (fonts.Count <= index)
                            f[i] = fonts[0];
                        else
                            f[i] = fonts[index];
                        index++;
                    }
                }
                else
                {
                    f = new FontDescription[1];
                    f[0] = fonts[index];
                    index++;
                }

                _fonts.Add(f);
            }

            foreach (XmlElement element1 in element.SelectNodes("pen"))
                _pens.Add(XmlTools.ParsePenElement(element1));

        }

        /// <summary>
        /// Initializes any references to the project by subscribing user data layers to their column data collectors
        /// </summary>
        public void InitDependencies()
        {
            if (_layer != null)
                RegisterEvents();	// Register This Layer to data columns this is based on.
        }

        /// <summary>
        /// Load data for the renderer from the database.
        /// </summary>
        /// <param name="br">A BinaryReader from which the renderer reads its binary raw data.</param>
        unsafe private void LoadData(BinaryReader br)
        {
            if (br != null)
            {
                RGX_LabelRenderer rgxLab = RGX_LabelRenderer.ReadFrom(br);

                _dataOffset = rgxLab.DataBlockOffset;

                _lastFontUsed = rgxLab.LastFontUsed;
                _lastPenUsed = rgxLab.LastPenUsed;

                _lastVisibility = (LabelVisibility)(((rgxLab.Flags & FLAG_LASTVISIBLE) != 0x00 ? 0x0001 : 0x0000) |
                                                    ((rgxLab.Flags & FLAG_LASTFORCED) != 0x00 ? 0x0002 : 0x0000));

                _overlapControl = (rgxLab.Flags & FLAG_GLOBALOVERLAP) != 0x00;

                if ((rgxLab.Flags & FLAG_DISTANCECONTROL) != 0x00)
                    _minimumLabelDistance = br.ReadInt32();
                else
                    _minimumLabelDistance = 0;

                if ((rgxLab.Flags & FLAG_MAXOFFSETPRESENT) != 0x00)
                {
                    _maximumLabelOffset = new RECTANGLE();
                    _maximumLabelOffset.Left = br.ReadInt32();
                    _maximumLabelOffset.Top = br.ReadInt32();
                    _maximumLabelOffset.Right = br.ReadInt32();
                    _maximumLabelOffset.Bottom = br.ReadInt32();

                    if (_maximumLabelOffset.Left < -360000000 ||
                        _maximumLabelOffset.Right > 360000000 ||
                        _maximumLabelOffset.Top > 180000000 ||
                        _maximumLabelOffset.Bottom < -180000000 ||
                        _maximumLabelOffset.Top < _maximumLabelOffset.Bottom ||
                        _maximumLabelOffset.Right < _maximumLabelOffset.Left)
                        // In case some old project was saved erroneously, re-compute the region...
                        if (_mapLayer != null && ((Layout)_mapLayer.Map.Layout).BlockReferencesValid)
                            InitMaxLabelOffset();
                        else
                        {
                            this._maximumLabelOffset = new RECTANGLE();
                            this._maximumLabelOffset.Left = 1;
                            this._maximumLabelOffset.Top = -1;
                            this._maximumLabelOffset.Right = -1;
                            this._maximumLabelOffset.Bottom = 1;
                        }

                }
                else
                    // No Offset element? try to re-compute everything! Since project version 14.2.599.4530 
                    if (_mapLayer != null && ((Layout)_mapLayer.Map.Layout).BlockReferencesValid)
                        InitMaxLabelOffset();
                    else
                    {
                        this._maximumLabelOffset = new RECTANGLE();
                        this._maximumLabelOffset.Left = 1;
                        this._maximumLabelOffset.Top = -1;
                        this._maximumLabelOffset.Right = -1;
                        this._maximumLabelOffset.Bottom = 1;
                    }

                // all font resources
                _fonts.Clear();
                _pens.Clear();
                _columns.Clear();

                int i;
                for (i = 0; i < rgxLab.ColumnCount; ++i)
                    _columns.Add(br.ReadInt32());

                for (int fi = 0; fi < rgxLab.FontCount; ++fi)
                {
                    FontDescription font = RGX_FontDescription.ReadFrom(br).ToFontDescription();

                    FontDescription[] f = new FontDescription[Math.Max(1, _columns.Count)];
                    for (int k = 0; k < f.Length; ++k)
                        f[k] = font;        // copy the Font data in all columns..

                    _fonts.Add(f);
                }
                for (i = 0; i < rgxLab.PenCount; i++)
                    _pens.Add(RGX_PenDescription.ReadFrom(br).ToPenDescription());
            }

            else
            // create a new set of attributes

            {
                _fonts.Clear();
                FontDescription[] f = new FontDescription[1];
                f[0] = FontDescription.CreateDefault();
                _fonts.Add(f);

                _pens.Clear();
                _pens.Add(PenDescription.CreateDefault());

                _columns.Clear();

                long hint = Math.Max(_layer.ObjectCountHint, 32);
                long blockSize = sizeof(RGX_LabelRendererRecord) * hint
                               + sizeof(RGX_BlockHeader);

                _dataOffset = ((Project)_owner.Project).AllocateBlock(Tools.GetIntKey(_owner.Key), blockSize);
                RGX_LabelRendererRecord blank = new RGX_LabelRendererRecord();
                blank.ObjectKey = -1;
                for (int i = 0; i < hint; ++i)
                    ((Project)_owner.Project).WriteFrom(_dataOffset,
                                                        sizeof(RGX_BlockHeader) + sizeof(RGX_LabelRendererRecord) * i,
                                                        &blank,
                                                        sizeof(RGX_LabelRendererRecord),
                                                        _owner.Key);
                ((Project)_owner.Project).Save(_dataOffset, _owner.Key);

                _lastFontUsed = 0;
                _lastPenUsed = 0;
                _lastVisibility = LabelVisibility.Always;
                _overlapControl = false;
                _minimumLabelDistance = 0;
                _maximumLabelOffset = new RECTANGLE(0, 0, 0, 0);
            }
        }

        private void InitMaxLabelOffset()
        {
            _maximumLabelOffset = new RECTANGLE(0, 0, 0, 0);

            if (this._dataOffset < 0L)
                return;

            TestRealloc(false);

            RGX_LabelRendererRecord rec = new RGX_LabelRendererRecord();
            // Make the internal protocol known that we access data...
            Project project = (Project)_owner.Project;
            _layer.StartAndGetTransaction();

            try
            {
                for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        rec = ReadLRR(i, false);

                        // Ignore any invisible and automatically placed labels
                        if (rec.Visibility == (byte)LabelVisibility.Invisible
                            || rec.LabelPositionType == (int)LabelPositionType.Aligned
                            || rec.LabelPositionType == (int)LabelPositionType.OnLine)
                            continue;
                        this._maximumLabelOffset.Left = Math.Min(this._maximumLabelOffset.Left, rec.LabelAnchorPoint.X);
                        this._maximumLabelOffset.Right = Math.Max(this._maximumLabelOffset.Right, rec.LabelAnchorPoint.X);
                        this._maximumLabelOffset.Bottom = Math.Min(this._maximumLabelOffset.Bottom, rec.LabelAnchorPoint.Y);
                        this._maximumLabelOffset.Top = Math.Max(this._maximumLabelOffset.Top, rec.LabelAnchorPoint.Y);
                    }
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        #endregion 

        #region Property accessors and others
        /// <summary>
        /// Updates the index of the last visible font 
        /// </summary>
        /// <param name="newIndex">an index into the fonts table</param>
        private void UpdateLastFont(int newIndex, Transaction ta)
        {
            if (newIndex == _lastFontUsed)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);

            _lastFontUsed = newIndex;
        }

        /// <summary>
        /// Updates the index of the last visible pen 
        /// </summary>
        /// <param name="newIndex">an index into the pens table</param>
        private void UpdateLastPen(int newIndex, Transaction ta)
        {
            if (newIndex == _lastPenUsed)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);

            _lastPenUsed = newIndex;
        }

        /// <summary>
        /// Updates the last visibility flags of the renderer.
        /// </summary>
        /// <param name="newValue">The new flags style</param>
        private void UpdateLastVisibility(LabelVisibility newValue, Transaction ta)
        {
            if (newValue == _lastVisibility)
                return;

            FixReferences(ta);
            ta.SaveObjectMemento(this);

            _lastVisibility = newValue;
        }
        #endregion
  
		#region Font and pen managenent
        // assertion: metadata of xml-based projects is always 1:1 and not _data onto 1:n
        // assertion after a metadata-set-like Get....() call, the _fonts-list[*] FontDescription arrays have always the same length
        // assertion FontDescription arrays have length ( _columns.Count is 0) ? 1 : _columns.Count

        /// <summary>
        /// Gets the index o the FontDescription style array in the internal list. 
        /// The method compares the FontDescription styles and adds new styles to the list if needed.
        /// </summary>
        /// <param name="font"> The fontdescription of the array )</param>
        /// <returns>The index used </returns>
        private int GetInternalIndex(FontDescription[] font)
        {
            // compare the fontdesription to the styles in the table (and return the styles index)
            int i;
            for (i = 0; i < _fonts.Count; i++)
            {
                bool equals = true;
                for (int k = 0; k < font.Length; k++)
                {
                    if (!font[k].Equals(_fonts[i][k]))
                    {
                        equals = false;
                        break;
                    }
                }

                if (equals)     // both styles are equal
                    return i;
            }

            // if the styles wasn't found, register a new one
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);

            this._fonts.Add(font);
            return this._fonts.Count - 1;
        }

        private FontDescription[] GetFontDescription(int index)
        {
            /* The behavior when given an invalid index:

               If the FontDescription array would be null - it should be mutated into the default array,
               similar to objects created on the fly.

               An index exceeding the FontDescription array returns a default-initialized FontDescription array
               implicitly so that a renderer subclass may process data as expected.*/

            if (index < 0 || index >= _fonts.Count || _fonts.Count == 0 || _fonts[0] == null || _fonts[0].Length == 0)
            {
                // create a new style array
                if (_fonts.Count == 0 || _fonts[0] == null || _fonts[0].Length == 0)
                    SetDefaultFontArray();

                FontDescription[] arr = new FontDescription[_fonts[0].Length];
                for (int i = 0; i < arr.Length; ++i)
                    arr[i] = FontDescription.CreateDefault();
                return arr;
            }
            else
            {
                // create a clone of the font definition
                FontDescription[] arr = new FontDescription[_fonts[index].Length];
                for (int i = 0; i < _fonts[index].Length; ++i)
                    arr[i] = _fonts[index][i];
                return arr;
            }
        }

        private FontDescription? FontQuery(int objectIndex, int[] columnIndices)
        {
            FontDescription fd = FontDescription.CreateDefault();
            bool isSet = false;

            if (objectIndex >= 0)
            {
                int index = GetFontIndex(objectIndex);
                FontDescription[] styles = GetFontDescription(index);
                foreach (int i in columnIndices)
                {
                    if (i < 0 || i >= styles.Length)
                        return null;
                    else if (!isSet)
                    {
                        fd = styles[i];
                        isSet = true;
                    }
                    else if (!styles[i].Equals(fd))
                        return null;
                }
            }
            else if (objectIndex == -3)
            {
                for (int i = 0; i < this._layer.PhysicalObjectCount_Impl; ++i)
                    if (!this._layer.IsDeletedOrGrouped_Impl(i))
                    {
                        int index = GetFontIndex(i);
                        FontDescription[] styles = GetFontDescription(index);
                        foreach (int j in columnIndices)
                        {
                            if (j < 0 || j >= styles.Length)
                                return null;
                            else if (!isSet)
                            {
                                fd = styles[j];
                                isSet = true;
                            }
                            else if (!styles[j].Equals(fd))
                                return null;
                        }
                    }
            }
            else if (objectIndex == -2)
            {
                foreach (int i in ((UserLayerView)_layer.CurrentUserView).SelectedUnsortedIndices)
                    if (!_layer.IsDeletedOrGrouped_Impl(i))
                    {
                        int index = GetFontIndex(i);
                        FontDescription[] styles = GetFontDescription(index);
                        foreach (int j in columnIndices)
                        {
                            if (j < 0 || j >= styles.Length)
                                return null;
                            else if (!isSet)
                            {
                                fd = styles[j];
                                isSet = true;
                            }
                            else if (!styles[j].Equals(fd))
                                return null;
                        }
                    }
            }

            if (isSet)
                return fd;
            else
                return null;
        }

        private void SetDefaultFontArray()
        {
            FontDescription[] arr = new FontDescription[Math.Max(1, _columns.Count)];
            for (int i = 0; i < arr.Length; ++i)
                arr[i] = FontDescription.CreateDefault();

            _fonts.Clear();
            GetInternalIndex(arr);
        }

        /// <summary>
        /// Gets the index used in pen list
        /// </summary>
        /// <param name="pen">the pen description of a pen</param>
        /// <returns>The index used </returns>
        protected int GetInternalIndex(PenDescription pen)
        {
            // compare the pen description to the ones in the table (and return the index)
            int i;
            for(i = 0; i < _pens.Count; i++)
                if(_pens[i].Equals(pen))
                    return i;

            // if the index wasn't found, register a new one
            Transaction ta = Backend.CurrentTransaction;
            ta.SaveObjectMemento(this);

            this._pens.Add(pen);
            return this._pens.Count - 1;
        }
		
		/// <summary>
        /// Gets the PenDescription of the pen in this renderer.
        /// </summary>
        /// <param name="index">the index of a pen description</param>
        /// <returns>the pen description</returns>
        protected PenDescription GetPenDescription(int index)
        {
            if(index < 0 || index >= _pens.Count)
                return PenDescription.CreateDefault();
            else
                return this._pens[index];
        }
        #endregion

        //
        // Interface
        //

        #region Parameter Methods

        /// <summary>
        /// Get the parameters for a label column renderer.
        /// </summary>
        /// <param name="paramKey">The parameters key. </param>
        /// <param name="keys">Repeatable parameters</param>
        /// <returns>The results of the get parameter operation.</returns>
        public object GetParameter(string paramKey, params object[] keys)
        {
            if (this._disposed)
                throw new ObjectDisposedException(typeof(LabelRenderer).FullName);

            Transaction ta = _owner.StartAndGetTransaction();

            try
            {
                _owner.ReadLock(ta);

                switch (paramKey)
                {
                    // See the interface ILayerRenderer for the definition of the different parameters.
                    case "FONT":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);

                            TestRealloc(false);
                            int index = GetFontIndex(unsortedIndex);
                            return GetFontDescription(index)[0];
                        }
                    case "FONT_I":
                        {
                            int unsortedIndex = (int)keys[0];

                            TestRealloc(false);
                            int index = GetFontIndex(unsortedIndex);
                            return GetFontDescription(index)[0];
                        }
                    case "FONT_QUERY":
                        {
                            int unsortedIndex = (int)keys[0];
                            if (unsortedIndex >= 0)
                                unsortedIndex = _layer.GetUnsortedObjectIndex(unsortedIndex);

                            int[] columnIndices = new int[keys.Length - 1];
                            for (int i = 0; i < columnIndices.Length; ++i)
                                columnIndices[i] = (int)keys[i + 1];

                            return FontQuery(unsortedIndex, columnIndices);
                        }
                    case "FONTS":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);

                            TestRealloc(false);
                            int index = GetFontIndex(unsortedIndex);
                            return GetFontDescription(index);
                        }
                    case "FONTS_I":
                        {
                            int unsortedIndex = (int)keys[0];

                            TestRealloc(false);
                            int index = GetFontIndex(unsortedIndex);
                            return GetFontDescription(index);
                        }
                    case "PEN":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);

                            TestRealloc(false);
                            int index = GetPenIndex(unsortedIndex);
                            return GetPenDescription(index);
                        }
                    case "PEN_I":
                        {
                            int unsortedIndex = (int)keys[0];

                            TestRealloc(false);
                            int index = GetPenIndex(unsortedIndex);
                            return GetPenDescription(index);
                        }
                    case "POSITION":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);

                            return GetPosition(unsortedIndex);
                        }
                    case "POSITION_I":
                        {
                            int unsortedIndex = (int)keys[0];

                            return GetPosition(unsortedIndex);
                        }
                    case "VISIBILITY":
                        return GetPosition(_layer.GetUnsortedObjectIndex((int)keys[0])).Visibility;
                    case "VISIBILITY_I":
                        return GetPosition((int)keys[0]).Visibility;
                    case "POSITION_LAYOUT":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);
                            LabelPosition lpos = GetPosition(unsortedIndex);

                            IBackendRenderer mbr = (IBackendRenderer)_mapLayer.ActiveRenderer;
                            ContentAlignment ca = ContentAlignment.MiddleCenter;
                            lpos.LabelAnchor = mbr.GetAnchorPoint(unsortedIndex, LabelPositionType.Free, lpos.LabelAnchor, ref ca, _mapLayer, _mapLayer.Map.Projection, _mapLayer.Map.Transformation, _mapLayer.Map.CentralPoint);

                            return lpos;
                        }
                    case "COLUMNS":
                        {
                            List<int> columns = new List<int>();
                            int[] indexArray = GetColumns();
                            for (int i = 0; i < indexArray.Length; ++i)
                            {
                                int index = indexArray[i];
                                if (_layer.GetColumnByID(index) != null)
                                    columns.Add(index);
                            }
                            return columns.ToArray();
                        }
                    case "BOUNDING_POLYGON":
                        {
                            int unsortedIndex = _layer.GetUnsortedObjectIndex((int)keys[0]);

                            LayoutDisplayContext dc = (LayoutDisplayContext)keys[1];
                            IMapItem mapItem = (IMapItem)keys[2];
                            if (mapItem == null)
                                mapItem = _mapLayer;                                    // use default

                            return GetBoundingPolygon(unsortedIndex, mapItem, dc);
                        }
                    case "LAYOUT_RECT_I":
                        {
                            int unsortedIndex = (int)keys[0];

                            IMapItem mapItem = (IMapItem)keys[1];
                            if (mapItem == null)
                                mapItem = _mapLayer;                                    // use default

                            IMap map = mapItem.Map;

                            if (keys.Length == 2)
                            {
                                TestRealloc(false);
                                return GetLayoutBoundingBox(unsortedIndex, mapItem,
                                                            map.Projection, map.Transformation, map.CentralPoint,
                                                            GetUsedColumns());
                            }
                            else
                                return GetLayoutBoundingBox(unsortedIndex, mapItem,
                                                            GetUsedColumns(), (ContentAlignment)keys[2]);
                        }
                    case "LAST_FONT_USED":
                        {
                            if (_lastFontUsed >= _fonts.Count)
                            {
                                // create descriptions as neccessary (invariant)
                                if (_fonts.Count == 0 || _fonts[0] == null || _fonts[0].Length == 0)
                                {
                                    SetDefaultFontArray();
                                    return this._fonts[0];
                                }

                                FontDescription[] arr = new FontDescription[_fonts[0].Length];
                                for (int i = 0; i < arr.Length; ++i)
                                    arr[i] = FontDescription.CreateDefault();
                                return arr;
                            }
                            else
                                return this._fonts[_lastFontUsed];
                        }
                    case "LAST_PEN_USED":
                        {
                            if (_lastPenUsed >= _pens.Count)
                                return PenDescription.CreateDefault();
                                // This call is caused by an old project version (those without the last_pen element).
                                // Do not return null!

                            return this._pens[_lastPenUsed];
                        }
                    case "ANY_VISIBLE":
                        {
                            if (keys == null || keys.Length <= 0)
                                return IsAnyVisible_Impl(-3);
                            else
                                return IsAnyVisible_Impl((int)keys[0]);
                        }
                    case "OVERLAP_CONTROL":
                        {
                            return _overlapControl;
                        }
                    case "MINIMUM_DISTANCE":
                        {
                            return _minimumLabelDistance;
                        }
                    case "COMBINED_FORMAT":
                        {
                            return GetCombinedFormat((int)keys[0]);
                        }
                    default:
                        break;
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

            return null;
        }
        #endregion
    }
}
