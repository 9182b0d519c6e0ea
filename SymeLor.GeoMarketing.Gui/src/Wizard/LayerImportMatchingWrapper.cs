/*
 * Pairs a layer-import matching mode with display text and a skip flag, and ToString returns that
 * text, which is empty by default.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	class LayerImportMatchingWrapper
	{
		public bool Skip;
		public string Text = "";
		public LayerImportMatching MatchingMode;
		public override string ToString()
		{
			return Text;
		}

	}
}
