/*
 * Builds a PDF report out of sections and round-trips its definition through XML. The constructor
 * reads metadata attributes from a "report" node into a PdfInfo and turns each matching child node
 * into a PdfSection that holds a reference back to this object. Materialize creates a fresh
 * Infragistics Report, copies the metadata into it and lets each section add itself in list order;
 * the save methods then publish the result as PDF. The public helpers supply placeholder text,
 * images, colors and two cursors, which step through the selected layer columns and object keys.
 * Set Layer, MapLayer, Layout, ColumnIndices and ObjectKeys before saving, because those helpers
 * read them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.IO;
using System.Xml;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using System.Windows.Forms;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Section;
using SymeLor.GeoMarketing.RegioControls;
using System.Web.UI.WebControls;
using SymeLor.GeoMarketing.Shared;
using System.Xml.Schema;
using SymeLor.GeoMarketing.Gui.Properties;


namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The PdfReport represents the whole report family and can
    /// create the materialized pdf by its member        
    /// </summary>
    public class PdfReport : IReportElement
    {
        #region PublicData
        /// <summary>
        /// Element name for the report node: the XML constructor rejects any other name, and
        /// SaveToElement writes this one.
        /// </summary>
        public static string XmlNameString = "report";
        #endregion


        #region Delegates
        /// <summary>
        /// Handler receives the current step, the total step count and a description of the step.
        /// </summary>
        public delegate void ProgressEventHandler(int Value, int Max, string Desc);
        #endregion


        #region Events
        /// <summary>
        /// Backing delegate for ProgressStep; FireProgressStep invokes it directly.
        /// </summary>
        private PdfReport.ProgressEventHandler _ProgressStep;
        public event PdfReport.ProgressEventHandler ProgressStep
        {
            // On an instance accessor, MethodImplOptions.Synchronized locks the instance, so
            // concurrent add and remove calls cannot lose a combined handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._ProgressStep = (PdfReport.ProgressEventHandler)System.Delegate.Combine(this._ProgressStep, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._ProgressStep = (PdfReport.ProgressEventHandler)System.Delegate.Remove(this._ProgressStep, value);
            }
        }
        #endregion


        #region Members
        /// <summary>
        /// Starts from the defaults of PdfInfo.CreateDefault(); XML attributes overwrite single
        /// fields, and fields without an attribute keep their default.
        /// </summary>
        private PdfInfo _PdfInfo = PdfInfo.CreateDefault();

                
        /// <summary>
        /// Sections are materialized and serialized in this list order.
        /// </summary>
        private List<PdfSection> _Sections = new List<PdfSection>();

        //Public Properties
        private SymeLor.GeoMarketing.Api.Layer _Layer = null;
        /// <summary>
        /// Used by GetImage: when set, "%Map%" yields null and "%CurrentObjectMap%" fits the map to
        /// the active object.
        /// </summary>
        private SymeLor.GeoMarketing.Api.MapLayer _MapLayer = null;
        /// <summary>
        /// Positions into _Layer.Columns; _ActiveColumnIndex indexes this array, not the layer's
        /// column list.
        /// </summary>
        private int[] _ColumnIndices = null;

        /// <summary>
        /// Layout drawn for the map images and named by "%LayoutName%".
        /// </summary>
        private SymeLor.GeoMarketing.Api.Layout _Layout = null;
        /// <summary>
        /// Keys passed to _Layer.GetObjectIndex; _ActiveObjectIndex indexes this array.
        /// </summary>
        private int[] _ObjectKeys = null;

        /// <summary>
        /// Shared by GetColor and GetString, so colors are parsed and written in one string format.
        /// </summary>
        private System.Web.UI.WebControls.WebColorConverter _Converter = new WebColorConverter();

        //Member Attributes
        private int _ActiveColumnIndex = -1;
        /// <summary>
        /// Both cursors use -1 for "before the first entry"; the Reset methods set -1 again, and
        /// the Next methods advance from there.
        /// </summary>
        private int _ActiveObjectIndex = -1;
                
        /// <summary>
        /// Skip reports whether a tag is in this list.
        /// </summary>
        private List<string> _TagsToSkip = new List<string>();
        private List<string> _PropertyTags = new List<string>();

        /// <summary>
        /// Named images for GetImage, looked up by the full "%...%" setting string when it matches
        /// none of the built-in names.
        /// </summary>
        private Dictionary<string, System.Drawing.Image> _Images = new Dictionary<string, System.Drawing.Image>();

        #endregion


        #region Constructor
        /// <summary>
        /// A null node yields a report with no sections, unlike the parameterless constructor. A
        /// node with another name throws ArgumentException. Metadata is read before the sections
        /// are built.
        /// </summary>
        public PdfReport(XmlNode report)
        {
            if (report != null)
            {
                if (report.Name != PdfReport.XmlNameString)
                    throw new ArgumentException("Wrong node type. Type is " +
                        report.Name + " but should be " + PdfReport.XmlNameString);

                //Fill PdfInfo Members First.
                ReadPdfInfoFromXml(report);

                // Only direct children named PdfSection.XmlNameString become sections; other child
                // nodes are ignored.
                foreach(XmlNode sectionNode in report.ChildNodes)
                {
                    if(sectionNode.Name == PdfSection.XmlNameString)
                        _Sections.Add(new PdfSection(sectionNode, this));
                }
            }
        }

        /// <summary>
        /// Seeds one default section, so that a report built in code can be published without
        /// adding a section first.
        /// </summary>
        public PdfReport()
        {
            //add the default section, so the document can be generated without section
            _Sections.Add(new PdfSection(this));
        }
        #endregion  


        #region Media Events
        /// <summary>
        /// Each call materializes a new Report, so changes made to the sections or data between
        /// calls appear in the next output.
        /// </summary>
        public virtual void SaveToStream(System.IO.Stream stream)
        {
            Report report = Materialize();
            report.Publish(stream, FileFormat.PDF);
        }

        public virtual void SaveToFile(String fileName)
        {
            Report report = Materialize();
            report.Publish(fileName, FileFormat.PDF);
        }

        //materialize the whole report
        private Report Materialize()
        {
            // Metadata is copied before any section is added, and sections are then added in list
            // order.
            Report report = new Report();

            MaterializeInfoMembers(report);

            foreach (PdfSection section in _Sections)
                section.Materialize(report);

            return report;
        }
        #endregion

        /// <summary>
        /// Copies all twelve metadata fields one to one, including the two dates.
        /// </summary>
        private void MaterializeInfoMembers(Report report)
        {
            report.Info.Author = _PdfInfo.Author;
            report.Info.Category = _PdfInfo.Category;
            report.Info.Comments = _PdfInfo.Comments;
            report.Info.Company = _PdfInfo.Company;
            report.Info.Copyright = _PdfInfo.Copyright;
            report.Info.Created = _PdfInfo.Created;
            report.Info.Creator = _PdfInfo.Creator;
            report.Info.Keywords = _PdfInfo.Keywords;
            report.Info.Manager = _PdfInfo.Manager;
            report.Info.Modified = _PdfInfo.Modified;
            report.Info.Subject = _PdfInfo.Subject;
            report.Info.Title = _PdfInfo.Title;
        }
        #region XML Serialization
        /// <summary>
        /// Only attributes whose names are recognised are used, and the match is case-sensitive.
        /// Each attribute is handled in its own try block, so a date that DateTime.Parse rejects
        /// under the current culture is dropped silently and the field keeps its previous value.
        /// The remaining attributes are still read.
        /// </summary>
        private void ReadPdfInfoFromXml(XmlNode report)
        {
            if (report == null)
                throw new NullReferenceException("Report Xml settings must not be null!");

            foreach (XmlAttribute attribute in report.Attributes)
            {
                try
                {
                    switch (attribute.Name)
                    {
                        case "author":
                            _PdfInfo.Author = attribute.Value;
                            break;
                        case "category":
                            _PdfInfo.Category = attribute.Value;
                            break;
                        case "comments":
                            _PdfInfo.Comments = attribute.Value;
                            break;
                        case "company":
                            _PdfInfo.Company = attribute.Value;
                            break;
                        case "copyright":
                            _PdfInfo.Copyright = attribute.Value;
                            break;
                        case "created":
                            _PdfInfo.Created = DateTime.Parse(attribute.Value);
                            break;
                        case "creator":
                            _PdfInfo.Creator = attribute.Value;
                            break;
                        case "keywords":
                            _PdfInfo.Keywords = attribute.Value;
                            break;
                        case "manager":
                            _PdfInfo.Manager = attribute.Value;
                            break;
                        case "modified":
                            _PdfInfo.Modified = DateTime.Parse(attribute.Value);
                            break;
                        case "subject":
                            _PdfInfo.Subject = attribute.Value;
                            break;
                        case "title":
                            _PdfInfo.Title = attribute.Value;
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
        }
        #endregion


        #region IReportElement Members
        public string XmlName
        {
            get { return PdfReport.XmlNameString; }
        }

        /// <summary>
        /// Writes the attributes first, then lets each section append its child element in list
        /// order, and attaches the new node to the parent last.
        /// </summary>
        public void SaveToElement(XmlNode parentNode)
        {
            if (parentNode == null)
                throw new NullReferenceException("Parent node must not be null!");

            // The element is created in the parent's owner document, so the new node belongs to
            // the same document it is appended to.
            XmlNode reportNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, PdfReport.XmlNameString, "");

            WriteAttributes(reportNode);

            foreach (PdfSection section in _Sections)
                section.SaveToElement(reportNode);

            parentNode.AppendChild(reportNode);
        }

        /// <summary>
        /// All twelve attributes are always written, even if a value is empty. The dates use
        /// DateTime.ToString() in the current culture, which is the form ReadPdfInfoFromXml parses
        /// back with DateTime.Parse.
        /// </summary>
        private void WriteAttributes(XmlNode reportNode)
        {
            if (reportNode == null)
                throw new NullReferenceException("Report node must not be null!");

            XmlAttribute authorAttribute = reportNode.OwnerDocument.CreateAttribute("author");
            authorAttribute.Value = _PdfInfo.Author;
            reportNode.Attributes.Append(authorAttribute);

            XmlAttribute categoryAttribute = reportNode.OwnerDocument.CreateAttribute("category");
            categoryAttribute.Value = _PdfInfo.Category;
            reportNode.Attributes.Append(categoryAttribute);

            XmlAttribute commentsAttribute = reportNode.OwnerDocument.CreateAttribute("comments");
            commentsAttribute.Value = _PdfInfo.Comments;
            reportNode.Attributes.Append(commentsAttribute);

            XmlAttribute companyAttribute = reportNode.OwnerDocument.CreateAttribute("company");
            companyAttribute.Value = _PdfInfo.Company;
            reportNode.Attributes.Append(companyAttribute);

            XmlAttribute copyrightAttribute = reportNode.OwnerDocument.CreateAttribute("copyright");
            copyrightAttribute.Value = _PdfInfo.Copyright;
            reportNode.Attributes.Append(copyrightAttribute);

            XmlAttribute createdAttribute = reportNode.OwnerDocument.CreateAttribute("created");
            createdAttribute.Value = _PdfInfo.Created.ToString();
            reportNode.Attributes.Append(createdAttribute);

            XmlAttribute creatorAttribute = reportNode.OwnerDocument.CreateAttribute("creator");
            creatorAttribute.Value = _PdfInfo.Creator;
            reportNode.Attributes.Append(creatorAttribute);

            XmlAttribute keywordsAttribute = reportNode.OwnerDocument.CreateAttribute("keywords");
            keywordsAttribute.Value = _PdfInfo.Keywords;
            reportNode.Attributes.Append(keywordsAttribute);

            XmlAttribute managerAttribute = reportNode.OwnerDocument.CreateAttribute("manager");
            managerAttribute.Value = _PdfInfo.Manager;
            reportNode.Attributes.Append(managerAttribute);

            XmlAttribute modifiedAttribute = reportNode.OwnerDocument.CreateAttribute("modified");
            modifiedAttribute.Value = _PdfInfo.Modified.ToString();
            reportNode.Attributes.Append(modifiedAttribute);

            XmlAttribute subjectAttribute = reportNode.OwnerDocument.CreateAttribute("subject");
            subjectAttribute.Value = _PdfInfo.Subject;
            reportNode.Attributes.Append(subjectAttribute);

            XmlAttribute titleAttribute = reportNode.OwnerDocument.CreateAttribute("title");
            titleAttribute.Value = _PdfInfo.Title;
            reportNode.Attributes.Append(titleAttribute);
        }
        #endregion

        #region String Conversion Members..
        /// <summary>
        /// WebColorConverter parses HTML color strings, for example "Red" or "#FF0000", into a
        /// Color.
        /// </summary>
        public Color GetColor(string colorString)
        {
            return (Color)_Converter.ConvertFrom(colorString);
        }

        /// <summary>
        /// Inverse of GetColor, using the same converter.
        /// </summary>
        public string GetString(Color color)
        {
            return (string)_Converter.ConvertTo(color, typeof(string));
        }
        #endregion 
        #region Text Properties  
        /// <summary>
        /// Replaces each placeholder that is present, then splits on "%LB%" into lines; for
        /// example, "A%LB%B" returns { "A", "B" }, and text without the marker returns a single
        /// element. "%ColumnName%" and "%ObjectName%" index the arrays through the active cursors,
        /// so NextColumn or NextObject must have moved them onto a valid entry first.
        /// </summary>
        public virtual string[] GetText(string textValue)
        {                      
            // replace placeholders
            if (textValue.Contains("%Date%"))
                textValue = textValue.Replace("%Date%", DateTime.Now.ToShortDateString());
            if (textValue.Contains("%Time%"))
                textValue = textValue.Replace("%Time%", DateTime.Now.ToShortTimeString());
            if (textValue.Contains("%LayerName%"))
            {
                // Without a layer the placeholder becomes an empty string instead of failing.
                var layerName=""; if (_Layer != null) layerName =_Layer.Name; 
                textValue = textValue.Replace("%LayerName%", layerName);
            }
            if (textValue.Contains("%LayoutName%"))
            {
                var layoutName=""; if (_Layout != null) layoutName =_Layout.Name;  
                textValue = textValue.Replace("%LayoutName%", layoutName);   
            }
            if (textValue.Contains("%User%"))
                textValue = textValue.Replace("%User%", SystemInformation.UserName);
            if (textValue.Contains("%ColumnName%"))
                textValue = textValue.Replace("%ColumnName%", _Layer.Columns[_ColumnIndices[_ActiveColumnIndex]].Name);
            if (textValue.Contains("%ObjectName%"))
            {
                // The object's display name is the formatted value of the layer's ID column for
                // the active object key, the same value GetObjectName returns.
                var objectIndex = _Layer.GetObjectIndex(_ObjectKeys[_ActiveObjectIndex]);
                var idColumnIndex = _Layer.IdColumn.Index;
                textValue = textValue.Replace("%ObjectName%", _Layer.GetFormattedValue(objectIndex, idColumnIndex));
            }

            return textValue.Split(new string[] {@"%LB%"}, StringSplitOptions.None);     
        }
        #endregion


        #region Image Properties
        public Dictionary<string, System.Drawing.Image> ReportImages { get { return _Images; } }
        /// <summary>
        /// Width and height are converted to pixels at 300 dpi before use. Settings wrapped in '%'
        /// select built-in resources, map renderings or entries of ReportImages; any other setting
        /// is treated as a file path.
        /// </summary>
        public virtual System.Drawing.Image GetImage(string imageSettings, float width, float height)
        {
            //convert to printer size, image is sent to printer in pixel not default dpi        
            var pixelWidth = (int)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPixel(width,300);
            var pixelHeight = (int)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPixel(height,300);

            //logo and maps
            if (imageSettings.StartsWith("%") && imageSettings.EndsWith("%"))
            {
                // The two resource names return the stored resource images without any scaling to
                // the requested size.
                if (imageSettings == "%SymeLor%")
                    return SymeLor.GeoMarketing.Gui.Properties.Resources.SymeLorGeomarketing;
                if (imageSettings == "%RegioGraph%")
                    return SymeLor.GeoMarketing.Gui.Properties.Resources.RegioGraph;

                if (imageSettings == "%Map%")
                {
                    // Returns null when there is no layout, or when a MapLayer is set; that case
                    // is drawn through "%CurrentObjectMap%".
                    if (_Layout == null || this.MapLayer != null)
                        return null;

                    bool opened = false;
                    // The layout is loaded only if it is not already open, and the finally block
                    // closes it only when this call opened it, so a layout the caller opened stays
                    // open.
                    if (!_Layout.IsLocalOpen)
                    {
                        _Layout.Project.LoadResource(_Layout);
                        opened = true;
                    }

                    try
                    {
                        // The target box shrinks along one side to match the layout's aspect
                        // ratio. For example, a 400 x 300 layout (ratio 1.33) in a 1000 x 1000 box
                        // (ratio 1) takes the first branch, and the height becomes 1000 * 300 /
                        // 400 = 750. That gives a 1000 x 750 bitmap, with integer division
                        // truncating the result.
                        float ppw = (float)_Layout.Size.Width / (float)_Layout.Size.Height;
                        float ppp = (float)pixelWidth / (float)pixelHeight;

                        if (ppw > ppp)
                        {
                            pixelHeight = pixelWidth * Layout.Size.Height / Layout.Size.Width;
                        }
                        else
                        {
                            pixelWidth = pixelHeight * Layout.Size.Width / Layout.Size.Height;
                        }

                        var mapImage = new Bitmap((int)pixelWidth, (int)pixelHeight);

                        using (var g = Graphics.FromImage(mapImage))
                        {
                            // The rectangle ends at width - 1 and height - 1 because its corners
                            // are inclusive pixel coordinates.
                            _Layout.DrawTo(g, new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, mapImage.Size.Width - 1, mapImage.Size.Height - 1), true);
                        }

                        return mapImage;
                    }
                    finally
                    {
                        if (opened)
                            _Layout.Project.CloseResource(_Layout);
                    }
                }
                else if (imageSettings == "%CurrentObjectMap%")
                {
                    // Only _MapLayer is checked here, but the code below also reads _Layout, so
                    // both must be set.
                    if (_MapLayer == null)
                        return null;

                    bool opened = false;
                    if (!_Layout.IsLocalOpen)
                    {
                        _Layout.Project.LoadResource(_Layout);
                        opened = true;
                    }

                    try
                    {
                        float ppw = (float)_Layout.Size.Width / (float)_Layout.Size.Height;
                        float ppp = (float)pixelWidth / (float)pixelHeight;

                        if (ppw > ppp)
                        {
                            pixelHeight = pixelWidth * Layout.Size.Height / Layout.Size.Width;
                        }
                        else
                        {
                            pixelWidth = pixelHeight * Layout.Size.Width / Layout.Size.Height;
                        }

                        var mapImage = new Bitmap((int)pixelWidth, (int)pixelHeight);

                        using (Graphics g = Graphics.FromImage(mapImage))
                        {
                            // The map's scale and center are saved before FitInByKey zooms to the
                            // active object, and restored after drawing. This keeps the shared map
                            // view unchanged for later images and for other users of the map.
                            float store_Scale = _MapLayer.Map.InternalMap.Scale;
                            Point store_Center = _MapLayer.Map.InternalMap.CentralPoint;
                            // GetLayerObjectKey returns -1 when no object is active, so NextObject
                            // must have run first.
                            _MapLayer.Map.InternalMap.FitInByKey(_MapLayer.InternalMapLayer, new int[] { this.GetLayerObjectKey() });
                            _Layout.DrawTo(g, new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, mapImage.Width - 1, mapImage.Height - 1), true);

                            _MapLayer.Map.InternalMap.Scale = store_Scale;
                            _MapLayer.Map.InternalMap.CentralPoint = store_Center;
                        }

                        return mapImage;
                    }
                    finally
                    {
                        if (opened)
                            _Layout.Project.CloseResource(_Layout);
                    }
                }                
                else if (_Images.ContainsKey(imageSettings))
                    return _Images[imageSettings];
                else
                    return null;
            }

            // Any failure while loading the file, such as a bad path or an invalid image, is
            // swallowed, and the method returns null as for a file that does not exist.
            try
            {
                //resolve from source folder, should exists
                FileInfo fi = new FileInfo(imageSettings);
                if (fi.Exists)
                {
                    return new System.Drawing.Bitmap(imageSettings);
                }
            }
            catch
            {
            }

            return null;
        }
        #endregion
   

        #region Event Helpers
        /// <summary>
        /// Raises ProgressStep only when at least one handler is subscribed.
        /// </summary>
        internal void FireProgressStep(int step, int count, string text)
        {
            if (_ProgressStep != null)
            {
                _ProgressStep(step, count, text);
            }
        }
        #endregion


        #region Member Support


        /// <summary>
        /// Skip checks tags against this list; replacing the list replaces the skip set.
        /// </summary>
        public List<string> TagsToSkip
        {
            get { return this._TagsToSkip; }
            set { this._TagsToSkip = value; }
        }


        /// <summary>
        /// Exposed for callers to read and replace; this file keeps it and does nothing else with
        /// it.
        /// </summary>
        public List<string> PropertyTags
        {
            get { return this._PropertyTags; }
            set { this._PropertyTags = value; }
        }
        #endregion


        #region Public Properties
        public PdfInfo PdfMetaData
        {
            get { return _PdfInfo; }
            set { _PdfInfo = value; }
        }

        /// <summary>
        /// Replacing this list replaces the sections that are materialized and saved.
        /// </summary>
        public List<PdfSection> Sections
        {
            get { return _Sections; }
            set { _Sections = value; }
        }
        #endregion
        /// <summary>
        /// Read by text placeholders, by NextNumericColumn for column types and by GetObjectName,
        /// so it must be set before those are used.
        /// </summary>
        public virtual SymeLor.GeoMarketing.Api.Layer Layer
        {
            get
            {
                return _Layer;
            }
            set
            {
                _Layer = value;
            }
        }
        public SymeLor.GeoMarketing.Api.MapLayer MapLayer
        {
            get
            {
                return _MapLayer;
            }
            set
            {
                _MapLayer = value;
            }
        }
        public int[] ColumnIndices
        {
            get
            {
                return _ColumnIndices;
            }
            set
            {
                _ColumnIndices = value;
            }
        }
        public SymeLor.GeoMarketing.Api.Layout Layout
        {
            get
            {
                return _Layout;
            }
            set
            {
                _Layout = value;
            }
        }
        public int[] ObjectKeys
        {
            get
            {
                return _ObjectKeys;
            }
            set
            {
                _ObjectKeys = value;
            }
        }

        #region Column Utilities

        /// <summary>
        /// Sets the column cursor back to "before the first column"; the next NextColumn or
        /// NextNumericColumn then starts at entry 0.
        /// </summary>
        public void ResetActiveColumn()
        {
            _ActiveColumnIndex = -1;
        }


        /// <summary>
        /// Maps the cursor to a layer column index. It returns -1 when there are no columns, before
        /// the first step, or when NextNumericColumn has run past the end.
        /// </summary>
        public int GetLayerColumnIndex()
        {
            if (_ColumnIndices != null && _ActiveColumnIndex >= 0 && _ColumnIndices.Length > _ActiveColumnIndex)
                return _ColumnIndices[_ActiveColumnIndex];
            else
                return -1;
        }

        /// <summary>
        /// Returns the cursor position in ColumnIndices, not the layer column index.
        /// </summary>
        public int GetColumnIndex()
        {
            return _ActiveColumnIndex;
        }

        /// <summary>
        /// Advances one entry per call. With three indices, calls starting from -1 return true,
        /// true, true and then false, and the cursor stays on entry 2. With null or empty indices
        /// the method returns false and the cursor stays at -1.
        /// </summary>
        public bool NextColumn()
        {
            //-1 -> 0
            if (_ActiveColumnIndex == -1)
            {
                if (_ColumnIndices != null && _ColumnIndices.Length > 0)
                {
                    _ActiveColumnIndex = 0;
                    return true;
                }
                else
                {
                    return false;
                }

            }//0 to (_ColumnIndices.Lenght - 2)*(0..n-2)
            else if (_ActiveColumnIndex >= 0)
            {
                // In this branch the indices array is not checked for null; it is assumed still
                // set from the first step.
                if (_ActiveColumnIndex < _ColumnIndices.Length - 1)
                {
                    _ActiveColumnIndex++;
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Like NextColumn, but skips columns whose layer type is String. For types [String, Int,
        /// String], the first call moves 0 -&gt; 1 and returns true. The second call moves to 2,
        /// skips it, stops at 3 and returns false with the cursor past the end. Later calls keep
        /// returning false.
        /// </summary>
        public bool NextNumericColumn()
        {
            //-1 -> 0
            if (_ActiveColumnIndex == -1)
            {
                if (_ColumnIndices != null && _ColumnIndices.Length > 0)
                {
                    _ActiveColumnIndex = 0;

                    while (_Layer.Columns[_ColumnIndices[_ActiveColumnIndex]].Type == LayerColumnType.String)
                    {
                        _ActiveColumnIndex++;
                        if (_ActiveColumnIndex >= _ColumnIndices.Length)
                            return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }

            }//0 to (_ColumnIndices.Lenght - 2)*(0..n-2)
            else if (_ActiveColumnIndex >= 0)
            {
                if (_ActiveColumnIndex < _ColumnIndices.Length - 1)
                {
                    _ActiveColumnIndex++;

                    // Reads _Layer.Columns, so Layer must be set whenever ColumnIndices is
                    // non-empty.
                    while (_Layer.Columns[_ColumnIndices[_ActiveColumnIndex]].Type == LayerColumnType.String)
                    {
                        _ActiveColumnIndex++;
                        if (_ActiveColumnIndex >= _ColumnIndices.Length)
                            return false;
                    }

                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        #endregion
        #region Object Utilities

        /// <summary>
        /// Sets the object cursor back to "before the first object".
        /// </summary>
        public void ResetActiveObject()
        {
            _ActiveObjectIndex = -1;
        }

        /// <summary>
        /// Returns the active object key, or -1 when there are no keys or no object is active.
        /// </summary>
        public int GetLayerObjectKey()
        {
            if (_ObjectKeys != null && _ActiveObjectIndex >= 0 && _ObjectKeys.Length > _ActiveObjectIndex)
                return _ObjectKeys[_ActiveObjectIndex];
            else
                return -1;
        }

        /// <summary>
        /// Steps through ObjectKeys in the same way NextColumn steps through ColumnIndices: it
        /// returns false at the end and leaves the cursor on the last key.
        /// </summary>
        public bool NextObject()
        {
            //-1 -> 0
            if (_ActiveObjectIndex == -1)
            {
                if (_ObjectKeys != null && _ObjectKeys.Length > 0)
                {
                    _ActiveObjectIndex = 0;
                    return true;
                }
                else
                    return false;

            }//0 to (_ObjectKeys.Lenght - 2)*(0..n-2)
            else if (_ActiveObjectIndex >= 0)
            {
                if (_ActiveObjectIndex < _ObjectKeys.Length - 1)
                {
                    _ActiveObjectIndex++;
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns an empty string when there is no layer or no active object; otherwise the
        /// ID-column value for the active key.
        /// </summary>
        public string GetObjectName()
        {
            if (_Layer != null && _ActiveObjectIndex != -1)
            {
                return _Layer.GetFormattedValue(_Layer.GetObjectIndex(_ObjectKeys[_ActiveObjectIndex]), _Layer.IdColumn.Index);
            }
            else
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Exact, case-sensitive match against TagsToSkip through List.Contains.
        /// </summary>
        public bool Skip(string tag)
        {
            return _TagsToSkip.Contains(tag);
        }

   }
}
