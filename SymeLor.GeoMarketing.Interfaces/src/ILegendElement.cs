using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// A free legend with a title, a subtitle and editable text items, optionally linked to a map
	/// layer.
	/// </summary>
	public interface ILegendElement: IFilledLayoutElement
	{
		/// <summary>
		/// Sets the rectangle directly; the inherited Rectangle is read-only.
		/// </summary>
		void SetRectangle(RECTANGLE r);

		FontDescription TitleFont { get; set; }
		FontDescription SubtitleFont { get; set; }
		FontDescription ItemFont { get; set; }
		FontDescription[] FontList { get; set; }

		int Columns { get; set; }
		string Title { get; set; }
		string Subtitle { get; set; }
		int ItemCount { get; }
		string GetItem(int index);
		void SetItem(int index, string newText);

		/// <summary>
		/// Whether or not to adjust the font and gap sizes automatically when the size of the legend element changes.<para/>
		/// 1:1 comparison to the legend element anchor line.
		/// </summary>
		bool AdjustAutomatically { get; set; }

		bool ShowObjectCount { get; set; }

		RECTANGLE TitleBounds { get; }
		RECTANGLE SubtitleBounds { get; }
		RECTANGLE GetItemTextBounds(int itemIndex);
		/// <summary>
		/// Takes a position in layout units, not pixels.
		/// </summary>
		int GetBoundIndexAt(Point layoutPosition);

		IMapLayer MapLayer { get; }

		/// <summary>
		/// Resizes the legend to fit its contents, keeping the corner given by changeCorner fixed.
		/// </summary>
		RECTANGLE OptimizeSize(ContentAlignment changeCorner);
		IGroupElement ConvertToGroup();
		/// <summary>
		/// Links the legend to a map layer; MapLayer then returns that layer.
		/// </summary>
		void Connect(IMapLayer mapLayer);
	}
}
