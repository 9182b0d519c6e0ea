/*
 * Lets a property grid edit a map layer's quick-info columns by handing the request to the map
 * control instead of opening its own editor. EditValue raises the control's change request for the
 * property's MapLayer and returns the same object unchanged. GetEditStyle reports Modal whenever
 * an instance is present, so the grid shows an ellipsis button.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;


namespace SymeLor.GeoMarketing.Gui.MapControl
{
    internal class QuickInfoColumnsPropertyEditor : UITypeEditor
    {
        public QuickInfoColumnsPropertyEditor()
        {
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            QuickInfoColumnsProperty info = (QuickInfoColumnsProperty)value;

            info.MapControl.Raise_QuickInfoColumnsChangeRequest(info.MapLayer);

            return value;
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.Modal;
            }

            return base.GetEditStyle(context);
        }
    }
}
