using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
	// Simple class that implements IWin32Window to wrap a window handle:
	// Used to set form parent using the form.ShowDialog method
	internal class WindowWrapper : System.Windows.Forms.IWin32Window
	{
		/// <summary>
		/// The raw handle is stored as given; it is neither checked nor released here.
		/// </summary>
		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		public IntPtr Handle
		{
			get { return _hwnd; }
		}

		private IntPtr _hwnd;

	}
}
