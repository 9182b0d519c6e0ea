/*
 * Supplies property-grid support for map layers. A drop-down editor and a string converter both
 * offer the application's available skins plus a localized Default entry with an empty ID. Two
 * wrapper objects keep a map control and layer, and their ToString gives the summary text for
 * quick-info columns and shading. One converter shows enum members by their localized Description
 * text and parses them back, and another renders a visibility scale range as readable text. All
 * labels go through GuiManager.StringTable, so both displayed text and parsing depend on the
 * current string table.
 */
using System; using System.ComponentModel; using System.Collections.Generic; using SymeLor.GeoMarketing.Api; using SymeLor.GeoMarketing.Shared; using System.Runtime.Serialization; using System.Drawing; using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection;
namespace SymeLor.GeoMarketing.Gui.MapControl
{
    /// <summary>
    /// Drop-down editor that returns a skin ID. The three lists are parallel, so the name shown at
    /// index n belongs to the ID at index n.
    /// </summary>
    internal class SkinPropertyEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _edSvc = null;
        private List<string> _SkinIds = new List<string>();
        private List<string> _SkinNames = new List<string>();
        private List<string> _SkinDescs = new List<string>();

        public SkinPropertyEditor()
        {

            // The skin list is read once, when the editor is constructed; later changes to the
            // available skins are not picked up by this instance.
            foreach (SkinDescription skd in GuiComponentAccessor.Instance.RegioApplication.AvailableSkins)
            {
                _SkinIds.Add(skd.ID);
                _SkinNames.Add(skd.Name);
                _SkinDescs.Add(skd.Description);
            }

            // The Default entry is appended last with an empty ID, so choosing it stores "" as the
            // value.
            _SkinIds.Add("");
            _SkinNames.Add(GuiManager.StringTable.Get("Default"));
            _SkinDescs.Add(GuiManager.StringTable.Get("Default"));
        }

        /// <summary>
        /// Without a context instance, a provider or an editor service, the incoming value is
        /// returned unchanged.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {

