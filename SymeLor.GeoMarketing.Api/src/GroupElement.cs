/*
 * Wraps a backend group as a tree of API layout elements: at construction each backend child gets
 * a typed wrapper, and child groups get their own subtrees. Index access, search, shape building,
 * hit testing, style access and layer bookkeeping all go through this one child list and recurse
 * into nested groups. Shape building gathers polygons and ellipses from the whole subtree into one
 * multipolygon, which the hit tests then walk piece by piece. The style properties ask the
 * children or forward to them. The child groups forward again, so a change reaches every level of
 * the tree.
 */
using System;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing.Imaging;

namespace SymeLor.GeoMarketing.Api
{
    public class GroupElement : LayoutElement
    {
        /// <summary>
        /// Filled only by Init, with one wrapper per backend child that has a known type. Nothing
        /// else in this class adds to it or takes from it.
        /// </summary>
        private System.Collections.ArrayList _Elements;

        /// <summary>
        /// Count comes from _Elements, so it matches the list that the indexers check against
        /// and read.
        /// </summary>
        public int ElementCount
        {
            get { return _Elements.Count; }
        }
        public LayoutElement this[int index]
        {
            get
            {
                // Valid indexes run from 0 to ElementCount - 1. On an empty group every index
                // throws.
                if (index < 0 || index >= ElementCount)
                    throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);

                return (LayoutElement)_Elements[index];
            }
        }
        /// <summary>
        /// Same bounds check and result as the indexer, in method form for callers that cannot use
        /// an indexer.
        /// </summary>
        public LayoutElement Element(int index)
        {
            if (index < 0 || index >= ElementCount)
                throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);

