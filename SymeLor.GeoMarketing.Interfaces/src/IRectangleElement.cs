/*
 * Layout element that is both filled and drawn, with a settable rectangle and a corner round
 * radius, also readable and writable through a given projection.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;

	public interface IRectangleElement: IFilledLayoutElement, IDrawnLayoutElement
	{
		void SetRectangle(RECTANGLE r);

		int RoundRadius { get; set; }

		float GetMapRoundRadius(IProjection proj);
		void SetMapRoundRadius(float radius, IProjection proj);
	}
}
