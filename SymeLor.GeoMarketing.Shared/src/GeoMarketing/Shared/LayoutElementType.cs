using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <see cref="LayoutElement"/>
    public enum LayoutElementType
    {
        /// <summary>Rectangle</summary>
        Rectangle=0,
        /// <summary>Round Rectangle</summary>
        RoundRectangle=1,
        /// <summary>Ellipse</summary>
        Ellipse=2,
        /// <summary>Polyline</summary>
        Polyline=3,
        /// <summary>Polygon</summary>
        Polygon=4,
        /// <summary>Text</summary>
        Text=5,
        /// <summary>Map object</summary>
        Map=6,
        /// <summary>Image</summary>
        Image=7,
        /// <summary>Embedded Ole Object</summary>
        Ole=8,
        /// <summary>Group object ( container for other layout elements, including groups).</summary>
        Group=9,
        /// <summary>Legend</summary>
        Legend=10,
        /// <summary>see <see cref="SymeLor.GeoMarketing.Shared.MapLegendData"/></summary>
        MapLegend=11,
        /// <summary>see <see cref="SymeLor.GeoMarketing.Shared.TableData"/></summary>
        Table=12,
        /// <summary>see <see cref="SymeLor.GeoMarketing.Shared.ChartData"/></summary>
        Chart=13,
        Square=14,
        TOC=15,
        MapScale=16,
        NorthArrow=17,
        UNDEFINED=-1,
        RoundRect=RoundRectangle,
        RoundedRectangle=RoundRectangle,
        EllipseElement=Ellipse,
        TEXT=Text,
        ActiveX=Ole,
        LE_OLE=Ole,
        ElementGroup=Group,
        leGroup=Group,
        LEGEND_ELEMENT=Legend,
        ActiveXTable=Table,
        TableOfContents=TOC
    }
}