            return (LayoutElement)_Elements[index];
        }
        /// <summary>
        /// Finds the Layout element with the passed Key searching in this group and all child groups
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public LayoutElement FindElement(int key)
        {
            //first check the elements of this group
            foreach (LayoutElement le in _Elements)
            {
                // The search is depth-first and pre-order. A child's own key is checked before its
                // subgroup is searched, and the first match in element order wins, even if a
                // deeper element has the same key.
                if (le.Key == key)
                    return le;
                else if (le is GroupElement)
                {  //search in every subgroup of this group
                      // The recursion returns null when a subgroup has no match, so the loop moves
                      // on to the next sibling and does not stop.
                      GroupElement subGroup = (GroupElement)le;
                       LayoutElement leFound=  subGroup.FindElement(key);
                       if (leFound != null)
                           return leFound;
                }
            }
            // Returned when nothing in the subtree matches, which includes an empty group.
            return null;
        }

        /// <summary>
        /// Flattens the subtree into one shape for layout coordinates. Child groups add their own
        /// multipolygons, ellipses add only their rectangle, and every other type adds a polygon
        /// from its Points. For a group on an object layer it returns null.
        /// </summary>
        public MultiPolygon GetMultiPolygon()
        {
            if (!IsObjectLayerElement)
            {
                MultiPolygon mp = new MultiPolygon(false);
                for (int i = 0; i < ElementCount; i++)
                {
                    LayoutElement le = this.Element(i);
                    // The branch goes by the Type tag set through InitType, not by the runtime
                    // class, so a child's tag must match its wrapper for the "as GroupElement"
                    // cast to give a non-null value.
                    if (le.Type == RgLayoutElementType.Group)
                        mp.AddMultiPolygon((le as GroupElement).GetMultiPolygon());
                    else if (le.Type == RgLayoutElementType.Ellipse)
                        mp.AddEllipse(le.Rectangle);
                    else  
                        mp.AddPolygon(new Polygon(le.Points));
                }
                return mp;
            }
            else
                return null;
        }

        /// <summary>
        /// Mirror of GetMultiPolygon for groups on an object layer. Every piece comes from its
        /// projected geometry, so the result is in the projection's float space. For a group that
        /// is not on an object layer it returns null.
        /// </summary>
        public MultiPolygonF GetProjectedMultiPolygon(Projection projection)
        {
            if (IsObjectLayerElement)
            {
                MultiPolygonF mp = new MultiPolygonF(false);
                for (int i = 0; i < ElementCount; i++)
                {
                    LayoutElement le = this.Element(i);
                    if (le.Type == RgLayoutElementType.Group)
                        mp.AddMultiPolygon((le as GroupElement).GetProjectedMultiPolygon(projection));
                    else if (le.Type == RgLayoutElementType.Ellipse)
                        mp.AddEllipse(le.GetProjectedRectangle(projection));
                    else
                        mp.AddPolygon(new PolygonF(le.GetProjectedPoints(projection)));
                }
                return mp;
            }
            else
                return null;
        }

        /// <summary>
        /// Hit test in layout coordinates. It tries polygons first, then ellipses, then rounded
        /// rectangles, and returns true at the first piece that contains the point. A group on an
        /// object layer always gives false here and must use the projected overload.
        /// </summary>
        public override bool IsPointInside(Point p)
        {
            if (!IsObjectLayerElement)
            {
                MultiPolygon mp = this.GetMultiPolygon();
                for (int i = 0; i < mp.PolygonCount; i++)
                {
                    //inside of polygon
                    if (Tools.PointInPolygon(p, mp.GetPolygon(i).Points))
                        return true;
                }
                // The bounding-rectangle check is a cheap filter. Only points inside an ellipse's
                // rectangle pay for building its arc polygon and running the polygon test.
                for (int i = 0; i < mp.EllipseCount; i++)
                {
                    //check in bounding 
                    if (mp.GetEllipse(i).IsPointInsideL(p))
                    {
                        //check if inside of ellipse
                        PointD[] points = Tools.CalcEllipseArc(new RectF(mp.GetEllipse(i)), 0, 360, 361);
                        // The point becomes a PointD so that it has the same double precision as
                        // the arc vertices from CalcEllipseArc.
                        PointD pd = new PointD(p);
                        if (Tools.PointInPolygon(pd, points))
                            return true;
                    }
                }
                for (int i = 0; i < mp.RoundRectCount; i++)
                {
                    RoundRectDescription rrd = mp.GetRoundRect(i);
                    //check in bounding
                    if (rrd.Rectangle.IsPointInsideL(p))
                    {
                        //check if inside of polygon
                        PointD[] points = Tools.CalcRoundRectPolygon(new RectF(rrd.Rectangle), rrd.RoundRadius, true);
                        PointD pd = new PointD(p);
                        if (Tools.PointInPolygon(pd, points))
                            return true;
                    }
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Projected hit test, the object-layer counterpart of the overload above. It returns false
        /// for groups that are not on an object layer, so a given group gets a real answer from
        /// only one of the two overloads.
        /// </summary>
        public override bool IsPointInside(PointF p, Projection projection)
        {
            if (IsObjectLayerElement)
            {
                MultiPolygonF mp = this.GetProjectedMultiPolygon(projection);
                for (int i = 0; i < mp.PolygonCount; i++)
                {
                    //inside of polygon
                    if (Tools.PointInPolygon(p, mp.GetPolygon(i).Points))
                        return true;
                }
                for (int i = 0; i < mp.EllipseCount; i++)
                {
                    //check in bounding 
                    if (mp.GetEllipse(i).IsPointInsideL(p))
                    {
                        //check if inside of ellipse
                        PointD[] points = Tools.CalcEllipseArc(mp.GetEllipse(i), 0, 360, 361);
                        PointD pd = new PointD(p);
                        if (Tools.PointInPolygon(pd, points))
                            return true;
                    }
                }
                for (int i = 0; i < mp.RoundRectCount; i++)
                {
                    RoundRectDescriptionF rrd = mp.GetRoundRect(i);
                    //check in bounding
                    if (rrd.Rectangle.IsPointInsideL(p))
                    {
                        //check if inside of polygon
                        PointD[] points = Tools.CalcRoundRectPolygon(rrd.Rectangle, rrd.RoundRadius, true);
                        PointD pd = new PointD(p);
                        if (Tools.PointInPolygon(pd, points))
                            return true;
                    }
                }
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Aufteilen der Gruppe
        /// </summary>
        /// <returns>Infos die benötigt werden um ein Undo zu erstellen. Arraylänge entsprich der Anzahl an objekten in der Gruppe vor dem Aufteilen.
        /// Jeder Eintrag enthält die Section-gültige Key des ungruppierten Elements</returns>
        public int[] UnGroup()
        {
            // The keys are read from _Elements, one per wrapper, in element order. This method
            // does not refresh _Elements after the backend Ungroup call.
            int[] h = new int[_Elements.Count];
            for (int i = 0; i < _Elements.Count; i++)
                h[i] = ((LayoutElement)_Elements[i]).Key;

            (InternalLayoutElement as IGroupElement).Ungroup();
            return h;
        }

        #region Overrides for simple iteration properties

        /// <summary>
        /// True when at least one direct child reports a brush. Child groups answer through this
        /// same override, so a brush anywhere in the subtree counts.
        /// </summary>
        public override bool HasBrush
        {
            get
            {
                // The element count is read once into i, and n is the running index.
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasBrush)
                        return true;
                }
                return false;
            }
        }
        public override RgBrush Brush
        {
          // Only children that report a brush receive the value, and the group does not keep it
          // itself. Nested groups pass it on, so every element in the subtree that has a brush
          // ends up with the same one.
          set
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasBrush)
                        sle.Brush = value;
                }
            }
          // Children may have different brushes. Only the first child in element order that has a
          // brush is read, and null comes back when none has one.
          get
          {
              for (int i = ElementCount, n = 0; n < i; n++)
              {
                  LayoutElement sle = Element(n);

                  if (sle.HasBrush)
                      return sle.Brush;
              }
              return null;
          }
        }


        /// <summary>
        /// Same any-child rule as HasBrush, applied to fonts.
        /// </summary>
        public override bool HasFont
        {
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasFont)
                        return true;
                }
                return false;
            }
        }
        public override RgFont Font
        {
            // Like the Brush setter: the font goes only to children that report one, and nested
            // groups pass it on.
            set
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasFont)
                        sle.Font = value;

                }
            }
            // Returns the font of the first child in order that has one, or null if none has.
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasFont)
                        return sle.Font;

                }
                return null;
            }
        }


        /// <summary>
        /// Same any-child rule as HasBrush, applied to pens.
        /// </summary>
        public override bool HasPen
        {
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasPen)
                        return true;
                }
                return false;
            }
        }
        public override RgPen Pen
        {
            // The pen is written only to children that report one. Nested groups pass it on
            // through their own override.
            set
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasPen)
                        sle.Pen = value;

                }
            }
            // Returns the first child's pen in element order, or null when no child has a pen.
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasPen)
                        return sle.Pen;

                }
                return null;
            }
        }


        /// <summary>
        /// Same any-child rule as HasBrush, applied to shadows.
        /// </summary>
        public override bool HasShadow
        {
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasShadow)
                        return true;
                }
                return false;
            }
        }
        public override RgShadow Shadow
        {
            // The shadow goes only to children that report one. The group itself keeps no value.
            set
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasShadow)
                        sle.Shadow = value;

                }
            }
            // Returns the first child's shadow in element order, or null when no child has one.
            get
            {
                for (int i = ElementCount, n = 0; n < i; n++)
                {
                    LayoutElement sle = Element(n);

                    if (sle.HasShadow)
                        return sle.Shadow;

                }
                return null;
            }
        }


        #endregion

        /// <summary>
        /// Passes the table to every Map, ChartElement and nested GroupElement child, so the whole
        /// subtree can add to it. Children of any other type are skipped.
        /// </summary>
        public void UpdateTableWithContainedLayers(Hashtable ht)
        {
            for (int i = 0; i < this.ElementCount; i++)
            {
                if (Element(i) is Map)
                    ((Map)Element(i)).UpdateTableWithContainedLayers(ht);
                else if (Element(i) is ChartElement)
                    ((ChartElement)Element(i)).UpdateTableWithContainedLayers(ht);
                else if (Element(i) is GroupElement)
                    ((GroupElement)Element(i)).UpdateTableWithContainedLayers(ht);
            }
        }

        #region Constructors
        /// <summary>
        /// The type tag is set before Init builds the children, so the group is already tagged as
        /// Group while its subtree is built.
        /// </summary>
        internal GroupElement(IGroupElement ige, ProjectResource resource)
            : base(ige, resource)
        {
            InitType (RgLayoutElementType.Group); 
            Init(ige, resource);
        }

        /// <summary>
        /// Turns each backend child into its API wrapper by its backend type. A new list is
        /// created, so calling Init again would replace the children, not add to them.
        /// </summary>
        private void Init(IGroupElement ige, ProjectResource resource)
        {
            _Elements = new ArrayList();

            for (int i = 0; i < ige.ElementCount; i++)
            {
                switch (ige[i].Type)
                {
                    // group contains only map elements instantiated for the layout
                    case LayoutElementType.Map:
                        // Maps are wrapped only when the owning resource is a Layout. In any other
                        // resource they are skipped, so ElementCount can be lower than
                        // ige.ElementCount and the indexes of the two lists can drift apart.
                        if (!(resource is Layout)) continue;

                        Map m = new Map((IMap)ige[i], (Layout)resource);
                        _Elements.Add(m);
                        break;

                    case LayoutElementType.Polygon:
                        _Elements.Add(new PolygonElement((IPolygonElement)ige[i], resource));
                        break;

                    case LayoutElementType.Polyline:
                        _Elements.Add(new PolylineElement((IPolylineElement)ige[i], resource));
                        break;

                    case LayoutElementType.Rectangle:
                        _Elements.Add(new RectangleElement((IRectangleElement)ige[i], resource));
                        break;

                    case LayoutElementType.RoundRectangle:
                        // Rounded rectangles use the same backend interface as plain rectangles.
                        // Only the wrapper class tells them apart.
                        _Elements.Add(new RoundRectangleElement((IRectangleElement)ige[i], resource));
                        break;

                    case LayoutElementType.Ellipse:
                        _Elements.Add(new EllipseElement((IEllipseElement)ige[i], resource));
                        break;

                    case LayoutElementType.Group:
                        // Nested groups are built eagerly and share the same resource, so the
                        // whole tree exists as soon as the top group does.
                        _Elements.Add(new GroupElement((IGroupElement)ige[i], resource));
                        break;

                    case LayoutElementType.Text:
                        _Elements.Add(new TextElement((ITextElement)ige[i], resource));
                        break;

                    case LayoutElementType.Ole:
                        _Elements.Add(new OleElement((IOleElement)ige[i], resource));
                        break;

                    case LayoutElementType.Image:
                        _Elements.Add(new ImageElement((IImageElement)ige[i], resource));
                        break;

                    case LayoutElementType.Legend:
                        _Elements.Add(new LegendElement((ILegendElement)ige[i], resource));
                        break;
                    case LayoutElementType.MapLegend:
                        _Elements.Add(new MapLegendElement((IMapLegendElement)ige[i], resource));
                        break;
                    case LayoutElementType.Chart:
                        _Elements.Add(new ChartElement((IChartElement)ige[i], resource));
                        break;
                    case LayoutElementType.MapScale:
                        _Elements.Add(new MapScaleElement((IMapScaleElement)ige[i], resource));
                        break;
                    case LayoutElementType.NorthArrow:
                        _Elements.Add(new NorthArrowElement((INorthArrowElement)ige[i], resource));
                        // The switch has no default branch, so a backend type not listed here gets
                        // no wrapper and is silently left out of _Elements.
                        break;
                }
            }
        }

        /// <summary>
        /// For each Map, TableElement or ChartElement child, it adds or removes layer references
        /// once for every locally open instance of the layout. For example, with three open
        /// instances AddRef=true calls AddLayerRefs three times on each such child. With zero open
        /// instances nothing changes.
        /// </summary>
        internal void UpdateContainedLayerRefs(bool AddRef)
        {
            for (int i = 0; i < _Elements.Count; i++)
            {
                if (_Elements[i] is Map)
                {
                    Map m = (Map)_Elements[i];
                    if (AddRef)
                    {
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((Map)_Elements[i]).AddLayerRefs();
                    }
                    else
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((Map)_Elements[i]).RemoveLayerRefs();
                }
                // These are separate ifs, not else-ifs, so one child that passes more than one
                // type test is handled by each of those branches.
                if (_Elements[i] is TableElement)
                {
                    TableElement te = (TableElement)_Elements[i];
                    if (AddRef)
                    {
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((TableElement)_Elements[i]).AddLayerRefs();
                    }
                    else
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((TableElement)_Elements[i]).RemoveLayerRefs();
                }
                if (_Elements[i] is ChartElement)
                {
                    ChartElement ce = ((ChartElement)_Elements[i]);
                    if (AddRef)
                    {
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((ChartElement)_Elements[i]).AddLayerRefs();
                    }
                    else
                        for (int j = 0; j < this.Layout.LocalOpenInstances; j++)
                            ((ChartElement)_Elements[i]).RemoveLayerRefs();
                }


                // The recursion passes the same AddRef flag, so nested groups add or remove
                // references at the same count as this one.
                if (_Elements[i] is GroupElement)
                    ((GroupElement)_Elements[i]).UpdateContainedLayerRefs(AddRef);
            }
        }
        
        #endregion
        /// <summary>
        /// Gathers the Map children of the whole subtree, depth-first. A nested group's maps take
        /// that group's place in element order. A group with no maps gives an empty array.
        /// </summary>
        public Map[] Maps13
        {
            get
            {
                List<Map> maps = new List<Map>();
                for (int i = 0; i < ElementCount; i++)
                {
                    LayoutElement le = this.Element(i);
                    if (le.Type == RgLayoutElementType.Map)
                    {
                        maps.Add((Map)le);
                    }
                    else if (le.Type == RgLayoutElementType.Group)
                    {
                        // The recursion goes by the Group type tag, like the Map branch above it.
                        maps.AddRange((le as GroupElement).Maps13);
                    }
                }
                return maps.ToArray();
            }
        }
    }
}
