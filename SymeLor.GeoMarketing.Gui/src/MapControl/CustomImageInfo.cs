using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	/// <summary>
	/// Holds information about a custom image.
	/// </summary>
	/// <remarks>
	/// The image and the handler are requiered, the tooltip text is optional.
	/// </remarks>
	/// <seealso cref="MapControl.AddCustomImage"/>
	public struct CustomImageInfo
	{
		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>
		/// The image.
		/// </value>
		public Image Image;
		/// <summary>
		/// Gets or sets the handler.
		/// </summary>
		/// <value>
		/// The handler.
		/// </value>
		public CustomImageClickedHandler Handler;
		/// <summary>
		/// Gets or sets the tooltip text.
		/// </summary>
		/// <value>
		/// The tooltip text.
		/// </value>
		public string TooltipText;
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomImageInfo"/> struct.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="handler">The handler.</param>
		public CustomImageInfo(Image image, CustomImageClickedHandler handler)
		{
			// TooltipText defaults to an empty string, never null, when no text is given.
			this.Image = image;
			this.Handler = handler;
			this.TooltipText = "";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomImageInfo"/> struct.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="handler">The handler.</param>
		/// <param name="tooltipText">The tooltip text.</param>
		public CustomImageInfo(Image image, CustomImageClickedHandler handler, string tooltipText)
		{
			this.Image = image;
			this.Handler = handler;
			// Here TooltipText is stored as passed and can be null.
			this.TooltipText = tooltipText;
		}
	}
}
