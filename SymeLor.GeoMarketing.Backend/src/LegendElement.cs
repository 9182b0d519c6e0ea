/*
 * Represents a map layer's legend as a layout element whose geometry, styling and text live mostly
 * outside the element. The rectangle, brush, pen and shadow are read from and written to the
 * connected map layer, while title, subtitle, fonts, entries and column settings are forwarded to
 * that layer's active renderer. Almost every public member follows one pattern: reject a disposed
 * element, open a transaction on the owner, take a read lock for getters or a write lock under a
 * named transaction for setters, delegate, roll back and rethrow on failure, and commit in the
 * finally block. Persistence is a fixed 17-byte record written by StoreTo and read back by Load,
 * which reconnects to the layer through map and layer keys. The static helpers build '#'-separated
 * entry texts from category ranges and lay those entries out as aligned cells in columns, with
 * title and subtitle slots.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// This class implements <see cref="SymeLor.GeoMarketing.Interfaces.ILegendElement"/>
    /// </summary>
    public class LegendElement : FilledLayoutElement, ILegendElement
    {
        /// <summary>
        /// The connected layer, or null when the element was loaded without its map or has not been
        /// connected yet. Rectangle, Pen, Shadow and Draw check it for null, while the
        /// renderer-backed members, Brush, StoreTo, OptimizeSize and SetKey dereference it directly
        /// and so need a connected element.
        /// </summary>
        private MapLayer _mapLayer;

        #region Legend NIY stuff
        /// <summary>
        /// Builds a legend attached to mapLayer. The layout is taken from the layer's map, and the
        /// layer's current legend rectangle becomes the starting rectangle. The constructor does
        /// not call mapLayer.Connect; LoadAndConnect and SetKey make that call separately.
        /// </summary>
        public LegendElement(MapLayer mapLayer, GroupElement group, int key)
            : base((Layout)((ILayoutElement)mapLayer.Map).Layout, group, LayoutElementType.Legend, mapLayer.LegendRectangle, key, -1)
        {
            _mapLayer = mapLayer;
        }

        /// <summary>
        /// Builds an unconnected legend in the given layout. Its rectangle is an inverted
        /// placeholder made of int.MaxValue and int.MinValue, the same value GetItemTextBounds
        /// returns for an entry without an area. Connect can attach a layer later.
        /// </summary>
        public LegendElement(Layout layout, GroupElement group, int key)
            : base(layout, group, LayoutElementType.Legend, new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue), key, -1)
        {
            _mapLayer = null;
        }
        /// <summary>
        /// Reads exactly three Int32 values, in the order StoreTo writes them after its type byte
        /// and fixed integer: the element key, the key of the map element, and the key of the layer
        /// inside that map. The stream must already be positioned on the element key.
        /// </summary>
        public static LegendElement Load(ProjectMember owner, GroupElement group, BinaryReader br)
        {
            int key = br.ReadInt32();
            int mapKey = br.ReadInt32();
            int mapLayerKey = br.ReadInt32();
            return LoadAndConnect(owner, group, key, mapKey, mapLayerKey);
        }
        
        /// <summary>
        /// Resolves the stored keys against the owning layout. The owner must be a Layout, and the
        /// element found under mapKey must be a Map or the cast throws. There are three outcomes:
        /// if map and layer are found, a connected legend is returned that the layer also knows
        /// about; if the map is found but has no layer with mapLayerKey, null is returned; if no
        /// map is found under mapKey, an unconnected legend with the placeholder rectangle is
        /// returned.
        /// </summary>
        private static LegendElement LoadAndConnect(ProjectMember owner, GroupElement group, int key, int mapKey, int mapLayerKey)
        {
            Map map = (Map)((Layout)owner).FindElement(mapKey);
            if (map != null)
            {
                // Linear search over the map's layers; the first layer whose key matches is used.
                foreach (MapLayer ml in map.MapLayers)
                {
                    if (ml.Key == mapLayerKey)
                    {
                        LegendElement le = new LegendElement(ml, group, key);
                        // Registers the new legend on the layer side too, so the link runs both
                        // ways before the element is returned.
                        ml.Connect(le);
                        return le;
                    }
                }
                // The map exists, but none of its layers carries mapLayerKey, so the caller
                // receives null instead of an element.
                return null;
            }
            else
            {
                // No map was found under mapKey. The element is kept in the layout unconnected,
                // where UpdateLegendConnection will delete it when called.
                return new LegendElement((Layout)owner, group, key);
            }
        }
        
        /// <summary>
        /// Area of the subtitle, taken from slot 1 of the bounds array that the renderer computes
        /// for the current Rectangle. Slot 0 holds the title and the slots from 2 on hold the
        /// entries.
        /// </summary>
        public RECTANGLE SubtitleBounds
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    // A read lock is enough because nothing is modified. The finally block commits
                    // the transaction on every exit path, after RollbackTransaction when an
                    // exception occurred.
                    _owner.ReadLock(t);
                    // Rectangle opens its own transaction through the same owner while this one is
                    // still open.
                    RECTANGLE[] areas = ((IBackendRenderer)_mapLayer.ActiveRenderer).GetLegendBounds(Rectangle);
                    return areas[1];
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
            }
        }

        /// <summary>
        /// Hit test in layout coordinates. It returns codes that GetItemTextBounds accepts: -2 for
        /// the title, -3 for the subtitle, the entry index for an entry, and -1 when nothing is
        /// hit. The title is tested first, so a point inside both the title and the subtitle yields
        /// -2; among entries, the lowest index wins.
        /// </summary>
        public int GetBoundIndexAt(System.Drawing.Point layoutPosition)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction(null);//public method
            try
            {
                _owner.ReadLock(t);
                RECTANGLE[] items = ((IBackendRenderer)_mapLayer.ActiveRenderer).GetLegendBounds(Rectangle);
                if(items[0].IsPointInsideL(layoutPosition))
                    return -2;
                if(items[1].IsPointInsideL(layoutPosition))
                    return -3;
                // Entries start at slot 2, so a hit in items[4] returns entry index 2, and
                // GetItemTextBounds(2) maps it back to items[4].
                for(int i = 2; i < items.Length; i++)
                    if(items[i].IsPointInsideL(layoutPosition))
                        return i - 2;
                // Reached for points outside every area, including points inside the legend frame
                // but between texts.
                return -1;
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
        }

        /// <summary>
        /// Gets or sets of the text of the title entry
        /// </summary>
        public string Title
        {
            // The title text is read from the layer's active renderer on each call; the element
            // keeps no copy.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);                
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendTitle;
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
            }
            // Writes need a write lock and a named transaction. An exception from the renderer
            // rolls the transaction back before it is rethrown.
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendTitle");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendTitle = value;                    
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
            }
        }

        /// <summary>
        /// Gets or sets the font of the subtitle.
        /// </summary>
        public FontDescription SubtitleFont
        {
            // Font descriptions, like the texts, are held by the renderer; the getter returns
            // whatever the renderer reports.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendSubtitleFont;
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
            }
            // No check is made here; the value reaches the renderer exactly as given, null
            // included.
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendSubtitleFont");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendSubtitleFont = value;         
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
            }
        }

        /// <summary>
        /// Gets the area of an entry of the legend
        /// </summary>
        /// <param name="itemIndex">index of entry</param>
        /// <returns>RECTANGLE area of entry</returns>
        public RECTANGLE GetItemTextBounds(int itemIndex)
        {
            // Accepts the same codes GetBoundIndexAt produces. -2 and -3 are routed to TitleBounds
            // and SubtitleBounds, which open their own transactions, before this method opens one.
            // Any other negative index, including -1, returns the inverted placeholder rectangle.
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            if (itemIndex == -2)
                return this.TitleBounds;
            else if (itemIndex == -3)
                return this.SubtitleBounds;
            else if (itemIndex < 0)
                return new RECTANGLE(int.MaxValue, int.MinValue,int.MinValue, int.MaxValue);
            Transaction t = _owner.StartAndGetTransaction(null);//public method
            try
            {
                _owner.ReadLock(t);
                RECTANGLE[] areas = ((IBackendRenderer)_mapLayer.ActiveRenderer).GetLegendBounds(Rectangle);
                // Index past the last entry. With 5 areas (title, subtitle and three entries),
                // itemIndex 3 gives 3 + 2 = 5, which is not a valid slot, so the placeholder is
                // returned instead of raising an exception.
                if(itemIndex + 2 >= areas.Length)
                    return new RECTANGLE(int.MaxValue, int.MinValue,int.MinValue, int.MaxValue);
                // Entries are offset by two, past the title and subtitle slots.
                return areas[itemIndex+2];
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
        }

        /// <summary>
        /// Gets title RECTANGLE area of the legend
        /// </summary>
        public RECTANGLE TitleBounds
        {
            // Slot 0 of the renderer's bounds array, computed for the current Rectangle.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    RECTANGLE[] areas = ((IBackendRenderer)_mapLayer.ActiveRenderer).GetLegendBounds(Rectangle);
                    return areas[0];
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
            }
        }

        /// <summary>
        /// Gets or sets the font of the title
        /// </summary>
        public FontDescription TitleFont
        {
            // Reads the title font from the renderer on each call, under a read lock.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendTitleFont;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendTitleFont");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendTitleFont = value;         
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
            }
        }

        /// <summary>
        /// Gets the text of an entry at the given index
        /// </summary>
        /// <param name="index">the entry index</param>
        /// <returns>The string</returns>
        public string GetItem(int index)
        {
            // The entry index is passed to the renderer as is. No range check is made here, so
            // indexes outside 0 to ItemCount - 1 are handled by the renderer.
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction(null);//public method
            try
            {
                _owner.ReadLock(t);
                return ((IBackendRenderer)_mapLayer.ActiveRenderer).GetLegendItem(index);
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
        }
        
        /// <summary>
        /// Sets the text of an entry at the given index
        /// </summary>
        /// <param name="index">the entry index</param>
        /// <param name="newText">the text to set</param>
        public void SetItem(int index, string newText)
        {
            // Overwrites one entry text under a write lock. Texts in the form UpdateLegendAutoText
            // builds contain '#' separators, which MeasureLegend splits into cells.
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction("TA_SetLegendItem");//public method
            try
            {
                _owner.WriteLock(t);
                ((IBackendRenderer)_mapLayer.ActiveRenderer).SetLegendItem(index, newText);         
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
        }
        
        /// <summary>
        /// Gets The entry count of the legend
        /// </summary>
        public int ItemCount
        {
            // Count of entries as reported by the renderer, read under a read lock.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendItemCount;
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
            }
        }

        /// <summary>
        /// Gets the map layer to which the legend belongs.
        /// </summary>
        public IMapLayer MapLayer
        {
            // Returns the connected layer without a transaction or lock, or null when the element
            // is unconnected.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                return _mapLayer;
            }
        }

        /// <summary>
        /// Gets or sets of the text of the subtitle entry
        /// </summary>
        public string Subtitle
        {
            // Subtitle text as held by the renderer. UpdateLegendAutoText produces the layer name
            // as its subtitle.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendSubtitle;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendSubtitle = value;                    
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
            }
        }
        /// <summary>
        /// Gets or sets The coulmn count of the entry area
        /// </summary>
        public int Columns
        {
            // Column count held by the renderer. When given a column count larger than the entry
            // count, MeasureLegend clamps it to the entry count, with a minimum of 1.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendColumns;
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
            }
            // Passed through without a range check, so zero or negative values reach the renderer
            // unchanged.
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendColumns");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendColumns = value;         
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
            }
        }

        /// <summary>
        /// Gets or sets the font of the entries
        /// </summary>
        public FontDescription ItemFont
        {
            // Font used for entry cells; MeasureLegend measures every cell width with the item
            // font it receives.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendItemFont;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendItemFont");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).LegendItemFont = value;    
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
            }
        }

        /// <summary>
        /// Gets or sets all fonts of the legendan array of FontDescription
        /// </summary>
        /// <remarks>This array contains the class ong the following indexed members:
        /// <list type="table">
        /// <item>
        /// <term>Index = 0. </term>
        /// <description>The font of the legend titel</description>
        /// </item>
        /// <item>
        /// <term>Index = 1. </term>
        /// <description>The font of the legend subtitle</description>
        /// </item>
        /// <item>
        /// <term>Index ≥ 2. </term>
        /// <description>The font of the legend entries</description>
        /// </item>
        /// </list>
        /// </remarks>
        public FontDescription[] FontList
        {
            // Reads the whole font array from the renderer in one locked call, so all fonts come
            // from the same read.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).FontList;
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
            }
            // Replaces the renderer's font array in one write-locked step instead of using one
            // transaction per font.
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendFontList");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).FontList = value;         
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
            }
        }

        /// <summary>
        /// Gets or sets whether The entry area is adjusted to fit exactly the map.
        /// </summary>
        public bool AdjustAutomatically
        {
            // Flag stored on the renderer; this element only reads and writes it.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).AdjustLegendAutomatically;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).AdjustLegendAutomatically = value;         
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
            }
        }

        /// <summary>
        /// Gets or sets The flag that indicates whether legend items are marked with a number
        /// </summary>
        public bool ShowObjectCount
        {
            // Flag read from the renderer under a read lock.
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return ((IBackendRenderer)_mapLayer.ActiveRenderer).ShowLegendObjectCount;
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
            }
            // Stored by the renderer under the transaction named TA_SetShowLegendObjectCount.
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_SetShowLegendObjectCount");//public method
                try
                {
                    _owner.WriteLock(t);
                    ((IBackendRenderer)_mapLayer.ActiveRenderer).ShowLegendObjectCount = value;         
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
            }
        }
        #endregion Legend NIY stuff

        #region Memento

        /// <summary>
        /// Snapshot used by CreateMemento and RestoreState. It holds only the group and the
        /// hyperlink, so the rectangle, styling and legend text are not part of it.
        /// </summary>
        private class Memento : IMemento
        {
            public int MemorySize
            {
                get
                {
                    // A fixed size is reported, regardless of the length of the hyperlink string.
                    return 68;
                }
            }
            public GroupElement Group;
            public string Hyperlink;
        }
        /// <summary>
        /// Captures the current group and hyperlink into a new snapshot.
        /// </summary>
        public override IMemento CreateMemento()
        {
            Memento retval = new Memento();
            retval.Group = _group;
            retval.Hyperlink = _hyperlink;
            return retval;
        }

        /// <summary>
        /// Debug.Assert fires only in debug builds. In release builds, a memento of another type
        /// fails at the cast with InvalidCastException, and null passes the cast but fails on the
        /// first field read.
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            System.Diagnostics.Debug.Assert(memento is Memento);
            Memento m = (Memento)memento;
            _group = m.Group;
            _hyperlink = m.Hyperlink;

        }
        #endregion Memento

        #region Element methods
        /// <summary>
        /// Draws the legend in three passes: the framed and shadowed background box, then the
        /// renderer's legend content clipped to the legend rectangle, then the box outline once
        /// more. Nothing is drawn when the element is unconnected, when the owning layout is a
        /// template, or when the layer is not visible at the map's current scale.
        /// </summary>
        protected internal override void Draw(LowLevelBackend.DrawManager drawManager, LowLevelBackend.DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc, Layout.OverlapFutureManager overlapManager)
        {
            if (_mapLayer == null)
            {
                return;
            }
            if (((Layout)_owner).IsTemplate)
            {
                return;
            }
            if (!_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale))
                return;
            // Clears earlier geometry from the shared buffer, so the box is the only object of
            // this pass.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.LegendBackground;
            // One brush, one pen and one shadow are set up, each at slot 0, for the background
            // box.
            drawManager.InitBrushes(1);
            drawManager.SetupBrush(0, Brush);
            drawManager.InitPens(1);
            // Pen is read once into actualPen and reused for the outline pass; each read of Pen
            // opens a transaction.
            PenDescription actualPen = Pen;
            drawManager.SetupPen(0, actualPen);
            drawManager.InitShadows(1);
            drawManager.SetupShadow(0, Shadow);
            RECTANGLE r = Rectangle;
            drawManager.AddLayoutBox(r, dmBuffer);
            drawManager.EndPart(dmBuffer);
            // The shadow is drawn before the box, so the box is painted over it.
            drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
            drawManager.DrawObject(-1, -1, 0, dmBuffer);            
            // The renderer draws with the map's transformation and projection set on the draw
            // manager.
            drawManager.Transformation = _mapLayer.Map.Transformation;
            drawManager.Projection = _mapLayer.Map.Projection;
            // The clip keeps the renderer's output inside the legend rectangle. It is cleared
            // right after, so later drawing is not clipped.
            drawManager.SetInternalLayoutClip(r);
            ((IBackendRenderer)_mapLayer.ActiveRenderer).DrawLegend(drawManager, dmBuffer, dc, r, 1.0f);
            drawManager.ClearInternalLayoutClip();
            // The buffer is cleared and the same box is added again with only the pen set up. It
            // is drawn after the legend content, so the outline is painted over it.
            drawManager.ClearObject(dmBuffer);
            drawManager.LayerType = LayerType.LegendBackground;
            drawManager.InitPens(1);
            drawManager.SetupPen(0, actualPen);
            drawManager.AddLayoutBox(r, dmBuffer);
            drawManager.EndPart(dmBuffer);
            drawManager.DrawObject(0, -1, -1, dmBuffer);            
        }

        /// <summary>
        /// Legend elements do not take part in object-layer drawing; all three ObjLayer members
        /// throw NotSupportedException.
        /// </summary>
        protected internal override void ObjLayer_Draw(LowLevelBackend.DrawManager drawManager, LowLevelBackend.DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            throw new NotSupportedException();
        }

        protected internal override void ObjLayer_DrawIndex(LowLevelBackend.DrawManager drawManager, LowLevelBackend.DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
        {
            throw new NotSupportedException();
        }

        protected internal override bool ObjLayer_IsInsideRegion(LowLevelBackend.DrawManager drawManager, LowLevelBackend.DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// While connected, the layer's legend rectangle is authoritative and _rect is ignored;
        /// unconnected elements fall back to _rect.
        /// </summary>
        public override RECTANGLE Rectangle
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    if (_mapLayer != null)
                        return _mapLayer.LegendRectangle;
                    return _rect;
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
            }
        }

        /// <summary>
        /// Writes the new box to the layer when connected and always to _rect. Keeping both in step
        /// means the element keeps its position if it is later disconnected.
        /// </summary>
        public void SetRectangle(RECTANGLE r)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPosition");//public method
            try
            {
                _owner.WriteLock(t);
                if (_mapLayer != null)
                    _mapLayer.LegendRectangle = r;
                _rect = r;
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
        }
        
        /// <summary>
        /// Exposes the base class's _changePath field to other code in the assembly.
        /// </summary>
        internal object[] ChangePath { get { return _changePath; } }

        /// <summary>
        /// Background brush stored on the connected layer; the getter reads _mapLayer directly.
        /// </summary>
        public override BrushDescription Brush
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    return _mapLayer.LegendBrush;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementBrush");//public method
                try
                {
                    _owner.WriteLock(t);
                    _mapLayer.LegendBrush = value;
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
            }
        }
        /// <summary>
        /// Unconnected elements report an invisible pen; connected ones report the layer's legend
        /// pen.
        /// </summary>
        public override PenDescription Pen
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    if (_mapLayer == null)
                        return PenDescription.CreateInvisible();
                    else 
                        return _mapLayer.LegendPen;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPen");//public method
                try
                {
                    _owner.WriteLock(t);
                    _mapLayer.LegendPen = value;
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
            }
        }
        /// <summary>
        /// Unconnected elements report the default shadow description; connected ones report the
        /// layer's legend shadow.
        /// </summary>
        public override ShadowDescription Shadow
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction(null);//public method
                try
                {
                    _owner.ReadLock(t);
                    if (_mapLayer == null)
                        return ShadowDescription.CreateDefault();
                    else
                        return _mapLayer.LegendShadow;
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
            }
            set
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementBrush");//public method
                try
                {
                    _owner.WriteLock(t);
                    _mapLayer.LegendShadow = value;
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
            }
        }
        #endregion Element methods

        #region Misc
        /// <summary>
        /// Connect this element to a map layer
        /// </summary>
        /// <param name="ml">The map layer</param>
        public void Connect(IMapLayer ml)
        {
            // Attaches this element to the layer and copies the layer's legend rectangle into
            // _rect. No transaction or lock is taken, and the layer is not told about the element
            // here; LoadAndConnect and SetKey call MapLayer.Connect for that direction. An
            // IMapLayer that is not a MapLayer fails at the cast.
            _mapLayer = (MapLayer)ml;
            _rect = _mapLayer.LegendRectangle;
        }
        
        /// <summary>
        /// 17 bytes: one type byte plus four Int32 values, matching the running totals in StoreTo.
        /// </summary>
        internal override Int32 GetStorageSize()
        {
            return 17;
        }
        /// <summary>
        /// Writes the fixed record that Load reads: the type byte, the integer 12, the element key,
        /// the map key and the layer key. This requires a connected element, since both trailing
        /// keys are read through _mapLayer.
        /// </summary>
        internal override void StoreTo(BinaryWriter bw, long offset)
        {
            // every element must make sure that the binary writer is at 
            // the position at the end of the called procedure...
            bw.Write((Byte)_type);	//1 (Gesamt: 1)
            // Fixed integer written before the key; Load itself does not read it.
            bw.Write(12);           //4 (Gesamt: 5)
            bw.Write(_key);         //4 (Gesamt: 9)
            // write references to map
            bw.Write(_mapLayer.Map.Key); //4 (Gesamt: 13)
            bw.Write(_mapLayer.Key);     //4 (Gesamt: 17)
        }
        /// <summary>
        /// Removes the element without opening a transaction; null is passed as the transaction to
        /// DisconnectLegend and RemoveElement. The layer is disconnected only if it still points at
        /// this legend, so another legend on the same layer is left alone.
        /// </summary>
        internal void DeleteWithoutTA()
        {
            if (_mapLayer != null)
            {
                // Saves the layer's rectangle into _rect before disconnecting, so Rectangle still
                // returns the last position afterwards.
                _rect = _mapLayer.LegendRectangle;
                if (_mapLayer.GetLegend() == this)
                    _mapLayer.DisconnectLegend(null);
            }
            // Removal goes through the group when the element is grouped, otherwise through the
            // owning layout. An owner that is not a Layout leaves the element where it is.
            if (_group != null)
            {
                _group.RemoveElement(this, null);
            }
            else if (_owner is Layout)
            {
                ((Layout)_owner).RemoveElement(this, null);
            }
        }
        /// <summary>
        /// Public deletion inside a named transaction. Unlike DeleteWithoutTA, it passes the
        /// transaction to DisconnectLegend and turns the layer's LegendVisible off, then leaves
        /// removal to base.Delete.
        /// </summary>
        public override void Delete()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction("TA_DeleteElement");//public method
            try
            {
                _owner.WriteLock(t);
                if (_mapLayer != null)
                {
                    // Same rectangle snapshot as in DeleteWithoutTA, taken before the layer link
                    // is dropped.
                    _rect = _mapLayer.LegendRectangle;
                    if (_mapLayer.GetLegend() == this)
                    {
                        _mapLayer.DisconnectLegend(t);
                        _mapLayer.LegendVisible = false;
                    }
                }
                base.Delete();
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
        }
        #endregion Misc

        #region Legend Auto Text

        /// <summary>
        /// Fills texts with one entry per category and returns the title and subtitle. texts must
        /// have at least categories.Length slots. Each ' # ' in a text marks a cell boundary that
        /// MeasureLegend splits on, so symbols, values and the dash line up in columns across rows.
        /// </summary>
        internal static void UpdateLegendAutoText(CategoryRange[] categories, string[] texts,
            Column column, Layer layer, out string title, out string subtitle)
        {
            // The subtitle is set before either branch, so it is the layer name in both cases.
            subtitle = layer.Name;
            if (column == null)
            {
                // Without a column, the bounds are written as plain numbers, with no prefix,
                // suffix or column formatting.
                for (int i = 0; i < categories.Length; i++)
                {
                    switch (categories[i].InclusionMode)
                    {
                        case BoundInclusionMode.LargerEqual:
                        // Any mode not listed falls back to the LargerEqual text.
                        default:
                            texts[i] = "≥ # " + categories[i].LowerBound;
                            break;
                        case BoundInclusionMode.LargerThan:
                            texts[i] = "> # " + (float)categories[i].LowerBound;
                            break;
                        case BoundInclusionMode.Smaller:
                            texts[i] = "< # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.SmallerEqual:
                            texts[i] = "≤ # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.MinIncluded:
                            // For LowerBound 10 and UpperBound 20 this gives "≥ # 10 # - # < #
                            // 20", which is five cells after splitting on '#'.
                            texts[i] = "≥ # " + (float)categories[i].LowerBound + " # - # < # " + (float)categories[i].UpperBound;
                            break;
                        case BoundInclusionMode.MaxIncluded:
                            texts[i] = "> # " + (float)categories[i].LowerBound + " # - # ≤ # " + (float)categories[i].UpperBound;
                            break;
                    }
                }
                // Without a column there is no title.
                title = "";
            }
            else
            {
                // With a column, each bound is formatted by the column and wrapped in its prefix
                // and suffix.
                for (int i = 0; i < categories.Length; i++)
                {
                    switch (categories[i].InclusionMode)
                    {
                        case BoundInclusionMode.LargerEqual:
                        default:
                            texts[i] = "≥ # " + column.Prefix + column.Format(categories[i].LowerBound) + column.Suffix;
                            break;
                        case BoundInclusionMode.LargerThan:
                            texts[i] = "> # " + column.Prefix + column.Format(categories[i].LowerBound) + column.Suffix;
                            break;
                        case BoundInclusionMode.Smaller:
                            texts[i] = "< # " + column.Prefix + column.Format(categories[i].UpperBound) + column.Suffix;
                            break;
                        case BoundInclusionMode.SmallerEqual:
                            texts[i] = "≤ # " + column.Prefix + column.Format(categories[i].UpperBound) + column.Suffix;
                            break;
                        case BoundInclusionMode.MinIncluded:
                            texts[i] = "≥ # " + column.Prefix + column.Format(categories[i].LowerBound) + column.Suffix + 
                                " # - # < # " + column.Prefix + column.Format(categories[i].UpperBound) + column.Suffix;
                            break;
                        case BoundInclusionMode.MaxIncluded:
                            texts[i] = "> # " + column.Prefix + column.Format(categories[i].LowerBound) + column.Suffix +
                                " # - # ≤ # " + column.Prefix + column.Format(categories[i].UpperBound) + column.Suffix;
                            break;
                    }
                }
                // The column name becomes the title.
                title = column.Name;
            }
        }

        /// <summary>
        /// Lays out entry cells in columns and returns the bounding box of the whole legend,
        /// writing each cell's rectangle into cellPositions. cellPositions needs items.Length + 2
        /// rows: one per entry, then the title at items.Length and the subtitle at items.Length +
        /// 1. The y axis points up: rows step down by maxIconSize.Height, and each cell is
        /// lineHeight tall. One icon width is reserved to the left of every column.
        /// </summary>
        internal static RectF MeasureLegend(
            string[] items, FontDescription itemFont, SizeF maxIconSize, float lineHeight, int columnCount,
            string title, FontDescription titleFont, string subtitle, FontDescription subtitleFont, RectF[][] cellPositions)
        {
            // If there are more columns than entries, the count drops to one column per entry, or
            // to a single column when there are no entries.
            if (columnCount > items.Length)
                columnCount = Math.Max(items.Length, 1);
            // k is the row count of the fullest column, the ceiling of entries divided by columns.
            // kOne is the number of columns that get k rows; the rest get k - 1. For 7 entries in
            // 3 columns: k = 3, kOne = 3 - (9 - 7) = 1, giving columns of 3, 2 and 2 entries.
            int k = (items.Length + columnCount - 1) / columnCount;
            int kOne = columnCount - (columnCount * k - items.Length);
            RectF retval = new RectF();
            // left is the x where the current column's first cell starts; the first column starts
            // one icon width from 0.
            float left = maxIconSize.Width;
            // columnLeft holds, for each cell position, the widest cell of the current column. It
            // starts with 20 slots and is grown when an entry has more cells.
            float[] columnLeft = new float[20];
            int curItem = 0;
            for (int col = 0; col < columnCount; col++)
            {
                int curKs = (col < kOne) ? k : (k - 1);
                for (int i = 0; i < curKs; i++)
                {
                    // Splitting on '#' keeps the spaces around each separator inside the cells,
                    // and those spaces count toward the measured widths.
                    string[] line = items[curItem + i].Split('#');
                    cellPositions[curItem + i] = new RectF[line.Length];
                    if (line.Length > columnLeft.Length)
                    {
                        // Grows the array to the cell count plus 10, copying the widths measured
                        // so far.
                        float[] temp = new float[line.Length + 10];
                        Array.Copy(columnLeft, temp, columnLeft.Length);
                        columnLeft = temp;
                    }
                    for (int j = 0; j < line.Length; j++)
                    {
                        // Width of the cell text, measured at the origin with the item font and
                        // top-left alignment.
                        columnLeft[j] = Math.Max(columnLeft[j],
                            LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(
                            new System.Drawing.PointF(0, 0),
                            0,
                            line[j],
                            System.Drawing.ContentAlignment.TopLeft,
                            itemFont).AbsWidth);
                    }
                }
                // Second pass: with the widths known, cells are placed left to right, each as wide
                // as the widest cell at that position in this column.
                for (int i = 0; i < curKs; i++)
                {
                    float xleft = left;
                    for (int j = 0; j < cellPositions[curItem + i].Length; j++)
                    {
                        // Row i is centered at (0.5 - i) times the icon height, with half a line
                        // height above and below. With icon height 10 and line height 6, row 0
                        // spans 8 to 2 and row 1 spans -2 to -8.
                        RectF current = new RectF(
                            xleft, (0.5f - i) * maxIconSize.Height + lineHeight * 0.5f,
                            xleft + columnLeft[j], (0.5f - i) * maxIconSize.Height - lineHeight * 0.5f);
                        retval = retval.CombineL(current);
                        cellPositions[curItem + i][j] = current;
                        xleft += columnLeft[j];
                    }
                }
                // The next column starts after all cell widths of this column plus two icon
                // widths. The widths are reset to 0 so the next column measures its own.
                for (int j = 0; j < columnLeft.Length; j++)
                {
                    left += columnLeft[j];
                    columnLeft[j] = 0;
                }
                left += 2 * maxIconSize.Width;
                // curItem moves past this column's entries, so the next column continues with the
                // following entry.
                curItem += curKs;
            }
            // turnTo is where the top of the item block ends up: 0 when a line is at least as tall
            // as an icon, otherwise half the difference below 0.
            float turnTo = 0;
            if (lineHeight < maxIconSize.Height)
            {
                turnTo = (lineHeight - maxIconSize.Height) / 2;
            }
            // Shifts every entry cell so that the block top equals turnTo. In the 10/6 example,
            // turnTo is -2 and the top is 8, so every cell moves down by 10 and row 0 spans -2 to
            // -8, centered at -5. The loop stops two rows before the end, skipping the title and
            // subtitle slots, which are filled afterwards.
            if (retval.Top != turnTo)
            {
                for (int i = 0; i < cellPositions.Length - 2; i++)
                {
                    for (int j = 0; j < cellPositions[i].Length; j++)
                    {
                        cellPositions[i][j].Top -= retval.Top - turnTo;
                        cellPositions[i][j].Bottom -= retval.Top - turnTo;
                    }
                }
                // The box bottom moves by the same amount, and its top is set to turnTo exactly.
                retval.Bottom -= retval.Top - turnTo;
                retval.Top = turnTo;
            }
            // A null title or subtitle is treated as empty.
            if (subtitle == null) subtitle = "";
            if (title == null) title = "";
            // With any heading text, the box top is set to half a line height above 0; without
            // one, it stays at turnTo.
            if (!title.Equals("") || !subtitle.Equals(""))
                retval.Top = lineHeight * 0.5f;
            if (subtitle.Equals(""))
            {
                // An empty subtitle still gets its slot: a zero-size rectangle at the horizontal
                // center of the box top, which is not merged into the box.
                cellPositions[items.Length + 1] = 
                    new RectF[] { new RectF(
                        (retval.Left + retval.Right) * 0.5f,
                        retval.Top,
                        (retval.Left + retval.Right) * 0.5f,
                        retval.Top) };
            }
            else
            {
                // The subtitle is measured with top-center alignment at the horizontal center of
                // the current box, at its top, and merged into the box.
                RectF r = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(
                    new System.Drawing.PointF((retval.Left + retval.Right) * 0.5f, retval.Top),
                    0,
                    subtitle,
                    System.Drawing.ContentAlignment.TopCenter,
                    subtitleFont);
                cellPositions[items.Length + 1] = new RectF[] { r };
                retval = retval.CombineL(r);
            }
            // The title is placed the same way, but after the subtitle has been merged, so it is
            // anchored at the top of the box that already includes the subtitle.
            if (title.Equals(""))
            {
                cellPositions[items.Length] =
                    new RectF[] { new RectF(
                        (retval.Left + retval.Right) * 0.5f,
                        retval.Top,
                        (retval.Left + retval.Right) * 0.5f,
                        retval.Top) };
            }
            else
            {
                RectF r = LowLevelBackend.DrawManager.GetLayoutTextBoundingRect(
                    new System.Drawing.PointF((retval.Left + retval.Right) * 0.5f, retval.Top),
                    0,
                    title,
                    System.Drawing.ContentAlignment.TopCenter,
                    titleFont);
                cellPositions[items.Length] = new RectF[] { r };
                retval = retval.CombineL(r);
            }
            
            return retval;
        }
        #endregion Legend Auto Text

        #region Geometry
        /// <summary>
        /// Turns the current rectangle into a polygon and lets Tools.StretchPolygon move its points
        /// for the stretch type and vector. It then recomputes the polygon's bounding box and
        /// stores it through SetRectangle, which opens its own transaction.
        /// </summary>
        protected internal override void Stretch(Vector v, StretchType st, bool proportional, RECTANGLE box)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Polygon l = new Polygon(Rectangle);
            Point[] np = l.Points;
            Tools.StretchPolygon(st, v, np, box, proportional);
            l.Points=np;
            l.UpdateBox();
            SetRectangle(l.Box);
        }

        /// <summary>
        /// Moves all four edges by the vector; for example, a box spanning 0..100 by 0..50 shifted
        /// by (10, -5) becomes 10..110 by -5..45. The result is stored through SetRectangle.
        /// </summary>
        protected internal override void Shift(Vector v)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            RECTANGLE box = this.Rectangle;
            box.Left += v.x;
            box.Right += v.x;
            box.Top += v.y;
            box.Bottom += v.y;
            SetRectangle(box);
        }

        /// <summary>
        /// Resizes the legend rectangle to the renderer's suggested size, keeping the edges
        /// opposite changePoint fixed, and returns the new rectangle. Top is larger than Bottom
        /// here, so a height change sets Bottom to Top - height or Top to Bottom + height.
        /// </summary>
        public RECTANGLE OptimizeSize(System.Drawing.ContentAlignment changePoint)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementPosition");//public method
            try
            {
                _owner.WriteLock(t);
                // Reads and writes the layer's rectangle directly; _rect is not updated, and while
                // the element is connected, Rectangle ignores it.
                RECTANGLE r = _mapLayer.LegendRectangle;
                System.Drawing.Size s = ((IBackendRenderer)_mapLayer.ActiveRenderer).SuggestLegendSize();
                
                switch(changePoint)
                {
                    case System.Drawing.ContentAlignment.BottomCenter:
                        r.Bottom = r.Top - s.Height;
                        break;
                    // The left edge moves and the right edge stays: with Right 300 and a suggested
                    // width of 150, Left becomes 150.
                    case System.Drawing.ContentAlignment.BottomLeft:
                        r.Left = r.Right - s.Width;
                        r.Bottom = r.Top - s.Height;
                        break;
                    case System.Drawing.ContentAlignment.BottomRight:
                        r.Right = r.Left + s.Width;
                        r.Bottom = r.Top - s.Height;
                        break;
                    // MiddleCenter, or any value not listed, leaves the rectangle as it is.
                    case System.Drawing.ContentAlignment.MiddleCenter:
                        break;
                    case System.Drawing.ContentAlignment.MiddleLeft:
                        r.Left = r.Right - s.Width;
                        break;
                    case System.Drawing.ContentAlignment.MiddleRight:
                        r.Right = r.Left + s.Width;
                        break;
                    case System.Drawing.ContentAlignment.TopCenter:
                        r.Top = r.Bottom + s.Height;
                        break;
                    case System.Drawing.ContentAlignment.TopLeft:
                        r.Left = r.Right - s.Width;
                        r.Top = r.Bottom + s.Height;
                        break;
                    case System.Drawing.ContentAlignment.TopRight:
                        r.Right = r.Left + s.Width;
                        r.Top = r.Bottom + s.Height;
                        break;
                }
                _mapLayer.LegendRectangle = r;
                return r;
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
        }

        /// <summary>
        /// Replaces the legend with a group of separate elements produced by the renderer's
        /// SplitLegend. Only a top-level legend can be converted; one inside a group raises
        /// InvalidOperationException. The group is inserted at this legend's position in the layout
        /// before Delete removes the legend, so it takes the legend's place in the element order.
        /// </summary>
        public IGroupElement ConvertToGroup()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction t = _owner.StartAndGetTransaction("TA_SeparateLegend");//public method
            try
            {
                _owner.WriteLock(t);
                if (this._group != null)
                {
                    throw new InvalidOperationException("Err_NoToplevelElement");
                
                }
                GroupElement retval = ((IBackendRenderer)_mapLayer.ActiveRenderer).SplitLegend();
                // Position of this legend among the layout's top-level elements, used as the
                // insertion index.
                int pos = ((Layout)_owner).GetElementPosition(this);
                ((Layout)_owner).AddElement(pos, retval, t);
                // Delete starts its own transaction through the owner while this one is open; it
                // disconnects the legend and hides it on the layer.
                Delete();
                return retval;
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
        }

        /// <summary>
        /// After the base assigns the key, the layer is pointed back at this element. This requires
        /// a connected element.
        /// </summary>
        internal override void SetKey()
        {
            base.SetKey();
            _mapLayer.Connect(this);
        }
        /// <summary>
        /// Unconnected legends delete themselves inside Delete's own transaction; connected ones
        /// are left as they are.
        /// </summary>
        internal override void UpdateLegendConnection()
        {
            if (_mapLayer == null)
            {
                Delete();
            }
        }
        #endregion Geometry
    }
}
