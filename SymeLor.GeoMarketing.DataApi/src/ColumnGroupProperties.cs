/*
 * Holds the metadata of a named group of layer columns (key, name, color, unit, description,
 * object names, and the allowed and chosen chart and report types) and computes per-column
 * statistics over a chosen set of layer objects. The metadata travels through a "group" XML
 * element: SaveToXml writes it and the XmlTextReader constructor reads it back. The static
 * GetGroupProperties and SaveToLayer move a whole set of groups in and out of the layer metadata
 * entry "LayerGroupData", and attach columns by their "ColumnGroupDataKey" metadata. Statistics
 * are cached lazily: FillWithData stores the object keys and clears every cache, and each
 * statistic property computes its array on first read, indexed like ColumnKeys. Layer must be set
 * before any statistic is read.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using System.IO;
using System.Xml;

namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// Describes a group of columns together with metadata (color, name, ...)
    /// </summary>
    internal class ColumnGroupProperties : ICloneable
    {
        // Metadata
        private Color _GroupColor = Color.Green;

        /// <summary>
        /// Color to be used in map rendering
        /// </summary>
        public Color GroupColor
        {
            get { return _GroupColor; }
            set { _GroupColor = value; }
        }

        private string _GroupName = "";

        /// <summary>
        /// Description of data in group
        /// </summary>
        public string GroupName
        {
            get { return _GroupName; }
            set { _GroupName = value; }
        }

        /// <summary>
        /// Backing field for GroupKey; GetGroupProperties compares it with each column's
        /// ColumnGroupDataKey metadata to decide which columns join this group.
        /// </summary>
        private string _GroupKey = "";
        /// <summary>
        /// Context layer the column data is read from
        /// </summary>
        public SymeLor.GeoMarketing.Api.Layer Layer
        {
            // Returns the same layer object that every statistic calculation reads values, areas
            // and column info from, and that wraps those reads in transactions.
            get
            {
                return this._Layer;
            }
            set
            {
                this._Layer = value;
            }
        }
        /// <summary>
        /// Key of group. Must be unique for group
        /// </summary>
        public string GroupKey
        {
            get { return _GroupKey; }
            set { _GroupKey = value; }
        }

        /// <summary>
        /// Kept as separate parts; SaveToXml joins them with '#' and the XML constructor splits
        /// them on '#' again.
        /// </summary>
        private string[] _GroupDescription = new string[] { };

        /// <summary>
        /// Description of data in group
        /// </summary>
        public string[] GroupDescription
        {
            get { return _GroupDescription; }
            set { _GroupDescription = value; }
        }

        private string _GroupUnit = "";

        /// <summary>
        /// Unit of data in group
        /// </summary>
        public string GroupUnit
        {
            get 
            {
                // GetAttribute gives null for a missing "unit" attribute, so null is turned into
                // an empty string here and callers always receive a string.
                if (_GroupUnit == null)
                    _GroupUnit = "";
                return _GroupUnit; 
            }
            set { _GroupUnit = value; }
        }

        private string[] _ObjectNames = null;

        /// <summary>
        /// Which objects are defined 
        /// ObjectNames[0] = Text to defin the users, ObjectNames[1] = official term, ie. Customers "#" Absatzgebiete
        /// </summary>
        public string[] ObjectNames
        {
            get
            {
                // A null value is replaced by two empty strings, so the getter never returns null
                // and SaveToXml can always read entries [0] and [1].
                if (_ObjectNames == null)
                    _ObjectNames = new string[] { "", "" };
                return _ObjectNames;
            }
            set { _ObjectNames = value; }
        }

        private ColumnGroupChartType _ChartType = ColumnGroupChartType.Bar;
        /// <summary>
        /// Type of chart. Must be one of AllowedChartTypes.
        /// </summary>
        public ColumnGroupChartType ChartType
        {
            get { return _ChartType; }
            set 
            {
                // Array.IndexOf returns -1 for a value not in AllowedChartTypes. For example, with
                // allowed types Bar and Quantile, setting Pie throws ArgumentException and the old
                // chart type is kept.
                if (Array.IndexOf<ColumnGroupChartType>(this.AllowedChartTypes, value) >= 0)
                    _ChartType = value;
                else
                    throw new ArgumentException("Type not allowed");
            }
        }

        /// <summary>
        /// Default list with five types; the XML constructor replaces it with whatever the
        /// "allowedChartTypes" attribute lists.
        /// </summary>
        private ColumnGroupChartType[] _AllowedChartTypes = new ColumnGroupChartType[] {ColumnGroupChartType.Bar, ColumnGroupChartType.Deviation, ColumnGroupChartType.Distribution, ColumnGroupChartType.Pie, ColumnGroupChartType.Quantile };
        /// <summary>
        /// Which kind of charts are allowed for this group
        /// </summary>
        public ColumnGroupChartType[] AllowedChartTypes
        {
            get { return _AllowedChartTypes; }
            set { _AllowedChartTypes = value; }
        }

        private ColumnGroupReportType _ReportType = ColumnGroupReportType.Statistics;
        /// <summary>
        /// Type of report. Must be one of AllowedReportTypes.
        /// </summary>
        public ColumnGroupReportType ReportType
        {
            get { return _ReportType; }
            set
            {
                // Same check as ChartType: a report type missing from AllowedReportTypes throws
                // ArgumentException and the current value is kept.
                if (Array.IndexOf<ColumnGroupReportType>(this.AllowedReportTypes, value) >= 0)
                    _ReportType = value;
                else
                    throw new ArgumentException("Type not allowed");
            }
        }

        /// <summary>
        /// Default list with three report types; the XML constructor replaces it with the
        /// "allowedReportTypes" attribute when that is present.
        /// </summary>
        private ColumnGroupReportType[] _AllowedReportTypes = new ColumnGroupReportType[] { ColumnGroupReportType.Distribution, ColumnGroupReportType.Ranges, ColumnGroupReportType.Statistics };

        /// <summary>
        /// Which kind of reports are allowed for this group
        /// </summary>
        public ColumnGroupReportType[] AllowedReportTypes
        {
            get { return _AllowedReportTypes; }
            set { _AllowedReportTypes = value; }
        }

        private bool _ShowInStatistics = true;
        /// <summary>
        /// Attribute value that states whether this group should be visible in statistic reports
        /// </summary>
        public bool ShowInStatistics
        {
            get { return _ShowInStatistics; }
            set { _ShowInStatistics = value; }
        }

        private bool _ShowInCharts = true;
        /// <summary>
        /// Attribute value that states whether this group should be visible in charts
        /// </summary>
        public bool ShowInCharts
        {
            get { return _ShowInCharts; }
            set { _ShowInCharts = value; }
        }

        // dynamic props and data
        private List<string> _ColumnKeys = new List<string>();
        /// <summary>
        /// Returns all column keys of all columns in the group
        /// </summary>
        public string[] ColumnKeys
        {
            get
            {
                // ToArray builds a new array on each call, so changing the result does not change
                // the group; columns are changed only through AddColumn and ResetColumns.
                return _ColumnKeys.ToArray();
            }
        }
        /// <summary>
        /// Parallel to _ColumnKeys: entry i is the display name of the column with key i.
        /// </summary>
        private List<string> _ColumnNames = new List<string>();

        /// <summary>
        /// Gets all column names of all columns in the group
        /// </summary>
        public string[] ColumnNames
        {
            get
            {
                return _ColumnNames.ToArray();
            }
        }
        /// <summary>
        /// Parallel to _ColumnKeys: entry i is the description of the column with key i.
        /// </summary>
        private List<string> _ColumnDescriptions = new List<string>();
        /// <summary>
        /// Gets all column descriptions of all columns in the group
        /// </summary>
        public string[] ColumnDescriptions
        {
            get
            {
                return _ColumnDescriptions.ToArray();
            }
        }
        /// <summary>
        /// Keys of the layer objects the statistics cover. FillWithData sets them, and each
        /// calculation maps them to row indices with GetObjectIndex. The array starts empty, so
        /// statistics read before FillWithData cover no objects.
        /// </summary>
        private int[] _ObjectKeys = new int[] { };
        
        //values to be used in formattings
        public int[] Decimals = new int[] { };

        // dynamic props and data
        ///<summary>
        /// Context layer. Set during object creation and used to read column data from.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Layer _Layer;

        /// <summary>
        /// Lazy caches, one entry per column in ColumnKeys order; null means not yet computed, and
        /// FillWithData sets every cache back to null.
        /// </summary>
        private double[] _Sums;
        private double[] _Mins;
        private double[] _Maxs;
        private double[] _Avgs;
        private double[] _Density;
        private double[] _Medians;
        private double[] _PercentageOfGroup;
        private double[] _PercentageOfColumn;
        private double[] _StandardDeviationAbs;
        private double[] _StandardDeviationRel;
        private double[] _Quantil25;
        private double[] _Quantil75;
        /// <summary>
        /// One array per column that pairs the text of each characteristic value with the number of
        /// selected objects that hold it.
        /// </summary>
        private KeyValuePair<string, int>[][] _Distributions;
        /// <summary>
        /// One array of nine ranges per column, each range paired with the number of selected
        /// objects that fall in it.
        /// </summary>
        private KeyValuePair<Range, int>[][] _Ranges;

        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Avgs
        {
            get
            {
                // Sums, Mins, Maxs and Avgs are all filled by the same GetSumMinMaxAvg call, so
                // reading any one of them computes all four.
                if (_Avgs == null)
                {
                    this.GetSumMinMaxAvg();
                }
                return _Avgs;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Sums
        {
            get
            {
                if (_Sums == null)
                {
                    this.GetSumMinMaxAvg();
                }
                return _Sums;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Mins
        {
            get
            {
                if (_Mins == null)
                {
                    this.GetSumMinMaxAvg();
                }
                return _Mins;
            }
        }
        public KeyValuePair<string, int>[][] Distributions
        {
            get
            {
                // Computed on first read by GetDistributions and then served from the cache until
                // FillWithData clears it.
                if (_Distributions == null)
                    this.GetDistributions();

                return _Distributions;
            }
        }

        public KeyValuePair<Range, int>[][] Ranges
        {
            get
            {
                // Computed on first read by GetRanges, which in turn needs Mins and Maxs and may
                // compute them first.
                if (_Ranges == null)
                    this.GetRanges();

                return _Ranges;
            }
        }

        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Maxs
        {
            get
            {
                if (_Maxs == null)
                {
                    this.GetSumMinMaxAvg();
                }
                return _Maxs;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Density
        {
            get
            {
                if (_Density == null)
                {
                    // GetDensity reads Sums, so this first read may also trigger GetSumMinMaxAvg.
                    this.GetDensity();
                }

                return _Density;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Medians
        {
            get
            {
                if (_Medians == null)
                {
                    // Medians, Quantil25 and Quantil75 are produced together by one pass of
                    // GetMedians.
                    this.GetMedians();
                }

                return _Medians;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] PercentageOfGroup
        {
            get
            {
                if (_PercentageOfGroup == null)
                {
                    this.GetPercentageOfGroup();
                }

                return _PercentageOfGroup;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] PercentageOfColumn
        {
            get
            {
                if (_PercentageOfColumn == null)
                {
                    this.GetPercentageOfColumn();
                }

                return _PercentageOfColumn;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] StandardDeviationAbs
        {
            get
            {
                if (_StandardDeviationAbs == null)
                {
                    // StandardDeviationAbs and StandardDeviationRel are produced together by
                    // GetStandardDeviation.
                    this.GetStandardDeviation();
                }

                return _StandardDeviationAbs;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] StandardDeviationRel
        {
            get
            {
                if (_StandardDeviationRel == null)
                {
                    this.GetStandardDeviation();
                }

                return _StandardDeviationRel;
            }
        }

        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Quantil25
        {
            get
            {
                if (_Quantil25 == null)
                {
                    this.GetMedians();
                }

                return _Quantil25;
            }
        }
        /// <summary>
        /// Returns all summary values of all columns of the group. Order is equal to "ColumnKeys".
        /// </summary>
        public double[] Quantil75
        {
            get
            {
                if (_Quantil75 == null)
                {
                    this.GetMedians();
                }

                return _Quantil75;
            }
        }

        /// <summary>
        /// Initializes a ColumnGroupProperties object
        /// </summary>
        /// <param name="color">Rendering color</param>
        /// <param name="Name">Name of group</param>
        /// <param name="Key">Key</param>
        /// <param name="description">Description of group data</param>
        /// <param name="unit">Unit of group data</param>
        public ColumnGroupProperties(Color color, string Name, string Key, string[] description, string unit)
        {
            // Values are assigned through the properties, so a null unit is later read back as an
            // empty string by the GroupUnit getter.
            this.GroupColor = color;
            this.GroupName = Name;
            this.GroupKey = Key;
            this.GroupDescription = description;
            this.GroupUnit = unit;
        }

        /// <summary>
        /// Initializes a ColumnGroupProperties object from XmlReader. The reader is placed at a group element.
        /// </summary>
        /// <param name="reader">Reader, placed at a group element</param>
        public ColumnGroupProperties(XmlTextReader reader)
        {
            try
            {
                // Each attribute is read in its own try block. A missing or malformed attribute
                // leaves only that member at its default, and the remaining attributes are still
                // read.
                this.GroupKey = reader.GetAttribute("key");
            }
            catch { }
            try
            {
                this.GroupName = reader.GetAttribute("name");
            }
            catch { }
            try
            {
                // When the attribute is missing, GetAttribute returns null and Split throws, so
                // the default list is kept. Names that Enum.Parse rejects become None:
                // "Bar;Pie;Foo" yields Bar, Pie, None.
                string[] types = reader.GetAttribute("allowedChartTypes").Split(new char[] { ';' });
                this._AllowedChartTypes = new ColumnGroupChartType[types.Length];
                for (int i = 0; i < types.Length; i++)
                {
                    try
                    {
                        this._AllowedChartTypes[i] = (ColumnGroupChartType)Enum.Parse(typeof(ColumnGroupChartType), types[i]);
                    }
                    catch
                    {
                        this._AllowedChartTypes[i] = ColumnGroupChartType.None;
                    }
                }
            }
            catch { }
            try
            {
                // Same parsing as for chart types: a missing attribute keeps the default list, and
                // unknown names become ColumnGroupReportType.None.
                string[] types = reader.GetAttribute("allowedReportTypes").Split(new char[] { ';' });
                this._AllowedReportTypes = new ColumnGroupReportType[types.Length];
                for (int i = 0; i < types.Length; i++)
                {
                    try
                    {
                        this._AllowedReportTypes[i] = (ColumnGroupReportType)Enum.Parse(typeof(ColumnGroupReportType), types[i]);
                    }
                    catch
                    {
                        this._AllowedReportTypes[i] = ColumnGroupReportType.None;
                    }
                }
            }
            catch { }
            try
            {
                string type = reader.GetAttribute("chartType");
                if (type != null)
                {
                    try
                    {
                        // Assigned through the ChartType property, so the value must be in the
                        // allowed list parsed above; that is why the allowed types are read first.
                        // A type outside the list throws, the exception is caught, and the
                        // previous chart type remains.
                        this.ChartType = (ColumnGroupChartType)Enum.Parse(typeof(ColumnGroupChartType), type);
                    }
                    catch
                    {
                    }
                }
            }
            catch { }
            try
            {
                string type = reader.GetAttribute("reportType");
                if (type != null)
                {
                    try
                    {
                        // Assigned to the backing field, not the ReportType property, so no check
                        // against AllowedReportTypes runs here.
                        this._ReportType = (ColumnGroupReportType)Enum.Parse(typeof(ColumnGroupReportType), type);
                    }
                    catch
                    {
                    }
                }
            }
            catch { }
            try
            {
                // The element's own text is split on '#' first, and the "description" attribute
                // below replaces it when present. The three color components are parsed before
                // GroupColor is assigned, so a missing or non-integer r, g or b leaves the default
                // green color.
                GroupDescription = reader.Value.Split(new char[] { '#' });
                GroupColor = Color.FromArgb(int.Parse(reader.GetAttribute("r")), int.Parse(reader.GetAttribute("g")), int.Parse(reader.GetAttribute("b")));
            }
            catch { }
            try
            {
                string desc = reader.GetAttribute("description");
                if (desc != null)
                {
                    GroupDescription = desc.Split(new char[] { '#' });
                }
            }
            catch { }
            try
            {
                // May store null for a missing attribute; the GroupUnit getter turns that into an
                // empty string.
                GroupUnit = reader.GetAttribute("unit");
            }
            catch { }
            try
            {
                string[] split;
                string temp = reader.GetAttribute("object");
                // "Customers#Areas" gives {"Customers", "Areas"}, and any text after a second '#'
                // is dropped; "Stores" gives {"Stores", "Stores"}. A missing attribute makes
                // Contains throw, the exception is caught, and ObjectNames falls back to two empty
                // strings.
                if (temp.Contains("#"))
                {
                    split = temp.Split(new char[] { '#' });
                    this.ObjectNames = new string[] { split[0], split[1] };
                }
                else
                {
                    this.ObjectNames = new string[] { temp, temp };
                }
            }
            catch { }
        }


        public override string ToString()
        {
            return GroupName;
        }
        /// <summary>
        /// Appends a new column to the group
        /// </summary>
        /// <param name="columnKey">Key of column</param>
        /// <param name="columnName">Name of column</param>
        /// <param name="columnDescription">Desription of column</param>
        public void AddColumn(string columnKey, string columnName, string columnDescription)
        {
            // The three lists grow together, so index i names the same column in ColumnKeys,
            // ColumnNames, ColumnDescriptions and every statistic array. Duplicate keys are
            // accepted, and cached statistics are not cleared here; FillWithData does that.
            this._ColumnKeys.Add(columnKey);
            this._ColumnNames.Add(columnName);
            this._ColumnDescriptions.Add(columnDescription);
        }

        /// <summary>
        /// Removes all columns from group
        /// </summary>
        public void ResetColumns()
        {
            // Only the column lists are emptied; cached statistics stay until FillWithData clears
            // them.
            this._ColumnKeys.Clear();
            this._ColumnNames.Clear();
            this._ColumnDescriptions.Clear();
        }

        /// <summary>
        /// Writes the group metadata to a XmlTextWriter
        /// </summary>
        /// <param name="writer">Writer to be used</param>
        public void SaveToXml(XmlTextWriter writer)
        {
            // The attribute names match those the XmlTextReader constructor reads, so the output
            // parses back into the same metadata. The "version" attribute is written, but the
            // constructor does not read it.
            writer.WriteStartElement("group");
            writer.WriteAttributeString("version", "1.0");
            writer.WriteAttributeString("key", this.GroupKey);
            writer.WriteAttributeString("name", this.GroupName);
            writer.WriteAttributeString("r", this.GroupColor.R.ToString());
            writer.WriteAttributeString("g", this.GroupColor.G.ToString());
            writer.WriteAttributeString("b", this.GroupColor.B.ToString());
            writer.WriteAttributeString("chartType", this._ChartType.ToString());
            writer.WriteAttributeString("reportType", this._ReportType.ToString());
            // Allowed types Bar and Pie become "Bar;Pie", with no trailing separator; this is the
            // form the constructor splits on ';'.
            string types = "";
            for (int i = 0; i < this._AllowedChartTypes.Length; i++)
            {
                types += this._AllowedChartTypes[i].ToString();
                if (i < this._AllowedChartTypes.Length - 1)
                {
                    types += ";";
                }
            }
            writer.WriteAttributeString("allowedChartTypes", types);

            types = "";
            for (int i = 0; i < this._AllowedReportTypes.Length; i++)
            {
                types += this._AllowedReportTypes[i].ToString();
                if (i < this._AllowedReportTypes.Length - 1)
                {
                    types += ";";
                }
            }
            writer.WriteAttributeString("allowedReportTypes", types);
            StringBuilder description = new StringBuilder();
            // Joins the description parts with '#' and no trailing separator: {"a", "b", "c"}
            // gives "a#b#c", and an empty array gives an empty attribute.
            for (int i = 0; i < this.GroupDescription.Length - 1; i++)
            {
                description.Append(this.GroupDescription[i]);
                description.Append("#");
            }
            if (this.GroupDescription.Length > 0)
            {
                description.Append(this.GroupDescription[this.GroupDescription.Length - 1]);
            }
            writer.WriteAttributeString("description", description.ToString());
            writer.WriteAttributeString("unit", this.GroupUnit == null ? "" : this.GroupUnit.ToString());
            // The ObjectNames getter never returns null, so in practice the two object names are
            // always written as first#second.
            writer.WriteAttributeString("object", this.ObjectNames == null ? "" : this.ObjectNames[0] + "#" + this.ObjectNames[1]);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads all data of given objects from attached layer
        /// </summary>
        /// <param name="objectKeys">List of objects to read</param>
        public void FillWithData(int[] objectKeys)
        {
            // The array reference is stored, not copied, so later changes to the caller's array
            // change what the lazy calculations read.
            this._ObjectKeys = objectKeys;
            // One entry per column: 0 for integer columns, the layer's DecimalPlaces for other
            // non-text columns, and the default 0 for text columns.
            this.Decimals = new int[this.ColumnKeys.Length];
            for (int i = 0; i < this.ColumnKeys.Length; i++)
            {
                if (this.Layer.Columns[this.ColumnKeys[i]].Type != Api.LayerColumnType.Text)
                    if (this.Layer.Columns[this.ColumnKeys[i]].Type == Api.LayerColumnType.Integer )
                        this.Decimals[i] = 0;
                    else
                        this.Decimals[i] = this.Layer.Columns[this.ColumnKeys[i]].DecimalPlaces;
            }
            // Every cache is cleared so that the next property read recomputes against the new
            // objects; a cache left out of this list would keep returning results for the previous
            // selection.
            this._Sums = null;
            this._Maxs = null;
            this._Mins = null;
            this._Avgs = null;
            this._Density = null;
            this._Distributions = null;
            this._Medians = null;
            this._PercentageOfColumn = null;
            this._PercentageOfGroup = null;
            this._Quantil25 = null;
            this._Quantil75 = null;
            this._Ranges = null;
            this._StandardDeviationAbs = null;
            this._StandardDeviationRel = null;
        }

        /// <summary>
        /// For each column, reads every selected object's value, keeps only int and double values,
        /// and sorts them. It then takes the median and the 25% and 75% quantiles by linear
        /// interpolation between sorted positions. A column with no numeric values gets 0 for all
        /// three.
        /// </summary>
        private void GetMedians()
        {
            if (this._Medians == null)
            {
                int prog = 0;
                if (this._ObjectKeys != null)
                {
                    prog += this._ObjectKeys.Length;
                }
                // The progress maximum is the object count, and one step is raised for each object
                // in each column.
                Progress progress = new Progress("Progress_CalculateMedian", 0, prog, 0);
                progress.Value = 0;
                try
                {
                    // The reads run inside a layer transaction; on any exception it is rolled back
                    // and the exception is rethrown to the caller.
                    this._Layer.StartTransaction();
                    this._Layer.Application.Raise_ProgressStart(progress);
                    this._Medians = new double[this.ColumnKeys.Length];
                    this._Quantil25 = new double[this.ColumnKeys.Length];
                    this._Quantil75 = new double[this.ColumnKeys.Length];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        List<double> values = new List<double>();
                        for (int j = 0; j < this._ObjectKeys.Length; j++)
                        {
                            object val = this._Layer.GetValue(this._Layer.GetObjectIndex(this._ObjectKeys[j]), this._Layer.Columns[this.ColumnKeys[i]].Index);
                            if (val is int)
                            {
                                values.Add((double)(int)val);
                            }
                            else if (val is double)
                            {
                                values.Add((double)val);
                            }
                            progress.Value++;
                            this._Layer.Application.Raise_ProgressStep(progress);
                        }
                        values.Sort();
                        if (values.Count > 0)
                        {
                            if (values.Count % 2 == 0)
                            {
                                // Wir haben eine gerade Anzahl an Werten
                                this._Medians[i] = (values[values.Count / 2 - 1] + values[values.Count / 2]) / 2.0;
                            }
                            else
                            {
                                // Wir haben eine ungerade Anzahl an Werten
                                this._Medians[i] = values[values.Count / 2];
                            }
                            // Positions are (n - 1)/4 and 3(n - 1)/4 in the sorted list. With n =
                            // 5 they are 1 and 3, so the values at those indices are taken. With n
                            // = 6 they are 1.25 and 3.75, giving Q25 = 0.75*v[1] + 0.25*v[2] and
                            // Q75 = 0.25*v[3] + 0.75*v[4].
                            double pos25 = (values.Count - 1) / 4f;
                            double pos75 = (values.Count - 1) / 4f * 3f;
                            double pos25upc = Math.Ceiling(pos25) - pos25;
                            double pos25upf = pos25 - Math.Floor(pos25);
                            double pos75upc = Math.Ceiling(pos75) - pos75;
                            double pos75upf = pos75 - Math.Floor(pos75);
                            // Only pos25 is tested: pos25 is a multiple of 0.25 and pos75 is three
                            // times it, so pos75 is a whole number exactly when pos25 is.
                            if (pos25upc == 0)
                            {
                                _Quantil25[i] = values[(int)pos25];
                                _Quantil75[i] = values[(int)pos75];
                            }
                            else
                            {
                                // The distance to the ceiling weights the lower neighbor and the
                                // distance to the floor weights the upper one, so the value whose
                                // index is closer to the position counts more.
                                _Quantil25[i] = values[(int)(Math.Floor(pos25))] * pos25upc + values[(int)(Math.Ceiling(pos25))] * pos25upf;
                                _Quantil75[i] = values[(int)(Math.Floor(pos75))] * pos75upc + values[(int)(Math.Ceiling(pos75))] * pos75upf;
                            }
                        }
                        else
                        {
                            this._Medians[i] = 0;
                            _Quantil25[i] = 0;
                            _Quantil75[i] = 0;
                        }
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }
        /// <summary>
        /// Adds up the geographic area of all selected objects, then divides each column's sum by
        /// that total. A sum of 5000 over an area of 250 gives 20.
        /// </summary>
        private void GetDensity()
        {
            if (this._Density == null)
            {
                int prog = 0;
                if (this._ObjectKeys != null)
                {
                    prog += this._ObjectKeys.Length;
                }
                Progress progress = new Progress("Progress_CalculateDensity", 0, prog, 0);
                progress.Value = 0;
                try
                {
                    this._Layer.StartTransaction();
                    this._Density = new double[this.ColumnKeys.Length];
                    double area = 0;
                    for (int i = 0; i < this._ObjectKeys.Length; i++)
                    {
                        // Each key is mapped to the layer's row index before its area is read.
                        area += this._Layer.GetGeoArea(this._Layer.GetObjectIndex(this._ObjectKeys[i]));
                        progress.Value++;
                        this._Layer.Application.Raise_ProgressStep(progress);
                    }
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        // Sums is read through its lazy getter, so GetSumMinMaxAvg may run here
                        // while this method's transaction is open.
                        this._Density[i] = this.Sums[i] / area;
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// Expresses each column's sum as a percentage of the total over all columns in the group:
        /// sums 30 and 90 give 25 and 75. Only the cached Sums are read, so no layer transaction is
        /// opened here.
        /// </summary>
        private void GetPercentageOfGroup()
        {
            if (this._PercentageOfGroup == null)
            {
                double groupSum = 0;
                for (int i = 0; i < this.Sums.Length; i++)
                {
                    groupSum += this.Sums[i];
                }
                this._PercentageOfGroup = new double[this.ColumnKeys.Length];
                for (int i = 0; i < this._PercentageOfGroup.Length; i++)
                {
                    this._PercentageOfGroup[i] = ((this.Sums[i] * 100d) / groupSum);
                }
            }
        }

        /// <summary>
        /// Expresses each column's sum over the selected objects as a percentage of the value the
        /// layer reports as that column's Sum. A selected sum of 40 against 200 gives 20.
        /// </summary>
        private void GetPercentageOfColumn()
        {
            if (this._PercentageOfColumn == null)
            {
                try
                {
                    this._Layer.StartTransaction();
                    this._PercentageOfColumn = new double[this.ColumnKeys.Length];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        this._PercentageOfColumn[i] = ((this.Sums[i] * 100d) / this._Layer.Columns[this.ColumnKeys[i]].Sum);
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Computes a population standard deviation per column around the mean from Avgs. The
        /// squared deviations of the numeric values are summed, divided by their count and
        /// square-rooted, and Rel gives the result as a percentage of the mean. Values 2, 4, 6 with
        /// mean 4 give sqrt(8/3) ≈ 1.63 and about 40.8%.
        /// </summary>
        private void GetStandardDeviation()
        {
            if (this._StandardDeviationAbs == null)
            {
                int progCount = 0;
                if (this._ObjectKeys != null)
                {
                    progCount += this._ObjectKeys.Length;
                }
                Progress progress = new Progress("Progress_CalculateDeviation", 0, progCount, 0);
                progress.Value = 0;
                try
                {
                    this._Layer.StartTransaction();
                    this._StandardDeviationAbs = new double[this.ColumnKeys.Length];
                    this._StandardDeviationRel = new double[this.ColumnKeys.Length];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        // The mean comes from the Avgs getter, so this may first run
                        // GetSumMinMaxAvg.
                        double avg = this.Avgs[i];
                        double square = 0;
                        double val = 0;
                        int count = 0;
                        for (int j = 0; j < this._ObjectKeys.Length; j++)
                        {
                            object o = this._Layer.GetValue(this._Layer.GetObjectIndex(this._ObjectKeys[j]), this._Layer.Columns[this.ColumnKeys[i]].Index);
                            if (o is int)
                            {
                                val = (int)o;
                            }
                            else if (o is double)
                            {
                                val = (double)o;
                            }
                            else
                            {
                                // Non-numeric values are skipped before counting, so they add
                                // nothing to the sum of squares or to the divisor, and they raise
                                // no progress step.
                                continue;
                            }
                            square += (val - avg) * (val - avg);
                            count++;
                            progress.Value++;
                            this._Layer.Application.Raise_ProgressStep(progress);
                        }
                        this._StandardDeviationAbs[i] = Math.Sqrt(square / count);
                        this._StandardDeviationRel[i] = this._StandardDeviationAbs[i] * 100d / avg;
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// For each non-text column, asks the layer for the sum, minimum, maximum and value count
        /// over the selected objects, and derives the mean as sum / count in decimal before
        /// converting to double. A sum of 120 over a count of 8 gives 15, and a count of 0 gives a
        /// mean of 0. Text columns keep 0 in all four arrays.
        /// </summary>
        private void GetSumMinMaxAvg()
        {
            if (this._Sums == null)
            {
                int progwork = 0;
                if (this._ObjectKeys != null)
                {
                    // Progress here counts columns, one step each, and its maximum stays 0 when no
                    // object keys are set.
                    progwork = this._ColumnKeys.Count;
                }
                Progress progress = new Progress("Progress_CalculateMinMax", 0, progwork, 0);
                progress.Value = 0;
                try
                {
                    this._Layer.StartTransaction();
                    this._Sums = new double[ColumnKeys.Length];
                    this._Mins = new double[ColumnKeys.Length];
                    this._Maxs = new double[ColumnKeys.Length];
                    this._Avgs = new double[ColumnKeys.Length];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        if (Layer.Columns[this.ColumnKeys[i]].Type != LayerColumnType.Text)
                        {
                            decimal sum, min, max;

                            int cnt = this.Layer.CalcStatistics(this.Layer.Columns[this.ColumnKeys[i]].Index, this._ObjectKeys, out sum, out min, out max);
                            this._Sums[i] = (double)sum;
                            this._Mins[i] = (double)min;
                            this._Maxs[i] = (double)max;
                            if (cnt > 0)
                            {
                                this._Avgs[i] = (double)(sum / (decimal)cnt);
                            }
                            else
                            {
                                this._Avgs[i] = (double)0;
                            }

                        }
                        progress.Value++;
                        this._Layer.Application.Raise_ProgressStep(progress);
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// For each column, fetches the characteristic values of the selected objects from the
        /// layer and counts the objects that hold each value. Each value's text is then paired with
        /// its count, in the order the layer returned the values.
        /// </summary>
        private void GetDistributions()
        {
            if (this._Distributions == null)
            {
                int progwork = 0;
                progwork = this._ColumnKeys.Count;
                Progress progress = new Progress("Progress_CalculateMinMax", 0, progwork, 0);
                progress.Value = 0;
                try
                {
                    this._Layer.StartTransaction();
                    this._Distributions = new KeyValuePair<string, int>[ColumnKeys.Length][];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        bool hasMore;
                        object[] values = this._Layer.GetCharacteristicValues(this.ColumnKeys[i], 50, this._ObjectKeys.Length, out hasMore, false, this._ObjectKeys);
                        int[] counts = this._Layer.CountObjectsWithValues(this.ColumnKeys[i], values, this._ObjectKeys);
                        KeyValuePair<string, int>[] entries = new KeyValuePair<string, int>[values.Length];
                        for (int j = 0; j < values.Length; j++)
                        {
                            // counts[j] belongs to values[j], because CountObjectsWithValues is
                            // given the same values array; ToString supplies the key text.
                            KeyValuePair<string, int> pair = new KeyValuePair<string, int>(values[j].ToString(), counts[j]);
                            entries[j] = pair;
                        }
                        this._Distributions[i] = entries;
                        progress.Value++;
                        this._Layer.Application.Raise_ProgressStep(progress);
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// Builds nine equal-width ranges per column from that column's Mins and Maxs, then asks
        /// the layer how many selected objects fall in each range using
        /// RangeBoundsMode.VisualIntervalLow.
        /// </summary>
        private void GetRanges()
        {
            if (this._Ranges == null)
            {
                int progwork = 0;
                progwork = this._ColumnKeys.Count;
                Progress progress = new Progress("Progress_CalculateMinMax", 0, progwork, 0);
                progress.Value = 0;
                try
                {
                    this._Layer.StartTransaction();
                    this._Ranges = new KeyValuePair<Range, int>[ColumnKeys.Length][];
                    for (int i = 0; i < this.ColumnKeys.Length; i++)
                    {
                        Range[] ranges = new Range[9];

                        // equal distance
                        for (int j = 0; j < ranges.Length; j++)
                        {
                            // The ranges are created before partitioning so that
                            // CreateEqualDistancePartition only sets their bounds; if it returns
                            // early, the ranges keep their constructed state.
                            ranges[j] = new Range();
                        }
                        this.CreateEqualDistancePartition(ranges, i);

                        int[] counts = this._Layer.CountSelectedObjectsInRanges(this.ColumnKeys[i], ranges, RangeBoundsMode.VisualIntervalLow, this._ObjectKeys);
                        KeyValuePair<Range, int>[] entries = new KeyValuePair<Range, int>[ranges.Length];
                        for (int j = 0; j < ranges.Length; j++)
                        {
                            KeyValuePair<Range, int> pair = new KeyValuePair<Range, int>(ranges[j], counts[j]);
                            entries[j] = pair;
                        }
                        this._Ranges[i] = entries;
                        progress.Value++;
                        this._Layer.Application.Raise_ProgressStep(progress);
                    }
                }
                catch
                {
                    this._Layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    this._Layer.CommitTransaction();
                    this._Layer.Application.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// Splits [min, max] of one column into ranges of equal width. It reads Mins and Maxs
        /// through the lazy getters, so they are computed first if needed.
        /// For min 0, max 90 and 9 ranges the width is 10: [0,10), [10,20), ... [80,91).
        /// </summary>
        private void CreateEqualDistancePartition(Range[] ranges, int index)
        {
            // The fields _Mins and _Maxs are indexed directly below, which works only because
            // these getter calls have already filled the caches.
            decimal min = (decimal)this.Mins[index];
            decimal max = (decimal)this.Maxs[index];
            if (this._Mins[index] > this._Maxs[index])
            {
                return; // min and max is null or string
            }
            decimal pos = min;
            // The width is computed in decimal. For min 0 and max 10 with nine ranges it is 10/9,
            // and each upper bound is the next range's lower bound.
            decimal dist = (max - min) / ranges.Length;
            for (int i = 0; i < ranges.Length; i++)
            {
                ranges[i].LowValue = pos;
                pos = pos + dist;
                ranges[i].HighValue = pos;
            }
            // The last upper bound becomes max + 1, so the maximum value lies strictly below it
            // rather than on it.
            ranges[ranges.Length - 1].HighValue = max + 1;
        }

        #region ICloneable Members

        /// <summary>
        /// Makes the copy by writing this group to an in-memory XML document and parsing it back
        /// with the XML constructor. Only what SaveToXml writes is copied; columns, Layer, Decimals
        /// and computed statistics are not, so the copy needs a Layer and columns before statistics
        /// are read.
        /// </summary>
        public object Clone()
        {
            ColumnGroupProperties retval = null;
            using (MemoryStream s = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(s, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("groupproperties");
                    writer.WriteAttributeString("version", "1.0");
                    this.SaveToXml(writer);
                    writer.WriteEndElement();
                    writer.Flush();
                    // The stream is rewound after Flush so the reader starts at the first written
                    // byte.
                    s.Position = 0;
                    using (XmlTextReader reader = new XmlTextReader(s))
                    {
                        while (reader.Read())
                        {
                            // Stops at the first element named "group", compared
                            // case-insensitively; retval stays null if no such element is found.
                            if (reader.Name.ToLower(CultureInfo.InvariantCulture) == "group")
                            {
                                retval = new ColumnGroupProperties(reader);
                                break;
                            }
                        }
                    }
                }
            }
            return retval;
        }

        #endregion


        /// <summary>
        /// Reads group metadata information from attached layer
        /// </summary>
        /// <param name="layer">Layer to read from</param>
        /// <returns>Array of group metadata objects</returns>
        public static ColumnGroupProperties[] GetGroupProperties(SymeLor.GeoMarketing.Api.Layer layer)
        {
            // Returns an empty array when the layer has no "LayerGroupData" metadata entry.
            List<ColumnGroupProperties> groups = new List<ColumnGroupProperties>();
            ColumnGroupProperties currentGroup = null;
            if (layer.Metadata.ContainsKey("LayerGroupData"))
            {
                string xmlData = layer.Metadata["LayerGroupData"];
                using (MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(xmlData)))
                {
                    XmlTextReader reader = new XmlTextReader(s);
                    // With a null XmlResolver, the reader does not fetch external resources such
                    // as DTDs referenced by the stored XML.
                    reader.XmlResolver = null;
                    try
                    {
                        // A parse error ends the loop through the empty catch below, and the
                        // groups built before the error are still returned.
                        while (reader.Read())
                        {
                            switch (reader.Name.ToLower(CultureInfo.InvariantCulture))
                            {
                                case "group":
                                    // IsStartElement is false on the closing group tag, so each
                                    // group element produces exactly one object.
                                    if (reader.IsStartElement())
                                    {
                                        currentGroup = new ColumnGroupProperties(reader);
                                        currentGroup.Layer = layer;
                                        groups.Add(currentGroup);
                                        // Each layer column whose ColumnGroupDataKey equals this
                                        // group's key is appended, in layer column order; columns
                                        // without that metadata join no group.
                                        foreach (SymeLor.GeoMarketing.Api.Column col in layer.Columns)
                                        {
                                            if (col.Metadata.ContainsKey("ColumnGroupDataKey"))
                                            {
                                                string groupKey = col.Metadata["ColumnGroupDataKey"];
                                                if (groupKey == currentGroup.GroupKey)
                                                {
                                                    string description = "";
                                                    if (col.Metadata.ContainsKey("ColumnDescription"))
                                                        description = col.Metadata["ColumnDescription"];

                                                    // A non-blank ColumnShortName becomes the column's
                                                    // display name, otherwise the column's Name is used;
                                                    // the description defaults to empty when
                                                    // ColumnDescription is absent.
                                                    if (col.Metadata.ContainsKey("ColumnShortName") && col.Metadata["ColumnShortName"].Trim() != "")
                                                        currentGroup.AddColumn(col.Key, col.Metadata["ColumnShortName"], description);
                                                    else
                                                        currentGroup.AddColumn(col.Key, col.Name, description);
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }

                }
            }
            return groups.ToArray();
        }

        /// <summary>
        /// Writes all group metadata information to attached layer
        /// </summary>
        /// <param name="layer">Layer to write to</param>
        /// <param name="groups">Info to be saved to layer</param>
        public static void SaveToLayer(SymeLor.GeoMarketing.Api.Layer layer, ColumnGroupProperties[] groups)
        {
            // Writes all groups under a single "groupproperties" root, the layout
            // GetGroupProperties reads, and stores the text in "LayerGroupData", replacing any
            // earlier value. Columns are not written here, because their link to a group lives in
            // their own column metadata.
            using (MemoryStream s = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(s, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("groupproperties");
                    writer.WriteAttributeString("version", "1.0");
                    foreach (ColumnGroupProperties group in groups)
                    {
                        group.SaveToXml(writer);
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                    // ToArray copies the whole stream content whatever the current Position is,
                    // and the bytes are decoded as UTF-8 to match the writer's encoding.
                    byte[] data = s.ToArray();
                    string xmlData = Encoding.UTF8.GetString(data);
                    if (layer.Metadata.ContainsKey("LayerGroupData"))
                    {
                        layer.Metadata["LayerGroupData"] = xmlData;
                    }
                    else
                    {
                        layer.Metadata.Add("LayerGroupData", xmlData);
                    }
                }
            }
        }
    }
}
