using System;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Backend
	{
		/// <summary>
		/// Type codes of objects in the binary project structures; a map item is stored after
		/// its code (0 group, 1 layer, 2 mixin).
		/// </summary>
		internal enum DatabaseObjectType : byte
		{
			MapItemMixin = 2
		}
	}
}
