/*
 * Handles the layout view's zoom fitting, repaint scheduling, map activation, element selection
 * and clipboard transfer. Repaints go through RefreshLayout, which either repaints pixel
 * rectangles at once or, while CollectRefreshRects is on, defers them until
 * RefreshCollectedRefreshRects. Selection is kept as a list of element keys on the working page;
 * ToggleSelection draws each change and Signal_LayoutSelectionChanged announces it. Cut, copy and
 * paste work on layout elements when no map is active, and on the active map's work layer
 * otherwise. Cut puts the data on the clipboard before it deletes anything.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.RegioControls
{
	public partial class LayoutControl : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Returns the scale factor that fits the active page into the client area. The page size
        /// comes from LayoutUnitsToPixel for 100. Page picks whichever of Width or Height is
        /// tighter. Each of those leaves a six-pixel margin, and also room for the other scroll bar
        /// when the other axis would overflow. Example: page 1000×500, client 800×600 gives ratios
        /// 0.8 and 1.2, so Width is used; (800−6)/1000 = 0.794, the resulting height 397 fits in
        /// 600, and 0.794 is returned. A zero page size gives 0.
        /// </summary>
        public float GetFitInZoom(LayoutZoomType lzt)
        {
			// The graphics object is needed only for the pixel conversion and is disposed right
			// after it.
			Graphics g = pictLayout.CreateGraphics();
			Size s = Tools.LayoutUnitsToPixel(g, _ActivePage.Section.Size, 100);
			g.Dispose();

			Size vs = ClientSize;
			if(s.Width == 0 || s.Height == 0)
				return 0.0f;
			if(lzt == LayoutZoomType.Page)
			{
				float fS1 = (float)vs.Width / (float)s.Width;
				float fS2 = (float)vs.Height / (float)s.Height;
				// The smaller ratio marks the limiting axis, so a larger width ratio means the
				// height limits the fit.
				if(fS1 > fS2)
					lzt = LayoutZoomType.Height;
				else
					lzt = LayoutZoomType.Width;
			}
			if(lzt == LayoutZoomType.Width)
			{
				float fS = (float)(vs.Width - 6) / (float)s.Width;
				int grHeight = (int)Math.Round(fS * s.Height);
				if(grHeight < vs.Height)
					return fS;
				else
					return (float)(vs.Width - 6 - vScrollBar1.Width) / (float)s.Width;
			}
			else if(lzt == LayoutZoomType.Height)
			{
				float fS = (float)(vs.Height - 6) / (float)s.Height;
				int grWidth = (int)Math.Round(fS * s.Width);
				if(grWidth < vs.Width)
					return fS;
				else
					return (float)(vs.Height - 6 - hScrollBar1.Height) / (float)s.Height;
			}
			return 0.0f;
		}

		/// <summary>
		/// While true, RefreshLayout(RECTANGLE[]) stores rectangles through AddDirtyRects instead
		/// of repainting them.
		/// </summary>
		public bool CollectRefreshRects
		{
			get { return _CollectRefreshRects; }
			set	{ _CollectRefreshRects = value; }
		}

		/// <summary>
		/// Repaints all deferred rectangles in one pass after CompressRects merges them, then
		/// empties the set. Turn CollectRefreshRects off before calling this, because while it is
		/// on RefreshLayout passes the rectangles back to AddDirtyRects instead of repainting them.
		/// </summary>
		public void RefreshCollectedRefreshRects()
		{
			if(_DirtyRectangles.Count == 0)
				return;
			RECTANGLE[] rects = new RECTANGLE[_DirtyRectangles.Count];
			_DirtyRectangles.CopyTo(rects);
			rects = CompressRects(rects);
			RefreshLayout(rects);
			_DirtyRectangles.Clear();
		}

		/// <summary>
		/// Rebuilds the whole image and repaints the picture box synchronously; does nothing while
		/// RefreshEnabled is false.
		/// </summary>
		public void RefreshLayout()
		{
			if(RefreshEnabled)
			{
				RefreshImage();
				pictLayout.Refresh();
			}
		}

		/// <summary>
		/// Takes a rectangle in layout units, converts it to pixels and enlarges it with
		/// StretchP(3, 3), so the repainted area reaches a little past the rectangle's edges.
		/// </summary>
		public void RefreshLayout(RECTANGLE r)
		{
			if(RefreshEnabled)
			{
				RECTANGLE rr = _DisplayContext.ToPixel(r);
				rr.StretchP(new Size(3, 3));
				RefreshImage(rr);
			}
		}

		/// <summary>
		/// A null array means a full repaint. Otherwise the rectangles are merged by CompressRects,
		/// converted to pixels and enlarged like the single-rectangle overload. Without a display
		/// context the method returns before anything is repainted.
		/// </summary>
		public void RefreshLayout(RECTANGLE[] r)
		{
			if(RefreshEnabled)
			{
				if(CollectRefreshRects)
					AddDirtyRects(r);
				else
				{
					if(r == null)
						RefreshImage();
					else
					{
						r = CompressRects(r);
						RECTANGLE[] rr = new RECTANGLE[r.Length];
						for(int i = 0; i < r.Length; i++)
						{
							if(_DisplayContext == null)
								return;
							rr[i] = _DisplayContext.ToPixel(r[i]);
							rr[i].StretchP(new Size(3, 3));
						}
						RefreshImage(rr);
					}
				}
			}
		}
		/// <summary>
		/// Table elements give their bounds through GetRectangle for the working page rather than
		/// through Rectangle. Either way the area is inflated by 200 layout units on each axis
		/// before the refresh.
		/// </summary>
		public void RefreshElement(LayoutElement el)
		{
			if(el is TableElement)
			{
				RECTANGLE rl = ((TableElement)el).GetRectangle(WorkingPage);
				rl = Tools.InflateLayoutRectangle(rl, 200, 200);
				RefreshLayout(Tools.ToRectangleArray(rl));
			}
			else
			{
				RECTANGLE rl = Tools.InflateLayoutRectangle(el.Rectangle, 200, 200);
				RefreshLayout(Tools.ToRectangleArray(rl));
			}
		}

		/// <summary>
		/// Refreshes the map frame together with each of its legends, each inflated by 200, in one
		/// RefreshLayout call so the rectangles are compressed together.
		/// </summary>
		public void RefreshMap(Map map)
		{
			List<RECTANGLE> rects = new List<RECTANGLE>();
			rects.Add(Tools.InflateLayoutRectangle(map.Rectangle, 200, 200));
			foreach(MapLegendElement leg in map.GetLegends())
				rects.Add(Tools.InflateLayoutRectangle(leg.Rectangle, 200, 200));
			RefreshLayout(rects.ToArray());
		}



		public Map ActiveMap
		{
			get
			{
				return _ActiveMap;
			}
			set
			{
				// Switching maps first clears any north arrow or map scale selection and calls
				// ToggleMapActivation on the old map; the new map then gets its own toggle.
				// Assigning the current map again does nothing.
				if((_ActiveMap != null) && (!_ActiveMap.Equals(value)))
				{
					if(_NorthArrowSelected)
					{
						ToggleNorthArrowSelection();
						_NorthArrowSelected = false;
					}
					if(_MapScaleSelected)
					{
						ToggleMapScaleSelection();
						_MapScaleSelected = false;
					}
					ToggleMapActivation(_ActiveMap);
				}
				if(value != null)
				{
					if(value.Equals(_ActiveMap))
						return;
					// The map being activated is deselected as a layout element, so it is not
					// selected and active at once.
					SelectElement(value.Key, false);
					ToggleMapActivation(value);
				}
				_ActiveMap = value;

				// A map without a work layer gets its last layer as work layer; a map with no
				// layers stays without one.
				if((_ActiveMap != null) && (_ActiveMap.WorkLayer == null))
				if(_ActiveMap.MapLayers.Count > 0)
					_ActiveMap.WorkLayerIndex = _ActiveMap.MapLayers.Count - 1;
				UpdateNorthArrowAndMapScaleRects();
				// -1 stands for no active map.
				_ActiveMapKey = (_ActiveMap == null) ? -1 : _ActiveMap.Key;
				Signal_ActiveMapChanged();
			}
		}

		public bool IsMapActive(Map map)
		{
			if(ActiveMap == null)
				return false;
			return map.Equals(ActiveMap);
		}

		/// <summary>
		/// Activates the first map of the working page; nothing changes when the page has no maps.
		/// </summary>
		public void ActivateFirstMap()
		{
			if(_Layout == null)
				return;
			if((WorkingPage != null) && (WorkingPage.Maps != null) && (WorkingPage.Maps.Length > 0))
				ActiveMap = WorkingPage.Maps[0];
		}

		public Map GetFirstMap()
		{
			if(_Layout == null)
				return null;
			if((WorkingPage != null) && (WorkingPage.Maps != null) && (WorkingPage.Maps.Length > 0))
				return WorkingPage.Maps[0];
			return null;
		}

		/// <summary>
		/// Creates a new DisplayMap on every read, pairing the map with the current display
		/// context.
		/// </summary>
		public DisplayMap ActiveDisplayMap
		{
			get
			{
				if(ActiveMap != null)
					return new DisplayMap(ActiveMap, DisplayContext);
				return null;
			}
		}

		public DisplayMap GetDisplayMap(Map map)
		{
			if(map != null)
				return new DisplayMap(map, DisplayContext);
			return null;
		}

		public string AutoText
		{
			get { return _AutoText; }
			set
			{
				_AutoText = value;
			}
		}

		public LayoutClickType ClickType
		{
			get
			{
				return _ClickType;
			}
			set
			{
				// Every assignment clears AutoText, even one that keeps the same click type. Only
				// a real change raises Signal_ClickTypeChanged.
				_AutoText = null;
				if(value != _ClickType)
				{
					// Entering AddToOwner keeps the previous click type in
					// _ClickTypeBeforeAddToOwner.
					if(value == LayoutClickType.AddToOwner)
						_ClickTypeBeforeAddToOwner = _ClickType;
					_ClickType = value;
					Signal_ClickTypeChanged();
				}
			}
		}

		public Collection<int> SelectedObjectKeys
		{
			get
			{
				return _SelectedObjectKeys;
			}
		}

		/// <summary>
		/// Begin and End bracket a batch of selection changes. Begin clears the event flag; End
		/// sets it back and raises Signal_LayoutSelectionChanged once.
		/// </summary>
		public void BeginLayoutSelection()
		{
			_LayoutSelectionChangedEventEnabled = false;
		}

		public void EndLayoutSelection()
		{
			_LayoutSelectionChangedEventEnabled = true;
			Signal_LayoutSelectionChanged();
		}

		/// <summary>
		/// Deselects every selected element and clears the cell selection and active cell of each
		/// selected table. Only the keys of table elements are returned. Keys whose element is no
		/// longer on the page are dropped without a ToggleSelection call.
		/// </summary>
		private int[] ClearSelectionWithKeys()
		{
			List<int> keys = new List<int>();
			foreach(int key in _SelectedObjectKeys)
			{
				LayoutElement el = WorkingPage.SearchElement(key);
				if(el != null)
				{
					if(el is TableElement)
					{
						keys.Add(el.Key);
						if(((TableElement)el).IsAnySelected())
						((TableElement)el).ClearSelection();
						int i, j;
						if(((TableElement)el).GetActiveCell(out i, out j))
							((TableElement)el).ClearActiveCell();
					}
				}
			}
			// Keys are copied to an array first, because the collection is cleared before
			// ToggleSelection takes the handles away.
			int[] arr = new int[_SelectedObjectKeys.Count];
			for(int i = 0; i < _SelectedObjectKeys.Count; i++)
				arr[i] = _SelectedObjectKeys[i];
			_SelectedObjectKeys.Clear();
			for(int i = 0; i < arr.Length; i++)
				if(WorkingPage.SearchElement(arr[i]) != null)
					ToggleSelection(arr[i]);
			Signal_LayoutSelectionChanged();
			return keys.ToArray();
		}

		public void ClearSelection()
		{
			ClearSelectionWithKeys();
		}

		/// <summary>
		/// With false, this deselects every element on the page. Each SelectElement call signals a
		/// selection change, so the signal fires once per element.
		/// </summary>
		public void SelectAllElements(bool select)
		{
			for(int i = 0; i < WorkingPage.ElementCount; i++)
				SelectElement(WorkingPage.Element(i).Key, select);
		}

		/// <summary>
		/// Adding a key that is already selected, or removing one that is not, changes nothing, so
		/// the key list holds no duplicates; the selection-changed signal is raised in both cases
		/// anyway. Deselecting a table also clears its cell selection and active cell.
		/// </summary>
		public void SelectElement(int objectKey, bool select)
		{
			if(select)
			{
				if(!IsElementSelected(objectKey))
				{
					_SelectedObjectKeys.Add(objectKey);
					ToggleSelection(objectKey);
				}
			}
			else
			{
				if(IsElementSelected(objectKey))
				{
					LayoutElement el = WorkingPage.SearchElement(objectKey);
					if(el is TableElement)
					{
						if(((TableElement)el).IsAnySelected())
						((TableElement)el).ClearSelection();
						int i, j;
						if(((TableElement)el).GetActiveCell(out i, out j))
							((TableElement)el).ClearActiveCell();
					}
					_SelectedObjectKeys.Remove(objectKey);
					ToggleSelection(objectKey);
				}
			}
			Signal_LayoutSelectionChanged();
		}

		public int SelectedObjectCount
		{
			get
			{
				return _SelectedObjectKeys.Count;
			}
		}

		/// <summary>
		/// Linear search through the selected keys.
		/// </summary>
		public bool IsElementSelected(int objectKey)
		{
			for(int i = 0; i < _SelectedObjectKeys.Count; i++)
				if(_SelectedObjectKeys[i] == objectKey)
					return true;
			return false;
		}

		public void RefreshPictureBox()
		{
			pictLayout.Refresh();
		}

		public bool ContextMenuLocked
		{
			get { return _ContextMenuLocked; }
			set { _ContextMenuLocked = value; }
		}

		/// <summary>
		/// If GetExternalReferencingKeys reports any keys, nothing is deleted and those keys go to
		/// the GUI context instead.
		/// </summary>
		public void DeleteSelectedElements()
		{
			int[] keys = new int[SelectedObjectKeys.Count];
			if(SelectedObjectKeys.Count > 0)
				SelectedObjectKeys.CopyTo(keys, 0);
			int[] blockKeys = WorkingPage.Layout.GetExternalReferencingKeys(keys);
			if((blockKeys == null) || (blockKeys.Length == 0))
			{
				WorkingPage.DeleteElements(keys);
				SyncWithLayoutContent();
			}
			else
				_GuiContext.HandleBlockingLayoutElements(ApiLayout, blockKeys);
		}

		/// <summary>
		/// Draws the marker image centred on each point inside both the visible clip box and
		/// LayoutClipRect. It then alternates this overlay with the cached image four times at 500
		/// ms intervals and ends on the cached image. The sleeps block the calling thread for 3.5
		/// seconds: four shown and three hidden phases. If no point qualifies, nothing blinks.
		/// </summary>
		public void BlinkAt(Point[] LayoutPoints, RECTANGLE LayoutClipRect)
		{
			// Paired with ResetMapActivationFromCachedImage at the end; the overlay is cloned from
			// the cached image in between.
			DrawMapActivationToCachedImage();
			Point point = new Point(ClipBox.Left, ClipBox.Top);
			bool complete = false;
			Image aufnahmePunkt = MyResources.GetImage(6);
			Bitmap overlay = (Bitmap)_cachedImage.Clone();
			Graphics g = Graphics.FromImage(overlay);
			Graphics g1 = pictLayout.CreateGraphics();
			RECTANGLE clipRect = this._DisplayContext.ToLayout(ClipBox);
			for(int j = 0; j < LayoutPoints.Length; j++)
			{
				if(clipRect.IsPointInsideL(LayoutPoints[j]) && LayoutClipRect.IsPointInsideL(LayoutPoints[j]))
				{
					Point ptSignPixel = _DisplayContext.FromLayoutToClipBoxPixel(LayoutPoints[j]);
					// Subtracting half the image size centres the marker on the point.
					System.Drawing.Rectangle rect = new System.Drawing.Rectangle(ptSignPixel.X - aufnahmePunkt.Width / 2, ptSignPixel.Y - aufnahmePunkt.Height / 2, aufnahmePunkt.Width, aufnahmePunkt.Height);
					g.DrawImage(aufnahmePunkt, rect);
					complete = true;
				}
			}
			if(complete)
			{
				for(int i = 1; i <= 4; i++)
				{
					g1.DrawImage(overlay, point);
					Thread.Sleep(500);
					g1.DrawImage(_cachedImage, point);
					if(i < 4)
						Thread.Sleep(500);
				}
			}
			g1.Dispose();
			g.Dispose();
			overlay.Dispose();
			ResetMapActivationFromCachedImage();
		}

		/// <summary>
		/// With no active map this cuts layout elements; otherwise it cuts the selected objects of
		/// the active map's work layer, if there are any.
		/// </summary>
		public void ClipboardCut()
		{
			if(_ActiveMap == null)
			{
				MemoryStream sLayoutElements = new MemoryStream();
				MemoryStream dib = new MemoryStream();
				MemoryStream sDIB = new MemoryStream();
				MemoryStream ms = new MemoryStream();

				System.Windows.Forms.Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				try
				{
					int[] keys = GetKeysOfSelectedObjects();
					// Null ends the cut. An empty array instead means the whole page is drawn.
					if(keys == null)
						return;

					// Keys reported here block the whole cut before anything reaches the
					// clipboard.
					int[] blockKeys = WorkingPage.Layout.GetExternalReferencingKeys(keys);
					if((blockKeys != null) && (blockKeys.Length > 0))
					{
						_GuiContext.HandleBlockingLayoutElements(ApiLayout, blockKeys);
						return;
					}

					// A single table with selected cell areas is cut as text. The areas must all
					// span the same columns, for example rows 1–2 and 5–6 of columns 0–3.
					// Otherwise a hint is shown and the table is cut below as a whole element.
					if(keys.Length == 1)
					{
						LayoutElement el = WorkingPage.Element(WorkingPage.GetElementIndex(keys[0]));
						if(el is TableElement)
						{
							TableElement te = (TableElement)el;
							TableArea[] tables = te.GetSelectedTableAreas();
							if(tables.Length > 0)
							{
								int col1 = tables[0].ColumnIndex1;
								int col2 = tables[0].ColumnIndex2;
								bool sameColumnIndices = true;
								for(int i = 1; i < tables.Length; i++)
								{
									if((tables[i].ColumnIndex1 != col1) || (tables[i].ColumnIndex2 != col2))
									{
										sameColumnIndices = false;
										break;
									}
								}
								if(sameColumnIndices)
								{
									string s = string.Empty;
									for(int i = 0; i < tables.Length; i++)
										s += te.GetTableAreaString(tables[i]);
									Clipboard.Clear();
									DataObject clipboardData = new DataObject();
									clipboardData.SetText(s);
									Clipboard.SetDataObject(clipboardData);
									// Only manually filled tables have their cut cells blanked.
									// All blanking runs in one transaction, which is rolled back
									// and rethrown on failure so the outer handler reports it.
									if(te.DataSourceMode == TableDataSourceMode.Manual)
									{
										el.Layout.StartTransaction("TA_ChangeElementText");
										try
										{
											for(int i = 0; i < tables.Length; i++)
											{
												TableArea ta = tables[i];
												for(int row = ta.RowIndex1; row <= ta.RowIndex2; row++)
													for(int col = ta.ColumnIndex1; col <= ta.ColumnIndex2; col++)
														te.SetText(row, col, "");
											}
											el.Layout.CommitTransaction();
										}
										catch
										{
											el.Layout.RollbackTransaction();
											throw;
										}
									}
									return;
								}
								else
									Messages.ShowHint(Strings.Get("MsgCantCopyTableAreas"));
							}
						}
					}

					Bitmap mapBitmap = null;
					// With no selected keys the image contains every element on the page.
					if(keys.Length == 0)
					{
						List<int> keys1 = new List<int>();
						for(int i = 0; i < WorkingPage.ElementCount; i++)
							keys1.Add(WorkingPage.Element(i).Key);
						mapBitmap = WorkingPage.DrawElementsToBitmap(keys1.ToArray(), 300, 1200);
					}
					else
						mapBitmap = WorkingPage.DrawElementsToBitmap(keys, 300, 1200);
					if(mapBitmap == null)
						return;
					mapBitmap.Save(sDIB, ImageFormat.Png);

					DataObject dataobj = new DataObject();
					dataobj.SetData("PNG", false, sDIB);
                
					// The DIB copy is painted on white, so transparent areas of the rendering come
					// out white in the bitmap format.
					Bitmap bm = new Bitmap(mapBitmap.Width, mapBitmap.Height);
					bm.SetResolution(mapBitmap.HorizontalResolution, mapBitmap.VerticalResolution);
					using (Graphics gg = Graphics.FromImage(bm))
					{
						gg.Clear(Color.White);
						gg.DrawImageUnscaled(mapBitmap, new Point(0, 0));
					}
					
					bm.Save(dib, ImageFormat.Bmp);
					bm.Dispose();
					// Das Schreiben einer Bitmap in einen MemoryStream erzeugt einen BMP-Header der genutzt werden soll
					byte[] temp = dib.GetBuffer();
					// Skipping the 14-byte file header leaves the info header and pixels, which is
					// what the DeviceIndependentBitmap format holds. dib.Length bounds the copy
					// because GetBuffer can return a longer array.
					ms.Write(temp, 14, (int)(dib.Length - 14));
					ms.Position = 0;
					dataobj.SetData("DeviceIndependentBitmap", false, ms);

					WorkingPage.SaveElementsToStream(sLayoutElements, keys);
					// The serialized elements are stored as a byte array under a custom format
					// name.
					dataobj.SetData("RegioGraphX_LayoutElements", false, sLayoutElements.ToArray());

					Clipboard.Clear();
					// Passing true keeps the data on the clipboard after the application exits.
					Clipboard.SetDataObject(dataobj, true);

					mapBitmap.Dispose();
					// Elements are deleted only once the clipboard holds their data.
					WorkingPage.DeleteElements(keys);
					SyncWithLayoutContent();
				}
				catch(Exception e)
				{
					CommonThings.HandleUnexpectedException(this, e);
				}
				finally
				{
					sLayoutElements.Close();
					sLayoutElements.Dispose();
					this.Cursor = oldCursor;
				}
			}
			else
				if((ActiveMap.WorkLayer != null) && (ActiveMap.WorkLayer.Layer.SelectedKeys.Length > 0))
				{
					// The selected objects are serialized and also drawn to a metafile with 300,
					// and both go to the clipboard in one PutDataOnClipboard call.
					MemoryStream ms = new MemoryStream();
					System.Windows.Forms.Cursor oldCursor = Cursor;
					Cursor = Cursors.WaitCursor;
					try
					{
						_ActiveMap.WorkLayer.SaveObjectsToStream(ms, _ActiveMap.WorkLayer.Layer.SelectedKeys);
						Metafile mf = _ActiveMap.WorkLayer.DrawObjectsToMetafile(_ActiveMap.WorkLayer.Layer.SelectedKeys, 300);
						bool ok = Shared.ClipboardHelper.PutDataOnClipboard(Handle, mf, ms.GetBuffer(), false, CommonThings.ToShared(_ActiveMap.WorkLayer.Layer.Type));
						if (mf != null)
							mf.Dispose();
						// Deletes the cut objects only after they were put on the clipboard.
						if(!ok)
							ReportClipboardCopyError();
						else
							_ActiveMap.WorkLayer.Layer.DeleteObjects(-2);
					}
					catch(Exception e)
					{
						CommonThings.HandleUnexpectedException(this, e);
					}
					finally
					{
						ms.Close();
						ms.Dispose();
						Cursor = oldCursor;
					}
				}
		}

		/// <summary>
		/// Lets the GUI context handle the error when one is set; otherwise it shows an error
		/// message.
		/// </summary>
		private void ReportClipboardCopyError()
		{
			if(_GuiContext != null)
				_GuiContext.HandleClipboardCopyError(this);
			else
				Messages.ShowError(Strings.Get("Msg_CannotAllocateClipboardBuffer"));
		}

		/// <summary>
		/// Works like ClipboardCut without the reference check and without deleting. For map
		/// objects it also records which layout, map and work layer the data came from.
		/// </summary>
		public void ClipboardCopy()
		{
			// Cleared first, so a layout copy or a failed map copy leaves no earlier source record
			// behind.
			COPIED_MAPLAYER_DATA = null;
			if(_ActiveMap == null)
			{
				MemoryStream sLayoutElements = new MemoryStream();
				MemoryStream sPNG = new MemoryStream();
				MemoryStream dib = new MemoryStream();
				MemoryStream sDIB = new MemoryStream();

				System.Windows.Forms.Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				try
				{
					int[] keys = GetKeysOfSelectedObjects();
					if(keys == null)
						return;

					if(keys.Length == 1)
					{
						LayoutElement el = WorkingPage.Element(WorkingPage.GetElementIndex(keys[0]));
						if(el is TableElement)
						{
							TableElement te = (TableElement)el;
							TableArea[] tables = te.GetSelectedTableAreas();
							if(tables.Length > 0)
							{
								int col1 = tables[0].ColumnIndex1;
								int col2 = tables[0].ColumnIndex2;
								bool sameColumnIndices = true;
								for(int i = 1; i < tables.Length; i++)
								{
									if((tables[i].ColumnIndex1 != col1) || (tables[i].ColumnIndex2 != col2))
									{
										sameColumnIndices = false;
										break;
									}
								}
								if(sameColumnIndices)
								{
									string s = string.Empty;
									for(int i = 0; i < tables.Length; i++)
										s += te.GetTableAreaString(tables[i]);
									Clipboard.Clear();
									DataObject clipboardData = new DataObject();
									clipboardData.SetText(s);
									Clipboard.SetDataObject(clipboardData);
									return;
								}
								else
									Messages.ShowHint(Strings.Get("MsgCantCopyTableAreas"));
							}
						}
					}

					Bitmap mapBitmap = null;
					if(keys.Length == 0)
					{
						List<int> keys1 = new List<int>();
						for(int i = 0; i < WorkingPage.ElementCount; i++)
							keys1.Add(WorkingPage.Element(i).Key);
						mapBitmap = WorkingPage.DrawElementsToBitmap(keys1.ToArray(), 300, 1200);
					}
					else
						mapBitmap = WorkingPage.DrawElementsToBitmap(keys, 300, 1200);
					if(mapBitmap == null)
						return;

					mapBitmap.Save(sPNG, ImageFormat.Png);

					DataObject dataobj = new DataObject();
					dataobj.SetData("PNG", false, sPNG);

					Bitmap bm = new Bitmap(mapBitmap.Width, mapBitmap.Height);
					bm.SetResolution(mapBitmap.HorizontalResolution, mapBitmap.VerticalResolution);
					using(Graphics g = Graphics.FromImage(bm))
					{
						g.Clear(Color.White);
						g.DrawImageUnscaled(mapBitmap, new Point(0, 0));
					}

					bm.Save(dib, ImageFormat.Bmp);
					bm.Dispose();
					byte[] temp = dib.GetBuffer();
					sDIB.Write(temp, 14, (int)(dib.Length - 14));
					sDIB.Position = 0;
					dataobj.SetData("DeviceIndependentBitmap", false, sDIB);

					WorkingPage.SaveElementsToStream(sLayoutElements, keys);
					dataobj.SetData("RegioGraphX_LayoutElements", false, sLayoutElements.ToArray());

					Clipboard.Clear();
					Clipboard.SetDataObject(dataobj, true);

					mapBitmap.Dispose();
				}
				catch(Exception e)
				{
					CommonThings.HandleUnexpectedException(this, e);
				}
				finally
				{
					sLayoutElements.Close();
					sLayoutElements.Dispose();
					sPNG.Close();
					sPNG.Dispose();
					dib.Close();
					dib.Dispose();
					sDIB.Close();
					sDIB.Dispose();
					this.Cursor = oldCursor;
				}
			}
			else
				if((ActiveMap.WorkLayer != null) && (ActiveMap.WorkLayer.Layer.SelectedKeys.Length > 0))
				{
					MemoryStream ms = new MemoryStream();
					System.Windows.Forms.Cursor oldCursor = Cursor;
					Cursor = Cursors.WaitCursor;
					try
					{
						_ActiveMap.WorkLayer.SaveObjectsToStream(ms, _ActiveMap.WorkLayer.Layer.SelectedKeys);
						// The metafile is drawn with 96 here, while cut uses 300.
						Metafile mf = _ActiveMap.WorkLayer.DrawObjectsToMetafile(_ActiveMap.WorkLayer.Layer.SelectedKeys, 96);
						bool ok = Shared.ClipboardHelper.PutDataOnClipboard(Handle, mf, ms.GetBuffer(), false, CommonThings.ToShared(_ActiveMap.WorkLayer.Layer.Type));
						if(!ok)
							ReportClipboardCopyError();
						else
						{
							// Set only after PutDataOnClipboard reports success.
							COPIED_MAPLAYER_DATA = new CopiedMapLayerData();
							COPIED_MAPLAYER_DATA.LayoutKey = _Layout.Key;
							COPIED_MAPLAYER_DATA.MapLayerKey = _ActiveMap.WorkLayer.Key;
							COPIED_MAPLAYER_DATA.MapKey = _ActiveMap.Key;
						}
						if (mf != null)
							mf.Dispose();
					}
					catch(Exception e)
					{
						CommonThings.HandleUnexpectedException(this, e);
					}
					finally
					{
						ms.Close();
						ms.Dispose();
						Cursor = oldCursor;
					}
				}
		}

		public void ClipboardPaste()
		{
			List<string> dataFormats = new List<string>();
			// Formats are read only when the clipboard object is a COM IDataObject; otherwise the
			// list stays empty.
			if(Clipboard.GetDataObject() is System.Runtime.InteropServices.ComTypes.IDataObject) // see http://msdn.microsoft.com/en-us/library/system.windows.forms.ole.unsafenativemethods.getformats.aspx
				dataFormats.AddRange(Clipboard.GetDataObject().GetFormats());
			// Data goes into the layout when no map is active, and into the active map otherwise.
			if(_ActiveMap == null)
				ClipboardPasteLayout(dataFormats);
			else
				ClipboardPasteLayer(dataFormats);
		}
	}
}
