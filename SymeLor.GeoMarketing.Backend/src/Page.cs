/*
 * Holds one page of a layout section as an ordered list of layout elements, and draws them, with
 * the section's master page elements underneath, to screen graphics, bitmaps, metafiles, previews
 * and PDF. It also creates, groups, moves, duplicates and pastes elements. Nearly every public
 * member opens a transaction on the owning layout, takes a read or write lock, saves a memento of
 * the page before it changes anything, and commits in a finally block. Per-user state, meaning
 * pending redraw rectangles and the RedrawNeeded and Changed delegates, lives in the multi-user
 * manager under a key built from the layout key and the page key, not in fields. On normal pages
 * the list order follows layout-wide z values, and selection highlights are drawn into a separate
 * black-cleared bitmap and XOR-toggled into the target.
 */
#undef StopWatch
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Resources;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Reports.PDF;
using Infragistics.Documents.Reports.Graphics;
using Point = System.Drawing.Point;
using Infragistics.Documents.Reports.Utils;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Each constructor registers HandleMyEvents with EventHub, and Dispose or DisposeWithoutRevert
	/// deregisters it. After disposal most members throw ObjectDisposedException. The event remove
	/// accessors, FireRedrawNeeded, CheckFirePreviewReady, FireChangeEvents, Revert, ClearElements,
	/// DeleteData and GetUsedResources return quietly instead.
	/// </summary>
	public class Page : IPage, IUndoSubject, IEventSource
	{
		/// <summary>
		/// Largest step, in layout units, by which InsertElementsFromStream moves a pasted element
		/// right and down while it still sits exactly on the rectangle of an element already on
		/// this page.
		/// </summary>
		private const int INSERTION_OFFSET = 250;
		

		#region class BoxSizeComparer

		/// <summary>
		/// Sorts rectangles by area in descending order, because Compare compares b's area with
		/// a's, so the larger box comes first. Example: a 10x10 box (area 100) sorts before a 5x4
		/// box (area 20). Draw uses it on its copy of the clip boxes.
		/// </summary>
		private class BoxSizeComparer : IComparer<RECTANGLE>
		{
			#region IComparer Members

			public int Compare(RECTANGLE a, RECTANGLE b)
			{
				int absArea_A = a.AbsHeight * a.AbsWidth;
				int absArea_B = b.AbsHeight * b.AbsWidth;
				return absArea_B.CompareTo(absArea_A);
			}

			#endregion
		}

		#endregion

		#region class Memento 

		/// <summary>
		/// Undo snapshot of this page, made by CreateMemento and applied by RestoreState. It keeps
		/// the element references and the section only; the state inside each element is saved
		/// elsewhere.
		/// </summary>
		private class Memento: IMemento
		{
			public LayoutElement[] Elements;
			public Section Section;
   
			public int MemorySize
			{
				get
				{
					// A rough size estimate: a fixed 20 plus 4 per element reference. Example: a
					// memento with 10 elements reports 60, and one with a null element array
					// reports 20.
					int res = 20;
					if(null != Elements)
						res += 4 * Elements.Length;
					return res;
				}
			}
		}

		#endregion

		/// <summary>
		/// Top-level elements of this page in drawing order, so later entries are drawn over
		/// earlier ones. Group members live inside their GroupElement, while table parts appear
		/// here as entries of their own. On normal pages the order follows the layout z values (see
		/// ComputeZPositionInPage and ReorderLayoutElements).
		/// </summary>
		List<LayoutElement> _elements;
		/// <summary>
		/// Returned by ChangePath; each constructor builds it as the layout followed by this page.
		/// </summary>
		object[] _changePath;
		/// <summary>
		/// Owning layout; every transaction and lock in this class goes through it.
		/// ArrangeToSection replaces it when MoveTo takes the page to a section of another layout.
		/// </summary>
		Layout _layout;
		Section _section;
		/// <summary>
		/// Page key. The XML constructors fall back to -1 when the key attribute is missing. MoveTo
		/// replaces it with a key created by the target layout, which also changes
		/// MultiUserManagerKey.
		/// </summary>
		int _key;
		bool _disposed;
		/// <summary>
		/// Legend settings per map layer, written by AddLegendSettings and read by
		/// GetLegendSettings. They are not part of the memento, so undo leaves them as they are.
		/// </summary>
		Dictionary<MapLayer, LegendSettings> _legendSettings = new Dictionary<MapLayer, LegendSettings>();

		Bitmap _preview; // this contains cached version of the the preview image using _margins

		
		#region ctors

		/// <summary>
		/// Loads a saved page. It reads the key attribute and turns each child node into a layout
		/// element through LayoutElement.LoadFrom, dropping children for which that returns null.
		/// The foreach casts every child node to XmlElement, so the element is expected to contain
		/// element children only.
		/// </summary>
		public Page(XmlElement element, Layout document, Section section)
		{
			_key = XmlTools.ParseIntAttribute(element, "key", -1);
            _elements = new List<LayoutElement>();
			_changePath = new object[] { document, this };
			_layout = document;
			_section = section;
			_disposed = false;
            foreach (XmlElement childElement in element.ChildNodes)
            {
                LayoutElement le = LayoutElement.LoadFrom(childElement, document, this, null);
                if (le != null)
                {
                    _elements.Add(le);
                }
            }
			// From here on, ChildrenChanged and ZOrderChanged events sent by this page add redraw
			// rectangles through HandleMyEvents.
			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		/// <summary>
		/// Import variant: each child goes through LayoutElement.FinishImport with the source
		/// stream, the key rewrite table and a shared queue of XPath navigators, instead of
		/// LoadFrom.
		/// </summary>
		public Page(XmlElement element, Layout document, Section section, Stream source, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<XPathNavigator> pathQueue)
		{
			_key = XmlTools.ParseIntAttribute(element, "key", -1);
            _elements = new List<LayoutElement>();
			_changePath = new object[] { document, this };
			_layout = document;
			_section = section;
			_disposed = false;
            foreach (XmlElement childElement in element.ChildNodes)
            {
                LayoutElement le = LayoutElement.FinishImport(childElement, document, this, null, source, keyRewriteTable, null, pathQueue);
                if (le != null)
                {
                    _elements.Add(le);
                }
            }
			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		/// <summary>
		/// Creates an empty page with a caller-chosen key; unlike the XML constructors, no elements
		/// are loaded.
		/// </summary>
		public Page(int key, Layout layout, Section section)
		{
			_key = key;
			_elements = new List<LayoutElement>();
			_layout = layout;
			_disposed = false;
			_section = section;
			_changePath = new object[] { layout, this };
			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		#endregion

		#region IPage Members

		public int Key
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				return _key;
			}
		}

		public object[] ChangePath
		{
			get
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                return _changePath;
			}
		}
		
		public bool Disposed
		{
			get
			{
				return _disposed;
			}
		}

		/// <summary>
		/// Forwards to the private Draw with resetRedrawRectangles set to true, so the current
		/// user's pending redraw rectangles are discarded before drawing starts.
		/// </summary>
		public void Draw(System.Drawing.Graphics g, SymeLor.GeoMarketing.Shared.RECTANGLE[] clipBoxes, SymeLor.GeoMarketing.Shared.LayoutDisplayContext dc, TimeSpan feedbackFrequency, DrawFeedbackDelegate feedback, IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap, bool directDraw)
		{
            this.Draw(g, clipBoxes, dc, feedbackFrequency, feedback, workLayers, drawAsVectors, targetBitmap, directDraw, true);
        }

		/// <summary>
		/// Updates the selection highlight on targetBitmap when the working map layer switches;
		/// either layer may be null. If neither layer has a selection, nothing is drawn. For a map
		/// with additional draw and two different layers, the areas of selected objects on both
		/// layers are redrawn. Otherwise the XOR toggle is used: the highlight of from, already on
		/// the target, is flipped back, then the highlight of to is flipped in.
		/// </summary>
		public void Draw_SwitchMapLayer(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer from, IMapLayer to)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // Transactional members in this class share one shape: open a transaction, lock the
            // layout, do the work, roll back in catch and rethrow, and call CommitTransaction in
            // finally on every path. Members that only read take ReadLock.
            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);

				// Because both layers are checked first, a switch between layers with no selected
				// objects leaves the bitmap untouched.
				if ((from != null && from.Layer.CurrentUserView.IsAnySelected())
					|| (to != null && to.Layer.CurrentUserView.IsAnySelected()))
				{
                    // At least one of from and to is non-null here, so one of them supplies the
                    // map.
                    Map map = (from != null ? from.Map : to.Map) as Map;
                    Layer fromLayer = from != null ? from.Layer as Layer : null;
                    Layer toLayer = to != null ? to.Layer as Layer : null;

                    // if the SELECTED (!) object count is usaully small only the selected area has to be updated.
                    // furthermore all the mapitems are already updated with the new data. So one can compute the area to that contains the selection of one of the mapitems
                    if(map.HasAdditionalDraw &&fromLayer != toLayer)
                    {
                        // The map taken above supplies the projection and transformation used for
                        // the objects of both layers.
                        IProjection projection = map.Projection;
                        Transformation transformation = map.Transformation;

                        // This PageUserData only gathers rectangles locally; it is never stored in
                        // the multi-user manager.
                        PageUserData pageData = new PageUserData();

                        //Determine bounding box of all selected objects of frommapitem
                        if ((from != null) && (from.Layer.Type != LayerType.Vector))
                        {
                            // Only layers that are not vector layers are scanned. Objects are
                            // visited by physical index, deleted or grouped objects are skipped,
                            // and each selected one adds its projected box.
                            UserLayerView _curUserViewFrom = fromLayer.CurrentUserView as UserLayerView;
                            for (int i = 0; i < fromLayer.PhysicalObjectCount_Impl; i++)
                            {
                                if (!fromLayer.IsDeletedOrGrouped_Impl(i))
                                {
                                    if (_curUserViewFrom.IsSelected_Unsorted(i))
                                    {
                                        BoundingBox oRect = fromLayer.GetGeoObjectBox_Unsorted_Impl(i);
                                        // The geographic box is projected and then transformed
                                        // forward into layout units, giving one redraw rectangle
                                        // per selected object.
                                        RectF xRect = transformation.ApplyForward(projection.Project(oRect), true);
                                        pageData.AddRedrawRectangle(new RECTANGLE(xRect));
                                    }
                                }
                            }
                        }

                        //Determine bounding box of all selected objects of tomapitem
                        if ((to != null) && (to.Layer.Type != LayerType.Vector))
                        {
                            // The same scan runs for the layer being switched to, so areas that
                            // gain a highlight are redrawn as well.
                            UserLayerView _curUserViewTo = toLayer.CurrentUserView as UserLayerView;
                            for (int i = 0; i < toLayer.PhysicalObjectCount_Impl; i++)
                            {
                                if (!toLayer.IsDeletedOrGrouped_Impl(i))
                                {
                                    if (_curUserViewTo.IsSelected_Unsorted(i))
                                    {
                                        BoundingBox oRect = toLayer.GetGeoObjectBox_Unsorted_Impl(i);
                                        RectF xRect = transformation.ApplyForward(projection.Project(oRect), true);
                                        pageData.AddRedrawRectangle(new RECTANGLE(xRect));
                                    }
                                }
                            }

                        }

                        //transform all boxes into the given pixelcoordinatesystem
                        RECTANGLE[] redrawRectangles = pageData.RedrawRectangles;
                        // The array length comes from RedrawRectangleCount, because only that many
                        // leading entries of RedrawRectangles are valid.
                        RECTANGLE[] transformedBoxes = new RECTANGLE[pageData.RedrawRectangleCount];
                        for (int i = 0; i < transformedBoxes.Length; i++)
                        {
                            // Converts each rectangle from layout units to pixels of the display
                            // context's clip box.
                            transformedBoxes[i] = ldc.FromLayoutToClipBoxPixel(redrawRectangles[i]);
                            // Each pixel box is grown by 20 pixels on every side so that selection
                            // outlines drawn beyond the object box are repainted too.
                            transformedBoxes[i].Left -= 20;
                            transformedBoxes[i].Right += 20;
                            transformedBoxes[i].Top -= 20;
                            transformedBoxes[i].Bottom += 20;
                        }

                        //perform overdrawing effect
                        using (Graphics g = Graphics.FromImage(targetBitmap))
                        {
                            // The clip is opened to the whole bitmap; Draw then narrows it to the
                            // union of the boxes and the screen clip box.
                            g.SetClip(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height));
                            // resetRedrawRectangles is left true here, so pending redraw
                            // rectangles of the current user are cleared by this partial redraw.
                            this.Draw(g, transformedBoxes, ldc, TimeSpan.Zero, null, to != null ? new IMapLayer[] {to } : new IMapLayer[0], false, targetBitmap, true);
                        }

                        // Returning here skips the XOR fallback; the finally block still commits.
                        return;
                    }

                    //Switching maplayers by TogglingTechnique - Fallback
					using (Bitmap swapBitmap = new Bitmap(targetBitmap.Width, targetBitmap.Height, PixelFormat.Format32bppArgb))
					{
						// One swap bitmap serves both passes. DrawSelection clears it to black at
						// the start of each pass, so the second pass does not see the first pass's
						// pixels.
						if (from != null)
						{
							// A Graphics and a DrawManager are created per pass and disposed in
							// finally. The synchronous flush ensures the swap bitmap holds the
							// finished drawing before its bits are locked.
							Graphics g = Graphics.FromImage(swapBitmap);
							g.SetClip(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height));
							DrawManager dm = new DrawManager(g, ldc, new System.Drawing.Point(0, 0), Backend.CacheManager, TimeSpan.MaxValue, null, null, true);
							try
							{
								using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
								{
									// toggle is false, so the whole selection of from is drawn;
									// XORing it over the target flips that highlight back to the
									// plain colours.
									DrawSelection(dm, dmBuffer, new RECTANGLE(0, 0, targetBitmap.Width, targetBitmap.Height), ldc, new IMapLayer[] { from }, false);
								}
							}
							finally
							{
								dm.Dispose();
								g.Flush(FlushIntention.Sync);
								g.Dispose();
							}

							// Target and swap bitmap are both locked as 32bpp ARGB (a format
							// libgdiplus can also draw on), so the inner loop reads both as uint;
							// each line pointer is computed from its own stride.
							BitmapData targetData = targetBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
							BitmapData sourceData = swapBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
							try
							{
								int trgMod = targetData.Stride;
								int srcMod = sourceData.Stride;
								int width = targetBitmap.Width;
								int height = targetBitmap.Height;
								unsafe
								{
									uint* trgBase = (uint*)targetData.Scan0.ToPointer();
									uint* srcBase = (uint*)sourceData.Scan0.ToPointer();
									// Rows are addressed through byte pointers plus y times the
									// stride and then read as 32-bit pixels; x covers the full
									// width.
									for (int y = 0; y < height; y++)
									{
										uint* trgLine = (uint*)((byte*)trgBase + y * trgMod);
										uint* srcLine = (uint*)((byte*)srcBase + y * srcMod);
										for (int x = 0; x < width; x++)
										{
											// A pixel with non-zero colour bits in the swap bitmap marks a
											// selected pixel; XOR with 0x808080 flips the top bit
											// of each RGB channel, so a second pass over the same
											// pixels restores the original colour. This is why the
											// deselect pass (from) and the select pass (to) can
											// run one after the other on the same target.
											if ((srcLine[x] & 0xFFFFFF) != 0)
												// toggle the 1-bits of the swap bitmap into the target bitmap
												trgLine[x] ^= 0x808080;
										}
									}
								}
							}
							finally
							{
								targetBitmap.UnlockBits(targetData);
								swapBitmap.UnlockBits(sourceData);
							}
						}

						// Second pass, for the layer being switched to: the same drawing and XOR
						// steps put its highlight onto the target.
						if (to != null)
						{
							Graphics g = Graphics.FromImage(swapBitmap);
							g.SetClip(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height));
							DrawManager dm = new DrawManager(g, ldc, new System.Drawing.Point(0, 0), Backend.CacheManager, TimeSpan.MaxValue, null, null, true);
							try
							{
								using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
								{
									DrawSelection(dm, dmBuffer, new RECTANGLE(0, 0, targetBitmap.Width, targetBitmap.Height), ldc, new IMapLayer[] { to }, false);
								}
							}
							finally
							{
								dm.Dispose();
								g.Flush(FlushIntention.Sync);
								g.Dispose();
							}

							BitmapData targetData = targetBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
							BitmapData sourceData = swapBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
							try
							{
								int trgMod = targetData.Stride;
								int srcMod = sourceData.Stride;
								int width = targetBitmap.Width;
								int height = targetBitmap.Height;
								unsafe
								{
									uint* trgBase = (uint*)targetData.Scan0.ToPointer();
									uint* srcBase = (uint*)sourceData.Scan0.ToPointer();
									for (int y = 0; y < height; y++)
									{
										uint* trgLine = (uint*)((byte*)trgBase + y * trgMod);
										uint* srcLine = (uint*)((byte*)srcBase + y * srcMod);
										for (int x = 0; x < width; x++)
										{
											if ((srcLine[x] & 0xFFFFFF) != 0)
												// toggle the 1-bits of the swap bitmap into the target bitmap
												trgLine[x] ^= 0x808080;
										}
									}
								}
							}
							finally
							{
								targetBitmap.UnlockBits(targetData);
								swapBitmap.UnlockBits(sourceData);
							}
						}
					}
				}
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Refreshes selection highlights on targetBitmap for those map layers whose current user
		/// view reports changed selections; if none changed, nothing is drawn. When any changed
		/// layer lies in a map with additional draw, the changed areas are redrawn normally across
		/// all collected maps. Otherwise only the changed layers are toggled in by XOR.
		/// </summary>
		public void Draw_UpdateSelections(Bitmap targetBitmap, LayoutDisplayContext ldc, IMapLayer[] mapLayers)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);

				//Get All layers with selectionupdates
				List<IMapLayer> workLayers = new List<IMapLayer>();
				bool hasUpdatesForDirectDrawMap = false;
				// The foreach casts every entry to MapLayer, so the array is expected to hold
				// MapLayer instances.
				foreach(MapLayer current in mapLayers)
				{
					if ((current.Layer.CurrentUserView.SelectionChangeCount != 0))
					{
						workLayers.Add(current);
						// A single changed layer in a map with additional draw is enough to send
						// all layers down the redraw path.
						if (((Map)current.Map).HasAdditionalDraw)
						{
							hasUpdatesForDirectDrawMap = true;
						}
					}
				}

				if(workLayers.Count > 0)
				{
					//handle DirectDrawMap
					if(hasUpdatesForDirectDrawMap)
					{
						// Layers and maps are gathered from every passed map layer, changed or
						// not, and kept unique by reference through Contains.
						List<Layer> layers = new List<Layer>(); //list of all layers
						List<Map> maps = new List<Map>(); //list of all maps

						//collect all layers and maps
						foreach(IMapLayer mapLayer in mapLayers)
						{
							Layer lay = mapLayer.Layer as Layer;
							if(!layers.Contains(lay))
								layers.Add(lay);

							Map map = mapLayer.Map as Map;
							if(!maps.Contains(map))
								maps.Add(map);
						}

						// Local accumulator for redraw rectangles, as in Draw_SwitchMapLayer.
						PageUserData pageData = new PageUserData();
						
						//for all layers: find bounding box of all selected objects
						foreach (Layer layer in layers)
						{
                            if (layer.Type != LayerType.Vector)
                            {
                                // Example of the threshold: with 1500 changed selections, a layer
                                // shown in two maps adds two rectangles, one per map.
                                UserLayerView _curUserView = layer.CurrentUserView as UserLayerView;
                                // Above 1000 changed selections the per-object test is skipped and
                                // the whole layer box, clipped to each map's effective rectangle,
                                // is redrawn instead.
                                if (_curUserView.SelectionChangeCount > 1000)
                                {
                                    //Draw whole layer since there are to many objects to test single selection states
                                    foreach (Map map in maps)
                                    {
                                        RectF xRect = map.Transformation.ApplyForward(map.Projection.Project(layer.BoundingBox), true);
                                        RECTANGLE oRect = new RECTANGLE(xRect);
                                        // IntersectL keeps only the part inside the map's
                                        // effective rectangle, so a layer reaching beyond the map
                                        // frame does not mark the rest of the page.
                                        oRect = oRect.IntersectL(map.EffectiveRectangle);
                                        pageData.AddRedrawRectangle(oRect);
                                    }
                                }
                                else
                                {
                                    // Below the threshold each physical object is tested on its
                                    // own; deleted or grouped objects are skipped.
                                    for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
                                    {
                                        if (!layer.IsDeletedOrGrouped_Impl(i))
                                        {
                                            if (_curUserView.SelectionChanged_Unsorted(i))
                                            {
                                                BoundingBox oRect = layer.GetGeoObjectBox_Unsorted_Impl(i);
                                                // A changed object is added once per collected map,
                                                // so with two maps one object yields two redraw
                                                // rectangles.
                                                foreach (Map map in maps)
                                                {
                                                    RectF xRect = map.Transformation.ApplyForward(map.Projection.Project(oRect), true);
                                                    pageData.AddRedrawRectangle(new RECTANGLE(xRect));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
						}

						//transform all boxes into the given pixelcoordinatesystem
						RECTANGLE[] redrawRectangles = pageData.RedrawRectangles;
						RECTANGLE[] transformedBoxes = new RECTANGLE[pageData.RedrawRectangleCount];
						for(int i = 0; i < transformedBoxes.Length; i++)
						{
							// Same conversion and the same 20-pixel growth as in
							// Draw_SwitchMapLayer.
							transformedBoxes[i] = ldc.FromLayoutToClipBoxPixel(redrawRectangles[i]);
							transformedBoxes[i].Left -= 20;
							transformedBoxes[i].Right += 20;
							transformedBoxes[i].Top -= 20;
							transformedBoxes[i].Bottom += 20;
						}

						//perform overdrawing effect
						using (Graphics g = Graphics.FromImage(targetBitmap))
						{
							// The clip covers the whole bitmap, and Draw narrows it to the boxes.
							// All passed layers go to Draw, which keeps only those with any
							// selection for its overlay.
							g.SetClip(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height));
							this.Draw(g, transformedBoxes, ldc, TimeSpan.Zero, null, mapLayers, false, targetBitmap, true);
						}

						// Skips the toggle branch; the finally block still commits.
						return;
					}
					else //lets toggle between the selection states
					{
                        // Only layers whose selection actually changed are toggled; layers with a
                        // change count of zero are left alone.
                        mapLayers = workLayers.ToArray();

                        // DrawSelection clears the swap bitmap to black before the changes are
                        // drawn into it.
                        using (Bitmap swapBitmap = new Bitmap(targetBitmap.Width, targetBitmap.Height, PixelFormat.Format32bppArgb))
                        {
                            Graphics g = Graphics.FromImage(swapBitmap);
                            g.SetClip(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height));

                            DrawManager dm = new DrawManager(g, ldc, new System.Drawing.Point(0, 0), Backend.CacheManager, TimeSpan.MaxValue, null, null, true);
                            try
                            {
                                using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
                                {
                                    // toggle=true asks the elements to draw only the change in
                                    // selection state, which the XOR loop below then flips into
                                    // the target.
                                    DrawSelection(dm, dmBuffer, new RECTANGLE(0, 0, targetBitmap.Width, targetBitmap.Height), ldc, mapLayers, true); 
                                }
                            }
                            finally
                            {
                                dm.Dispose();
                                g.Flush(FlushIntention.Sync);
                                g.Dispose();
                            }

                            // Both bitmaps are locked over their full size as 32bpp ARGB, so each
                            // uint read is one pixel.
                            BitmapData targetData = targetBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                            BitmapData sourceData = swapBitmap.LockBits(new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                            try
                            {
                                int trgMod = targetData.Stride;
                                int srcMod = sourceData.Stride;
                                int width = targetBitmap.Width;
                                int height = targetBitmap.Height;
                                unsafe
                                {
                                    uint* trgBase = (uint*)targetData.Scan0.ToPointer();
                                    uint* srcBase = (uint*)sourceData.Scan0.ToPointer();
                                    for (int y = 0; y < height; y++)
                                    {
                                        uint* trgLine = (uint*)((byte*)trgBase + y * trgMod);
                                        uint* srcLine = (uint*)((byte*)srcBase + y * srcMod);
                                        for (int x = 0; x < width; x++)
                                        {
                                            if ((srcLine[x] & 0xFFFFFF) != 0)
                                                // toggle the 1-bits of the swap bitmap into the target bitmap
                                                trgLine[x] ^= 0x808080;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                targetBitmap.UnlockBits(targetData);
                                swapBitmap.UnlockBits(sourceData);
                            }
                        }
					}
				}
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Renders the chosen elements of this page and of its master page into an EMF metafile.
		/// The frame is the pixel box of their combined formatted rectangles at dpi. Null or empty
		/// key arrays return null, and master elements are drawn before page elements. The caller
		/// owns the returned metafile.
		/// </summary>
		public Metafile DrawElementsToMetafile(int[] elementKeys, int dpi)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(null == elementKeys || 0 == elementKeys.Length)
				return null;

			Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
				_layout.ReadLock(ta);
				elementKeys = (int[])elementKeys.Clone();

				// Starts as an inverted box (Left=MaxValue, Right=MinValue) so the first CombineL
				// takes the element's box; if no key matched, Left stays greater than Right and
				// the box is replaced by an empty one below.
				RECTANGLE boundingBox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);

				// Example: key 40 is not found here but is a main table key whose parts are 41 and
				// 42; if only 42 lies on this page, the entry 40 becomes 42.
				for(int i = 0; i < elementKeys.Length; i++)
				{
					// A key that is not on this page may be the main key of a multi-page table; it
					// is replaced by the first partner key found on this page. This changes only a
					// copy of the caller's array.
					if(null == this.FindElement(elementKeys[i]))
					{
						// Try master page
						if(_section.ContainsMainKey(elementKeys[i]))
						{
							int[] partnerKeys = _section.GetPartKeys_Impl(elementKeys[i]);
							foreach(int pk in partnerKeys)
							{
								if(null != FindElement(pk))
								{
									elementKeys[i] = pk;
									break;
								}
							}
						}
					}
				}

				// The keys must be sorted before the Array.BinarySearch calls below, otherwise
				// lookups miss keys.
				Array.Sort(elementKeys);

				// Master page elements take part in both the bounding box and the drawing when
				// their keys are listed.
				Page masterPage = (Page)_section.MasterPage;
				if(null != masterPage)
				{
					foreach (LayoutElement le in masterPage.InternalElements)
					{
						// A non-negative result of BinarySearch on the sorted copy means the key
						// is listed.
						if(Array.BinarySearch(elementKeys, le.Key) >= 0)
                            boundingBox = boundingBox.CombineL(le.FormattedRectangle);
					}
				}

				foreach (LayoutElement le in _elements)
				{
					if(Array.BinarySearch(elementKeys, le.Key) >= 0)
                        boundingBox = boundingBox.CombineL(le.FormattedRectangle);
				}

				if(boundingBox.Left > boundingBox.Right)
					boundingBox = new RECTANGLE(0, 0, 0, 0);


                // The display context maps the whole section onto a pixel area of paper size at
                // dpi. Example: a section 8.5 inches wide at 300 dpi gives 2550 pixels; the int
                // cast drops fractions.
                LayoutDisplayContext ldc = new LayoutDisplayContext();
                Size paperSize = new Size((int)(UnitConverter.Convert(InternalLengthUnit.LayoutUnit,LayoutLengthUnit.Inch, Section.Size.Width)*dpi), (int)(UnitConverter.Convert(InternalLengthUnit.LayoutUnit,LayoutLengthUnit.Inch,Section.Size.Height)*dpi));
                RECTANGLE area = new RECTANGLE(0, 0, paperSize.Width, paperSize.Height);
                ldc.Init(area, Section.Size, 1.0f);

                // Pixel box of the selected elements in that paper-sized coordinate system.
                RECTANGLE clipBox = ldc.FromLayoutToClipBoxPixel(boundingBox);
                Metafile metaFile = null;

                // The 1x1 bitmap only provides a reference HDC at the requested dpi for the
                // metafile; nothing is drawn into it.
                using (Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
                {
                    bmp.SetResolution(dpi, dpi);

                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // The HDC is released in finally before the Graphics is disposed, as GDI+
                        // requires after GetHdc.
                        IntPtr hdc = g.GetHdc();
                        try
                        {
                            System.Drawing.Rectangle frame = clipBox.RectangleP;
                            // One pixel is added to each edge so that the right and bottom border
                            // of the clip box fall inside the metafile frame.
                            frame.Width += 1;
                            frame.Height += 1;
                            // EmfOnly records plain EMF records; the frame is given in pixels of
                            // the 1x1 reference device.
                            metaFile = new Metafile(hdc, frame, MetafileFrameUnit.Pixel, EmfType.EmfOnly);

                            using (Graphics graphicsMeta = Graphics.FromImage(metaFile))
                            {
                                // Drawing goes through a Graphics on the metafile, so the output
                                // is recorded rather than rasterised.
                                using (DrawManager dm = new DrawManager(graphicsMeta, ldc, new Point(0, 0), Backend.CacheManager, TimeSpan.MaxValue, null, null, true))
                                {
                                    using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
                                    {
                                        // Limits drawing to the box of the selected elements.
                                        dm.SetMainPixelClip(clipBox);

                                        if (null != masterPage)
                                        {
                                            foreach (LayoutElement le in masterPage.InternalElements)
                                            {
                                                if (Array.BinarySearch(elementKeys, le.Key) >= 0)
                                                    le.Draw(dm, dmBuffer, clipBox, ldc, true, false, this);
                                            }
                                        }

                                        foreach (LayoutElement le in _elements)
                                        {
                                            if (Array.BinarySearch(elementKeys, le.Key) >= 0)
                                                le.Draw(dm, dmBuffer, clipBox, ldc, true, false, this);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            g.ReleaseHdc();
                        }
                    }
                }
                // The metafile is returned from inside the try block, and the finally block
                // commits afterwards.
                return metaFile;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
        }

		/// <summary>
		/// Renders the chosen elements into a bitmap cropped to their combined box plus a 100-unit
		/// margin. dpi is lowered when the longer edge would exceed maxEdgePixel pixels. Null or
		/// empty key arrays return null, and partner keys of multi-page tables are substituted as
		/// in DrawElementsToMetafile.
		/// </summary>
		public Bitmap DrawElementsToBitmap(int[] elementKeys, int dpi, int maxEdgePixel)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(null == elementKeys || 0 == elementKeys.Length)
				return null;

			// As in the metafile variant, the caller's array is cloned, so the partner-key
			// substitution below does not change it.
			int[] elementKeysClone = (int[])elementKeys.Clone();

			Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
				_layout.ReadLock(ta);
				// LoadNow runs under the read lock, before any element is searched.
				_layout.LoadNow();

				// Inverted start box, as in the metafile variant, so the first CombineL takes the
				// first element's box.
				RECTANGLE boundingBox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);

				for(int i = 0; i < elementKeysClone.Length; i++)
				{
					if(null == this.FindElement(elementKeysClone[i]))
					{
						// Try master page
						if(_section.ContainsMainKey(elementKeysClone[i]))
						{
							int[] partnerKeys = _section.GetPartKeys_Impl(elementKeysClone[i]);
							foreach(int pk in partnerKeys)
							{
								if(null != FindElement(pk))
								{
									elementKeysClone[i] = pk;
									break;
								}
							}
						}
					}
				}

				// Sorted for the BinarySearch calls that follow.
				Array.Sort(elementKeysClone);

				Page masterPage = (Page)_section.MasterPage;
				if(null != masterPage)
				{
					foreach (LayoutElement le in masterPage.InternalElements)
					{
						if(Array.BinarySearch(elementKeysClone, le.Key) >= 0)
						{
							boundingBox = boundingBox.CombineL(le.FormattedRectangle);
						}
					}
				}

				foreach (LayoutElement le in _elements)
				{
					if(Array.BinarySearch(elementKeysClone, le.Key) >= 0)
					{
						boundingBox = boundingBox.CombineL(le.FormattedRectangle);
					}
				}


				if(boundingBox.Left > boundingBox.Right)
					boundingBox = new RECTANGLE(0, 0, 0, 0);

				// A 100-unit margin is added around the elements. Top is increased and Bottom
				// decreased because layout Y grows upward.
				boundingBox.Left -= 100;
				boundingBox.Right += 100;
				boundingBox.Top += 100;
				boundingBox.Bottom -= 100;

			    float longerEdge = Math.Max(boundingBox.AbsWidth, boundingBox.AbsHeight);

                // The value is in inches, not millimetres, despite the name. Example: a longer
                // edge of 2 inches at 300 dpi gives 600 pixels; with maxEdgePixel 400 the dpi
                // drops to 200.
                double longerEdgeMM = UnitConverter.Convert(InternalLengthUnit.LayoutUnit,LayoutLengthUnit.Inch, longerEdge);

                //check if max pixel dimensions are violated
                if(longerEdgeMM * dpi > maxEdgePixel)
                {
                    // dpi never falls below 1, even for a very large bounding box.
                    dpi = Math.Max(1, (int)(maxEdgePixel/ longerEdgeMM));
                }

                // This first context only serves to find the pixel box of the bounding box at the
                // final dpi.
                LayoutDisplayContext ldc = new LayoutDisplayContext();
                Size paperSize = new Size((int)(UnitConverter.Convert(InternalLengthUnit.LayoutUnit,LayoutLengthUnit.Inch, Section.Size.Width)*dpi), (int)(UnitConverter.Convert(InternalLengthUnit.LayoutUnit,LayoutLengthUnit.Inch,Section.Size.Height)*dpi));
                RECTANGLE area = new RECTANGLE(0, 0, paperSize.Width, paperSize.Height);
                ldc.Init(area, Section.Size, 1.0f);

                RECTANGLE clipBox = ldc.FromLayoutToClipBoxPixel(boundingBox);
                // Bitmap coordinates start at 0,0 and take the clip box's width and height.
                RECTANGLE bitmapBound = new RECTANGLE(0, 0, clipBox.AbsWidth, clipBox.AbsHeight);
                // The display context is re-initialised so that the bounding box maps onto a
                // bitmap starting at pixel 0,0 with the clip box's size.
                ldc.Init(new RECTANGLE(boundingBox), bitmapBound, 1.0f);

                // This DrawManager receives the bitmap size and dpi instead of a Graphics, and its
                // Result is the bitmap returned below.
                using (DrawManager dm = new DrawManager(ldc, clipBox.AbsWidth, clipBox.AbsHeight, dpi, Backend.CacheManager, true))
                {
                    using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
                    {
                        dm.SetMainPixelClip(bitmapBound);

                        if (null != masterPage)
                        {
                            foreach (LayoutElement le in masterPage.InternalElements)
                            {
                                if (Array.BinarySearch(elementKeysClone, le.Key) >= 0)
                                {
                                    le.Draw(dm, dmBuffer, bitmapBound, ldc, true, false, this);
                                }
                            }
                        }

                        foreach (LayoutElement le in _elements)
                        {
                            if (Array.BinarySearch(elementKeysClone, le.Key) >= 0)
                            {
                                le.Draw(dm, dmBuffer, bitmapBound, ldc, true, false, this);
                            }
                        }
                    }

                    // Result is read inside the using block, before the manager is disposed.
                    return dm.Result;
                }
            }
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// add throws on a disposed page, while remove returns quietly so that handlers can be
		/// detached during teardown. Both accessors create the current user's PageUserData when it
		/// is missing.
		/// </summary>
		public event RedrawNeededHandler RedrawNeeded
		{
			add
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                // Delegates are kept per user in the multi-user manager under this page's key, not
                // in a field, so each user has its own subscriber list.
                PageUserData userData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey);
				if(null == userData)
				{
					userData = new PageUserData();
					MultiUserManager.SetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey, userData);
				}

				if(null == userData.RedrawDelegate)
					userData.RedrawDelegate = value;
				else
					userData.RedrawDelegate += value;
			}
			remove
			{
                if (_disposed)
                    return;

                PageUserData userData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey);
				if(null == userData)
				{
					userData = new PageUserData();
					MultiUserManager.SetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey, userData);
				}

				if(null != userData.RedrawDelegate)
					userData.RedrawDelegate -= value;
			}
		}

		/// <summary>
		/// Clears the cached preview and calls each user's redraw delegate with layoutRect. When
		/// updatePreviews is set and no map draws in the background, it also asks the layout for a
		/// preview update of this page. A master page then repeats all of this for every page of
		/// its section.
		/// </summary>
		public void FireRedrawNeeded(RECTANGLE layoutRect, bool updatePreviews)
		{
            if (_disposed)
                return;

			// _preview is read and written only under ThreadSync on this page, here as in
			// GetPreview and CreatePreview.
			ThreadSync.Enter(this);
			try
			{
				_preview = null;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
			// Each delegate receives a one-element array holding the rectangle it was fired for,
			// not the user's pending rectangles.
			RECTANGLE[] rects = { layoutRect };


            Dictionary<string, object> userData = SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetObjectForAllUsers(((Project)_layout.Project).ID, this.MultiUserManagerKey);
            foreach (PageUserData d in userData.Values)
            {
                if (null != d.RedrawDelegate)
                {
                    // The redraw rectangles are saved before the delegate call and put back
                    // afterwards, so handlers that consume rectangles do not clear the pending
                    // list.
                    RECTANGLE[] reset = (RECTANGLE[])d.RedrawRectangles.Clone();
                    int resetCount = d.RedrawRectangleCount;
                    d.RedrawDelegate(rects);
                    d.RedrawRectangleCount = resetCount;
                    d.RedrawRectangles = reset;

                    // The preview request sits inside the user loop, so with two users that have
                    // delegates it can be sent twice; DrawingInBackground opens a read transaction
                    // each time.
                    if (updatePreviews && !this.DrawingInBackground)
                        _layout.FirePreviewUpdate(new object[] { _key });
                }
            }

            // A master page is drawn on every page of its section, so each page is notified as
            // well.
            if (this.IsMasterPage())
            {
                foreach (Page p in _section.GetPages())
                {
                    p.FireRedrawNeeded(layoutRect, updatePreviews);
                }
            }
        }

        /// <summary>
        /// Drops the cached preview and asks the layout to update previews. A normal page asks for
        /// its own key; a master page asks for the key of each page of the section, without its
        /// own.
        /// </summary>
        public void CheckFirePreviewReady()
		{
            if (_disposed)
                return;

			ThreadSync.Enter(this);
			try
			{
				_preview = null;
			}
			finally
			{
				ThreadSync.Exit(this);
			}

			if(this.IsMasterPage())
			{
				foreach(Page p in _section.GetPages())
				{
					_layout.FirePreviewUpdate(new object[] { p._key });
				}
			}
			else
			{
				_layout.FirePreviewUpdate(new object[] { _key });
			}
		}
	
		/// <summary>
		/// Changed subscribers are stored per user, like RedrawNeeded ones. Unlike RedrawNeeded,
		/// remove does not create missing user data.
		/// </summary>
		public event ChangeEventHandler Changed
		{
			add
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                PageUserData userData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey);
				if(null == userData)
				{
					userData = new PageUserData();
					MultiUserManager.SetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey, userData);
				}

				if(null == userData.ChangedDelegate)
					userData.ChangedDelegate = value;
				else
					userData.ChangedDelegate += value;
			}
			remove
			{
                if (_disposed)
                    return;

                PageUserData userData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey);
				if(null != userData && null != userData.ChangedDelegate)
					userData.ChangedDelegate -= value;
			}
		}

		/// <summary>
		/// Sends page change notifications to each user's Changed delegate; only keys of changes
		/// that are PageChangeTypes count. Each InteractionStarted entry is sent at once with its
		/// initiators, and the other flags are ORed into one call per user afterwards. With
		/// onlyActiveUser set, only the current user's data receives calls. The third argument
		/// tells each handler whether it belongs to the current user.
		/// </summary>
		public void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
		{
            if (_disposed)
                return;

            Dictionary<string, object> userData = MultiUserManager.GetObjectForAllUsers(((Project)_layout.Project).ID, MultiUserManagerKey);
			// With no user data registered for this page, no change is reported at all.
			if(userData.Count > 0)
			{
				// If the current user has no data this is null, so no user counts as active and
				// onlyActiveUser sends nothing.
				PageUserData activePageUserData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, MultiUserManagerKey);
				PageChangeTypes summaryFlags = (PageChangeTypes)0;
				foreach(DictionaryEntry entry in changes)
				{
					if(entry.Key is PageChangeTypes)
					{
						PageChangeTypes flag = (PageChangeTypes)entry.Key;
						// InteractionStarted is sent at once and separately with a copy of its
						// initiators; all other flags are ORed into one summary call below.
						if(flag == (PageChangeTypes)PageChangeTypes_Extended.InteractionStarted)
						{
							// entry.Value must be an object[]; one clone per entry is shared by
							// all handlers.
							object[] initiators = (object[])((object[])entry.Value).Clone();
							foreach(PageUserData pud in userData.Values)
							{
								if(!onlyActiveUser || ReferenceEquals(pud, activePageUserData))
								{
									if(null != pud.ChangedDelegate)
										pud.ChangedDelegate(this, (int)PageChangeTypes_Extended.InteractionStarted, ReferenceEquals(pud, activePageUserData), initiators);
								}
							}
						}
						else
						{
							summaryFlags |= flag;
						}
					}
				}
				// The summary call is made even when summaryFlags is zero, for example when
				// InteractionStarted was the only flag. Example: entries for flags A and B give
				// one call with A|B per user.
				foreach(PageUserData pud in userData.Values)
				{
					if(null != pud.ChangedDelegate)
					{
						if(!onlyActiveUser || ReferenceEquals(pud, activePageUserData))
							pud.ChangedDelegate(this, (int)summaryFlags, ReferenceEquals(pud, activePageUserData), null);
					}
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Replaces the given elements with a new GroupElement in a named, undoable transaction.
		/// Each element must be non-null, ungrouped, a top-level entry of this page and not a
		/// table; otherwise an exception rolls everything back. The group takes the list index of
		/// the highest-index member and, on normal pages, the z position of the highest-z member.
		/// Its bounding rectangle is the union of the members' rectangles.
		/// </summary>
		public IGroupElement Group(ILayoutElement[] elements)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction("TA_GroupElements");
			try
			{
				_layout.WriteLock(ta);

				// The memento is saved before any list change, so undo restores the former element
				// array.
				ta.SaveObjectMemento(this);

				int indexMax = -1;
				int zPositionMax = -1;
				// Master-page elements have no z values in the layout, so z positions are only
				// read and changed for normal pages.
				bool is_master_page = (this.Section.MasterPage != null && this.Section.MasterPage.Key == this._key);
                foreach (LayoutElement le in elements)
                {
                    if (le == null)
                        throw new NullReferenceException();

                    if (le.Group != null)
                        throw new ArgumentException("Err_CantGroupGroupedElements");

                    // IndexOf finds top-level entries only, so an element inside another group
                    // fails this test.
                    int index = _elements.IndexOf(le);
					if(index < 0)
						throw new ArgumentException("Err_ElementDoesNotBelongToLayout");

					// Tables can span pages and so cannot be grouped.
					if(le is TableElement)
						throw new ArgumentException("Err_CantGroupMultiPageElements");

					if(index > indexMax)
						indexMax = index;
					
					if(!is_master_page)
					{
						int zPosition = _layout.GetZPosition_Impl(le.Key);
						if(zPosition > zPositionMax)
							zPositionMax = zPosition;
					}

					// Pre-change event per member; HandleMyEvents then marks each member's current
					// area for redraw.
					EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{le.Key});
                }

				// indexMax stays -1 only when elements is empty; the group is then appended at the
				// end.
				if(indexMax < 0)
				{
					// Example: an empty elements array on a page with 5 entries gives indexMax 5.
					indexMax = _elements.Count;
					if(!is_master_page)
						zPositionMax = _layout.ElementCount;
				}

				// Finally create the GroupElement
				int groupElementKey = _layout.CreateElementKey();
				GroupElement groupElement = new GroupElement(_layout, this, null, groupElementKey, elements, -1);

				// Remove elements from layout
                foreach (LayoutElement le in elements)
                {
                    // Members are handed to AddRemovedElement, and Ungroup reverses this with
                    // RemoveRemovedElement.
                    _layout.AddRemovedElement(le);
                }

				// The group is inserted at the highest index of its members before they are
				// removed, so it takes the topmost member's place in the order.
				_elements.Insert(indexMax, groupElement);
				// Example: members at z 3 and 7. The group's value is inserted at 7 and the
				// members' values are then removed, so the group lands directly below every
				// element that was above the topmost member.
				if(!is_master_page)
					_layout.InsertZValue_Impl(zPositionMax, groupElement.Key, ta);

				// elements must not be empty here; elements[0] throws on an empty array.
				RECTANGLE boundingRect = elements[0].Rectangle;

				foreach (LayoutElement le in elements)
				{
					boundingRect = boundingRect.CombineL(le.Rectangle);
				}

				// The union uses Rectangle, not FormattedRectangle.
				groupElement.SetBoundingRectangle(boundingRect);

                foreach (LayoutElement le in elements)
				{
					_elements.Remove(le);
					if(!is_master_page)
						_layout.RemoveZValue_Impl(le.Key, ta);
				}

				// Post-change event with the group's key, so the group's area is marked for
				// redraw.
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{groupElement.Key});
				return groupElement;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		#region IEventSource Members

		/// <summary>
		/// Returns true for every event type.
		/// </summary>
		public bool SaveForReplay(EventHub.EventType type)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Throws NotSupportedException for any block code.
		/// </summary>
		public long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Discards this page's elements. Elements with a negative write-back offset have their
		/// data deleted, the others are disposed, and the list is cleared. Each user's pending
		/// redraw count is then set to zero. Dispose calls this before it sets the disposed flag.
		/// </summary>
		public void Revert()
		{
            if (_disposed)
                return;

            foreach(LayoutElement le in _elements)
            {
                // A negative write-back offset marks an element never written to the target
                // layout, so its data is deleted outright; saved elements are only disposed.
                if (le.WriteBackInternalOffset < 0)
                {
                    // This is a new Element. So it is not referenced in the destination layout. Hence completely delete it.
                    le.DeleteData(false);
                }
                else
                {
                    le.Dispose();
                }
            }
            _elements.Clear();

            Dictionary<string, object> userDatas = MultiUserManager.GetObjectForAllUsers(((Project)_layout.Project).ID, this.MultiUserManagerKey);
            foreach (KeyValuePair<string, object> pair in userDatas)
            {
                PageUserData userData = (PageUserData)pair.Value; 
                userData.RedrawRectangleCount = 0;
            }
		}

		/// <summary>
		/// Follows the shape of the other Add methods (see AddEllipse). In the same transaction,
		/// every element of the page also updates its references and the new chart fills itself
		/// from the layer.
		/// </summary>
		public IChartElement AddChart(RECTANGLE r, ChartDescription[] partialCharts, ChartDataSourceMode[] dataSourceMode, int[][] objectKeys, string[] formula, IMapLayer mapLayer, ILayer layer)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // LoadNow runs before the transaction starts, as in most Add methods.
            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddChartElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				// The pre-change event fires before the element exists, so HandleMyEvents finds
				// nothing for the key. The post-change event fires after ArrangeToTopOfPage, finds
				// the element and marks its area.
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				ChartElement le = new ChartElement(_layout, this, null, key, r, -1, partialCharts, dataSourceMode, objectKeys, formula, mapLayer, layer);
				ArrangeToTopOfPage(le, ta);
				UpdateReferences(_layout.OpenInstances);
				le.UpdateDataFromLayer(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// A table with fixed content in DataStoredInTable mode; no layer or object keys are
		/// involved.
		/// </summary>
		public ITableElement AddTable(String[][] content, RECTANGLE r, float[] widths, String[] statisticStrings, bool repeatTitle, bool supportMultiLineText)
		{
			return this.AddTable(r, widths, TableDataSourceMode.DataStoredInTable, content, null, null, false, null, null, null, null, statisticStrings, repeatTitle, supportMultiLineText, null);
		}

        public ITOCElement AddTOC(RECTANGLE r, bool supportMultiLineText, TOCFormat tocFormat)
        {
            // A TOC uses four empty statistic strings.
            String[] statisticStrings = new String[4] { String.Empty, String.Empty, String.Empty, String.Empty };
            return this.AddTable(r, null, TableDataSourceMode.DataStoredInTOC, null, null, null, false, null, null, null, null, statisticStrings, false, supportMultiLineText, tocFormat);
        }

		public ITableElement AddTable(ILayer layer, int[] columnIDs, int[] objectKeys, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			// Null or empty arrays are rejected before any transaction is opened.
			if(null == objectKeys || objectKeys.Length == 0)
				throw new NullReferenceException("Err_InvalidObjectKeysArray");

			// -3 and -2 as the only object key select the Fields and FieldValues data modes; any
			// other array is taken as the list of object keys.
			if(objectKeys.Length == 1 && objectKeys[0] == -3)
			{
				return this.AddTable(r, widths, TableDataSourceMode.Fields, null, layer, columnIDs, showColumnTitles, null, null, null, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, null);
			}
			else if(objectKeys.Length == 1 && objectKeys[0] == -2)
			{
				return this.AddTable(r, widths, TableDataSourceMode.FieldValues, null, layer, columnIDs, showColumnTitles, null, null, null, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, null);
			}
			else // normal handling for selected or all objects
			{
				return this.AddTable(r, widths, TableDataSourceMode.AttributesForLayer, null, layer, columnIDs, showColumnTitles, objectKeys, null, null, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, null);
			}
		}

		/// <summary>
		/// AttributesInView mode; only the map layer, column IDs and statistics are passed, with no
		/// layer and no object keys.
		/// </summary>
		public ITableElement AddTable(IMapLayer mapLayer, int[] columnIDs, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			return this.AddTable(r, widths, TableDataSourceMode.AttributesInView, null, null, columnIDs, showColumnTitles, null, null, mapLayer, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, null);
		}

		/// <summary>
		/// FieldsFilteredByFormula mode, passing the layer and the formula.
		/// </summary>
		public ITableElement AddTable(ILayer layer, int[] columnIDs, string formula, RECTANGLE r, float[] widths, int[] statisticKeys, string[] statisticStrings, bool showColumnTitles, bool repeatTitle, bool supportMultiLineText)
		{
			return this.AddTable(r, widths, TableDataSourceMode.FieldsFilteredByFormula, null, layer, columnIDs, showColumnTitles, null, formula, null, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, null);
		}

        /// <summary>
        /// Typical Add method. It loads the layout, opens a named transaction with a write lock,
        /// saves a memento and clamps the rectangle to the page height. It then creates a key,
        /// fires the pre-change event, builds the element, places it on top of the z order and
        /// fires the post-change event. Any exception rolls the whole step back.
        /// </summary>
        public IEllipseElement AddEllipse(RECTANGLE r)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddEllipseElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				EllipseElement le = new EllipseElement(_layout, this, null, key, r, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds the image bytes as an exclusive project resource and fits the rectangle to the
		/// image's aspect ratio. If the bytes are not a readable image, Image.FromStream in
		/// ShrinkRectangle throws and the transaction is rolled back.
		/// </summary>
		public IImageElement AddImage(RECTANGLE r, byte[] imageData)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddImageElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				EmbeddedResource res = (EmbeddedResource)_layout.Project.AddExclusiveResource(imageData);
				// The rectangle is shrunk to the image's aspect ratio after the resource is added,
				// since the image size is read from that resource.
				r = ShrinkRectangle(r, res);
				ImageElement le = new ImageElement(_layout, this, null, key, r, res, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Same as the byte variant but reads the image from a file; here the resource is added and
		/// the rectangle fitted before the key is created.
		/// </summary>
		public IImageElement AddImage(RECTANGLE r, String filename)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddImageElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);
				EmbeddedResource res = (EmbeddedResource)((Project)_layout.Project).AddExclusiveResource(filename);
				r = ShrinkRectangle(r, res);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});

				ImageElement le;
				le = new ImageElement(_layout, this, null, key, r, res, -1);
				ArrangeToTopOfPage(le, ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds a legend for map. The map must belong to this layout, otherwise ArgumentException
		/// is thrown before any transaction starts. The legend is filled with default contents
		/// after it is placed.
		/// </summary>
		public IMapLegendElement AddLegend(RECTANGLE r, IMap map)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_layout.LoadNow();
            if (map.Owner != _layout)
            {
                throw new ArgumentException();
            }
            Transaction ta = _layout.StartAndGetTransaction("TA_AddLegendElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				MapLegendElement le;
				le = new MapLegendElement(map as Map, this, r, key);
				ArrangeToTopOfPage(le, ta);
				le.FillWithDefaultContents();

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds an empty map element.
		/// </summary>
		public IMap AddMap(RECTANGLE r)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
			Transaction ta = _layout.StartAndGetTransaction("TA_AddMapElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				Map le;
				le = new Map(_layout, this, null, key, r);
				ArrangeToTopOfPage(le, ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds a map and appends each layer in array order; the foreach casts every ILayer to
		/// Layer. After the layers are in, the map is fitted to all its content, the user view is
		/// set to default, and the zoom stack is cleared.
		/// </summary>
		public IMap AddMap(RECTANGLE r, ILayer[] layers)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddMapElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				Map le;
				le = new Map(_layout, this, null, key, r);
				ArrangeToTopOfPage(le, ta);

				foreach(Layer childLayer in layers)
				{
					le.AddLayer(le.MapLayerCount, childLayer);
				}
				le.FitInAll();
				le.UserToDefault();

				le.ClearCurrentZoomStack();

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds a map scale bound to map; the background brush takes the description's BackColor as
		/// its Background.
		/// </summary>
		public IMapScaleElement AddMapScale(RECTANGLE r, IMap map, MapScaleDescription description)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddMapScaleElement");
			try
			{
                _layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});

				BrushDescription backBrush = BrushDescription.CreateDefault();
				backBrush.Background = description.BackColor;

				MapScaleElement mse = new MapScaleElement(map as Map, this, null, key, r, -1, description, backBrush);
				ArrangeToTopOfPage(mse, ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return mse;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds a north arrow bound to map; here the description's BackColor is written to the
		/// brush's Foreground.
		/// </summary>
		public INorthArrowElement AddNorthArrow(RECTANGLE r, IMap map, NorthArrowDescription description)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddNorthArrowElement");
			try
			{
                _layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				r = CrushToHeight(r);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});

				BrushDescription backBrush = BrushDescription.CreateDefault();
				backBrush.Foreground = description.BackColor;

				NorthArrowElement mse = new NorthArrowElement(map as Map, this, null, key, r, -1, description, backBrush);
				ArrangeToTopOfPage(mse, ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return mse;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Inserts an OLE object chosen through a dialog into an empty exclusive resource, whose
		/// stream receives the object. On any failure that resource is deleted. A
		/// TransactionCancelledException returns null with activateImmediately set to false; other
		/// exceptions propagate and roll back.
		/// </summary>
		public IOleElement AddOleObject(RECTANGLE r, OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddOleElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				EmbeddedResource res = (EmbeddedResource)_layout.Project.AddExclusiveResource(new byte[]{});

				OleObject oleObject = null;
				try 
				{
                    // The rectangle's size is passed as the object's size, and the call sets
                    // activateImmediately.
                    oleObject = OleObject.CreateFromDialog(res.ResourceStream, oleData, filenameBuffer, new Size(r.AbsWidth, r.AbsHeight), out activateImmediately);
				}
				catch(Exception ex) 
				{
                    // The empty resource made for the OLE object is deleted again on any failure;
                    // a cancelled dialog returns null instead of throwing.
                    _layout.Project.DeleteMember(res.Key);
					if(ex is TransactionCancelledException)
					{
						activateImmediately = false;
						return null;
					}
					throw;
				}

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				OleElement le;
				le = new OleElement(_layout, this, null, key, r, oleObject, res.Key, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});

				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Embeds a dropped data object centred on center at its preferred size, pushes the
		/// rectangle inside the page and clamps it to the page height.
		/// </summary>
		public IOleElement AddOleObject(Point center, System.Runtime.InteropServices.ComTypes.IDataObject iDataObject)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_layout.LoadNow();
			Transaction ta = _layout.StartAndGetTransaction("TA_AddOleElement");
            try
            {
                _layout.WriteLock(ta);
                ta.SaveObjectMemento(this);

                EmbeddedResource res = (EmbeddedResource)_layout.Project.AddExclusiveResource(new byte[] { });

                OleObject oleObject = OleObject.CreateEmbeddedObject(res.ResourceStream, iDataObject);
                Size size = oleObject.PreferredSize;
                // Integer division halves the size, so an odd size loses one unit. Example: width
                // 101 at X 500 gives 450..550.
                RECTANGLE r = new RECTANGLE(
                    center.X - size.Width / 2, center.Y + size.Height / 2,
                    center.X + size.Width / 2, center.Y - size.Height / 2);

                // The rectangle centred on the drop point is pushed back inside the page: first
                // right, then left; if it is wider than the page the right edge is cut. Bottom and
                // top are then pushed in the same way.
                if (r.Right > _section.Size.Width)
                {
                    // Example: page width 2000 and an object 2500 wide centred at 1000. The
                    // rectangle -250..2250 moves left to -500..2000, then right to 0..2500, and
                    // its right edge is cut to 2000.
                    int offset = r.Right - _section.Size.Width;
                    r.Left -= offset;
                    r.Right -= offset;
                }
                if (r.Left < 0)
                {
                    int offset = -r.Left;
                    r.Left += offset;
                    r.Right += offset;
                }
                if (r.Right > _section.Size.Width)
                {
                    r.Right = _section.Size.Width;
                }
                if (r.Bottom < 0)
                {
                    int offset = -r.Bottom;
                    r.Top += offset;
                    r.Bottom += offset;
                }
                if (r.Top > _section.Size.Height)
                {
                    int offset = r.Top - _section.Size.Height;
                    r.Top -= offset;
                    r.Bottom -= offset;
                }

                // An object taller than the page is not cut above; CrushToHeight then sets Top to
                // the page height minus 1 and raises Bottom to at least 1.
                r = CrushToHeight(r);

                int key = _layout.CreateElementKey();
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { key });
                OleElement le;
                le = new OleElement(_layout, this, null, key, r, oleObject, res.Key, -1);
                ArrangeToTopOfPage(le, ta);
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { key });

                return le;
            }
            catch
            {
                _layout.RollbackTransaction();
                throw;
            }
            finally
            {
                _layout.CommitTransaction();
            }
        }

		/// <summary>
		/// Loads an OLE object from an existing resource; no new resource is created, and the
		/// element refers to resource.Key.
		/// </summary>
		public IOleElement AddOleObject(RECTANGLE r, IEmbeddedResource resource, bool displayAsIcon)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddOleElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				OleObject oleObject = OleObject.LoadEmbeddedObject(resource.ResourceStream, displayAsIcon);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				OleElement le;
				le = new OleElement(_layout, this, null, key, r, oleObject, resource.Key, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});

				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Creates an OLE object from a file in a new empty resource: linked to the file when
		/// asLink is set, embedded otherwise.
		/// </summary>
		public IOleElement AddOleObject(RECTANGLE r, String filename, bool asLink)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddOleElement");
			try 
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				EmbeddedResource res = (EmbeddedResource)_layout.Project.AddExclusiveResource(new byte[]{});

				OleObject oleObject;
				if(asLink)
				{
					oleObject = OleObject.CreateLinkedObject(res.ResourceStream, filename);
				}
				else
				{
					oleObject = OleObject.CreateEmbeddedObject(res.ResourceStream, filename);
				}

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				OleElement le;
				le = new OleElement(_layout, this, null, key, r, oleObject, res.Key, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});

				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Adds a polygon. The caller's points array is changed in place by
		/// StretchVerticalToHeight, and no rectangle clamping applies.
		/// </summary>
		public IPolygonElement AddPolygon(Point[] points)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddPolygonElement");
			try 
			{	
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				// 1. cramp points to height of internal size
				StretchVerticalToHeight(points);
				
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				PolygonElement le;
				le = new PolygonElement(_layout, this, null, key, points, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;

			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Same as AddPolygon for an open polyline; the caller's points array is changed in place.
		/// </summary>
		public IPolylineElement AddPolyline(Point[] points)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddPolylineElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				// 1. cramp points to height of internal size
				StretchVerticalToHeight(points);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				PolylineElement le;
				le = new PolylineElement(_layout, this, null, key, points, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Plain rectangle element; the final -1 matches the other element constructors.
		/// </summary>
		public IRectangleElement AddRectangle(RECTANGLE r)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddRectangleElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				RectangleElement le;
				le = new RectangleElement(_layout, this, null, key, r, -1);
                ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Rounded variant; roundRadius goes straight to the element.
		/// </summary>
		public IRectangleElement AddRoundedRectangle(RECTANGLE r, int roundRadius)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddRoundedRectangleElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				RectangleElement le = new RectangleElement(_layout, this, null, key, r, roundRadius, -1);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Forwards with heading level -1.
		/// </summary>
		public ITextElement AddText(RECTANGLE r, string text, FontDescription font)
		{
			return this.AddText(r, text, font, -1);
		}

		public ITextElement AddText(RECTANGLE r, string text, FontDescription font, int headingLevel)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Transaction ta = _layout.StartAndGetTransaction("TA_AddTextElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);
				r = CrushToHeight(r);

				int key = _layout.CreateElementKey();
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { key });
				TextElement le = new TextElement(_layout, this, null, key, r, text, font, -1, headingLevel);
				ArrangeToTopOfPage(le, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
            }
            catch
            {
                _layout.RollbackTransaction();
                throw;
            }
            finally
            {
                _layout.CommitTransaction();
            }
		}

		#region IPage Members

		/// <summary>
		/// Returns the section under a read lock.
		/// </summary>
		ISection IPage.Section
		{
			get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _layout.StartAndGetTransaction(null);
				try 
				{
					_layout.ReadLock(ta);
					return _section;
				}
				catch 
				{
                    _layout.RollbackTransaction();
					throw;
				}
				finally
				{
                    _layout.CommitTransaction();
				}
			}
		}
		
		/// <summary>
		/// Counts top-level entries, table parts included; group members and master page elements
		/// are not counted.
		/// </summary>
		public int ElementCount
		{
			get
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _layout.StartAndGetTransaction(null);
				try 
				{
					_layout.ReadLock(ta);
					return _elements.Count;
				}
				catch 
				{
                    _layout.RollbackTransaction();
					throw;
				}
				finally
				{
                    _layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Sums SingleElementCount over the top-level elements. A normal page adds its master
		/// page's count, so PDF progress also covers master elements.
		/// </summary>
		public int SingleElementCount
		{
			get 
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction ta = _layout.StartAndGetTransaction(null);
				try 
				{
					_layout.ReadLock(ta);
					
					int retVal = 0;
					// A normal page also counts the elements of its master page, which are drawn
					// on it.
					if(!this.IsMasterPage())
						retVal += ((Page)_section.MasterPage).SingleElementCount;

					foreach(LayoutElement le in _elements)
					{
						retVal += le.SingleElementCount;
					}
					return retVal;
				}
				catch 
				{
                    _layout.RollbackTransaction();
					throw;
				}
				finally
				{
                    _layout.CommitTransaction();
				}
			}
		}


		/// <summary>
		/// Moves this page into section at index. A first transaction on the source layout
		/// assembles the page's tables, removes the page and, when the layouts differ, drops its z
		/// values. A second transaction on the target layout gives the page a new key, inserts it,
		/// rebinds it to the section, rescales its elements to the new size and margins and spreads
		/// tables again. A null section or an index out of range throws before any transaction.
		/// </summary>
		public void MoveTo(ISection isection, int index)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Section section = (Section)isection;
			if(null == section)
				throw new NullReferenceException("Err_SectionIsNull");
			section.Layout.LoadNow();

			// index may equal PageCount, which appends the page.
			if(index < 0 || index > section.PageCount)
				throw new ArgumentOutOfRangeException("Err_InvalidPageIndex");

			bool hasMasterTables = false;
			bool hasTables = false;
			// Moving runs in two transactions: one on the source layout removes the page, one on
			// the target layout inserts it. The source may be a different layout.
			Transaction collectChangesTa = _layout.StartAndGetTransaction("TA_CutPage");
			try
			{
								
				//move tables into new section (it,s neccessary to do assembling of tables)
				_layout.WriteLock(collectChangesTa);
				collectChangesTa.SaveObjectMemento(this);

				EventHub.FireEvent(collectChangesTa, _layout, EventHub.EventType.PagesChanged, false, new object[]{_key});

				// The loop runs over a copy, since assembling a table can change this page's list.
				List<LayoutElement> elementList = new List<LayoutElement>(_elements);
				foreach(LayoutElement le in elementList)
				{
					if(le is TableElement)
					{
						// For a table part, key becomes its main key and hasTables is set; a main
						// table of this section sets hasMasterTables.
						int key = le.Key;
						// A table part is mapped to its main key so the whole table is assembled
						// before the page leaves its section.
						if(this._section.ContainsCompositionKey(le.Key))
						{
							key = this._section.GetCompositionKey(key);
							hasTables = true;
						}
						else if(this._section.ContainsMainKey(key))
						{
							hasMasterTables = true;
						}
					
						if(_section.ContainsMainKey(key))
						{
							TableElement te = (TableElement)_section.FindElement(key);
							_section.AssembleTableElement(collectChangesTa, null, te);
						}
					}
				}

				int index_old = 0;
				IList<IPage> pages = _section.GetPages();
				foreach(Page p in pages)
				{
					if(p.Key == _key)
						break;

					index_old++;
				}

                // Removes the page from the source section's page array.
                _section.RemovePageFromArray(this, collectChangesTa);

                //only remove z-values if we weren't removed by the section's page.remove op
				//because then we get killed by the revert
				if(_section.Layout != section.Layout) 
					foreach(LayoutElement le in _elements)
                        _layout.RemoveZValue_Impl(le.Key, collectChangesTa);

				// Tables left in the source section are spread again only when a part left with
				// the page.
				if(_section != section)
				{
					if(hasTables)
					{
						_section.ArrangeElementsInSectionOnPages(null, -1, null, false);
					}
				}

				EventHub.FireEvent(collectChangesTa, _layout, EventHub.EventType.PagesChanged, true, new object[]{_key});
			}
			catch 
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}

			// The second transaction runs on the target layout and saves the target section's
			// memento.
			Transaction doOperateTa = section.Layout.StartAndGetTransaction("TA_InsertPage");
			try 
			{
				section.Layout.WriteLock(doOperateTa);
				doOperateTa.SaveObjectMemento(section);

				// The page gets a new key from the target layout, because keys are only unique
				// inside one layout.
				this._key = section.Layout.CreatePageKey();

				EventHub.FireEvent(doOperateTa, section.Layout, EventHub.EventType.PagesChanged, false, new object[]{_key});
			
				Section s = _section;
			
				// The page is added before ArrangeToSection, which then switches _section and
				// _layout to the target.
				section.AddPage(index, this, doOperateTa);
            	this.ArrangeToSection(section, doOperateTa);
            	// Elements are scaled from the old section's size and margins to the new ones; s
            	// holds the old section because ArrangeToSection has already replaced _section.
            	this.ReArrangeObjects(null, s.Size, s.HeaderMargin, s.FooterMargin, section.Size, section.HeaderMargin, section.FooterMargin, doOperateTa);

				// _layout already refers to the target layout here, so when the layouts differ
				// each element gets a new top z value there.
				foreach(LayoutElement le in _elements)
				{
					if(s.Layout != section.Layout)
						_layout.InsertZValue_Impl(_layout.ElementCount, le.Key, doOperateTa);
				}

				// The target spreads its tables again when the page held a main table, or when it
				// held a part and stayed in the same section.
				if(hasMasterTables || (_section == section && hasTables != false))
					section.ArrangeElementsInSectionOnPages(null, -1, null, false);
					
				EventHub.FireEvent(doOperateTa, section.Layout, EventHub.EventType.PagesChanged, true, new object[]{_key});
			}
			catch 
			{
				section.Layout.RollbackTransaction();
				throw;
			}
			finally
			{
				section.Layout.CommitTransaction();
			}
		}

		/// <summary>
		/// In map-only mode only that map's draw cache is cleared. Otherwise the cache of every
		/// element and of the master page (for a normal page) is cleared, together with the cached
		/// preview.
		/// </summary>
		public void InvalidateDrawCache()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
                _layout.ReadLock(ta);
                if (_layout.MapOnlyMap != null && _layout.MapOnlyMap.Page == this)
                {
                    ((Map)_layout.MapOnlyMap).InvalidateDrawCache();
                }
                else
                {
                    foreach (LayoutElement le in _elements)
					{
						le.InvalidateDrawCache();
					}
                    if (!this.IsMasterPage())
                    {
                        this.Section.MasterPage.InvalidateDrawCache();
                    }
                    _preview = null;
                }
            }
            catch
            {
                _layout.RollbackTransaction();
                throw;
            }
            finally
            {
                _layout.CommitTransaction();
            }
				
		}

		/// <summary>
		/// Tells whether DuplicateTo may insert at index. It returns false for a null section, an
		/// index out of range or a target page holding a table part, and true for appending. Both
		/// layouts are loaded first.
		/// </summary>
		public bool CanDuplicateTo(ISection isection, int index)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();

            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);

				Section section = (Section)isection;
				if(null == section)
					return false;
				section.Layout.LoadNow();

				if(index < 0 || index > section.PageCount)
					return false;


				// Appending after the last page is always allowed; inserting is refused only where
				// the page at index holds a table part.
				if(index == section.PageCount)
					return true;
			
				IList<IPage> pages = section.GetPages();
				if(null == pages || pages.Count <= index || null == pages[index])
					return false;

				foreach(LayoutElement le in ((Page)pages[index]).InternalElements)
				{
					if(le is TableElement)
					{
						if(section.ContainsCompositionKey(le.Key))
							return false;
					}
				}
				return true;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}
		
		/// <summary>
		/// Copies this page into section at index. In the source transaction, tables are assembled,
		/// all top-level elements are saved to a temporary stream and tables are spread again. In
		/// the target transaction a new page is inserted, the stream is read into it, and the
		/// target section spreads its elements again. Returns the new page.
		/// </summary>
		public IPage DuplicateTo(ISection isection, int index)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _layout.LoadNow();
            Section section = (Section)isection;
			if(null == section)
				throw new NullReferenceException("Err_SectionIsNull");
			section.Layout.LoadNow();

			if(index < 0 || index > section.PageCount)
				throw new ArgumentOutOfRangeException("Err_InvalidPageIndex");

			Page newPage;

			// Elements are serialised to a temporary stream within the source layout's transaction
			// and read back into the new page within the target layout's transaction.
			using(TempCacheStream tempStorage = new TempCacheStream(Backend.CacheManager))
			{
				Transaction collectChangesTa = _layout.StartAndGetTransaction("TA_CopyPage");
				try
				{
					_layout.WriteLock(collectChangesTa);

					collectChangesTa.SaveObjectMemento(this);

					bool hasTables = false;
					// Copy of the list, because assembling tables can change it.
					List<LayoutElement> elementList = new List<LayoutElement>(_elements);
					foreach(LayoutElement le in elementList)
					{
						if(le is TableElement)
						{
							hasTables = true;

							int key = le.Key;
							if(this._section.ContainsCompositionKey(le.Key))
							{
								key = this._section.GetCompositionKey(le.Key);
							}
							if(this.Section.ContainsMainKey(key))
							{
								TableElement te = (TableElement)_section.FindElement(key);
                                _section.AssembleTableElement(collectChangesTa, null, te);
							}
						}
					}

					List<int> elementKeysToSave = new List<int>();
					foreach(LayoutElement le in _elements)
					{
						elementKeysToSave.Add(le.Key);
					}

					// Every top-level entry is saved, table parts included.
					_layout.SaveElementsToStream(tempStorage, elementKeysToSave.ToArray());

					if(hasTables)
					{
						_section.ArrangeElementsInSectionOnPages(null, -1, null, false);
					}
				}
				catch 
				{
					_layout.RollbackTransaction();
					throw;
				}
				finally
				{
					_layout.CommitTransaction();
				}

                Transaction doOperateTa = section.Layout.StartAndGetTransaction("TA_InsertPage");
				try 
				{
					section.Layout.WriteLock(doOperateTa);
					doOperateTa.SaveObjectMemento(section);

					// The new page starts empty; its elements arrive from the stream.
					newPage = (Page)section.InsertPage(index);

					// Rewinds the stream to its start before reading.
					tempStorage.Position = 0;
					_layout.InsertElementsFromStream(newPage, tempStorage);
					section.ArrangeElementsInSectionOnPages();
					
				}
				catch 
				{
					section.Layout.RollbackTransaction();
					throw;
				}
				finally
				{
					section.Layout.CommitTransaction();
				}
			}

			return newPage;
		}

		/// <summary>
		/// Moves the element at list index position to the z slot of the element at newPosition;
		/// equal positions return at once. Table parts act as their main table. On a normal page
		/// the layout z value moves; a table with parts then re-sorts every affected page by z,
		/// while any other element moves within the list. On a master page only the list changes.
		/// </summary>
		public void SetElementZPosition(int position, int newPosition)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (position == newPosition)
				return;

			Transaction ta = _layout.StartAndGetTransaction("TA_ChangeElementPosition");
			try
			{
				_layout.WriteLock(ta);
                _layout.LoadNow();
                ta.SaveObjectMemento(this);

                // Bounds are checked after the memento, so an invalid index rolls the transaction
                // back.
                if (position < 0 || position >= _elements.Count)
                    throw new IndexOutOfRangeException("Err_ElementIndex");

                if (newPosition < 0 || newPosition >= _elements.Count)
                    throw new IndexOutOfRangeException("Err_ElementIndex");

                LayoutElement moveElement = _elements[position];
                // A table part is moved as its main table element.
                if (_section.ContainsCompositionKey(moveElement.Key))
                    moveElement = _section.FindElement(_section.GetCompositionKey(moveElement.Key));

                // The sender is the element, not the page, so this page's HandleMyEvents ignores
                // both ZOrderChanged events here.
                EventHub.FireEvent(ta, moveElement, EventHub.EventType.ZOrderChanged, false, new object[] { });

                int Zindex = _elements[newPosition].Key;
                if (_section.ContainsCompositionKey(Zindex))
                    Zindex = _section.GetCompositionKey(Zindex);

                int new_zValue = -1;
                if (!IsMasterPage())
                {
                    // The value is read before the element's own z value is removed. Example: with
                    // z order A,B,C, moving A onto C's slot gives B,C,A, and moving C onto A's
                    // slot gives C,A,B.
                    new_zValue = _layout.GetElementZPosition(Zindex);
                    _layout.RemoveZValue_Impl(moveElement.Key, ta);
                    _layout.InsertZValue_Impl(new_zValue, moveElement.Key, ta);
                }

                // A table with parts on several pages is reordered page by page from the layout z
                // values instead of by moving list entries.
                int[] dependentKeys = _section.GetPartKeys_Impl(moveElement.Key);
                if (dependentKeys != null && dependentKeys.Length > 0)
				{
                    ((Page)moveElement.Page).ReorderLayoutElements(ta);
					// For each part key, the first page holding that part is re-sorted; the page
					// list is fetched again for every key.
					for(int i=0; i < dependentKeys.Length; i++)
					{
						IList<IPage> pages = _section.GetPages();
						LayoutElement le;
						foreach(Page p in pages)
						{
							le = p.FindElement(dependentKeys[i]);
							if(null != le)
							{
                                p.ReorderLayoutElements(ta);
								break;
							}
						}
					}
				}
                else
                {
                    // Example: the list A,B,C,D with position 0 and newPosition 2 becomes B,C,A,D,
                    // because the insert works on the shortened list.
                    _elements.RemoveAt(position);
                    _elements.Insert(newPosition, moveElement);
                }

                EventHub.FireEvent(ta, moveElement, EventHub.EventType.ZOrderChanged, true, new object[] { });
            }
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Forwards to the layout under a read lock; the keys are not limited to elements of this
		/// page.
		/// </summary>
		public void SaveElementsToStream(Stream ms, int[] objectKeys)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);
                _layout.LoadNow();
                _layout.SaveElementsToStream(ms, objectKeys);
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Returns the cached preview whose longer edge equals pixelSize, building it when missing.
		/// The returned bitmap is the cached instance itself, shared with later callers until the
		/// cache is cleared.
		/// </summary>
		public Bitmap GetPreview(int pixelSize)
		{
			ThreadSync.Enter(this);
			try 
			{
				// The lock is released while the preview is built, because CreatePreview takes a
				// read lock; the loop rechecks since another thread may have cleared or replaced
				// the preview meanwhile.
				while(!this.PreviewValid(pixelSize))
				{
					// CreatePreview has to call ReadLock itself !!
					//
					// - In background threads (acquired through the threadpool) we
					// are not to acquire any GUI-thread locks via RW-Locks. So nobody is
					// to call us with a WriteLock held (For example, when executing
					// RemoveMember from PL/SQL).
					// - In the GUI thread we have to acquire a ReadLock before. But
					// since the PL/SQL-Thread is using a different RW-Lock the
					// deadlock detection doesn't work.
					ThreadSync.Exit(this);
					try 
					{
						CreatePreview(pixelSize);
					}
					finally
					{
						ThreadSync.Enter(this);
					}

					// It could happen that we have already unlocked the preview => so
					// repeat the outer loop.
				}
                return this._preview;
            }
            finally
            {
                ThreadSync.Exit(this);
            }
		}

		#endregion

		/// <summary>
		/// Returns the sorted keys of elements on other pages that reference maps of this page; the
		/// array is empty when the page holds no map.
		/// </summary>
		public int[] GetExternalReferencingKeys()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);

				List<int> localKeys = new List<int>();
				CollectMapKeys(localKeys);
				if(0 == localKeys.Count)
					return new int[0];

				localKeys.Sort();
				int[] keys = localKeys.ToArray();

				List<int> referencingKeys = new List<int>();
				_layout.CollectReferencingElements(keys, referencingKeys);

				// Elements on this page are removed, so only references from other pages are
				// returned; the loop runs backwards so RemoveAt does not skip entries.
				for(int i = referencingKeys.Count - 1; i >= 0; i--)
				{
					LayoutElement le = FindElement(referencingKeys[i]);
					if(null != le)
						referencingKeys.RemoveAt(i);
				}

				referencingKeys.Sort();
				return referencingKeys.ToArray();
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Measures text as it would appear on this page. Page fields are substituted for
		/// activePage, line breaks are added to fit availableWidth, and the returned size is that
		/// of the broken text.
		/// </summary>
		public Size GetLayoutTextSize(string text, SymeLor.GeoMarketing.Shared.FontDescription font, int availableWidth, IPage activePage)
		{
			// When the master page is shown on its own, page-dependent fields are replaced by a
			// three-character placeholder so that text size can still be measured.
			if(activePage == this && IsMasterPage())
			{
				// Substitute stuff that we know to be different on every page
				text = text.Replace(@"[PagePositionInSection]", @"XXX");
				text = text.Replace(@"[PageCountInSection]", @"XXX");
                text = text.Replace(@"[PagePositionInLayout]", @"XXX");
                text = text.Replace(@"[PageCountInLayout]", @"XXX");
                text = text.Replace(@"[SectionPosition]", @"XXX");
                text = text.Replace(@"[SectionCount]", @"XXX");
			}

			// Substitute resolves the remaining fields with this layout, this page and activePage
			// cast to Page.
			text = TextHelperClass.Substitute(text, this.Layout, this, (Page)activePage);
			return TextHelperClass.InsertAdditionalLineBreaks(ref text, font, availableWidth);
		}

		#region internal methods

        /// <summary>
        /// Adds one PDF page sized to the section in points, paints it white, and draws master
        /// elements and then page elements. Progress counts single elements, as a child of
        /// outerProgress when one is given. Returns false when the export was cancelled.
        /// </summary>
        internal bool DrawPdf(PdfDocument pdfDoc, int mapDpi, FileBuffer fileBuffer, SymeLor.GeoMarketing.Shared.Progress outerProgress)
        {
            IPdfPage page = pdfDoc.AddPage((float)UnitConverter.LayoutUnitsToPoint(_section.Size.Width), (float)UnitConverter.LayoutUnitsToPoint(_section.Size.Height));
            IGraphics graphic = page.Graphics;
            graphic.AlternateFill = true;
            graphic.Brush = new SolidColorBrush(Colors.White);
            graphic.DrawRectangle(0, 0, page.Width, page.Height, PaintMode.Paint);

            int elementCount = SingleElementCount;
            SymeLor.GeoMarketing.Shared.Progress progress;
            if (null == outerProgress)
                progress = new SymeLor.GeoMarketing.Shared.Progress("Progress_ExportPDF", 0, elementCount, 0, true);
            else
            {
                progress = outerProgress.CreateChild("Progress_ExportPDF_Page", 0, elementCount, true);
                // The format argument is the 1-based position of this page in the layout.
                progress.SetFormatArgs(this.Layout.GetPagePosition(this) + 1);
            }
            EventProgressParam epp = ((IProgress)_layout.Project.Backend).CreateProgress(progress);
            epp.FireStart();
            try
            {
                ((Page)_section.MasterPage).DrawPdf(graphic, this, mapDpi, fileBuffer, epp);
                // Cancelling during the master elements skips the page's own elements.
                if (epp.Cancelled)
                {
                    return false;
                }
                DrawPdf(graphic, this, mapDpi, fileBuffer, epp);
                graphic.Flush();

                return !epp.Cancelled;
            }
            finally
            {
                // FireReset runs on every exit, returns included.
                epp.FireReset();
            }
        }

        /// <summary>
        /// Draws each element with activePage, so page-dependent content is resolved for the page
        /// being exported; the loop stops at the first check after cancellation.
        /// </summary>
        private void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
        {
            foreach (LayoutElement le in _elements)
            {
                if (epp.Cancelled)
                    break;
                le.DrawPdf(igraphics, activePage, mapDpi, fileBuffer, epp);
            }
        }



		/// <summary>
		/// Passes updates on to every top-level element.
		/// </summary>
		internal void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
            foreach (LayoutElement le in _elements)
            {
                le.DestroyUnnecessaryBlocks(updates);
            }
		}

        /// <summary>
        /// Builds a masterPage or page XML element with key, width and height, plus one child per
        /// exported element. sortedElementKeys must be sorted ascending for BinarySearch; null
        /// exports every element.
        /// </summary>
        internal XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, LayoutExportCoverage exportCoverage, int[] sortedElementKeys, Dictionary<IBackendRenderer, object> rendererHints)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            XmlElement result = null;
            // Same test as IsMasterPage.
            if (this.Section.MasterPage != null && this.Section.MasterPage.Key == this.Key)
            {
                result = xmlDoc.CreateElement("masterPage");
            }
            else
            {
                result = xmlDoc.CreateElement("page");
            }
            result.SetAttribute("key", XmlTools.Format(_key));
            result.SetAttribute("width", XmlTools.Format(this.Section.Size.Width));
            result.SetAttribute("height", XmlTools.Format(this.Section.Size.Height));

            foreach (LayoutElement le in _elements)
            {
                int key = le.Key;
                // The sorted key filter is matched against the main key, so a table part is
                // exported when its table is selected.
                if (_section.ContainsCompositionKey(le.Key))
                {
                    key = _section.GetCompositionKey(le.Key);
                }
                if (sortedElementKeys == null || Array.BinarySearch(sortedElementKeys, key) >= 0)
                {
                    result.AppendChild(le.CreateXml(xmlDoc, saveBlocks, null, exportCoverage, rendererHints));
                }
            }

            return result;
        }
        /// <summary>
        /// Builds a standalone document whose worksheet root carries width and height but no key,
        /// the same root and attributes that InsertElementsFromStream reads. Unlike CreateXml, the
        /// filter compares each element's own key.
        /// </summary>
        internal XmlDocument CreateVersion12Xml(bool saveBlocks, LayoutExportCoverage exportCoverage, int[] sortedElementKeys, Dictionary<IBackendRenderer, object> rendererHints)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            XmlDocument resultDoc = new XmlDocument();

            XmlElement result = resultDoc.CreateElement("worksheet");
            resultDoc.AppendChild(result);
            result.SetAttribute("width", XmlTools.Format(this.Section.Size.Width));
            result.SetAttribute("height", XmlTools.Format(this.Section.Size.Height));

            foreach (LayoutElement le in _elements)
            {
                if (sortedElementKeys == null || Array.BinarySearch(sortedElementKeys, le.Key) >= 0)
                {
                    result.AppendChild(le.CreateXml(resultDoc, saveBlocks, null, exportCoverage, rendererHints));
                }
            }

            return resultDoc;
        }

        /// <summary>
        /// Throws on a disposed page, like the public members.
        /// </summary>
        internal Layout Layout
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                return _layout;
            }
        }

        internal Section Section
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                return _section;
            }
        }

        /// <summary>
        /// Dissolves delGroup inside the caller's transaction. Its members are ungrouped, taken
        /// back from the layout's removed set, and placed right after the group in this page's list
        /// and, on normal pages, in the z order. The group itself is then removed and recorded as
        /// removed.
        /// </summary>
        internal void Ungroup(GroupElement delGroup, Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            ta.SaveObjectMemento(this);

            bool is_master_page = (this.Section.MasterPage != null && this.Section.MasterPage.Key == this._key);

            int zPosition = -1;
            if (!is_master_page)
            {
                zPosition = _layout.GetZPosition_Impl(delGroup.Key);
            }
            // The group must be a top-level entry of this page.
            int index = _elements.IndexOf(delGroup);
            if (index < 0)
                throw new ArgumentException();

            // Remove group-subelements from layout
            IList subElements = delGroup.Elements;
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { delGroup.Key });

            foreach (LayoutElement le in subElements)
            {
                // SetGroup(null) detaches each member before its pre-change event fires.
                le.SetGroup(null, ta);
                _layout.RemoveRemovedElement(le);
            
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { le.Key });
            }

            // The members are copied into an element array and a key array, and these arrays are
            // what go into the list and the z order.
            IList ungroupedSubElements = delGroup.Elements;
            LayoutElement[] subElementsArray = new LayoutElement[ungroupedSubElements.Count];
            ungroupedSubElements.CopyTo(subElementsArray, 0);
            int[] subElementKeysArray = new int[subElementsArray.Length];
            for (int i = 0; i < subElementsArray.Length; i++)
            {
                subElementKeysArray[i] = subElementsArray[i].Key;
            }

            // Delete in order to correct page keys
            for(int i=0; i < delGroup.Elements.Count; i++) 
			{
                ((LayoutElement)delGroup[i]).ManagedPage.RearrangeFromPage((LayoutElement)delGroup[i], ta);
                ((LayoutElement)delGroup[i]).ManagedPage = delGroup.ManagedPage;
			}

            // Sub-elements are inserted right after the group before the group is removed at
            // index, so the index stays valid and they take the group's place.
            _elements.InsertRange(index + 1, subElementsArray);

            if (!is_master_page)
            {
                // Z values follow the same order: inserted after the group's z position, then the
                // group's own position is removed.
                _layout.InsertZValueRange_Impl(zPosition + 1, subElementKeysArray, ta);
            }

            // The group joins the removed set; undo brings it back through the memento.
            _layout.AddRemovedElement(delGroup);
            _elements.RemoveAt(index);
            if (!is_master_page)
            {
                _layout.RemoveZValueAt_Impl(zPosition, ta);
            }
            
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { delGroup.Key });
        }

		/// <summary>
		/// Empties the list after saving a memento, without disposing elements or firing events.
		/// </summary>
		internal void ClearElements(Transaction ta)
		{
            if (_disposed)
                return;
            
            ta.SaveObjectMemento(this);
			if(null == _elements)
				_elements = new List<LayoutElement>();
			else
				_elements.Clear();
		}

		/// <summary>
		/// Tests top-level entries only; FindElement also searches inside groups.
		/// </summary>
		internal bool ContainsElement(LayoutElement element)
		{
			if(null == _elements)
				return false;

			return _elements.IndexOf(element) >= 0;
		}

		/// <summary>
		/// Removes le from this page: it fires events, drops le from the list and adds it to the
		/// removed set. With ta null no memento is saved. An element that is not a top-level entry
		/// returns quietly, without events.
		/// </summary>
		internal void RemoveElement(LayoutElement le, Transaction ta)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            
            bool is_master_page = IsMasterPage();
            if (ta != null)
            {
                ta.SaveObjectMemento(this);
            }

            int index = _elements.IndexOf(le);
            if (index < 0)
                return;

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { le.Key });
            _elements.RemoveAt(index);
            _layout.AddRemovedElement(le);
            
            if (!is_master_page)
            {
                // Deleting a main table also removes all its parts on other pages and its
                // composition entry.
                if (_layout.ContainsZValue_Impl(le.Key))
                {
					_layout.RemoveZValue_Impl(le.Key, ta);

					//removing all Dependent Elements
					if (_section.ContainsMainKey(le.Key))
					{
						foreach (int key in _section.GetPartKeys_Impl(le.Key))
						{
							LayoutElement dependentElement = _section.FindElement(key);
							// Each part is removed from its own managed page by this same method.
							// A part normally has no z value, so that call does not reach this
							// branch again.
							dependentElement.ManagedPage.RemoveElement(dependentElement, ta);
						}
						
						// The main key is dropped from the section after its parts are gone.
						_section.RemoveMainKey(le.Key, ta);
					}
                }
            }

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { le.Key });
        }

		/// <summary>
		/// Adds rect to the pending redraw rectangles of every user or, with forAll false, of the
		/// current user only, creating that user's data when missing. It then clears the cached
		/// preview, and a master page passes the rectangle on to every page of its section.
		/// </summary>
		internal void AddRedrawRectangle(RECTANGLE rect, bool forAll)
		{
            if (forAll)
            {
                Dictionary<string, object> userData = MultiUserManager.GetObjectForAllUsers(((Project)_layout.Project).ID, MultiUserManagerKey);
                foreach (PageUserData d in userData.Values)
                {
                    d.AddRedrawRectangle(rect);
                }
            }
            else
            {
                PageUserData d = MultiUserManager.GetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey) as PageUserData;
                if (null == d)
                {
                    d = new PageUserData();
                    MultiUserManager.SetUserObject(((Project)_layout.Project).ID, this.MultiUserManagerKey, d);
                }
                d.AddRedrawRectangle(rect);
            }

			ThreadSync.Enter(this);
			try
			{
				this._preview = null;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
			if (IsMasterPage())
			{
				foreach (Page p in _section.GetPages())
				{
					p.AddRedrawRectangle(rect, forAll);
				}
			}
		}

		/// <summary>
		/// Example: left 10.2, top 20.3, right 30.7 and bottom 5.9 become 10, 21, 31 and 5.
		/// </summary>
		internal void AddRedrawRectangle(RectF rect, bool forAll)
		{
			// The float rectangle is widened to whole units: left and bottom rounded down, right
			// and top rounded up, since Y grows upward.
			RECTANGLE rectangle = new RECTANGLE(
				(int)Math.Floor(rect.Left),
				(int)Math.Ceiling(rect.Top),
				(int)Math.Ceiling(rect.Right),
				(int)Math.Floor(rect.Bottom));
			AddRedrawRectangle(rectangle, forAll);
			// AddRedrawRectangle(RECTANGLE) already passes the rectangle to all pages of a master
			// page, so here pages receive it a second time.
			if (IsMasterPage())
			{
				foreach (Page p in _section.GetPages())
				{
					p.AddRedrawRectangle(rectangle, forAll);
				}
			}
		}

		/// <summary>
		/// Places a new element on top of the order. A master page appends it. A normal page
		/// inserts its z value at the layout's ElementCount and then places it in the list
		/// according to that value.
		/// </summary>
		internal void ArrangeToTopOfPage(LayoutElement le, Transaction ta)
		{
			if(IsMasterPage())
			{
                this.ArrangeToMasterPage(le, _elements.Count, ta);
			}
			else
			{
				// A new element gets the highest z value of the layout and is then put at the
				// matching place in this page's list.
				_layout.InsertZValue_Impl(_layout.ElementCount, le.Key, ta);
                this.ArrangeToPage(le, ta);
            }
		}

		/// <summary>
		/// Inserts le at list index position on a master page; with ta null no memento is saved and
		/// no events fire.
		/// </summary>
		internal void ArrangeToMasterPage(LayoutElement le, int position, Transaction ta)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (null != ta)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { le.Key });
                ta.SaveObjectMemento(this);
            }
            
            _elements.Insert(position, le);

            if (null != ta)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { le.Key });
            }
        }

		/// <summary>
		/// Inserts le according to its z value, wrapped in a memento and events when ta is given.
		/// </summary>
		internal void ArrangeToPage(LayoutElement le, Transaction ta)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (ta != null)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { le.Key });
                ta.SaveObjectMemento(this);
            }
			
			this.ArrangeToPageWithoutTransaction(le);

			if (null != ta)
			{
                EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { le.Key });
            }
		}


        /// <summary>
        /// Example: page entries with z 1, 4 and 7 and a key with z 5 give position 2, between 4
        /// and 7.
        /// </summary>
        internal void ArrangeToPageWithoutTransaction(LayoutElement le)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // -1 means the key has no z value; the element is then appended.
            int position = ComputeZPositionInPage(le.Key);

            if (position > -1)
            {
            _elements.Insert(position, le);
        }
            else
            {
            _elements.Add(le);
        }
        }

		/// <summary>
		/// Rebinds the page to section and to that section's layout; the events go to the new
		/// layout. The element list is not touched.
		/// </summary>
		internal void ArrangeToSection(Section section, Transaction ta)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (ta != null)
            {
                EventHub.FireEvent(ta, section.Layout, EventHub.EventType.PagesChanged, false, new object[] { _key });
                ta.SaveObjectMemento(this);
            }
            _section = section;
			this._layout = section.Layout;
            if (ta != null)
            {
                EventHub.FireEvent(ta, section.Layout, EventHub.EventType.PagesChanged, true, new object[] { _key });
            }
		}

		/// <summary>
		/// Takes le out of this list without adding it to the removed set; Ungroup uses it to pull
		/// members off their managed pages.
		/// </summary>
		internal void RearrangeFromPage(LayoutElement le, Transaction ta)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { le.Key });
            ta.SaveObjectMemento(this);
            _elements.Remove(le);
            EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { le.Key });
        }


		/// <summary>
		/// Deletes each element's data, saving mementos first when ta is given, then disposes the
		/// page, which also runs Revert over the list.
		/// </summary>
		internal void DeleteData(Transaction ta)
		{
            if (_disposed)
                return;

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
            }
			foreach(LayoutElement le in _elements)
			{
                if (ta != null)
                    ta.SaveObjectMemento(le);

				le.DeleteData(true);
			}
			this.Dispose();
		}

		/// <summary>
		/// Example: layout key 7 and page key 3 give "7\page3".
		/// </summary>
		internal String MultiUserManagerKey
		{
			get
			{
				// The user-data key combines layout key and page key, so it changes when the page
				// gets a new key.
				return _layout.Key + @"\page" + _key;
			}
		}

		#endregion

		/// <summary>
		/// Returns the top-level elements with each table part replaced by its main table element,
		/// so callers see a table as one element.
		/// </summary>
		public ILayoutElement[] Elements
		{
			get
			{
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                // LoadNow runs before the list is read.
                _layout.LoadNow();
                ILayoutElement[] result = null;
				result = new ILayoutElement[_elements.Count];
				for(int i=0; i < result.Length; i++)
				{
					if(this._section.ContainsCompositionKey(this._elements[i].Key))
					{
						int key = this._section.GetCompositionKey(this._elements[i].Key);
						result[i] = this._section.FindElement(key);
					}
					else
					{
						result[i] = _elements[i];
					}
				}
				return result;

			}
		}

		/// <summary>
		/// A copy of the top-level list, parts included; changing the copy does not affect the
		/// page.
		/// </summary>
		internal IList<ILayoutElement> InternalElements
		{
			get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                return new List<ILayoutElement>(_elements);
			}
		}

        /// <summary>
        /// Only the entries that are table parts, in list order.
        /// </summary>
        internal IList<ILayoutElement> PartElements
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                List<ILayoutElement> list = new List<ILayoutElement>();
                foreach (LayoutElement le in _elements)
                {
                    if (this._section.ContainsCompositionKey(le.Key))
                    {
                        list.Add(le);
                    }
                }
                return list;
            }
        }

		/// <summary>
		/// Searches top-level entries in list order and descends into groups; returns null when no
		/// element has key.
		/// </summary>
		internal LayoutElement FindElement(int key)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            foreach (LayoutElement le in _elements)
			{
				if(le.Key == key)
					return le;

				if(le is GroupElement)
				{
					GroupElement g = (GroupElement)le;
					LayoutElement se = g.FindElement(key);
					if(null != se)
						return se;
				}
			}
			return null;
		}

        /// <summary>
        /// Sorts a normal page's list by layout z value, table parts by their main table's value.
        /// It fires ZOrderChanged pre and post events for each entry whose index changed. A master
        /// page is left unchanged.
        /// </summary>
        internal void ReorderLayoutElements(Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (IsMasterPage())
                return;

            int n = _elements.Count;
            LayoutElement[] layoutElements = new LayoutElement[n];
            int[] zValues = new int[n];
            int[] keys = new int[n];
            for (int i = 0; i < _elements.Count; i++)
            {
                layoutElements[i] = _elements[i];
				// Elements without their own z value are table parts; they are sorted by the z
				// value of their main table.
				if(_layout.ContainsZValue_Impl(_elements[i].Key))
				{
					zValues[i] = _layout.GetZPosition_Impl(_elements[i].Key);
					keys[i] = _elements[i].Key;
				}
				else //hack for subLayoutElements
				{
					zValues[i] = _layout.GetZPosition_Impl(_section.GetCompositionKey(_elements[i].Key));
					keys[i] = _elements[i].Key;
				}
            }
            // Array.Sort orders the element array by z value; elements with equal z values may
            // change order.
            Array.Sort(zValues, layoutElements);

            for(int i=0; i < layoutElements.Length; i++)
            {
                // Example: keys 5 and 9 with z values 2 and 1 become 9,5; both indexes change, so
                // both keys get events.
                if(layoutElements[i].Key != keys[i])
                    EventHub.FireEvent(ta, this, EventHub.EventType.ZOrderChanged, false, new object[] { layoutElements[i].Key });
            }

            // The memento is taken after sorting but before the list is rebuilt, so undo restores
            // the previous order.
            ta.SaveObjectMemento(this);
            _elements.Clear();
            for (int i = 0; i < layoutElements.Length; i++)
            {
                _elements.Add(layoutElements[i]);
                if (layoutElements[i].Key != keys[i])
                    EventHub.FireEvent(ta, this, EventHub.EventType.ZOrderChanged, true, new object[] { layoutElements[i].Key });
            }
        }

        /// <summary>
        /// Moves moveElement in front of the first entry whose z value, or whose main table's
        /// value, is above new_zValue; on a master page new_zValue is the list index.
        /// </summary>
        internal void ReorderMoveElement(LayoutElement moveElement, int new_zValue, Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            ta.SaveObjectMemento(this);
            _elements.Remove(moveElement);

            bool is_master_page = IsMasterPage();
            int newPos = 0;
            if (!is_master_page)
            {
                foreach (LayoutElement le in _elements)
                {
                    if (_layout.GetZPosition_Impl(le.Key) > new_zValue
						|| (_section.ContainsCompositionKey(le.Key) && _layout.GetZPosition_Impl(_section.GetCompositionKey(le.Key)) > new_zValue))
                        break;

                    newPos++;
                }
            }
            else
            {
                // On a master page new_zValue is used as the list index directly.
                newPos = new_zValue;
            }
            _elements.Insert(newPos, moveElement);
        }
        /// <summary>
        /// Base64 text of a PNG thumbnail whose longer edge is 100 pixels, drawn at four times that
        /// size and scaled down.
        /// </summary>
        internal string EncodedPreviewImage
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                string retValue = "";
               //--------------------------------
               // encoded Image
               //--------------------------------
                int width = 100; // small image

                Size size = new Size();
                // Integer division truncates the shorter edge.
                if (Section.Size.Width > Section.Size.Height)
                {
                    // Example: a 2100 by 2970 page gives a 70 by 100 thumbnail, rendered at 280 by
                    // 400 and scaled down bicubically.
                    size.Height = width * Section.Size.Height / Section.Size.Width;
                    size.Width = width;
                }
                else
                {
                    size.Width = width * Section.Size.Width / Section.Size.Height;
                    size.Height = width;
                }

                using (Bitmap bitmapNormal = new Bitmap(size.Width, size.Height))
                {
                    using (Bitmap bitmapLarge = new Bitmap(size.Width * 4, size.Height * 4))
                    {
                        using (Graphics g = Graphics.FromImage(bitmapLarge))
                        {
                            LayoutDisplayContext ldc = new LayoutDisplayContext();

                            // Right and bottom at four times the size minus 1 address the last
                            // pixel column and row.
                            RECTANGLE previewRectangle = new RECTANGLE(0, 0, 4 * size.Width - 1, 4 * size.Height - 1);
                            ldc.Init(previewRectangle, Section.Size, 1.0f);

                            Map mapWorkAround = _layout.MapOnlyMap as Map;
                            // The map-only map is cleared for the drawing so the whole page is
                            // rendered, then put back; an exception while drawing leaves it
                            // cleared.
                            _layout.MapOnlyMap = null;
                            // resetRedrawRectangles false keeps the pending redraw rectangles, and
                            // the empty work-layer list means no selection overlay is drawn.
                            Draw(g, new RECTANGLE[] { previewRectangle }, ldc, TimeSpan.MaxValue, null, new IMapLayer[] { }, false, bitmapLarge, true, false);
                            _layout.MapOnlyMap = mapWorkAround;
                        }

                        using (Graphics g = Graphics.FromImage(bitmapNormal))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(bitmapLarge, new Rectangle(0, 0, size.Width, size.Height));
                        }
                    }

                    using (MemoryStream ms2 = new MemoryStream())
                    {
                       bitmapNormal.Save(ms2, ImageFormat.Png);
                        byte[] buffer = ms2.ToArray();
                        retValue = SymeLor.GeoMarketing.Shared.Tools.EncodeBase64(buffer);
                    }
                }
               return retValue;

            }
        }

        /// <summary>
        /// Passes the open instance count to every top-level element.
        /// </summary>
        internal void UpdateReferences(int openInstances)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            foreach (LayoutElement le in _elements)
            {
                le.UpdateReferences(openInstances);
            }
        }

		/// <summary>
		/// Lets each element add the keys of the resources it uses; a disposed page adds nothing.
		/// </summary>
		internal void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
            if (_disposed)
                return;

            Transaction ta = _layout.StartAndGetTransaction(null);
			try 
			{
				_layout.ReadLock(ta);

				foreach(LayoutElement le in _elements)
				{
					le.GetUsedResources(usedResourceKeys);
				}
			}
			catch 
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Legacy legend creation. The new legend is connected to mapLayer with settings before it
		/// is placed, and settings.Rectangle is clamped to the page height. The write lock is taken
		/// before LoadNow here.
		/// </summary>
		[Obsolete()]
        internal IMapLegendElement AddLegend(IMapLayer mapLayer, LegendSettings settings)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _layout.StartAndGetTransaction("TA_AddLegendElement");
			try 
			{
				_layout.WriteLock(ta);

				_layout.LoadNow();
				ta.SaveObjectMemento(this);

				settings.Rectangle = CrushToHeight(settings.Rectangle);
				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[]{key});
				MapLegendElement le;
				le = new MapLegendElement(mapLayer.Map as Map, this, settings.Rectangle, key);
				le.Connect(mapLayer, settings);
				ArrangeToTopOfPage(le, ta);

				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{key});
				return le;
			}
			catch 
			{
                _layout.RollbackTransaction();
				throw;
			}
			finally
			{
                _layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Converts maps that report UpgradeNecessary. They are collected first, so the conversion
		/// runs outside the loop over the page list.
		/// </summary>
		internal void UpgradeMapScaleAndNorthArrow()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            List<Map> mapsToUpgrade = new List<Map>();
			foreach(LayoutElement current in this._elements)
			{
				if(current is Map)
				{
					Map map = (Map)current;
					if(map.UpgradeNecessary)
						mapsToUpgrade.Add(map);
				}
			}

			foreach(Map current in mapsToUpgrade)
			{
				current.ConvertMapScaleAndNorthArrow();
			}
		}

		// Belongs to situation where this SLayoutElement has just left the undo stack (that would be a Compatibility-load).
		internal void ConnectAllLegends()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // First pass: each legend, including those in groups, is connected to the map found by
            // its MapKey; legends whose map is not found stay unconnected.
            foreach (LayoutElement le in _elements)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).ConnectAllLegends();
                }
                else if (le is MapLegendElement)
                {
                    MapLegendElement mle = (MapLegendElement)le;
                    Map m = _layout.FindElement(mle.MapKey) as Map;
                    if (null != m)
                    {
                        m.Connect(mle);
                    }
                }
            }

            // Avoid possible concurrency problems by creating a copy of the _elements array.
            LayoutElement[] copyList = _elements.ToArray();

            // Second pass: legends still without a map are deleted, and each group deletes its
            // own.
            foreach (LayoutElement le in copyList)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).DeleteUnconnectedLegends();
                }
                else if (le is MapLegendElement && ((MapLegendElement)le).Map == null)
                {
                    le.Delete();
                }
            }
        }

        // Belongs to situation where this SLayoutElement has just left the undo stack (that would be a Compatibility-load).
        internal void ConnectAllMapScales()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // First pass: each map scale, including those in groups, is connected to the map found
            // by its MapKey.
            foreach (LayoutElement le in _elements)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).ConnectAllMapScales();
                }
                else if (le is MapScaleElement)
                {
                    MapScaleElement mse = (MapScaleElement)le;
                    Map m = _layout.FindElement(mse.MapKey) as Map;
                    if (null != m)
                    {
                        m.Connect(mse);
                    }
                }
            }

            // Avoid possible concurrency problems by creating a copy of the _elements array.
            LayoutElement[] copyList = _elements.ToArray();

            // Second pass: map scales still without a map are deleted, and each group deletes its
            // own.
            foreach (LayoutElement le in copyList)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).DeleteUnconnectedMapScales();
                }
                else if (le is MapScaleElement && ((MapScaleElement)le).Map == null)
                {
                    le.Delete();
                }
            }
        }

		// Belongs to situation where this SLayoutElement has just left the undo stack (that would be a Compatibility-load).
		internal void ConnectAllNorthArrows()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // First pass: each north arrow, including those in groups, is connected to the map
            // found by its MapKey.
            foreach (LayoutElement le in _elements)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).ConnectAllNorthArrows();
                }
                else if (le is NorthArrowElement)
                {
                    NorthArrowElement mse = (NorthArrowElement)le;
                    Map m = _layout.FindElement(mse.MapKey) as Map;
                    if (null != m)
                    {
                        m.Connect(mse);
                    }
                }
            }

            // Avoid possible concurrency problems by creating a copy of the _elements array.
            LayoutElement[] copyList = _elements.ToArray();
            
            // Second pass: north arrows still without a map are deleted, and each group deletes
            // its own.
            foreach (LayoutElement le in copyList)
            {
                if (le is GroupElement)
                {
                    ((GroupElement)le).DeleteUnconnectedNorthArrows();
                }
                else if (le is NorthArrowElement && ((NorthArrowElement)le).Map == null)
                {
                    le.Delete();
                }
            }
        }

        /// <summary>
        /// Stores or replaces the settings for ml.
        /// </summary>
        internal void AddLegendSettings(MapLayer ml, LegendSettings settings)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            _legendSettings[ml] = settings;
        }

        /// <summary>
        /// Returns null when no settings are stored for ml.
        /// </summary>
        internal LegendSettings GetLegendSettings(MapLayer ml)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (_legendSettings.ContainsKey(ml))
            {
                return _legendSettings[ml];
            }
            else
            {
                return null;
            }
        }


		// Shrinks "r" to the aspect ratio of the image pointed to by resource. Always completely includes r. 
		// Only changes either width or height.
		internal static RECTANGLE ShrinkRectangle(RECTANGLE r, EmbeddedResource resource)
		{
			// A zero width or height is returned as is, which also avoids dividing by zero.
			if(r.AbsWidth == 0 || r.AbsHeight == 0)
				return r;

			// Integer division puts the centre on whole units.
			Point centerOld = new Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2);

			SizeF imageSize;
			using (Stream rs = resource.ResourceStream)
			{
				using(System.Drawing.Image img = System.Drawing.Image.FromStream(rs))
				{
					// PhysicalDimension gives the image size; only its ratio is used, so its unit
					// does not matter.
					imageSize = img.PhysicalDimension;
				}
			}

			SizeF targetSize = new SizeF(r.AbsWidth, r.AbsHeight);

			// atareb is the target's width over its height, atareh the image's.
			double atareb = targetSize.Width / targetSize.Height;
			double atareh = imageSize.Width / (float)imageSize.Height;

			// If the image is wider than the target, the width is kept and the height shrunk about
			// the centre; otherwise the height is kept. Example: a 1000x1000 target with a 2:1
			// image gives 1000x500.
			if(atareb < atareh)
			{
				// Example: centre Y 500, target width 1000 and ratio 2 give Top 750 and Bottom
				// 250.
				r.Top = (int)Math.Round(centerOld.Y + (targetSize.Width / atareh / 2));
				r.Bottom = (int)Math.Round(centerOld.Y - (targetSize.Width / atareh / 2));
			}
			else
			{
				r.Left = (int)Math.Round(centerOld.X - (targetSize.Height * atareh / 2));
				r.Right = (int)Math.Round(centerOld.X + (targetSize.Height * atareh / 2));
			}

			return r;
		}

		#region Reorder functionality white elements would collide (if not reNorm, page overflow etc)

		/// <summary>
		/// Scales rect about centerOld by dScale, moves it to centerNew and clamps it to size.
		/// Example: Left 100, centerOld.X 500, scale 0.5 and centerNew.X 400 give 200.
		/// </summary>
		internal RECTANGLE ReArrange(Size size, RECTANGLE rect, Point centerOld, Point centerNew, double dScale)
		{
			RECTANGLE temp_rect = new RECTANGLE(0,0,0,0);
			// Results are clamped to the page: left and bottom not below 0, right and top not
			// beyond the new size.
			temp_rect.Left = (int)Math.Max(0, Math.Round((rect.Left - centerOld.X) * dScale + centerNew.X));
			temp_rect.Right = (int)Math.Min(size.Width, Math.Round((rect.Right - centerOld.X) * dScale + centerNew.X));

			temp_rect.Top = (int)Math.Min(size.Height, Math.Round((rect.Top - centerOld.Y) * dScale + centerNew.Y));
			temp_rect.Bottom = (int)Math.Max(0, Math.Round((rect.Bottom - centerOld.Y) * dScale + centerNew.Y));
			return temp_rect;
		}

        /// <summary>
        /// Same mapping for points, without clamping.
        /// </summary>
        internal static Point[] ReArrange(Point[] points, Point centerOld, Point centerNew, double dScale)
        {
            Point[] temp_points = new Point[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                temp_points[i].X = (int)Math.Round((points[i].X - centerOld.X) * dScale + centerNew.X);
                temp_points[i].Y = (int)Math.Round((points[i].Y - centerOld.Y) * dScale + centerNew.Y);
            }
            return temp_points;
        }

		/// <summary>
		/// Pastes elements from stream onto this page and returns the main elements inserted. The
		/// stream holds two header integers, a header block and an XML block with a worksheet root.
		/// With multiPage unset, elements come straight from the worksheet; with it set, they come
		/// from the pages of each section in it. Overlaps are shifted, accessories connected, keys
		/// renewed and recorded in keyRewriteTable, z values and table compositions rebuilt, and
		/// everything is rescaled to this section.
		/// </summary>
		internal LayoutElement[] InsertElementsFromStream(Stream stream, Dictionary<int, int> keyRewriteTable, Transaction ta)
		{
    	    // Mementos of the page, the section and the layout, since all three change.
    	    ta.SaveObjectMemento(this);

            ta.SaveObjectMemento(_section);
            ta.SaveObjectMemento(_layout);

            bool is_master_page = IsMasterPage();

            // Rectangles of elements on this page, used to detect exact overlaps.
            Dictionary<RECTANGLE, bool> rectDict = new Dictionary<RECTANGLE, bool>();
            // All layout elements plus the parts of main tables, handed to accessories when they
            // look for their map.
            List<LayoutElement> sortableElements = new List<LayoutElement>();

            // Rectangles of elements on this page are recorded so that pasted elements placed
            // exactly on them can be shifted.
            foreach (LayoutElement le in _layout.Elements)
            {
                sortableElements.Add(le);
                // Matches the page by key.
                if (le.Page.Key == this._key)
                {
                    rectDict[le.Rectangle] = true;
                }
                if (le.ManagedPage.Section.ContainsMainKey(le.Key))
                {
                    // Also insert dependent elements
                    List<int> depElements = new List<int>();
                    foreach (LayoutElement ile in le.ManagedPage.Section.GetPartElements(le.Key))
                    {
                        sortableElements.Add(ile);
                        depElements.Add(ile.Key);
                    }
                }
            }

            // layoutElements collects what this call adds; tableElementReferences holds the
            // composition pairs read from the stream.
            List<LayoutElement> layoutElements = new List<LayoutElement>();
            List<PairOf<int>> tableElementReferences = new List<PairOf<int>>();
            int footerMargin = 0;
            int headerMargin = 0;
            Size oldSize = new Size();
		    List<Map> maps = new List<Map>();
		    List<MapLegendElement> mles = new List<MapLegendElement>();
		    List<MapScaleElement> mses = new List<MapScaleElement>();
		    List<NorthArrowElement> mnas = new List<NorthArrowElement>();
			using (BinaryReader br = new BinaryReader(new StreamCloseBlocker(stream)))
			{
				// The stream starts with a page header type length and a header block that are
				// skipped, then the XML block.
				br.ReadInt32(); // length of page header type

				// The header block's length and bytes are read only to move past them.
				int headerLength = br.ReadInt32();
				byte[] headerBytes = br.ReadBytes(headerLength); // element header block, not used

				// Reads the XML block from the reader's current position.
				XmlDocument elementDoc = Project.ReadXmlBlock(br);
				XmlElement element = (XmlElement)elementDoc.SelectSingleNode(@"worksheet");
				// A missing width or height gives -1. In the multi-page case, a width of -1 lets
				// the first section that yields elements supply the size.
				oldSize = new Size(XmlTools.ParseIntAttribute(element, "width", -1), XmlTools.ParseIntAttribute(element, "height", -1));

                // One navigator queue is shared by every FinishImport call in this method.
                Queue<XPathNavigator> navigators = XmlTools.GetDataOffsetReferences(elementDoc);

                bool multiPage = XmlTools.ParseBooleanAttribute(element, "multiPage",false);
                if (!multiPage)
                {
                    foreach(XmlElement childElement in element.ChildNodes)
                    {
                        LayoutElement layoutElement = LayoutElement.FinishImport(childElement, _layout, this, null, stream, keyRewriteTable, null,navigators);
                        if (null != layoutElement)
                        {
                            // Marked as removed and then added to the list, as in the multi-page
                            // branch.
                            layoutElement.MarkAsRemoved();
                            _elements.Add(layoutElement);

                            // A pasted element on the same rectangle as an existing one moves
                            // right and down by up to INSERTION_OFFSET, limited by the page; the
                            // loop stops when no room is left or the shift changes nothing.
                            while (rectDict.ContainsKey(layoutElement.Rectangle))
                            {
                                int oldTop = layoutElement.Rectangle.Top;
                                int oldRight = layoutElement.Rectangle.Right;
                                // Example: page width 2000, Right 1900 and Bottom 100 give a shift
                                // of 99 to the right and 100 down.
                                int leftDiff = Math.Max(0, Math.Min(INSERTION_OFFSET, _section.Size.Width - 1 - layoutElement.Rectangle.Right));
                                int bottomDiff = Math.Max(0, Math.Min(INSERTION_OFFSET, layoutElement.Rectangle.Bottom));
                                if (leftDiff == 0 && bottomDiff == 0)
                                    break;
                                layoutElement.Shift(new Vector(leftDiff, -bottomDiff));
                                // Top and right edges unchanged after a shift mean Shift had no
                                // effect, so the loop stops.
                                if (layoutElement.Rectangle.Top == oldTop && layoutElement.Rectangle.Right == oldRight)
                                    break;
                            }

                            layoutElement.RememberMapsAndAccessories(maps,mles,mses,mnas);
                            layoutElements.Add(layoutElement);
                        }    
                    }
                }
                else
                {
                    bool hasPage = false;
                    foreach(XmlElement childElement in element.ChildNodes)
                    {
                        // Sections are read only when this page belongs to a section.
                        if (childElement.Name == "section" && _section != null)
                        {
                            hasPage = false;
                            foreach(XmlElement subChild in childElement.ChildNodes)
                            {
                                switch (subChild.Name)
                                {
                                    // Pairs are read only on normal pages and stored as part
                                    // first, then main.
                                    case "compositionKey":
                                        if (!is_master_page)
                                        {
                                            int partKey = XmlTools.ParseIntAttribute(subChild, "part", -1);
                                            int mainKey = XmlTools.ParseIntAttribute(subChild, "main", -1);
                                            tableElementReferences.Add(new PairOf<int>(partKey, mainKey));
                                        }
                                        break;

                                    case "page":
                                    case "masterPage":
                                        foreach (XmlElement pageChild in subChild.ChildNodes)
                                        {
                                                // A master page skips tables and TOCs, since it
                                                // cannot hold them.
                                                if (!is_master_page || (!pageChild.Name.Equals("table")&& !pageChild.Name.Equals("toc")))
                                            {
                                                LayoutElement layoutElement = LayoutElement.FinishImport(pageChild, _layout, this, null, stream, keyRewriteTable, null, navigators);
                                                if (null != layoutElement)
                                                {
                                                    //le wird vom layout in einen remove-pool aufgenommen, aus dem es beim insert aber komischerweise nicht entfernt wird
                                                    //da aber gerade neue keys generiert wurden, ist das nicht weiter schlimm
                                                    layoutElement.MarkAsRemoved();
                                                    _elements.Add(layoutElement);

                                                   
                                                    // Only an exact match of the imported rectangle
                                                    // starts shifting; each further shift is then
                                                    // decided by a lookup on top and left edge with a
                                                    // matching right edge.
                                                    if (rectDict.ContainsKey(layoutElement.Rectangle))
                                                    {
                                                        // Built anew for each overlapping element from the
                                                        // rectangles of this page.
                                                        Dictionary<PairOf<int>, int> _historicRectDict = new Dictionary<PairOf<int>, int>();
                                                        foreach (RECTANGLE r in rectDict.Keys)
                                                        {
                                                            _historicRectDict[new PairOf<int>(r.Top, r.Left)] = r.Right;
                                                        }
                                                        while (_historicRectDict.ContainsKey(new PairOf<int>(layoutElement.Rectangle.Top, layoutElement.Rectangle.Left)) && _historicRectDict[new PairOf<int>(layoutElement.Rectangle.Top, layoutElement.Rectangle.Left)] == layoutElement.Rectangle.Right)
                                                        {
                                                            int oldTop = layoutElement.Rectangle.Top;
                                                            int oldRight = layoutElement.Rectangle.Right;
                                                            int leftDiff = Math.Max(0, Math.Min(INSERTION_OFFSET, _section.Size.Width - 1 - layoutElement.Rectangle.Right));
                                                            int bottomDiff = 0;
                                                            // For tables the downward shift is limited so the
                                                            // minimal table height stays above the footer
                                                            // margin.
                                                            if (layoutElement is TableElement)
                                                                bottomDiff = Math.Max(0, Math.Min(INSERTION_OFFSET, layoutElement.Rectangle.Top - ((TableElement)layoutElement).GetMinimalTableHeight() - _section.FooterMargin));
                                                            else
                                                                bottomDiff = Math.Max(0, Math.Min(INSERTION_OFFSET, layoutElement.Rectangle.Bottom));
                                                            if (leftDiff == 0 && bottomDiff == 0)
                                                                break;
                                                            layoutElement.Shift(new Vector(leftDiff, -bottomDiff));
                                                            if (layoutElement.Rectangle.Top == oldTop && layoutElement.Rectangle.Right == oldRight)
                                                                break;
                                                        }
                                                    }

                                                    // Remembers maps and their accessories for the
                                                    // connection steps below.
                                                    layoutElement.RememberMapsAndAccessories(maps, mles, mses, mnas);
                                                    hasPage = true;

                                                    layoutElements.Add(layoutElement);
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                            // Size and margins come from the first section holding elements,
                            // unless the worksheet had a width.
                            if (hasPage && oldSize.Width == -1)
                            {
                                int width = XmlTools.ParseIntAttribute(childElement, "width", -1);
                                int height = XmlTools.ParseIntAttribute(childElement, "height", -1);
                                oldSize = new Size(width, height);
                                footerMargin = XmlTools.ParseIntAttribute(childElement, "footerMargin", 0);
                                headerMargin = XmlTools.ParseIntAttribute(childElement, "headerMargin", 0);
                            }
                        }
                    }
                    
                }

                // Each legend looks for its map among the pasted maps and sortableElements.
                foreach(MapLegendElement mle in mles)
                {
                    mle.Connect(maps, sortableElements);
					// Accessories whose map was not pasted or found are deleted.
					if(null == mle.Map)
					{
						mle.Delete();
                        layoutElements.Remove(mle);
					}
				}

				foreach(MapScaleElement mse in mses)
				{
					// This is a sanity check & repair measure only. Due to database issues it may happen that for a Map
					// ONE AND THE SAME MapScale is onto two or more pages. Preferred ones are MapScales whose rectangle matches 
					// the Maps.
					mse.Connect(maps, sortableElements);
					if (null == mse.Map)
					{
						mse.Delete();
						layoutElements.Remove(mse);
					}
				}
				// North arrows go through the same connection step.
				foreach(NorthArrowElement mna in mnas)
				{
					mna.Connect(maps, sortableElements);
					if(null == mna.Map)
					{
						mna.Delete();
						layoutElements.Remove(mna);
					}
				}

    			// partialStats maps old keys of pasted tables to their new keys.
    			Dictionary<int, int> partialStats = new Dictionary<int,int>();
				Dictionary<int, bool> keysWithDoubleUse = new Dictionary<int,bool>();
				foreach(PairOf<int> pk in tableElementReferences)
				{
					// Keys read from the part attribute are marked; elements with these old keys
					// get no z value below.
					keysWithDoubleUse[pk[0]] = true;
				}

				for(int i = 0; i < layoutElements.Count; i++)
				{
					LayoutElement le = layoutElements[i];

					// The old key is kept for the z decision and for the table key map.
					int key = le.Key, newKey;

					List<int> mapKeysOld = new List<int>();
					// Map keys before renewal.
					le.CollectMapKeys(mapKeysOld);

					// SetKey gives a new key; map keys are read before and after so the old-to-new
					// map key pairs can be recorded in the same order.
					le.SetKey();
					newKey = le.Key;

					// Calling le.SetKey() might Change the "maps" list of the page.
					// So we calculated the renormalized map keys before.

					List<int> mapKeysNew = new List<int>();
					le.CollectMapKeys(mapKeysNew);
					// Example: an element with old map keys 12 and 15 and new ones 40 and 41 adds
					// 12 to 40 and 15 to 41.
					for(int j = 0; j < mapKeysOld.Count; j++)
					{
						// Dictionary.Add throws if the same old map key is added twice.
						keyRewriteTable.Add(mapKeysOld[j], mapKeysNew[j]);
					}

					if(le is TableElement)
					{
						// Only tables enter the key map, so only pairs between pasted tables are
						// rebuilt.
						partialStats[key] = newKey;
					}

					if(!is_master_page)
					{
						// Table parts get no z value; they follow their main table.
						if(!keysWithDoubleUse.ContainsKey(key))
							_layout.AddZValue_Impl(newKey, ta);
					}
                
					// Only the post-change event fires; HandleMyEvents then marks the new
					// element's area.
					EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[]{layoutElements[i].Key});
				}
				

				if(tableElementReferences.Count > 0)
				{
					// The first value of each pair, read from the part attribute, is passed first
					// to AddCompositionKey, and the second, read from main, is passed second.
					foreach(PairOf<int> pk in tableElementReferences)
					{
						int mainKey = pk[0];
						if(partialStats.ContainsKey(mainKey))
						{
							mainKey = partialStats[mainKey];
							int partKey = pk[1];
							if(partialStats.ContainsKey(partKey))
							{
								partKey = partialStats[partKey];
								// Composition keys are only recreated when both main and part were
								// pasted in this call.
								_section.AddCompositionKey(ta, mainKey, partKey);
							}

						}
					}
					// Part keys are refreshed once, after all pairs are in.
					_section.RefreshPartKeys(ta);
				}
				

				// Table parts are left out of the result, so only main elements are rescaled
				// below.
				for(int i = layoutElements.Count - 1; i >= 0; i--) 
				{
					// Elements that are now table parts are dropped from the result list only, not
					// from the page.
					if(_section.ContainsCompositionKey(layoutElements[i].Key))
					{
						layoutElements.RemoveAt(i);
					}
				}

				foreach(LayoutElement le in layoutElements)
				{
					// References to pasted maps follow their new keys.
					le.UpdateMapKey(keyRewriteTable, ta);
				}

				// Rescales the pasted main elements from the stream's size and margins to this
				// section's; nothing moves when both are equal.
				ReArrangeObjects(layoutElements, oldSize, headerMargin, footerMargin, _section.Size, _section.HeaderMargin, _section.FooterMargin, ta);
				// The section then spreads its elements over its pages again.
				_section.ArrangeElementsInSectionOnPages(null, -1, null, false);
    			return layoutElements.ToArray();
    		}
		}

		#endregion

		/// <summary>
		/// Appends le regardless of z order, saving a memento when ta is given.
		/// </summary>
		internal void AddToElements_Impl(LayoutElement le, Transaction ta)
		{
			if (ta != null)
			{
				ta.SaveObjectMemento(this);
			}
			_elements.Add(le);
		}

		/// <summary>
		/// Shared builder behind the public AddTable and AddTOC methods, for normal pages only; a
		/// master page raises NotSupportedException after the memento, which rolls back. It sets
		/// default formats, keeps the rectangle between footer and header margin and builds the
		/// table for dataSourceMode. It then places the table on top of the z order, styles the
		/// title row and outer borders, grows it to its minimal height and lets the section spread
		/// it over pages.
		/// </summary>
		internal TableElement AddTable(RECTANGLE r, float[] widths, TableDataSourceMode dataSourceMode, string[][] content, ILayer layer, int[] columnIDs, bool showColumnTitles, int[] objectKeys, string formula, IMapLayer mapLayer, int[] statisticKeys, string[] statisticStrings, bool repeatTitle, bool supportMultiLineText, TOCFormat tocFormat)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_layout.LoadNow();
			Transaction ta = _layout.StartAndGetTransaction("TA_AddTableElement");
			try
			{
				_layout.WriteLock(ta);
				ta.SaveObjectMemento(this);

				if (IsMasterPage())
					throw new NotSupportedException();

				BrushDescription cellBrush = BrushDescription.CreateDefault();
				cellBrush.Foreground = System.Drawing.Color.White;
				FontDescription cellFont = FontDescription.CreateDefault();
				cellFont.FontFamily = "Arial";
				// Cell text is 8 points converted to layout units; the title font below uses 10
				// points.
				cellFont.Size = (float)UnitConverter.PointToLayoutUnits(8.0);
				cellFont.Foreground = System.Drawing.Color.Black;
				CellFormat cellFormat = new CellFormat(cellFont, cellBrush, ContentAlignment.MiddleLeft);
				PenDescription linePen = PenDescription.CreateDefault();
				linePen.Parts[0].Foreground = System.Drawing.Color.FromArgb(255, 200, 194, 191);
				linePen.Size = 30f;
				PenDescription invisiblePen = PenDescription.CreateInvisible();
				invisiblePen.Size = 30f;

				int key = _layout.CreateElementKey();
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false, new object[] { key });

				// keep the table between header and footer margin
				if (r.Top > _section.Size.Height - _section.HeaderMargin)
				{
					// Example: page height 3000, header margin 200 and Top 2900 give offset -100.
					// Top becomes 2800 and Bottom drops by 100, but not below the footer margin.
					int offset = _section.Size.Height - _section.HeaderMargin - r.Top;
					r.Bottom = Math.Max(_section.FooterMargin, r.Bottom + offset);
					r.Top = _section.Size.Height - _section.HeaderMargin;
				}
				if (r.Bottom < _section.FooterMargin)
				{
					// The same in the other direction: a Bottom below the footer margin lifts the
					// rectangle, with Top limited by the header margin.
					int offset = _section.FooterMargin - r.Bottom;
					r.Top = Math.Min(_section.Size.Height - _section.HeaderMargin, r.Top + offset);
					r.Bottom = _section.FooterMargin;
				}

				TableElement te = null;
				switch (dataSourceMode)
				{
					case TableDataSourceMode.DataStoredInTable:
						te = new TableElement(_layout, this, r, key, content, widths, statisticStrings, cellFormat, linePen, invisiblePen, -1, true, repeatTitle, supportMultiLineText, true, false);
						break;

					case TableDataSourceMode.DataStoredInTOC:
						te = new TableElement(_layout, this, r, key, statisticStrings, cellFormat, tocFormat, -1, supportMultiLineText);
						break;

					case TableDataSourceMode.Fields:
					case TableDataSourceMode.FieldValues:
						te = new TableElement(_layout, this, key, r, widths, showColumnTitles, cellFormat, linePen, invisiblePen, layer, dataSourceMode, columnIDs, statisticKeys, statisticStrings, repeatTitle, supportMultiLineText, true);
						break;

					case TableDataSourceMode.FieldsFilteredByFormula:
						te = new TableElement(_layout, this, key, r, layer, columnIDs, widths, formula, cellFormat, linePen, invisiblePen, statisticKeys, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText, true);
						break;

					case TableDataSourceMode.AttributesForLayer:
						// Rows are the object keys followed by the statistic keys.
						List<int> rowKeys = new List<int>(objectKeys);
						if (statisticKeys != null)
						{
							for (int i = 0; i < statisticKeys.Length; i++)
							{
								rowKeys.Add(statisticKeys[i]);
							}
						}
						te = new TableElement(_layout, this, key, r, layer, rowKeys.ToArray(), columnIDs, widths, cellFormat, linePen, invisiblePen, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText, true);
						break;

					case TableDataSourceMode.AttributesInView:
						te = new TableElement(_layout, this, key, r, columnIDs, widths, cellFormat, linePen, invisiblePen, mapLayer, statisticKeys, statisticStrings, showColumnTitles, repeatTitle, supportMultiLineText, true);
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}

				// Top z value and matching list place, as for other new elements.
				_layout.InsertZValue_Impl(_layout.ElementCount, te.Key, ta);
				ArrangeToPage(te, ta);

				// Row 0 is styled as a title row only if the table has rows.
				if (te.GetRowCount() >= 1)
				{
					// format the title row
					FontDescription titleFont = FontDescription.CreateDefault();
					titleFont.FontFamily = "Arial";
					titleFont.Style = System.Drawing.FontStyle.Bold;
					titleFont.Size = (float)UnitConverter.PointToLayoutUnits(10.0);
					titleFont.Foreground = System.Drawing.Color.Black;
					CellFormat titleFormat = new CellFormat(titleFont, BrushDescription.CreateDefault(), ContentAlignment.MiddleLeft);
					// Only the font is applied to row 0; brush flags None leave its background as
					// it is.
					te.SetRowCellFormat(0, titleFormat, CellFormat.UpdateFlags.Font, FontDescription.UpdateFlags.All, BrushDescription.UpdateFlags.None);

					PenDescription titleLinePen = PenDescription.CreateDefault();
					titleLinePen.Parts[0].Foreground = System.Drawing.Color.FromArgb(255, 146, 133, 128);
					titleLinePen.Size = 30f;
					te.SetLocalHorizontalLineFormat_Impl(1, titleLinePen, ta);
				}

				PenDescription borderPen = PenDescription.CreateInvisible();
				borderPen.Size = 30f;
				te.SetLocalHorizontalLineFormat_Impl(0, borderPen, ta);
				te.SetLocalVerticalLineFormat_Impl(0, borderPen, ta);
				te.SetLocalVerticalLineFormat_Impl(te.ColumnCount, borderPen, ta);

				// References are updated before the minimal height is measured.
				UpdateReferences(_layout.OpenInstances);

				// Example: Bottom 500, minimal height 800, header limit 1000 and footer margin
				// 300. Top becomes 1000, then Bottom 300, and the remaining 700 is still below
				// 800, so the rows are scaled.
				int minimalHeight = te.GetMinimalTableHeight();
				r = te.Rectangle;
				// A table too low for its content is first grown upward to the header margin, then
				// downward to the footer margin; if still too small its rows are scaled.
				if (r.Top - r.Bottom < minimalHeight)
				{
					r.Top = Math.Min(r.Bottom + minimalHeight, _section.Size.Height - _section.HeaderMargin);
				}
				if (r.Top - r.Bottom < minimalHeight)
				{
					r.Bottom = Math.Max(r.Top - minimalHeight, _section.FooterMargin);
				}
				te.SetBoundingRectangle(r);
				if (r.Top - r.Bottom < minimalHeight)
				{
					te.ScaleTableHeight(true);
				}

				// Passes the new table's key to the section's arrangement of elements across
				// pages.
				_section.ArrangeElementsInSectionOnPages(null, te.Key, null, false);
				EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true, new object[] { key });
				return te;
			}
			catch
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Rescales elements, by default all of this page, when the page size or margins change.
		/// The scale comes from the size ratios, and the old centre is the centre of the elements'
		/// bounding box. The new centre sits at the same relative position, limited so that the
		/// scaled box stays between the margins. Tables whose top ends above the header margin are
		/// cut back afterwards.
		/// </summary>
		internal void ReArrangeObjects(List<LayoutElement> elementsToAdjust, Size oldSize, int oldHeaderMargin, int oldFooterMargin, Size newSize, int newHeaderMargin, int newFooterMargin, Transaction ta)
		{
			if (elementsToAdjust == null)
				elementsToAdjust = _elements;

			if (oldSize.Equals(newSize) && oldHeaderMargin == newHeaderMargin && oldFooterMargin == newFooterMargin)
				return;

			RECTANGLE boundingBox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
			for (int i = 0; i < elementsToAdjust.Count; i++)
			{
				// For tables only the horizontal extent counts, since their height is arranged
				// across pages afterwards.
				if (elementsToAdjust[i] is TableElement)
					boundingBox = boundingBox.CombineL(new RECTANGLE(elementsToAdjust[i].Rectangle.Left, int.MinValue, elementsToAdjust[i].Rectangle.Right, int.MaxValue));
				else
					boundingBox = boundingBox.CombineL(elementsToAdjust[i].Rectangle);
			}

			double scale;
			// All branches divide by the old size, so a zero old width or height gives an infinite
			// or NaN scale.
			if (boundingBox.AbsWidth <= newSize.Width && boundingBox.AbsHeight <= newSize.Height)
			{
				// Example: old size 2000x3000, new size 3000x2000 and a 1000x1000 box that fits
				// give min(1.5, 0.667), which is 0.667.
				double scaleX = (double)newSize.Width / (double)oldSize.Width;
				double scaleY = (double)newSize.Height / (double)oldSize.Height;
				scale = Math.Min(scaleX, scaleY);
			}
			else if (boundingBox.AbsWidth <= newSize.Width && boundingBox.AbsHeight > newSize.Height)
			{
				// Only the height fails to fit, so the height ratio is used.
				scale = (double)newSize.Height / (double)oldSize.Height;
			}
			else if (boundingBox.AbsWidth > newSize.Width && boundingBox.AbsHeight <= newSize.Height)
			{
				// Only the width fails to fit, so the width ratio is used.
				scale = (double)newSize.Width / (double)oldSize.Width;
			}
			else
			{
				double scaleX = (double)newSize.Width / (double)oldSize.Width;
				double scaleY = (double)newSize.Height / (double)oldSize.Height;
				scale = Math.Min(scaleX, scaleY);
			}

			Point centerOld = new Point(0, 0);
			Point centerNew = new Point(0, 0);
			centerOld.X = (boundingBox.Right + boundingBox.Left) / 2;
			centerOld.Y = (boundingBox.Top + boundingBox.Bottom) / 2;
			// Example: an old centre X of 1000 on an old width of 2000 becomes 1500 on a width of
			// 3000.
			centerNew.X = (int)Math.Round((double)centerOld.X / (double)oldSize.Width * newSize.Width);
			centerNew.Y = (int)Math.Round((double)centerOld.Y / (double)oldSize.Height * newSize.Height);

			// The centre is moved so the scaled box stays between footer and header margin.
			int halfHeight = (int)(boundingBox.AbsHeight * scale / 2.0);
			// Example: footer margin 200, centre Y 300 and half height 150 give 150, which is not
			// above 200, so the centre moves to 350.
			if (centerNew.Y - halfHeight <= newFooterMargin)
				centerNew.Y = newFooterMargin + halfHeight;
			if (centerNew.Y + halfHeight >= newSize.Height - newHeaderMargin)
				centerNew.Y = newSize.Height - newHeaderMargin - halfHeight;

			for (int i = 0; i < elementsToAdjust.Count; i++)
			{
				// Each element maps itself with the same centres and scale.
				elementsToAdjust[i].ReArrange_PageSizeChanged(newSize, centerOld, centerNew, scale);
			}

			for (int i = 0; i < elementsToAdjust.Count; i++)
			{
				if (elementsToAdjust[i] is TableElement)
				{
					if (elementsToAdjust[i].Rectangle.Top > _section.Size.Height - newHeaderMargin)
					{
						RECTANGLE rect = elementsToAdjust[i].Rectangle;
						rect.Top = _section.Size.Height - newHeaderMargin;
						elementsToAdjust[i].SetBoundingRectangle(rect);
					}
				}
			}
		}

		/// <summary>
		/// For each user with pending rectangles, adds this page's key to previewKeys unless a map
		/// draws in the background. When that user has a redraw delegate, it hands over a copy of
		/// the rectangles after clearing them. A user without a delegate keeps its rectangles, and
		/// previewKeys can receive the key once per user.
		/// </summary>
		internal void CheckRedraw(List<object> previewKeys, object sender)
		{
			// A null sender means all pages.
			if (sender != null && sender != this)
				return;

			if (_disposed)
				return;

			Dictionary<string, object> userData = MultiUserManager.GetObjectForAllUsers(((Project)_layout.Project).ID, MultiUserManagerKey);
			foreach (PageUserData d in userData.Values)
			{
				// Rectangles are copied and reset before the delegate runs, so rectangles added
				// inside the handler are kept for the next check.
				RECTANGLE[] rects = new RECTANGLE[d.RedrawRectangleCount];
				if (rects.Length != 0)
				{
					if (!DrawingInBackground)
						previewKeys.Add(_key);

					if (null != d.RedrawDelegate)
					{
						Array.Copy(d.RedrawRectangles, 0, rects, 0, d.RedrawRectangleCount);
						d.ResetRectangles();
						d.RedrawDelegate(rects);
					}
				}
			}
		}

		/// <summary>
		/// Deregisters events and the multi-user entry, reverts the elements and marks the page
		/// disposed; a second call does nothing.
		/// </summary>
		internal void Dispose()
		{
			if (_disposed)
				return;

			EventHub.DeregisterAllForListener(this);
			MultiUserManager.RemoveUserObject(((Project)_layout.Project).ID, MultiUserManagerKey);
			// Revert runs before _disposed is set, because it returns at once on a disposed page.
			Revert();
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Like Dispose, but the elements are disposed through DisposeWithoutRevert and the list
		/// stays filled.
		/// </summary>
		internal void DisposeWithoutRevert()
		{
			if (_disposed)
				return;

			EventHub.DeregisterAllForListener(this);
			MultiUserManager.RemoveUserObject(((Project)_layout.Project).ID, MultiUserManagerKey);
			foreach (LayoutElement le in _elements)
			{
				le.DisposeWithoutRevert();
			}
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns false when any table part lies on this page, and true otherwise, including for
		/// an empty page.
		/// </summary>
		internal bool CanDelete()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_layout.LoadNow();
			Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
				_layout.ReadLock(ta);
				foreach (LayoutElement le in _elements)
				{
					if (le is TableElement && _section.ContainsCompositionKey(le.Key))
						return false;
				}
				return true;
			}
			catch
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Forwards to each top-level element.
		/// </summary>
		internal void CollectReferencingElements(int[] refKeys, List<int> result)
		{
			foreach (LayoutElement le in _elements)
			{
				le.CollectReferencingElements(refKeys, result);
			}
		}

		internal void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
		{
			foreach (LayoutElement le in _elements)
			{
				le.CollectReferencingElements(mapKey, mapLayerKeys, result);
			}
		}

		/// <summary>
		/// Each top-level element adds its map keys to result.
		/// </summary>
		internal void CollectMapKeys(List<int> result)
		{
			foreach (LayoutElement le in _elements)
			{
				le.CollectMapKeys(result);
			}
		}

		/// <summary>
		/// Compares keys; false when the section has no master page.
		/// </summary>
		internal bool IsMasterPage()
		{
			return _section.MasterPage != null && _section.MasterPage.Key == _key;
		}

		/// <summary>
		/// Passes the language code to each top-level element.
		/// </summary>
		internal void UpdateLanguage(string languageCode)
		{
			foreach (LayoutElement le in _elements)
			{
				le.UpdateLanguage(languageCode);
			}
		}

		private bool PreviewValid(int pixelSize)
		{
			if (_preview == null)
				return false;

			// The cache is valid only for the same longer-edge size.
			int longerEdge = Math.Max(_preview.Width, _preview.Height);
			return longerEdge == pixelSize;
		}

		/// <summary>
		/// Renders a preview at 96 dpi, with pixelSize as its longer edge, on a white canvas:
		/// master elements first, then this page's. Example: a 2000x3000 page with pixelSize 150
		/// gives 100x150. The bitmap is stored under ThreadSync, replacing whatever another thread
		/// stored meanwhile.
		/// </summary>
		private void CreatePreview(int pixelSize)
		{
			Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
				_layout.ReadLock(ta);

				LayoutDisplayContext ldc = new LayoutDisplayContext();
				Size pageSize = this.Section.Size;
				Size previewSize;
				if (pageSize.Width > pageSize.Height)
					previewSize = new Size(pixelSize, (int)Math.Round(1.0 * pageSize.Height / pageSize.Width * pixelSize));
				else
					previewSize = new Size((int)Math.Round(1.0 * pageSize.Width / pageSize.Height * pixelSize), pixelSize);

				ldc.Init(new RECTANGLE(0, 0, previewSize.Width, previewSize.Height), pageSize, 1.0f);

				Bitmap preview;
				RECTANGLE pixelBox = new RECTANGLE(0, 0, previewSize.Width, previewSize.Height);
				using (DrawManager dm = new DrawManager(ldc, previewSize.Width, previewSize.Height, 96f, Backend.CacheManager, true))
				{
					using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
					{
						dm.ClearCanvas(System.Drawing.Color.White);
						dm.SetMainPixelClip(pixelBox);

						foreach (LayoutElement le in ((Page)this.Section.MasterPage).InternalElements)
						{
							le.Draw(dm, dmBuffer, pixelBox, ldc, false, false, this);
						}

						foreach (LayoutElement le in _elements)
						{
							le.Draw(dm, dmBuffer, pixelBox, ldc, false, false, this);
						}
					}
					preview = dm.Result;
				}

				ThreadSync.Enter(this);
				try
				{
					_preview = preview;
				}
				finally
				{
					ThreadSync.Exit(this);
				}
			}
			catch
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// In map-only mode only that map's selection is drawn. Otherwise each element overlapping
		/// pixelBox draws its selection until the manager reports cancellation.
		/// </summary>
		private void DrawSelection(DrawManager dm, DrawManagerBuffer dmBuffer, RECTANGLE pixelBox, LayoutDisplayContext ldc, IMapLayer[] mapLayers, bool toggle)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The canvas is cleared to black, whose colour bits are zero, so only pixels drawn by the
			// selection have non-zero colour bits for the XOR step.
			dm.ClearCanvas(System.Drawing.Color.Black);
			// Converts the pixel box back to layout units for the overlap test.
			RECTANGLE layoutBox = ldc.FromClipBoxPixelToLayout(new RECTANGLE(pixelBox));

			Map mapOnlyMap = _layout.MapOnlyMap as Map;
			if (mapOnlyMap != null)
			{
				mapOnlyMap.DrawSelection(dm, dmBuffer, pixelBox, ldc, mapLayers, toggle);
				return;
			}

			foreach (LayoutElement le in _elements)
			{
				if (dm.Cancelled)
					break;

				if (layoutBox.OverlapsL(le.Rectangle))
					le.DrawSelection(dm, dmBuffer, pixelBox, ldc, mapLayers, toggle);
			}
		}

		/// <summary>
		/// Example: page height 3000, Top 3100 and Bottom -5 give 2999 and 1.
		/// </summary>
		private RECTANGLE CrushToHeight(RECTANGLE r)
		{
			// Keeps the rectangle one unit inside the page height; only the vertical extent is
			// changed.
			if (r.Bottom < 1)
				r.Bottom = 1;

			if (r.Top > _section.Size.Height - 1)
				r.Top = _section.Size.Height - 1;

			return r;
		}

		/// <summary>
		/// Compresses the points vertically, in place, when their span exceeds the page height.
		/// Example: height 1000 and Y values -200 and 1000 give a span of 1200 and factor 0.833;
		/// since minY is negative, -200 maps to 0 and 1000 to 1000, or 999 after float truncation.
		/// An empty array is left unchanged.
		/// </summary>
		private void StretchVerticalToHeight(Point[] points)
		{
			int height = _section.Size.Height;
			int minY = height;
			int maxY = 0;
			for (int i = 0; i < points.Length; i++)
			{
				if (points[i].Y < minY)
					minY = points[i].Y;
				if (points[i].Y > maxY)
					maxY = points[i].Y;
			}

			// Points are scaled only when their vertical span exceeds the page height; the end
			// that lies outside the page is fixed to the page edge.
			if (maxY - minY > height)
			{
				float factor = height / ((float)maxY - (float)minY);
				for (int i = 0; i < points.Length; i++)
				{
					if (minY < 0)
						points[i].Y = (int)((points[i].Y - minY) * factor);
					else if (maxY > height)
						points[i].Y = height + (int)((points[i].Y - maxY) * factor);
					else
						points[i].Y = minY + (int)((points[i].Y - minY) * factor);
				}
			}
		}

		/// <summary>
		/// Reacts only to events this page sends while the layout is open. For ChildrenChanged and
		/// ZOrderChanged, each key found on the page adds its formatted rectangle for all users.
		/// postEvent is not checked, so a pre-event marks the old area and a post-event the new
		/// one; keys not found at that moment are skipped.
		/// </summary>
		private void HandleMyEvents(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (sender != this)
				return;

			if (!_layout.IsOpen)
				return;

			switch (type)
			{
				case EventHub.EventType.ChildrenChanged:
				case EventHub.EventType.ZOrderChanged:
					foreach (int key in args)
					{
						LayoutElement le = FindElement(key);
						if (le != null)
							AddRedrawRectangle(le.FormattedRectangle, true);
					}
					break;
			}
		}

		/// <summary>
		/// True when any map on the master page or on this page draws in the background; checked
		/// under a read lock.
		/// </summary>
		private bool DrawingInBackground
		{
			get
			{
				Transaction ta = _layout.StartAndGetTransaction(null);
				try
				{
					_layout.ReadLock(ta);

					foreach (Map map in ((Page)this.Section.MasterPage).AllMaps)
					{
						if (map.DrawingInBackground)
							return true;
					}

					foreach (Map map in AllMaps)
					{
						if (map.DrawingInBackground)
							return true;
					}

					return false;
				}
				catch
				{
					_layout.RollbackTransaction();
					throw;
				}
				finally
				{
					_layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Renders this page into g for each clip box. It clears the current user's pending
		/// rectangles when asked and returns at once when there are no boxes; otherwise it clips to
		/// the union of the boxes and the screen clip box. Each box is cleared white and gets
		/// master elements, then page elements, or only the map-only map. When targetBitmap is
		/// given and a work layer has a selection, the selection is drawn into a separate bitmap
		/// and XORed into the target over the drawn area.
		/// </summary>
		private void Draw(Graphics g, RECTANGLE[] clipBoxes, LayoutDisplayContext dc, TimeSpan feedbackFrequency, DrawFeedbackDelegate feedback, IMapLayer[] workLayers, bool drawAsVectors, Bitmap targetBitmap, bool directDraw, bool resetRedrawRectangles)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _layout.StartAndGetTransaction(null);
			try
			{
				_layout.ReadLock(ta);

				if (resetRedrawRectangles)
				{
					PageUserData userData = (PageUserData)MultiUserManager.GetUserObject(((Project)_layout.Project).ID, MultiUserManagerKey);
					if (userData != null)
						userData.ResetRectangles();
				}

				// The reset above runs even when there is nothing to draw.
				if (clipBoxes.Length == 0)
					return;

				// biggest boxes first
				clipBoxes = (RECTANGLE[])clipBoxes.Clone();
				// Sorting a clone leaves the caller's array in its original order.
				Array.Sort(clipBoxes, new BoxSizeComparer());

				// The original clip is kept so it can be restored after drawing.
				Region oldClip = g.Clip;
				Region clipRegion = null;
				foreach (RECTANGLE box in clipBoxes)
				{
					if (clipRegion == null)
						clipRegion = new Region(box.RectangleP);
					else
						clipRegion.Union(box.RectangleP);
				}

				RECTANGLE screenClipBox = dc.ScreenClipBox;
				// Example: a screen clip box 100,50..500,350 becomes 0,0..400,300 when its origin
				// is not used.
				if (!dc.UseScreenClipBoxOrigin)
				{
					screenClipBox.Right -= screenClipBox.Left;
					screenClipBox.Bottom -= screenClipBox.Top;
					screenClipBox.Left = 0;
					screenClipBox.Top = 0;
				}

				g.IntersectClip(clipRegion);
				g.IntersectClip(screenClipBox.RectangleP);

				Map mapOnlyMap = _layout.MapOnlyMap as Map;
				using (DrawManager dm = new DrawManager(g, dc, new System.Drawing.Point(0, 0), Backend.CacheManager, feedbackFrequency, null, feedback, drawAsVectors))
				{
					using (DrawManagerBuffer dmBuffer = dm.CreateBuffer())
					{
						Bitmap selectionBitmap = null;
						Size selectionSize = new Size();
						// Starts inverted, with Left and Top at int.MaxValue, so the first
						// CombineP takes the first drawn box.
						RECTANGLE drawnArea = new RECTANGLE(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);

						if (targetBitmap != null)
						{
							List<IMapLayer> selectedLayers = new List<IMapLayer>();
							foreach (MapLayer mapLayer in workLayers)
							{
								if (mapLayer.Layer.CurrentUserView.IsAnySelected())
									selectedLayers.Add(mapLayer);
							}
							// Only layers with a selection remain; without any, no selection
							// bitmap is made.
							workLayers = selectedLayers.ToArray();

							if (workLayers.Length > 0)
							{
								selectionBitmap = new Bitmap(targetBitmap.Width, targetBitmap.Height, PixelFormat.Format32bppArgb);
								selectionSize = new Size(targetBitmap.Width, targetBitmap.Height);
							}
						}

						foreach (RECTANGLE box in clipBoxes)
						{
							if (dm.Cancelled)
								break;

							// A box is skipped only if both width and height are zero.
							if (box.AbsWidth != 0 || box.AbsHeight != 0)
							{
								// Each box is limited to the screen clip box and added to the
								// drawn area.
								RECTANGLE pixelClip = box.IntersectP(screenClipBox);
								drawnArea = drawnArea.CombineP(pixelClip);
								dm.SetMainPixelClip(pixelClip);
								// Clearing to white first means each box is fully repainted.
								dm.ClearCanvas(System.Drawing.Color.White);

								RECTANGLE layoutClip = dc.FromClipBoxPixelToLayout(new RECTANGLE(box));
								if (mapOnlyMap != null)
								{
									mapOnlyMap.Draw(dm, dmBuffer, pixelClip, dc, directDraw, true, this);
								}
								else
								{
									Page masterPage = (Page)_section.MasterPage;
									// Master elements are drawn under the page elements, but not
									// when the master page is itself being drawn.
									if (_section.MasterPage != null && masterPage.Key != Key)
									{
										foreach (LayoutElement le in masterPage.InternalElements)
										{
											if (dm.Cancelled)
												break;

											if (layoutClip.OverlapsL(le.FormattedRectangle))
												le.Draw(dm, dmBuffer, pixelClip, dc, directDraw, true, this);
										}
									}

									foreach (LayoutElement le in _elements)
									{
										if (dm.Cancelled)
											break;

										if (layoutClip.OverlapsL(le.FormattedRectangle))
											le.Draw(dm, dmBuffer, pixelClip, dc, directDraw, true, this);
									}
								}

								// When drawing raster output with feedback, a snapshot is shown
								// after each box.
								if (!drawAsVectors && feedback != null)
									dm.ShowSnapshot();

								if (selectionBitmap != null)
								{
									// Each box's selection is drawn into the shared selection
									// bitmap through its own Graphics and manager, both disposed
									// in finally.
									Graphics selectionGraphics = Graphics.FromImage(selectionBitmap);
									selectionGraphics.SetClip(new Rectangle(0, 0, selectionSize.Width, selectionSize.Height));
									DrawManager selectionDm = new DrawManager(selectionGraphics, dc, new System.Drawing.Point(0, 0), Backend.CacheManager, TimeSpan.MaxValue, null, null, true);
									try
									{
										using (DrawManagerBuffer selectionBuffer = selectionDm.CreateBuffer())
										{
											selectionDm.SetMainPixelClip(pixelClip);
											DrawSelection(selectionDm, selectionBuffer, pixelClip, dc, workLayers, false);
										}
									}
									finally
									{
										selectionDm.Dispose();
										selectionGraphics.Flush(FlushIntention.Sync);
										selectionGraphics.Dispose();
									}
								}
							}
						}

						// Without feedback, one snapshot is shown after all boxes.
						if (!drawAsVectors && feedback == null)
							dm.ShowSnapshot();

						// The draw manager is disposed before the selection is XORed so its output
						// is already on the target bitmap.
						dm.Dispose();

						if (selectionBitmap != null)
						{
							// The target bitmap is locked so other threads do not use it while its
							// bits are locked.
							ThreadSync.Enter(targetBitmap);
							try
							{
								// The drawn area is clamped to the bitmap before its bits are
								// locked.
								if (drawnArea.Left < 0)
									drawnArea.Left = 0;
								if (drawnArea.Right > targetBitmap.Width)
									drawnArea.Right = targetBitmap.Width;
								if (drawnArea.Top < 0)
									drawnArea.Top = 0;
								if (drawnArea.Bottom > targetBitmap.Height)
									drawnArea.Bottom = targetBitmap.Height;

								// Only the part of the target actually redrawn is toggled; pixels
								// outside it already carry their selection.
								if (drawnArea.Left < drawnArea.Right && drawnArea.Top < drawnArea.Bottom)
								{
									Rectangle lockArea = new Rectangle(drawnArea.Left, drawnArea.Top, drawnArea.AbsWidth, drawnArea.AbsHeight);
									BitmapData targetData = targetBitmap.LockBits(lockArea, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
									BitmapData sourceData = selectionBitmap.LockBits(lockArea, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
									try
									{
										int trgMod = targetData.Stride;
										int srcMod = sourceData.Stride;
										unsafe
										{
											for (int y = 0; y < drawnArea.AbsHeight; y++)
											{
												// Scan0 points at the top-left corner of lockArea,
												// so x and y count from the drawn area.
												uint* trgLine = (uint*)((byte*)targetData.Scan0.ToPointer() + y * trgMod);
												uint* srcLine = (uint*)((byte*)sourceData.Scan0.ToPointer() + y * srcMod);
												for (int x = 0; x < drawnArea.AbsWidth; x++)
												{
													if ((srcLine[x] & 0xFFFFFF) != 0)
														// toggle the 1-bits of the selection bitmap into the target bitmap
														trgLine[x] ^= 0x808080;
												}
											}
										}
									}
									finally
									{
										targetBitmap.UnlockBits(targetData);
										selectionBitmap.UnlockBits(sourceData);
									}

									// feedback receives the pixel area whose highlight was
									// applied.
									if (feedback != null)
										feedback(drawnArea);
								}
							}
							finally
							{
								ThreadSync.Exit(targetBitmap);
							}

							// The selection bitmap is disposed after its bits are released.
							selectionBitmap.Dispose();
						}

						g.Clip = oldClip;
					}
				}
			}
			catch
			{
				_layout.RollbackTransaction();
				throw;
			}
			finally
			{
				_layout.CommitTransaction();
			}
		}

		/// <summary>
		/// Lazily yields the maps of this page, including maps inside groups, in list order; it
		/// reads the live list.
		/// </summary>
		internal IEnumerable<Map> AllMaps
		{
			get
			{
				foreach (LayoutElement le in _elements)
				{
					if (le is Map)
					{
						yield return le as Map;
					}
					else if (le is GroupElement)
					{
						foreach (Map m in ((GroupElement)le).AllMaps)
						{
							yield return m;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns how many leading entries have a z value, or a main table value, not above the
		/// key's; -1 when the key has no z value. A table part's key is replaced by its main key
		/// first.
		/// </summary>
		private int ComputeZPositionInPage(int key)
		{
			if (_section.ContainsCompositionKey(key))
				key = _section.GetCompositionKey(key);

			if (_layout.ContainsZValue_Impl(key))
			{
				int zPosition = _layout.GetElementZPosition(key);
				int position = 0;
				foreach (LayoutElement le in _elements)
				{
					// Table parts compare by their main table's z value.
					if (_layout.GetZPosition_Impl(le.Key) > zPosition
						|| (_section.ContainsCompositionKey(le.Key) && _layout.GetZPosition_Impl(_section.GetCompositionKey(le.Key)) > zPosition))
						break;

					position++;
				}
				return position;
			}
			return -1;
		}

		public IMemento CreateMemento()
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // The memento holds the element array and the section; element state is saved
            // separately.
            return new Memento { Elements = _elements.ToArray(), Section = _section };
		}
        
		/// <summary>
		/// Both directions compare by reference, so an element counts as kept only if the same
		/// instance is in both lists.
		/// </summary>
		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<String, int> changes)
		{
			Memento memo = (Memento)memento;

			// Elements dropped by undo lose references; elements added gain them, weighted by the
			// number of open instances.
			foreach(LayoutElement le in memo.Elements)
			{
				if(!_elements.Contains(le))
				{
					le.GetUndoReferenceCountChanges(changes, _layout.OpenInstances);
				}
			}
			foreach(LayoutElement le in _elements)
			{
				if(Array.IndexOf(memo.Elements, le) < 0)
				{
					le.GetUndoReferenceCountChanges(changes, -_layout.OpenInstances);
				}
			}
		}

		/// <summary>
		/// Restores the section and the element list from memento. Every element in the memento
		/// leaves the removed set. A current element missing from the memento joins it, unless the
		/// same instance sits on another page of any section. Each restored element gets this page
		/// as its managed page.
		/// </summary>
		public void RestoreState(IMemento memento)
		{
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Memento memo = (Memento)memento;
			_section = memo.Section;
            foreach (LayoutElement le in memo.Elements)
                _layout.RemoveRemovedElement(le);

			foreach(LayoutElement le in _elements)
            {
				if(Array.IndexOf(memo.Elements, le) < 0)
				{
					bool addToRemoved = true;
					// Every page of every section is searched for each element that undo drops.
					IList<ISection> sections = _layout.GetSections();
					foreach(Section section in sections)
					{
						IList<IPage> pages = section.GetPages();
						foreach(Page p in pages)
						{
							if(p != this)
							{
								// An element that now sits on another page is not marked as
								// removed.
								if(p.FindElement(le.Key) == le)
								{
									// The element is referenced from an other page. 
									// this is OK. Obviously the AddingOfTheElementHasntBeenUndoneYet.
									addToRemoved = false;
									break;
								}
							}
						}
						if(!addToRemoved)
							break;
					}
					if(addToRemoved)
						_layout.AddRemovedElement(le);
				}
			}
			_elements = new List<LayoutElement>(memo.Elements);
			foreach(LayoutElement el in _elements)
			{
				// Restored elements are set to be managed by this page again.
				el.ManagedPage = this;
			}
		}
	}
}
