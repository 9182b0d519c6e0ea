using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// A legend linked to one map, showing chosen items of that map at four text levels.
    /// </summary>
    public interface IMapLegendElement : IFilledLayoutElement
    {
        /// <summary>
        /// settings are applied to the legend's display of the map layer.
        /// </summary>
        void Connect( IMapLayer mapLayer, LegendSettings settings );
        void SetRectangle( RECTANGLE r );

        FontDescription Heading1Font { get; set; }
        StringAlignment Heading1Alignment { get; set; }
        FontDescription Heading2Font { get; set; }
        StringAlignment Heading2Alignment { get; set; }
        FontDescription Heading3Font { get; set; }
        StringAlignment Heading3Alignment { get; set; }
        FontDescription NormalFont { get; set; }
        StringAlignment NormalAlignment { get; set; }

        IMap Map { get; }

        bool IsMapItemShown(IMapItem mapItem);
        /// <summary>
        /// With removeFromOtherLegends true, other legends stop showing this item.
        /// </summary>
        void SetMapItemShown(IMapItem mapItem, bool newValue, bool removeFromOtherLegends);

		[System.Obsolete( "Use LegendItems instead." )]
        KeyValuePair<int, bool>[] Items { get; }

		/// <summary>
		/// This function marks legend entries shown for all the listed entries.
		/// </summary>
		/// <param name="items">A list of entries to be marked visible.</param>
		/// <param name="removeFromOtherLegends">Remove the items from all other legends showing them to prevent any conflicts.</param>
		[System.Obsolete( "Use SetShownLegendItems instead." )]
		void SetShownItemList( int[] items, bool removeFromOtherLegends );

		/// <summary>
		/// Current entries with their shown state; set them with SetLegendItems.
		/// </summary>
		MapLegendItem[] LegendItems { get; }
		/// <summary>
		/// This function marks legend entries visible accordingly.
		/// </summary>
		/// <param name="items">A list of entries to be applied.</param>
		/// <param name="removeFromOtherLegends">Remove the items from all other legends showing them to prevent any conflicts.</param>
		void SetLegendItems( MapLegendItem[] items, bool removeFromOtherLegends );

       

        /// <summary>
        /// Optimizes the size of the Legend rectangle according to its current contents.<para/>
        /// The parameter defines which corner to keep unchanged.
        /// </summary>
        /// <returns>The old Legend Rectangle</returns>
        RECTANGLE OptimizeSize(ContentAlignment changeCorner);

        /// <summary>
        /// Breaks the legend into a group of plain elements.
        /// </summary>
        IGroupElement ConvertToGroup();

		/// <summary>
		/// Returns text editing details for the text at a layout position.
		/// </summary>
		MapLegendTextEditInfo GetTextEditInfo( Point layoutPos );
	}
}
