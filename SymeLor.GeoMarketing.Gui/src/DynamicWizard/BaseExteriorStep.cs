/*
 * A wizard step derived from BaseStep whose only setup is the designer call, which gives it a
 * control-coloured 324 by 313 surface with no child controls.
 */
#region USING NAMESPACES
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
#endregion

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
    partial class BaseExteriorStep : BaseStep
    {
        #region CONSTRUCTOR
        /// <summary>
        /// Constructor, initializes the step
        /// </summary>
        public BaseExteriorStep()
        {
            InitializeComponent();
        }
        #endregion
    }
}
