/*
 * Handles hover tooltips, in-place text editing and a few selection helpers for the layout view.
 * Hover positions in pixel coordinates are converted to layout coordinates through _DisplayContext
 * and hit-tested against the quick-info map layers. The resulting lines are packed into TextSector
 * arrays, which ShowTooltip passes to _LayoutTooltip, while _LastTooltipText holds the last shown
 * text so an unchanged hover causes no redraw. In-place editing places one of the shared text
 * boxes over the element's pixel rectangle, scales its font by _Zoom and stores in Tag what is
 * being edited. Other members test polygon nodes under the cursor while A, D or S is held, merge
 * overlapping rectangles, prune the selection against the working page and cycle the selection
 * through the page's element order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;


namespace SymeLor.GeoMarketing.RegioControls
{
	/// <summary>
	/// This user control is the main control for the layout view.
	/// </summary>
	public partial class LayoutControl : System.Windows.Forms.UserControl
	{
		#region properties

		/// <summary>
		/// Finds a selected polyline or polygon of objectLayer under pL for node editing, and
		/// returns null unless the A, D or S key is held. The out parameters report the edit kind
		/// and the index reported by the hit test. A or S yields Shift, and D yields Delete only
		/// when enough points would remain. The first selected element that matches wins.
		/// </summary>
		private LayoutElement GetSelectedObjectLayerPolyAt(Point pL, MapLayer objectLayer, out PolyEditType et,out Int32 index)
		{ 
			Int32 nearestIndex = -1; 
			Int32 foundIndex;
			LayoutElement elementAtCursorPos = null;
			Int32[] indexes = null; 
			Projection proj = objectLayer.Map.Projection;
			index = -1;
			et = PolyEditType.Unknown;

			// The key-state result is tested for a negative value, meaning the high bit is set,
			// which for the Win32 function of this name means the key is down at the moment of the
			// call.
			bool add = (Win.GetAsyncKeyState((Int32)(Keys.A)) < 0); // 'A' for add
			bool delete = (Win.GetAsyncKeyState((Int32)(Keys.D)) < 0); // 'D' for delete
			bool swap = (Win.GetAsyncKeyState((Int32)(Keys.S)) < 0); // 'S' for swap
			if(!add && !delete && !swap)
				return null;

			// The object under the cursor sets nearestIndex; when nothing is hit the key is -1 and
			// nearestIndex stays -1.
			Int32 foundObjectKey = objectLayer.GetObjectKeyAt(pL, _DisplayContext, true);
			if(foundObjectKey != -1)
			{
				nearestIndex = objectLayer.Layer.GetObjectIndex(foundObjectKey);
				elementAtCursorPos = objectLayer.Layer.GetObjectLayerElement(nearestIndex);
			}

			indexes = objectLayer.Layer.SelectedIndices;
			// The hit tests compare in pixel space, so both the cursor and the element's projected
			// points are converted to viewport pixels first.
			Point pp = _DisplayContext.ToPixel(pL);
			for(int i = 0; i < indexes.Length; i++)
			{
				LayoutElement el = objectLayer.Layer.GetObjectLayerElement(indexes[i]);
				int objectIndex = indexes[i];
				// When an object was hit, selected elements with a lower object index are skipped.
				// For example, a hit at index 5 with selection 3, 5, 7 tests only 5 and 7. With no
				// hit, every selected element is tested.
				if(elementAtCursorPos == null || objectIndex >= nearestIndex)
				{ 
					if(el != null)
					{
						if(el.Type == RgLayoutElementType.Polyline || el.Type == RgLayoutElementType.Polygon)
						{ 
							// Polygons are tested as closed shapes, so the segment from the last
							// point back to the first also counts as a hit.
							bool closed = (el.Type == RgLayoutElementType.Polyline ? false : true);
                            PointF[] PointFsL = el.GetProjectedPoints(proj);
							Point[] pts = Tools.CastPoint(GetDisplayMap(objectLayer.Map).ToViewport(PointFsL));

							// With A held, any point on a segment qualifies, and the index
							// returned by PointOnPolylineP identifies where the insertion happens.
							if(add && Tools.PointOnPolylineP(pp, pts, closed, out foundIndex))
							{ 
								index = foundIndex;
                                et = PolyEditType.Shift;
								return el;
							}
							// am i on the node ?
							else if(swap && Tools.PointOnPolyPointP(pp, pts, out foundIndex))
							{ 
								index = foundIndex;
                                et = PolyEditType.Shift;
								return el;
							}
							// am i on the node ?
							else if(delete && Tools.PointOnPolyPointP(pp, pts, out foundIndex))
							{ 
								// Deletion is refused for closed shapes with four or fewer
								// projected points and open ones with two or fewer. The loop then
								// goes on to the next selected element instead of returning.
								if(closed && PointFsL.Length > 4 ||
									!closed && PointFsL.Length > 2)
								{ 
									index = foundIndex;
                                    et = PolyEditType.Delete;
									return el;
								}
							}
						}
					}
				}
			}


			return null;
		}

        #endregion

        #region methods

		#region tooltip methods
		/// <summary>
		/// Starts or stops the tooltip timer
		/// </summary>
		/// <param name="enable">If true, the tooltip timer is enabled</param>
		private void EnableTooltipTimer(bool enable)
		{
			// No-op when the timer has not been created.
			if(_TooltipTimer != null)
				_TooltipTimer.Enabled = enable;
		}
		/// <summary>
		/// Returns true if the tooltip timer is enabled.
		/// </summary>
		private bool TooltipTimerEnabled()
		{
			// A missing timer counts as disabled.
			if(_TooltipTimer == null) return false;
			return _TooltipTimer.Enabled;
		}
		/// <summary>
		/// Shows the tooltip anew, or only replaces its content when OnlyUpdate is true. Background
		/// painting of pictLayout is switched off around the call. The focus of pictLayout and the
		/// active form is captured before and given back after, so they hold focus again once the
		/// tooltip is shown.
		/// </summary>
		private void ShowTooltip(LayoutTooltip.TextSector[] textSectors, bool OnlyUpdate)
		{
			if(_LayoutTooltip == null) return;

			Form activeForm = Form.ActiveForm;
			bool focused = (bool)pictLayout.Focused;
			pictLayout.PaintBackgroundEventEnabled = false;
			if(OnlyUpdate)
				_LayoutTooltip.UpdateContent(textSectors);
			else
				_LayoutTooltip.ShowTooltip(pictLayout, textSectors);
			pictLayout.PaintBackgroundEventEnabled = true;
			if(focused)
				pictLayout.Focus();
			if(activeForm != null)
				activeForm.Focus();
		}		
		/// <summary>
		/// No-op when no tooltip object exists.
		/// </summary>
		private void HideTooltip()
		{
			if(_LayoutTooltip != null)
				_LayoutTooltip.HideTooltip();
		}
		private bool IsTooltipVisible
		{
			get
			{
				// Without a tooltip object, the tooltip is reported as not visible.
				if(_LayoutTooltip == null) return false;
                return _LayoutTooltip.Visible;
			}
		}
		/// <summary>
		/// Shows or updates the tooltip at the current mouse position
		/// </summary>
		/// <param name="MousePositionP">position in window coordinates</param>
		private void ShowTooltipAt(Point MousePositionP)
		{
			// Nothing happens once the layout resource is disposed or while tooltips are disabled;
			// the current tooltip state is left as it is.
			if(((ProjectResource)_Layout).IsDisposed || !_TooltipsEnabled)
				return;
			// Outside the active map, or with quick info switched off, the tooltip is hidden.
			// _LastTooltipText is reset to empty so the next hover over the map shows its text
			// again.
			if(!ActiveMapHit(MousePositionP) 
				|| !_Application.Settings.ShowQuickInfo 
				)
			{ // hide tooltip
				if(IsTooltipVisible)
					HideTooltip();
				_LastTooltipText = "";
				return;
			}
            
            LayoutTooltip.TextSector[] textSectors;

			// A single sector in the default font and brush carries the quick-info lines.
			textSectors = new LayoutTooltip.TextSector[1];
			
            textSectors[0].TextLines = CreateQuickInfoTooltipText(MousePositionP);
            textSectors[0].Font = LayoutTooltip.DefaultTooltipFont;
            textSectors[0].Brush = LayoutTooltip.DefaultTooltipFontBrush;

            // The lines are joined into one string only to compare them with the previous hover,
            // so moving within the same object does not hide and re-show the tooltip.
            string oneLineText = CreateOneLineTooltipText(textSectors[0].TextLines);
			
            if(_LastTooltipText != oneLineText)
            { 
                if(IsTooltipVisible)
				    HideTooltip();
				if(textSectors.Length > 0)
                ShowTooltip(textSectors, false);
			    // Remembered only after showing, so the next call with the same text skips the
			    // redraw.
			    _LastTooltipText = oneLineText;
            }
        }
		/// <summary>
		/// Shows distance mesurement text.
		/// </summary>
		/// <param name="MousePositionP">mouse position in client coodinates</param>
		/// <param name="TotalDistance">cumulated distance in view units</param>
		/// <param name="LastSectionDistance">last section in view units</param>
		private void ShowDistanceTooltipAt(Point MousePositionP, float TotalDistance, float LastSectionDistance)
		{
			// Shows measured distances in blue, with the quick-info lines as a second sector when
			// quick info is on. Nothing changes when the point is outside the active map.
			if(!ActiveMapHit(MousePositionP))
				return;

			string [] distanceText = CreateDistanceTooltipText(TotalDistance, LastSectionDistance);
			string [] qiText = null;
			// qiText stays null only when quick info is switched off, because
			// CreateQuickInfoTooltipText returns an empty array rather than null when nothing is
			// found.
			if(_Application.Settings.ShowQuickInfo)
				qiText = CreateQuickInfoTooltipText(MousePositionP);

			LayoutTooltip.TextSector[] textSectors = null;
			if(qiText == null)
			{
				textSectors = new LayoutTooltip.TextSector[1];
				textSectors[0].TextLines  = distanceText;
				textSectors[0].Font = LayoutTooltip.DefaultTooltipFont;
				textSectors[0].Brush = Brushes.Blue;
			}
			else
			{
				textSectors = new LayoutTooltip.TextSector[2];
				textSectors[0].TextLines  = distanceText;
				textSectors[0].Font = LayoutTooltip.DefaultTooltipFont;
				textSectors[0].Brush = Brushes.Blue;
				textSectors[1].TextLines = qiText;
                textSectors[1].Font = LayoutTooltip.DefaultTooltipFont;
                textSectors[1].Brush = LayoutTooltip.DefaultTooltipFontBrush;
            }
			// A visible tooltip only gets new content, so it stays in place while the measurement
			// continues; otherwise it is shown fresh.
			ShowTooltip(textSectors, IsTooltipVisible);
		}

        /// <summary>
        /// Create Quick Info Tool Tip.
        /// </summary>
        /// <include file='include/LayoutControl.xml' path='LayoutControl/function[@name="CreateQuickInfoTooltipText"]/docs/*'/>
        private string[] CreateQuickInfoTooltipText(Point pixelPosition)
        {
            ((ProjectResource)_Layout).StartTransaction(null);
            // Every return inside the try, including the early empty results, passes through
            // finally, so the transaction started above is always committed.
            try
            {

                String[] retVal = null;
                Collection<String> qiLines = new Collection<String>();

                // Every exit in this method returns an array, possibly empty, and never null.
                if (ActiveMap == null) return new String[0];

                Collection<MapLayer> quickInfoLayers = null;

                if (_GuiContext != null)
                    quickInfoLayers = _GuiContext.GetQuickInfoMapLayers(ActiveMap);

                if (quickInfoLayers == null)
                    return new String[0];

                // The layers are hit-tested in layout coordinates, unlike the pixel position
                // passed in.
                Point pointL = _DisplayContext.ToLayout(pixelPosition);

                Collection<Int32> quickInfoObjectKeys = new Collection<Int32>();

                for (Int32 QiLayer = 0; QiLayer < quickInfoLayers.Count; QiLayer++)
                {
                    // One key per layer is added, with -1 where nothing lies under the point, so
                    // the keys stay parallel to quickInfoLayers by position.
                    quickInfoObjectKeys.Add(quickInfoLayers[QiLayer].GetObjectKeyAt(pointL, _DisplayContext, false));
                }

                if (quickInfoObjectKeys == null || quickInfoObjectKeys.Count != quickInfoLayers.Count)
                    return new String[0];

                // get basic object indexes
                Int32[] quickInfoObjectIndexes = new Int32[quickInfoObjectKeys.Count];
                // Keys are turned into object indexes, keeping -1 for layers without a hit.
                for (Int32 QiLayerInd = 0; QiLayerInd < quickInfoObjectKeys.Count; QiLayerInd++)
                {
                    if (quickInfoObjectKeys[QiLayerInd] != -1)
                        quickInfoObjectIndexes[QiLayerInd] = quickInfoLayers[QiLayerInd].Layer.GetObjectIndex(quickInfoObjectKeys[QiLayerInd]);
                    else
                        quickInfoObjectIndexes[QiLayerInd] = -1;
                }

                // Walks the layers from last to first, so the lines of the last quick-info layer
                // come first in the result.
                for (Int32 QiLayer = quickInfoLayers.Count - 1; QiLayer >= 0; QiLayer--)
                {
                    if (quickInfoObjectIndexes[QiLayer] != -1)
                    {
                        // Each configured quick-info description produces one line for the hit
                        // object.
                        QuickInfoDescription[] qids = quickInfoLayers[QiLayer].QuickInfos;

                        if (qids.Length > 0)
                        {
                            for (Int32 QiInfo = 0; QiInfo < qids.Length; QiInfo++)
                            {
                                // Prefix
                                String qiString = "";

                                // A line is built as prefix, value and suffix separated by spaces;
                                // for example, prefix "Pop.", value "1,234" and suffix "inh." give
                                // "Pop. 1,234 inh.". An empty prefix or suffix adds no space.
                                if (qids[QiInfo].Prefix != "")
                                {
                                    qiString += qids[QiInfo].Prefix + " ";
                                }

                                // A column key not found in the layer gives -1, and the line then
                                // holds only the prefix and suffix.
                                Int32 columnIndex = quickInfoLayers[QiLayer].Layer.Columns.GetIndexOf(qids[QiInfo].ColumnKey);

                                // Value
                                if (columnIndex != -1 && quickInfoObjectIndexes[QiLayer] != -1)
                                {
                                    // Text columns use GetFormattedValue, and all other column
                                    // types use GetFormattedDisplayValue.
                                    if (quickInfoLayers[QiLayer].Layer.Columns[columnIndex].Type == LayerColumnType.Text)
                                    {
                                        qiString += quickInfoLayers[QiLayer].Layer.GetFormattedValue(quickInfoObjectIndexes[QiLayer], columnIndex);
                                    }
                                    else
                                    {
                                        qiString += quickInfoLayers[QiLayer].Layer.GetFormattedDisplayValue(quickInfoObjectIndexes[QiLayer], columnIndex);
                                    }
                                }

                                // Suffix
                                if (qids[QiInfo].Suffix != "")
                                {
                                    qiString += " " + qids[QiInfo].Suffix;
                                }

                                //Aggregation
                                if (columnIndex != -1 && quickInfoObjectIndexes[QiLayer] != -1 && quickInfoLayers[QiLayer].Layer.Columns[columnIndex].Type != LayerColumnType.Text
                                    && quickInfoLayers[QiLayer] == _ActiveMap.WorkLayer && _ActiveMap.WorkLayer.Layer.IsSelected(quickInfoObjectIndexes[QiLayer])
                                    && _ActiveMap.WorkLayer.Layer.SelectedIndices.Length > 1
                                    )
                                {
                                    decimal average = new decimal(0.0);
                                    decimal std = new decimal(0.0);
                                    decimal total = new decimal(0.0);

                                    // Aggregation is appended only for a non-text column on the
                                    // active map's work layer when the hovered object is selected
                                    // among more than one selected objects. CalcStatistics runs
                                    // over all selected keys, and only the average is put into the
                                    // tooltip.
                                    Int32 count = _ActiveMap.WorkLayer.Layer.CalcStatistics(columnIndex, _ActiveMap.WorkLayer.Layer.SelectedKeys, out average, out std, out total);

                                    if (count > 0)
                                    {
                                        String formatter = "";
                                        // The format uses the column's decimal places. For
                                        // example, 2 places with a separator give "N2", so 1234.5
                                        // shows as "1,234.50" under a culture using those
                                        // separators; without a separator, "F2" gives "1234.50".
                                        if (_ActiveMap.WorkLayer.Layer.Columns[columnIndex].ShowSeparator)
                                            formatter = "N" + _ActiveMap.WorkLayer.Layer.Columns[columnIndex].DecimalPlaces;
                                        else
                                            formatter = "F" + _ActiveMap.WorkLayer.Layer.Columns[columnIndex].DecimalPlaces;

                                        qiString += " " + Strings.Get("TooltipAggregatedValues", average.ToString(formatter));
                                    }
                                }
                                qiLines.Add(qiString);
                            }
                        }
                    }
                }

                // The collection is copied into an array of exactly its size; an empty collection
                // gives an empty array.
                retVal = new String[qiLines.Count];
                if (qiLines.Count > 0)
                {
                    qiLines.CopyTo(retVal, 0);
                }

                return retVal;
            }
            finally
            {
                ((ProjectResource)_Layout).CommitTransaction();
            }
        }
		/// <summary>
		/// Creates the displayed distance text.
		/// </summary>
		/// <param name="TotalDistance">Total distance in view coordinates</param>
		/// <param name="LastSectionDistance">Last section distance</param>
		/// <returns>The last section line and the total distance line.</returns>
		private string[] CreateDistanceTooltipText(float TotalDistance, float LastSectionDistance)
		{
			// The inputs are converted as meters into the user's display unit. Element 0 is the
			// last section and element 1 is the total, each shown with two decimals and the unit
			// string.
			string[] retVal = new string[2];
			double td = ApiTools.ConvertDistanceUnits(
				TotalDistance, GeoLengthUnit.Meter, _Application.Settings.DistanceDisplayUnits);
			double lsd =  ApiTools.ConvertDistanceUnits(
				LastSectionDistance, GeoLengthUnit.Meter, _Application.Settings.DistanceDisplayUnits);
			string unit = CommonThings.GetDistanceUnitString(_Application.Settings.DistanceDisplayUnits);
			
			retVal[0] = 
				Strings.Get("DistanceTooltip_Label_LastSection") + 
				" " + Tools.NumberToString(lsd, 2) + " " + unit;
			retVal[1] = 
				Strings.Get("DistanceTooltip_Label_Total") + 
				" " + Tools.NumberToString(td, 2) + " " + unit;
			return retVal;
		}
		/// <summary>
		/// Joins the lines with CRLF and no trailing separator; for example, {"a","b"} gives
		/// "a\r\nb", and an empty array gives "".
		/// </summary>
		private string CreateOneLineTooltipText(string [] TextLines)
		{
			string retVal = "";
			for(int lin = 0; lin < TextLines.Length; lin++)
			{
				retVal += TextLines[lin];
				if(lin < TextLines.Length - 1) 
					retVal += "\r\n";
			}
			return retVal;
		}
        /// <summary>
        /// Tests whether a layout point lies inside the rounding handle of a round rectangle placed
        /// directly on the page. Both the handle polygon and the point are compared in pixels.
        /// </summary>
        private bool IsPointInRoundingHandle(Point pLayout, RoundRectangleElement RoundRect)
        {
            Point[] handle = Tools.GetRoundRectangleHandlePolygon(_DisplayContext.ToPixel(RoundRect.Rectangle), RoundRect.RoundingFactor);
            return Tools.PointInPolygon(_DisplayContext.ToPixel(pLayout), handle);
        }
        
		/// <summary>
		/// Overload for a round rectangle inside a map layer. The rectangle and its rounding factor
		/// are first projected with the map's projection and mapped to the viewport, so the handle
		/// matches where the map draws it.
		/// </summary>
		private bool IsPointInRoundingHandle(Point pLayout, RoundRectangleElement RoundRect, MapLayer objectLayer)
		{
			Projection proj = objectLayer.Map.Projection;
			RECTANGLE mapRect = new RECTANGLE(GetDisplayMap(objectLayer.Map).ToViewport(RoundRect.GetProjectedRectangle(proj)));
			Point[] handle = Tools.GetRoundRectangleHandlePolygon(mapRect, RoundRect.GetProjectedRoundingFactor(proj));
			return Tools.PointInPolygon(_DisplayContext.ToPixel(pLayout), handle);
		}
		#endregion tooltip methods

		/// <summary>Compress overlaid rectangles.</summary>	
		/// <include file='include/LayoutControl.xml' path='LayoutControl/function[@name="CompressRects"]/docs/*'/>	
		private RECTANGLE[] CompressRects(RECTANGLE[] rects)
		{
			// An empty array is returned as it is.
			if(rects.Length == 0) return rects;

			bool done = false;
			bool workDone = false;
			ArrayList al = new ArrayList();
			for(int i = 0; i < rects.Length; i++)
				al.Add(rects[i]);
			// Repeats full scans until one pass makes no change. Any removal or merge breaks out
			// and restarts from the first rectangle, and since each change removes at least one
			// entry the loop ends.
			while(!workDone)
            {
                for (int i = 0; i < al.Count; i++)
                {
                    RECTANGLE rect = (RECTANGLE)(al[i]);
                    done = false;
                    int k = i + 1;
                    for (; k < al.Count; k++)
                    {
                        RECTANGLE rect2 = (RECTANGLE)(al[k]);
                        // When IsRectInsideL holds for the pair, the later rectangle is dropped
                        // and rect is kept unchanged.
                        if (rect.IsRectInsideL(rect2))
                        {
                            al.RemoveAt(k);
                            done = true;
                            break;
                        }
                        else if ((rect.Right >= rect2.Left && rect2.Right >= rect.Left) &&
                            (rect.Top >= rect2.Bottom && rect2.Top >= rect.Bottom))
                        {
                            rect.Left = Math.Min(rect.Left, rect2.Left);
                            rect.Right = Math.Max(rect.Right, rect2.Right);
                            rect.Bottom = Math.Min(rect.Bottom, rect2.Bottom);
                            rect.Top = Math.Max(rect.Top, rect2.Top);
                            al.RemoveAt(i);
                            // Removing index i first shifts the entry at k down by one, so it is
                            // removed at k - 1. The merged box then goes back into slot i.
                            al.RemoveAt(k - 1);
                            al.Insert(i, rect);
                            done = true;
                            break;
                        }
                    }
                    if (done)
                        break;
                    // Reaching the last entry without a change means the whole list was scanned
                    // cleanly; a list of one entry finishes on its first pass.
                    if (i == al.Count - 1 && k >= i)
                        workDone = true;
                }
            }
			RECTANGLE[] retval = new RECTANGLE[al.Count];
			al.CopyTo(retval);
			return retval;
		}
		#region methods - private
        /// <summary>
        /// Keeps only selected keys whose elements are still found and shown on WorkingPage. It
        /// also clears the active map when its presentation element is no longer on the page.
        /// </summary>
        private void SyncWithLayoutContent()
        {
            Collection<Int32> newKeys = new Collection<Int32>();
            for (Int32 ele = 0; ele < _SelectedObjectKeys.Count; ele++)
            {
                LayoutElement element = WorkingPage.SearchElement(_SelectedObjectKeys[ele]);
                if (element != null)
                {
                    // A table element may span several pages, so it stays selected if any of its
                    // pages is the working page.
                    if (element is TableElement)
                    {
                        Page [] pages = ((TableElement)element).GetPages();
                        foreach (Page page in pages)
                        {
                            if (page == WorkingPage)
                            {
                                newKeys.Add(element.Key);
                                break;
                            }
                        }
                    }
                    else if (element.Page == WorkingPage)
                    {
                        newKeys.Add(element.Key);
                    }
                }
            }
            // The old collection is emptied before the field is replaced, so any code still
            // holding that reference sees no keys.
            _SelectedObjectKeys.Clear();
            _SelectedObjectKeys = newKeys;

            // Check active map:
            if (_ActiveMap != null)
            {
                LayoutElement mapPresentationElement = WorkingPage.SearchElement(_ActiveMapKey);
                if(mapPresentationElement == null)
				{
					// When a maximized map loses its active map, the view is restored in the way
					// matching the maximize mode. The change is signalled only in this case.
					_ActiveMap = null;
					// if a specific map is maximized and we don't have an active map anymore
					// then restore view
					if(IsMapMaximized)
					{
						if(_maxMapMode == MaximizeMapMode.AnyMap)
							ResetMaximizedMap();
						else if(_maxMapMode == MaximizeMapMode.ActiveMap)
							MaximizeActiveMap(false);
					}
					Signal_ActiveMapChanged();
				}
            }
        }
		/// <summary>
		/// Builds a new context menu for the in-place text boxes with Undo, Cut and the two
		/// clipboard items, in that order. Each item's click goes to a Handle_TextBox_ContextMenu_*
		/// handler, and its shortcut keys are shown on the item. The caller owns the returned menu.
		/// </summary>
		private ContextMenuStrip CreateTextBoxContextMenu()
		{
			// 
			// TextBox context menu items
			//
			ToolStripMenuItem cmsTextBoxPaste = new System.Windows.Forms.ToolStripMenuItem();
			cmsTextBoxPaste.Name = "Copy";
			cmsTextBoxPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
			cmsTextBoxPaste.Size = new System.Drawing.Size(176, 22);
			cmsTextBoxPaste.Text = Strings.Get("Layout_ctxCopy");
			cmsTextBoxPaste.Image = MyResources.GetImage(1);
			cmsTextBoxPaste.Click += new EventHandler(Handle_TextBox_ContextMenu_Copy_Click);

			ToolStripMenuItem cmsTextBoxCopy = new System.Windows.Forms.ToolStripMenuItem();
			cmsTextBoxCopy.Name = "Paste";
			cmsTextBoxCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control)));
			cmsTextBoxCopy.Size = new System.Drawing.Size(176, 22);
			cmsTextBoxCopy.Text = Strings.Get("Layout_ctxPaste");
			cmsTextBoxCopy.Image = MyResources.GetImage(2);
			cmsTextBoxCopy.Click += new EventHandler(Handle_TextBox_ContextMenu_Paste_Click);

			ToolStripMenuItem cmsTextBoxCut = new System.Windows.Forms.ToolStripMenuItem();
			cmsTextBoxCut.Name = "Cut";
			cmsTextBoxCut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control)));
			cmsTextBoxCut.Size = new System.Drawing.Size(176, 22);
			cmsTextBoxCut.Text = Strings.Get("Layout_ctxCut");
			cmsTextBoxCut.Image = MyResources.GetImage(0);
			cmsTextBoxCut.Click += new EventHandler(Handle_TextBox_ContextMenu_Cut_Click);

			ToolStripMenuItem cmsTextBoxUndo = new System.Windows.Forms.ToolStripMenuItem();
			cmsTextBoxUndo.Name = "Undo";
			cmsTextBoxUndo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Z | System.Windows.Forms.Keys.Control)));
			cmsTextBoxUndo.Size = new System.Drawing.Size(176, 22);
			cmsTextBoxUndo.Text = Strings.Get("Layout_ctxUndo");
			cmsTextBoxUndo.Click += new EventHandler(Handle_TextBox_ContextMenu_Undo_Click);
			// 
			// cmsTextBox
			// 
			ContextMenuStrip cmsMenu = new System.Windows.Forms.ContextMenuStrip();
			cmsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
						 cmsTextBoxUndo, 
						 cmsTextBoxCut,
						 cmsTextBoxPaste,
						 cmsTextBoxCopy});
			cmsMenu.Name = "cmsTextBox";
			cmsMenu.Size = new System.Drawing.Size(177, 114);
			return cmsMenu;

		}
		/// <summary>
		/// Opens _TextBox over a text element for in-place editing and gives it focus. The font is
		/// scaled by _Zoom percent; for example, a 10 pt font at zoom 150 becomes 15 pt.
		/// </summary>
		private void EditTextbox(TextElement text, MapLayer textContainer)
		{
            if ((object)_Layout == null)
                return;
			RECTANGLE txtRect;
			float txtSize;

			// Without a container layer the element's own rectangle and font are used. A map
			// legend text is instead projected through its map, and its font comes from the
			// layer's individual presentation for that key.
			if((object)textContainer == null)
			{ // ordinary stuff - no layer
				txtRect = _DisplayContext.ToPixel(text.Rectangle);
				txtSize = text.Font.Size * (_Zoom / 100.0f);

				_TextBox.Font = new Font(text.Font.FontFamily, txtSize, text.Font.Style, System.Drawing.GraphicsUnit.Point);
			}
			else
			{ // map legend text
				RectF mapRect = GetDisplayMap(textContainer.Map).ToViewport(text.GetProjectedRectangle(textContainer.Map.Projection));
				txtRect = new RECTANGLE(mapRect);
				RgFont f = textContainer.Presentations.Individual.GetFont(text.Key);
				txtSize = f.Size * (_Zoom / 100.0f);
				_TextBox.Font = new Font(f.FontFamily, txtSize, f.Style, System.Drawing.GraphicsUnit.Point);
			}

			_TextBox.Location = new Point(txtRect.Left, txtRect.Top);
			// The client area is two pixels smaller than the text rectangle in each direction.
			_TextBox.ClientSize = new Size(txtRect.SizeP.Width-2, txtRect.SizeP.Height-2);
			_TextBox.Text = text.Text;
			// The Tag keeps the edited element so the edit can be written back to it.
			_TextBox.Tag = text;
			// All text is selected so typing replaces it; an empty text sets no selection.
			if(text.Text.Length > 0)
			{
				_TextBox.SelectionStart = 0;
				_TextBox.SelectionLength = text.Text.Length;
			}
			_TextBox.Visible = true;
			_TextBox.Focus();
		}
		private void EditTableCell(Point ClickPointL, TableElement tableElement)
		{
			// Only tables with manual data can be edited in place; tables fed from other sources
			// are left unchanged.
			if(tableElement.DataSourceMode != TableDataSourceMode.Manual)
				return;
            Page act_p = null;
            RECTANGLE act_rect;
            RgCellFormat fmt = null;
            Int32 act_row;
            Int32 act_col;

            // Nothing is edited when the table reports no active cell.
            if (!tableElement.GetActiveCell(out act_p, out act_rect, out fmt, out act_row, out act_col))
            {
                return;
            }

            RgFont font = fmt.Font;
            string txt = tableElement.GetText(act_row, act_col);

            float txtSize = font.Size * (_Zoom / 100.0f);

            RECTANGLE txtRect = _DisplayContext.ToPixel(act_rect);
            // The box is moved one pixel up and left, so it covers the cell from its border on.
            _TableTextBox.Location = new Point(txtRect.Left - 1, txtRect.Top - 1);
            _TableTextBox.ClientSize = new Size(txtRect.SizeP.Width, txtRect.SizeP.Height);
            _TableTextBox.Font = new Font(font.FontFamily, txtSize, font.Style, System.Drawing.GraphicsUnit.Point);
									
			_TableTextBox.Text = txt;
            // The cookie records the table, row and column so the typed text can be written back
            // to that cell.
            _TableTextBox.Tag = new EditTableTextCookie(tableElement, act_row, act_col);

			if(_TableTextBox.Text.Length > 0)
			{
				_TableTextBox.SelectionStart = 0;
				_TableTextBox.SelectionLength = _TableTextBox.Text.Length;
			}
			_TableTextBox.Visible = true;
		}

		/// <summary>
		/// Try starting a texteditor for a legend item at given mouse location.
		/// </summary>
		/// <param name="pL">mouse location in layout coordinates</param>
		/// <param name="el">selected legend element</param>
		/// <returns>
		/// <see langword="true"/> if a legend item was choosen for text editing, 
		/// otherwise <see langword="false"/>
		/// </returns>
		/// <remarks>
		/// The controls <see cref="_LegendItemTextBox"/> is displayed on success 
		/// with the legend item text content.
		/// </remarks>
		private bool EditLegendItem(Point pL, LegendElement el)
		{
			// GetBoundsIndexAt returns -1 for no hit, -2 for the title, -3 for the subtitle and
			// otherwise the item index. The same code is passed to GetItemTextBounds to size the
			// box.
			Int32 itemIndex = el.GetBoundsIndexAt(pL);
			if(itemIndex == -1)
				return false;
			RgFont f = null;
			string text = "";

			if(itemIndex == -2) // title
			{
				f = el.TitleFont;
				text = el.Title;
			}
			else if(itemIndex == -3) // subtitle
			{
				f = el.SubtitleFont;
				text = el.Subtitle;
			}
			else
			{
				f = el.ItemTextFont;
				text = el.GetItemText(itemIndex);
			}

			// The font is scaled by _Zoom percent, as for plain text elements.
			float txtSize = f.Size * (_Zoom / 100.0f);
			RECTANGLE textBounds = el.GetItemTextBounds(itemIndex);
			RECTANGLE txtRect = _DisplayContext.ToPixel(textBounds);
			_LegendItemTextBox.Location = new Point(txtRect.Left, txtRect.Top);
			_LegendItemTextBox.ClientSize = new Size(txtRect.SizeP.Width - 2, txtRect.SizeP.Height - 2);
			_LegendItemTextBox.Font = new Font(f.FontFamily, txtSize, f.Style, System.Drawing.GraphicsUnit.Point);
			_LegendItemTextBox.Text = text;
			// The cookie keeps the legend and the item code so the edit can be assigned to the
			// title, subtitle or item.
			_LegendItemTextBox.Tag = new EditLegTextCookie(el, itemIndex);
			if(_LegendItemTextBox.Text.Length > 0)
			{
				_LegendItemTextBox.SelectionStart = 0;
				_LegendItemTextBox.SelectionLength = _LegendItemTextBox.Text.Length;
			}
			_LegendItemTextBox.Visible = true;
			return true;
		}

        /// <summary>
        /// Invoke for starting to edit the displayed text of a map legend in a small text box window.
        /// </summary>
        /// <remarks>
        /// This invokation uses the method <see cref="MapLegendElement.GetTextEditor"/>().
        /// </remarks>
        private void EditMapLegendItem(Point ClickPointL, MapLegendElement mapLegendElement)
        {
            // The map legend supplies an editor object for the clicked point, which provides the
            // bounds, font and current text; a null editor means nothing editable was hit.
            MapLegendTextEditor textEditor = mapLegendElement.GetTextEditor(ClickPointL);
            if (textEditor == null)
                return;

            RECTANGLE textBounds = textEditor.GetLayoutRectangle();
            RECTANGLE txtRect = _DisplayContext.ToPixel(textBounds);
            RgFont f = textEditor.GetFont();
            float txtSize = f.Size * (_Zoom / 100.0f);
            _LegendItemTextBox.Location = new Point(txtRect.Left, txtRect.Top);
            _LegendItemTextBox.ClientSize = new Size(txtRect.SizeP.Width - 2, txtRect.SizeP.Height - 2);
            _LegendItemTextBox.Font = new Font(f.FontFamily, txtSize, f.Style, System.Drawing.GraphicsUnit.Point);
            _LegendItemTextBox.Text = textEditor.GetText();

            // Here the cookie wraps the editor itself instead of a legend and an index.
            _LegendItemTextBox.Tag = new EditLegTextCookie(textEditor);
            if (_LegendItemTextBox.Text.Length > 0)
            {
                _LegendItemTextBox.SelectionStart = 0;
                _LegendItemTextBox.SelectionLength = _LegendItemTextBox.Text.Length;
            }
            _LegendItemTextBox.Visible = true;
        }

        /// <summary>
        /// Returns a string denoting the path to a supported image file.
        /// </summary>
        /// <returns>
        /// The image path or an empty string if no image was selected or the
        /// file could not be loaded as an image.
        /// </returns>
        private String RequestImageFromFile()
        {
            // Asks the user for a picture file and returns its path only if it loads as an image.
            OpenFileDialog filedialog = new OpenFileDialog();
            filedialog.Filter = Strings.Get("DlgFilter_Pictures");
            // Existence is not checked by the dialog. Loading below fails for missing or
            // unsupported files, and the method then returns "".
            filedialog.CheckFileExists = false;
            filedialog.Title = Strings.Get("DlgCaption_SelectPicture");

            if (filedialog.ShowDialog() != DialogResult.OK)
                return "";

            // check that the file is a loadable image
            try
            {
                // The loaded image is disposed at once, because Image.FromFile keeps the file
                // locked until disposal.
                Image dummy = Image.FromFile(filedialog.FileName);
                dummy.Dispose();
            }
            catch
            {
                return "";
            }
            return filedialog.FileName;
        }
        private RgSymbol RequestImageFromPalette()
        {
            // Returns null when there is no GUI context.
            if (_GuiContext != null)
                return _GuiContext.QuerySymbolFromPalette();

            return null;
        }

        private bool CanReArrange
        {
            get
            {
                // Rearranging needs an active map with a work layer that is not a graphic layer.
                // The layer must also have an owner layer and be contained in the map by key.
                if (ActiveMap == null || ActiveMap.WorkLayer == null)
                    return false;
                Layer layer = ActiveMap.WorkLayer.Layer;
                if (layer.Type == LayerType.Graphic || layer.OwnerLayer == null || !ActiveMap.ContainsLayer(layer.Key))
                    return false;

                return true;
            }
        }

        private bool IsOneElementSelected(RgLayoutElementType type)
        {
            // True only when exactly one element is selected and it has the given type. The
            // selected key is expected to be found on WorkingPage.
            if (SelectedObjectKeys.Count == 1)
            {
                Int32 key = SelectedObjectKeys[0];
                return (WorkingPage.SearchElement(key).Type == type);
            }

            return false;
        }
        #endregion

		#region methods - internal

        /// <summary>Select element with next higher layer order.</summary>
        /// <include file='include/LayoutControl.xml' path='LayoutControl/function[@name="SelectNextElement"]/docs/*'/>	
        private void SelectNextElement()
        {
            // Moves the selection to the element after the last selected one in page order,
            // wrapping around; for example, with 4 elements, index 3 goes to 0. Nothing happens
            // with an empty selection.
            if (SelectedObjectKeys.Count > 0)
            {
                Int32 key = SelectedObjectKeys[SelectedObjectKeys.Count - 1];
                Int32 ind = WorkingPage.GetElementIndex(key);

                Int32 nextInd = ind == WorkingPage.ElementCount - 1 ? 0 : ind + 1;

                // The clear and select steps are bracketed by Begin/EndLayoutSelection so they are
                // handled as one selection change.
                BeginLayoutSelection();
                ClearSelection();
                SelectElement(WorkingPage.Element(nextInd).Key, true);
                EndLayoutSelection();
            }
        }

        /// <summary>
		/// Select element with next lower layer order.
		/// </summary>
		/// <include file='include/LayoutControl.xml' path='LayoutControl/function[@name="SelectPreviousElement"]/docs/*'/>	
		private void SelectPreviousElement()
        {
            if (SelectedObjectKeys.Count > 0)
            {
                Int32 key = SelectedObjectKeys[SelectedObjectKeys.Count - 1];
                Int32 ind = WorkingPage.GetElementIndex(key);

                // Steps backwards with wrap-around; index 0 goes to the last element, and a
                // multi-selection is replaced by that single element.
                Int32 nextInd = ind == 0 ? WorkingPage.ElementCount - 1 : ind - 1;

                BeginLayoutSelection();
                ClearSelection();
                SelectElement(WorkingPage.Element(nextInd).Key, true);
                EndLayoutSelection();
            }
        }
		#endregion
		#endregion
	}
}
