using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Interface for layout elements that draw shapes using an outline pen and have a
    /// shadow effect
    /// </summary>
    public interface IDrawnLayoutElement : ILayoutElement
    {
        /// <summary>
        /// Gets / sets the current pen description.
        /// </summary>
        PenDescription Pen { get; set; }

        /// <summary>
        /// Sets the current pen description (partially, according to flags).
        /// </summary>
        void SetPen(PenDescription pen, PenDescription.UpdateFlags flags);


        /// <summary>
        /// Gets / sets the shadow description of this layout element.
        /// </summary>
        ShadowDescription Shadow { get; set; }

        /// <summary>
        /// Sets the shadow description of this layout element (partially, according to flags)
        /// </summary>
        void SetShadow(ShadowDescription shadow, ShadowDescription.UpdateFlags flags);

        /// <summary>
        /// Link opened from the element.
        /// </summary>
        string Hyperlink { get; set; }
    }
}
