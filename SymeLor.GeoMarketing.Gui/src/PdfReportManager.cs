/*
 * Builds report and export output from application data: PDF tables of layer objects and PDF page
 * images of layouts through ReportContainer, and distance-matrix exports as PDF tables,
 * tab-separated text and spreadsheets read from a binary temporary file. The layer and layout
 * methods open their resource when it is not open locally and close it again in a finally block.
 * The distance-matrix entry points check a feature flag and pick an airline or a route variant.
 * Each variant seeks to per-record offsets in DistanceMatrixData.TempPath, where a record is a
 * length-prefixed name followed by single-precision values: one block of data.Names.Length values
 * for airline data and two such blocks for route data. The Transpose flag decides whether records
 * become rows or columns. Layer row loops raise ProgressStep, while distance-matrix loops step a
 * backend progress object whose Cancelled flag aborts the export with
 * TransactionCancelledException.
 */
using System;
using System.Text;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using System.Data;
using O2S.Components.PDFView4NET;
using System.Globalization;
using SymeLor.GeoMarketing.Interfaces;
using System.Xml;


namespace SymeLor.GeoMarketing.Gui
{
    using DistanceMatrixSettings = SymeLor.GeoMarketing.Api.DistanceMatrixSettings;
    /// <summary>
    /// The only instance state is the ProgressStep event, so one manager can run several exports
    /// one after another; each method creates its own ReportContainer, file streams or writers per
    /// call.
    /// </summary>
    public class PdfReportManager
    {

        #region "events"
        
        /// <summary>
        /// Receives the current step, the total and a localized text; the layer report methods pass
        /// a loop index and the object count, so Value runs from 0 up to Max - 1 and never equals
        /// Max.
        /// </summary>
        public delegate void ProgressEventHandler(int Value, int Max, string Desc);  

        /// <summary>
        /// Raised only by the layer report methods through fireProgressStep; the layout methods
        /// report nothing, and the distance-matrix exports use the backend progress object instead.
        /// </summary>
        public event PdfReportManager.ProgressEventHandler ProgressStep;

        #endregion

        /// <summary>
        /// The property tag of a report whose layer listing carries statistic rows.
        /// </summary>
        public const string ReportStatistics = "ReportStatistics";

        #region "methods"
        
        #region "methods for layout report"

        
        #region "method: CreateLayerReport(layer as layer, columnIndices() as integer, objectIndices() as integer, fullFilePath as string)"
        /// <summary>
        /// creates a layer report. the columns must be given as well as the object indices.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="fileName"></param>
        /// <param name="stream"></param>
        /// <param name="columnIndices"></param>
        /// <param name="objectKeys"></param>
        public void CreateLayerReport( Layer layer, string fileName, Stream stream, int[] columnIndices, int[] objectKeys, bool withStatistics ) {
            // Forwards to the overload below with the application held by GuiComponentAccessor,
            // for callers that have no RegioApplication of their own.
            CreateLayerReport( GuiComponentAccessor.Instance.RegioApplication, layer, fileName, stream, columnIndices, objectKeys, withStatistics );
        }

        /// <summary>
        /// creates a layer report. the columns must be given as well as the object indices.
        /// </summary>
        /// <param name="application">The RegioApplication object to use</param>
        /// <param name="layer">The layer to print</param>
        /// <param name="fileName">The file to write the report to</param>
        /// <param name="stream">The stream to write the report to (used when model send is performed)</param>
        /// <param name="columnIndices">The indices of the columns to export</param>
        /// <param name="objectKeys">The keys of the objects to export</param>
        public void CreateLayerReport( RegioApplication application, Layer layer, string fileName, Stream stream, int[] columnIndices, int[] objectKeys, bool withStatistics ) {
            // A null layer returns at once: no report is built and nothing is written to fileName
            // or stream.
            if( layer != null ) {
                // Records whether this call opened the layer, so the finally block closes it only
                // in that case and a layer the caller already had open stays open.
                bool loaded = false;
                try {
                    // loaded is set before LoadResource runs, so even if loading throws, the
                    // finally block still calls CloseResource for this layer.
                    if( !layer.IsLocalOpen ) {
                        loaded = true;
                        layer.Project.LoadResource( layer );
                    }
                    // The using block disposes the report even when a row or the rendering throws;
                    // disposal happens before the finally block closes the layer.
                    using( ReportContainer report = ReportManager.Instance.CreateReport( application ) ) {
                        // Section, header, footer, the layer name as heading and a gap are added
                        // before the table, so they come first in the rendered output.
                        report.CreateNewSection( 297f, 210f );
                        report.AddSymeLorHeader( "", null );
                        report.AddFooter();
                        report.AddHeading2( layer.Name );
                        report.AddGap( 5.0f );

                        // With statistics the table gets an extra leading column for the labels of
                        // the four summary rows; data rows fill it with an empty cell through
                        // InsertTableRow with insertFirstBlank set.
                        if( withStatistics ) {
                            // These arrays are one longer than columnIndices, and position i maps
                            // to columnIndices[i - 1]. Example: columnIndices {3, 5} gives
                            // colNames {"", name of column 3, name of column 5}.
                            string[] colNames = new string[columnIndices.Length + 1];
                            float[] colWidths = new float[columnIndices.Length + 1];
                            bool[] alignCenter = new bool[columnIndices.Length + 1];
                            colNames[0] = "";
                            colWidths[0] = -1;
                            alignCenter[0] = false;
                            for( int i = 1; i < colNames.Length; i++ ) {
                                colNames[i] = layer.Columns[columnIndices[i - 1]].Name;
                                colWidths[i] = -1;
                                // Every column whose type is not String is centred, and the same
                                // flag later decides which columns receive statistic values, so a
                                // centred column is exactly one that gets maximum, minimum,
                                // average and sum.
                                alignCenter[i] = (layer.Columns[columnIndices[i - 1]].Type != LayerColumnType.String);
                            }
                            report.AddTable( colNames, alignCenter, null, 100f, colWidths, false );

                            // Rows between progress events: one hundredth of the count, at least
                            // 1. Example: 2500 keys give 25, so the event fires at rows 0, 25, 50
                            // and so on, about 100 times; 50 keys give 1 and every row fires.
                            int progressSteps = Math.Max( objectKeys.Length / 100, 1 );

                            for( int i = 0; i < objectKeys.Length; i++ ) {
                                // objectKeys hold object keys, not row positions; GetObjectIndex
                                // turns each key into the row index that InsertTableRow and
                                // GetFormattedValue expect. Rows appear in the order of
                                // objectKeys.
                                InsertTableRow( layer, layer.GetObjectIndex( objectKeys[i] ), report, columnIndices, true );
                                // Fires for i = 0, progressSteps, 2 * progressSteps and so on; the
                                // final row is reported only when its index falls on such a step.
                                if( i % progressSteps == 0 ) {
                                    fireProgressStep( i, objectKeys.Length, GuiManager.StringTable.Get( "ExportingLayerToPdf" ) );
                                }
                            }
                            // An empty row of the full table width separates the data rows from
                            // the statistic rows below.
                            report.AddEmptyRow( colNames.Length );

                            // Shared out targets for every CalcStatistics call; each call sets all
                            // three, so no value is carried from one column to the next.
                            decimal sum;
                            decimal min;
                            decimal max;

                            // One buffer reused for all four summary rows; each pass writes the
                            // label into cell 0 and rewrites the statistic cells before
                            // AddTableRow receives it.
                            string[] data = new string[colNames.Length];
                            data[0] = GuiManager.StringTable.Get( "frmStatisticsMaximum" );
                            // For each centred column CalcStatistics runs over the given keys
                            // only. A valueCount of 0 gives a single space; otherwise Double
                            // columns use "N" plus the column's DecimalPlaces and Integer columns
                            // "N0", both in the current culture. Example: DecimalPlaces 2 gives
                            // "N2", so a maximum of 1234.5 shows with two decimals and group
                            // separators.
                            for( int i = 1; i < data.Length; i++ ) {
                                if( alignCenter[i] ) {
                                    Column col = layer.Columns[columnIndices[i - 1]];
                                    // CalcStatistics is called once per centred column for each of
                                    // the four summary rows, so n such columns cost 4n passes over
                                    // the same keys.
                                    int valueCount = col.Layer.CalcStatistics( col.Index, objectKeys, out sum, out min, out max );
                                    if( valueCount == 0 )
                                        data[i] = " ";
                                    else if( col.Type == LayerColumnType.Double )
                                        data[i] = max.ToString( "N" + col.DecimalPlaces );
                                    else if( col.Type == LayerColumnType.Integer )
                                        data[i] = max.ToString( "N0" );
                                }
                                else
                                    data[i] = "";
                            }
                            report.AddTableRow( data, null, true );

                            // Same pass as the maximum row, filled from min instead.
                            data[0] = GuiManager.StringTable.Get( "frmStatisticsMinimum" );
                            for( int i = 1; i < data.Length; i++ ) {
                                if( alignCenter[i] ) {
                                    Column col = layer.Columns[columnIndices[i - 1]];
                                    int valueCount = col.Layer.CalcStatistics( col.Index, objectKeys, out sum, out min, out max );
                                    if( valueCount == 0 )
                                        data[i] = " ";
                                    else if( col.Type == LayerColumnType.Double )
                                        data[i] = min.ToString( "N" + col.DecimalPlaces );
                                    else if( col.Type == LayerColumnType.Integer )
                                        data[i] = min.ToString( "N0" );
                                }
                                else
                                    data[i] = "";
                            }
                            report.AddTableRow( data, null, true );

                            data[0] = GuiManager.StringTable.Get( "frmStatisticsAverage" );
                            for( int i = 1; i < data.Length; i++ ) {
                                if( alignCenter[i] ) {
                                    Column col = layer.Columns[columnIndices[i - 1]];
                                    // Average is sum / valueCount in decimal arithmetic, and the
                                    // division is reached only when valueCount is not 0. Example:
                                    // sum 10 over 3 values gives 3.333…, shown as "3" with N0 or
                                    // "3.33" with N2.
                                    int valueCount = col.Layer.CalcStatistics( col.Index, objectKeys, out sum, out min, out max );
                                    if( valueCount == 0 )
                                        data[i] = " ";
                                    else if( col.Type == LayerColumnType.Double )
                                        data[i] = ( sum / valueCount ).ToString( "N" + col.DecimalPlaces );
                                    else if( col.Type == LayerColumnType.Integer )
                                        data[i] = ( sum / valueCount ).ToString( "N0" );
                                }
                                else
                                    data[i] = "";
                            }
                            report.AddTableRow( data, null, true );

                            // Same pass once more for the sum, formatted like the other rows.
                            data[0] = GuiManager.StringTable.Get( "frmStatisticsSum" );
                            for( int i = 1; i < data.Length; i++ ) {
                                if( alignCenter[i] ) {
                                    Column col = layer.Columns[columnIndices[i - 1]];
                                    int valueCount = col.Layer.CalcStatistics( col.Index, objectKeys, out sum, out min, out max );
                                    if( valueCount == 0 )
                                        data[i] = " ";
                                    else if( col.Type == LayerColumnType.Double )
                                        data[i] = sum.ToString( "N" + col.DecimalPlaces );
                                    else if( col.Type == LayerColumnType.Integer )
                                        data[i] = ( sum ).ToString( "N0" );
                                }
                                else
                                    data[i] = "";
                            }
                            report.AddTableRow( data, null, true );

                            // The table is closed only after the statistic rows, so they belong to
                            // the same table as the data rows and share its columns.
                            report.CloseTable();
                        }
                        else {
                            // Without statistics the header arrays map one to one onto
                            // columnIndices and no label column is added.
                            string[] colNames = new string[columnIndices.Length];
                            float[] colWidths = new float[columnIndices.Length];
                            bool[] alignCenter = new bool[columnIndices.Length];
                            for( int i = 0; i < colNames.Length; i++ ) {
                                colNames[i] = layer.Columns[columnIndices[i]].Name;
                                colWidths[i] = -1;
                                alignCenter[i] = ( layer.Columns[columnIndices[i]].Type != LayerColumnType.String );
                            }
                            report.AddTable( colNames, alignCenter, null, 100f, colWidths, false );

                            int progressSteps = Math.Max( objectKeys.Length / 100, 1 );

                            for( int i = 0; i < objectKeys.Length; i++ ) {
                                // Keys are turned into row positions here as well;
                                // insertFirstBlank is false because this table has no label
                                // column.
                                InsertTableRow( layer, layer.GetObjectIndex(objectKeys[i]), report, columnIndices, false );
                                if( i % progressSteps == 0 ) {
                                    fireProgressStep( i, objectKeys.Length, GuiManager.StringTable.Get( "ExportingLayerToPdf" ) );
                                }
                            }
                            report.CloseTable();
                        }
                        // Both targets may be given and each is rendered separately; with both
                        // null the report is built but written nowhere.
                        if( fileName != null ) {
                            report.RenderReport( fileName );
                        }
                        // When fileName and stream are both set, the same report object is
                        // rendered twice, first to the file and then to the stream.
                        if( stream != null ) {
                            report.RenderReport( stream );
                        }
                    }
                }
                finally {
                    // Undoes only a load made by this call, on success and on failure alike.
                    if( loaded ) {
                        layer.Project.CloseResource( layer );
                    }
                }
            }
        }

