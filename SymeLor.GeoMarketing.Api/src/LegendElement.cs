/*
 * Exposes a backend legend layout element through the API, forwarding each property by casting
 * InternalLayoutElement to ILegendElement. Font sizes are held by the backend in layout units but
 * appear here in points. Each font getter wraps the backend font in a new RgFont and converts its
 * size, and each setter clones the caller's font, converts the size back and passes its
 * InternalFont. MapLayer finds the matching API map layer by comparing map keys against
 * Layout.AllMaps. After the layout is resized, the legend is repositioned by the base class and
 * every font in FontList is scaled by the same factor.
 */
using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

using IL = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Obsolete. Use MapLegendElement instead.
    /// </summary>
    public class LegendElement : LayoutElement
    {
        public string Title
        {
            get { return ((IL.ILegendElement)this.InternalLayoutElement).Title; }
            // Passed straight through to the backend, with no conversion.
            set { ((IL.ILegendElement)this.InternalLayoutElement).Title = value; }
        }

        public string Subtitle
        {
            get { return ((IL.ILegendElement)this.InternalLayoutElement).Subtitle; }
            set { ((IL.ILegendElement)this.InternalLayoutElement).Subtitle = value; }
        }

        public int ItemTextCount
        {
            // Taken from the backend's ItemCount, the same item list that GetItemText and
            // SetItemText index into.
            get { return ((IL.ILegendElement)this.InternalLayoutElement).ItemCount; }
        }

        public string GetItemText(int index)
        {
            return ((IL.ILegendElement)this.InternalLayoutElement).GetItem(index);
        }
        public void SetItemText(int index, string text)
        {
            ((IL.ILegendElement)this.InternalLayoutElement).SetItem(index, text);
        }

        public RgFont TitleFont
        {
            get 
            {
                // Each read builds a new RgFont, so changing the returned object does not change
                // the legend until it is assigned back.
                RgFont font = new RgFont(((IL.ILegendElement)this.InternalLayoutElement).TitleFont);
                // Converts from backend layout units to points for API callers.
                font.Size = (float)(UnitConverter.LayoutUnitsToPoint(font.Size));
                return font;
            }
            set 
            {
                // The clone keeps the caller's font at its point size; converting the argument in
                // place would leave the caller holding a layout-unit size.
                RgFont font = (RgFont)value.Clone();
                // Converts points back to layout units before handing the description to the
                // backend.
                font.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
                ((IL.ILegendElement)this.InternalLayoutElement).TitleFont = font.InternalFont; 
            }
        }
        public RgFont SubtitleFont
        {
            get 
            {
                RgFont font = new RgFont(((IL.ILegendElement)this.InternalLayoutElement).SubtitleFont);
                font.Size = (float)(UnitConverter.LayoutUnitsToPoint(font.Size));
                return font;
            }
            set 
            {
                RgFont font = (RgFont)value.Clone();
                font.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
                ((IL.ILegendElement)this.InternalLayoutElement).SubtitleFont = font.InternalFont; 
            }
        }

        public RgFont ItemTextFont
        {
            get 
            {
                RgFont font = new RgFont(((IL.ILegendElement)this.InternalLayoutElement).ItemFont);
                font.Size = (float)(UnitConverter.LayoutUnitsToPoint(font.Size));
                return font;
            }
            set 
            {
                RgFont font = (RgFont)value.Clone();
                font.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
                ((IL.ILegendElement)this.InternalLayoutElement).ItemFont = font.InternalFont; 
            }
        }

        public RgFont[] Fonts
        {
            get 
            {
                // The result has one RgFont for each entry in the backend's FontList, in the same
                // order, each converted to points.
                RgFont[] fonts = new RgFont[((IL.ILegendElement)this.InternalLayoutElement).FontList.Length];
                for (int i = 0; i < fonts.Length; i++)
                {
                    fonts[i] = new RgFont(((IL.ILegendElement)this.InternalLayoutElement).FontList[i]);
                    fonts[i].Size = (float)(UnitConverter.LayoutUnitsToPoint(fonts[i].Size));
                }
                return fonts; 
            }
            set 
            {
                // Builds a new FontDescription array of the same length from converted clones and
                // assigns it as a whole, which replaces the entire backend font list.
                FontDescription[] fonts = new FontDescription[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    RgFont font = (RgFont)value[i].Clone();
                    font.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
                    fonts[i] = font.InternalFont;
                }
                ((IL.ILegendElement)this.InternalLayoutElement).FontList = fonts;
            }
        }

        public int Columns
        {
            get { return ((IL.ILegendElement)this.InternalLayoutElement).Columns; }
            set { ((IL.ILegendElement)this.InternalLayoutElement).Columns = value; }
        }

        public bool UseDefaultItemText
        {
            // The API name UseDefaultItemText maps to the backend's AdjustAutomatically flag.
            get { return ((IL.ILegendElement)this.InternalLayoutElement).AdjustAutomatically; }
            set { ((IL.ILegendElement)this.InternalLayoutElement).AdjustAutomatically = value; }
        }

		public bool ShowObjectCount
		{
			get { return ((IL.ILegendElement)this.InternalLayoutElement).ShowObjectCount; }
			set { ((IL.ILegendElement)this.InternalLayoutElement).ShowObjectCount = value; }
		}

        public RECTANGLE TitleBounds
        {
            get { return ((IL.ILegendElement)this.InternalLayoutElement).TitleBounds; }
        }
        public RECTANGLE SubtitleBounds
        {
            get { return ((IL.ILegendElement)this.InternalLayoutElement).SubtitleBounds; }
        }
        public RECTANGLE GetItemTextBounds(int index)
        {
            return ((IL.ILegendElement)this.InternalLayoutElement).GetItemTextBounds(index);
        }

        public int GetBoundsIndexAt(Point position)
        {
            // The index returned is whatever the backend reports for the bounds under the given
            // point.
            return ((IL.ILegendElement)this.InternalLayoutElement).GetBoundIndexAt(position);
        }

        public MapLayer MapLayer
        {
            get
            {
                // The backend layer's map is compared with the layout's API maps by Key, so that
                // an existing API Map object is returned rather than a new wrapper.
                IL.IMapLayer iml = ((IL.ILegendElement)this.InternalLayoutElement).MapLayer;
                Map[] maps = this.Layout.AllMaps;
                foreach (Map m in maps)
                {
                    if (m.Key.Equals(((IL.ILayoutElement)((IL.IMapItem)iml).Map).Key))
                    {
                        // The backend layer key is converted with ApiTools.ToApiMapLayerKey before
                        // it is used to index the map's MapLayers.
                        return m.MapLayers[ApiTools.ToApiMapLayerKey(((IL.IMapItem)iml).Key)];
                    }
                }
                // Reached when no map in Layout.AllMaps has the key of the layer's map.
                return null;
            }
        }

        public GroupElement ConvertToGroup()
        {
            // Page performs the conversion into a group element.
            return Page.ConvertLegendToGroup(this);
        }

        #region internal constructor

        internal LegendElement(IL.ILegendElement ile, ProjectResource resource)
            : base(ile, resource)
        {
            // Tags the wrapper with the Legend element type.
            InitType(RgLayoutElementType.Legend);
        }

        #endregion internal constructor

        #region method OptimizeSize
        public void OptimizeSize(ContentAlignment changeableEdge)
        {
            ((IL.ILegendElement)this.InternalLayoutElement).OptimizeSize(changeableEdge);
        }
        #endregion


        // called by parent element after layout size has changed //
        internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
        {
            // The base class repositions and resizes the element first; after that the fonts are
            // scaled.
            base.ReArrange_LayoutSizeChanged(size, centerOld, centerNew, dScale);
            // The fonts come back in points, are scaled and rounded to whole points, and are
            // converted back to layout units on assignment. For example, with dScale 1.5 a 10 pt
            // font becomes 15 pt, and 9 pt becomes 13.5, which Math.Round rounds to the even value
            // 14.
            RgFont[] fonts = this.Fonts;
            for (int i = 0; i < fonts.Length; i++)
            {
                fonts[i].Size = (float)(Math.Round(fonts[i].Size * dScale));
            }
            // Assigning the array writes every font back through one FontList set.
            this.Fonts = fonts;
        }

    }
}
