/*
 * Declares a filled layout element whose embedded object is activated against a window handle.
 */
using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IOleElement : IFilledLayoutElement
	{
		void ActivateObject(IntPtr hwnd, LayoutDisplayContext ldc);
	}
}
