/*
 * A filled layout element whose shape is set from a RECTANGLE.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public interface IEllipseElement : IFilledLayoutElement
    {
        void SetRectangle(RECTANGLE r);
    }
}
