/*
 * Lets the property grid edit a layer's label columns by handing the edit to the map control:
 * EditValue calls Raise_LabelColumnsChangeRequest for the value's layer and returns the same
 * value, so the grid assigns nothing new.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
    internal class LabelColumnsPropertyEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            LabelColumnsProperty labels = (LabelColumnsProperty)value;

            labels.MapControl.Raise_LabelColumnsChangeRequest(labels.MapLayer);

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal gives the grid's ellipsis button when an object is being edited; otherwise the
            // base style, None, offers no editor.
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.Modal;
            }

            return base.GetEditStyle(context);
        }
    }

    /// <summary>
    /// Shows and reads the minimum label distance of a map layer as a whole number.
    /// </summary>
    internal class MinimumLabelDistanceScaleConverter : Int32Converter
    {
    }
}
