using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// A positioned item on a page of a layout; every element carries keys and back references to
	/// its page, section, layout and owner.
	/// </summary>
	public interface ILayoutElement
	{
		/// <summary>
		/// The layout rectangle of the object
		/// </summary>
		RECTANGLE Rectangle { get; }

		/// <summary>
		/// Get the layout rectangle where the object would be with the specified projection settings.
		/// </summary>
		RectF GetMapRectangle(IProjection projection);

        /// <summary>
        /// The key of the layout element
        /// </summary>
        int Key { get; }

		/// <summary>
		/// The type of the object
		/// </summary>
		LayoutElementType Type { get; }

		/// <summary>
		/// The page this element is on
		/// </summary>
		IPage Page { get; }

		/// <summary>
		/// The key of the owning page
		/// </summary>
		int PageKey { get; }

		/// <summary>
		/// The section this element is on
		/// </summary>
		ISection Section { get; }

		/// <summary>
		/// The layout this element is on
		/// </summary>
		ILayout Layout { get; }

		/// <summary>
		/// The layer this element belongs to, for elements owned by a layer rather than the layout;
		/// compare Owner.
		/// </summary>
		ILayer Layer { get; }

		/// <summary>
		/// The layout or the layer, whichever owns this element
		/// </summary>
		IProjectMember Owner { get; }

		IGroupElement Group { get; }

		/// <summary>
		/// Raised when the element changes; after Delete, check Disposed before using the instance
		/// again.
		/// </summary>
		event ChangeEventHandler Changed;
		void Delete();
		bool Disposed { get; }
	}
}
