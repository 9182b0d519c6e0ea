using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Represents an element on the layout containing an image, which can be of any typical type (i.e. all formats supported by GDI+)
    /// </summary>
    public interface IImageElement : IFilledLayoutElement, IDrawnLayoutElement, ILayoutElement
    {
        /// <summary>
        /// Changes the layout position of the element
        /// </summary>
        /// <param name="r"></param>
        void SetRectangle(RECTANGLE r);

        /// <summary>
        /// Gets or sets a reference to an IEmbeddedResource holding the image.
        /// </summary>
        IEmbeddedResource ImageResource
        {
            // The image data is held by an embedded resource, so the element keeps a reference to
            // it rather than a file path.
            get;
            set;
        }

        /// <summary>
        /// Gets the displayed image. (Allowed to cross-thread call from any thread)
        /// </summary>
        Image Image
        {
            // Read-only. The image changes only by replacing ImageResource.
            get;
        }

        /// <summary>
        /// Gets/sets the global opacity of the picture.
        /// </summary>
        byte Alpha
        {
            // A byte, so 0 is fully transparent and 255 is fully opaque.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets a color that shall be fully transparent when this picture is drawn.
        /// </summary>
        Color TransparentColor
        {
            // Pixels of exactly this colour are drawn fully transparent.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the color to be replaced with <see cref="TargetColor"/> when this picture is drawn.
        /// </summary>
        Color SourceColor
        {
            // Only has an effect together with TargetColor.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the color that shall replace <see cref="SourceColor"/> when this picture is drawn.
        /// </summary>
        Color TargetColor
        {
            // Replaces SourceColor at draw time. The stored image is not changed.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the settings of the element as symbol.
        /// (containing size and color values is only a hint, the container will draw in 'original' size
        /// or adjust to the surrounding drawing context)
        /// </summary>
        SymbolDescription SettingsAsSymbol
        {
            // Size and colour in here are hints only. The container may draw at the original size.
            get;
            set;
        }

        /// <summary>
        /// When true, the actual image location is corrected to match the
        /// coordinates specified in <see cref="RubbersheetingAnchors"/>.
        /// </summary>
        bool UsesRubbersheeting
        {
            // Has no effect unless RubbersheetingAnchors holds anchors.
            get;
            set;
        }

        /// <summary>
        /// Defines anchors for <see cref="UsesRubbersheeting"/> to correctly place the image on the based on specific points on the map.
        /// When the property <see cref="UsesRubbersheeting"/> is set to <c>true</c>, the image location is transformed to match the
        /// coordinates given here.
        /// </summary>
        RubbersheetingAnchor[] RubbersheetingAnchors
        {
            // The anchors that tie image points to map positions. They are used only while
            // UsesRubbersheeting is true.
            get;
            set;
        }

        /// <summary>
        /// Transforming a geo position to an image position.
        /// </summary>
        /// <param name="geoPoint">geo position</param>
        /// <param name="m">map</param>
        /// <returns>image position steemed by rubbersheeting anchors</returns>
        PointF GeoToImagePosition(Point geoPoint, IMap m);

        /// <summary>
        /// Only affects whether anchors are shown while editing.
        /// </summary>
        bool ShowAnchorsInEditor
        {
            get;
            set;
        }
    }
}
