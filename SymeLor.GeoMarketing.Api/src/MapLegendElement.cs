/*
 * Exposes a backend map legend element that is tied to one map and shows that map's legend items.
 * The map is found by matching the backend map's key against Layout.AllMaps13. Items can be read
 * and set either through legacy integer keys passed as strings, or as RgMapLegendItem objects
 * converted by ApiTools. There are four text styles (three headings and normal), each with a font
 * and an alignment. The font getters convert sizes from layout units to points, the setters
 * convert back, and SetFontFamily, SetFontSize and SetFontColor apply a get-modify-set round trip
 * to all four styles. When the backend reports that a map layer or the map was removed or
 * unregistered, a LegendChanged event is raised, and after a layout resize the fonts are scaled
 * inside a layout transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

using IL = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A map legend is connected to a map and shows the legend items of that map
    /// </summary>
    public class MapLegendElement : LayoutElement, IMapConnectedElement
    {
        #region Linked map
        #region property Map
        /// <summary>
        /// Gets the map element which is connected to this map legend element
        /// </summary>
        public Map Map
        {
            // Returns null when the backend legend has no map, or when no API map in AllMaps13 has
            // that map's key.
            get
            {
                IL.IMap iMap = ((IL.IMapLegendElement)this.InternalLayoutElement).Map;
                if (iMap == null)
                {
                    return null;
                }

                Map[] allMapsApi = this.Layout.AllMaps13;
                foreach (Map mapApi in allMapsApi)
                {
                    // The backend map is cast to ILayoutElement to read its layout key, which is
                    // compared with each API map's Key.
                    if (mapApi.Key.Equals(((IL.ILayoutElement)iMap).Key))
                    {
                        return mapApi;
                    }
                }
                return null;
            }
        }
        #endregion

        #region method ConvertToGroup

        public GroupElement ConvertToGroup()
        {
            return Page.ConvertLegendToGroup(this);
        }

        #endregion
        #endregion

        #region Legend items
        #region method IsMapItemShown

        public bool IsMapItemShown(MapElement me)
        {
            // The API element is turned into its InternalElement, and the backend decides whether
            // that item is shown.
            return ((IL.IMapLegendElement)this.InternalLayoutElement).IsMapItemShown(me.InternalElement);
        }
        #endregion

        #region method SetMapItemShown

        /// <summary>
        /// Passes removeFromOtherLegends through unchanged; any effect on other legends happens in
        /// the backend.
        /// </summary>
        public void SetMapItemShown(MapElement me, bool newValue, bool removeFromOtherLegends)
        {
            ((IL.IMapLegendElement)this.InternalLayoutElement).SetMapItemShown(me.InternalElement, newValue, removeFromOtherLegends);
        }
        #endregion

        #region method SetItemList
        [Obsolete("Use SetShownLegendItems instead")]
        public void SetShownItemList(string[] mapElementKeys)
        {
            // Each key string is parsed with int.Parse, so a non-numeric entry throws
            // FormatException before anything reaches the backend; for example {"3","17"} becomes
            // {3,17}.
            int[] keys = new int[mapElementKeys.Length];
            for (int i = 0; i < mapElementKeys.Length; i++)
            {
                keys[i] = int.Parse(mapElementKeys[i]);
            }
            ((IL.IMapLegendElement)this.InternalLayoutElement).SetShownItemList(keys, true);
        }
        #endregion

        #region method SetLegendItems

        public void SetLegendItems(RgMapLegendItem[] items)
        {
            // Each API item is converted with ApiTools.ToInterfaces in order, and the whole list
            // is passed with true as the second argument.
            IL.MapLegendItem[] iItems = new IL.MapLegendItem[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                iItems[i] = ApiTools.ToInterfaces(items[i]);
            }
            ((IL.IMapLegendElement)this.InternalLayoutElement).SetLegendItems(iItems, true);
        }

        #endregion

        #region method GetAllLegendItems
        [Obsolete("Use LegendItems instead")]
        public string[] GetAllLegendItems(out bool[] shownItems)
        {
            // Each pair holds an item's integer key and its shown flag.
            System.Collections.Generic.KeyValuePair<int, bool>[] items = ((IL.IMapLegendElement)this.InternalLayoutElement).Items;

            string[] result = new string[items.Length];
            // The out array runs parallel to result, so index i of both describes the same item;
            // for example the pair (5, true) gives "5" and true.
            shownItems = new bool[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                result[i] = items[i].Key.ToString();
                shownItems[i] = items[i].Value;
            }

            return result;
        }

        public RgMapLegendItem[] GetLegendItems()
        {
            // The backend items are converted one by one with ApiTools.ToApi, keeping their order.
            IL.MapLegendItem[] items = ((IL.IMapLegendElement)this.InternalLayoutElement).LegendItems;
            RgMapLegendItem[] result = new RgMapLegendItem[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                IL.MapLegendItem iItem = items[i];
                result[i] = ApiTools.ToApi(iItem);
            }
            return result;
        }
        #endregion

        #region methods to set fonts and alignment for the different legend item types

        #region Heading1Font
        public RgFont GetHeading1Font()
        {
            // Builds a new RgFont from the backend description, then replaces its size with the
            // backend's Heading1Font.Size converted to points; the other three getters follow the
            // same pattern.
            RgFont font = new RgFont(((IL.IMapLegendElement)this.InternalLayoutElement).Heading1Font);
            font.Size = (float)(UnitConverter.LayoutUnitsToPoint(((IL.IMapLegendElement)this.InternalLayoutElement).Heading1Font.Size));
            return font;
        }
        public StringAlignment Heading1Alignment
        {
            // Alignments are forwarded unchanged, with no unit conversion.
            get { return ((IL.IMapLegendElement)this.InternalLayoutElement).Heading1Alignment; }
            set { ((IL.IMapLegendElement)this.InternalLayoutElement).Heading1Alignment = value; }
        }
        #endregion

        #region Heading2Font
        public RgFont GetHeading2Font()
        {
            RgFont font = new RgFont(((IL.IMapLegendElement)this.InternalLayoutElement).Heading2Font);
            font.Size = (float)(UnitConverter.LayoutUnitsToPoint(((IL.IMapLegendElement)this.InternalLayoutElement).Heading2Font.Size));
            return font;
        }
        public StringAlignment Heading2Alignment
        {
            get { return ((IL.IMapLegendElement)this.InternalLayoutElement).Heading2Alignment; }
            set { ((IL.IMapLegendElement)this.InternalLayoutElement).Heading2Alignment = value; }
        }
        #endregion

        #region Heading3Font
        public RgFont GetHeading3Font()
        {
            RgFont font = new RgFont(((IL.IMapLegendElement)this.InternalLayoutElement).Heading3Font);
            font.Size = (float)(UnitConverter.LayoutUnitsToPoint(((IL.IMapLegendElement)this.InternalLayoutElement).Heading3Font.Size));
            return font;
        }
        public StringAlignment Heading3Alignment
        {
            get { return ((IL.IMapLegendElement)this.InternalLayoutElement).Heading3Alignment; }
            set { ((IL.IMapLegendElement)this.InternalLayoutElement).Heading3Alignment = value; }
        }
        #endregion

        #region NormalFont
        public RgFont GetNormalFont()
        {
            RgFont font = new RgFont(((IL.IMapLegendElement)this.InternalLayoutElement).NormalFont);
            font.Size = (float)(UnitConverter.LayoutUnitsToPoint(((IL.IMapLegendElement)this.InternalLayoutElement).NormalFont.Size));
            return font;
        }
        public StringAlignment NormalAlignment
        {
            get { return ((IL.IMapLegendElement)this.InternalLayoutElement).NormalAlignment; }
            set { ((IL.IMapLegendElement)this.InternalLayoutElement).NormalAlignment = value; }
        }
        #endregion

        #region setting of fonts

        public void SetHeading1Font(RgFont font)
        {
            FontDescription desc = font.InternalFont;
            // The font's point size is converted to layout units and written into the description
            // that is sent to the backend.
            desc.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
            ((IL.IMapLegendElement)this.InternalLayoutElement).Heading1Font = desc;
        }
        public void SetHeading2Font(RgFont font)
        {
            FontDescription desc = font.InternalFont;
            desc.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
            ((IL.IMapLegendElement)this.InternalLayoutElement).Heading2Font = desc;
        }
        public void SetHeading3Font(RgFont font)
        {
            FontDescription desc = font.InternalFont;
            desc.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
            ((IL.IMapLegendElement)this.InternalLayoutElement).Heading3Font = desc;
        }
        public void SetNormalFont(RgFont font)
        {
            FontDescription desc = font.InternalFont;
            desc.Size = (float)(UnitConverter.PointToLayoutUnits(font.Size));
            ((IL.IMapLegendElement)this.InternalLayoutElement).NormalFont = desc;
        }
        #endregion
        #endregion
        #endregion

        #region Text editor

        /// <summary>
        /// returns the text editor (if any)
        /// </summary>
        /// <param name="pL">The point in layout-coordinates on which the editor is currently positioned</param>
        /// <returns></returns>
        public MapLegendTextEditor GetTextEditor(Point pL)
        {
            // The point is given in layout coordinates; when the backend has no edit info there,
            // null is returned and no editor is created.
            IL.MapLegendTextEditInfo ei = ((IL.IMapLegendElement)this.InternalLayoutElement).GetTextEditInfo(pL);
            if (ei == null)
            {
                return null;
            }
            MapLegendTextEditor result = new MapLegendTextEditor(ei);
            return result;
        }
        #endregion

        #region method OptimizeSize
        public void OptimizeSize(ContentAlignment changeableEdge)
        {
            ((IL.IMapLegendElement)this.InternalLayoutElement).OptimizeSize(changeableEdge);
        }
        #endregion

        /// <summary>
        /// Each of the four style fonts is read, has its family set through
        /// ApiTools.SetFamilyAndCheckStyle and is written back; the four writes are separate
        /// backend updates.
        /// </summary>
        public override void SetFontFamily(string familyName)
        {
            RgFont font;

            font = GetHeading1Font();
            ApiTools.SetFamilyAndCheckStyle(font, familyName);
            SetHeading1Font(font);

            font = GetHeading2Font();
            ApiTools.SetFamilyAndCheckStyle(font, familyName);
            SetHeading2Font(font);

            font = GetHeading3Font();
            ApiTools.SetFamilyAndCheckStyle(font, familyName);
            SetHeading3Font(font);

            font = GetNormalFont();
            ApiTools.SetFamilyAndCheckStyle(font, familyName);
            SetNormalFont(font);
        }

        /// <summary>
        /// The size is in points, because the setters convert it; all four style fonts get the same
        /// size, and items with individual fonts are not touched here.
        /// </summary>
        public override void SetFontSize(float size)
        {
            RgFont font;

            font = GetHeading1Font();
            font.Size = size;
            SetHeading1Font(font);

            font = GetHeading2Font();
            font.Size = size;
            SetHeading2Font(font);

            font = GetHeading3Font();
            font.Size = size;
            SetHeading3Font(font);

            font = GetNormalFont();
            font.Size = size;
            SetNormalFont(font);
        }
        /// <summary>
        /// Only ForeColor changes; family, size and style stay as read from each style font.
        /// </summary>
        public override void SetFontColor(Color color)
        {
            RgFont font;

            font = GetHeading1Font();
            font.ForeColor = color;
            SetHeading1Font(font);

            font = GetHeading2Font();
            font.ForeColor = color;
            SetHeading2Font(font);

            font = GetHeading3Font();
            font.ForeColor = color;
            SetHeading3Font(font);

            font = GetNormalFont();
            font.ForeColor = color;
            SetNormalFont(font);
        }

        #region internal constructor

        internal MapLegendElement(IL.IMapLegendElement ile, ProjectResource resource)
            : base(ile, resource)
        {
            // Tags the wrapper with the MapLegend element type.
            InitType(RgLayoutElementType.MapLegend);
        }

        #endregion internal constructor
        #region method BackendChanged

        protected override void BackendElementChanged(object sender, int changes, bool causedByYou, object[] data)
        {
            IL.LayoutElementChangeTypes types = (IL.LayoutElementChangeTypes)changes;
            // The base class handles the notification before the flags relevant to legends are
            // checked.
            base.BackendElementChanged(sender, changes, causedByYou, data);

            // Any one of the three flags is enough: a removed map layer, an unregistered map or a
            // removed map.
            if ((types & IL.LayoutElementChangeTypes.RemovedMapLayer) != 0
                || (types & IL.LayoutElementChangeTypes.Map_UnRegistered) != 0
                || (types & IL.LayoutElementChangeTypes.Map_Removed) != 0
                )
            {
                ProjectResource parent;
                // The event's parent is the Layout for an ordinary layout element and the Layer
                // for an object-layer element.
                if (!this._IsObjectLayerElement)
                {
                    parent = this.Layout;
                }
                else
                {
                    parent = this.Layer;
                }
                Application.Raise_LegendChanged(parent, this.Key);
            }
        }

        #endregion method BackendChanged


		// called by parent element after layout size has changed //
		internal override void ReArrange_LayoutSizeChanged(Size size, Point centerOld, Point centerNew, double dScale)
		{
			// The base rearrangement and all font writes run inside one named transaction, so they
			// are either committed together or rolled back.
			Layout.StartTransaction("TA_ReArrangeLegend");
			try
			{
				base.ReArrange_LayoutSizeChanged(size, centerOld, centerNew, dScale);
				RgFont fonty = null;
				fonty = GetHeading1Font();
				// The font is read in points and rounded to a whole point; for example 11 pt with
				// dScale 1.5 gives 16.5, which rounds to the even value 16.
				fonty.Size = (float)Math.Round(fonty.Size * dScale);
				SetHeading1Font(fonty);

				fonty = GetHeading2Font();
				fonty.Size = (float)Math.Round(fonty.Size * dScale);
				SetHeading2Font(fonty);

				fonty = GetHeading3Font();
				fonty.Size = (float)Math.Round(fonty.Size * dScale);
				SetHeading3Font(fonty);

				fonty = GetNormalFont();
				fonty.Size = (float)Math.Round(fonty.Size * dScale);
				SetNormalFont(fonty);

				// The items are read after the four style fonts have been written back.
				IL.MapLegendItem[] items = ((IL.IMapLegendElement)this.InternalLayoutElement).LegendItems;
				for (int i = 0; i < items.Length; i++)
				{
					// Only items whose TextStyle is Individual have their own font scaled; the
					// other items are written back unchanged.
					if (items[i].TextStyle == SymeLor.GeoMarketing.Shared.LegendTextStyle.Individual)
					{
						// This size is scaled in whatever unit the backend item stores it, without
						// the point conversion used for the style fonts.
						items[i].IndividualFont.Size = (float)Math.Round(items[i].IndividualFont.Size * dScale);
					}
				}
				((IL.IMapLegendElement)this.InternalLayoutElement).SetLegendItems(items, false);
				// The commit happens only after SetLegendItems, which is called with false here.
				Layout.CommitTransaction();
			}
			catch
			{
				// Any exception rolls back the whole transaction and is swallowed, so the caller
				// gets a normal return.
				Layout.RollbackTransaction();
			}
		}
	}
}