            if (context != null && context.Instance != null && provider != null)
            {

                _edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));



                if (_edSvc != null)
                {

                    // Create a ListBox and populate it.

                    ListBox lb = new ListBox();
                    // Closing on selection change lets a single click both select an entry and end
                    // the drop-down, which DropDownControl blocks on until then.
                    lb.SelectedIndexChanged += new EventHandler(lb_SelectedIndexChanged);
                    lb.Items.AddRange(_SkinNames.ToArray());

                    // Remove the border.

                    lb.BorderStyle = BorderStyle.None;

                    // Display the control in a drop-down.

                    _edSvc.DropDownControl(lb);

                    // A selection of -1, when the drop-down closes without a click, keeps
                    // the previous value.
                    if (lb.SelectedIndex >= 0)
                        value = GetSkinOfSkinList(lb.SelectedIndex);
                    // A new list box is built and disposed for each edit, so only _edSvc carries
                    // over between calls.
                    lb.Dispose();

                }

            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.DropDown;
            }

            return base.GetEditStyle(context);
        }

        /// <summary>
        /// Runs for the selection made while DropDownControl is open and ends that blocking call.
        /// </summary>
        private void lb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_edSvc != null)
            {
                _edSvc.CloseDropDown();
            }
        }

        /// <summary>
        /// Maps a list index to its skin ID through the parallel list; a negative index gives null.
        /// </summary>
        private string GetSkinOfSkinList(int ListIndex)
        {
            if (ListIndex < 0)
            {
                return null;
            }
            return _SkinIds[ListIndex];
        }
    }

    /// <summary>
    /// Holds the map control and layer for a quick-info entry in the property grid; only its text
    /// is computed.
    /// </summary>
    internal class QuickInfoColumnsProperty
    {
        private MapLayer _MapLayer = null;
        private MapControl _MapControl = null;

        public QuickInfoColumnsProperty(MapControl mapcontrol, MapLayer maplayer)
        {
            _MapControl = mapcontrol;
            _MapLayer = maplayer;
        }

        /// <summary>
        /// Joins the display names of the quick-info columns with ";". A key missing from the layer
        /// is skipped, and a separator is only placed between names that are shown.
        /// </summary>
        public override string ToString()
        {
            string cols = "";
            for (int i = 0; i < _MapLayer.QuickInfos.Length; i++)
            {
                string key = _MapLayer.QuickInfos[i].ColumnKey;
                if (_MapLayer.Layer.Columns.Exist(key))
                {
                    if (cols.Length > 0)
                        cols += ";";

                    cols += _MapLayer.Layer.Columns[key].Name;

                }
            }

            return cols;
        }

        internal MapLayer MapLayer
        {
            get { return _MapLayer; }
        }

        internal MapControl MapControl
        {
            get { return _MapControl; }
        }

    }

    /// <summary>
    /// Holds the map control and layer for a shading entry in the property grid; its text follows
    /// the layer's active presentation.
    /// </summary>
    internal class ShadingProperty
    {
        private MapLayer _MapLayer = null;
        private MapControl _MapControl = null;

        public ShadingProperty(MapControl mapcontrol, MapLayer maplayer)
        {
            _MapControl = mapcontrol;
            _MapLayer = maplayer;

        }

        public override string ToString()
        {
            // Each presentation type maps to its own str_Presentation_ string table key. An
            // Individual presentation is shown as transparent when its Transparent flag is set,
            // and a type not listed here gives an empty string.
            switch (MapLayer.Presentations.ActivePresentation.Type)
            {
                case LayerPresentationType.Individual:
                    if (((IndividualPresentation)MapLayer.Presentations.ActivePresentation).Transparent)
                    {
                        return GuiManager.StringTable.Get("str_Presentation_Transparent");
                    }
                    return GuiManager.StringTable.Get("str_Presentation_Individual");
                case LayerPresentationType.Simple:
                    return GuiManager.StringTable.Get("str_Presentation_Simple");
                case LayerPresentationType.Prism:
                    return GuiManager.StringTable.Get("str_Presentation_Prism");
                case LayerPresentationType.Charts:
                    return GuiManager.StringTable.Get("str_Presentation_Charts");
                case LayerPresentationType.Grid:
                    return GuiManager.StringTable.Get("str_Presentation_Grid");
                case LayerPresentationType.Portfolio:
                    return GuiManager.StringTable.Get("str_Presentation_Portfolio");
                case LayerPresentationType.Characteristics:
                    return GuiManager.StringTable.Get("str_Presentation_Characteristics");
                case LayerPresentationType.Symbol:
                    return GuiManager.StringTable.Get("str_Presentation_Symbol");
                case LayerPresentationType.SymbolPortfolio:
                    return GuiManager.StringTable.Get("str_Presentation_SymbolPortfolio");
                case LayerPresentationType.DotDensity:
                    return GuiManager.StringTable.Get("str_Presentation_DotDensity");
                case LayerPresentationType.ABC:
                    return GuiManager.StringTable.Get("str_Presentation_Abc");
                case LayerPresentationType.ABCLimited:
                    return GuiManager.StringTable.Get("str_Presentation_AbcLimited");
                case LayerPresentationType.DistanceToNextLocation:
                    return GuiManager.StringTable.Get("str_Presentation_DistanceToNextLocation");
                case LayerPresentationType.DistanceToMatchedLocation:
                    return GuiManager.StringTable.Get("str_Presentation_DistanceToMatchedLocation");
                case LayerPresentationType.Radial:
                    return GuiManager.StringTable.Get("str_Presentation_Radial");
                case LayerPresentationType.MatchedRadial:
                    return GuiManager.StringTable.Get("str_Presentation_MatchedRadial");
                case LayerPresentationType.StarDistances:
                    return GuiManager.StringTable.Get("str_Presentation_StarDistances");
                case LayerPresentationType.StarCharacteristics:
                    return GuiManager.StringTable.Get("str_Presentation_StarCharacteristics");
                case LayerPresentationType.RubiniDistances:
                    return GuiManager.StringTable.Get("str_Presentation_RubiniDistances");
                case LayerPresentationType.RubiniCharacteristics:
                    return GuiManager.StringTable.Get("str_Presentation_RubiniCharacteristics");
                case LayerPresentationType.Pictogram:
                    return GuiManager.StringTable.Get("str_Presentation_Pictogram");
                case LayerPresentationType.Symbol3DPortfolio:
                    return GuiManager.StringTable.Get("str_Presentation_Symbol3DPortfolio");
                case LayerPresentationType.Stream:
                    return GuiManager.StringTable.Get("str_Presentation_Stream");
                case LayerPresentationType.Delaunay:
                    return GuiManager.StringTable.Get("str_Presentation_Delaunay");
                case LayerPresentationType.Cluster:
                    return GuiManager.StringTable.Get("str_Presentation_Cluster");
                default:
                    return "";
            }


        }

        internal MapLayer MapLayer
        {
            get { return _MapLayer; }
        }

        internal MapControl MapControl
        {
            get { return _MapControl; }
        }
    }



    /// <summary>
    /// Converts enum values to their localized Description text and back; myVal keeps the enum type
    /// for parsing.
    /// </summary>
    internal class EnumDescConverter : EnumConverter
    {
        protected Type myVal;

        public static string GetEnumDescription(Enum value)
        {
            // The member is found by its ToString name. Its Description text, or the name itself
            // when it has no Description, becomes the string table key.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            string str = attributes.Length > 0 ? attributes[0].Description : value.ToString();
            return GuiManager.StringTable.Get(str);
        }

        public static object GetEnumValue(Type value, string description)
        {

            // Each public field is checked against its localized description first and its raw
            // name second, so both displayed text and member names parse. The first match wins.
            FieldInfo[] fi = value.GetFields();

            foreach (FieldInfo field in fi)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0 && GuiManager.StringTable.Get(attributes[0].Description) == description)
                    return field.GetValue(field.Name);

                else if (field.Name == description)
                    return field.GetValue(field.Name);
            }

            // Text that matches no member comes back as the same string, not as an enum value.
            return description;
        }


        public EnumDescConverter(Type type)
            : base(type)
        {
            myVal = type;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is Enum && destinationType == typeof(string))
            {
                // Only conversions from an enum to a string use the description; all other cases
                // go to the base EnumConverter.
                return GetEnumDescription((Enum)value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is String)
            {
                return GetEnumValue(myVal, (string)value);
            }
            // An enum passed in is turned into its display text instead of being returned as it
            // is.
            if (value is Enum)
            {
                return GetEnumDescription((Enum)value);
            }


            return base.ConvertFrom(context, culture, value);
        }

    }

    /// <summary>
    /// Shows a VisibilityRange as one line of text, where a scale of 0 means no bound on that side.
    /// </summary>
    internal class VisibilityRangeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is VisibilityRange)
            {
                string ret = "";

                VisibilityRange visRange = (VisibilityRange)value;

                // The order of the tests decides the text. Both 0 gives str_Always. From 50000
                // with To 10000 gives str_Never. From 0 with To 25000 gives the str_Bis text plus
                // " 1:" and 25000. From 50000 with To 0 gives str_Ab plus " 1:" and 50000. Two
                // other values give both scales joined by str_Bis.
                if (visRange.FromScale == 0.0f && visRange.ToScale == 0.0f)
                    ret = GuiManager.StringTable.Get("str_Always");
                else if (visRange.FromScale > visRange.ToScale && visRange.FromScale != 0.0f && visRange.ToScale != 0.0f)
                    ret = GuiManager.StringTable.Get("str_Never");
                else if (visRange.FromScale == 0.0f)
                    ret = GuiManager.StringTable.Get("str_Bis") + " 1:" + Tools.NumberToString(visRange.ToScale, 0);
                else if (visRange.ToScale == 0.0f)
                    ret = GuiManager.StringTable.Get("str_Ab") + " 1:" + Tools.NumberToString(visRange.FromScale, 0);
                else
                    ret = "1:" + Tools.NumberToString(visRange.FromScale, 0) + " " + GuiManager.StringTable.Get("str_Bis") + " 1:" + Tools.NumberToString(visRange.ToScale, 0);

                return ret;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Converts between skin IDs, which are the stored values, and skin names, which are shown to
    /// the user. It builds the same parallel lists as SkinPropertyEditor, including the Default
    /// entry with an empty ID.
    /// </summary>
    internal class SkinConverter : StringConverter
    {
        private List<string> _SkinIds = new List<string>();
        private List<string> _SkinNames = new List<string>();
        private List<string> _SkinDescs = new List<string>();

        public SkinConverter()
        {
            foreach (SkinDescription skin in GuiComponentAccessor.Instance.RegioApplication.AvailableSkins)
            {
                _SkinIds.Add(skin.ID);
                _SkinNames.Add(skin.Name);
                _SkinDescs.Add(skin.Description);
            }

            _SkinIds.Add("");
            _SkinNames.Add(GuiManager.StringTable.Get("Default"));
            _SkinDescs.Add(GuiManager.StringTable.Get("Default"));
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // An empty or unknown name falls back to the localized Default name. Since that
                // entry is always in the list, the lookup below finds it and returns the ID "".
                if (((string)value).Equals("") || _SkinNames.IndexOf((string)value) < 0)
                {
                    value = GuiManager.StringTable.Get("Default");
                }
                return _SkinIds[_SkinNames.IndexOf((string)value)];
            }
            // Any non-string input becomes the empty ID, which is the Default skin.
            return "";
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // A null ID is treated as empty so that it shows as Default.
            if (value == null) value = "";

            if (value is string)
            {
                // An ID not in the list is also shown as Default. The destination type is not
                // checked, so string input always yields the name.
                if (_SkinIds.IndexOf((string)value) < 0)
                {
                    value = "";
                }
                return _SkinNames[_SkinIds.IndexOf((string)value)];
            }
            // Values that are not strings display as empty text.
            return "";
        }

    }

}
