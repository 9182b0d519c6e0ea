namespace SymeLor.GeoMarketing.Backend.Renderers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Drawing;

    using SymeLor.GeoMarketing.LowLevelBackend;
    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.Interfaces;

    /// <summary>
    /// Chart renderer class.
    /// </summary>
    public partial class ChartRenderer : IBackendRenderer
    {
        #region public methods
        /// <summary>
        /// Gets a parameter for this renderer.
        /// </summary>
        /// <param name="paramKey">The key identifying the parameter that shall be queried.</param>
        /// <param name="keys">Additional keys.</param>
        /// <returns>The requested parameter.</returns>
        public object GetParameter(string paramKey, params object[] keys)
        {
            // Once disposed, _data is null and every event registration is gone, so calls are
            // refused up front rather than failing further down.
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // A transaction with no name, opened only to take the read lock. The finally block
            // commits it whether or not a value was returned.
            Transaction ta = _owner.StartAndGetTransaction(null);
            try {
                _owner.ReadLock(ta);
                switch (paramKey) {
                    case "DATA":
                        if (_data.AdjustLegendAutomatically)
                            AdjustAutoTexts(_data);
                        // The caller gets a deep copy, so it can read or edit the result without
                        // holding the lock and without changing the renderer's live data.
                        return _data.DeepClone();  // Clone necessary for thread safety
                    case "PREVIEW":
                        // PREVIEW keys are: the data to preview, the bitmap size, then an optional
                        // editable flag and an optional description index. The legend texts are
                        // adjusted on the caller's object, not on _data.
                        ChartRendererData crd = (ChartRendererData)keys[0];
                        if (crd.AdjustLegendAutomatically)
                            AdjustAutoTexts(crd);
                        Size s = (Size)keys[1];
                        // Optional trailing keys fall back to not editable and description index 0
                        // when they are omitted.
                        bool editable = keys.Length > 2 ? (bool)keys[2] : false;
                        int descriptionIndex = keys.Length > 3 ? (int)keys[3] : 0;
                        Bitmap bmp = new Bitmap(s.Width, s.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        using (Graphics gr = Graphics.FromImage(bmp))
                            ChartDrawHelper.DrawPreview(gr, _mapLayer, crd.PartialCharts, descriptionIndex, new SizeF(s.Width / 3f, s.Height / 3f), new PointF(s.Width / 2, s.Height / 2), editable, s);
                        return bmp;
                    case "RECTANGLE":
                        int index = (int)keys[0];
                        IMapItem skinItem = (IMapItem)keys[1];
                        // A null skin item means the renderer's own map layer, so its map is used
                        // for the conversion.
                        if (skinItem == null)
                            skinItem = _mapLayer;
                        return GetChartRectangle(index, skinItem.Map, false);
                    case "KEYAT":
                        // A null second key means the hit test runs against the renderer's own map
                        // layer.
                        if (keys[1] == null)
                            return GetChartKeyAt((Point)keys[0], _mapLayer);
                        else
                            return GetChartKeyAt((Point)keys[0], (IMapMixin)keys[1]);
                    case "LEGEND_DEFAULT_TEXTS":
                        _layer.ReadLock();
                        ChartRendererData result = (ChartRendererData)keys[0];
                        // AdjustAutoTexts returns at once unless the flag is set. The flag is
                        // forced on here so the default texts are always filled in, then put back
                        // to the caller's value. The caller's object is changed in place and also
                        // returned.
                        bool oldValue = result.AdjustLegendAutomatically;
                        result.AdjustLegendAutomatically = true;
                        int columnCount = 2;
                        foreach (ChartDescription cd in result.PartialCharts)
                            columnCount += cd.ColumnIDs.Length;
                        AdjustAutoTexts(result);
                        result.AdjustLegendAutomatically = oldValue;
                        return result;
                }
                return null;
            } catch {
                _owner.RollbackTransaction();
                throw;
            } finally {
                _owner.CommitTransaction();
            }
        }


        /// <summary>
        /// Charts always have a rectangle, so layout code may call GetLayoutRectangle for any
        /// object.
        /// </summary>
        public bool SupportsRectangle { get { return true; } }

        public RectF GetLayoutRectangle(int objectIndex, IMapItem skinItem)
        {
            // Takes an unsorted object index, unlike the sorted index used by GetChartRectangle in
            // GetParameter.
            return GetChartRectangle_UnsortedIndex(objectIndex, skinItem.Map, false);
        }

        /// <summary>
        /// Registers this chart renderer for necessary events.
        /// </summary>
        private void RegisterEvents()
        {
            // Events concerning setup or deletion:
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.CentroidChanged);
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.GeometryChanged);
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _layer, EventHub.EventType.ObjectsChanged);
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.ObjectVisibilityChanged);

            // The following concern visualisation only (e.g. visibility of anchors does not
            // affect the visibility and positioning of the main objects.
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer, EventHub.EventType.AnchorsChanged);
            RegisterColumnEvents();
            // RendererDataChanged is fired by SetParameter on this renderer itself. Its two phases
            // drive the re-registration of column events in HandleDataChanged.
            EventHub.Register(new EventHub.Listener(this.HandleDataChanged), this, EventHub.EventType.RendererDataChanged);
            // Pen, brush and symbol events come from whichever individual renderer the map layer
            // has right now. HandleRenderersChanged moves these registrations when that renderer
            // is replaced.
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
            EventHub.Register(new EventHub.Listener(this.HandleRenderersChanged), _mapLayer, EventHub.EventType.RenderersChanged);
            EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), _layer, EventHub.EventType.NameChanged);
        }

        /// <summary>
        /// Registers this chart renderer for necessary events of the associated columns.
        /// </summary>
        private void RegisterColumnEvents()
        {
            // Every column used by any partial chart is watched. Value, extrema and sum changes go
            // to a redraw, and name changes go to a legend update. The list must match what
            // DeregisterColumnEvents walks, so it has to be read from the same _data.
            foreach (ChartDescription sd in _data.PartialCharts) {
                foreach (int colID in sd.ColumnIDs) {
                    Column c = _layer.GetColumnByID(colID) as Column;
                    EventHub.Register(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.DataChanged);
                    EventHub.Register(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.MaximumChanged);
                    EventHub.Register(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.MinimumChanged);
                    EventHub.Register(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.ColumnSumChanged);
                    EventHub.Register(new EventHub.Listener(this.HandlePotentialLegendUpdate), c, EventHub.EventType.NameChanged);
                }
            }
        }

        /// <summary>
        /// Deregisters this chart renderer for the necessary events.
        /// </summary>
        private void DeregisterEvents()
        {
            // Removes every registration this renderer holds, including the per-column ones, so
            // column IDs need not be walked on dispose.
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// Deregisters this chart renderer for the necessary events of the associated columns.
        /// </summary>
        private void DeregisterColumnEvents()
        {
            Column c;
            // Walks the current _data. It must run while _data still holds the old column set, or
            // the old columns would keep notifying this renderer.
            foreach (ChartDescription sd in _data.PartialCharts) {
                foreach (int colID in sd.ColumnIDs) {
                    c = _layer.GetColumnByID(colID) as Column;
                    EventHub.Deregister(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.DataChanged);
                    EventHub.Deregister(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.MaximumChanged);
                    EventHub.Deregister(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.MinimumChanged);
                    EventHub.Deregister(new EventHub.Listener(this.HandleEvents), c, EventHub.EventType.ColumnSumChanged);
                    EventHub.Deregister(new EventHub.Listener(this.HandlePotentialLegendUpdate), c, EventHub.EventType.NameChanged);
                }
            }
        }

        /// <summary>
        /// Called to register for required events (e.g. for IndividualRenderer.PenChanged).
        /// </summary>
        /// <param name="ta">The transaction during which the registration takes place, or null.</param>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="type">The message.</param>
        /// <param name="postEvent">True if this is the second part of the 2-phase registration process.</param>
        /// <param name="args">Event arguments (unused).</param>
        private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // In the first phase the old individual renderer is still attached, so listeners are
            // removed from it. In the second phase the new one is attached and gets the listeners.
            // Swapping the phases would leave listeners on the old renderer.
            if (!postEvent) {
                EventHub.Deregister(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Deregister(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                EventHub.Deregister(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            } else {
                EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                EventHub.Register(new EventHub.Listener(this.HandleEvents), _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            }
            // After re-registering, the change is also handled as an ordinary redraw event.
            this.HandleEvents(ta, sender, type, postEvent, args);
        }

        /// <summary>
        /// Handler for the RengererDataChanged event.
        /// </summary>
        /// <param name="ta">The transaction during which the registration takes place, or null.</param>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="type">The message.</param>
        /// <param name="postEvent">True if this is the second part of the 2-phase registration process.</param>
        /// <param name="args">Event arguments (unused).</param>
        private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // For ColumnsChanged, args holds the IDs of the changed columns. Array.IndexOf
            // compares boxed ints with Equals, so IDs match by value. Changes to columns this
            // renderer does not use are ignored, and null args are ignored as well.
            if (type == EventHub.EventType.ColumnsChanged) {
                if (args == null)
                    return;
                // Do nothing if the columns used in this renderer are not affected.
                bool foundMatch = false;
                foreach (ChartDescription sd in _data.PartialCharts) {
                    foreach (int colID in sd.ColumnIDs) {
                        if (Array.IndexOf(args, colID) >= 0) {
                            foundMatch = true;
                            break;
                        }
                    }
                    if (foundMatch)
                        break;
                }
                if (!foundMatch)
                    return;
            }
            // The pre-phase comes before _data is replaced and the post-phase after it.
            // Deregistering first and registering afterwards moves the column listeners from the
            // old set to the new set.
            if (!postEvent) {
                DeregisterColumnEvents();
            } else {
                RegisterColumnEvents();
            }
            // Cached maxima depend on the columns shown, so they are rebuilt on the next draw.
            _maxima = null;
            this.RedrawOnEvent(args);
            // This will also trigger a repaint of dependent MapLayers
            EventHub.FireEvent(ta, this, EventHub.EventType.SymbolRedrawn, postEvent, args);
        }

        /// <summary>
        /// Called when an event is send (e.g. a pen of the renderer has changed).
        /// </summary>
        /// <param name="ta">The transaction during which the registration takes place, or null.</param>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="type">The message.</param>
        /// <param name="postEvent">True if this is the second part of the 2-phase registration process.</param>
        /// <param name="args">Event arguments (unused).</param>
        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Shortcut for MapLayers that have been deleted
            if (_mapLayer == null ||
                _mapLayer.Deleted ||
                !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) ||
                _mapLayer.ActiveRenderer != this)
                return;

            // We only use special renderer events, not the ones to notify that we have done stuff
            if (type == EventHub.EventType.SymbolRedrawn)
                return;

            // Ignore individual events if we don't use the individual renderer
            if (sender is IndividualRenderer &&
                !UsesIndividualPens &&
                !UsesIndividualSymbols &&
                !UsesIndividualBrushes)
                return;

            // These events change the value range, which scales every chart on the layer. The
            // cached extrema are dropped, and args are cleared so RedrawOnEvent repaints the whole
            // map instead of only the objects that were hit.
            if (type == EventHub.EventType.ObjectVisibilityChanged ||
                type == EventHub.EventType.MaximumChanged ||
                type == EventHub.EventType.MinimumChanged ||
                type == EventHub.EventType.ColumnSumChanged
                ) {
                _maxima = _minima = null;
                args = null;
            }
            // Any other event redraws either the listed objects or, when there are no args,
            // everything.
            this.RedrawOnEvent(args);
            // Fire a SymbolsRedrawn event for dependent MapLayers
            EventHub.FireEvent(ta, this, EventHub.EventType.SymbolRedrawn, postEvent, args);
        }

        /// <summary>
        /// Called by HandleEvents to cause a redraw of the active objects.
        /// </summary>
        /// <param name="args">Optional arguments to indicate which objects are hit by a changed object.</param>
        public void RedrawOnEvent(object[] args)
        {
            // If we have only a few objects on a more or less local scale, we try to calculate the
            // exact chart sizes for the objects in question.
            // If we receive no indication that charts were changed, the entire effective rectangle
            // of the map is repainted.
            if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange) {
                // Exact per-chart rectangles are computed only when at most 25 objects are
                // affected. Wider ranges fall through to the full repaint below, which is cheaper
                // than many rectangle calculations.
                EventHub.ObjectRange ra = (EventHub.ObjectRange)args[0];
                if (ra.MaxSpan <= 25) {
                    // Padding is the largest label font size of all partial charts in layout
                    // units. Geospace sizes are converted first, so labels that stick out of the
                    // chart rectangle are repainted too.
                    float extraSize = 0;
                    foreach (ChartDescription cd in _data.PartialCharts) {
                        FontDescription fd = cd.LabelFont;
                        if (fd.Fixation == SizeFixationType.Geo) {
                            extraSize = Math.Max((float)_mapLayer.Map.GeoToLayout(fd.Size), extraSize);
                        } else {
                            extraSize = Math.Max(fd.Size, extraSize);
                        }
                    }
                    foreach (int index in ra.UnsortedIndices(_layer)) {
                        // The last argument asks for the rectangle including its labels.
                        RectF rect = GetChartRectangle_UnsortedIndex(index, _mapLayer.Map, true);

                        // The y axis points up here: Top is larger than Bottom. So the rectangle
                        // grows by adding to Top and subtracting from Bottom. For example, Top 50,
                        // Bottom 10 and padding 4 give Top 54, Bottom 6.
                        rect.Left = rect.Left - extraSize;
                        rect.Right = rect.Right + extraSize;
                        rect.Top = rect.Top + extraSize;
                        rect.Bottom = rect.Bottom - extraSize;
                        _mapLayer.AddRedrawRectangle(rect, false);
                    }
                    return;
                }
            }
            // Left and Bottom at minus infinity, Right and Top at plus infinity. This repaints the
            // whole map.
            _mapLayer.AddRedrawRectangle(new RectF(float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity), false);
            return;
        }

        public void Destroy()
        {
            // Cached extrema are released before Dispose clears _data.
            this.UncacheExtrema();
            this.Dispose();
        }

        /// <summary>
        /// Adjusts the legend title and subtitle according to the current data.
        /// </summary>
        private void AdjustAutoTexts(ChartRendererData crd)
        {
            // Texts are only touched when automatic legend adjustment is on. Callers that want
            // defaults anyway set the flag for the duration of the call.
            if (!crd.AdjustLegendAutomatically)
                return;
            // The title follows the layer name and the subtitle is cleared. Each caption takes its
            // column's current name, or "" when the column ID no longer resolves.
            crd.LegendTitle = _layer.Name;
            crd.LegendSubtitle = "";
            for (int i = 0; i < crd.PartialCharts.Length; i++) {
                // Captions are allocated to match the column IDs when there are none yet.
                if (crd.PartialCharts[i].ColumnCaptions == null)
                    crd.PartialCharts[i].ColumnCaptions = new string[crd.PartialCharts[i].ColumnIDs.Length];
                for (int j = 0; j < crd.PartialCharts[i].ColumnCaptions.Length; j++) {
                    IColumn column = _layer.GetColumnByID(crd.PartialCharts[i].ColumnIDs[j]);
                    if (column == null) {
                        crd.PartialCharts[i].ColumnCaptions[j] = "";
                    } else {
                        crd.PartialCharts[i].ColumnCaptions[j] = column.Name;
                    }

                }
            }
        }

        /// <summary>
        /// Sets a parameter for this backend renderer.
        /// </summary>
        /// <param name="paramKey">The key for identifying the parameter that shall be set.</param>
        /// <param name="parameters">The parameters to set.  These depend on the kind of parameter
        /// that is supposed to be addressed.</param>
        public void SetParameter(string paramKey, params object[] parameters)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // A named transaction, so that the change shows up as one undoable formatting step.
            Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
            try {
                _owner.WriteLock(ta);
                // The pre-phase of RendererDataChanged has to fire while _data is still the old
                // value, so listeners leave the old columns. The post-phase after the switch lets
                // them attach to the new ones.
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
                switch (paramKey) {
                    case "DATA":
                        // The old state is recorded before _data is replaced, so an undo restores
                        // it.
                        ta.SaveObjectMemento(this);
                        UncacheExtrema();
                        // A deep copy is stored, so later edits to the caller's object do not
                        // reach the renderer.
                        _data = ((ChartRendererData)parameters[0]).DeepClone();
                        for (int i = 0; i < _data.PartialCharts.Length; i++) {
                            // Brushes, symbols and captions are kept at exactly one entry per
                            // column ID. Missing entries get defaults and surplus entries are cut
                            // off. For example, 2 brushes with 4 column IDs keep both brushes and
                            // add 2 default brushes. 5 brushes with 3 IDs keep the first 3.
                            if (_data.PartialCharts[i].Brushes.Length != _data.PartialCharts[i].ColumnIDs.Length) {
                                BrushDescription[] bd = new BrushDescription[_data.PartialCharts[i].ColumnIDs.Length];
                                Array.Copy(_data.PartialCharts[i].Brushes, bd, Math.Min(_data.PartialCharts[i].Brushes.Length, bd.Length));
                                for (int j = _data.PartialCharts[i].Brushes.Length; j < bd.Length; j++) {
                                    bd[j] = BrushDescription.CreateDefault();
                                }
                                _data.PartialCharts[i].Brushes = bd;
                            }
                            if (_data.PartialCharts[i].Symbols.Length != _data.PartialCharts[i].ColumnIDs.Length) {
                                SymbolDescription[] sd = new SymbolDescription[_data.PartialCharts[i].ColumnIDs.Length];
                                Array.Copy(_data.PartialCharts[i].Symbols, sd, Math.Min(_data.PartialCharts[i].Symbols.Length, sd.Length));
                                for (int j = _data.PartialCharts[i].Symbols.Length; j < sd.Length; j++) {
                                    sd[j] = SymbolDescription.CreateDefault();
                                }
                                _data.PartialCharts[i].Symbols = sd;
                            }
                            // On a layout, symbol and label font sizes are brought to the fixation
                            // the map layer requires.
                            if (_owner is Layout) {
                                for (int j = 0; j < _data.PartialCharts[i].Symbols.Length; j++) {
                                    _mapLayer.AdjustFixation(ref _data.PartialCharts[i].Symbols[j]);
                                }
                                _mapLayer.AdjustFixation(ref _data.PartialCharts[i].LabelFont);
                            }
                            if (_data.PartialCharts[i].ColumnCaptions.Length != _data.PartialCharts[i].ColumnIDs.Length) {
                                string[] columnCaptions = new string[_data.PartialCharts[i].ColumnIDs.Length];
                                Array.Copy(_data.PartialCharts[i].ColumnCaptions, columnCaptions, Math.Min(_data.PartialCharts[i].ColumnCaptions.Length, columnCaptions.Length));
                                for (int j = _data.PartialCharts[i].ColumnCaptions.Length; j < columnCaptions.Length; j++) {
                                    columnCaptions[j] = "";
                                }
                                _data.PartialCharts[i].ColumnCaptions = columnCaptions;
                            }
                            //remove newlines from colum captions, else there are errors rendering the csv file
                            for (int j = 0; j < _data.PartialCharts[i].ColumnCaptions.Length; j++)
                            {
                                // Line breaks in captions become spaces, because a caption with a
                                // newline breaks the CSV output.
                                if (_data.PartialCharts[i].ColumnCaptions[j].IndexOf('\n') >= 0)
                                {
                                    _data.PartialCharts[i].ColumnCaptions[j] = _data.PartialCharts[i].ColumnCaptions[j].Replace('\n', ' ');
                                }
                            }
                        }
                        // Runs after the captions were resized, so every column ID has a slot to
                        // fill.
                        if (_data.AdjustLegendAutomatically)
                            AdjustAutoTexts(_data);
                        break;
                }
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
            } catch {
                _owner.RollbackTransaction();
                throw;
            } finally {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Reads the renderer's type.
        /// </summary>
        public ushort Type { get { return 11; } }

        /// <summary>
        /// Reads the referring map layer back-link.
        /// </summary>
        public IMapLayer MapLayer { get { return this._mapLayer; } }

        /// <summary>
        /// The referenced layer (as for example a pie chart renderer may have)
        /// </summary>
        public ILayer ReferencedLayer { get { return null; } }
        #endregion public methods

        #region undo/redo
        /// <summary>
        /// Creates a memento that contains the description of the renderer's state at the time this
        /// method is called.
        /// </summary>
        /// <returns>The memento object created.</returns>
        public IMemento CreateMemento()
        {
            // A deep copy, so later edits to _data cannot change the recorded state.
            return new Memento { Data = this._data.DeepClone() };
        }

        /// <summary>
        /// Retrieves the objects that this subject would reference if it was restored to the state
        /// in the memento.  Used for reference counting.
        /// </summary>
        /// <param name="memento">The memento to examine.</param>
        /// <param name="changes">A dictionary mapping object keys to changes (+1, -1) in reference
        /// count.  Objects not in current use may be mapped to zero changes.</param>
        public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
        }

        /// <summary>
        /// Restores the renderer's state to that in the memento passed.
        /// </summary>
        /// <param name="memento">The previously created memento to restore state from.</param>
        public void RestoreState(IMemento memento)
        {
            // The memento's data is adopted directly. The extrema cache is dropped because it may
            // belong to other columns.
            _data = ((Memento)memento).Data;
            UncacheExtrema();
        }

        /// <summary>
        /// The renderer keeps no raw undo blocks in the project file, so no block code has a base
        /// offset.
        /// </summary>
        public long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Undo snapshot of the renderer data.
        /// </summary>
        private class Memento : IMemento
        {
            public ChartRendererData Data;

            public int MemorySize
            {
                get
                {
                    int size = 256;
                    if (Data.PartialCharts != null)
                        size += Data.PartialCharts.Length * 256;
                    return size;
                }
            }
        }
        #endregion undo/redo

        #region io
        /// <summary>
        /// Is called to finish importing of the renderer.
        /// </summary>
        public void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
        {
            // Bound symbol keys from the imported file are mapped to their new resource keys. A
            // key missing from keyRewriteTable throws KeyNotFoundException.
            for (int i = 0; i < _data.PartialCharts.Length; i++) {
                for (int j = 0; j < _data.PartialCharts[i].Symbols.Length; j++) {
                    if (_data.PartialCharts[i].Symbols[j].IsBound) {
                        _data.PartialCharts[i].Symbols[j].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[Tools.GetIntKey(_data.PartialCharts[i].Symbols[j].SymbolKey)]);
                    }
                }
            }
        }

        /// <summary>
        /// Exports resources of this renderer just after everything has been exported.
        /// </summary>
        /// <param name="destination">The destination stream to check for already exported resources,
        /// or null if export is only tested. In the latter case nothing is exported at all.</param>
        /// <param name="exportedKeyTable"></param>
        /// <param name="exportHints">Some object this renderer will need for the following export
        /// of blocks.</param>
        /// <param name="exportedMembers"></param>
        public void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<IProjectMember> exportedMembers)
        {
            exportHints = null;
            // With no destination the export is only tested. Nothing is bound or written, and the
            // hints stay null.
            if (destination == null)
                return;
            for (int i = 0; i < _data.PartialCharts.Length; i++) {
                for (int j = 0; j < _data.PartialCharts[i].Symbols.Length; j++) {
                    if (!_data.PartialCharts[i].Symbols[j].IsBound) {
                        // Unbound symbols are bound to the project first, so they have a resource
                        // key that can be exported. This changes _data.
                        _owner.Project.BindSymbol(ref _data.PartialCharts[i].Symbols[j]);
                    }
                    // exportedKeyTable collects keys already written, so a symbol shared by
                    // several charts or renderers is exported only once.
                    if (!exportedKeyTable.ContainsKey(_data.PartialCharts[i].Symbols[j].SymbolKey)) {
                        ((Project)_owner.Project).ExportResource(_data.PartialCharts[i].Symbols[j].SymbolKey, destination);
                        exportedKeyTable[_data.PartialCharts[i].Symbols[j].SymbolKey] = null;
                        if (exportedMembers != null)
                            exportedMembers.Add(_owner.Project.GetResource(_data.PartialCharts[i].Symbols[j].SymbolKey));
                    }
                }
            }
        }

        /// <summary>
        /// Exports the renderer's blocks directly after the object blocks.
        /// </summary>
        /// <param name="destination">The destination stream to check for already exported resources,
        /// or null if export is only tested. In the latter case nothing is exported at all.</param>
        /// <param name="objectOrder">An IList containing the order of the objects in the file
        /// (the renderer should make use of keys in the file, object there are referenced in the
        /// renderer).</param>
        /// <param name="exportHints">Some object this renderer has created in ExportResources.</param>
        public void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints)
        {

        }

        /// <summary>
        /// Is called to get a duplicate of a block of the renderer (for copying a file).
        /// </summary>
        /// <param name="copiedRenderer">The renderer object being copied. Blocks must
        /// remain uncopied in the renderer if this parameter is not null as the information is needed.</param>
        /// <param name="objectOrder">A list containing the order of the objects in the file
        /// (the renderer should make use of keys in the file, object there are referenced in the
        /// renderer).</param>
        /// <param name="exportHints">Some objects this renderer created in ExportResources for use in ExportBlocks.</param>
        public void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints)
        {

        }

        /// <summary>
        /// Adjusts the size and label fixation of the renderer to make it either
        /// layout- or geospace-dependent.
        /// </summary>
        /// <param name="pensAreLayout">True if the pen's width should be layout-dependent, false if it should be
        /// geospace-dependent. If necessary, pens are copied and the clone is modified instead.</param>
        /// <param name="symbolsAreLayout">True if symbols are supposed to have visual style type layout-dependent,
        /// false if symbols are supposed to have visual style type geospace-dependent. If necessary, symbols are copied and modified instead.</param>
        /// <param name="fontsAreLayout">True if font sizes should be layout-dependent, false if it should be
        /// geospace-dependent.</param>
        /// <param name="ta">If not null, the old state of the renderer will be recorded in the transaction.</param>
        public void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
        {
            for (int i = 0; i < _data.PartialCharts.Length; i++) {
                if (symbolsAreLayout) {
                    // Layout-dependent symbols use Screen fixation. The maximum chart size is
                    // converted with the current map scale whenever the fixation changes, so the
                    // chart keeps its visible size. A memento is saved before each change, but
                    // only when a transaction is given.
                    if (_data.PartialCharts[i].SizeFixation != SizeFixationType.Pixel) {
                        if (ta != null)
                            ta.SaveObjectMemento(this);
                        _data.PartialCharts[i].MaximumChartSize = (float)_mapLayer.Map.GeoToLayout(_data.PartialCharts[i].MaximumChartSize);
                        _data.PartialCharts[i].SizeFixation = SizeFixationType.Pixel;
                    }
                } else {
                    if (_data.PartialCharts[i].SizeFixation != SizeFixationType.Geo) {
                        if (ta != null)
                            ta.SaveObjectMemento(this);
                        _data.PartialCharts[i].MaximumChartSize = (float)_mapLayer.Map.LayoutToGeo(_data.PartialCharts[i].MaximumChartSize);
                        _data.PartialCharts[i].SizeFixation = SizeFixationType.Geo;
                    }
                }
                // Label fonts are converted the same way as the chart size.
                if (fontsAreLayout) {
                    if (_data.PartialCharts[i].LabelFont.Fixation != SizeFixationType.Pixel) {
                        if (ta != null)
                            ta.SaveObjectMemento(this);
                        _data.PartialCharts[i].LabelFont.Size = (float)_mapLayer.Map.GeoToLayout(_data.PartialCharts[i].LabelFont.Size);
                        _data.PartialCharts[i].LabelFont.Fixation = SizeFixationType.Pixel;
                    }
                } else {
                    if (_data.PartialCharts[i].LabelFont.Fixation != SizeFixationType.Geo) {
                        if (ta != null)
                            ta.SaveObjectMemento(this);
                        _data.PartialCharts[i].LabelFont.Size = (float)_mapLayer.Map.LayoutToGeo(_data.PartialCharts[i].LabelFont.Size);
                        _data.PartialCharts[i].LabelFont.Fixation = SizeFixationType.Geo;
                    }
                }
            }
        }

        /// <summary>
        /// Called when a message with which the legend may want to update itself
        /// is received, checks if there was interest in a legend update and updates
        /// the legend if appropriate.
        /// </summary>
        /// <param name="ta">The transaction during which the registration takes place, or null.</param>
        /// <param name="sender">The sender of the message.</param>
        /// <param name="type">The message.</param>
        /// <param name="postEvent">True if this is the second part of the 2-phase registration process.</param>
        /// <param name="args">Event arguments (unused).</param>
        private void HandlePotentialLegendUpdate(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Only the post-phase is acted on, when the new names are already in place.
            if (postEvent)
                this.LegendUpdate();
        }

        /// <summary>
        /// Called to check whether the legend could change.
        /// If the renderer has automatic legend adjustments, these are updated.
        /// Then true is returned to indicate the legend could have changed.
        /// </summary>
        /// <returns>True if a LegendSettingsChanged event was fired, which means
        /// the legend should be redrawn.</returns>
        public bool LegendUpdate()
        {
            // Texts are refreshed between the two phases of LegendSettingsChanged, so the legend
            // sees the old texts before and the new ones after. Without automatic adjustment the
            // legend texts are fixed and nothing fires.
            if (_data.AdjustLegendAutomatically) {
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
                AdjustAutoTexts(_data);
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
                return true;
            }
            return false;
        }
        #endregion io

        #region IDisposable Members and destructor
        /// <summary>
        /// Deregisters all events and releases the renderer's data.
        /// </summary>
        public void Dispose()
        {
            // Events are removed before _data is cleared. The flag then makes GetParameter and
            // SetParameter throw.
            this.DeregisterEvents();
            _data = null;
            _disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes the renderer object.
        /// </summary>
        ~ChartRenderer()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            if (!_disposed)
                Dispose();
        }
        #endregion IDisposable Members and destructor

        #region private helper methods
        /// <summary>
        /// Calculates the rectangle of the y-axis labels.
        /// </summary>
        /// <param name="chartRectangle">The chart's enclosing rectangle.</param>
        /// <param name="cd">The partial chart.</param>
        /// <param name="chartSize">The chart's total size (width and height equal).</param>
        /// <param name="fd"></param>
        /// <returns>The enclosing rectangle of the y-axis labels.</returns>
        private RectF GetYAxisLabelRectangle(RectF chartRectangle, ref ChartDescription cd, float chartSize, FontDescription fd)
        {
            // A wide sample number stands in for the longest y-axis label. East-facing charts draw
            // their labels rotated by 315 degrees at the bottom left corner. Other charts draw
            // them to the left of the chart.
            switch (cd.FaceDirection) {
                case ChartFaceDirection.Right:
                    return DrawManager.GetLayoutTextBoundingRect(new PointF(chartRectangle.Left, chartRectangle.Bottom - 0.05f * chartSize), 315, "123.456.789",
                                                                 ContentAlignment.BottomLeft, fd);
                case ChartFaceDirection.Left:
                default:
                    return DrawManager.GetLayoutTextBoundingRect(new PointF(chartRectangle.Left - 0.05f * chartSize, chartRectangle.Bottom), 0, "123.456.789",
                                                                 ContentAlignment.MiddleLeft, fd);
            }
        }

        /// <summary>
        /// Calculates the enclosing rectangle of a chart with its captions.
        /// </summary>
        /// <param name="chartRectangle">The chart's enclosing rectangle.</param>
        /// <param name="cd">The sub-chart.</param>
        /// <param name="chartSize">The chart's total size (width and height equal).</param>
        /// <param name="withPrefix">Flags whether the labels contain a colour box prefix.</param>
        /// <param name="valueCount">The number of values in the chart.</param>
        /// <param name="objIndex">Index of the data object for column value updates in the legend.</param>
        /// <param name="columns">The Column objects for name updates in the legend, or null for captions only.</param>
        /// <param name="transformation"></param>
        /// <returns>The enclosing rectangle.</returns>
        private RectF GetChartLabelRectangle(RectF chartRectangle, ref ChartDescription cd, float chartSize, bool withPrefix, int valueCount, int objIndex, Column[] columns, Transformation transformation)
        {
            RectF result = chartRectangle;

            if (cd.XAxisLabelType != ChartLabelType.None)
                result = result.CombineL(GetChartAxisLabelRectangle(chartRectangle, ref cd, chartSize, withPrefix, valueCount, objIndex, columns, transformation));
            FontDescription fd = cd.LabelFont;
            // A copy of the label font is turned into layout units with the given transformation,
            // so every later size is in layout units.
            if (fd.Fixation == SizeFixationType.Geo) {
                fd.Size = (float)Map.GeoToLayout(transformation, fd.Size);
                fd.Fixation = SizeFixationType.Pixel;
            }

            // A line step of size / 0.9. For example, a 9 point font gives a 10 unit line, and 4
            // values give a label block 40 high.
            float size = fd.Size / 0.9f;
            float totalSize = valueCount * size;
            if (cd.DrawYAxis) {
                result = result.CombineL(GetYAxisLabelRectangle(chartRectangle, ref cd, chartSize, fd));
            }
            if (cd.LabelType != ChartLabelType.None) {
                PointF p = PointF.Empty;
                switch (cd.LabelPosition) {
                    case ChartLabelPosition.Bottom:
                        // Label anchors sit at 10 % of the chart size from the edge. East and West
                        // labels are centred vertically on the rectangle gathered so far.
                        p.X = result.Left;
                        p.Y = result.Bottom - 0.1f * chartSize;
                        break;
                    case ChartLabelPosition.Right:
                        p.X = result.Right + 0.1f * chartSize;
                        p.Y = 0.5f * (result.Top + result.Bottom);
                        p.Y += 0.5f * totalSize;
                        break;
                    case ChartLabelPosition.Top:
                        p.X = result.Left;
                        p.Y = result.Top + 0.1f * chartSize + totalSize;
                        break;
                    case ChartLabelPosition.Left:
                        p.X = result.Left - 0.1f * chartSize;
                        p.Y = 0.5f * (result.Top + result.Bottom);
                        p.Y += 0.5f * totalSize;
                        if (withPrefix)
                            p.X -= size;
                        break;
                }
                // The colour box is a square one line high, spanning the whole label block. The
                // text then starts a tenth of a line past it, on the side away from the box.
                if (withPrefix) {
                    result = result.CombineL(new RectF(p.X, p.Y, p.X + size, p.Y - totalSize));
                    if (cd.LabelPosition == ChartLabelPosition.Left)
                        p.X -= 0.1f * size;
                    else
                        p.X += 1.1f * size;
                }
                for (int i = 0; i < valueCount; i++) {
                    string text;
                    // Captions fall back from the stored caption to the column name, and then to
                    // the value index. Value labels become "" when no column is given.
                    if (cd.LabelType == ChartLabelType.Captions) {
                        if (cd.ColumnCaptions != null && cd.ColumnCaptions.Length > i && cd.ColumnCaptions[i] != null) {
                            text = cd.ColumnCaptions[i];
                        } else if (columns != null && columns.Length > i && columns[i] != null) {
                            text = columns[i].Name;
                        } else {
                            text = i.ToString();
                        }
                    } else {
                        if (columns != null && columns.Length > i && columns[i] != null) {
                            text = GetFormattedColumnValue(columns[i], objIndex);
                        } else {
                            text = "";
                        }
                    }
                    // Line i is centred half a line below its top. For p.Y 100 and a line of 10,
                    // the lines sit at 95, 85, 75 and so on, going downward.
                    Point pp = new Point((int)Math.Round(p.X), (int)Math.Round(p.Y - (i + 0.5f) * size));
                    // West labels are anchored with MiddleLeft and all other labels with
                    // MiddleRight.
                    if (cd.LabelPosition == ChartLabelPosition.Left)
                        result = result.CombineL(DrawManager.GetLayoutTextBoundingRect(pp, 0, text, ContentAlignment.MiddleLeft, fd));
                    else
                        result = result.CombineL(DrawManager.GetLayoutTextBoundingRect(pp, 0, text, ContentAlignment.MiddleRight, fd));
                }
            }
            return result;
        }
        #endregion private helper methods
    }
}
