/*
 * Writes an HTML image map for a standard or multipoint layer, one area element per visible
 * object, and returns the keys of the objects that received link markup. The work runs in two
 * progress phases inside one layout transaction with read locks on the layout and the layer. The
 * first phase projects, transforms, clips and simplifies each standard polygon into pixel corners,
 * or turns each multipoint symbol rectangle into two pixel corners, and gathers them as
 * HTMLImageMapArea entries. The second phase walks that list, drops some hole areas that repeat
 * the preceding object, builds href, alt and title values from the link and tooltip columns, and
 * writes the area tags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class MapLayer : MapItem, IMapLayer, IMapItem
	{
        /// <summary>
        /// Creates a HTML text fragment with the geometry of the layer object as an HTML image map
        /// </summary>
        /// <param name="writer">the text stream to write the HTML text into</param>
        public int[] CreateHTMLImageMap(System.IO.TextWriter writer, string imgMapName, LayoutDisplayContext ldc, QuickinfoLine[] tooltip, bool createLinks,
            int linkColumnID, String autoLinkPattern, bool xhtml, String linkTarget, Progress outerProgress)
        {
            if (_disposed)
            {
                // The message is the full name of the declaring type of the current method, not a
                // localised text.
                throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            // Only Standard and Multipoint layers are handled; every other type stops here before
            // any transaction is started or any text is written.
            if (_layer.Type != LayerType.Standard && _layer.Type != LayerType.Multipoint)
                throw new InvalidOperationException("Err_WrongLayerType");
            // The layout and layer read locks below are taken under this transaction, and the
            // outer catch and finally end it on every exit path.
            Transaction r = _map.ManagedPage.Layout.StartAndGetTransaction(null);
            try
            {
                ((Layout)base._map.Owner).ReadLock(r);
                _layer.ReadLock(r);

                // Both id and name carry the map name, so a usemap reference to "#" plus this name
                // finds the map under either attribute.
                writer.WriteLine("      <map id=\"" + imgMapName + "\" name=\"" + imgMapName + "\">");
                IProjection projection = _map.Projection;
                Transformation transformation = _map.Transformation;
                var geoCenter = _map.CentralPoint;

                // for each object, store a list of coordinates in a list
                List<PointF> corners = new List<PointF>();

                // The helper clips each pushed point against the box given to Init and hands the
                // surviving corners to corners.Add, so corners holds the clipped outline of the
                // current polygon once Finish returns.
                ClippedAreaHelper aHelper = new ClippedAreaHelper(true, corners.Add);
                // The clip box is the map rectangle converted to pixel space, the same conversion
                // the polygon points go through later.
                aHelper.Init(new RectF(ldc.FromLayoutToClipBoxPixel(_map.Rectangle)));
                // the list of all areas defined so far
                List<HTMLImageMapArea> areaList = new List<HTMLImageMapArea>();

                Progress progressObj;
                // Without an outer progress a standalone progress is made; otherwise this phase
                // becomes a child of the caller's progress, in both cases ranging over the
                // physical object count.
                if (outerProgress == null)
                    progressObj = new Progress("Progress_BuildImageMap", 0, _layer.PhysicalObjectCount_Impl, 0, true);
                else
                    progressObj = outerProgress.CreateChild("Progress_BuildImageMap", 0, _layer.PhysicalObjectCount_Impl, true);
                progressObj.SetFormatArgs(_map.Owner.Name);
                // IsLast is false because the writing phase follows; the catch below sets it to
                // true if this phase ends with an exception.
                progressObj.IsLast = false;

                EventProgressParam progress = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progressObj);
                progress.FireStart();
                try
                {
                    if (_layer.Type == LayerType.Standard)
                    {
                        // iterate over all objects in the layer
                        for (int i = 0; i < _layer.PhysicalObjectCount_Impl; i++)
                        {
                            // Deleted, grouped and hidden objects produce no area and fire no
                            // progress step.
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && this.IsObjectVisible_Impl(i))
                            {
                                progress.FireStep(i);
                                // Cancelling throws, which runs the catch and finally here and
                                // then the rollback in the outer catch.
                                if (progress.Cancelled) throw new TransactionCancelledException();
                                // get the object (may be complete or incomplete)
                                IGeoObject obj = _layer.GetGeoObject_Unsorted_Impl(i);
                                // get the polygons, each of which is a list of points
                                Point[][] polys = obj.GetCoords();
                                // Gives one flag per polygon; polygons flagged as holes are stored
                                // with object index -1 and later written as areas without a link.
                                bool[] holes = UnboundGeoObject.CalcHoles(polys);
                                for (int p = 0; p < polys.Length; p++)
                                {
                                    // transform to layout
                                    PointF[] polygon = projection.Project(polys[p], null);
                                    // start new object
                                    corners.Clear();
                                    // Each point is moved from projected coordinates to layout
                                    // space by the map transformation and then to clip-box pixels
                                    // before it is clipped.
                                    for (int j = 0; j < polygon.Length; j++)
                                    {
                                        // transform polygon to layout space, move to center, cut (invisible) borders, scale to screen size
                                        Point layoutPt = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(polygon[j]));
                                        // push translated point to list to perform clipping and filtering afterwards
                                        aHelper.PushPoint(new PointF(layoutPt.X, layoutPt.Y));
                                    }
                                    // Only a value from Finish greater than 1 with at least three
                                    // clipped corners continues, which drops slivers and polygons
                                    // clipped away completely.
                                    float area = aHelper.Finish();
                                    if (area > 1 && corners.Count >= 3)
                                    { // simply ignore very small objects

                                        /* The values from the clip window are specified by float, while pixel locations are int. Because of the rounding, 
                                         * more or less equal but not exactly the same locations can result, causing elements with zero width to occur.
                                         * Therefore first convert to int, then remove elements afterwards (which otherwise would match because of rounding).
                                         */
                                        List<Point> newList = new List<Point>();
                                        // k is declared once because the conversion and both
                                        // filter loops below reuse it.
                                        int k;
                                        for (k = 0; k < corners.Count; k++)
                                            newList.Add(new Point((int)corners[k].X, (int)corners[k].Y));

                                        /* Remove duplicate elements: if a point is the same as the one two positions away, both can be removed. For
                                         * each connection between p and p+2, a line is created with code p, p+1, p+2, which means that the point of p==p+2
                                         * can indeed be removed without changing the drawn line.
                                         */
                                        for (k = newList.Count - 1; k >= 0; k--)
                                        {
                                            // Neighbours wrap around, so the last two points are
                                            // compared with the first ones. Example: [A,B,C,B,D]
                                            // matches B at 1 and 3, RemoveAt(1) gives [A,C,B,D],
                                            // RemoveAt(1) again gives [A,B,D], and the spike B-C-B
                                            // is gone.
                                            if (newList[k].Equals(newList[(k + 2) % newList.Count]))
                                            {
                                                newList.RemoveAt(k);
                                                // After the first removal the point that followed k
                                                // sits at index k; when k was the last index the
                                                // modulo wraps to 0 and removes the first point
                                                // instead.
                                                newList.RemoveAt(k % newList.Count);
                                                k = Math.Min(k, newList.Count); // because of the loop decrement this might become too big otherwise
                                            }
                                        }
                                        // A ring that has collapsed to fewer than three points is
                                        // dropped without the second filter.
                                        if (newList.Count >= 3)
                                        {
                                            // filter areas, such as a|b|a -> a|b
                                            for (k = newList.Count - 1; k >= 0; k--)
                                            {
                                                // pFirst and pSecond are the circular neighbours
                                                // before and after index k, and pThird is the point
                                                // tested for removal.
                                                Point pFirst = newList[(k + newList.Count - 1) % newList.Count],
                                                    pSecond = newList[(k + 1) % newList.Count],
                                                    pThird = newList[k];
                                                // A vertical neighbour line has no finite slope, so
                                                // the point is removed only when it lies on that x
                                                // and strictly between the two y values.
                                                if (pFirst.X == pSecond.X)
                                                {
                                                    // a|b|a detected: careful about starting point!
                                                    if (pThird.X == pFirst.X && ((pThird.Y > pFirst.Y && pThird.Y < pSecond.Y) || (pThird.Y < pFirst.Y && pThird.Y > pSecond.Y)))
                                                    {
                                                        newList.RemoveAt(k);
                                                    }
                                                }
                                                else
                                                {
                                                    // Example: neighbours (0,0) and (10,10) with the
                                                    // tested point (5,5) give slope 1 and an expected y
                                                    // of 5, so the point is removed. Any point within
                                                    // half a pixel of the line through its neighbours is
                                                    // removed, whether or not it lies between them.
                                                    double slope = ((double)pSecond.Y - pFirst.Y) / ((double)pSecond.X - pFirst.X);
                                                    double havePt = pFirst.Y + slope * (pThird.X - pFirst.X);
                                                    if (Math.Abs(havePt - pThird.Y) < 0.50)
                                                        newList.RemoveAt(k);
                                                }
                                            }
                                            // The collinear filter can shrink the ring again, so
                                            // the three-point minimum is checked a second time.
                                            if (newList.Count >= 3)
                                            {
                                                Point[] myCorners = newList.ToArray();

                                                // The bounds start with inverted extremes so that
                                                // the first AddP sets both corners to the first
                                                // point.
                                                RECTANGLE boundsObj = new RECTANGLE(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
                                                for (int l = 0; l < myCorners.Length; l++)
                                                    boundsObj = boundsObj.AddP(myCorners[l]);

                                                // The stored area is the absolute value from Finish;
                                                // area and bounds are compared later when hole areas
                                                // are filtered.
                                                areaList.Add(new HTMLImageMapArea(holes[p] ? -1 : i, myCorners, Math.Abs(area), boundsObj));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // add the areas in the order of their size (largest first)
                        areaList.Sort();
                    }
                    else // multipoint
                    {
                        // The active renderer is expected to implement IBackendRenderer, because
                        // the symbol rectangles come from it.
                        IBackendRenderer layerRenderer = (IBackendRenderer)ActiveRenderer;
                        int[] keys = new int[1];
                        var geoCenterPoint = _map.CentralPoint;
                        RectF mapRect = new RectF(_map.Rectangle);
                        // Multipoint objects are walked from the highest index down and are not
                        // sorted, so their areas are written in that reverse order.
                        for (int i = _layer.PhysicalObjectCount_Impl - 1; i >= 0; i--)
                        {
                            if (!_layer.IsDeletedOrGrouped_Impl(i) && this.IsObjectVisible_Impl(i))
                            {
                                // The step counts upward from 0 even though the loop index counts
                                // down.
                                progress.FireStep(_layer.PhysicalObjectCount_Impl - i - 1);
                                if (progress.Cancelled) throw new TransactionCancelledException();
                                keys[0] = _layer.UnsortedIndexToKey_Impl(i);
                                RectF rect = layerRenderer.GetLayoutRectangle(i, this);
                                // The symbol rectangle is cut to the map rectangle; the test below
                                // keeps it only if something is left, with top at or above bottom
                                // in layout coordinates.
                                rect = rect.IntersectL(mapRect);
                                if (rect.Left <= rect.Right && rect.Bottom <= rect.Top)
                                {
                                    Point[] pts = new Point[2];
                                    // The two corners are the top-left and bottom-right pixels,
                                    // written later as the x1,y1,x2,y2 pair of a rect shape.
                                    pts[0] = ldc.FromLayoutToClipBoxPixel(new PointF(rect.Left, rect.Top));
                                    pts[1] = ldc.FromLayoutToClipBoxPixel(new PointF(rect.Right, rect.Bottom));
                                    // Rectangles get area 0 and default bounds; neither is used
                                    // for rectangle areas, since each has a non-negative object
                                    // index.
                                    areaList.Add(new HTMLImageMapArea(i, pts, 0, new RECTANGLE()));
                                }

                            }
                        }
                    }
                }
                catch
                {
                    // Marks the progress as the last one, because the writing phase will not start
                    // after a failure or cancellation.
                    progressObj.IsLast = true;
                    throw;
                }
                finally
                {
                    // Resets the progress on success and on failure alike, before the second
                    // progress is created.
                    progress.FireReset();
                }

                // go through the area list and perhaps leave out some of the areas
                HTMLImageMapArea lastAdded = null;
                // Used only as a set of object keys that received link markup; the bool values are
                // never read.
                Dictionary<int, bool> usedObjects = new Dictionary<int, bool>();

                // determine link column and tooltip columns
                Column linkColumn = null;
                // A negative id means no link column, and links are then built from
                // autoLinkPattern.
                if (linkColumnID >= 0)
                    linkColumn = (Column)_layer.GetColumnByID(linkColumnID);

                Column[] toolCols;
                if (tooltip == null)
                    toolCols = new Column[0];
                else
                {
                    // toolCols keeps the same indexes as tooltip; entries can be null and are
                    // skipped, and in links they become empty strings.
                    toolCols = new Column[tooltip.Length];
                    for (int i = 0; i < tooltip.Length; i++)
                        toolCols[i] = (Column)_layer.GetColumnByID(tooltip[i].ColumnID);
                }
                List<string> tooltipLinesList = new List<string>();

                if (outerProgress == null)
                    progressObj = new Progress("Progress_WriteImageMap", 0, areaList.Count, 0, true);
                else
                    progressObj = outerProgress.CreateChild("Progress_WriteImageMap", 0, areaList.Count, true);
                progressObj.SetFormatArgs(_map.Owner.Name);
                // This is the final phase, so IsLast is set to true from the start.
                progressObj.IsLast = true;

                String targetString;
                // A null or empty target yields no target attribute; otherwise the value is
                // attribute-encoded and ends with a space so the next attribute can follow.
                if (linkTarget == null || linkTarget.Equals(""))
                    targetString = "";
                else
                    targetString = "target=\"" + System.Web.HttpUtility.HtmlAttributeEncode(linkTarget) + "\" ";

                // The progress variable is reused for the writing phase after the first one was
                // reset.
                progress = ((IProgress)_map.Owner.Project.Backend).CreateProgress(progressObj);
                progress.FireStart();
                try
                {
                    for (int i = 0; i < areaList.Count; i++)
                    {
                        HTMLImageMapArea nextArea = areaList[i];
                        // An area is skipped only when it is a hole, the last written area is an
                        // object, and both share area value, corner count and bounds, so a hole
                        // that repeats the object just written is left out. Skipped areas fire no
                        // progress step.
                        if ((nextArea.ObjectIndex >= 0) || (lastAdded == null)
                            || (lastAdded.Area != nextArea.Area)
                            || (lastAdded.Coords.Length != nextArea.Coords.Length)
                            || !lastAdded.Bounds.Equals(nextArea.Bounds)
                            || (lastAdded.ObjectIndex < 0))
                        {
                            // The step uses the list index, so skipped entries leave gaps in the
                            // reported progress.
                            progress.FireStep(i);
                            if (progress.Cancelled) throw new TransactionCancelledException();
                            lastAdded = nextArea;
                            // an object is there when:
                            //   * an object is assigned to the area
                            //   * no previous object is saved anymore
                            //   * the currently saved object is no external wall
                            //   * the currently saved area does not cover the whole clip box anymore
                            if (nextArea.ObjectIndex < 0) {
                                // Hole areas get no link and empty alt and title; because the
                                // first matching area wins in an HTML image map, the list order
                                // decides whether a click in the hole reaches this area or the
                                // surrounding object.
                                writer.Write("        <area nohref alt=\"\" title=\"\" ");
                            } else {
                                // possibility: create a link - yes or no?
                                if (createLinks)
                                {
                                    // The key, not the unsorted index, is recorded in usedObjects
                                    // and is what the method returns and what {KEY} stands for.
                                    int key = _layer.UnsortedIndexToKey_Impl(nextArea.ObjectIndex);
                                    usedObjects[key] = true;
                                    string href;
                                    // create the link (or not)
                                    if (linkColumn != null)
                                    {
                                        href = linkColumn.GetFormattedValue(nextArea.ObjectIndex);
                                        if ((href.IndexOf('@') >= 0) && (href.IndexOf(':') < 0))
                                            href = "mailto:" + System.Web.HttpUtility.UrlEncode(href);
                                    }
                                    else
                                    {
                                        // Example: the pattern show.aspx?id={KEY}&n={0} with key
                                        // 17 becomes show.aspx?id=17&n={0}, and {0} is then filled
                                        // from the first tooltip column below.
                                        href = autoLinkPattern.Replace("{KEY}", key.ToString());
                                        // check if there are placeholders in the link
                                        if (href.Contains("{"))
                                        {
                                            // fill in tooltip values for parameters
                                            object[] linkParams = new object[tooltip.Length];
                                            for (int k = 0; k < tooltip.Length; k++)
                                            {
                                                if (toolCols[k] == null)
                                                {
                                                    linkParams[k] = "";
                                                    continue;
                                                }
                                                string tooltipPrefix = tooltip[k].Prefix == null ? "" : tooltip[k].Prefix;
                                                String tooltipSuffix = tooltip[k].Suffix == null ? "" : tooltip[k].Suffix;
                                                linkParams[k] = System.Web.HttpUtility.UrlEncode(tooltipPrefix + toolCols[k].GetFormattedValue(nextArea.ObjectIndex) + tooltipSuffix);
                                            }
                                            // The numbers in the remaining placeholders index
                                            // tooltip entries in their order, and each value is
                                            // URL-encoded together with its prefix and suffix.
                                            href = String.Format(href, linkParams);
                                        }
                                    }
                                    // write HTML link object
                                    if (href.Equals(string.Empty))
                                    {
                                        // An empty href, from an empty column value or pattern,
                                        // gives an area without a link but still with tooltips.
                                        writer.Write("  <area nohref ");
                                    }
                                    else
                                    {
                                        writer.Write("  <area href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(href) + "\" " + targetString);
                                    }
                                }
                                else // no links, just tooltips
                                {
                                    writer.Write("  <area nohref ");
                                }

                                // values the tooltip consists of
                                tooltipLinesList.Clear();
                                // Only columns that were found produce a tooltip line, and each
                                // line is HTML-encoded with the euro sign turned into its entity.
                                for (int k = 0; k < toolCols.Length; k++)
                                {
                                    if (toolCols[k] != null) 
                                    {
                                        string tooltipPrefix = tooltip[k].Prefix == null ? "" : tooltip[k].Prefix;
                                        String tooltipSuffix = tooltip[k].Suffix == null ? "" : tooltip[k].Suffix;
                                        tooltipLinesList.Add(System.Web.HttpUtility.HtmlEncode(tooltipPrefix + toolCols[k].GetFormattedValue(nextArea.ObjectIndex) + tooltipSuffix).Replace("€", "&euro;"));
                                    }
                                }
                                // alt separates lines with the carriage return entity &#13; to
                                // show them on separate lines, while title puts them on one line
                                // separated by " | ".
                                string tooltipLinesMultiple = string.Join("&#13;", tooltipLinesList.ToArray());
                                string tooltipLinesFlat = string.Join(" | ", tooltipLinesList.ToArray());
                                writer.Write("alt=\"" + tooltipLinesMultiple + "\" title=\"" + tooltipLinesFlat + "\" ");
							}
                            // write the area object coordinates converted to pixels
                            if (_layer.Type == LayerType.Multipoint)
                            {
                                // Multipoint areas hold two corners and are written as rectangles;
                                // standard areas hold a polygon ring.
                                writer.Write("shape=\"rect\" coords=\"");
                            }
                            else
                            {
                                writer.Write("shape=\"poly\" coords=\"");
                            }
                            for (int k = 0; k < nextArea.Coords.Length; k++)
                            {
                                if (k > 0)
                                    writer.Write(",");
                                // Coordinates are written as flat comma-separated x,y pairs in
                                // clip-box pixels.
                                writer.Write(nextArea.Coords[k].X + "," + nextArea.Coords[k].Y);
                            }
                            // XHTML output needs the self-closing form of the empty area element.
                            if (xhtml)
                                writer.WriteLine("\" />");
                            else
                                writer.WriteLine("\">");
						}
                    } // for
                }
                finally
                {
                    progress.FireReset();
                }

                writer.WriteLine("</map>");
                
                // build an array of the set contents and return it
                int[] ret = new int[usedObjects.Count];
                // The returned keys follow the enumeration order of the dictionary, not the order
                // in which areas were written; the array is empty when createLinks is false.
                usedObjects.Keys.CopyTo(ret, 0);
                return ret;
                
            }
            catch
            {
                // Any failure, including cancellation, rolls back the owner's transaction before
                // the exception is passed on.
                base._map.Owner.RollbackTransaction(); throw;
            }
            finally
            {
                // Runs on every exit, after a rollback as well as after normal completion.
                base._map.Owner.CommitTransaction();
            }
        }
    }
}
