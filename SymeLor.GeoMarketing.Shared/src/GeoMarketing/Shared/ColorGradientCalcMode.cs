using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Modus des Color-Gradienten
	/// </summary>
	public enum ColorGradientCalcMode
	{
		/// <summary>
		/// The explicit values fix the numbers independently of member order.
		/// </summary>
		Rgb=0,				//!< RGB-Modus: bessere Performance
		Hls=1,				//!< HLS-Modus: kontrollierterer Farbverlauf
		/// <summary>
		/// Hue, lightness and saturation each run linearly, as in Hls.
		/// </summary>
		LinearHSVLight=2
	}
}
