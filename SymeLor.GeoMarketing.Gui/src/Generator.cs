/*
 * Turns one source map into a batch of per-object outputs. For each chosen object of a cut map
 * layer, it builds a layout from a template file or a blank page and copies that object's region
 * or points into the layout's map. It then fills the matched text, table and chart elements, and
 * can go on to export HTML pages, fuse the layouts, print them and add map bookmarks. Callers set
 * the configuration properties and the parallel per-object arrays (object indices, names, template
 * paths, formats, scales) before calling Execute, which runs these steps in a fixed order and
 * reports progress through GeneratorStatusChanged. Results stay pending until Commit saves or
 * discards the layouts and commits the bookmark transaction, or until Abort rolls everything back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;

using Infragistics.Win.Misc;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using LayoutLengthUnit = SymeLor.GeoMarketing.Shared.LayoutLengthUnit;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Class which handles the process to create multiple layouts, pdfs and bookmarks out of one single layout
    /// </summary>
    class Generator
    {
        #region Events
        /// <summary>
        /// Event for the generator
        /// </summary>
        /// <param name="action">Description of the current action</param>
        /// <param name="overallCount">Number of all Actions</param>
        /// <param name="currentPosition">Global position count</param>
        /// <param name="actionIdx">Index of action</param>
        public delegate void GeneratorStatusEventHandler(string action, int overallCount, int currentPosition, int actionIdx);
        /// <summary>
        /// Event for the generator fires when status has change
        /// </summary>
        public event GeneratorStatusEventHandler GeneratorStatusChanged;

        #endregion

        #region private members
        GuiManager _GuiManager;

        //source map from the selected layout
        private SymeLor.GeoMarketing.Api.Map _SourceMap;

        //created layouts
        private List<SymeLor.GeoMarketing.Api.Layout> _CreatedLayouts = new List<SymeLor.GeoMarketing.Api.Layout>();

        //target map for copying purpose
        private SymeLor.GeoMarketing.Api.Map _TargetMap;

        //which mapLayer should be sliced
        private string _CutMapLayerKey;

        /// <summary>
        /// Optional customer columns; when set together with a non-null cut column value, the
        /// region copy uses the customer-column overload of CopyRegionTo.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Column[] _CustomerColumns;
        /// <summary>
        /// Column whose value for the current object is passed as text to the customer-column copy;
        /// it is only read when _CustomerColumns is not null.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Column _CutColumn;

        //which actions should be done
        private bool _CreateLayouts;
        /// <summary>
        /// When set and more than one layout was created, Execute appends every later layout's
        /// content to the first and deletes the others.
        /// </summary>
        private bool _FusionLayouts;
        private bool _OnlySelected;
        private bool _CreateHtml;
        private bool _CreatePrintouts;
        private bool _CreateBookmarks;

        /// <summary>
        /// True while the bookmark transaction opened by ExecuteCreateBookmarks is still open;
        /// Commit or Abort must then finish it and clear the flag.
        /// </summary>
        private bool _CreateBookmarksTransactionRunning;

        //html export infos
        private int _HtmlPictureWidth = -1;
        /// <summary>
        /// -1 means not yet derived; the property getters replace it on first read from the first
        /// layout format or a fixed fallback.
        /// </summary>
        private int _HtmlPictureHeight = -1;
        private string _HtmlPictureAlignment = "left";
        private string _HtmlExportFolder = "";

        /// <summary>
        /// Column key handed to each per-layout HTML export as its link column.
        /// </summary>
        private string _LinkColumnKey;
        /// <summary>
        /// Index into the target map's layers for the HTML quick-info layer; a negative value
        /// exports with no map layer.
        /// </summary>
        private int _QuickInfoMapLayerIndex = -1;

        //attributes, which can be configured
        private System.Drawing.Size[] _LayoutFormats;
        /// <summary>
        /// Per-object template file path, parallel to _ObjectIndices; a path that is not an
        /// existing file makes GetNewLayout build a blank layout instead.
        /// </summary>
        private string[] _TemplatePaths;
        private string[] _LayoutNames;
        private float[] _Scales;
        /// <summary>
        /// Indices of the cut layer's objects to process; every other per-object array is read at
        /// the same position i.
        /// </summary>
        private int[] _ObjectIndices;

        //result preview values
        private int _LayoutsCreated;
        private int _LayoutsPrinted;
        private int _LayoutsExportedToHtml;

        /// <summary>
        /// Total steps announced to GeneratorStatusChanged, computed in Execute; _ExecutedSteps
        /// counts up only while a handler is attached.
        /// </summary>
        private int _OverallSteps;
        private int _ExecutedSteps;

        //cancel bool
        private bool _Cancelled;

        #endregion

        Project _Project;
        ProjectFolder _Folder;

        int[] _MapKeys;
        /// <summary>
        /// Object index that each created layout was built for, stored at that layout's position in
        /// _CreatedLayouts so that CreateBasePage can write link values onto the right cut-layer
        /// object.
        /// </summary>
        int[] _CreatedObjectIndices;
        string[] _Prefixes;
        string[] _Suffixes;

        string[] _DataColumnKeys;
        string[] _TooltipColumnKeys;

        /// <summary>
        /// Keyed by template path; each inner dictionary maps a layout element key to the Match
        /// describing how that element is filled. Values may be null, as
        /// CreateLayoutTemplateSettings adds entries with null.
        /// </summary>
        Dictionary<string, Dictionary<int, Match>> _LayoutTemplateSettings = new Dictionary<string, Dictionary<int, Match>>();

        /// <summary>
        /// Only raises a flag; each step loop checks it after finishing its current item, so the
        /// running item completes before Execute returns false. Execute clears the flag again in
        /// its finally block.
        /// </summary>
        public void Cancel()
        {
            _Cancelled = true;
        }

        #region public methods/properties
        public GuiManager GuiManager
        {
            get { return _GuiManager; }
        }

        public string LinkColumnKey
        {
            get { return _LinkColumnKey; }
            set { _LinkColumnKey = value; }
        }

        public string[] TooltipColumnKeys
        {
            get { return _TooltipColumnKeys; }
            set { _TooltipColumnKeys = value; }
        }
        public int QuickInfoMapLayerIndex
        {
            get { return _QuickInfoMapLayerIndex; }
            set { _QuickInfoMapLayerIndex = value; }
        }
        public string[] DataColumnKeys
        {
            get { return _DataColumnKeys; }
            set { _DataColumnKeys = value; }
        }
        public string[] Prefixes
        {
            get { return _Prefixes; }
            set { _Prefixes = value; }
        }
        public string[] Suffixes
        {
            get { return _Suffixes; }
            set { _Suffixes = value; }
        }

        public int HtmlPictureWidth
        {
            get
            {
                // Lazy default: the first read while the field is -1 derives the width from the
                // first layout format. With no formats it falls back to 560.
                if (_HtmlPictureWidth == -1)
                {
                    if (_LayoutFormats.Length > 0)
                    {
                        // The converted centimetre value is cast to int before multiplying by 96,
                        // so fractions are dropped first; for example, 21.7 cm becomes 21 and
                        // gives 2016 pixels.
                        _HtmlPictureWidth = (int)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Centimeter, _LayoutFormats[0].Width) * 96;
                    }
                    else
                    {
                        _HtmlPictureWidth = 560;
                    }
                }
                return _HtmlPictureWidth;
            }
            set { _HtmlPictureWidth = value; }
        }

        public int HtmlPictureHeight
        {
            get
            {
                // Same lazy rule as the width, with a fallback of 800 when no layout formats are
                // set.
                if (_HtmlPictureHeight == -1)
                {
                    if (_LayoutFormats.Length > 0)
                    {
                        _HtmlPictureHeight = (int)UnitConverter.Convert(InternalLengthUnit.LayoutUnit, LayoutLengthUnit.Centimeter, _LayoutFormats[0].Height) * 96;
                    }
                    else
                    {
                        _HtmlPictureHeight = 800;
                    }
                }
                return _HtmlPictureHeight;
            }
            set { _HtmlPictureHeight = value; }
        }

        public string HtmlPictureAlignment
        {
            get { return _HtmlPictureAlignment; }
            set { _HtmlPictureAlignment = value; }
        }

        public string HtmlExportFolder
        {
            get { return _HtmlExportFolder; }
            set { _HtmlExportFolder = value; }
        }




        public ProjectFolder Folder
        {
            get { return _Folder; }
            set { _Folder = value; }
        }

        public Project Project
        {
            get { return _Project; }
        }

        internal Dictionary<string, Dictionary<int, Match>> LayoutTemplateSettings
        {
            get { return _LayoutTemplateSettings; }
        }

        public Column CutColumn
        {
            get { return _CutColumn; }
            set { _CutColumn = value; }
        }

        public Column[] CustomerColumns
        {
            get { return _CustomerColumns; }
            set { _CustomerColumns = value; }
        }

        public bool CreateHtml
        {
            get { return _CreateHtml; }
            set { _CreateHtml = value; }
        }

        public bool CreateLayouts
        {
            get { return _CreateLayouts; }
            set { _CreateLayouts = value; }
        }
        public bool FusionLayouts
        {
            get { return _FusionLayouts; }
            set { _FusionLayouts = value; }
        }

        public bool OnlySelected
        {
            get { return _OnlySelected; }
            set { _OnlySelected = value; }
        }

        public bool CreatePrintouts
        {
            get { return _CreatePrintouts; }
            set { _CreatePrintouts = value; }
        }

        public bool CreateBookmarks
        {
            get { return _CreateBookmarks; }
            set { _CreateBookmarks = value; }
        }

        public string CutMapLayerKey
        {
            get { return _CutMapLayerKey; }
            set { _CutMapLayerKey = value; }
        }

        public SymeLor.GeoMarketing.Api.Layer CutLayer 
        {
            get
            {
                // Looks the layer up on the source map by _CutMapLayerKey, so both must be set
                // before this is read; ExecuteCreateLayouts reads it once per object.
                return this._SourceMap.MapLayers[_CutMapLayerKey].Layer;
            }
        }

        public Size[] LayoutFormats
	    {
            get { return _LayoutFormats; }
            set { _LayoutFormats = value; }
	    }

        public string[] TemplatePaths
	    {
		    get { return _TemplatePaths;}
		    set { _TemplatePaths = value;}
	    }
        
        public string[] LayoutNames
	    {
		    get { return _LayoutNames;}
		    set { _LayoutNames = value;}
	    }

        public float[] Scales
	    {
		    get { return _Scales;}
		    set { _Scales = value;}
	    }

        public int[] ObjectIndices
	    {
		    get { return _ObjectIndices;}
		    set { _ObjectIndices = value;}
	    }

        public SymeLor.GeoMarketing.Api.Map SouceMap
	    {
		    get { return _SourceMap;}
		    set { _SourceMap = value;}
	    }

        public Generator(GuiManager manager, Project project)
        {
            _Project = project;
            _GuiManager = manager;
        }


        /// <summary>
        /// Builds the success text from the enabled actions and their counters. The bookmark line
        /// reports _ObjectIndices.Length, one bookmark per chosen object.
        /// </summary>
        public string Summary
        {
            get
            {
                var summary = new System.Text.StringBuilder();
                summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorSuccessfull"));
                if (_CreateLayouts)
                {
                    if (_FusionLayouts)
                    {
                        summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorLayoutsCreatedAndFusioned", _LayoutsCreated));
                    }
                    else
                    {
                        summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorLayoutsCreated", _LayoutsCreated));
                    }
                }
                if (_CreateHtml)
                {
                    summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorHtmlCreated", _LayoutsExportedToHtml));
                }
                if (_CreatePrintouts)
                {
                    summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorPrintoutsCreated", _LayoutsPrinted));
                }
                if (_CreateBookmarks)
                {
                    summary.AppendLine(GuiManager.StringTable.Get("LayoutGeneratorBookmarksCreated", _ObjectIndices.Length));
                }
                return summary.ToString();
            }
        }

        /// <summary>
        /// Runs layout creation, HTML export, fusion, printing and bookmarks in that order. HTML
        /// export must run before fusion, because it pairs each created layout with _MapKeys by
        /// index. Returns false on cancellation or on the first failing step, except that bookmarks
        /// still run after an earlier failure and are combined with &amp;=.
        /// </summary>
        public bool Execute()
        {
            _LayoutsCreated = 0;
            _LayoutsPrinted = 0;
            _LayoutsExportedToHtml = 0;

            // Step budget example: with 5 layout names and HTML, printouts and bookmarks all on,
            // this gives 5 for creation plus 5 each for HTML, printing and bookmarks, so 20 steps
            // in all.
            if (_CreateLayouts || _CreateHtml || _CreatePrintouts)
            {
                _OverallSteps = _LayoutNames.Length;
            }
            else
            {
                _OverallSteps = 0;
            }
            
            if (_CreateHtml)
            {
                _OverallSteps += _LayoutNames.Length;
            }
            if (_CreatePrintouts)
            {
                _OverallSteps += _LayoutNames.Length;
            }
            if (_CreateBookmarks)
            {
                _OverallSteps += _LayoutNames.Length;
            }

            _ExecutedSteps = 0;

            bool okay = true;
            #region TA_GENERATOR_CREATE_LAYOUTS
            try
            {

                // Printing and HTML both need created layouts, so layouts are built even when
                // CreateLayouts itself is off; Commit later deletes them in that case.
                if (_CreateLayouts || _CreatePrintouts || _CreateHtml)
                {
                    okay = ExecuteCreateLayouts();
                }

                if (okay && _CreateHtml)
                {
                    okay = okay && ExecuteCreateHtml();
                }

                // Fusion needs at least two layouts. Afterwards _CreatedLayouts holds only the
                // first one, so printing and Commit see a single layout.
                if (_CreatedLayouts != null && _CreatedLayouts.Count > 1 && _FusionLayouts)
                {
                    // The merged layout is renamed to "first - last", made unique among the
                    // project's layouts; for example, "North" and "South" become "North - South".
                    Layout target = _CreatedLayouts[0];
                    //apply new name
                    target.Name = _Project.GetUniqueResourceName(target.Name + " - " + _CreatedLayouts[_CreatedLayouts.Count - 1].Name, ProjectResourceType.Layout);

                    // Every layout except the first is copied out so that its content can be
                    // appended to the target and the layout then closed and removed.
                    Layout[] copy = new Layout[_CreatedLayouts.Count - 1];
                    _CreatedLayouts.CopyTo(1, copy, 0, _CreatedLayouts.Count - 1);
                    target.AppendContent(copy);
                    foreach (Layout l in copy)
                    {
                        l.Project.CloseResource(l);
                        // if the layout was created for this transaction it must be removed from database
                        if (l.Project.Layouts[l.Key] != null)
                        {
                            l.Project.DeleteResource(l);
                        }
                    }
                    copy = null;
                    _CreatedLayouts.Clear();
                    _CreatedLayouts.Add(target);
                }
                if (okay && _CreatePrintouts)
                {
                    okay = okay && ExecutePrintLayouts();
                }
                if (_CreateBookmarks)
                {
                    okay &= ExecuteCreateBookmarks();
                }
            }
            finally
            {
                // Resets the cancel flag whether the run finished, failed or threw, so the next
                // Execute starts uncancelled.
                if (_Cancelled)
                {
                    _Cancelled = false;
                }
            }
            #endregion
            return okay;
        }

        /// <summary>
        /// First computes every bookmark outside any transaction, then adds them all to the project
        /// inside a transaction on the source map's layout. That transaction is left open on
        /// success; Commit or Abort closes it later.
        /// </summary>
        private bool ExecuteCreateBookmarks()
        {
            MapLayer cutLayer = _SourceMap.MapLayers[_CutMapLayerKey];
            // The working list starts with the project's existing bookmarks and grows with each
            // new one, so names stay unique against both old bookmarks and those made earlier in
            // this loop.
            List<MapBookmark> mapBookmarks = new List<MapBookmark>(_SourceMap.Project.GetBookmarks());
            List<MapBookmark> newMapBookmarkList = new List<MapBookmark>();
            for (int i = 0; i < _ObjectIndices.Length; i++)
            {
                if (_Cancelled)
                {
                    return false;
                }

                int shpListIdx = _ObjectIndices[i];
                // The step counter only advances while a handler is attached, matching the other
                // step loops.
                if (GeneratorStatusChanged != null)
                {
                    _ExecutedSteps++;
                    GeneratorStatusChanged.Invoke("LayoutGenerator_CreateBookmarks", _OverallSteps, _ExecutedSteps, i + 1);
                }

                int regionKey = cutLayer.Layer.GetObjectKey(shpListIdx);

                // The bookmark name is taken from the layout name at the same position i, so
                // _LayoutNames must be at least as long as _ObjectIndices.
                string bookmarkName = _LayoutNames[i];
                bookmarkName = GetUniqueBookmarkName(bookmarkName, mapBookmarks.ToArray());

                Point point = new Point();
                // 25000 is only an initial value; both branches below overwrite it.
                float scale = 25000;
                // For geographic layers, the scale and centre point come from the map fitted to
                // the object's key. Other layer types use the object's centroid and the configured
                // per-object scale.
                if (cutLayer.Layer.Type == LayerType.Geographic)
                {
                    scale = _SourceMap.GetScaleByKey(cutLayer.Index, new int[] { regionKey }, out point);
                }
                else
                {
                    point = cutLayer.Layer.GetObjectCentroid(shpListIdx);
                    scale = _Scales[i];
                }

                mapBookmarks.Add(new MapBookmark(bookmarkName, point, scale));
                // A separate list keeps only the new bookmarks, which are the ones appended inside
                // the transaction.
                newMapBookmarkList.Add(new MapBookmark(bookmarkName, point, scale));
            }


            ((LayoutElement)_SourceMap).Layout.StartTransaction("TA_LayoutManagerCreateBookmarks");
            try
            {
                Collection<MapBookmark> bookmarkCollection = _SourceMap.Project.GetBookmarks();
                // Set only after the transaction has started, so Commit and Abort know there is an
                // open transaction to finish.
                _CreateBookmarksTransactionRunning = true;
                foreach (MapBookmark newBookmark in newMapBookmarkList)
                {
                    bookmarkCollection.Add(newBookmark);
                }
                _SourceMap.Project.SetBookmarks(bookmarkCollection);
            }
            catch
            {
                // On any failure while storing, the transaction is rolled back here and the flag
                // cleared, so Commit and Abort will not touch it again.
                _SourceMap.Layout.RollbackTransaction();
                _CreateBookmarksTransactionRunning = false;
                return false;
            }

            // This returns true once the bookmarks are added to the open transaction.
            return true;
        }

        /// <summary>
        /// Returns the name unchanged when there are no bookmarks. Otherwise it tries "name (1)",
        /// "name (2)" and so on, restarting the scan after each clash. Example: with existing "A"
        /// and "A (1)", "A" clashes, "A (1)" clashes, and "A (2)" is returned.
        /// </summary>
        private string GetUniqueBookmarkName(string name, MapBookmark[] mbm)
        {
            if (mbm == null)
            {
                return name;
            }
            if (mbm.Length == 0)
            {
                return name;
            }
            string newName = name;
            bool finished = false;
            int added = 1;
            while (!finished)
            {
                for (int i = 0; i < mbm.Length; i++)
                {
                    // A clash picks the next suffix, which is always built from the original name,
                    // never by stacking suffixes, and breaks out to rescan the whole array.
                    if (mbm[i].Name == newName)
                    {
                        newName = name + " (" + added + ")";
                        added++;
                        finished = false;
                        break;
                    }
                    // Set after each non-matching entry; it stays true only if the scan reaches
                    // the end without a break.
                    finished = true;
                }
            }
            return newName;
        }

        /// <summary>
        /// Builds one layout per chosen object and copies that object's content into the layout's
        /// map. Returns false on cancellation or when the project raises
        /// TransactionCancelledException.
        /// </summary>
        private bool ExecuteCreateLayouts()
        {
            #region cleanup
            // Removes layouts left from an earlier Execute on this instance, so a rerun does not
            // keep stale layouts.
            if (_CreatedLayouts.Count > 0)
            {
                foreach (Layout l in _CreatedLayouts)
                {
                    //closing layout for the case that it was already loaded, prevents dialogs
                    var key = l.Key;
                    // The key is read before closing. The resource is deleted only if the project
                    // still lists a layout under that key after closing.
                    _Project.CloseResource(l);
                    // if the layout was created for this transaction it must be removed from database
                    if (_Project.Layouts[key] != null)
                    {
                        _Project.DeleteResource(l);
                    }
                }
                _CreatedLayouts.Clear();
            }
            #endregion

            // _MapKeys[k] holds the key of the target map of the k-th created layout and
            // _CreatedObjectIndices[k] the object that layout was built for.
            _MapKeys = new int[_ObjectIndices.Length];
            _CreatedObjectIndices = new int[_ObjectIndices.Length];

            try
            {
                // Objects are processed in order. A null result from GetNewLayout skips the object
                // without counting it, so created positions can lag behind i.
                for (int i = 0; i < _ObjectIndices.Length; i++)
                {
                    if (GeneratorStatusChanged != null)
                    {
                        _ExecutedSteps++;
                        GeneratorStatusChanged.Invoke("LayoutGenerator_CreateLayouts", _OverallSteps, _ExecutedSteps, i + 1);
                    }
                    Layout l = GetNewLayout(i, _Folder);
                    // GetNewLayout has already set _TargetMap to the new layout's map; the copy
                    // calls below write into it.
                    if (l != null)
                    {
                        _LayoutsCreated++;

                        //map key translate
                        Dictionary<string, string> keysTranslate;

                        // Point layers are copied whole with points outside the object hidden,
                        // using the object's scale. Other layers copy just the object's region.
                        if (CutLayer.Type == LayerType.StyledPoint)
                        {
                            keysTranslate = _SourceMap.CopyContentsAndHideExternalPoints(_CutMapLayerKey, _ObjectIndices[i], _Scales[i], _TargetMap);
                        }
                        else
                        {
                            //copy region to target map
                            if (_CustomerColumns == null)
                            {
                                keysTranslate = _SourceMap.CopyRegionTo(_CutMapLayerKey, _ObjectIndices[i], _TargetMap);
                            }
                            else
                            {
                                object regionObj = _CutColumn.Layer.GetValue(_ObjectIndices[i], _CutColumn.Index);
                                // A null cut value falls back to the plain region copy, ignoring
                                // the customer columns for this object.
                                if (regionObj != DBNull.Value)
                                {
                                    keysTranslate = _SourceMap.CopyRegionTo(_CutMapLayerKey, _ObjectIndices[i], _CustomerColumns, regionObj.ToString(), _TargetMap);
                                }
                                else
                                {
                                    keysTranslate = _SourceMap.CopyRegionTo(_CutMapLayerKey, _ObjectIndices[i], _TargetMap);
                                }
                            }
                        }

                        // keysTranslate maps source map layer keys to the matching layer keys in
                        // _TargetMap; InsertColumnValues uses it to find layers for tables and
                        // charts.
                        InsertColumnValues(i, l, keysTranslate);
                        // The created position rather than i is used, because skipped objects make
                        // the two differ. For example, if the template for object 1 of 3 fails,
                        // object 2 is stored at position 1.
                        int createdIdx = _CreatedLayouts.IndexOf(l);
                        _MapKeys[createdIdx] = _TargetMap.Key;
                        _CreatedObjectIndices[createdIdx] = _ObjectIndices[i];
                    }
                    if (_Cancelled)
                    {
                        return false;
                    }
                }
            }
            catch (TransactionCancelledException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prints each created layout in turn, reusing one PrintDocument made from the first layout
        /// so that printer settings carry over. Any exception shows a single error, stops printing
        /// and returns false.
        /// </summary>
        private bool ExecutePrintLayouts()
        {
            PrintDocument document = null;

            try
            {
                for (int i = 0; i < _CreatedLayouts.Count; i++)
                {
                    if (GeneratorStatusChanged != null)
                    {
                        _ExecutedSteps++;
                        GeneratorStatusChanged.Invoke("LayoutGenerator_PrintLayouts", _OverallSteps, _ExecutedSteps, i + 1);
                    }
                    Layout l = _CreatedLayouts[i];

                    // The shared document is created once; each layout then gets its own
                    // LayoutPrintDocument built on it, which is disposed after printing.
                    if (document == null)
                    {
                        document = l.CreatePrintDocument(false);
                    }
                    // Orientation follows the configured format at the same index: landscape when
                    // the height is less than the width, so 29700 by 21000 prints landscape.
                    document.DefaultPageSettings.Landscape = (_LayoutFormats[i].Height < _LayoutFormats[i].Width);
                    document.PrinterSettings.DefaultPageSettings.Landscape = (_LayoutFormats[i].Height < _LayoutFormats[i].Width);

                    LayoutPrintDocument lpd = l.CreatePrintDocument(document, false);
                    try
                    {
                        lpd.Print();
                    }
                    finally
                    {
                        lpd.Dispose();
                    }

                    _LayoutsPrinted++;

                    if (_Cancelled)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_ErrPrintMultipleLayouts"));
                return false;
            }
            finally
            {
                // The shared document is disposed however the loop ends.
                if (document != null)
                {
                    document.Dispose();
                }
            }

            return true;
        }


        /// <summary>
        /// Writes the start page first, then one HTML export per created layout into its own
        /// subfolder. It stops with false on the first failed export or on cancellation.
        /// </summary>
        private bool ExecuteCreateHtml()
        {
            bool createBasePageSuccessfull = CreateBasePage();
            if (!createBasePageSuccessfull)
            {
                return false;
            }

            for (int i = 0; i < _CreatedLayouts.Count; i++)
            {
                if (GeneratorStatusChanged != null)
                {
                    _ExecutedSteps++;
                    GeneratorStatusChanged.Invoke("LayoutGenerator_CreateHtml", _OverallSteps, _ExecutedSteps, i + 1);
                }

                // export to html
                HtmlExportManager htmlExport = new HtmlExportManager();
                // Uses the backing fields directly, so these values are whatever the fields hold
                // at this point.
                htmlExport.BitmapHeight = _HtmlPictureHeight;
                htmlExport.BitmapWidth = _HtmlPictureWidth;
                htmlExport.DataColumnKeys = _DataColumnKeys;
                htmlExport.ImageAlignment = HtmlPictureAlignment;
                // Adds a trailing backslash through the property so that folder and file names can
                // be joined by simple concatenation.
                if (!_HtmlExportFolder.EndsWith("\\"))
                {
                    HtmlExportFolder = HtmlExportFolder + "\\";
                }
                // Each layout gets a folder named after its file-safe name holding index.htm;
                // CreateBasePage links to the same relative path.
                string newPath = ApiTools.GetSafeFilename(_CreatedLayouts[i].Name);
                htmlExport.IndexFileName = _HtmlExportFolder + newPath + "\\index.htm";
                htmlExport.LinkColumnKey = _LinkColumnKey;
                // _MapKeys is filled at each created layout's index, so both share indices as
                // long as no fusion has happened yet.
                Map targetMap = ((Map)_CreatedLayouts[i].SearchElementOnPages(_MapKeys[i]));
                htmlExport.Page = targetMap.Page;
                // A negative quick-info index exports without a map layer.
                htmlExport.MapLayer = _QuickInfoMapLayerIndex >= 0 ? targetMap.MapLayers[_QuickInfoMapLayerIndex] : null;
                htmlExport.TooltipColumnKeys = _TooltipColumnKeys;
                htmlExport.TooltipPrefixes = _Prefixes;
                htmlExport.TooltipSuffixes = _Suffixes;
                htmlExport.AutoLinkPattern = "data/index{KEY}.htm";

                string errorMessageKey;
                bool exportsuccessfull = htmlExport.Export("map", out errorMessageKey);

                if (!exportsuccessfull)
                {
                    // An error key of "Cancelled" ends the run silently; any other key is looked
                    // up in the string table and shown.
                    if (errorMessageKey != "Cancelled")
                    {
                        GuiMessages.ShowError(GuiManager.StringTable.Get(errorMessageKey));
                    }
                    return false;
                }

                _LayoutsExportedToHtml++;

                if (_Cancelled)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the top-level index.htm from the source map. It temporarily adds two text columns
        /// to the cut layer: one holding each created object's relative link to its subpage, the
        /// other the layout name used as tooltip. It exports with these columns, then removes them
        /// in finally.
        /// </summary>
        private bool CreateBasePage()
        {
            // The longest layout name sets both column widths; for example, with names of 6 and 11
            // characters the name column gets width 11.
            int maxLength = 0;
            for (int i = 0; i < _CreatedLayouts.Count; i++)
			{
                string name = _CreatedLayouts[i].Name;
                if (name.Length > maxLength)
                {
                    maxLength = name.Length;
                }
			}

            // Turns off refreshing on the source layout's control during the temporary column
            // edits and restores the earlier setting in finally.
            LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(_SourceMap.Layout);
            bool refreshenabled = true;
            if (lc != null)
            {
                refreshenabled = lc.RefreshEnabled;
                lc.RefreshEnabled = false;
            }
            MapLayer cutMapLayer = _SourceMap.MapLayers[_CutMapLayerKey];
            // The extra 12 characters fit the "./" prefix (2) plus the "/index.htm" suffix (10)
            // around the name.
            Column linkColumn = cutMapLayer.Layer.InsertColumn("LinkColumn", LayerColumnType.General, -1, maxLength + 12);
            Column showColumn = cutMapLayer.Layer.InsertColumn("NameColumn", LayerColumnType.General, -1, maxLength);

            try
            {
                //fill values
                int id = 0;
                // Only objects that got a layout receive link and name values. Other objects keep
                // empty cells, which is how the start page links only created layouts.
                while (id < _CreatedLayouts.Count)
                {
                    // _CreatedObjectIndices holds the object each created layout was built for.
                    int objectIndex = _CreatedObjectIndices[id];
                    string newPath = ApiTools.GetSafeFilename(_CreatedLayouts[id].Name);
                    cutMapLayer.Layer.SetValue(objectIndex, linkColumn.Index, "./" + newPath + "/index.htm");
                    cutMapLayer.Layer.SetValue(objectIndex, showColumn.Index, _CreatedLayouts[id].Name);
                    id++;
                }

                // Reports progress for the start page without advancing _ExecutedSteps.
                if (this.GeneratorStatusChanged != null)
                {
                    this.GeneratorStatusChanged("LayoutGenerator_CreateHtml", _OverallSteps, _ExecutedSteps, 1);
                }

                // create base page
                HtmlExportManager htmlExport = new HtmlExportManager();

                htmlExport.BitmapHeight = _HtmlPictureHeight;
                htmlExport.BitmapWidth = _HtmlPictureWidth;
                // The start page shows no data columns; its only tooltip is the name column, with
                // no prefixes or suffixes.
                htmlExport.DataColumnKeys = new string[] { };
                htmlExport.ImageAlignment = HtmlPictureAlignment;
                if (!_HtmlExportFolder.EndsWith("\\"))
                {
                    HtmlExportFolder = HtmlExportFolder + "\\";
                }
                htmlExport.IndexFileName = _HtmlExportFolder + "index.htm";
                htmlExport.Page = _SourceMap.Page;
                // The temporary link column drives the links from each object on the start map to
                // its subfolder page.
                htmlExport.LinkColumnKey = linkColumn.Key;
                Map targetMap = _SourceMap;
                htmlExport.MapLayer = _SourceMap.MapLayers[_CutMapLayerKey];
                htmlExport.TooltipColumnKeys = new string[] { showColumn.Key };
                htmlExport.TooltipPrefixes = null;
                htmlExport.TooltipSuffixes = null;

                string errorMessageKey = null;
                bool exportsuccessfull = false;
                // The start page is the source map's page, also while its window shows only the map.
                Wizard.ExportWizard.AsThePageViewShows(_SourceMap.Layout, () => exportsuccessfull = htmlExport.Export("map", out errorMessageKey));

                // Same error handling as the per-layout export: "Cancelled" fails silently, and
                // other keys are shown as an error.
                if (!exportsuccessfull)
                {
                    if (errorMessageKey != "Cancelled")
                    {
                        GuiMessages.ShowError(GuiManager.StringTable.Get(errorMessageKey));
                    }
                    return false;
                }

                if (_Cancelled)
                {
                    return false;
                }
            }
            finally
            {
                //delete attributes
                cutMapLayer.Layer.DeleteColumns(linkColumn, showColumn);

                // Runs after the temporary columns are deleted, so refreshing resumes only once
                // the layer is back to its prior columns.
                if (lc != null)
                    lc.RefreshEnabled = refreshenabled;
            }
            return true;
        }

        /// <summary>
        /// Saves and closes every created layout behind a progress bar that cannot be cancelled. An
        /// exception on one layout is handled and the loop moves on to the next.
        /// </summary>
        private void SaveLayouts()
        {
            if (_CreatedLayouts.Count > 0)
            {
                Progress progress = new Progress("Progress_LayoutManagerSaveLayouts", 0, _CreatedLayouts.Count, 0);
                progress.CanCancel = false;
                progress.UseText = false;

                try
                {
                    _Project.Application.Raise_ProgressStart(progress);

                    foreach (Layout l in _CreatedLayouts)
                    {
                        if (l != null)
                        {
                            try
                            {
                                l.Save();
                                l.Project.CloseResource(l);
                            }
                            catch (Exception ex)
                            {
                                GuiTools.HandleUnexpectedException(this, ex);
                            }

                            // The progress bar advances only for non-null layouts, counting both
                            // saved and failed ones.
                            progress.Value++;
                            _Project.Application.Raise_ProgressStep(progress);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    // Resetting the progress bar must not throw out of the method, so any error
                    // here is swallowed.
                    try
                    {
                        _Project.Application.Raise_ProgressReset(progress);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Finishes a successful run. Created layouts are saved when CreateLayouts is set;
        /// otherwise they only served printing or HTML and are closed and deleted. An open bookmark
        /// transaction is then committed.
        /// </summary>
        public void Commit()
        {
            // After fusion this saves just the merged layout, since Execute has already deleted
            // the others.
            if (_CreateLayouts)
            {
                SaveLayouts();
            }
            else
            {
                foreach (Layout l in _CreatedLayouts)
                {
                    //closing layout for the case that it was already loaded, prevents dialogs
                    var key = l.Key;
                    _Project.CloseResource(l);
                    // if the layout was created for this transaction it must be removed from database
                    if (_Project.Layouts[key] != null)
                    {
                        _Project.DeleteResource(l);
                    }
                }
            }
            // Clearing the list means a later Commit or Abort will not touch these layouts again.
            _CreatedLayouts.Clear();
            // The commit goes through the source map's layout, the one on which
            // ExecuteCreateBookmarks opened the transaction.
            if (this._CreateBookmarksTransactionRunning)
            {
                //commit not from active layout...
                this._SourceMap.Layout.CommitTransaction();
                _CreateBookmarksTransactionRunning = false;
            }
        }

        /// <summary>
        /// Undoes a run: it rolls back the open bookmark transaction, then closes and deletes every
        /// created layout still listed in the project.
        /// </summary>
        public void Abort()
        {
            if (this._CreateBookmarksTransactionRunning)
            {
                this._SourceMap.Layout.RollbackTransaction();
                _CreateBookmarksTransactionRunning = false;
            }

            foreach (Layout l in _CreatedLayouts)
            {
                //closing layout for the case that it was already loaded, prevents dialogs
                var key = l.Key;
                _Project.CloseResource(l);
                // if the layout was created for this transaction it must be removed from database
                if (_Project.Layouts[key] != null)
                {
                    _Project.DeleteResource(l);
                }
            }
            _CreatedLayouts.Clear();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Creates the layout for object Index and sets _TargetMap to its map as a side effect.
        /// Returns null after showing an error when a template cannot be opened, is not a layout
        /// template, or fails to import.
        /// </summary>
        private Layout GetNewLayout(int Index, ProjectFolder pf)
        {
            // A missing or non-file path takes the blank-layout branch, so an empty or null
            // template path builds a blank layout.
            string templatePath = this._TemplatePaths[Index];
            //if templatepath is not a file - create new layout
            if (!System.IO.File.Exists(templatePath))
            {
                // The name is made unique among the project's layouts before creating the layout;
                // for example, an existing "North" yields a different name for the new one.
                string uniqueName = _Project.GetUniqueResourceName(this._LayoutNames[Index], ProjectResourceType.Layout);
                SymeLor.GeoMarketing.Api.Layout l = _Project.NewLayout(uniqueName, pf, _Project.Application.Settings.DefaultLayoutSize, false);
                _CreatedLayouts.Add(l);
                _Project.LoadResource(l);
                // The layout is first created at the application's default size and then resized
                // to the per-object format.
                l.GetFirstPage().Section.Size = this._LayoutFormats[Index];
                // Adds a map inset by 500 layout units from each edge; for a 21000 by 29700
                // section the rectangle is (500, 29200, 20500, 500).
                _TargetMap = l.GetFirstPage().AddMap(new RECTANGLE(500, l.GetFirstPage().Section.Height - 500, l.GetFirstPage().Section.Width-500, 500), new string[0]);
                // The target map takes the source map's background scale factor and grid so that
                // the copied content is drawn alike.
                _TargetMap.BackgroundScaleFactor = this._SourceMap.BackgroundScaleFactor;
                _TargetMap.MapGrid = _SourceMap.MapGrid;
                return l;
            }

            Layout newLayout = null;
            FileStream fs = null;
            try
            {
                // If the file cannot be opened, the user is told and the object is skipped.
                fs = File.Open(templatePath, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotOpenFile", templatePath));
                return null;
            }

            //is the file a valid layout - get its name and format
            string name = this._LayoutNames[Index];
            Size format = this._LayoutFormats[Index];

            // IsLayoutTemplate overwrites name and format through its out parameters. After this
            // point only the configured arrays are used for naming and sizing.
            if (!_Project.Application.IsLayoutTemplate(fs, out name, out format))
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_InvalidLayoutTemplateFile", templatePath));
                fs.Close();
                return null;
            }

            string extension = "";
            string fileName = "";
            Tools.ExtractFileName(templatePath, out fileName, out extension);
          
            //import layout
            try
            {
                // The layout joins _CreatedLayouts right after the import, so cleanup in Commit,
                // Abort or the next run covers it.
                newLayout = _Project.ImportLayout(fs, pf);
                _CreatedLayouts.Add(newLayout);
                _Project.LoadResource(newLayout);
                newLayout.GetFirstPage().Section.Size = this._LayoutFormats[Index];
                // Renames the imported layout from the configured name, made unique among project
                // layouts.
                newLayout.Name = _Project.GetUniqueResourceName(this._LayoutNames[Index], ProjectResourceType.Layout);
            }
            catch (FormatException)
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotImportLayout", templatePath));
                fs.Close();
                return null;
            }
            catch (Exception ex)
            {
                fs.Close();
                GuiTools.HandleUnexpectedException(this, ex);
                return null;
            }

            // The stream is closed on every path: in each catch, after a failed template check,
            // and here after a successful import.
            fs.Close();

            //find map
            bool foundMap = false;
            // The first Map element on the first page becomes the target; any later maps on the
            // template are left as they are.
            for (int i = 0; i < newLayout.GetFirstPage().ElementCount; i++)
            {
                if (newLayout.GetFirstPage().Element(i) is Map)
                {
                    _TargetMap = ((Map)(newLayout.GetFirstPage().Element(i)));
                    _TargetMap.BackgroundScaleFactor = _SourceMap.BackgroundScaleFactor;
                    foundMap = true;
                    break;
                }
            }

            // A template without a map gets one added with the same 500-unit inset as a blank
            // layout.
            if (!foundMap)
            {
                _TargetMap = newLayout.GetFirstPage().AddMap(new RECTANGLE(500, newLayout.GetFirstPage().Section.Height - 500, newLayout.GetFirstPage().Section.Width - 500, 500), new string[0]);
            }
            return newLayout;
        }

        /// <summary>
        /// Walks every element on every page of layout l and fills those that have a Match in the
        /// template settings for object Index's template. Text gets a cut-layer column value,
        /// tables get column visibility, and charts get series columns. Table and chart matches use
        /// keysTranslate to find the copied map layer in _TargetMap.
        /// </summary>
        private void InsertColumnValues(int Index, SymeLor.GeoMarketing.Api.Layout l, Dictionary<string, string> keysTranslate)
        {
            // All text values are read for this object of the cut layer.
            int objectIndex = _ObjectIndices[Index];
            // Template settings are keyed by the path at Index, so a layout built from a blank
            // page only gets matches if settings exist under that path.
            for (int j = 0; j < l.PageCount; j++)
            {
                SymeLor.GeoMarketing.Api.Page p = l.GetPage(j);

                for (int i = 0; i < p.ElementCount; i++)
                {
                    if (p.Element(i) is TextElement)
                    {
                        #region Insert Text into TextElement
                        // Settings entries may hold null, as CreateLayoutTemplateSettings adds
                        // them that way; both the key and the value are checked before use.
                        if (_LayoutTemplateSettings.ContainsKey(this._TemplatePaths[Index]))
                        {
                            Dictionary<int, Match> dict = _LayoutTemplateSettings[this._TemplatePaths[Index]];
                            if (dict != null)
                            {
                                if (dict.ContainsKey(p.Element(i).Key))
                                {
                                    // The match is cast by element type, so a text element's entry
                                    // must be a TextboxMatch or the cast throws.
                                    TextboxMatch tm = (TextboxMatch)dict[p.Element(i).Key];
                                    //check for validity
                                    if (tm.MatchColumn && _SourceMap.MapLayers[_CutMapLayerKey].Layer.Columns[tm.ColumnKey] != null)
                                    {
                                        string value = _SourceMap.MapLayers[_CutMapLayerKey].Layer.GetFormattedValue(objectIndex, _SourceMap.MapLayers[_CutMapLayerKey].Layer.Columns.GetIndexOf(tm.ColumnKey));
                                        // The text is written to the element at the match's
                                        // ElementIndex, not to the loop's element i.
                                        TextElement te = (TextElement)p.Element(tm.ElementIndex);
                                        te.Text = value;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else if (p.Element(i) is TableElement)
                    {
                        #region TableElement
                        // Table matches are only applied when keysTranslate is present, because
                        // the target layer is found through it.
                        if (_LayoutTemplateSettings.ContainsKey(_TemplatePaths[Index]))
                        {
                            Dictionary<int, Match> dict = _LayoutTemplateSettings[_TemplatePaths[Index]];
                            if (dict != null)
                            {
                                // keysTranslate is null when no copy happened, in which case
                                // tables and charts are left unchanged.
                                if (keysTranslate != null)
                                {
                                    //only show columns from previous index for first page of table
                                    if (dict.ContainsKey(p.Element(i).Key) && ((TableElement)p.Element(i)).GetPages()[0] == p)
                                    {
                                        // For a table spanning several pages, only the page
                                        // holding its first part applies the match, so the
                                        // settings are set once.
                                        TableMatch tm = (TableMatch)dict[p.Element(i).Key];
                                        if (tm.MatchColumn && tm.ColumnKeys != null && tm.ColumnKeys.Length > 0)
                                        {
                                            if (_TargetMap != null)
                                            {
                                                // The match names a source map layer key; the
                                                // translated key picks the copied layer in
                                                // _TargetMap, and the loop stops at the first layer
                                                // with that key.
                                                if (keysTranslate.ContainsKey(tm.MapLayerKey))
                                                {
                                                    string mapKey = keysTranslate[tm.MapLayerKey];
                                                    for (int mLayerIdx = 0; mLayerIdx < _TargetMap.MapLayers.Count; mLayerIdx++)
                                                    {
                                                        if (_TargetMap.MapLayers[mLayerIdx].Key == mapKey)
                                                        {
                                                            MapLayer ml = _TargetMap.MapLayers[mLayerIdx];
                                                            // Each matched column gets a minimum value of 1; for
                                                            // three columns the array is {1, 1, 1}.
                                                            float[] minValues = new float[tm.ColumnKeys.Length];
                                                            for (int idx = 0; idx < tm.ColumnKeys.Length; idx++)
                                                            {
                                                                minValues[idx] = 1;
                                                            }
                                                            TableElement te = (TableElement)p.Element(tm.ElementIndex);
                                                            // The table keeps its current statistic keys, title
                                                            // and object display settings; only the layer and
                                                            // column set change.
                                                            te.SetVisibilityMode(ml, tm.ColumnKeys, minValues, te.StatisticKeys, te.ShowTitles, te.ShowObjects, false);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else if (p.Element(i) is ChartElement)
                    {
                        #region ChartElement
                        if (_LayoutTemplateSettings.ContainsKey(_TemplatePaths[Index]))
                        {
                            Dictionary<int, Match> dict = _LayoutTemplateSettings[_TemplatePaths[Index]];
                            if (dict != null)
                            {
                                if (keysTranslate != null)
                                {
                                    if (dict.ContainsKey(p.Element(i).Key))
                                    {
                                        // Unlike tables, chart matches have no MatchColumn test;
                                        // any entry with column keys is applied.
                                        ChartMatch cm = (ChartMatch)dict[p.Element(i).Key];                                        
                                        if (cm.ColumnKeys != null && cm.ColumnKeys.Length > 0)
                                        {
                                            if (_TargetMap != null)
                                            {
                                                if (keysTranslate.ContainsKey(cm.MapLayerKey))
                                                {
                                                    string mapKey = keysTranslate[cm.MapLayerKey];
                                                    for (int mLayerIdx = 0; mLayerIdx < _TargetMap.MapLayers.Count; mLayerIdx++)
                                                    {
                                                        if (_TargetMap.MapLayers[mLayerIdx].Key == mapKey)
                                                        {
                                                            ChartElement ce = (ChartElement)p.Element(cm.ElementIndex);
                                                            MapLayer ml = _TargetMap.MapLayers[mLayerIdx];
                                                            ChartPresentationDescription15 chartDesc = ce.ChartPresentationDescription15;

                                                            chartDesc.ObjectNameColumnKey = cm.NameColumnKey;
                                                            // Walks the chart's existing series, so
                                                            // cm.ColumnKeys needs at least one entry per series.
                                                            // Every series is switched to take data from all
                                                            // objects.
                                                            for (int ser = 0; ser < chartDesc.DataSeries.Length; ser++)
                                                            {
                                                                chartDesc.DataSeries[ser].ColumnKeys = cm.ColumnKeys[ser];
                                                                chartDesc.DataSeries[ser].SourceMode = ChartDataSourceMode.All;
                                                            }                                                            
                                                            // Applies the edited description with the copied
                                                            // layer as the chart's data source.
                                                            ce.ChangeSettings(chartDesc, ml);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Lists candidate cut layers from the source map in reverse map-layer order, keeping only
        /// geographic and styled-point layers. It returns names and map-layer keys as parallel
        /// arrays, for example names[0] with MapLayerKeys[0].
        /// </summary>
        public string[] GetCutLayerNames(out string[] MapLayerKeys)
        {
            if (_SourceMap != null)
            {
                List<string> names = new List<string>();
                List<string> mlkeys = new List<string>();
                for (int i = _SourceMap.MapLayers.Count - 1; i >= 0; i--)
                {
                    if (_SourceMap.MapLayers[i].Layer.Type == LayerType.Geographic || _SourceMap.MapLayers[i].Layer.Type == LayerType.StyledPoint)
                    {
                        names.Add(_SourceMap.MapLayers[i].Layer.Name);
                        mlkeys.Add(_SourceMap.MapLayers[i].Key);
                    }
                }
                MapLayerKeys = mlkeys.ToArray();
                return names.ToArray();
            }
            else
            {
                // Without a source map both arrays are empty rather than null.
                MapLayerKeys = new string[0];
                return new string[0];
            }
        }

        /// <summary>
        /// Create the LayoutTemplateSettings object
        /// </summary>
        internal void CreateLayoutTemplateSettings()
        {
            // Rebuilds the template-settings keys from scratch: one null entry per distinct
            // existing template file. Empty, null or missing paths get no entry.
            _LayoutTemplateSettings.Clear();
            for (int i = 0; i < _TemplatePaths.Length; i++)
            {
                if (_TemplatePaths[i] != "" && _TemplatePaths[i] != null)
                {
                    if (System.IO.File.Exists(_TemplatePaths[i]))
                    {
                        if (!_LayoutTemplateSettings.ContainsKey(_TemplatePaths[i]))
                        {
                            // A template used by several objects appears once, so all those
                            // objects share one settings dictionary.
                            _LayoutTemplateSettings.Add(_TemplatePaths[i], null);
                        }
                    }
                }
            }

        }
        #endregion

        #region report
        /// <summary>
        /// Builds a shorter newline-separated report of created, printed and exported counts,
        /// without the success line or bookmarks that Summary includes.
        /// </summary>
        public string GetFinishMessage()
        {
            string message = "";
            if (_CreateLayouts)
            {
                message += GuiManager.StringTable.Get("LayoutGeneratorLayoutsCreated", _LayoutsCreated);
                message += "\n";
            }
            if (_CreatePrintouts)
            {
                message += GuiManager.StringTable.Get("LayoutGeneratorLayoutsPrinted", _LayoutsPrinted);
                message += "\n";
            }
            if (_CreateHtml)
            {
                message += GuiManager.StringTable.Get("LayoutGeneratorLayoutsExportedToHtml", _LayoutsExportedToHtml);
            }
            return message;
        }
        #endregion
    }
}
