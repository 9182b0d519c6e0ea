using System;
using System.Xml.Serialization;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description type for creating Rubini characteristics maps.
    /// </summary>
    [Serializable]
    public struct RubiniCharacteristicsPresentationDescription
    {

        #region Public Variables

        /// <summary>
        /// Location layer you want to make the presentation.
        /// </summary>
        public string LocationLayerKey;

        /// <summary>
        /// Column you want to create the presentation on. Must be of an allowable data type
        /// for the presentation type as described by the APIs of this class.
        /// 
        /// Can be "-1" to use total argument values.
        /// </summary>
        public string GroupColumnKey;

        /// <summary>
        /// If not the same layer is used to match the both ArgumentValues and the infoColumnKey values, specify this key
        /// as a location layer key to use this layer for matching.
        /// 
        /// If not empty, then you must also specify LocationMatchColumnKey.
        /// </summary>
        public string LocationGroupColumnKey;

        /// <summary>
        /// If the Object fed to the FormatPresentation function is an array, here is a corresponding array
        /// of label strings to use for the map legend.
        /// </summary>
        public object[] Values;

        /// <summary>
        /// Pens used to draw the lines.
        /// </summary>
        public RgPen[] Pens;
        
        /// <summary>
        /// If true, then outlines are drawn on the object that the spike goes underneath.
        /// </summary>
        public bool DrawObjectOutlines;

        /// <summary>
        /// Height of the spikes if the map is 3D. This ignored if the map is not 3D.
        /// </summary>
        public float Height3D;

        /// <summary>
        /// Title string for the legend.
        /// </summary>
        public string LegendTitle;

        /// <summary>
        /// Subtitle string for the legend.
        /// </summary>
        public string LegendSubtitle;

        /// <summary>
        /// Optional legend range strings. You must set DrawLegend to true
        /// for these strings to take effect. rStrings must be
        /// the same length as the number of records to display. If any element
        /// is null then a default method will insert a string describing the range.
        /// </summary>
        public string[] LegendRangeStrings;

        /// <summary>
        /// System will create ranges for you legend.
        /// </summary>
        public bool UseDefaultLegendText;

        /// <summary>
        /// Show the number of objects for each legend item.
        /// </summary>
        public bool ShowLegendObjectCounts;

        /// <summary>
        /// Number of columns to use in the legend.
        /// </summary>
        public int LegendColumns;

        #region Legend Formatting

        /// <summary>
        /// Note: As of 3.5, these members are obsolete.
        /// 
        /// Set formatting directly on MapLegendElement.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        /// <summary>
        /// Note: As of 3.5, these members are obsolete.
        /// 
        /// Set formatting directly on MapLegendElement.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        /// <summary>
        /// Note: As of 3.5, these members are obsolete.
        /// 
        /// Set formatting directly on MapLegendElement.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendRangeStringsFont;

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the starting settings that DeepClone also begins from. The arrays start empty
        /// rather than null, so Equals can walk them without a null branch.
        /// </summary>
        public static RubiniCharacteristicsPresentationDescription CreateDefault()
        {
            RubiniCharacteristicsPresentationDescription d = new RubiniCharacteristicsPresentationDescription();
            d.LocationLayerKey = "";
            // These keys are strings, not numbers. Equals compares them as ordinal text, so two
            // keys must be spelled exactly alike to match.
            d.GroupColumnKey = "-2147483648";
            d.LocationGroupColumnKey = "-2147483648";
            d.Values = new object[0];
            d.Pens = new RgPen[0];
            d.DrawObjectOutlines = true;
            d.Height3D = 0f;
            d.LegendTitle = "";
            d.LegendSubtitle = "";
            d.LegendRangeStrings = new string[0];
            d.UseDefaultLegendText = true;
            // Unlike the distance descriptions, object counts are shown in the legend by default.
            d.ShowLegendObjectCounts = true;
            d.LegendColumns = 1;

            // The obsolete fonts are still filled in for readers of these fields. The title is the
            // largest and the range strings the smallest: 12, 10 and 8.
            d.LegendTitleFont = new RgFont();
            d.LegendSubtitleFont = new RgFont();
            d.LegendRangeStringsFont = new RgFont();

            d.LegendTitleFont.Size = 12f;
            d.LegendSubtitleFont.Size = 10f;
            d.LegendRangeStringsFont.Size = 8f;

            return (d);
        }

        /// <summary>
        /// Assigning this struct copies only the references to Pens and LegendRangeStrings, so both
        /// instances would share those arrays. This method builds new arrays for them. Any field
        /// not assigned below keeps the value CreateDefault gave it.
        /// </summary>
        public RubiniCharacteristicsPresentationDescription DeepClone()
        {
            RubiniCharacteristicsPresentationDescription n = RubiniCharacteristicsPresentationDescription.CreateDefault();
            n.LocationLayerKey = LocationLayerKey;
            n.GroupColumnKey = GroupColumnKey;
            n.LocationGroupColumnKey = LocationGroupColumnKey;
            if (Values != null) { n.Values = (object[])Values.Clone(); }
            if (Pens != null)
            {
                n.Pens = new RgPen[Pens.Length];
                for (int i = 0; i < n.Pens.Length; i++)
                {
                    // Each pen goes through its own DeepClone, so the new array holds elements
                    // produced by RgPen.DeepClone rather than the elements of this array.
                    n.Pens[i] = Pens[i].DeepClone();
                }
            }
            n.DrawObjectOutlines = DrawObjectOutlines;
            n.Height3D = Height3D;
            n.LegendTitle = LegendTitle;
            n.LegendSubtitle = LegendSubtitle;
            if (LegendRangeStrings != null)
            {
                n.LegendRangeStrings = new string[LegendRangeStrings.Length];
                for (int i = 0; i < n.LegendRangeStrings.Length; i++)
                {
                    // Strings are immutable, so copying the references gives an independent array.
                    n.LegendRangeStrings[i] = LegendRangeStrings[i];
                }
            }
            n.UseDefaultLegendText = UseDefaultLegendText;
            n.ShowLegendObjectCounts = ShowLegendObjectCounts;
            n.LegendColumns = LegendColumns;
            return (n);
        }

        #endregion

        #region Equals

        /// <summary>
        /// Both operators go through the typed Equals, so they always give the same answer as that
        /// method.
        /// </summary>
        public static bool operator ==(RubiniCharacteristicsPresentationDescription left, RubiniCharacteristicsPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RubiniCharacteristicsPresentationDescription left, RubiniCharacteristicsPresentationDescription right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return LegendTitle == null ? 0 : LegendTitle.GetHashCode();
        }

        /// <summary>
        /// Null or a boxed value of any other type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RubiniCharacteristicsPresentationDescription))
            {
                return (false);
            }
            return (Equals((RubiniCharacteristicsPresentationDescription)obj));
        }

        /// <summary>
        /// Comparison stops at the first field that differs. A null Pens array equals only another
        /// null array. Pens are compared element by element in index order, so the same pens in a
        /// different order are unequal.
        /// </summary>
        public bool Equals(RubiniCharacteristicsPresentationDescription other)
        {
            if (LocationLayerKey != other.LocationLayerKey) { return (false); }
            if (GroupColumnKey != other.GroupColumnKey) { return (false); }
            if (LocationGroupColumnKey != other.LocationGroupColumnKey) { return (false); }
            if (Pens == null && other.Pens != null) { return (false); }
            if (Pens != null && other.Pens == null) { return (false); }
            if (Pens != null && other.Pens != null)
            {
                if (Pens.Length != other.Pens.Length) { return (false); }
                for (int i = 0; i < Pens.Length; i++)
                {
                    if (!Pens[i].MembersEqual(other.Pens[i])) { return (false); }
                }
            }
            if (DrawObjectOutlines != other.DrawObjectOutlines) { return (false); }
            // This is a plain float comparison. A NaN height is therefore unequal to every value,
            // including its own copy.
            if (Height3D != other.Height3D) { return (false); }
            if (LegendTitle != other.LegendTitle) { return (false); }
            if (LegendSubtitle != other.LegendSubtitle) { return (false); }
            if (LegendRangeStrings == null && other.LegendRangeStrings != null) { return (false); }
            if (LegendRangeStrings != null && other.LegendRangeStrings == null) { return (false); }
            if (LegendRangeStrings != null && other.LegendRangeStrings != null)
            {
                if (LegendRangeStrings.Length != other.LegendRangeStrings.Length) { return (false); }
                for (int i = 0; i < LegendRangeStrings.Length; i++)
                {
                    if (LegendRangeStrings[i] != other.LegendRangeStrings[i]) { return (false); }
                }
            }
            if (UseDefaultLegendText != other.UseDefaultLegendText) { return (false); }
            if (ShowLegendObjectCounts != other.ShowLegendObjectCounts) { return (false); }
            if (LegendColumns != other.LegendColumns) { return (false); }
            return (true);
        }

        #endregion
    }
}
