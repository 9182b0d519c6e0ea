using System;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// A bitmap of a page could not be created (too large for the memory at hand).
	/// </summary>
	internal class BitmapCreationFailedException : Exception
	{
		public BitmapCreationFailedException()
		{
		}

		public BitmapCreationFailedException(string message)
			: base(message)
		{
		}
	}
}