        /// <summary>
        /// creates a layer report. the columns must be given as well as the object indices.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="fileName"></param>
        /// <param name="stream"></param>
        /// <param name="columnIndices"></param>
        /// <param name="onlySelected"></param>
        public void CreateLayerReport( Layer layer, string fileName, Stream stream, int[] columnIndices, bool onlySelected ) {
            // Forwards to the overload below with the application held by GuiComponentAccessor.
            CreateLayerReport( GuiComponentAccessor.Instance.RegioApplication, layer, fileName, stream, columnIndices, onlySelected );
        }
        
        /// <summary>
        /// creates a layer report. the columns must be given as well as the object indices.
        /// </summary>
        /// <param name="application">The RegioApplication object to use</param>
        /// <param name="layer">The layer to print</param>
        /// <param name="fileName">The file to write the report to</param>
        /// <param name="stream">The stream to write the report to (used when model send is performed)</param>
        /// <param name="columnIndices">The indices of the columns to export</param>
        /// <param name="onlySelected">Boolean: true if only the selected objects should be exported, false if the entire layer will be exported</param>
        public void CreateLayerReport( RegioApplication application, Layer layer, string fileName, Stream stream, int[] columnIndices, bool onlySelected ) {
            // A null layer returns without building a report or writing to fileName or stream.
            if( layer != null ) {
                bool loaded = false;
                try {
                    if( !layer.IsLocalOpen ) {
                        loaded = true;
                        layer.Project.LoadResource( layer );
                    }
                    // The report is disposed by the using block before the finally block closes a
                    // layer this call opened.
                    using( ReportContainer report = ReportManager.Instance.CreateReport( application ) ) {
                        report.CreateNewSection( 297f, 210f );
                        report.AddSymeLorHeader( "", null );
                        report.AddFooter();

                        report.AddHeading2( layer.Name );
                        report.AddGap( 5.0f );

                        // Header arrays map one to one onto columnIndices; every column whose type
                        // is not String is centred.
                        string[] colNames = new string[columnIndices.Length];
                        float[] colWidths = new float[columnIndices.Length];
                        bool[] alignCenter = new bool[columnIndices.Length];
                        for( int i = 0; i < colNames.Length; i++ ) {
                            colNames[i] = layer.Columns[columnIndices[i]].Name;
                            colWidths[i] = -1;
                            alignCenter[i] = (layer.Columns[columnIndices[i]].Type != LayerColumnType.String );
                        }
                        report.AddTable( colNames, alignCenter, null, 100f, colWidths, false );

                        // onlySelected takes row positions straight from layer.SelectedIndices,
                        // with no key lookup; otherwise every row from 0 to ObjectCount - 1 is
                        // written in storage order.
                        if( onlySelected ) {
                            // An empty selection gives a table with no data rows, and no progress
                            // event fires because the loop body never runs.
                            int[] objectIndices = layer.SelectedIndices;
                            int progressSteps = Math.Max( objectIndices.Length / 100, 1 );

                            for( int i = 0; i < objectIndices.Length; i++ ) {
                                InsertTableRow( layer, objectIndices[i], report, columnIndices, false );
                                if( i % progressSteps == 0 ) {
                                    fireProgressStep( i, objectIndices.Length, GuiManager.StringTable.Get( "ExportingLayerToPdf" ) );
                                }
                            }
                        }
                        else {
                            // Example: ObjectCount 250 gives a step of 2, so progress fires on
                            // every second row; below 200 objects it fires on every row.
                            int progressSteps = Math.Max( layer.ObjectCount / 100, 1 );
                            // Rows are addressed by position here, unlike the key-based overload
                            // above.
                            for( int i = 0; i < layer.ObjectCount; i++ ) {
                                InsertTableRow( layer, i, report, columnIndices, false );
                                if( i % progressSteps == 0 ) {
                                    fireProgressStep( i, layer.ObjectCount, GuiManager.StringTable.Get( "ExportingLayerToPdf" ) );
                                }
                            }
                        }
                        // Either target, both or neither may be set; each non-null one receives
                        // its own rendering.
                        if( fileName != null ) {
                            report.RenderReport( fileName );
                        }
                        if( stream != null ) {
                            report.RenderReport( stream );
                        }
                    }
                }
                finally {
                    if( loaded ) {
                        layer.Project.CloseResource( layer );
                    }
                }
            }
        }
        
        #endregion
        
        #region "method: CreateLayoutReport(layout as layout, fileName as string)"
        /// <summary>
        /// Creates a layout report containing all pages, each on one image.
        /// </summary>
        /// <param name="layout">the layout to export</param>
        /// <param name="fileName">the output file</param>
        /// <param name="resolution">The resolution of the map image</param>
        /// <param name="asEmf">export as emf (true) or bitmap</param>
        public void CreateLayoutReport( Layout layout, string fileName, Int32 resolution, bool asEmf ) {
            // Forwards with the application held by GuiComponentAccessor; every section and every
            // page of the layout is exported.
            CreateLayoutReport( GuiComponentAccessor.Instance.RegioApplication, layout, fileName, resolution, asEmf );
        }

        /// <summary>
        /// Creates a layout report containing all pages.
        /// </summary>
        /// <param name="application">The RegioApplication object to use</param>
        /// <param name="layout">the layout to export</param>
        /// <param name="fileName">the output file</param>
        /// <param name="resolution">The resolution of the map image</param>
        /// <param name="asEmf">export as emf (true) or bitmap</param>
        public void CreateLayoutReport( RegioApplication application, Layout layout, string fileName, Int32 resolution, bool asEmf ) {
            // Set only when this call loads the layout, so the finally block closes nothing the
            // caller had opened.
            bool loaded = false;
            if( layout != null ) {
                    try {
                    // loaded is set before LoadResource, so a failing load is still followed by
                    // CloseResource.
                    if( !layout.IsLocalOpen ) {
                        loaded = true;
                        layout.Project.LoadResource( layout );
                    }
                    // The report is disposed by the using block before the finally block closes
                    // the layout.
                    using( ReportContainer report = ReportManager.Instance.CreateReport( application ) ) {
                        // Each layout section becomes one report section sized from that section,
                        // and every page inside it becomes one full-page image.
                        Section[] sections = layout.GetSections();
                        Image image = null;
                        // Collects every page image across all sections so they can be released
                        // together once the report has been rendered, rather than inside the page
                        // loop.
                        System.Collections.Generic.List<Image> images = new System.Collections.Generic.List<Image>();
                        foreach( Section section in sections ) {                        
                            // Pixel size per section: layout units are converted to millimetres,
                            // then to pixels at the given resolution. A higher resolution gives a
                            // larger bitmap and more memory per page for the same section.
                            Size size = new Size( ( Int32 ) UnitConverter.MmToPixel( UnitConverter.LayoutUnitsToMm( section.Width ), resolution ), ( Int32 ) UnitConverter.MmToPixel( UnitConverter.LayoutUnitsToMm( section.Height ), resolution ) );
                            // The report section takes the section size divided by 100; margins
                            // and paddings are set to zero so the page image can cover the whole
                            // page.
                            report.CreateNewSection( section.Width / 100, section.Height / 100 );
                            report.SetSectionMargins( new float[] { 0.0f, 0.0f, 0.0f, 0.0f } );
                            report.SetSectionPaddings( new float[]{ 0.0f, 0.0f, 0.0f, 0.0f } );
                        
                            Page[] pages = section.GetPages();
                            foreach( SymeLor.GeoMarketing.Api.Page page in pages ) {
                                // Both cleanups run before the bitmap of each page is allocated,
                                // and CleanupCache runs again once the page has been drawn.
                                application.InternalApplication.CleanupCache();
                                layout.Project.Application.MemoryCleanup();
                                // pageBitmap and its Graphics last for one page only; what the
                                // report keeps must be a separate image, either the metafile or
                                // the bitmap copy made below.
                                using( Bitmap pageBitmap = new Bitmap( size.Width, size.Height ) ) {
                                    using( Graphics graphics = System.Drawing.Graphics.FromImage( pageBitmap ) ) {
                                        if( asEmf ) {
                                            // The metafile is created against the bitmap's device
                                            // context, which supplies its reference; the HDC has
                                            // to be released before that Graphics is disposed, and
                                            // it is not drawn on afterwards.
                                            IntPtr hdc = graphics.GetHdc();
                                            System.Drawing.Imaging.Metafile enh = new System.Drawing.Imaging.Metafile( hdc, new RectangleF( 0, 0, size.Width, size.Height ), System.Drawing.Imaging.MetafileFrameUnit.Pixel, System.Drawing.Imaging.EmfType.EmfOnly );
                                            graphics.ReleaseHdc( hdc );
                                            graphics.Dispose();
                                            // Drawing goes through a separate Graphics on the
                                            // metafile; GDI+ finishes the recording when that
                                            // Graphics is disposed, so the using block has to end
                                            // before the metafile is used as an image.
                                            using( Graphics g = System.Drawing.Graphics.FromImage( enh ) ) {
                                                page.DrawTo( g, new RECTANGLE( 0, 0, size.Width, size.Height ), true );
                                            }
                                            image = enh;
                                        }
                                        else {
                                            // The bitmap branch draws straight into pageBitmap
                                            // over its full size.
                                            page.DrawTo( graphics, new RECTANGLE( 0, 0, pageBitmap.Size.Width, pageBitmap.Size.Height ), true );
                                            // A copy is taken because pageBitmap is disposed when
                                            // its using block ends; the copy is what the report
                                            // and the images list keep.
                                            image = new Bitmap( pageBitmap );
                                        }
                                    }
                                    // After each page the cache is cleared and a full garbage
                                    // collection is forced before the image is added to the
                                    // report.
                                    application.InternalApplication.CleanupCache();
                                    System.GC.Collect();
                                    report.AddFullPageImage( image );
                                    images.Add( image );
                                }
                            }
                        }
                        // Every page image is disposed after rendering.
                        report.RenderReport( fileName );
                        foreach( Image pageImage in images ) {
                            pageImage.Dispose();
                        }
                    }
                }
                finally {
                    // Closes the layout only when this call loaded it.
                    if( loaded ) {
                        layout.Project.CloseResource( layout );
                    }
                }
            }
        }

        /// <summary>
        /// Creates a layout report containing the first page of a layout.
        /// </summary>
        /// <param name="layout">the layout to export</param>
        /// <param name="fileName">the output file</param>
        /// <param name="layoutSize">The size of a page. Used for increased resolution.</param>
        /// <param name="resolution">The resolution of the map image</param>
        /// <param name="asEmf">export as emf (true) or bitmap</param>
        [Obsolete( "Exports first page of layout. Use CreateLayoutReport without layoutSize instead" )]
        public void CreateLayoutReport( Layout layout, string fileName, SizeF layoutSize, Int32 resolution, bool asEmf ) {
            // All disposable locals are declared before the try block so the finally block can
            // release whatever was created before a failure.
            bool loaded = false;
            ReportContainer report = null;
            Bitmap pageBitmap = null;
            Graphics graphics = null;
            Image Image = null;
            if( layout != null ) {
                try {
                    if( !layout.IsLocalOpen ) {
                        loaded = true;
                        layout.Project.LoadResource( layout );
                    }

                    // Uses the application held by GuiComponentAccessor; this overload takes no
                    // application argument.
                    report = ReportManager.Instance.CreateReport(GuiComponentAccessor.Instance.RegioApplication);
                    // Only the first section's size shapes the report section, and only the first
                    // page of the layout is drawn.
                    report.CreateNewSection( layout.GetSections()[0].Width / 100, layout.GetSections()[0].Height / 100 );
                    report.SetSectionMargins( new float[] { 0.0f, 0.0f, 0.0f, 0.0f } );
                    report.SetSectionPaddings( new float[] { 0.0f, 0.0f, 0.0f, 0.0f } );

                    Image = null;

                    // The pixel size comes from layoutSize, read as millimetres, not from the
                    // section; the page is drawn at that size while the report section keeps the
                    // first section's size.
                    Size Size = new Size( ( Int32 ) UnitConverter.MmToPixel( layoutSize.Width, resolution ), ( Int32 ) UnitConverter.MmToPixel( layoutSize.Height, resolution ) );

                    // cleanup unused additional memory
                    layout.Project.Application.MemoryCleanup();

                    pageBitmap = new Bitmap(Size.Width, Size.Height);
                    graphics = Graphics.FromImage( pageBitmap );

                    // Same metafile steps as the multi-page overload, with explicit Dispose calls
                    // in place of using blocks: the bitmap Graphics after ReleaseHdc, then the
                    // metafile Graphics after DrawTo to finish the recording. graphics then refers
                    // to a disposed object, which the finally block disposes again.
                    if( asEmf ) {
                        IntPtr hdc = graphics.GetHdc();
                        System.Drawing.Imaging.Metafile enh = new System.Drawing.Imaging.Metafile( hdc, new RectangleF( 0, 0, Size.Width, Size.Height ), System.Drawing.Imaging.MetafileFrameUnit.Pixel, System.Drawing.Imaging.EmfType.EmfOnly );
                        graphics.ReleaseHdc( hdc );
                        graphics.Dispose();
                        graphics = Graphics.FromImage( enh );
                        layout.GetFirstPage().DrawTo( graphics, new RECTANGLE( 0, 0, Size.Width, Size.Height ), true );
                        graphics.Dispose();

                        Image = enh;
                    }
                    else {
                        layout.GetFirstPage().DrawTo( graphics, new RECTANGLE( 0, 0, pageBitmap.Size.Width, pageBitmap.Size.Height ), true );
                        // In this branch Image and pageBitmap refer to the same bitmap, so the
                        // finally block reaches it through both variables.
                        Image = pageBitmap;
                    }

                    // cleanup unused additional memory
                    GuiComponentAccessor.Instance.RegioApplication.InternalApplication.CleanupCache();

                    report.AddFullPageImage( Image );
                    report.RenderReport( fileName );
                }
                finally {
                    // Release order: graphics, bitmap, image, then the report, and last the layout
                    // if this call opened it.
                    if( graphics != null ) {
                        graphics.Dispose();
                    }
                    if( pageBitmap != null ) {
                        pageBitmap.Dispose();
                    }
                    if( Image != null ) {
                        Image.Dispose();
                    }
                    if( report != null ) {
                        ( ( IDisposable ) report ).Dispose();
                    }
                    if( loaded ) {
                        layout.Project.CloseResource( layout );
                    }
                }
            }
        }

