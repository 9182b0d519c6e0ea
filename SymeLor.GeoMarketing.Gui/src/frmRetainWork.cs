using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Modal dialog that asks which objects a format command goes to.
    /// </summary>
    internal class frmRetainWork : DefaultModalFormBase
    {
        /// <summary>
        /// The object key a format command gets instead of a real key: the selected objects,
        /// all objects, or only the current one (see GuiMessages.RequestAssignKey).
        /// </summary>
        public enum RetAssignKey
        {
            ASSIGN_JUST_CURRENT = -1,
            ASSIGN_SELECTED = -2,
            ASSIGN_ALL = -3
        }
    }
}
