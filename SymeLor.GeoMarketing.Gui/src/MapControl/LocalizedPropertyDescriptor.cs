/*
 * Shows another property descriptor under a localized display name while leaving its behaviour
 * alone. The name is read from GuiManager.StringTable on each access, keyed by the prefix joined
 * to the wrapped property's name. Type, read-only state, get, set, reset and serialization all
 * pass straight to the wrapped descriptor.
 */
using System;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
    /// <summary>
    /// Wraps a property descriptor and shows the property under the text that the string table
    /// holds for the prefix followed by the property name.
    /// </summary>
    internal class LocalizedPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _Base;
        private readonly string _Prefix;

        public LocalizedPropertyDescriptor(PropertyDescriptor basePropertyDescriptor, string stringTablePrefix)
            : base(basePropertyDescriptor)
        {
            _Base = basePropertyDescriptor;
            // A null prefix becomes empty, so the key is then just the property name; for example,
            // prefix "Layer." with name "Opacity" gives "Layer.Opacity".
            _Prefix = stringTablePrefix ?? "";
        }

        public override string DisplayName
        {
            // Looked up on every read rather than cached, so the shown text follows the string
            // table's current contents.
            get { return GuiManager.StringTable.Get(_Prefix + _Base.Name); }
        }

        public override Type ComponentType
        {
            get { return _Base.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return _Base.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return _Base.PropertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return _Base.CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return _Base.GetValue(component);
        }

        public override void ResetValue(object component)
        {
            _Base.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _Base.SetValue(component, value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return _Base.ShouldSerializeValue(component);
        }
    }
}
