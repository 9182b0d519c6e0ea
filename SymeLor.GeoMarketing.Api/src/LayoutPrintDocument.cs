/*
 * Turns the pages of a layout into printer sheets and prints them through the System.Drawing
 * printing pipeline. Initialize walks every section and page and measures the printer with GDI
 * device capabilities. For each page it either maps the whole page onto one sheet or cuts it into
 * an overlapping grid of tiles, filling parallel lists of pages, source rectangles and destination
 * rectangles indexed by sheet. OnBeginPrint then decides which sheets to emit, from the printer's
 * page range or from the current-preview or typed-selection setting, and OnPrintPage draws one
 * sheet per call via Page.DrawTo. Initialize must run before printing, because the print events
 * only read the lists it builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Diese Klasse implementiert den Zugriff auf einzelne druckbare Layoutdokumente (in der Regel ein einziges Dokument, aber wenn aktiviert
	/// wird das Layout gerastert, wenn die PageSize kleiner als das Layout ist).
	/// </summary>
	public class LayoutPrintDocument : PrintDocument
	{
		#region Klassenvariablen
        /// <summary>
        /// Windows GDI device-capability indices passed to Win.GetDeviceCaps: sizes in millimetres,
        /// resolutions in pixels, and the physical paper size and offset of the printable area in
        /// pixels.
        /// </summary>
        private const int HORZSIZE = 4;
        private const int VERTSIZE = 6;
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int PHYSICALWIDTH = 110;
        private const int PHYSICALHEIGHT = 111;
        private const int PHYSICALOFFSETX = 112;
        private const int PHYSICALOFFSETY = 113;

		private Layout _Layout;
		/// <summary>
		/// One entry per output sheet, so a page cut into tiles appears once per tile; _SourceRects
		/// and _DestinationRects run in parallel with the same index, and a 1-based sheet number n
		/// reads index n-1 in all three.
		/// </summary>
		private List<Page> _Pages;
		/// <summary>
		/// Target rectangles in printer pixels, given as left, top, right, bottom, where the sheet
		/// is drawn.
		/// </summary>
		private List<GeoMarketing.Shared.RECTANGLE> _DestinationRects;
		/// <summary>
		/// Parts of the page to draw, in hundredths of a millimetre with the y axis running upward,
		/// so top holds the larger value (the full page is 0, Height, Width, 0).
		/// </summary>
		private List<GeoMarketing.Shared.RECTANGLE> _SourceRects;
		/// <summary>
		/// 1-based sheet drawn by the next OnPrintPage call in range mode; _LastPrintPage is the
		/// last such sheet, inclusive.
		/// </summary>
		private int _CurrentPrintPage;
		private int _LastPrintPage;
        /// <summary>
        /// Pixel values from the most recently initialized page; Right and Bottom are positions
        /// measured from the left and top paper edge, not margin widths, so the printable width is
        /// simply Right minus Left.
        /// </summary>
        private float _LeftMargin;
        private float _TopMargin;
        private float _RightMargin;
        private float _BottomMargin;
        private float _PrintableWidth;
        private float _PrintableHeight;
        private int _PrinterPageWidthPxl;
        private int _PrinterPageHeightPxl;
	    /// <summary>
	    /// Tile overlap in millimetres, added to the tile size in GetLayoutCluster; the constructor
	    /// replaces this default with the application setting.
	    /// </summary>
	    private int _Overlap = 5;
		/// <summary>
		/// One entry per layout page, not per sheet: the number of tile columns (x) and rows (y)
		/// that page was split into, 1 and 1 when it fits on one sheet.
		/// </summary>
		private List<int> _xClusters;
		private List<int> _yClusters;
        private bool _OutputToPreview;
        private bool _Landscape;
        private bool _Cancelled;
        /// <summary>
        /// AllPages keeps the range logic in OnBeginPrint; CurrentPage and Selection switch
        /// printing to the explicit sheet list.
        /// </summary>
        private PrintRange _RegioPrintRange = PrintRange.AllPages;
        private int _RegioCurrentPreviewPage;
        private string _RegioPrintSelection = "";
        /// <summary>
        /// Queue of 1-based sheet numbers still to print; null means the FromPage/ToPage counters
        /// are used instead.
        /// </summary>
        private List<int> _PrintSheets;
        #endregion

        #region Konstruktoren, Initialisierungsvorgaenge, Destruktoren und verwandte Methoden
        /// <summary>
        /// Copies the printer, page settings, origin mode and print controller from the given
        /// document, so this document prints to the same device with the same setup; the sheet
        /// lists stay empty until Initialize runs.
        /// </summary>
        internal LayoutPrintDocument( Layout layout, PrintDocument printdoc )
        {
            _Layout = layout;
            _LeftMargin = 0;
            _TopMargin = 0;
            _PrinterPageWidthPxl = 0;
            _PrinterPageHeightPxl = 0;
            _CurrentPrintPage = 0;
            _LastPrintPage = 0;
            _xClusters = new List<int>();
            _yClusters = new List<int>();

			// Overrides the field default with the configured overlap.
			_Overlap = _Layout.Project.Application.Settings.PrintOverlappingRange;

            _Pages = new List<Page>();
            _SourceRects = new List<GeoMarketing.Shared.RECTANGLE>();
            _DestinationRects = new List<GeoMarketing.Shared.RECTANGLE>();

            this.PrinterSettings = printdoc.PrinterSettings;
            this.DefaultPageSettings = printdoc.DefaultPageSettings;
            this.OriginAtMargins = printdoc.OriginAtMargins;
            this.PrintController = printdoc.PrintController;
			this.DocumentName = layout.Name;
		}

        /// <summary>
        /// Lays out every page by the printer and settings rules, with no fixed target rectangle.
        /// </summary>
        public void Initialize( bool OutputToPreview, bool SetDefaultPrinterSettings )
        {
            Initialize( OutputToPreview, SetDefaultPrinterSettings, false, new RECTANGLE( 0 , 0 , 0 , 0 ) );
        }

        /// <summary>
        /// Maps every page whole into the given rectangle, skipping the size comparison and tiling.
        /// </summary>
        public void Initialize( bool OutputToPreview, bool SetDefaultPrinterSettings, GeoMarketing.Shared.RECTANGLE DestinationRectangle )
        {
            Initialize( OutputToPreview, SetDefaultPrinterSettings, true, DestinationRectangle );
        }

        /// <summary>
        /// Rebuilds all sheet lists from scratch, one layout page at a time, reporting progress and
        /// allowing cancellation between pages.
        /// </summary>
        private void Initialize( bool OutputToPreview, bool SetDefaultPrinterSettings, bool UseDestRect, GeoMarketing.Shared.RECTANGLE DestRect )
        {
            // With invalid printer settings nothing is cleared or rebuilt, so lists from an
            // earlier call stay as they were.
            if ( !this.PrinterSettings.IsValid )
            {
                return;
            }

            _SourceRects.Clear();
            _DestinationRects.Clear();
            _xClusters.Clear();
            _yClusters.Clear();
            _Pages.Clear();
            // The progress task is stepped once per layout page in the loop below.
            Progress task = new Progress( "Progress_PreparePrint" , 0 , _Layout.PageCount , 0 );
            task.CanCancel = true;
            try
            {
                _Layout.Application.Raise_ProgressStart( task );

                Section[] sections = _Layout.GetSections();
                Page[] pages;

                foreach ( Section section in sections )
                {
                    pages = section.GetPages();
                    foreach ( Page page in pages )
                    {
                        // Each call appends that page's sheets and also overwrites the shared
                        // margin, landscape and print counter fields, so after the loop they hold
                        // the values of the last page.
                        Initialize( page , OutputToPreview , SetDefaultPrinterSettings , UseDestRect , DestRect );

                        task.Value++;
                        _Layout.Application.Raise_ProgressStep( task );
                        // Cancelling leaves the lists holding only the pages processed so far; the
                        // finally block still resets the progress display.
                        if ( task.Cancelled )
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _Layout.Application.Raise_ProgressReset( task );
            }
        }

        /// <summary>
        /// Appends the sheets for one layout page. It measures paper and hard margins in printer
        /// pixels, converts the page size from hundredths of a millimetre, and then picks one of
        /// three cases: the page matches the paper, the page is smaller, or the page is split into
        /// tiles. The AdjustPrint setting decides whether the full page or only the printable area
        /// is used and where the target rectangles are placed.
        /// </summary>
        private void Initialize( Page page , bool OutputToPreview , bool SetDefaultPrinterSettings , bool UseDestRect , GeoMarketing.Shared.RECTANGLE DestRect )
        {
            PageSettings pageSettings = this.DefaultPageSettings;

            // Seitengroesse in Hundertstel Zoll
            int pageWidth = pageSettings.Bounds.Width;
            // Bounds are in hundredths of an inch, the same unit GetHardMargins returns, so both
            // convert to pixels the same way.
            int pageHeight = pageSettings.Bounds.Height;

            Margins hMargins = this.GetHardMargins( this.PrinterSettings , pageSettings.Landscape );

            // The measurement graphics gives a device context of the selected printer; it is
            // released and disposed once every pixel value has been taken from it.
            Graphics g = this.PrinterSettings.CreateMeasurementGraphics();
            IntPtr hdc = g.GetHdc();

            int pageWidthPxl = (int) Math.Round( this.InchToPixelX( hdc , pageWidth / 100.0 ) );
            int pageHeightPxl = (int) Math.Round( this.InchToPixelY( hdc , pageHeight / 100.0 ) );

            _PrinterPageWidthPxl = (int) Math.Round( this.InchToPixelX( hdc , pageWidth / 100.0 ) );
            _PrinterPageHeightPxl = (int) Math.Round( this.InchToPixelY( hdc , pageHeight / 100.0 ) );

            // Left and Top are margin widths, while Right and Bottom become positions counted from
            // the paper's left and top edge; for a 4960 pixel wide sheet with a 100 pixel right
            // margin, _RightMargin is 4860.
            _LeftMargin = (int) Math.Round( this.InchToPixelX( hdc , hMargins.Left / 100.0 ) );
            _RightMargin = pageWidthPxl - (int) Math.Round( this.InchToPixelX( hdc , hMargins.Right / 100.0 ) );
            _TopMargin = (int) Math.Round( this.InchToPixelY( hdc , hMargins.Top / 100.0 ) );
            _BottomMargin = pageHeightPxl - (int) Math.Round( this.InchToPixelY( hdc , hMargins.Bottom / 100.0 ) );

            _PrintableWidth = _RightMargin - _LeftMargin;
            _PrintableHeight = _BottomMargin - _TopMargin;

            // Printable size rounded to whole millimetres, used as the tile size when AdjustPrint
            // is off.
            int printableWidthMm = (int) Math.Round( this.PixelToMmX( hdc , _PrintableWidth ) );
            int printableHeightMm = (int) Math.Round( this.PixelToMmY( hdc , _PrintableHeight ) );

            int pageWidthMm = (int) Math.Round( this.InchToMm( pageWidth / 100.0 ) );
            int pageHeightMm = (int) Math.Round( this.InchToMm( pageHeight / 100.0 ) );

            // Layoutgroesse in Hundertstel Zoll
            int layoutWidth = (int) Math.Round( this.MmToInch( page.Section.Width / 100.0 ) * 100.0 );
            // Section sizes are hundredths of a millimetre: a width of 21000 gives 210 mm, 8.27
            // inches, and so 827 hundredths of an inch, which is comparable with the paper Bounds
            // above.
            int layoutHeight = (int) Math.Round( this.MmToInch( page.Section.Height / 100.0 ) * 100.0 );

            int layoutWidthPxl = (int) Math.Round( this.InchToPixelX( hdc , layoutWidth / 100.0 ) );
            int layoutHeightPxl = (int) Math.Round( this.InchToPixelY( hdc , layoutHeight / 100.0 ) );

            g.ReleaseHdc( hdc );
            g.Dispose();

            // A given target rectangle wins over every size rule: one sheet showing the whole
            // page.
            if ( UseDestRect )
            {
                _Pages.Add( page );
                _xClusters.Add( 1 );
                _yClusters.Add( 1 );
                _SourceRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , page.Section.Height , page.Section.Width , 0 ) );
                _DestinationRects.Add( DestRect );
            }
            else if ( _Layout.Project.Application.Settings.AdjustPrint )
            {
                // Paper and page differ by less than 0.05 inch in both directions: the whole page
                // is stretched over the printable area inside the hard margins.
                if ( PageSizesEquals( pageWidth , pageHeight , layoutWidth , layoutHeight ) )
                {
                    _Pages.Add( page );
                    _xClusters.Add( 1 );
                    _yClusters.Add( 1 );
                    _SourceRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , page.Section.Height , page.Section.Width , 0 ) );
                    if ( OutputToPreview )
                    {
                        // Preview coordinates start at the paper corner, so the rectangle is
                        // shifted by the margins; the printer branch starts at 0,0 and spans the
                        // printable size.
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( (int) _LeftMargin , (int) _TopMargin , (int) _RightMargin , (int) _BottomMargin ) );
                    }
                    else
                    {
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , (int) _PrintableWidth - 1 , (int) _PrintableHeight - 1 ) );
                    }
                }
                else if ( pageWidth > layoutWidth && pageHeight > layoutHeight )
                {
                    _Pages.Add( page );
                    _xClusters.Add( 1 );
                    _yClusters.Add( 1 );
                    _SourceRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , page.Section.Height , page.Section.Width , 0 ) );
                    if ( OutputToPreview )
                    {
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( (int) _LeftMargin , (int) _TopMargin , (int) _LeftMargin + layoutWidthPxl , (int) _TopMargin + layoutHeightPxl ) );
                    }
                    else
                    {
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , layoutWidthPxl , layoutHeightPxl ) );
                    }
                }
                else
                {
                    // Otherwise the page is tiled. With AdjustPrint the tile size is the full
                    // paper in millimetres, and each tile is then stretched into the printable
                    // area.
                    int xCount = 0;
                    int yCount = 0;
                    GetLayoutClusterCount( pageWidthMm , pageHeightMm , page.Section.Width / 100 , page.Section.Height / 100 , ref xCount , ref yCount );
                    _xClusters.Add( xCount );
                    _yClusters.Add( yCount );

                    for ( int clusterNr = 0 ; clusterNr < xCount * yCount ; clusterNr++ )
                    {
                        // The page is added once per tile so that sheet indexes stay aligned with
                        // the source and target lists.
                        _Pages.Add( page );
                        GeoMarketing.Shared.RECTANGLE source = GetLayoutCluster( clusterNr , pageWidthMm , pageHeightMm , page.Section.Width / 100 , page.Section.Height / 100 , xCount , yCount );
                        // GetLayoutCluster works in whole millimetres; multiplying by 100 returns
                        // to the hundredths of a millimetre used by Page.DrawTo source rectangles.
                        source.Left = source.Left * 100;
                        source.Top = source.Top * 100;
                        source.Right = source.Right * 100;
                        source.Bottom = source.Bottom * 100;
                        _SourceRects.Add( source );

                        if ( OutputToPreview )
                        {
                            _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( (int) _LeftMargin , (int) _TopMargin , (int) _RightMargin , (int) _BottomMargin ) );
                        }
                        else
                        {
                            _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , (int) _PrintableWidth , (int) _PrintableHeight ) );
                        }
                    }
                }
            }
            else if ( PageSizesEquals( pageWidth , pageHeight , layoutWidth , layoutHeight ) )
            {
                _Pages.Add( page );
                _xClusters.Add( 1 );
                _yClusters.Add( 1 );
                _SourceRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , page.Section.Height , page.Section.Width , 0 ) );
                if ( OutputToPreview )
                {
                    _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , _PrinterPageWidthPxl , _PrinterPageHeightPxl ) );
                }
                else
                {
                    // The printer rectangle is shifted left and up by the hard margins; it covers
                    // the same paper area that the preview rectangle covers from 0,0.
                    _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( -1 * (int) _LeftMargin , -1 * (int) _TopMargin , -1 * (int) _LeftMargin + _PrinterPageWidthPxl , -1 * (int) _TopMargin + _PrinterPageHeightPxl ) );
                }
            }
            else if ( pageWidth > layoutWidth && pageHeight > layoutHeight )
            {
                _Pages.Add( page );
                _xClusters.Add( 1 );
                _yClusters.Add( 1 );
                _SourceRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , page.Section.Height , page.Section.Width , 0 ) );
                if ( OutputToPreview )
                {
                    _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( (int) _LeftMargin , (int) _TopMargin , (int) _LeftMargin + layoutWidthPxl , (int) _TopMargin + layoutHeightPxl ) );
                }
                else
                {
                    _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , layoutWidthPxl , layoutHeightPxl ) );
                }
            }
            else
            {
                int xCount = 0;
                int yCount = 0;
                // Without AdjustPrint the tiles are the size of the printable area in millimetres,
                // so each tile prints without scaling.
                GetLayoutClusterCount( printableWidthMm , printableHeightMm , page.Section.Width / 100 , page.Section.Height / 100 , ref xCount , ref yCount );
                _xClusters.Add( xCount );
                _yClusters.Add( yCount );

                for ( int clusterNr = 0 ; clusterNr < xCount * yCount ; clusterNr++ )
                {
                    _Pages.Add( page );
                    GeoMarketing.Shared.RECTANGLE source = GetLayoutCluster( clusterNr , printableWidthMm , printableHeightMm , page.Section.Width / 100 , page.Section.Height / 100 , xCount , yCount );
                    source.Left = source.Left * 100;
                    source.Top = source.Top * 100;
                    source.Right = source.Right * 100;
                    source.Bottom = source.Bottom * 100;
                    _SourceRects.Add( source );

                    if ( OutputToPreview )
                    {
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( (int) _LeftMargin , (int) _TopMargin , (int) _LeftMargin + (int) _PrintableWidth , (int) _TopMargin + (int) _PrintableHeight ) );
                    }
                    else
                    {
                        _DestinationRects.Add( new GeoMarketing.Shared.RECTANGLE( 0 , 0 , (int) _PrintableWidth , (int) _PrintableHeight ) );
                    }
                }
            }

            // Default range covering every sheet; OnBeginPrint recomputes these counters before
            // each print run.
            _CurrentPrintPage = 1;
            _LastPrintPage = _Pages.Count;
            _OutputToPreview = OutputToPreview;
            // Applied to every sheet in OnQueryPageSettings, so all sheets use the orientation of
            // the last page initialized.
            _Landscape = pageSettings.Landscape;

            // The allowed and chosen page range are set to the total sheet count so far; since
            // this runs after each page, the last call leaves the full count.
            if ( SetDefaultPrinterSettings )
            {
                this.PrinterSettings.MinimumPage = 1;
                this.PrinterSettings.MaximumPage = _Pages.Count;
                this.PrinterSettings.FromPage = 1;
                this.PrinterSettings.ToPage = _Pages.Count;
            }
        }
        #endregion

        #region Oeffentliche Properties
		/// <summary>
		/// Gibt die Anzahl an Domumenten zurueck, welche gedruckt werden sollen
		/// </summary>
		/// <summary>The layout this document prints.</summary>
		public Layout ApiLayout
		{
			get { return _Layout; }
		}

		/// <summary>
		/// Which sheets Print sends: all, the current preview sheet or the typed selection.
		/// </summary>
		public PrintRange RegioPrintRange
		{
			get { return _RegioPrintRange; }
			set { _RegioPrintRange = value; }
		}

		/// <summary>
		/// The 1-based sheet printed with PrintRange.CurrentPage; 0 when the preview has only one sheet.
		/// </summary>
		public int RegioCurrentPreviewPage
		{
			get { return _RegioCurrentPreviewPage; }
			set { _RegioCurrentPreviewPage = value; }
		}

		/// <summary>
		/// The sheets printed with PrintRange.Selection, 1-based, as "1,3,5-7".
		/// </summary>
		public string RegioPrintSelection
		{
			get { return _RegioPrintSelection; }
			set { _RegioPrintSelection = value; }
		}

		public Int32 PageCount
		{
			get
			{
				// Counts output sheets, including every tile, not layout pages.
				return _Pages.Count;
			}
		}

		/// <summary>
		/// Gibt die Anzahl an Zeilen zurueck, in welchem das Layoutdokument geteilt wird
		/// </summary>
        [Obsolete]
		public int Rows
		{
			get
			{
				// Reads only the first layout page's row count; before Initialize the list is
				// empty and the indexer throws ArgumentOutOfRangeException.
				return _yClusters[0];
			}
		}

		/// <summary>
		/// Gibt die Anzahl an Spalten zurueck, in welchem das Layoutdokument geteilt wird
		/// </summary>
        [Obsolete]
		public int Columns
		{
			get
			{
				return _xClusters[0];
			}
		}

		/// <summary>
		/// Gibt die Anzahl an Zeilen zurueck, in welchem das Layoutdokument geteilt wird
		/// </summary>
		public int[] RowsPerPage
		{
			get
			{
				// One value per layout page, in section and page order.
				return _yClusters.ToArray();
			}
		}

		/// <summary>
		/// Gibt die Anzahl an Spalten zurueck, in welchem das Layoutdokument geteilt wird
		/// </summary>
		public int[] ColumnsPerPage
		{
			get
			{
				return _xClusters.ToArray();
			}
		}

		/// <summary>
		/// Gibt die Raender in Pixel zurueck
		/// </summary>
        public Margins GetMarginsInPixel()
        {
            Margins margines = new Margins();
            Graphics g = this.PrinterSettings.CreateMeasurementGraphics();
            IntPtr hdc = g.GetHdc();

            Margins hMargins = this.GetHardMargins( this.PrinterSettings , this.DefaultPageSettings.Landscape );

            int width;
            int height;
            int InchpixelWidth;
            int InchpixelHeight;

            width = this.DefaultPageSettings.Bounds.Width;
            height = this.DefaultPageSettings.Bounds.Height;

            InchpixelWidth = (int) Math.Round( this.InchToPixelX( hdc , width / 100.0 ) );
            InchpixelHeight = (int) Math.Round( this.InchToPixelY( hdc , height / 100.0 ) );


            margines.Left = (int) Math.Round( this.InchToPixelX( hdc , hMargins.Left / 100.0 ) );
            margines.Right = InchpixelWidth - (int) Math.Round( this.InchToPixelX( hdc , hMargins.Right / 100.0 ) );

            margines.Top = (int) Math.Round( this.InchToPixelY( hdc , hMargins.Top / 100.0 ) );
            margines.Bottom = InchpixelHeight - (int) Math.Round( this.InchToPixelY( hdc , hMargins.Bottom / 100.0 ) );


            g.ReleaseHdc( hdc );
            g.Dispose();
            return margines;
        }

        /// <summary>
        /// Gibt die druckbare Groesse in Pixel zurueck
        /// </summary>
        public Size GetPrintableSizeInPixel()
        {
            Size s = new Size();
            Graphics g = this.PrinterSettings.CreateMeasurementGraphics();
            IntPtr hdc = g.GetHdc();

            int width;
            int height;

            width = this.DefaultPageSettings.Bounds.Width;
            height = this.DefaultPageSettings.Bounds.Height;

            s.Width = (int) Math.Round( this.InchToPixelX( hdc , width / 100.0 ) );
            s.Height = (int) Math.Round( this.InchToPixelY( hdc , height / 100.0 ) );

            g.ReleaseHdc( hdc );
            g.Dispose();
            return s;
        }
		#endregion

        #region Ueberschriebene Events, Methoden und Eigenschaften
        /// <summary>
        /// Runs at the start of each print or preview pass and resets the sheet cursor, so repeated
        /// previews and prints each start from their first sheet.
        /// </summary>
        protected override void OnBeginPrint( PrintEventArgs e )
        {
            // With a page range, only those sheets are printed. FromPage and ToPage are 1-based
            // sheet numbers, so they must lie within 1 to PageCount. Otherwise every print starts
            // again at the first sheet.
            if ( this.PrinterSettings.PrintRange == PrintRange.SomePages )
            {
                // FromPage and ToPage are used as given; OnPrintPage draws nothing once the
                // current sheet is above the last one.
                _CurrentPrintPage = this.PrinterSettings.FromPage;
                _LastPrintPage = this.PrinterSettings.ToPage;
            }
            else
            {
                _CurrentPrintPage = 1;
                _LastPrintPage = _Pages.Count;
            }
            // The current sheet or a typed selection is printed sheet by sheet from a list.
            _PrintSheets = null;
            // A preview page of 0, the single-sheet case, is raised to sheet 1. The explicit list
            // takes priority over the range counters in OnPrintPage.
            if ( _RegioPrintRange == PrintRange.CurrentPage )
                _PrintSheets = new List<int>( new int[] { Math.Max( 1 , _RegioCurrentPreviewPage ) } );
            else if ( _RegioPrintRange == PrintRange.Selection )
                _PrintSheets = GetSelectedSheets( _RegioPrintSelection );
            base.OnBeginPrint( e );
        }

        /// <summary>
        /// Gibt an ob der Vorgang vorher abgebrochen wurde, kann erst nach dem aufrufen von .Print true werden.
        /// </summary>
        public Boolean Cancelled
        {
            get
            {
                return _Cancelled;
            }
        }

        /// <summary>
        /// Saves whether the run was cancelled so callers can read it through Cancelled afterwards.
        /// </summary>
        protected override void OnEndPrint( PrintEventArgs e )
        {
            _Cancelled = e.Cancel;
            base.OnEndPrint( e );
        }

        /// <summary>
        /// Draws one sheet per call in printer pixels. List mode removes the first queued number
        /// and asks for another page while numbers remain; range mode draws the current sheet and
        /// moves the counter forward.
        /// </summary>
        protected override void OnPrintPage( PrintPageEventArgs e )
        {
            e.Graphics.PageUnit = GraphicsUnit.Pixel;

            if ( _PrintSheets != null )
            {
                // A queued number above PageCount draws nothing but still uses up this page event,
                // so that sheet comes out blank; numbers come from GetSelectedSheets and are at
                // least 1.
                if ( _PrintSheets.Count > 0 && _PrintSheets[ 0 ] <= _Pages.Count )
                    _Pages[ _PrintSheets[ 0 ] - 1 ].DrawTo( e.Graphics , _SourceRects[ _PrintSheets[ 0 ] - 1 ] , _DestinationRects[ _PrintSheets[ 0 ] - 1 ] , true );
                if ( _PrintSheets.Count > 0 )
                    _PrintSheets.RemoveAt( 0 );
                // For a selection with no valid numbers the list is empty on the first call,
                // HasMorePages is false and the single page stays blank.
                e.HasMorePages = _PrintSheets.Count > 0;
            }
            else if ( _CurrentPrintPage <= _LastPrintPage )
            {
                _Pages[ _CurrentPrintPage - 1 ].DrawTo( e.Graphics , _SourceRects[ _CurrentPrintPage - 1 ] , _DestinationRects[ _CurrentPrintPage - 1 ] , true );
                // HasMorePages is set before the counter moves forward: with current 3 and last 3
                // it becomes false and the counter moves to 4.
                e.HasMorePages = _CurrentPrintPage < _LastPrintPage;
                _CurrentPrintPage++;
            }

            // In preview only, a dotted grey frame marks the printable area inside the hard
            // margins.
            if ( _OutputToPreview )
            {
                Pen p = new Pen( Color.Gray );
                p.DashStyle = DashStyle.Dot;
                e.Graphics.DrawRectangle( p , (int) _LeftMargin , (int) _TopMargin , _PrintableWidth , _PrintableHeight );
            }

            base.OnPrintPage( e );
        }

        /// <summary>
        /// Sheet numbers of a selection like "1,3,5-7" in the order given; parts that are no
        /// number or range are skipped.
        /// </summary>
        private static List<int> GetSelectedSheets( string selection )
        {
            // Each comma part is either one positive number or a start-end pair; "1,3,5-7" yields
            // 1,3,5,6,7, duplicates are kept, and a pair like "7-5" adds nothing because the loop
            // never runs.
            List<int> sheets = new List<int>();
            foreach ( string range in ( selection ?? "" ).Split( ',' ) )
            {
                string[] values = range.Split( '-' );
                int start;
                int end;
                // Spaces around numbers are accepted because int.TryParse trims white space; zero,
                // negative or non-numeric parts are skipped.
                if ( values.Length == 1 && int.TryParse( values[ 0 ] , out start ) && start > 0 )
                    sheets.Add( start );
                else if ( values.Length == 2 && int.TryParse( values[ 0 ] , out start ) && int.TryParse( values[ 1 ] , out end ) && start > 0 )
                {
                    for ( int i = start; i <= end; i++ )
                        sheets.Add( i );
                }
            }
            return sheets;
        }

        /// <summary>
        /// Every sheet gets the stored orientation, whatever the dialog's page settings say.
        /// </summary>
        protected override void OnQueryPageSettings( QueryPageSettingsEventArgs e )
        {
            e.PageSettings.Landscape = _Landscape;
            base.OnQueryPageSettings( e );
        }

        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
        }
        #endregion

        #region Hilfsmethoden
        /// <summary>
        /// Hard margins in hundredths of an inch, worked out from the paper size, the printable
        /// size and the printable offset in pixels. The right margin is the paper width minus the
        /// printable width minus the left offset, and the bottom margin follows the same rule.
        /// </summary>
        private System.Drawing.Printing.Margins GetHardMargins( PrinterSettings ps , bool isLandscape )
        {
            System.Drawing.Printing.Margins returnV;

            Graphics g = ps.CreateMeasurementGraphics();
            float dpiX = g.DpiX;
            float dpiY = g.DpiY;

            IntPtr hdc = g.GetHdc();

            int xOffsetPixel = Win.GetDeviceCaps( hdc , PHYSICALOFFSETX );
            int yOffsetPixel = Win.GetDeviceCaps( hdc , PHYSICALOFFSETY );
            int widthPixel = Win.GetDeviceCaps( hdc , HORZRES );
            int heightPixel = Win.GetDeviceCaps( hdc , VERTRES );

            int RightMarginPixel = Win.GetDeviceCaps( hdc , PHYSICALWIDTH );
            int BottomMarginPixel = Win.GetDeviceCaps( hdc , PHYSICALHEIGHT );

            g.ReleaseHdc( hdc );
            g.Dispose();

            // Umwandler in Hundertstel
            int Left = (int) Math.Ceiling( xOffsetPixel * 100f / dpiX );
            int Top = (int) Math.Ceiling( yOffsetPixel * 100f / dpiY );
            int Right = (int) Math.Ceiling( ( RightMarginPixel - widthPixel - xOffsetPixel ) * 100f / dpiY );
            int Bottom = (int) Math.Ceiling( ( BottomMarginPixel - heightPixel - yOffsetPixel ) * 100f / dpiY );

            // Negative results from device rounding are clamped to zero.
            Left = Math.Max( Left , 0 );
            Right = Math.Max( Right , 0 );
            Top = Math.Max( Top , 0 );
            Bottom = Math.Max( Bottom , 0 );
            // The Margins constructor takes left, right, top and bottom in that order.
            returnV = new System.Drawing.Printing.Margins( Left , Right , Top , Bottom );

            return returnV;
        }

        /// <summary>
        /// Gibt die harten Margins an Hand eines Ausgabegeraetekontext (hDC) zurueck (Windows GDI)
        /// </summary>
        private void GetHardMargins( IntPtr hdc , ref float Left , ref float Top , ref float Right , ref float Bottom )
        {
            double HorizresPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZRES ) );
            double VertresPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTRES ) );
            double PhysoffXPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , PHYSICALOFFSETX ) );
            double PhysoffYPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , PHYSICALOFFSETY ) );

            double HorresInch = Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZSIZE ) ) / 25.4;
            double VertresInch = Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTSIZE ) ) / 25.4;

            double PPI_X = HorizresPixel / HorresInch;
            double PPI_Y = VertresPixel / VertresInch;

            Left = (float) ( PhysoffXPixel / PPI_X * 100.0 );
            Top = (float) ( PhysoffYPixel / PPI_Y * 100.0 );
            Bottom = (float) ( Top + VertresInch * 100.0 );
            Right = (float) ( Left + HorresInch * 100.0 );
        }

        /// <summary>
        /// Gibt die harten Margins in Pixel an Hand eines Ausgabegeraetekontext (hDC) zurueck (Windows GDI)
        /// </summary>
        private static void GetHardMarginsInPixel( IntPtr hdc , ref float Left , ref float Top , ref float Right , ref float Bottom )
        {
            Left = (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , PHYSICALOFFSETX ) );
            Top = (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , PHYSICALOFFSETY ) );
            Right = Left + (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZRES ) );
            Bottom = Top + (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTRES ) );
        }

        /// <summary>
        /// Gibt an ob der Drucker die gleiche Groesse wie das Layoutdokument hat
        /// </summary>
        private static bool PageSizesEquals( int wPrinterPage , int hPrinterPage , int wLayout , int hLayout )
        {
            return ( Math.Abs( wPrinterPage - wLayout ) < 5 && Math.Abs( hPrinterPage - hLayout ) < 5 );
        }

        /// <summary>
        /// Gibt die druckbare groesse in Pixel an Hand eines Ausgabegeraetekontext (hDC) zurueck (Windows GDI)
        /// </summary>
        private static void GetPrintableSize( IntPtr hdc , ref float width , ref float height )
        {
            width = (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZRES ) );
            height = (float) Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTRES ) );
        }

        /// <summary>
        /// Tiles needed per direction: the page size divided by the tile size, rounded up unless it
        /// is within 0.01 of a whole number. A 420 mm page on 210 mm tiles gives exactly 2, 421 mm
        /// gives 2.0048 and stays 2, and 430 mm gives 2.05 and becomes 3. Any ratio up to 1.0 gives
        /// a single tile.
        /// </summary>
        private void GetLayoutClusterCount( int wPrinter , int hPrinter , int wLayout , int hLayout , ref int xCount , ref int yCount )
        {
            xCount = 0;
            yCount = 0;
            double xCountDbl = ( (double) wLayout / (double) wPrinter );
            double yCountDbl = ( (double) hLayout / (double) hPrinter );
            // das eigentliche Rastern

            if ( xCountDbl > 1.0 )
            {
                if ( Math.Abs( (int) xCountDbl - xCountDbl ) < 0.01 )
                {
                    xCount = (int) xCountDbl;
                }
                else
                {
                    xCount = (int) xCountDbl + 1;
                }
            }
            else
            {
                xCount = 1;
            }

            if ( yCountDbl > 1.0 )
            {
                if ( Math.Abs( (int) yCountDbl - yCountDbl ) < 0.01 )
                {
                    yCount = (int) yCountDbl;
                }
                else
                {
                    yCount = (int) yCountDbl + 1;
                }
            }
            else
            {
                yCount = 1;
            }
        }

        /// <summary>
        /// Rectangle in whole millimetres for one tile, with the y axis upward like the source
        /// rectangles. Tiles are numbered row by row from the top of the page, left to right, and
        /// each is widened by the overlap, half on each side.
        /// </summary>
        private SymeLor.GeoMarketing.Shared.RECTANGLE GetLayoutCluster( int ClusterNr , int wPrinter , int hPrinter , int wLayout , int hLayout , int xCount , int yCount )
        {
            GeoMarketing.Shared.RECTANGLE r = new GeoMarketing.Shared.RECTANGLE( 0 , 0 , 0 , 0 );

            // nicht doch noch versehentlich das falsche angeben...
            if ( ClusterNr < 0 || ClusterNr >= xCount * yCount )
            {
                return r;
            }

            // kieck ich mir die Position in den Clustern an...
            double yClusterDbl = ( (double) ClusterNr / xCount );
            // Integer division gives the row, and the remainder within that row gives the column:
            // tile 3 with 2 columns is row 1, column 1.
            int yCluster = (int) yClusterDbl;

            int xCluster = ClusterNr - ( xCount * yCluster );

            // Math.Round uses banker's rounding, so an overlap of 5 gives 2. On 210 by 297 mm
            // tiles of a 420 by 594 mm page, tile 0 spans left -2, right 213, top 596, bottom 294,
            // and tile 3 spans left 208, right 423, top 299, bottom -3.
            r.Left = xCluster * wPrinter - (int) Math.Round( (double) _Overlap / 2 );
            r.Right = r.Left + wPrinter + _Overlap;
            // Rows count down from the page's top edge, hLayout, because y grows upward; Bottom is
            // lower than Top by the tile height plus the overlap.
            r.Top = hLayout - yCluster * hPrinter + (int) Math.Round( (double) _Overlap / 2 );
            r.Bottom = r.Top - hPrinter - _Overlap;

            return r;
        }
        #endregion

        #region Umwandlungsmethoden
        /// <summary>
        /// Scales inches by the device's measured pixels per inch for that axis.
        /// </summary>
        private double InchToPixelX( IntPtr hdc , double inch )
        {
            double pixelPerInch = this.PixelPerInchX( hdc );
            return inch * pixelPerInch;
        }
        private double InchToPixelY( IntPtr hdc , double inch )
        {
            double pixelPerInch = this.PixelPerInchY( hdc );
            return inch * pixelPerInch;
        }

        private double PixelToInchX( IntPtr hdc , double pixel )
        {
            double pixelPerInch = PixelPerInchX( hdc );
            return pixel / pixelPerInch;
        }

        private double PixelToInchY( IntPtr hdc , double pixel )
        {
            double pixelPerInch = PixelPerInchY( hdc );
            return pixel / pixelPerInch;
        }

        /// <summary>
        /// Pixels per inch from the printable width in pixels over the printable width in
        /// millimetres; for example 4960 pixels over 210 mm is 8.27 inches, about 600 pixels per
        /// inch.
        /// </summary>
        private double PixelPerInchX( IntPtr hdc )
        {
            double HorresPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZRES ) );
            double HorresInch = Convert.ToDouble( Win.GetDeviceCaps( hdc , HORZSIZE ) ) / 25.4;

            double PPI_X = HorresPixel / HorresInch;

            return PPI_X;
        }

        private double PixelPerInchY( IntPtr hdc )
        {
            double VertresPixel = Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTRES ) );
            double VertresInch = Convert.ToDouble( Win.GetDeviceCaps( hdc , VERTSIZE ) ) / 25.4;

            double PPI_Y = VertresPixel / VertresInch;

            return PPI_Y;
        }
        /// <summary>
        /// 25.4 millimetres per inch.
        /// </summary>
        private double MmToInch( double mmValue )
        {
            return mmValue / 25.4;
        }
        private double InchToMm( double inch )
        {
            return inch * 25.4;
        }

        /// <summary>
        /// Device pixels to millimetres through inches, using the horizontal pixels per inch.
        /// </summary>
        private double PixelToMmX( IntPtr hdc , double pixel )
        {
            return InchToMm( PixelToInchX( hdc , pixel ) );
        }

        private double PixelToMmY( IntPtr hdc , double pixel )
        {
            return InchToMm( PixelToInchY( hdc , pixel ) );
        }
        #endregion
    }
}
