/*
 * Holds a tool's integer state, optional default tooltip text and a free payload; since the class
 * is Serializable, Data must be serializable too.
 */
using System;

namespace SymeLor.GeoMarketing.Gui
{
    //Each tool will hold a ToolTag property
    [Serializable]
    class ToolTag
    {
        public int ToolState;
        public string DefaultTooltipText;
        public object Data;
        public ToolTag(int state, object data)
        {
            ToolState = state;
            Data = data;
        }
        public ToolTag(int state)
        {
            ToolState = state;
            Data = null;
        }
    }
}
