/*
 * Tags its wrapper as a Rectangle and inherits all geometry and styling from LayoutElement
 * unchanged.
 */
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    #region CLASS Rectangle

    public class RectangleElement : LayoutElement
    {

        #region CONSTRUCTORS
        internal RectangleElement(IRectangleElement ile, ProjectResource resource)
            : base(ile, resource)
        {
            InitType (RgLayoutElementType.Rectangle); 
        }
        #endregion
    }
    #endregion
}
