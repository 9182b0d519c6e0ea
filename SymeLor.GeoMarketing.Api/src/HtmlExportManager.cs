/*
 * Exports a layout page as a static HTML set made of three parts: a GIF image of the page, an
 * index HTML file that embeds the image, and, when data columns are set, one HTML table page per
 * map object. The index file can also carry a client-side image map built from a map layer.
 * Callers set the properties first and then call Export. Export writes the image, the index page
 * and the data pages in that order and stops at the first failure, passing back an error string.
 * The index step stores the visible object keys, and the data-page step then walks through them,
 * so the order is required.
 */
using System;
using System.IO;
using System.Web;
using System.Text;

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Api
{
	public class HtmlExportManager
	{
		private string _FileName;
		private Page _Page;
		private MapLayer _MapLayer;
		private bool _Cancelled;

		public int BitmapWidth {
			get { return _Width; }
			set { _Width = value; }
		}

		public int BitmapHeight {
			get { return _Height; }
			set { _Height = value; }
		}
		
		public string IndexFileName {
			get { return _FileName; }
			set { _FileName = value; }
		}

		public Page Page {
			get { return _Page; }
			set { _Page = value; }
		}

		/// <summary>
		/// Sets the layout's first page. Use Page property instead
		/// </summary>
        [System.Obsolete("Sets the layout's first page. Use Page property instead")]
		public Layout Layout {
			get {
				if (_Page == null) {
					return null;
				} else {
					return _Page.Layout;
				}
			}

			set {
				// Only the layout's first page is kept, so the getter afterwards returns that
				// page's layout.
				_Page = value.GetFirstPage();
			}
		}

		public string ImageAlignment {
			get { return _Alignment; }
			set { _Alignment = value; }
		}


		public MapLayer MapLayer {
			get { return _MapLayer; }
			set { _MapLayer = value; }
		}

		public string[] TooltipColumnKeys {
			get { return _TooltipColumnKeys; }
			set { _TooltipColumnKeys = value; }
		}

		public string[] TooltipPrefixes {
			get { return _TooltipPrefixes; }
			set { _TooltipPrefixes = value; }
		}

		public string[] TooltipSuffixes {
			get { return _TooltipSuffixes; }
			set { _TooltipSuffixes = value; }
		}

		public string LinkColumnKey {
			get { return _LinkColumnKey; }
			set { _LinkColumnKey = value; }
		}

		public string AutoLinkPattern {
			get { return _AutoLinkPattern; }
			set { _AutoLinkPattern = value; }
		}

		public string[] DataColumnKeys {
			get { return _DataColumnKeys; }
			set { _DataColumnKeys = value; }
		}

		public bool Cancelled {
			get { return _Cancelled; }
			set { _Cancelled = value; }
		}



		private int _Width = 100;
		private int _Height = 100;
		private string _Alignment = "";
		private string[] _TooltipColumnKeys = new string[0];
		private string[] _TooltipPrefixes = new string[0];
		private string[] _TooltipSuffixes = new string[0];
		/// <summary>
		/// createIndexPage treats this exact string as "no link column". Only a null value or any
		/// other value counts as a real link column.
		/// </summary>
		private string _LinkColumnKey = "-2147483648";
		/// <summary>
		/// {KEY} is replaced with each object key, and the pattern is prefixed with the map name
		/// and "_". For example, map "map" and key 42 give the link "map_data/index_42.html".
		/// </summary>
		private string _AutoLinkPattern = "data/index_{KEY}.html";
		private string[] _DataColumnKeys = new string[0];

		/// <summary>
		/// createIndexPage fills this with the keys returned from the image map, and
		/// createDataPages writes one page per entry.
		/// </summary>
		private int[] _VisibleObjectKeys = new int[0];



		public HtmlExportManager()
		{
		}


		/// <summary>
		/// Creates the desired output files.
		/// </summary>
		/// <param name="ErrorMessage">Error Message</param>
		public bool Export(out string ErrorMessage)
		{
			// cutout absolute pathinfo
			FileInfo fileInfo = new FileInfo(_FileName);
			string nameWithExtension = fileInfo.Name;
			string extension = fileInfo.Extension;

			// This strips the extension: "report.html" with ".html" gives "report", which is used
			// as the base for the GIF and data page names.
			string name = nameWithExtension.Substring(0, nameWithExtension.Length - extension.Length);

			ErrorMessage = "";
			// The index page has to run before the data pages, because it sets _VisibleObjectKeys,
			// which createDataPages iterates.
			if (!createImage(name, out ErrorMessage)) { return false; } // die if Errors while creating Image file
			if (!createIndexPage(name, out ErrorMessage)) { return false; } // die if Errors while creating IndexPage
			if (!createDataPages(name, out ErrorMessage)) { return false; } // die if Errors while creating DataPage(s)
			return true;
		}


		/// <summary>
		/// Creates the desired output files (Called form Template Export).
		/// </summary>
		/// <param name="MapName">name of mapviewer window</param>
		/// <param name="ErrorMessage">Error Message</param>
        public bool Export(string MapName, out string ErrorMessage)
		{
			// MapName is used as the base name without change, but all files still go into the
			// directory of _FileName.
			ErrorMessage = "";
			if (!createImage(MapName, out ErrorMessage)) { return false; } // die if Errors while creating Image file
			if (!createIndexPage(MapName, out ErrorMessage)) { return false; } // die if Errors while creating IndexPage
			if (!createDataPages(MapName, out ErrorMessage)) { return false; } // die if Errors while creating DataPage(s)
			return true;
		}


		/// <summary>
		/// Creates the image file (gif) that will be embedded in the html file
		/// </summary>
        private bool createImage(string MapName, out string ErrorMessage)
		{
			FileStream fs = null;
			try {
				FileInfo fleInfo = new FileInfo(_FileName);
				if (!fleInfo.Directory.Exists) { fleInfo.Directory.Create(); }
				// The GIF sits next to the index file, so the relative "MapName.gif" src in the
				// index page resolves.
				string fleName = fleInfo.DirectoryName + "\\" + MapName + ".gif";
				fs = new FileStream(fleName, FileMode.Create, FileAccess.Write);
				_Page.SaveToGif(fs, _Width, _Height, 255, true); // be sure to close this Stream when done! it locks the File!
				fs.Flush();
				fs.Close();
				fs = null;

			} catch {
				ErrorMessage = "ExportWizardHtmlImageException";
				return false;
			} finally {
				if (fs != null) {
					try {
						fs.Close();
					} catch { }
					fs = null;
				}
			}
			ErrorMessage = "";
			return true;
		}


		/// <summary>
		/// Creates the index.html file, that will show the image and possibly the "links"
		/// </summary>
        private bool createIndexPage(string MapName, out string ErrorMessage)
		{
			StreamWriter sw = null;
			// The page's section size, with its height as the second value and its width as the
			// third, is mapped onto the _Width by _Height pixel rectangle. This lets the image map
			// areas line up with the GIF drawn at the same size.
			SymeLor.GeoMarketing.Shared.RECTANGLE pagePositionAndSizeInMM = new SymeLor.GeoMarketing.Shared.RECTANGLE(0, _Page.Section.Size.Height, _Page.Section.Size.Width, 0);
			SymeLor.GeoMarketing.Shared.RECTANGLE bitMapPositionAndSizeInPixels = new SymeLor.GeoMarketing.Shared.RECTANGLE(0, 0, _Width, _Height);
			LayoutDisplayContext ldc = new LayoutDisplayContext();
			ldc.Init(pagePositionAndSizeInMM, bitMapPositionAndSizeInPixels, 1f);

			ErrorMessage = "";
			bool addLink = false;
			// Links are needed when data pages will be written or when a link column other than
			// the sentinel is set.
			if (this._DataColumnKeys.Length > 0 || (this._LinkColumnKey != null && this._LinkColumnKey != "-2147483648")) {
				addLink = true;
			}

			try {
				sw = new StreamWriter(this._FileName, false, Encoding.UTF8);
				sw.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
				sw.WriteLine("<html>");
				sw.WriteLine("  <head>");
				sw.WriteLine("    <title>");
				// The layout name is HTML-encoded, and then any euro sign left is turned into its
				// named entity.
				sw.WriteLine(HttpUtility.HtmlEncode(_Page.Layout.Name).Replace("€", "&euro;"));
				sw.WriteLine("    </title>");
				sw.WriteLine("    <meta name=\"Generator\" content=\"SymeLor GeoMarketing HTML Export\">");
				sw.WriteLine("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Encoding.UTF8.WebName + "\">");
				sw.WriteLine("  </head>");
				sw.WriteLine("  <body>");
				sw.WriteLine("    <p align=\"" + _Alignment + "\">");
				if (_MapLayer != null) {
					sw.WriteLine("      <img src=\"" + MapName + ".gif\" usemap=\"#imgMap\" border=\"0\" width=\"" + _Width.ToString() + "\" height=\"" + _Height.ToString() + "\" alt=\"map\">");
					// The link pattern gets the same "MapName_" prefix that createDataPages uses
					// for file names. The returned keys decide which data pages are written.
					_VisibleObjectKeys = _MapLayer.CreateHTMLImageMap(sw, "imgMap", ldc, _TooltipColumnKeys, _TooltipPrefixes, _TooltipSuffixes, addLink, _LinkColumnKey, MapName + "_" + _AutoLinkPattern, false, "_self", null);
				} else {
					sw.WriteLine("      <img src=\"" + MapName + ".gif\" border=\"0\" width=\"" + _Width.ToString() + "\" height=\"" + _Height.ToString() + "\" alt=\"map\">");
					// Without a map layer no keys are recorded, so no data pages are produced.
					_VisibleObjectKeys = new int[] { };
				}
				sw.WriteLine("    </p>");
				sw.WriteLine("  </body>");
				sw.WriteLine("</html>");
				sw.Flush();
				sw.Close();
				sw = null;

			} catch (SymeLor.GeoMarketing.Shared.TransactionCancelledException) {
				ErrorMessage = "Cancelled";
				return false;
			} catch {
				ErrorMessage = "ExportWizardHtmlIndexPageException";
				return false;
			} finally {
				if (sw != null) {
					try {
						sw.Close();
					} catch { }
					sw = null;
				}
			}
			return true;
		}


		/// <summary>
		/// Creates an html file for each object that has a table entry like the index file, but without a map
		/// </summary>
		private bool createDataPages(string dirname, out string ErrorMessage)
		{
			// If no data columns are set, there is nothing to write, and the layer and progress
			// objects are never touched.
			if (this._DataColumnKeys.Length == 0) {
				ErrorMessage = "";
				return true;
			}

			ErrorMessage = "";
			bool layerResourceLoaded = false;

			// this must be the same directory as the original index file
			FileInfo fleInfo = new FileInfo(_FileName);
			string basedir = fleInfo.DirectoryName + "\\";

			StreamWriter sw = null;
			Layer layer = _MapLayer != null ? _MapLayer.Layer : null;

			Progress prog = new Progress("Progress_CreateHtmlDatapages", 0, _VisibleObjectKeys.Length, 0, true);
            
            try {
				// Make shure the DataFile is available while creating links
				layer.Project.LoadResource(layer);
				// This flag makes sure the finally block closes the layer resource only if
				// LoadResource succeeded.
				layerResourceLoaded = true;
				
				// This creates the subfolder named by the pattern. For example,
				// "map_data/index_{KEY}.html" becomes basedir + "map_data\index_{KEY}.html", whose
				// directory basedir\map_data is created once, before the loop.
				string filename = basedir + dirname + "_" + _AutoLinkPattern.Replace("/", "\\");
				FileInfo outfileInfo = new FileInfo(filename);
				if (!outfileInfo.Directory.Exists) { outfileInfo.Directory.Create(); }
				outfileInfo = null;

				int progCnt = 0;

				_Page.Layout.Project.Application.Raise_ProgressStart(prog);

				// Progress advances once per key, and cancellation is checked before that key's
				// file is written. Returning here still runs the finally block, which resets
				// progress and closes the resource.
				foreach (int key in _VisibleObjectKeys) {
					progCnt++;
					prog.Value = progCnt;
					_Page.Layout.Project.Application.Raise_ProgressStep(prog);
					if (prog.Cancelled) {
						ErrorMessage = "Cancelled";
						return false;
					}

					string fleName = dirname + "_" + _AutoLinkPattern.Replace("/", "\\");

					// Key 42 gives basedir + "map_data\index_42.html", the backslash form of the
					// href written into the index image map.
					filename = basedir + fleName.Replace("{KEY}", key.ToString());
					sw = new StreamWriter(filename, false, Encoding.UTF8);
					sw.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
					sw.WriteLine("<html>");
					sw.WriteLine("  <head>");
					sw.WriteLine("    <title>");
					sw.WriteLine(HttpUtility.HtmlEncode(_Page.Layout.Name).Replace("€", "&euro;"));
					sw.WriteLine("    </title>");
					sw.WriteLine("    <meta name=\"Generator\" content=\"SymeLor GeoMarketing HTML Export\">");
					sw.WriteLine("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Encoding.UTF8.WebName + "\">");
					sw.WriteLine("  </head>");
					sw.WriteLine("  <body>");
					sw.WriteLine("    <table border=\"0\">");
					foreach (string column in _DataColumnKeys) {
						// Each data column key is looked up on the layer, and its Name labels the
						// row.
						Column col = layer.Columns[column];
						sw.WriteLine("      <tr>");
						sw.WriteLine("        <td valign=\"top\">");
						sw.WriteLine("          <b>");
						sw.WriteLine(HttpUtility.HtmlEncode(col.Name + ":").Replace("€", "&euro;"));
						sw.WriteLine("          </b>");
						sw.WriteLine("        </td>");
						sw.WriteLine("        <td>");
						// The object key is converted to a row index, and the column's formatted
						// value is encoded in the same way as the title.
						sw.WriteLine(HttpUtility.HtmlEncode(layer.GetFormattedValue(layer.GetObjectIndex(key), col.Index)).Replace("€", "&euro;"));
						sw.WriteLine("        </td>");
						sw.WriteLine("      </tr>");
					}
					sw.WriteLine("    </table>");
					sw.WriteLine("  </body>");
					sw.WriteLine("</html>");
					sw.Flush();
					sw.Close();
					sw = null;
				}

            } catch {
                ErrorMessage = "ExportWizardHtmlDataPageException";
				if (sw != null) {
					try {
						sw.Close();
					} catch { }
					sw = null;
				}
                return false;
			} finally {
				// This runs on success, on cancellation and on failure, so the progress display is
				// always reset.
				_Page.Layout.Project.Application.Raise_ProgressReset(prog);
				if (layerResourceLoaded) {
					try {
						if (layer != null) { layer.Project.CloseResource(layer); }
					} catch { }
				}
			}
            return true;
        }

	}
}
