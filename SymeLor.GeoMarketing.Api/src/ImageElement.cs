using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Layout element of image type.
    /// </summary>
    public class ImageElement:LayoutElement
    {
        /// <summary>
        /// Get the contained image.
        /// </summary>
        public Image Image
        {
            get 
            {
               return  ((IImageElement)InternalLayoutElement).Image;
            }
        }

        /// <summary>
        /// Get/set the alpha channel for transparency.
        /// </summary>
        public byte Alpha
        {
            get
            {
                return ((IImageElement)InternalLayoutElement).Alpha;
            }
            set
            {
                ((IImageElement)InternalLayoutElement).Alpha = value;
            }
        }

        /// <summary>
        /// Get/set transparent color of the image.
        /// </summary>
        public Color TransparentColor
        {
            get
            {
                return ((IImageElement)InternalLayoutElement).TransparentColor;
            }
            set
            {
                ((IImageElement)InternalLayoutElement).TransparentColor = value;
            }
        }

        /// <summary>
        /// Get image description as RgSymbol.
        /// </summary>
        public RgSymbol SettingsAsSymbol
        {
            get 
            {
                SymbolDescription imageSymbol = ((IImageElement)InternalLayoutElement).SettingsAsSymbol;
                return new RgSymbol(ref imageSymbol);
            }
            set
            {
                ((IImageElement)InternalLayoutElement).SettingsAsSymbol = value.InternalSymbol;
            }
        }

        /// <summary>
        /// Get/set the geo reference points for rubbersheeting and projection.
        /// Only possible for object layout.
        /// </summary>
        public ImageGeoReferencePoint[] GeoReferencePoints
        {
            get 
            {
                // Returns null for non object layout images and an empty array when there are no
                // anchors.
                if (!IsObjectLayerElement)
                    return null;

                RubbersheetingAnchor[] anchors = ((IImageElement)BackendElement).RubbersheetingAnchors;
                if (anchors == null)
                    return new ImageGeoReferencePoint[0];

                ImageGeoReferencePoint[] result = new ImageGeoReferencePoint[anchors.Length];
                for (int i = 0; i < anchors.Length; i++)
                    result[i]=new ImageGeoReferencePoint(anchors[i]);
                return result;
            }
            set
            {
                // Setting this on a non object element is silently ignored.
                if (IsObjectLayerElement)
                {
                    // A null or empty array clears the anchors and turns rubbersheeting off.
                    if (value == null || value.Length == 0)
                    {
                        ((IImageElement)BackendElement).RubbersheetingAnchors = new RubbersheetingAnchor[0];
                        ((IImageElement)BackendElement).UsesRubbersheeting = false;
                    }
                    else
                    {
                        // The rubbersheeting flag is set before the anchors, the reverse of the
                        // clearing branch.
                        RubbersheetingAnchor[] anchors = new RubbersheetingAnchor[value.Length];
                        for (int i = 0; i < value.Length; i++)
                            anchors[i] = new RubbersheetingAnchor(value[i].GeoPoint, value[i].ImagePosition);
                        ((IImageElement)BackendElement).UsesRubbersheeting = true;
                        ((IImageElement)BackendElement).RubbersheetingAnchors = anchors;
                    }
                }
            }
        }

        /// <summary>
        /// Projection of the geo position to an image coordinate.
        /// Returns an empty point, if the image is not an object layer element.
        /// </summary>
        /// <param name="geoPoint">The geo position in document coordinates.</param>
        /// <param name="map">The map the geo position refers to.</param>
        /// <returns>The image pixel point.</returns>
        public PointF GeoToImagePosition(Point geoPoint, Map map)
        {
            if (IsObjectLayerElement)
                return ((IImageElement)BackendElement).GeoToImagePosition(geoPoint, map.InternalMap);

            // Non object elements return (0,0), which cannot be told apart from a real pixel at
            // the origin.
            return new PointF();
        }

    #region internal
        #region cTor
        internal ImageElement(IImageElement iie,ProjectResource resource)
            : base(iie,resource)
        {
            InitType(RgLayoutElementType.Image);
        }
        #endregion // internal cTor
    #endregion // internal
    }
}
