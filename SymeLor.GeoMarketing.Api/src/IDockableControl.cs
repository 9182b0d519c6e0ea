/*
 * Contract for a Windows Forms control wrapped for docking, identified by a get-only string Key.
 * It carries a caption and image, a DockPosition, and flags for visibility, floating, closing and
 * dragging that can all be set.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// The interface for DockableControls
	/// </summary>
	public interface IDockableControl
	{
		string Key
		{
			get;
		}

		Control Control
		{
			get;
			set;
		}

		System.Drawing.Image Image
		{
			get;
			set;
		}

		/// <summary>
		/// DockPosition includes Floating while IsFloating is a separate member, and the interface
		/// does not tie the two together.
		/// </summary>
		DockPosition DockPosition
		{
			get;
			set;
		}

		string Text
		{
			get;
			set;
		}

		bool IsVisible
		{
			get;
			set;
		}

		bool IsFloating
		{
			get;
			set;
		}

		bool AllowClose
		{
			get;
			set;
		}

		bool AllowDragging
		{
			get;
			set;
		}
	}
}
