using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Numbers map layer keys 0, 1, 2, ... in the order they are first asked for, so the SVG
	/// export names its layers "vl0", "vl1", ... whatever the keys are.
	/// </summary>
	internal class LayerKeyConverter
	{
		private Dictionary<int, int> _numbers = new Dictionary<int, int>();

		public int ConvertLayerKey(int mapLayerKey)
		{
			int number;
			if (!_numbers.TryGetValue(mapLayerKey, out number))
			{
				number = _numbers.Count;
				_numbers[mapLayerKey] = number;
			}
			return number;
		}
	}
}