        /// <summary>
        /// Raises ProgressStep only when a handler is attached, so with no subscriber the layer
        /// reports run without any progress calls.
        /// </summary>
        private void fireProgressStep( int Value, int Max, string Desc ) {
            if( ProgressStep != null ) {
                ProgressStep( Value, Max, Desc );
            }
        }

        #endregion

        #region "helper methods: InsertTableRow(layer as layer, objectIndex as integer, reportContainer as reportContainer, columnIndices() as integer, insertFirstBlank as boolean)"

        /// <summary>
        /// Writes one object row. count is the position of the first value cell: 1 when a blank
        /// label cell leads, 0 otherwise. Example: columnIndices {4, 7} with insertFirstBlank gives
        /// {"", value of column 4, value of column 7}; without it, {value of column 4, value of
        /// column 7}. rowIndex is a row position, and the values come formatted from
        /// GetFormattedValue.
        /// </summary>
        private void InsertTableRow( Layer layer, int rowIndex, ReportContainer container, int[] columnIndices, bool insertFirstBlank ) {
            string[] data;
            int count = 0;
            if( insertFirstBlank ) {
                data = new string[ columnIndices.Length + 1 ];
                data[0] = "";
                count = 1;
            }
            else {
                data = new string[ columnIndices.Length ];
            }
            // j walks the cell positions while j - count walks columnIndices, so the two stay in
            // step whatever the offset.
            for( int j = count; j < ( columnIndices.Length + count ); j++ ) {
                data[j] = layer.GetFormattedValue( rowIndex, columnIndices[j-count] );
            }
            container.AddTableRow( data, null, false );
        }

        #endregion

        #region DistanceMatrix methods

        #region CreatePDF

        /// <summary>
        /// Creates the DistanceMatrix table as PDF to Destination.PDFPath.
        /// </summary>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceMatrixReport( DistanceMatrixSettings settings, DistanceMatrixData data ) {
            // Forwards with the application held by GuiComponentAccessor.
            CreateDistanceMatrixReport( GuiComponentAccessor.Instance.RegioApplication, settings, data );
        }

