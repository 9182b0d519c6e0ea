/*
 * Holds an editable copy of a table element's settings. InitFrom maps a TableElement into it,
 * DeepClone copies it with fresh arrays, and MembersEqual compares two copies. The element's data
 * source mode is reduced to Statistics or Objects, and the finer object mode is carried in
 * ObjectSelectionType instead. Code that compares or writes back these settings must therefore
 * read both fields together. In Statistics mode MembersEqual ignores most of the fields.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// As a struct, plain assignment copies the array references, so two copies would share
    /// ColumnKeys and StatisticKeys; DeepClone avoids this.
    /// </summary>
    internal struct LayoutTableContentData
    {
        /// <summary>
        /// After InitFrom this is only Statistics or Objects.
        /// </summary>
        public TableDataSourceMode SourceMode;
        public string SourceLayerKey;
        public string Filter;

        /// <summary>
        /// Stays Undefined when SourceMode is Statistics.
        /// </summary>
        public LayoutTableContentControl.ObjectSelectionType ObjectSelectionType;
        public string[] ColumnKeys;

        public bool ShowStatistics;
        public bool ShowObjects;
        public int[] StatisticKeys;
        public bool ShowTitles;
        public bool RepeatsTitle;
        public bool Transposed;
        public bool AutoWrap;

        public static LayoutTableContentData InitFrom(TableElement tableElement)
        {
            LayoutTableContentData dataClass;

            dataClass = new LayoutTableContentData();

            // FilteredObjects, Visibility and every other non-statistics mode all collapse to
            // Objects here.
            if (tableElement.DataSourceMode == TableDataSourceMode.Statistics)
            {
                dataClass.SourceMode = TableDataSourceMode.Statistics;
            }
            else
            {
                dataClass.SourceMode = TableDataSourceMode.Objects;
            }
            dataClass.SourceLayerKey = tableElement.SourceLayerKey;
            dataClass.Filter = tableElement.Filter;

            dataClass.ObjectSelectionType = LayoutTableContentControl.ObjectSelectionType.Undefined;
            // The mode checks come before the object-key count. For example, a Visibility element
            // with 3 object keys gives VisibleInMap, not KeepTableObjects.
            if (tableElement.DataSourceMode != TableDataSourceMode.Statistics)
            {
                if (tableElement.DataSourceMode == TableDataSourceMode.FilteredObjects)
                {
                    dataClass.ObjectSelectionType = LayoutTableContentControl.ObjectSelectionType.FilteredByFormula;
                }
                else if (tableElement.DataSourceMode == TableDataSourceMode.Visibility)
                {
                    dataClass.ObjectSelectionType = LayoutTableContentControl.ObjectSelectionType.VisibleInMap;
                }
                else if (tableElement.ObjectKeys.Length > 0)
                {
                    // Reached only when the mode is neither FilteredObjects nor Visibility and
                    // ObjectKeys has at least one entry.
                    dataClass.ObjectSelectionType = LayoutTableContentControl.ObjectSelectionType.KeepTableObjects;
                }
                else
                {
                    // A zero-length ObjectKeys array in a plain object mode selects All.
                    dataClass.ObjectSelectionType = LayoutTableContentControl.ObjectSelectionType.All;
                }
            }
            // A null ColumnKeys stays null instead of becoming an empty array; MembersEqual treats
            // null and empty as different.
            if (tableElement.ColumnKeys != null)
            {
                // The array is copied element by element, so later edits to this data do not
                // change the element's array.
                dataClass.ColumnKeys = new string[tableElement.ColumnKeys.Length];
                for (int ii = 0; ii < tableElement.ColumnKeys.Length; ii++)
                {
                    dataClass.ColumnKeys[ii] = tableElement.ColumnKeys[ii];
                }
            }

            dataClass.ShowStatistics = tableElement.ShowStatistics;
            // Same null-preserving copy as for ColumnKeys.
            if (tableElement.StatisticKeys != null)
            {
                dataClass.StatisticKeys = new int[tableElement.StatisticKeys.Length];
                for (int ii = 0; ii < tableElement.StatisticKeys.Length; ii++)
                {
                    dataClass.StatisticKeys[ii] = tableElement.StatisticKeys[ii];
                }
            }

            dataClass.ShowObjects = tableElement.ShowObjects;
            dataClass.ShowTitles = tableElement.ShowTitles;
            dataClass.RepeatsTitle = tableElement.RepeatsTitle;
            dataClass.Transposed = tableElement.Transposed;
            dataClass.AutoWrap = tableElement.AutoWrap;

            return dataClass;
        }

        /// <summary>
        /// Both arrays get new storage and null arrays stay null. The strings inside can be shared
        /// because strings are immutable.
        /// </summary>
        public LayoutTableContentData DeepClone()
        {
            LayoutTableContentData dataClass;

            dataClass = new LayoutTableContentData();

            dataClass.SourceMode = this.SourceMode;
            dataClass.SourceLayerKey = this.SourceLayerKey;
            dataClass.Filter = this.Filter;
            dataClass.ObjectSelectionType = this.ObjectSelectionType;
            if (this.ColumnKeys != null)
            {
                dataClass.ColumnKeys = new string[this.ColumnKeys.Length];
                for (int ii = 0; ii < this.ColumnKeys.Length; ii++)
                {
                    dataClass.ColumnKeys[ii] = this.ColumnKeys[ii];
                }
            }
            dataClass.ShowStatistics = this.ShowStatistics;
            dataClass.ShowObjects = this.ShowObjects;
            if (this.StatisticKeys != null)
            {
                dataClass.StatisticKeys = new int[this.StatisticKeys.Length];
                for (int ii = 0; ii < this.StatisticKeys.Length; ii++)
                {
                    dataClass.StatisticKeys[ii] = this.StatisticKeys[ii];
                }
            }
            dataClass.ShowTitles = this.ShowTitles;
            dataClass.RepeatsTitle = this.RepeatsTitle;
            dataClass.Transposed = this.Transposed;
            dataClass.AutoWrap = this.AutoWrap;

            return dataClass;
        }

        /// <summary>
        /// When SourceMode is Statistics, only SourceMode, RepeatsTitle, Transposed and AutoWrap
        /// are compared. The layer key, columns, statistic keys and the ShowStatistics, ShowObjects
        /// and ShowTitles flags are then ignored.
        /// </summary>
        public bool MembersEqual(LayoutTableContentData other)
        {
            if (this.SourceMode != other.SourceMode)
            {
                return false;
            }
            if (this.SourceMode != TableDataSourceMode.Statistics)
            {
                if (this.SourceLayerKey != other.SourceLayerKey)
                {
                    return false;
                }
                if (this.ObjectSelectionType != other.ObjectSelectionType)
                {
                    return false;
                }
                // Filter counts only under FilteredByFormula. Two copies that differ only in
                // Filter while set to VisibleInMap compare equal.
                if (this.ObjectSelectionType == LayoutTableContentControl.ObjectSelectionType.FilteredByFormula)
                {
                    if (this.Filter != other.Filter)
                    {
                        return false;
                    }
                }
                // A null array and a zero-length array count as unequal.
                if (this.ColumnKeys == null && other.ColumnKeys != null)
                {
                    return false;
                }
                if (this.ColumnKeys != null && other.ColumnKeys == null)
                {
                    return false;
                }
                if (this.ColumnKeys != null && other.ColumnKeys != null)
                {
                    if (this.ColumnKeys.Length != other.ColumnKeys.Length)
                    {
                        return false;
                    }
                    for (int ii = 0; ii < this.ColumnKeys.Length; ii++)
                    {
                        // String != compares by value, and the loop is order-sensitive: {"a","b"}
                        // and {"b","a"} differ.
                        if (this.ColumnKeys[ii] != other.ColumnKeys[ii])
                        {
                            return false;
                        }
                    }
                }
                if (this.ShowStatistics != other.ShowStatistics)
                {
                    return false;
                }
                if (this.StatisticKeys == null && other.StatisticKeys != null)
                {
                    return false;
                }
                if (this.StatisticKeys != null && other.StatisticKeys == null)
                {
                    return false;
                }
                if (this.StatisticKeys != null && other.StatisticKeys != null)
                {
                    if (this.StatisticKeys.Length != other.StatisticKeys.Length)
                    {
                        return false;
                    }
                    // Statistic keys are compared by position, so the same keys in a different
                    // order count as a change.
                    for (int ii = 0; ii < this.StatisticKeys.Length; ii++)
                    {
                        if (this.StatisticKeys[ii] != other.StatisticKeys[ii])
                        {
                            return false;
                        }
                    }
                }
                if (this.ShowObjects != other.ShowObjects)
                {
                    return false;
                }
                if (this.ShowTitles != other.ShowTitles)
                {
                    return false;
                }
            }
            // These three flags are compared in every mode, including Statistics.
            if (this.RepeatsTitle != other.RepeatsTitle)
            {
                return false;
            }
            if (this.Transposed != other.Transposed)
            {
                return false;
            }
            if (this.AutoWrap != other.AutoWrap)
            {
                return false;
            }
            return true;
        }
    }
}
