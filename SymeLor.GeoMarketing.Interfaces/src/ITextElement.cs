/*
 * Filled and drawn layout element that shows text in a rectangle, with a font, alignment, heading
 * level and optional word wrap.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Drawing;

	using SymeLor.GeoMarketing.Shared;

	public interface ITextElement : IFilledLayoutElement, IDrawnLayoutElement
	{
		void SetRectangle(RECTANGLE r);
		FontDescription Font { get; set; }
		/// <summary>
		/// Takes UpdateFlags with the font, while the Font property takes a whole description.
		/// </summary>
		void SetFont(FontDescription font, FontDescription.UpdateFlags flags);
		string Text { get; set; }
		int HeadingLevel { get; set; }
		ContentAlignment Alignment { get; set; }
		RECTANGLE OptimizeSize(ContentAlignment changeCorner);
		bool AutoWrap { get; set; }
	}
}
