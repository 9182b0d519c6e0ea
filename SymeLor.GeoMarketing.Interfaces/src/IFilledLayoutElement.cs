using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Interface for layout elements that draw shapes using a fill brush.
    /// </summary>
    public interface IFilledLayoutElement : IDrawnLayoutElement
    {
        /// <summary>
        /// Gets / sets the brush description.
        /// </summary>
        BrushDescription Brush { get; set; }

        /// <summary>
        /// Sets the brush description (partially, according to flags).
        /// </summary>
        void SetBrush(BrushDescription brush, BrushDescription.UpdateFlags flags);
    }
}
