/*
 * Serializable kinds of brush fill: solid, gradient, pattern or texture.
 */
#region Using Directives

using System;
using System.Drawing.Design;
using System.Windows.Forms;
#endregion

namespace SymeLor.GeoMarketing.Shared
{
	[Serializable]
	public enum BrushType
	{
		Solid,
		Gradient,
		Pattern,
		Texture
	}
}