        /// <summary>
        /// Creates the DistanceMatrix table as PDF to Destination.PDFPath.
        /// </summary>
        /// <param name="application">The RegioApplication object to use.</param>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceMatrixReport( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            // Checked before anything is opened, so an unsupported feature throws
            // NotSupportedException without touching the temp file or the PDF path.
            if ( !FeatureManager.SupportsFeature( "DistanceMatrix" ) ) {
                throw new NotSupportedException();
            }
            try {
                // UseAirLineDistance selects the reader for records with one value block;
                // otherwise records with two value blocks are expected.
                if ( settings.UseAirLineDistance ) {
                    CreateAirlinePDF( application, settings, data );
                }
                else {
                    CreateRoutePDF( application, settings, data );
                }
            }
            catch ( Exception ) {
                // The exception is rethrown unchanged, so callers see the original type and stack
                // trace.
                throw;
            }
        }

        /// <summary>
        /// Writes the airline matrix as PDF tables of at most PdfColumnNumberPerTable value columns
        /// each, plus a leading name column. Without Transpose every record is a row and data.Names
        /// are the columns; with Transpose records become columns and data.Names the rows.
        /// Cancelling throws TransactionCancelledException between tables; the streams are closed,
        /// and no PDF is produced because RenderReport is never reached.
        /// </summary>
        private void CreateAirlinePDF( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            FileStream fs = null;
            BinaryReader br = null;
            EventProgressParam progress = null;
            try {
                // FileMode.Open requires the temp file to exist; a missing file throws before any
                // report is created, and the catch block then finds both streams still null.
                fs = File.Open( data.TempPath, FileMode.Open );
                // ReadString decodes the length-prefixed names with this encoding, so it has to
                // match the encoding they were written with.
                br = new BinaryReader( fs, Encoding.UTF8 );
                using ( ReportContainer report = ReportManager.Instance.CreateReport( application ) ) {
                    report.CreateNewSection( 297f, 210f );
                    report.AddSymeLorHeader( "", null );
                    report.AddFooter();
                    report.AddHeading2( settings.PdfReportName );
                    report.AddGap( 5.0f );

                    string[] names = new string[0];

                    if ( !data.Transpose ) {
                        //calculate number of tables to show
                        int numberOfTables = ( int )Math.Ceiling( (float)data.Names.Length / (float)(settings.PdfColumnNumberPerTable));

                        // Tables needed: ceil(name count / columns per table). Example: 25 names
                        // with 10 per table give ceil(2.5) = 3 tables, and progress runs from 0 to
                        // 3. With no names there are no tables and only the headings are rendered.
                        Progress prog = new Progress( "Progress_CreatePDF", 0, numberOfTables, 0, true );
                        // The progress object comes from the project backend; its Cancelled flag
                        // is polled after each FireStep below.
                        progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                        progress.FireStart();

                        // Second heading, after the report name, above the first table.
                        report.AddHeading2( settings.OptimizedTableName );
                        report.AddGap( 5.0f );

                        for ( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( n );
                            // Polled once per table, so a cancel takes effect only between tables,
                            // never inside one.
                            if ( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }

                            // Every table after the first starts on a new page.
                            if ( n > 0 ) {
                                report.AddPageBreak();
                            }

                            // Value columns in table n: what remains after n full tables, capped
                            // at PdfColumnNumberPerTable. Example: 25 names, 10 per table, n = 2
                            // gives min(10, 25 - 20) = 5.
                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.Names.Length - n * settings.PdfColumnNumberPerTable);
                            // One extra cell in front for the row names; its header text stays
                            // empty.
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for ( int i = 0; i < nNames.Length; i++ ) {
                                nNames[i] = "";
                                alignCenter[i] = false;
                            }
                            // i = -1 never passes the i >= 0 test, so header cell 0 keeps its
                            // empty text; the other cells get the names of this table's columns.
                            for ( int i = -1; i < nNumberColumn; i++ ) {
                                if ( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.Names.Length ) {
                                    nNames[i + 1] = data.Names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            // Each cell gets 100 / (nNumberColumn + 1) percent of the table, and
                            // the table gets 100 * (nNumberColumn + 1) / (PdfColumnNumberPerTable
                            // + 1) percent. Example with 10 per table and 5 columns: cells of
                            // 16.67 % in a table of 54.5 %, about 9.09 % each, the same as in a
                            // full 11-cell table.
                            float[] nWidths = new float[nNumberColumn + 1];
                            for ( int i = 0; i < nWidths.Length; i++ ) {
                                nWidths[i] = 100f / ( nNumberColumn + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * ( nNumberColumn + 1f ) / ( settings.PdfColumnNumberPerTable + 1f ), nWidths, false );

                            // Row names are read again for every table, because each table visits
                            // every record once more.
                            names = new string[ data.FilePositions.Length ];
                            for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                                // Seeking to the record's start for each table makes every table
                                // independent of where the previous read stopped.
                                fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                                float[] distances = new float[nNumberColumn];
                                names[i] = br.ReadString();
                                //seek to start position of data
                                for ( int j = 0; j < ( settings.PdfColumnNumberPerTable * n ); j++ ) {
                                    // Skips the values shown in earlier tables: table n starts
                                    // PdfColumnNumberPerTable * n singles after the name. Example:
                                    // n = 2 with 10 per table skips 20 singles, then reads 5.
                                    br.ReadSingle();
                                }
                                for ( int j = 0; j < nNumberColumn; j++ ) {
                                    distances[j] = br.ReadSingle();
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = names[i];
                                for ( int j = 0; j < distances.Length; j++ ) {
                                    // Infinity marks a missing distance and leaves the cell empty;
                                    // any other value is rounded to three decimals, printed in the
                                    // current culture and followed by a space and
                                    // ExportLengthUnitStrings[3]. Example: 12.34567 becomes 12.346
                                    // plus the unit text.
                                    if ( Single.IsInfinity( distances[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else {
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( distances[j], 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }
                    }
                    else {
                        // With Transpose every record becomes a column, so all record names are
                        // read first for the headers, and the table count follows the record
                        // count.
                        names = new string[data.FilePositions.Length];

                        for( int i = 0; i < data.FilePositions.Length; i++ ) {
                            fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                            names[i] = br.ReadString();
                        }

                        //calculate number of tables to show
                        int numberOfTables = (int)Math.Ceiling( (float)names.Length / (float)(settings.PdfColumnNumberPerTable));

                        // Example: 12 records with 5 per table give 3 tables.
                        Progress prog = new Progress( "Progress_CreatePDF", 0, numberOfTables, 0, true );
                        progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                        progress.FireStart();

                        report.AddHeading2( settings.OptimizedTableName );
                        report.AddGap( 5.0f );

                        for( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( n );
                            if( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }

                            if( n > 0 ) {
                                report.AddPageBreak();
                            }

                            // Columns come from records here: the records left after n full
                            // tables, capped at PdfColumnNumberPerTable.
                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.FilePositions.Length - (n * settings.PdfColumnNumberPerTable) );
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for( int i = 0; i < nNames.Length; i++ ) {
                                nNames[i] = "";
                                alignCenter[i] = false;
                            }
                            for( int i = -1; i < nNumberColumn; i++ ) {
                                if( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.FilePositions.Length ) {
                                    nNames[i + 1] = names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            float[] nWidths = new float[nNumberColumn + 1];
                            for( int i = 0; i < nWidths.Length; i++ ) {
                                // Here every cell width is 100 / (PdfColumnNumberPerTable + 1),
                                // whatever nNumberColumn is. Example: 10 per table gives 9.09 %
                                // per cell, so the 6 cells of a 5-record table add up to 54.5 % of
                                // that table's own width.
                                nWidths[i] = 100f / ( settings.PdfColumnNumberPerTable + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * ( nNumberColumn + 1f ) / ( settings.PdfColumnNumberPerTable + 1f ), nWidths, false );

                            // One row per entry of data.Names in every table, and each cell needs
                            // its own seek: record j, past its name and i singles, supplies
                            // element i of that record. Example: row i = 3 in a table covering
                            // records 10 to 14 reads the fourth single of each of those five
                            // records.
                            for( int i = 0; i < data.Names.Length; i++ ) {
                                float[] distances = new float[nNumberColumn];
                                //range for rows to display
                                for( int j = settings.PdfColumnNumberPerTable * n; j < Math.Min( settings.PdfColumnNumberPerTable * ( n + 1 ), data.FilePositions.Length ); j++ ) {
                                    fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                                    br.ReadString();
                                    for( int k = 0; k < i; k++ ) {
                                        br.ReadSingle();
                                    }
                                    distances[j - ( settings.PdfColumnNumberPerTable * n )] = br.ReadSingle();
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = data.Names[i];
                                for( int j = 0; j < distances.Length; j++ ) {
                                    if( Single.IsInfinity( distances[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else {
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( distances[j], 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }
                    }
                    // The input streams are closed before RenderReport, so the temp file is
                    // released before the PDF is produced; if rendering fails, the catch block
                    // calls Close on them a second time.
                    br.Close();
                    fs.Close();
                    // Clears the cache of GuiManager.RegioApplication and forces a full garbage
                    // collection before rendering.
                    GuiManager.RegioApplication.InternalApplication.CleanupCache();
                    System.GC.Collect();
                    // The output path comes from settings.PdfPath; no path parameter exists.
                    report.RenderReport( settings.PdfPath );
                }
            }
            catch ( Exception ) {
                // On any failure, cancellation included, the reader and stream are closed and the
                // exception is rethrown; the report is disposed by its using block, and for a
                // failure before RenderReport no PDF is written.
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                throw;
            }
            finally {
                // FireReset runs on success, failure and cancellation alike, but only once a
                // progress object exists; a failure while opening the temp file leaves progress
                // null.
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        /// <summary>
        /// Like the airline variant, but each record holds two blocks of data.Names.Length singles
        /// after its name, and two groups of tables are written: the first block under
        /// OptimizedTableName, then after a page break the second block under DependentTableName.
        /// FastestRoutes decides the formatting: with it set the first block is shown as hours and
        /// minutes and the second as rounded values with ExportLengthUnitStrings[3]; without it,
        /// the other way round.
        /// </summary>
        private void CreateRoutePDF( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            FileStream fs = null;
            BinaryReader br = null;
            EventProgressParam progress = null;
            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                using ( ReportContainer report = ReportManager.Instance.CreateReport( application ) ) {
                    report.CreateNewSection( 297f, 210f );
                    report.AddSymeLorHeader( "", null );
                    report.AddFooter();
                    // The report name is added with AddHeader and no gap, where the airline
                    // variant uses AddHeading2 followed by a gap.
                    report.AddHeader( settings.PdfReportName );

                    string[] names = new string[0];

                    if ( !data.Transpose ) {
                        //calculate number of tables to show
                        int numberOfTables = (int)Math.Ceiling( (float)data.Names.Length / (float)(settings.PdfColumnNumberPerTable));

                        // The maximum is twice the table count because each of the two table
                        // groups steps once per table.
                        Progress prog = new Progress( "Progress_CreatePDF", 0, 2 * numberOfTables, 0, true );
                        progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                        progress.FireStart();

                        report.AddHeading2( settings.OptimizedTableName );
                        report.AddGap( 5.0f );

                        for ( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( n );
                            if ( progress.Cancelled ) {
                                // Polled once per table of the first group; a cancel throws before
                                // that table is added.
                                throw new TransactionCancelledException();
                            }

                            if ( n > 0 ) {
                                report.AddPageBreak();
                            }

                            // Same column count rule as the airline variant: the remainder after n
                            // full tables, capped at PdfColumnNumberPerTable.
                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.Names.Length - (n * settings.PdfColumnNumberPerTable) );
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for ( int i = 0; i < nNames.Length; i++ ) {
                                nNames[i] = "";
                                alignCenter[i] = false;
                            }
                            for ( int i = -1; i < nNumberColumn; i++ ) {
                                if ( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.Names.Length ) {
                                    nNames[i + 1] = data.Names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            float[] nWidths = new float[nNumberColumn + 1];
                            for ( int i = 0; i < nWidths.Length; i++ ) {
                                nWidths[i] = 100f / ( nNumberColumn + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * (nNumberColumn + 1f) / (settings.PdfColumnNumberPerTable + 1f), nWidths, false );

                            // Reading starts at the record's name; the first block follows
                            // directly after it.
                            names = new string[ data.FilePositions.Length ];
                            for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                                fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                                float[] distances = new float[nNumberColumn];
                                names[i] = br.ReadString();
                                //seek to start position of data
                                for ( int j = 0; j < ( settings.PdfColumnNumberPerTable * n ); j++ ) {
                                    // Skips earlier tables' columns inside the first block before
                                    // this table's values are read.
                                    br.ReadSingle();
                                }
                                for ( int j = 0; j < nNumberColumn; j++ ) {
                                    distances[j] = br.ReadSingle();
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = names[i];
                                for ( int j = 0; j < distances.Length; j++ ) {
                                    if ( Single.IsInfinity( distances[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else if ( settings.FastestRoutes ) {
                                        // Splits the value into whole hours and the remaining
                                        // whole minutes. Example: 135.7 gives hours floor(2.26) =
                                        // 2 and minutes floor(135.7 - 120) = 15, shown as 2,
                                        // ExportLengthUnitStrings[1], a comma, then 15 and
                                        // ExportLengthUnitStrings[2]; 45 gives hours 0, so only 45
                                        // with the minutes text. Fractions of a minute are
                                        // dropped, never rounded up.
                                        int hours = (int)Math.Floor( distances[j] / 60 );
                                        int minutes = (int)Math.Floor( distances[j] - 60 * hours );
                                        string oneCell = String.Empty;
                                        if ( hours > 0 ) {
                                            oneCell = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        oneCell = oneCell + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        oneRow[j + 1] = oneCell;
                                    }
                                    else {
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( distances[j], 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }

                        // The second group always starts on a new page with its own heading and
                        // gap.
                        report.AddPageBreak();
                        report.AddHeading2( settings.DependentTableName );
                        report.AddGap( 5.0f );

                        for ( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( prog.Value + 1 );
                            if ( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }

                            if ( n > 0 ) {
                                report.AddPageBreak();
                            }

                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.Names.Length - ( n * settings.PdfColumnNumberPerTable ) );
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for ( int i = 0; i < nNames.Length; i++ ) {
                                alignCenter[i] = false;
                                nNames[i] = "";
                            }
                            for ( int i = -1; i < nNumberColumn; i++ ) {
                                if ( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.Names.Length ) {
                                    nNames[i + 1] = data.Names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            float[] nWidths = new float[nNumberColumn + 1];
                            for ( int i = 0; i < nWidths.Length; i++ ) {
                                nWidths[i] = 100f / ( nNumberColumn + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * ( nNumberColumn + 1f ) / ( settings.PdfColumnNumberPerTable + 1f ), nWidths, false );

                            names = new string[ data.FilePositions.Length ];
                            for( int i = 0; i < data.FilePositions.Length; i++ ) {
                                fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                                float[] times = new float[nNumberColumn];
                                names[i] = br.ReadString();
                                // Skips the whole first block so reading continues in the second
                                // block, then skips the earlier tables' columns inside it.
                                // Example: 8 names, n = 1, 5 per table skip 8 + 5 singles before
                                // reading.
                                for( int j = 0; j < data.Names.Length; j++ ) {
                                    br.ReadSingle();
                                }
                                //seek to start position of data
                                for( int j = 0; j < ( settings.PdfColumnNumberPerTable * n ); j++ ) {
                                    br.ReadSingle();
                                }
                                for( int j = 0; j < nNumberColumn; j++ ) {
                                    times[j] = br.ReadSingle();
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = names[i];
                                for( int j = 0; j < times.Length; j++ ) {
                                    if( Single.IsInfinity( times[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else if( settings.FastestRoutes ) {
                                        // With FastestRoutes the second block is shown rounded to
                                        // three decimals with ExportLengthUnitStrings[3]; without
                                        // it as hours and minutes.
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( times[j], 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                    else {
                                        int hours = (int)Math.Floor( times[j] / 60 );
                                        int minutes = (int)Math.Floor( times[j] - 60 * hours );
                                        string oneCell = String.Empty;
                                        if( hours > 0 ) {
                                            oneCell = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        oneCell = oneCell + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        oneRow[j + 1] = oneCell;
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }
                    }
                    else {
                        // With Transpose all record names are read up front; they head the columns
                        // of both table groups.
                        names = new string[data.FilePositions.Length];

                        for( int i = 0; i < data.FilePositions.Length; i++ ) {
                            fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                            names[i] = br.ReadString();
                        }

                        //calculate number of tables to show
                        int numberOfTables = (int)Math.Ceiling( (float)names.Length / (float)(settings.PdfColumnNumberPerTable));

                        // The maximum is again twice the table count, one step per table in each
                        // group.
                        Progress prog = new Progress( "Progress_CreatePDF", 0, 2 * numberOfTables, 0, true );
                        progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                        progress.FireStart();

                        report.AddHeading2( settings.OptimizedTableName );
                        report.AddGap( 5.0f );

                        for( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( n );
                            if( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }

                            if( n > 0 ) {
                                report.AddPageBreak();
                            }

                            // Columns come from records: the records left after n full tables,
                            // capped at PdfColumnNumberPerTable.
                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.FilePositions.Length - ( n * settings.PdfColumnNumberPerTable ) );
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for( int i = 0; i < nNames.Length; i++ ) {
                                alignCenter[i] = false;
                                nNames[i] = "";
                            }
                            for( int i = -1; i < nNumberColumn; i++ ) {
                                if( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.FilePositions.Length ) {
                                    nNames[i + 1] = names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            float[] nWidths = new float[nNumberColumn + 1];
                            for( int i = 0; i < nWidths.Length; i++ ) {
                                nWidths[i] = 100f / ( settings.PdfColumnNumberPerTable + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * ( nNumberColumn + 1f ) / ( settings.PdfColumnNumberPerTable + 1f ), nWidths, false );

                            for( int i = 0; i < data.Names.Length; i++ ) {
                                float[] times = new float[nNumberColumn];
                                // Record j supplies cell j - PdfColumnNumberPerTable * n: after
                                // its name, i singles are skipped and element i of the first block
                                // is read.
                                for( int j = settings.PdfColumnNumberPerTable * n; j < Math.Min( settings.PdfColumnNumberPerTable * ( n + 1 ), data.FilePositions.Length ); j++ ) {
                                    fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                                    br.ReadString();
                                    for( int k = 0; k < i; k++ ) {
                                        br.ReadSingle();
                                    }
                                    times[j - ( settings.PdfColumnNumberPerTable * n )] = br.ReadSingle();
                                    // Reads on through the record, but the values are not used;
                                    // the next record begins with a fresh seek.
                                    for( int k = 0; k < data.Names.Length; k++ ) {
                                        br.ReadSingle();
                                    }
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = data.Names[i];
                                for( int j = 0; j < times.Length; j++ ) {
                                    if( Single.IsInfinity( times[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else if( settings.FastestRoutes ) {
                                        int hours = (int)Math.Floor( times[j] / 60 );
                                        int minutes = (int)Math.Floor( times[j] - 60 * hours );
                                        string oneCell = String.Empty;
                                        if( hours > 0 ) {
                                            oneCell = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        oneCell = oneCell + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        oneRow[j + 1] = oneCell;
                                    }
                                    else {
                                        // In this branch the value is rounded to one decimal place
                                        // before the unit text. Example: 12.36 becomes 12.4.
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( times[j], 1 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }

                        report.AddPageBreak();
                        report.AddHeading2( settings.DependentTableName );
                        report.AddGap( 5.0f );

                        for( int n = 0; n < numberOfTables; n++ ) {
                            // Fire Progress for Cancellation update
                            progress.FireStep( prog.Value + 1 );
                            if( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }

                            if( n > 0 ) {
                                report.AddPageBreak();
                            }

                            int nNumberColumn = Math.Min( settings.PdfColumnNumberPerTable, data.FilePositions.Length - ( n * settings.PdfColumnNumberPerTable ) );
                            string[] nNames = new string[nNumberColumn + 1];
                            bool[] alignCenter = new bool[nNumberColumn + 1];
                            for( int i = 0; i < nNames.Length; i++ ) {
                                alignCenter[i] = false;
                                nNames[i] = "";
                            }
                            for( int i = -1; i < nNumberColumn; i++ ) {
                                if( i >= 0 && ( settings.PdfColumnNumberPerTable * n + i ) < data.FilePositions.Length ) {
                                    nNames[i + 1] = names[settings.PdfColumnNumberPerTable * n + i];
                                }
                            }
                            float[] nWidths = new float[nNumberColumn + 1];
                            for( int i = 0; i < nWidths.Length; i++ ) {
                                nWidths[i] = 100f / ( settings.PdfColumnNumberPerTable + 1 );
                            }
                            report.AddTable( nNames, alignCenter, null, 100.0f * ( nNumberColumn + 1f ) / ( settings.PdfColumnNumberPerTable + 1f ), nWidths, false );

                            for( int i = 0; i < data.Names.Length; i++ ) {
                                float[] times = new float[nNumberColumn];
                                for( int j = settings.PdfColumnNumberPerTable * n; j < Math.Min( settings.PdfColumnNumberPerTable * ( n + 1 ), data.FilePositions.Length ); j++ ) {
                                    fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                                    br.ReadString();
                                    // Skipping i singles and then data.Names.Length more lands on
                                    // element i of the second block. Example: 8 names and i = 3
                                    // skip 11 singles and read the twelfth.
                                    for( int k = 0; k < i; k++ ) {
                                        br.ReadSingle();
                                    }
                                    for( int k = 0; k < data.Names.Length; k++ ) {
                                        br.ReadSingle();
                                    }
                                    times[j - ( settings.PdfColumnNumberPerTable * n )] = br.ReadSingle();
                                }
                                string[] oneRow = new string[nNumberColumn + 1];
                                oneRow[0] = data.Names[i];
                                for( int j = 0; j < times.Length; j++ ) {
                                    if( Single.IsInfinity( times[j] ) ) {
                                        oneRow[j + 1] = "";
                                    }
                                    else if( settings.FastestRoutes ) {
                                        oneRow[j + 1] = Convert.ToString( (float)Math.Round( times[j], 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                    else {
                                        int hours = (int)Math.Floor( times[j] / 60 );
                                        int minutes = (int)Math.Floor( times[j] - 60 * hours );
                                        string oneCell = String.Empty;
                                        if( hours > 0 ) {
                                            oneCell = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        oneCell = oneCell + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        oneRow[j + 1] = oneCell;
                                    }
                                }
                                report.AddTableRow( oneRow, null, true );
                            }
                            report.CloseTable();
                        }
                    }
                    // Input streams are closed before rendering, as in the airline variant; the
                    // catch block closes them again if rendering fails.
                    br.Close();
                    fs.Close();
                    GuiManager.RegioApplication.InternalApplication.CleanupCache();
                    System.GC.Collect();
                    report.RenderReport( settings.PdfPath );
                }
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        #endregion

        #region CreateCSV

        /// <summary>
        /// Creates the DistanceMatrix table as CSV to Destination.CSVPath.
        /// </summary>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceCSV( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            // Defaults formatWithUnits to true, so cells carry unit text and the list exports
            // write no header line.
            CreateDistanceCSV( application, settings, data, true );
        }

        /// <summary>
        /// Creates the DistanceMatrix table as CSV to Destination.CSVPath.
        /// </summary>
        /// <param name="application">The RegioApplication object to use.</param>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <param name="formatWithUnits">True if values should contain unit text, otherwise false.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceCSV( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data, bool formatWithUnits ) {
            // Checked before any file is touched; an unsupported feature throws
            // NotSupportedException.
            if ( !FeatureManager.SupportsFeature( "DistanceMatrix" ) ) {
                throw new NotSupportedException();
            }
            try {
                // ExportCSVMatrix takes precedence when both flags are set; with neither set
                // nothing is written and no error is raised.
                if ( settings.UseAirLineDistance ) {
                    if ( settings.ExportCSVMatrix ) {
                        CreateAirlineCSVMatrix( application, settings, data, formatWithUnits );
                    }
                    else if ( settings.ExportCSVList ) {
                        CreateAirlineCSVList( application, settings, data, formatWithUnits );
                    }
                }
                else {
                    if ( settings.ExportCSVMatrix ) {
                        CreateRouteCSVMatrix( application, settings, data, formatWithUnits );
                    }
                    else if ( settings.ExportCSVList ) {
                        CreateRouteCSVList( application, settings, data, formatWithUnits );
                    }
                }
            }
            catch ( Exception ) {
                throw;
            }
        }

        /// <summary>
        /// Writes one tab-separated line per ordered pair with a finite value: origin name,
        /// destination name, distance. Pairs with an infinite value are left out, and so are pairs
        /// whose origin name equals the destination name, which also drops pairs of two different
        /// objects sharing one name.
        /// </summary>
        private void CreateAirlineCSVList( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data, bool formatWithUnits ) {
            FileStream fs = null;
            BinaryReader br = null;
            TextWriter tw = null;
            EventProgressParam progress = null;

            try {
                // FileMode.Open requires the temp file to exist; if it is missing, the exception
                // reaches the catch with all handles still null.
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                // append false overwrites any existing file at settings.CSVPath; Encoding.UTF8
                // writes a byte order mark at the start.
                tw = new StreamWriter( settings.CSVPath, false, Encoding.UTF8 );

                // Only raw output gets a header line, ExportLengthUnitStrings[4], [5] and [7]
                // joined by tabs; with units the file starts directly with data.
                if ( !formatWithUnits ) {
                    tw.WriteLine( settings.ExportLengthUnitStrings[4] + "\t" + settings.ExportLengthUnitStrings[5] + "\t" + settings.ExportLengthUnitStrings[7] );
                }

                if ( !data.Transpose ) {
                    // One progress step per record, matching the loop below.
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        // Polled once per record; a cancel leaves the lines written so far in the
                        // CSV, since the catch block only closes the writer.
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        string nameOrigin = br.ReadString();
                        // A record's singles follow the order of data.Names, so each iteration
                        // reads exactly one single, including the skipped self pair, and j always
                        // matches the value being read.
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            if ( nameOrigin.Equals( data.Names[j] ) ) {
                                //Distance to the same object not necessary
                                br.ReadSingle();
                            }
                            else {
                                float distance = br.ReadSingle();
                                if ( !( Single.IsInfinity( distance ) ) ) {
                                    // With units the value is rounded to three decimals and
                                    // followed by ExportLengthUnitStrings[3]; raw output prints
                                    // the float unrounded. Both use the current culture. Example:
                                    // 3.14159 gives 3.142 plus the unit text, or 3.14159 raw.
                                    if ( formatWithUnits ) {
                                        tw.WriteLine( nameOrigin + "\t" + data.Names[j] + "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                    }
                                    else {
                                        tw.WriteLine( nameOrigin + "\t" + data.Names[j] + "\t" + Convert.ToString( distance ) );
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    // With Transpose data.Names drives the outer loop and every record is visited
                    // for each name; each line has record j's name as origin and data.Names[i] as
                    // destination, with element i of record j as the value.
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        // Each cell costs a seek, so the work grows with the product of name count
                        // and record count, plus the skipped singles.
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            string nameOrigin = br.ReadString();
                            // A record named like data.Names[i] gets one read and is left; the
                            // next iteration seeks anew, so that read does not shift later cells.
                            if ( nameOrigin.Equals( data.Names[i] ) ) {
                                //Distance to the same object not necessary
                                br.ReadSingle();
                            }
                            else {
                                //Seek to position of i-th data
                                for ( int k = 0; k < i; k++ ) {
                                    br.ReadSingle();
                                }
                                float distance = br.ReadSingle();
                                //necessary for former generated binary files, where an object has sometimes distance to itself
                                if ( !nameOrigin.Equals( data.Names[i] ) && !( Single.IsInfinity( distance ) ) ) {
                                    if ( formatWithUnits ) {
                                        tw.WriteLine( nameOrigin + "\t" + data.Names[i] + "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                    }
                                    else {
                                        tw.WriteLine( nameOrigin + "\t" + data.Names[i] + "\t" + Convert.ToString( distance ) );
                                    }
                                }
                            }
                        }
                    }
                }
                // The writer is flushed and closed before the input streams; this is the only
                // point where the output is completed on success.
                tw.Flush();
                tw.Close();
                br.Close();
                fs.Close();
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                if ( tw != null ) {
                    tw.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        /// <summary>
        /// Writes one tab-separated line per ordered pair of distinct names: origin, destination,
        /// the first-block value and the second-block value. A line is written when at least one of
        /// the two values is finite, and an infinite value leaves its column empty. Example: first
        /// block infinite and second 12.5 in raw output give origin, destination, an empty field
        /// and 12.5.
        /// </summary>
        private void CreateRouteCSVList( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data, bool formatWithUnits ) {
            FileStream fs = null;
            BinaryReader br = null;
            TextWriter tw = null;
            EventProgressParam progress = null;

            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                tw = new StreamWriter( settings.CSVPath, false, Encoding.UTF8 );

                // Raw output gets a four-field header: ExportLengthUnitStrings[4] and [5], then
                // [6] before [7] with FastestRoutes, or [7] before [6] without it.
                if ( !formatWithUnits ) {
                    if ( settings.FastestRoutes ) {
                        tw.WriteLine( settings.ExportLengthUnitStrings[4] + "\t" + settings.ExportLengthUnitStrings[5] + "\t" + settings.ExportLengthUnitStrings[6] + "\t" + settings.ExportLengthUnitStrings[7] );
                    }
                    else {
                        tw.WriteLine( settings.ExportLengthUnitStrings[4] + "\t" + settings.ExportLengthUnitStrings[5] + "\t" + settings.ExportLengthUnitStrings[7] + "\t" + settings.ExportLengthUnitStrings[6] );
                    }
                }

                if ( !data.Transpose ) {
                    // Progress is created with a maximum of twice the record count; this loop
                    // steps once per record.
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, 2 * data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        // Every destination j seeks the record again and skips j singles, so cost
                        // per record grows with the square of the name count.
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                            string nameOrigin = br.ReadString();
                            //Seek to position of data element j
                            for ( int k = 0; k < j; k++ ) {
                                br.ReadSingle();
                            }
                            //Travel distances have the same values in both direction, so we use one travel direction
                            if ( nameOrigin.Equals( data.Names[j] ) ) {
                                //Distance of object to itself not necessary, both time and distance are not interesting
                                for ( int k = 0; k < ( data.Names.Length + 1 ); k++ ) {
                                    // Self pairs are left out; these reads only move the reader,
                                    // and the next j starts with a fresh seek.
                                    br.ReadSingle();
                                }
                            }
                            else {
                                //Build line which is written depending on fasterRoutes in distance, time or both
                                bool result = false;
                                string writeLine = nameOrigin + "\t" + data.Names[j] + "\t";
                                // Element j of the first block; an infinite value adds nothing,
                                // leaving this field empty.
                                float distance = br.ReadSingle();
                                if ( !( Single.IsInfinity( distance ) ) ) {
                                    result = true;
                                    // With FastestRoutes and units the first-block value becomes
                                    // hours and minutes; raw output keeps the float as it is.
                                    if ( settings.FastestRoutes ) {
                                        if ( formatWithUnits ) {
                                            int hours = (int)Math.Floor( distance / 60 );
                                            int minutes = (int)Math.Floor( distance - 60 * hours );
                                            if ( hours > 0 ) {
                                                writeLine = writeLine + Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                            }
                                            writeLine = writeLine + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        }
                                        else {
                                            writeLine += Convert.ToString( distance );
                                        }
                                    }
                                    else if ( formatWithUnits ) {
                                        writeLine = writeLine + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                    else {
                                        writeLine += Convert.ToString( distance );
                                    }
                                }
                                //Seek to travel time information
                                for ( int k = 0; k < ( data.Names.Length - 1 ); k++ ) {
                                    // After element j of the first block, data.Names.Length - 1
                                    // more singles lead to element j of the second block. Example:
                                    // 8 names and j = 2: two skipped, one read, seven skipped,
                                    // then the single at index 10 from the start of the values is
                                    // read.
                                    br.ReadSingle();
                                }
                                // The separator is added even when the first value was infinite,
                                // so the second value always stays in the fourth field.
                                writeLine += "\t";
                                distance = br.ReadSingle();
                                if ( !( Single.IsInfinity( distance ) ) ) {
                                    result = true;
                                    // With FastestRoutes the second block is printed as a rounded
                                    // value with ExportLengthUnitStrings[3]; without it, as hours
                                    // and minutes when units are on.
                                    if ( settings.FastestRoutes ) {
                                        if ( formatWithUnits ) {
                                            writeLine = writeLine + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                        }
                                        else {
                                            writeLine += Convert.ToString( distance );
                                        }
                                    }
                                    else if ( formatWithUnits ) {
                                        int hours = (int)Math.Floor( distance / 60 );
                                        int minutes = (int)Math.Floor( distance - 60 * hours );
                                        if ( hours > 0 ) {
                                            writeLine = writeLine + Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        writeLine = writeLine + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                    }
                                    else {
                                        writeLine += Convert.ToString( distance );
                                    }
                                }
                                //write if at least on time or distance is available (for e.g. ship routes)
                                if ( result ) {
                                    // A pair with both values infinite produces no line at all.
                                    tw.WriteLine( writeLine );
                                }
                            }
                        }
                    }
                }
                else {
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, 2 * data.Names.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    // With Transpose data.Names drives the outer loop; origin is record j's name,
                    // destination data.Names[i], and the values are element i of each block of
                    // record j.
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            string nameOrigin = br.ReadString();
                            //Seek to position of data element i
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            //Travel distances have the same values in both direction, so we use one travel direction
                            if ( nameOrigin.Equals( data.Names[i] ) ) {
                                //Distance of object to itself not necessary, both time and distance are not interesting
                                for ( int k = 0; k < ( data.Names.Length + 1 ); k++ ) {
                                    br.ReadSingle();
                                }
                            }
                            else {
                                //Build line which is written depending on fasterRoutes in distance, time or both
                                bool result = false;
                                string writeLine = nameOrigin + "\t" + data.Names[i] + "\t";
                                float distance = br.ReadSingle();
                                if ( !( Single.IsInfinity( distance ) ) ) {
                                    result = true;
                                    if ( settings.FastestRoutes ) {
                                        if ( formatWithUnits ) {
                                            int hours = (int)Math.Floor( distance / 60 );
                                            int minutes = (int)Math.Floor( distance - 60 * hours );
                                            if ( hours > 0 ) {
                                                writeLine = writeLine + Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                            }
                                            writeLine = writeLine + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                        }
                                        else {
                                            writeLine += Convert.ToString( distance );
                                        }
                                    }
                                    else if ( formatWithUnits ) {
                                         writeLine = writeLine + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                    }
                                    else {
                                        writeLine += Convert.ToString( distance );
                                    }
                                }
                                //Seek to travel time information
                                for ( int k = 0; k < ( data.Names.Length - 1 ); k++ ) {
                                    br.ReadSingle();
                                }
                                writeLine += "\t";
                                distance = br.ReadSingle();
                                if ( !( Single.IsInfinity( distance ) ) ) {
                                    result = true;
                                    if ( settings.FastestRoutes ) {
                                        if ( formatWithUnits ) {
                                            writeLine = writeLine + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3];
                                        }
                                        else {
                                            writeLine += Convert.ToString( distance );
                                        }
                                    }
                                    else if ( formatWithUnits ) {
                                        int hours = (int)Math.Floor( distance / 60 );
                                        int minutes = (int)Math.Floor( distance - 60 * hours );
                                        if ( hours > 0 ) {
                                            writeLine = writeLine + Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                        }
                                        writeLine = writeLine + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                    }
                                    else {
                                        writeLine += Convert.ToString( distance );
                                    }
                                }
                                //write if at least on time or distance is available (for e.g. ship routes)
                                if ( result ) {
                                    tw.WriteLine( writeLine );
                                }
                            }
                        }
                    }
                }
                tw.Flush();
                tw.Close();
                br.Close();
                fs.Close();
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                if ( tw != null ) {
                    tw.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        /// <summary>
        /// Writes the airline matrix as a tab-separated grid: the top-left field holds
        /// OptimizedTableName, then one header per column, then one line per row with one field per
        /// column. Infinite values give empty fields, so every line keeps the same number of tabs.
        /// </summary>
        private void CreateAirlineCSVMatrix( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data, bool formatWithUnits ) {
            FileStream fs = null;
            BinaryReader br = null;
            TextWriter tw = null;
            EventProgressParam progress = null;

            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                tw = new StreamWriter( settings.CSVPath, false, Encoding.UTF8 );

                // Written without a newline; the column headers follow on the same line.
                tw.Write( settings.OptimizedTableName );

                if ( !data.Transpose ) {
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    // Without Transpose the columns are data.Names, in the order the singles are
                    // stored in each record.
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        tw.Write( "\t" + data.Names[i] );
                    }

                    tw.WriteLine();

                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        // The record name starts the line, followed by its singles in the order of
                        // data.Names.
                        tw.Write( br.ReadString() );
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            float distance = br.ReadSingle();
                            // An infinite value writes only the tab, keeping later fields in their
                            // columns.
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else {
                                if ( formatWithUnits ) {
                                    tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                        }
                        tw.WriteLine();
                    }
                }
                else {
                    // Progress steps once per entry of data.Names, the rows of the transposed
                    // grid.
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, data.Names.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    // With Transpose the header lists the record names read from the temp file,
                    // and each line below belongs to one entry of data.Names.
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        tw.Write( "\t" + br.ReadString() );
                    }

                    tw.WriteLine();

                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        tw.Write( data.Names[i] );
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            br.ReadString();
                            // Skipping i singles reaches element i of record j; every field needs
                            // its own seek.
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            float distance = br.ReadSingle();
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else {
                                if ( formatWithUnits ) {
                                    tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                        }
                        tw.WriteLine();
                    }
                }
                tw.Flush();
                tw.Close();
                br.Close();
                fs.Close();
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                if ( tw != null ) {
                    tw.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        /// <summary>
        /// Writes two grids into one file: the first block under OptimizedTableName and, after two
        /// blank lines, the second block under DependentTableName. With FastestRoutes the first
        /// grid is shown as hours and minutes and the second as values rounded to three decimals
        /// with ExportLengthUnitStrings[3]; without it the roles swap. Raw output writes every
        /// finite value as an unformatted float.
        /// </summary>
        private void CreateRouteCSVMatrix( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data, bool formatWithUnits ) {
            FileStream fs = null;
            BinaryReader br = null;
            TextWriter tw = null;
            EventProgressParam progress = null;

            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                tw = new StreamWriter( settings.CSVPath, false, Encoding.UTF8 );

                tw.Write( settings.OptimizedTableName );

                if ( !data.Transpose ) {
                    // The maximum is twice the record count, one pass per grid.
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, 2 * data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        tw.Write( "\t" + data.Names[i] );
                    }

                    tw.WriteLine();

                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        tw.Write( br.ReadString() );
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            float distance = br.ReadSingle();
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else if ( settings.FastestRoutes ) {
                                if ( formatWithUnits ) {
                                    // Whole hours and remaining whole minutes, as in the PDF
                                    // export. Example: 75.9 gives 1 hour and 15 minutes; 30 gives
                                    // only 30 with the minutes text.
                                    int hours = (int)Math.Floor( distance / 60 );
                                    int minutes = (int)Math.Floor( distance - 60 * hours );
                                    string line = String.Empty;
                                    if ( hours > 0 ) {
                                        line = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                    }
                                    line = line + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                    tw.Write( "\t" + line );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                            else if ( formatWithUnits ) {
                                tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                            }
                            else {
                                tw.Write( "\t" + Convert.ToString( distance ) );
                            }

                        }
                        tw.WriteLine();
                    }

                    // Together with the line end of the last row, these two calls leave two empty
                    // lines between the grids.
                    tw.WriteLine();
                    tw.WriteLine();

                    tw.Write( settings.DependentTableName );
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        tw.Write( "\t" + data.Names[i] );
                    }
                    tw.WriteLine();
                    // The second pass seeks every record again and steps progress from i = 0 once
                    // more.
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        tw.Write( br.ReadString() );
                        // Reads past the whole first block to reach the second block of the
                        // record.
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            br.ReadSingle();
                        }
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            float distance = br.ReadSingle();
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else if ( settings.FastestRoutes ) {
                                if ( formatWithUnits ) {
                                    tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                            else if ( formatWithUnits ) {
                                int hours = ( int )Math.Floor( distance / 60 );
                                int minutes = ( int )Math.Floor( distance - 60 * hours );
                                string line = String.Empty;
                                if ( hours > 0 ) {
                                    line = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                }
                                line = line + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                tw.Write( "\t" + line );
                            }
                            else {
                                tw.Write( "\t" + Convert.ToString( distance ) );
                            }

                        }
                        tw.WriteLine();
                    }
                }
                else {
                    Progress prog = new Progress( "Progress_CreateCSVFile", 0, 2 * data.Names.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    // With Transpose both grids are headed by the record names, read from the temp
                    // file before each grid.
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        tw.Write( "\t" + br.ReadString() );
                    }

                    tw.WriteLine();

                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        // Each line belongs to one entry of data.Names; its fields are element i
                        // of every record's first block.
                        tw.Write( data.Names[i] );
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            br.ReadString();
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            float distance = br.ReadSingle();
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else if ( settings.FastestRoutes ) {
                                if ( formatWithUnits ) {
                                    int hours = ( int )Math.Floor( distance / 60 );
                                    int minutes = ( int )Math.Floor( distance - 60 * hours );
                                    string line = String.Empty;
                                    if ( hours > 0 ) {
                                        line = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                    }
                                    line = line + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                    tw.Write( "\t" + line );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                            else if ( formatWithUnits ) {
                                tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                            }
                            else {
                                tw.Write( "\t" + Convert.ToString( distance ) );
                            }

                        }
                        tw.WriteLine();
                    }

                    tw.WriteLine();
                    tw.WriteLine();

                    // Record names are read again for the second grid's header.
                    tw.Write( settings.DependentTableName );
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        tw.Write( "\t" + br.ReadString() );
                    }
                    tw.WriteLine();
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        //Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        tw.Write( data.Names[i] );
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            br.ReadString();
                            // Skipping i and then data.Names.Length singles reaches element i of
                            // the second block of record j.
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            for ( int k = 0; k < data.Names.Length; k++ ) {
                                br.ReadSingle();
                            }
                            float distance = br.ReadSingle();
                            if ( Single.IsInfinity( distance ) ) {
                                tw.Write( "\t" );
                            }
                            else if ( settings.FastestRoutes ) {
                                if ( formatWithUnits ) {
                                    tw.Write( "\t" + Convert.ToString( (float)Math.Round( distance, 3 ) ) + " " + settings.ExportLengthUnitStrings[3] );
                                }
                                else {
                                    tw.Write( "\t" + Convert.ToString( distance ) );
                                }
                            }
                            else if ( formatWithUnits ) {
                                int hours = (int)Math.Floor( distance / 60 );
                                int minutes = (int)Math.Floor( distance - 60 * hours );
                                string line = String.Empty;
                                if ( hours > 0 ) {
                                    line = Convert.ToString( hours ) + " " + settings.ExportLengthUnitStrings[1] + ", ";
                                }
                                line = line + Convert.ToString( minutes ) + " " + settings.ExportLengthUnitStrings[2];
                                tw.Write( "\t" + line );
                            }
                            else {
                                tw.Write( "\t" + Convert.ToString( distance ) );
                            }

                        }
                        tw.WriteLine();
                    }
                }
                tw.Flush();
                tw.Close();
                br.Close();
                fs.Close();
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                if ( tw != null ) {
                    tw.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }


        #endregion

        #region CreateExcel

        /// <summary>
        /// Creates the DistanceMatrix table as excel file to the path indicated in settings.
        /// </summary>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceMatrixExcel( DistanceMatrixSettings settings, DistanceMatrixData data ) {
            // Forwards with the application held by GuiComponentAccessor.
            CreateDistanceMatrixExcel( GuiComponentAccessor.Instance.RegioApplication, settings, data );
        }

        /// <summary>
        /// Creates the DistanceMatrix table as excel file to the path indicated in settings.
        /// </summary>
        /// <param name="application">The RegioApplication object to use.</param>
        /// <param name="settings">The settings for the table export.</param>
        /// <param name="data">The settings for the data for the export.</param>
        /// <exception cref="NotSupportedException">The export feature is not supported.</exception>
        public void CreateDistanceMatrixExcel( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            // Checked before the size test and before any file is opened.
            if ( !FeatureManager.SupportsFeature( "DistanceMatrix" ) ) {
                throw new NotSupportedException();
            }
            // Tests the count that becomes the number of worksheet rows: data.Names with
            // Transpose, FilePositions otherwise. More than 16777216 throws NotSupportedException
            // carrying the text key Err_ExcelSizeLimit, before the temp file is opened.
            if ( ( data.Transpose && data.Names.Length > 16777216 ) || ( !data.Transpose && data.FilePositions.Length > 16777216 ) ) {
                throw new NotSupportedException( "Err_ExcelSizeLimit" );
            }
            try {
                if ( settings.UseAirLineDistance ) {
                    CreateAirlineExcel( application, settings, data );
                }
                else {
                    CreateRouteExcel( application, settings, data );
                }
            }
            catch ( Exception ) {
                throw;
            }
        }

        /// <summary>
        /// Loads both value blocks of every record into two DataTables, then writes them as two
        /// worksheets, either as an XML spreadsheet through ExportDataTablesToWorksheet or through
        /// ExcelExportManager, chosen by the extension of settings.ExcelPath. The block shown as
        /// hours and minutes goes into String columns and its sheet is typed String; the other
        /// block goes into Double columns as rounded numbers.
        /// </summary>
        private void CreateRouteExcel( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            FileStream fs = null;
            BinaryReader br = null;
            EventProgressParam progress = null;
            Progress prog = null;

            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                DataTable times = null;
                DataTable distances = null;
                String[] thisTypes = new String[0];
                //thisTypes contains the datatypes DataTables for external export
                times = new DataTable( "T1" );
                distances = new DataTable( "T2" );
                thisTypes = new String[2];
                // thisTypes[k] is the XML cell type of table k: with FastestRoutes the first table
                // holds text and the second numbers; without it the reverse.
                if ( settings.FastestRoutes ) {
                    thisTypes[0] = "String";
                    thisTypes[1] = "Number";
                }
                else {
                    thisTypes[0] = "Number";
                    thisTypes[1] = "String";
                }
                String[] names = new string[0];

                if ( !data.Transpose ) {
                    // One column per name, each added with an empty name, for which
                    // DataColumnCollection assigns a default name; column types follow thisTypes.
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        if ( settings.FastestRoutes ) {
                            times.Columns.Add( "", typeof( String ) );
                            distances.Columns.Add( "", typeof( Double ) );
                        }
                        else {
                            times.Columns.Add( "", typeof( Double ) );
                            distances.Columns.Add( "", typeof( String ) );
                        }
                    }

                    // Three steps per record: one while reading here, and one per row of each of
                    // the two sheets during export.
                    prog = new Progress( "Progress_CreateExcelWorksheet", 0, 3 * data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    names = new string[ data.FilePositions.Length ];
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        float[] distanceArray = new float[data.Names.Length];
                        float[] timeArray = new float[data.Names.Length];
                        // Reads the name, the whole first block and the whole second block in file
                        // order, so no seek is needed inside a record.
                        names[i] = br.ReadString();
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            distanceArray[j] = br.ReadSingle();
                        }
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            timeArray[j] = br.ReadSingle();
                        }
                        // oneDistanceRow goes into the table held in times and oneTimeRow into the
                        // table held in distances; go by position: first-block values feed the
                        // first table, second-block values the second.
                        object[] oneDistanceRow = new object[distanceArray.Length];
                        object[] oneTimeRow = new object[timeArray.Length];
                        for ( int j = 0; j < distanceArray.Length; j++ ) {
                            // Both cells become DBNull when the first-block value is infinite. An
                            // infinite second-block value empties only its own cell.
                            if ( Single.IsInfinity( distanceArray[j] ) ) {
                                oneDistanceRow[j] = System.DBNull.Value;
                                oneTimeRow[j] = System.DBNull.Value;
                            }
                            else if ( settings.FastestRoutes ) {
                                // hh:mm text with a leading zero below 10. Example: 135.7 gives 2
                                // hours and 15 minutes, written 02:15; 605 gives 10:05; 6000 gives
                                // 100:00, since hours are never cut to two digits.
                                int hours = (int)Math.Floor( distanceArray[j] / 60 );
                                int minutes = (int)Math.Floor( distanceArray[j] - 60 * hours );
                                StringBuilder sb = new StringBuilder();
                                if ( hours < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( hours ) + ":" );
                                if ( minutes < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( minutes ) );
                                // The StringBuilder itself is placed in the row array, not a
                                // string built from it.
                                oneDistanceRow[j] = sb;
                                oneTimeRow[j] = Math.Round( timeArray[j], 3 );
                            }
                            else {
                                // Without FastestRoutes the first block is rounded to three
                                // decimals as a float, and the second block becomes hh:mm text.
                                oneDistanceRow[j] = (float)Math.Round( distanceArray[j], 3 );
                                int hours = (int)Math.Floor( timeArray[j] / 60 );
                                int minutes = (int)Math.Floor( timeArray[j] - 60 * hours );
                                StringBuilder sb = new StringBuilder();
                                if ( hours < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( hours ) + ":" );
                                if ( minutes < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( minutes ) );
                                oneTimeRow[j] = sb;
                            }
                            if ( Single.IsInfinity( timeArray[j] ) ) {
                                oneTimeRow[j] = System.DBNull.Value;
                            }
                        }
                        times.Rows.Add( oneDistanceRow );
                        distances.Rows.Add( oneTimeRow );
                    }
                }
                else {
                    // With Transpose there is one column per record, and rows follow data.Names.
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        if ( settings.FastestRoutes ) {
                            times.Columns.Add( "", typeof( String ) );
                            distances.Columns.Add( "", typeof( Double ) );
                        }
                        else {
                            times.Columns.Add( "", typeof( Double ) );
                            distances.Columns.Add( "", typeof( String ) );
                        }
                    }
                    // All record names are read first; they become the column headers of both
                    // sheets.
                    names = new string[ data.FilePositions.Length ];
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        names[i] = br.ReadString();
                    }

                    prog = new Progress( "Progress_CreateExcelWorksheet", 0, 3 * data.Names.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        float[] distanceArray = new float[data.FilePositions.Length];
                        float[] timeArray = new float[data.FilePositions.Length];
                        // For name i, record j supplies element i of its first block and, after
                        // data.Names.Length - 1 more singles, element i of its second block.
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            br.ReadString();
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            distanceArray[j] = br.ReadSingle();
                            for ( int k = 0; k < ( data.Names.Length - 1 ); k++ ) {
                                br.ReadSingle();
                            }
                            timeArray[j] = br.ReadSingle();
                        }
                        object[] oneDistanceRow = new object[distanceArray.Length];
                        object[] oneTimeRow = new object[timeArray.Length];
                        for ( int j = 0; j < distanceArray.Length; j++ ) {
                            if ( Single.IsInfinity( distanceArray[j] ) ) {
                                oneDistanceRow[j] = System.DBNull.Value;
                                oneTimeRow[j] = System.DBNull.Value;
                            }
                            else if ( settings.FastestRoutes ) {
                                int hours = (int)Math.Floor( distanceArray[j] / 60 );
                                int minutes = (int)Math.Floor( distanceArray[j] - 60 * hours );
                                StringBuilder sb = new StringBuilder();
                                if ( hours < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( hours ) + ":" );
                                if ( minutes < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( minutes ) );
                                oneDistanceRow[j] = sb;
                                oneTimeRow[j] = Math.Round( timeArray[j], 3 );
                            }
                            else {
                                oneDistanceRow[j] = (float)Math.Round( distanceArray[j], 3 );
                                int hours = (int)Math.Floor( timeArray[j] / 60 );
                                int minutes = (int)Math.Floor( timeArray[j] - 60 * hours );
                                StringBuilder sb = new StringBuilder();
                                if ( hours < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( hours ) + ":" );
                                if ( minutes < 10 ) {
                                    sb.Append( "0" );
                                }
                                sb.Append( Convert.ToString( minutes ) );
                                oneTimeRow[j] = sb;
                            }
                            if ( Single.IsInfinity( timeArray[j] ) ) {
                                oneTimeRow[j] = System.DBNull.Value;
                            }
                        }
                        times.Rows.Add( oneDistanceRow );
                        distances.Rows.Add( oneTimeRow );
                    }
                }
                // The temp file is closed once both tables are filled; the output below needs only
                // the DataTables and the name arrays.
                br.Close();
                fs.Close();

                //ExportForExcel allows to export one or more than one worksheet to Excel
                DataTable[] dataTables = new System.Data.DataTable[ 2 ];
                dataTables[0] = times;
                dataTables[1] = distances;
                // These names become the worksheet names, cut to eight characters in the XML
                // output.
                dataTables[0].TableName = settings.OptimizedTableName;
                dataTables[1].TableName = settings.DependentTableName;

                // ExportLengthUnitStrings[0] serves as a composite format with one placeholder:
                // the hh:mm table gets [1] and [2] joined by a colon, the numeric table gets [3].
                string[] unitTexts = new string[ 2 ];
                if ( settings.FastestRoutes ) {
                    unitTexts[0] = String.Format( settings.ExportLengthUnitStrings[0], settings.ExportLengthUnitStrings[1] + ":" + settings.ExportLengthUnitStrings[2] );
                    unitTexts[1] = String.Format( settings.ExportLengthUnitStrings[0], settings.ExportLengthUnitStrings[3] );
                }
                else {
                    unitTexts[0] = String.Format( settings.ExportLengthUnitStrings[0], settings.ExportLengthUnitStrings[3] );
                    unitTexts[1] = String.Format( settings.ExportLengthUnitStrings[0], settings.ExportLengthUnitStrings[1] + ":" + settings.ExportLengthUnitStrings[2] );
                }
                // The extension is compared lower-cased with the invariant culture, so .XLSX
                // matches too; any other extension writes nothing and returns without error.
                if ( settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xml" ) ) {
                    // With Transpose the record names head the columns and data.Names label the
                    // rows; otherwise the reverse, matching how the tables were filled.
                    if ( data.Transpose ) {
                        ExportDataTablesToWorksheet( prog, progress, dataTables, thisTypes, settings.ExcelPath, names, data.Names, unitTexts );
                    }
                    else {
                        ExportDataTablesToWorksheet( prog, progress, dataTables, thisTypes, settings.ExcelPath, data.Names, names, unitTexts );
                    }
                }
                else if ( settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xls" ) || settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xlsx" ) ) {
                    // Builds both sheets in one ExcelExportManager and saves them together at the
                    // end.
                    ExcelExportManager eem = new ExcelExportManager();
                    for ( int i = 0; i < dataTables.Length; i++ ) {
                        eem.AddWorksheet( dataTables[i].TableName );
                        if ( data.Transpose ) {
                            //Column names
                            eem.InsertCell( unitTexts[i], false, "#0", true );
                            // Header row: the unit text, then one cell per column name.
                            for ( int j = 0; j < names.Length; j++ ) {
                                eem.InsertCell( names[j], false, "#0", true );
                            }
                            //Rows
                            int count = 1;
                            // count starts at 1 and is incremented before use, so count - 2 is the
                            // row index from 0: the first row is labelled data.Names[0].
                            foreach ( DataRow dr in dataTables[i].Rows ) {
                                progress.FireStep( prog.Value + 1 );
                                if ( progress.Cancelled ) {
                                    throw new TransactionCancelledException();
                                }
                                count++;
                                // Each data row moves down one row and back to column 0 before the
                                // row name is inserted.
                                eem.CurrentRow = eem.CurrentRow + 1;
                                eem.CurrentColumn = 0;
                                eem.InsertCell( data.Names[count - 2], false, "#0", true );
                                for ( int j = 0; j < dr.ItemArray.Length; j++ ) {
                                    // The text table, index 0 with FastestRoutes and 1 without,
                                    // gets its cells with "#0" and false; the numeric table with
                                    // "#,###" and true.
                                    if ( ( settings.FastestRoutes && i == 0 ) || ( !settings.FastestRoutes && i == 1 ) ) {
                                        eem.InsertCell( dr.ItemArray[j], false, "#0", false );
                                    }
                                    else {
                                        eem.InsertCell( dr.ItemArray[j], true, "#,###", false );
                                    }
                                }
                            }
                        }
                        else {
                            //Column names
                            eem.InsertCell( unitTexts[i], false, "#0", true );
                            for ( int j = 0; j < data.Names.Length; j++ ) {
                                eem.InsertCell( data.Names[j], false, "#0", true );
                            }
                            //Rows
                            int count = 1;
                            foreach ( DataRow dr in dataTables[i].Rows ) {
                                progress.FireStep( prog.Value + 1 );
                                if ( progress.Cancelled ) {
                                    throw new TransactionCancelledException();
                                }
                                count++;
                                eem.CurrentRow = eem.CurrentRow + 1;
                                eem.CurrentColumn = 0;
                                eem.InsertCell( names[count - 2], false, "#0", true );
                                for ( int j = 0; j < dr.ItemArray.Length; j++ ) {
                                    if ( ( settings.FastestRoutes && i == 0 ) || ( !settings.FastestRoutes && i == 1 ) ) {
                                        eem.InsertCell( dr.ItemArray[j], false, "#0", false );
                                    }
                                    else {
                                        eem.InsertCell( dr.ItemArray[j], true, "#,###", false );
                                    }
                                }
                            }
                        }
                    }
                    // Nothing is written to settings.ExcelPath until this call, so a cancel during
                    // the loops leaves no spreadsheet from this branch.
                    eem.Save( settings.ExcelPath );
                }
            }
            catch ( Exception ) {
                // Closes the input streams if reading failed and rethrows; after a successful read
                // they are already closed and Close runs a second time.
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        /// <summary>
        /// Loads the single value block of every record into one DataTable of Double columns, then
        /// writes one worksheet named OptimizedTableName through the same two output paths as the
        /// route variant. Infinite values become DBNull, which the XML writer turns into empty
        /// cells.
        /// </summary>
        private void CreateAirlineExcel( RegioApplication application, DistanceMatrixSettings settings, DistanceMatrixData data ) {
            FileStream fs = null;
            BinaryReader br = null;
            EventProgressParam progress = null;
            Progress prog = null;

            try {
                fs = File.Open( data.TempPath, FileMode.Open );
                br = new BinaryReader( fs, Encoding.UTF8 );
                DataTable distance = null;
                // The name T1 is overwritten with OptimizedTableName before any output.
                distance = new DataTable( "T1" );
                //thisTypes contains the datatypes DataTables for external export
                string[] thisTypes = { "Number" };
                String[] names = new string[0];

                if ( !data.Transpose ) {
                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        distance.Columns.Add( "", typeof( Double ) );
                    }
                    // Two steps per record: one while reading, one per row during export.
                    prog = new Progress( "Progress_CreateExcelWorksheet", 0, 2 * data.FilePositions.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    names = new string[ data.FilePositions.Length ];
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        float[] distanceArray = new float[data.Names.Length];
                        names[i] = br.ReadString();
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            distanceArray[j] = br.ReadSingle();
                        }
                        object[] oneRow = new object[distanceArray.Length];
                        for ( int j = 0; j < distanceArray.Length; j++ ) {
                            if ( Single.IsInfinity( distanceArray[j] ) ) {
                                oneRow[j] = System.DBNull.Value;
                            }
                            else {
                                // Math.Round on a float resolves to the double overload, so cells
                                // hold doubles rounded to three decimals.
                                oneRow[j] = Math.Round( distanceArray[j], 3 );
                            }
                        }
                        distance.Rows.Add( oneRow );
                    }
                }
                else {
                    // With Transpose there is one column per record and one row per entry of
                    // data.Names.
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        distance.Columns.Add( "", typeof( Double ) );
                    }
                    names = new string[ data.FilePositions.Length ];
                    for ( int i = 0; i < data.FilePositions.Length; i++ ) {
                        fs.Seek( data.FilePositions[i], SeekOrigin.Begin );
                        names[i] = br.ReadString();
                    }

                    // The maximum counts rows, which follow data.Names in this branch.
                    prog = new Progress( "Progress_CreateExcelWorksheet", 0, 2 * data.Names.Length, 0, true );
                    progress = application.Project.InternalProject.Backend.CreateProgress( prog );
                    progress.FireStart();

                    for ( int i = 0; i < data.Names.Length; i++ ) {
                        // Fire Progress for Cancellation update
                        progress.FireStep( i );
                        if ( progress.Cancelled ) {
                            throw new TransactionCancelledException();
                        }

                        float[] distanceArray = new float[data.FilePositions.Length];
                        for ( int j = 0; j < data.FilePositions.Length; j++ ) {
                            fs.Seek( data.FilePositions[j], SeekOrigin.Begin );
                            br.ReadString();
                            // Skipping i singles reaches element i of record j's only block.
                            for ( int k = 0; k < i; k++ ) {
                                br.ReadSingle();
                            }
                            distanceArray[j] = br.ReadSingle();
                        }
                        object[] oneRow = new object[distanceArray.Length];
                        for ( int j = 0; j < distanceArray.Length; j++ ) {
                            if ( Single.IsInfinity( distanceArray[j] ) ) {
                                oneRow[j] = System.DBNull.Value;
                            }
                            else {
                                oneRow[j] = Math.Round( distanceArray[j], 3 );
                            }
                        }
                        distance.Rows.Add( oneRow );
                    }
                }
                // The temp file is closed once the table is filled.
                br.Close();
                fs.Close();

                //ExportForExcel allows to export one or more than one worksheet to Excel
                DataTable[] dataTables = new System.Data.DataTable[ 1 ];
                dataTables[0] = distance;
                dataTables[0].TableName = settings.OptimizedTableName;
                string[] unitTexts = new string[ 1 ];
                // The numeric unit text is built from ExportLengthUnitStrings[0] as a format and
                // [3] as its argument.
                unitTexts[0] = String.Format( settings.ExportLengthUnitStrings[0], settings.ExportLengthUnitStrings[3] );

                // Same extension rule as the route variant: .xml, .xls or .xlsx, compared
                // case-insensitively; any other extension writes nothing.
                if ( settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xml" ) ) {
                    if ( data.Transpose ) {
                        ExportDataTablesToWorksheet( prog, progress, dataTables, thisTypes, settings.ExcelPath, names, data.Names, unitTexts );
                    }
                    else {
                        ExportDataTablesToWorksheet( prog, progress, dataTables, thisTypes, settings.ExcelPath, data.Names, names, unitTexts );
                    }
                }
                else if ( settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xls" ) || settings.ExcelPath.ToLower( CultureInfo.InvariantCulture ).EndsWith( ".xlsx" ) ) {
                    ExcelExportManager eem = new ExcelExportManager();
                    eem.AddWorksheet( dataTables[0].TableName );
                    if ( data.Transpose ) {
                        //Column names
                        eem.InsertCell( unitTexts[0], false, "#0", true );
                        for ( int j = 0; j < names.Length; j++ ) {
                            eem.InsertCell( names[j], false, "#0", true );
                        }
                        //Rows
                        int count = 1;
                        // Each row steps progress and checks cancellation before its cells are
                        // inserted.
                        foreach ( DataRow dr in dataTables[0].Rows ) {
                            progress.FireStep( prog.Value + 1 );
                            if ( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }
                            count++;
                            eem.CurrentRow = eem.CurrentRow + 1;
                            eem.CurrentColumn = 0;
                            eem.InsertCell( data.Names[count - 2], false, "#0", true );
                            for ( int j = 0; j < dr.ItemArray.Length; j++ ) {
                                // Every cell is numeric here and uses the "#,###" format.
                                eem.InsertCell( dr.ItemArray[j], true, "#,###", false );
                            }
                        }
                    }
                    else {
                        //Column names
                        eem.InsertCell( unitTexts[0], false, "#0", true );
                        for ( int j = 0; j < data.Names.Length; j++ ) {
                            eem.InsertCell( data.Names[j], false, "#0", true );
                        }
                        //Rows
                        int count = 1;
                        foreach ( DataRow dr in dataTables[0].Rows ) {
                            progress.FireStep( prog.Value + 1 );
                            if ( progress.Cancelled ) {
                                throw new TransactionCancelledException();
                            }
                            count++;
                            eem.CurrentRow = eem.CurrentRow + 1;
                            eem.CurrentColumn = 0;
                            eem.InsertCell( names[count - 2], false, "#0", true );
                            for ( int j = 0; j < dr.ItemArray.Length; j++ ) {
                                eem.InsertCell( dr.ItemArray[j], true, "#,###", false );
                            }
                        }
                    }
                    // The workbook is written only here, after all rows were inserted.
                    eem.Save( settings.ExcelPath );
                }
            }
            catch ( Exception ) {
                if ( br != null ) {
                    br.Close();
                }
                if ( fs != null ) {
                    fs.Close();
                }
                throw;
            }
            finally {
                if ( progress != null ) {
                    progress.FireReset();
                }
            }
        }

        #region Excel methods

        /// <summary>
        /// Writes the tables as an XML spreadsheet workbook, one worksheet per DataTable. types[i]
        /// is the ss:Type written for every non-null cell of table i, and "String" also puts the
        /// "stf" style on that table. rowNames must hold at least one entry per row of each table.
        /// Any exception closes the writer and is rethrown.
        /// </summary>
        private static void ExportDataTablesToWorksheet( Progress progress, EventProgressParam pp, DataTable[] dataTables, String[] types, string filePath, String[] columnNames, String[] rowNames, String[] unitTexts ) {
            // Declared outside the try block so the catch can close a writer that failed midway;
            // if the constructor throws, it stays null.
            XmlTextWriter tw = null;
            try {
                // Creating the writer with a path creates or overwrites the file; the encoding is
                // also named in the XML declaration written next.
                tw = new XmlTextWriter( filePath, Encoding.UTF8 );

                tw.Formatting = Formatting.Indented;
                //XML-declaration
                tw.WriteStartDocument();
                tw.WriteProcessingInstruction( "mso-application", "progid=\"Excel.Sheet\"" );
                //Workbook-Start-Tag
                tw.WriteStartElement( "Workbook", "urn:schemas-microsoft-com:office:spreadsheet" );
                // The prefixes o, x, ss and html are declared on the root element, so later
                // WriteAttributeString calls with prefix ss or x and a null namespace resolve
                // against these declarations.
                tw.WriteAttributeString( "xmlns", "o", null, "urn:schemas-microsoft-com:office:office" );
                tw.WriteAttributeString( "xmlns", "x", null, "urn:schemas-microsoft-com:office:excel" );
                tw.WriteAttributeString( "xmlns", "ss", null, "urn:schemas-microsoft-com:office:spreadsheet" );
                tw.WriteAttributeString( "xmlns", "html", null, "http://www.w3.org/TR/REC-html40" );
                //DocumentProperties

                tw.WriteStartElement( "DocumentProperties", "urn:schemas-microsoft-com:office:office" );
                // Author is the account name of the running process.
                tw.WriteElementString( "Author", Environment.UserName );
                // The UTC time is formatted with "u", which ends in Z.
                tw.WriteElementString( "Created", DateTime.UtcNow.ToString( "u" ) );
                tw.WriteEndElement();

                //ExcelWorkbook
                tw.WriteStartElement( "ExcelWorkbook", "urn:schemas-microsoft-com:office:excel" );
                // Fixed window and protection settings, written the same for every workbook.
                tw.WriteElementString( "WindowHeight", "13170" );
                tw.WriteElementString( "WindowWidth", "17580" );
                tw.WriteElementString( "WindowTopX", "120" );
                tw.WriteElementString( "WindowTopY", "60" );
                tw.WriteElementString( "ProtectStructure", "False" );
                tw.WriteElementString( "ProtectWindows", "False" );
                tw.WriteEndElement();

                //Styles
                tw.WriteStartElement( "Styles" );
                //Default-Style
                tw.WriteStartElement( "Style" );
                // Three styles are defined: Default, stf with the Short Time number format, and 1
                // with bold font; tables, rows and cells below refer to them by these IDs, so an
                // ID changed here must change there too.
                tw.WriteAttributeString( "ss", "ID", null, "Default" );
                tw.WriteAttributeString( "ss", "Name", null, "Normal" );
                tw.WriteStartElement( "Alignment" ); tw.WriteAttributeString( "ss", "Vertical", null, "Bottom" ); tw.WriteEndElement();
                // WriteElementString with null content writes empty elements.
                tw.WriteElementString( "Borders", null );
                tw.WriteElementString( "Font", null );
                tw.WriteElementString( "Interior", null );
                tw.WriteElementString( "NumberFormat", null );
                tw.WriteElementString( "Protection", null );
                tw.WriteEndElement();
                //Style to export time columns as text
                tw.WriteStartElement( "Style" );
                // Referenced below only by tables whose type is String.
                tw.WriteAttributeString( "ss", "ID", null, "stf" );
                tw.WriteStartElement( "NumberFormat" ); tw.WriteAttributeString( "ss", "Format", null, "Short Time" ); tw.WriteEndElement();
                tw.WriteEndElement();
                //Style to bold unit row at top of worksheet
                tw.WriteStartElement( "Style" );
                // Used for the header row and the row-name cells.
                tw.WriteAttributeString( "ss", "ID", null, "1" );
                tw.WriteStartElement( "Font" ); tw.WriteAttributeString( "ss", "Bold", null, "1" ); tw.WriteEndElement();
                tw.WriteEndElement();
                tw.WriteEndElement();


                // One Worksheet per DataTable in array order; types[i] and unitTexts[i] must exist
                // for every table.
                for ( int i = 0; i < dataTables.Length; i++ ) {
                    tw.WriteStartElement( "Worksheet" );
                    //worksheet names are cut to 8 characters
                    String worksheetName = dataTables[i].TableName;
                    // Example: a 12-character table name keeps its first 8 characters; two tables
                    // whose names agree in their first 8 characters end up with the same sheet
                    // name.
                    if ( worksheetName.Length > 8 ) {
                        worksheetName = worksheetName.Substring( 0, 8 );
                    }
                    tw.WriteAttributeString( "ss", "Name", null, worksheetName );
                    tw.WriteStartElement( "Table" );
                    // Both counts add one: a column for the row names and a row for the header
                    // line.
                    tw.WriteAttributeString( "ss", "ExpandedColumnCount", null, ( dataTables[i].Columns.Count + 1 ).ToString() );
                    tw.WriteAttributeString( "ss", "ExpandedRowCount", null, ( dataTables[i].Rows.Count + 1 ).ToString() );
                    tw.WriteAttributeString( "x", "FullColumns", null, "1" );
                    tw.WriteAttributeString( "x", "FullRows", null, "1" );
                    tw.WriteAttributeString( "ss", "DefaultColumnWidth", null, "60" );
                    // A String-typed table gets the stf style on its whole Table element.
                    if ( types[i].Equals( "String" ) ) {
                        tw.WriteAttributeString( "ss", "StyleID", null, "stf" );
                    }
                    // Header row in the bold style: the unit text in the first cell, then every
                    // column name.
                    tw.WriteStartElement( "Row" );
                    tw.WriteAttributeString( "ss", "StyleID", null, "1" );
                    tw.WriteStartElement( "Cell" );
                    tw.WriteStartElement( "Data" );
                    tw.WriteAttributeString( "ss", "Type", null, "String" );
                    tw.WriteValue( unitTexts[i] );
                    tw.WriteEndElement();
                    tw.WriteEndElement();
                    // columnNames is written in full for every sheet, so its length should match
                    // each table's column count.
                    for ( int j = 0; j < columnNames.Length; j++ ) {
                        tw.WriteStartElement( "Cell" );
                        tw.WriteStartElement( "Data" );
                        tw.WriteAttributeString( "ss", "Type", null, "String" );
                        tw.WriteValue( columnNames[j] );
                        tw.WriteEndElement();
                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();
                    // count indexes rowNames in row order; a rowNames array shorter than a table's
                    // row count throws IndexOutOfRangeException, which the catch passes on after
                    // closing the writer.
                    int count = 0;
                    foreach ( DataRow dr in dataTables[i].Rows ) {
                        // Steps from progress.Value + 1 and polls cancellation once per row of
                        // every table; a cancel throws TransactionCancelledException and leaves a
                        // partly written file.
                        pp.FireStep( progress.Value + 1 );
                        if ( pp.Cancelled ) {
                            throw new TransactionCancelledException();
                        }
                        tw.WriteStartElement( "Row" );
                        //Excel for rownames
                        tw.WriteStartElement( "Cell" );
                        tw.WriteAttributeString( "ss", "StyleID", null, "1" );
                        tw.WriteStartElement( "Data" );
                        tw.WriteAttributeString( "ss", "Type", null, "String" );
                        // The same rowNames array labels the rows of every sheet, starting again
                        // at 0 for each table.
                        tw.WriteValue( rowNames[count] );
                        count++;
                        tw.WriteEndElement();
                        tw.WriteEndElement();
                        foreach ( Object o in dr.ItemArray ) {
                            tw.WriteStartElement( "Cell" );
                            // DBNull gives a Cell element with no Data inside, keeping later cells
                            // in their columns; every other value gets Data typed with types[i].
                            if ( o != System.DBNull.Value ) {
                                tw.WriteStartElement( "Data" );
                                tw.WriteAttributeString( "ss", "Type", null, types[i] );
                                tw.WriteValue( o );
                                tw.WriteEndElement();
                            }
                            tw.WriteEndElement();
                        }
                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();
                    // Page setup, pane and protection options are the same fixed values for every
                    // sheet.
                    tw.WriteStartElement( "WorksheetOptions", "urn:schemas-microsoft-com:office:excel" );
                    tw.WriteStartElement( "PageSetup" );
                    tw.WriteStartElement( "Header" ); tw.WriteAttributeString( "x", "Margin", null, "0.4921259845" ); tw.WriteEndElement();
                    tw.WriteStartElement( "Footer" ); tw.WriteAttributeString( "x", "Margin", null, "0.4921259845" ); tw.WriteEndElement();
                    tw.WriteStartElement( "PageMargins" );
                    tw.WriteAttributeString( "x", "Bottom", null, "0.984251969" );
                    tw.WriteAttributeString( "x", "Left", null, "0.78740157499999996" );
                    tw.WriteAttributeString( "x", "Right", null, "0.78740157499999996" );
                    tw.WriteAttributeString( "x", "Top", null, "0.984251969" );
                    tw.WriteEndElement();
                    tw.WriteEndElement();
                    tw.WriteElementString( "Selected", null );
                    tw.WriteStartElement( "Panes" );
                    tw.WriteStartElement( "Pane" );
                    tw.WriteElementString( "Number", "1" );
                    tw.WriteElementString( "ActiveRow", "1" );
                    tw.WriteElementString( "ActiveCol", "1" );
                    tw.WriteEndElement();
                    tw.WriteEndElement();
                    tw.WriteElementString( "ProtectObjects", "False" );
                    tw.WriteElementString( "ProtectScenarios", "False" );
                    tw.WriteEndElement();
                    tw.WriteEndElement();
                }
                // Closes Workbook; Flush and Close then complete the file.
                tw.WriteEndElement();

                tw.Flush();
                tw.Close();
            }
            catch {
                // Closes the writer on any failure, leaving whatever was written so far, and
                // rethrows the original exception.
                if ( tw != null ) {
                    tw.Close();
                }
                throw;
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
