/*
 * Writes an HTML report for one layer into a folder: index.htm, report.css and, on request, one
 * PNG histogram for each numeric column. CreateLayerReport opens the layer if it is not already
 * open locally. It then runs the writers in a fixed order and closes the layer again in a finally
 * block. CreateIndex is the only step that creates the folder, so it has to run before the
 * stylesheet and histogram writers. Each histogram file is named by the index of its column, and
 * the page's img tags use the same name; createHistograms draws the bars through DrawHistogram and
 * labels the axis with GetMaximum.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;
using System.Web;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// The built-in generator for layers report.
	/// </summary>
    internal class LayerReportGenerator {
		/// <summary>
		/// Creates the report.
		/// </summary>
		/// <param name="layer">The layer the report is created for.</param>
		/// <param name="showHistograms">If <c>true</c> columns are shown as histograms.</param>
		/// <param name="exportTable">If <c>true</c> the complete layer table is exported.</param>
		/// <param name="path">The path where the report is stored.</param>
		internal static void CreateLayerReport(Layer layer, bool showHistograms,
			bool exportTable, string path) {

			// File names are appended by plain concatenation, so the folder must end in a
			// directory separator. For example, "C:\Reports" becomes "C:\Reports\", and the page is then
			// written to "C:\Reports\index.htm".
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				path = path + Path.DirectorySeparatorChar;
			}

			// Determine if the Layer is locally open.
			bool closeLayer = false;
			// The layer is loaded only when it is not open locally. closeLayer records that this
			// method opened it, so the finally block closes only that case and leaves a layer the
			// caller already had open as it was.
			if (!layer.IsLocalOpen) {
				layer.Project.LoadResource(layer);
				closeLayer = true;
			}

			// Create report.
			try {
			// CreateIndex goes first because it is the step that creates a missing folder;
			// report.css and the PNG files are written into the folder without checking it.
			CreateIndex(layer, showHistograms, exportTable, path);
			CreateStylesheet(path, showHistograms);
			// The same flag is passed to CreateStylesheet, which changes the statistics table
			// layout when histogram images sit beside it.
			if (showHistograms) {
				createHistograms(layer, path);
			}

			} finally {
			// Close resource.
			if (closeLayer) {
				// This runs even when a writer throws, so a layer loaded here is not left open
				// after a failed report.
				layer.Project.CloseResource(layer);
			}
			}
		}

        /// <summary>
        /// Outer size in pixels of each histogram PNG. The plot itself is 18 px narrower and 36 px
        /// lower (300 x 200), which leaves an 18 px strip for axis labels.
        /// </summary>
        private static int _Width = 318;
        private static int _Height = 236;

		/// <summary>
		/// Builds the XHTML page. Each non-text column gets a heading, a table of minimum, maximum,
		/// average and sum, and optionally an img tag. The complete layer table follows on request,
		/// with progress events, and a footer with the date and user closes the page.
		/// </summary>
		private static void CreateIndex(Layer layer, bool showHistograms,
			bool exportTable, string path) {

			string fileName = path + "index.html";
			FileInfo fileInfo = new FileInfo(fileName);
			// A missing folder is created here, including any missing parent folders, before any
			// file is written.
			if (fileInfo.Directory.Exists == false) {
				fileInfo.Directory.Create();
			}
			fileInfo = null;

			StreamWriter file = null;
			try {
				// The false argument overwrites an existing page instead of appending to it.
				file = new StreamWriter(path + "index.htm", false, Encoding.UTF8);

				file.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\"");
				file.WriteLine("    \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
				file.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
				file.WriteLine("  <head>");
				file.WriteLine("    <title>");
				// Text is HTML-encoded first and the euro sign is replaced by its named entity
				// afterwards. In the other order, the ampersand of the entity would itself be
				// encoded as &amp;.
				file.WriteLine(HttpUtility.HtmlEncode(
					"      " + DistrictManager.StringTable.Get("LayerReportCaption", layer.Name))
					.Replace("€", "&euro;"));
				file.WriteLine("    </title>");
				file.WriteLine("    <meta name=\"Generator\" content=\"SymeLor GeoMarketing RegioGraph Layer Report Generator\" />");
				// The declared charset comes from the same Encoding.UTF8 the writer uses, so the
				// browser decodes the page the way it was written.
				file.WriteLine("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Encoding.UTF8.WebName + "\" />");
				file.WriteLine("    <link rel=\"stylesheet\" href=\"./report.css\" type=\"text/css\" />");

				file.WriteLine("  </head>");
				file.WriteLine("  <body>");

				file.WriteLine("  	<div id=\"hintergrund\">");
				file.WriteLine("      <h1>");
				file.WriteLine(HttpUtility.HtmlEncode(
					"        " + DistrictManager.StringTable.Get("LayerReportCaption", layer.Name))
					.Replace("€", "&euro;"));
				file.WriteLine("      </h1>");
				file.WriteLine("      <h2>");
				file.WriteLine(HttpUtility.HtmlEncode("          " +
					DistrictManager.StringTable.Get("LayerReportColumnProperties")).Replace("€", "&euro;"));
				file.WriteLine("      </h2>");

				decimal min;
				decimal max;
				decimal average;
				double sum;

				// Text columns have no minimum, maximum or sum, so they get no statistics block
				// here and no histogram in createHistograms.
				for (int i = 0; i < layer.Columns.Count; i++) {
					if (layer.Columns[i].Type == LayerColumnType.String) {
						continue;
					}

					file.WriteLine("    <h3>");
					file.WriteLine(HttpUtility.HtmlEncode("        " +
						layer.Columns[i].Name + ":").Replace("€", "&euro;"));
					file.WriteLine("      </h3>");
					file.WriteLine("      <table class=\"statistic\">");
					file.WriteLine("        <tr>");
					file.WriteLine("          <td class=\"str\">");
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						DistrictManager.StringTable.Get("LayerReportMinimum")).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("          <td class=\"num\">");
					// The format string is built from the column's DecimalPlaces. For example, 2
					// gives "N2", and 1234.5 prints as "1,234.50" under an English culture.
					min = layer.Columns[i].Minimum;
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						min.ToString("N" + layer.Columns[i].DecimalPlaces)).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("        </tr>");
					file.WriteLine("        <tr>");
					file.WriteLine("          <td class=\"str\">");
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						DistrictManager.StringTable.Get("LayerReportMaximum")).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("          <td class=\"num\">");
					max = layer.Columns[i].Maximum;
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						max.ToString("N" + layer.Columns[i].DecimalPlaces)).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("        </tr>");
					file.WriteLine("        <tr>");
					file.WriteLine("          <td class=\"str\">");
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						DistrictManager.StringTable.Get("LayerReportAverage")).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("          <td class=\"num\">");
					average = layer.Columns[i].Average;
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						average.ToString("N" + layer.Columns[i].DecimalPlaces)).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("        </tr>");
					file.WriteLine("        <tr>");
					file.WriteLine("          <td class=\"str\">");
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						DistrictManager.StringTable.Get("LayerReportSum")).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("          <td class=\"num\">");
					// Sum is a double while the other three statistics are decimal, but all four
					// use the same "N" format with the column's DecimalPlaces.
					sum = layer.Columns[i].Sum;
					file.WriteLine(HttpUtility.HtmlEncode("            " +
						sum.ToString("N" + layer.Columns[i].DecimalPlaces)).Replace("€", "&euro;"));
					file.WriteLine("          </td>");
					file.WriteLine("        </tr>");
					file.WriteLine("      </table>");
					if (showHistograms) {
						file.WriteLine("      <div class=\"histogram\">");
						// The index i counts every column, text columns included. With columns
						// [Name (text), Population], the histogram for Population is
						// histogram1.png, the name createHistograms saves it under.
						file.WriteLine("        <img src=\"histogram" + i + ".png\" border=\"0\" alt=\"histogram\" />");
						file.WriteLine("      </div>");
					}
				}

				// The full export writes one row per layer object. It reports progress through the
				// layer's application so a long export can be followed and cancelled.
				if (exportTable) {
					Progress progress = new Progress("TA_LayerReportProgressText", 0, layer.ObjectCount, 0);

					layer.Application.Raise_ProgressStart(progress);

					file.WriteLine("      <h2>");
					file.WriteLine(HttpUtility.HtmlEncode("          " +
						DistrictManager.StringTable.Get("LayerReportLayerTable")).Replace("€", "&euro;"));
					file.WriteLine("      </h2>");
					file.WriteLine("      <table>");
					file.WriteLine("        <tr>");

					// Unlike the statistics section, the header row lists every column, text
					// columns included, so it lines up with the data cells below.
					for (int i = 0; i < layer.Columns.Count; i++) {
						file.WriteLine("          <td>");
						file.WriteLine(HttpUtility.HtmlEncode("          " + layer.Columns[i].Name).Replace("€", "&euro;"));
						file.WriteLine("          </td>");
					}

					file.WriteLine("        </tr>");

					for (int r = 0; r < layer.ObjectCount; r++) {
						file.WriteLine("        <tr>");

						for (int i = 0; i < layer.Columns.Count; i++) {
							// The str and num classes align text left and numbers right, as
							// report.css defines them.
							if (layer.Columns[i].Type == LayerColumnType.String) {
								file.WriteLine("          <td class=\"str\">");
							} else {
								file.WriteLine("          <td class=\"num\">");
							}

							file.WriteLine(HttpUtility.HtmlEncode("            " + layer.GetFormattedValue(r, i)).Replace("€", "&euro;"));
							file.WriteLine("          </td>");
						}

						file.WriteLine("        </tr>");

						progress.Value++;

						// Progress is raised only every 50 rows, and cancellation is checked only
						// then. With 120 rows, steps fire at 50 and 100. After a cancel the table
						// stops early, but its closing tags and the rest of the page are still
						// written.
						if (progress.Value % 50 == 0) {
							layer.Application.Raise_ProgressStep(progress);

							if (progress.Cancelled) {
								break;
							}
						}
					}

					file.WriteLine("      </table>");

					// The reset is raised after a completed export and after a cancelled one
					// alike.
					layer.Application.Raise_ProgressReset(progress);
				}

				file.WriteLine("      <div id=\"date\">");
				// The footer uses the local short date and the Windows user name, passed to the
				// "ReportCreated" string.
				string date = DateTime.Now.ToShortDateString();
				string user = SystemInformation.UserName;
				file.WriteLine(HttpUtility.HtmlEncode("        " +
					DistrictManager.StringTable.Get("ReportCreated", date, user)).Replace("€", "&euro;"));
				file.WriteLine("      </div>");
				file.WriteLine("    </div>");
				file.WriteLine("  </body>");
				file.WriteLine("</html>");
				file.Flush();

			    // Closing and clearing the writer here lets the finally block tell a normal finish
			    // from an exception.
			    file.Close();
			    file = null;
			} finally {
			    if (file != null) {
			        // On the exception path, an error from Close is swallowed so that the original
			        // exception is the one that propagates.
			        try {file.Close();}
			        catch {}

			        file = null;
			    }
			}
		}

		/// <summary>
		/// Writes a fixed stylesheet. Its only variable part is the width of the .statistic table,
		/// which depends on whether histograms are shown.
		/// </summary>
		private static void CreateStylesheet(string path, bool createHistograms) {
			StreamWriter file = null;
			try {
				file = new StreamWriter(path + "report.css", false, Encoding.UTF8);

				file.WriteLine("#hintergrund {");
				file.WriteLine("	position: absolute;");
				file.WriteLine("	left: 50%;");
				file.WriteLine("	width: 600px;");
				file.WriteLine("	margin-left: -328px;");
				file.WriteLine("	border: 1px solid #FF9900;");
				file.WriteLine("	padding-top: 0px;");
				file.WriteLine("	padding-bottom: 0px;");
				file.WriteLine("	padding-left: 0px;");
				file.WriteLine("	padding-right: 0px;");
				file.WriteLine("	background-color:#ffffff;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("body {");
				file.WriteLine("	font-family: Verdana, Arial, Helvetica, sans-serif; ");
				file.WriteLine("	font-size: 11px; ");
				file.WriteLine("	font-style: normal; ");
				file.WriteLine("	font-weight: normal; ");
				file.WriteLine("	text-decoration: none; ");
				file.WriteLine("	color: black;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("p {");
				file.WriteLine("	margin-bottom : 15px;");
				file.WriteLine("	margin-top: 0px;");
				file.WriteLine("	padding-left: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h1 {");
				file.WriteLine("	font-family: Verdana, Arial, Helvetica, sans-serif;");
				file.WriteLine("	font-size: 24px;");
				file.WriteLine("	font-weight: bold;");
				file.WriteLine("	color: rgb(255,153,0);");
				file.WriteLine("	text-align: center;");
				file.WriteLine("	padding-top: 20px;");
				file.WriteLine("	padding-bottom: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h1 a:link {");
				file.WriteLine("	text-decoration: none; ");
				file.WriteLine("	color: rgb(255,153,0);");
				file.WriteLine("}");
				file.WriteLine("h1 a:visited {");
				file.WriteLine("	text-decoration: underline; ");
				file.WriteLine("	color: rgb(255,153,0);");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h1 a:hover {");
				file.WriteLine("	text-decoration: underline; ");
				file.WriteLine("	font-weight: bold;");
				file.WriteLine("	color: #666666;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h2 {  ");
				file.WriteLine("	font-family: Verdana, Arial, Helvetica, sans-serif; ");
				file.WriteLine("	font-size: 20px; ");
				file.WriteLine("	font-weight: bold; ");
				file.WriteLine("	color: rgb(255,153,0);");
				file.WriteLine("	padding-left: 20px;");
				file.WriteLine("	padding-top: 20px;");
				file.WriteLine("	margin-bottom: 10px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h3 {  ");
				file.WriteLine("	font-family: Verdana, Arial, Helvetica, sans-serif; ");
				file.WriteLine("	font-size: 18px; ");
				file.WriteLine("	font-style: normal; ");
				file.WriteLine("	font-weight: bolder; ");
				file.WriteLine("	color: rgb(255,153,0);");
				file.WriteLine("	margin-top: 35px;");
				file.WriteLine("	margin-bottom: 15px;");
				file.WriteLine("	padding-left: 20px;");
				file.WriteLine("");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("table {");
				file.WriteLine(" 	width: 550px;");
				file.WriteLine(" 	margin-left: 20px;");
				file.WriteLine("	margin-right: 20px;");
				file.WriteLine("	margin-bottom: 10px;");
				file.WriteLine("	border: solid;");
				file.WriteLine("	border-width: 1px;");
				file.WriteLine("	border-color: rgb(255,153,0);");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("td {");
				file.WriteLine("	color: #000000;");
				file.WriteLine("	background-color: rgb(255,243,231);");
				file.WriteLine("	text-align: center;");
				file.WriteLine("	padding: 5px;");
				file.WriteLine("	width: auto;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".num {  ");
				file.WriteLine("	text-align: right");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".str {");
				file.WriteLine("	text-align: left");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("/* graphics: div around both pictures. map: span around map picture. chart1: span around chart picture 1 : chart1: span around chart picture 2*/");
				file.WriteLine("#graphics { ");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("#map { ");
				file.WriteLine("	border: none;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("#chart_one { ");
				file.WriteLine("	border: none;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("#chart_two { }");
				file.WriteLine("	border: none;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("	margin-top: 20px;");
				file.WriteLine("");
				file.WriteLine("#histogram { ");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".caption_map {");
				file.WriteLine("	font-size: 10px;");
				file.WriteLine("	font-style: italic;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("	padding-top: 20px;");
				file.WriteLine("	padding-bottom: 10px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".caption_chart {");
				file.WriteLine("	font-size: 10px;");
				file.WriteLine("	font-style: italic;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("	padding-top: 20px;");
				file.WriteLine("	padding-bottom: 10px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".statistic { ");
				file.WriteLine("  float: right;");
				// With histograms, the statistics table floats right at a fixed 150 px width, next
				// to the histogram image; without them it keeps only the float.
				if (createHistograms) {
					file.WriteLine("  width: 150px;");
				}
				file.WriteLine("  margin-top: 20px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("#date {");
				file.WriteLine("	margin-top: 30px;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("	padding-bottom: 30px;");
				file.WriteLine("	font-size: 11px;");
				file.WriteLine("	font-style: italic;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".details {");
				file.WriteLine("	font-size: 11px;");
				file.WriteLine("	margin-left: 20px;");
				file.WriteLine("	margin-bottom: 10px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".details a{");
				file.WriteLine(" 	color: #000000;");
				file.WriteLine("	text-decoration: underline;	");
				file.WriteLine("	padding: 5px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine(".details a:hover{");
				file.WriteLine("	color: #0000FF;");
				file.WriteLine("	font-weight: bold;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("/* Print Styles ");
				file.WriteLine("@media print {");
				file.WriteLine("");
				file.WriteLine("body { ");
				file.WriteLine("	background:white; ");
				file.WriteLine("	color: black; ");
				file.WriteLine("	margin: 5px;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("h1, h2, h3 { ");
				file.WriteLine("	page-break-after:avoid; ");
				file.WriteLine("    page-break-inside:avoid;");
				file.WriteLine("}");
				file.WriteLine("");
				file.WriteLine("p { ");
				file.WriteLine("	page-break-after:avoid; ");
				file.WriteLine("    page-break-inside:avoid;");
				file.WriteLine("}");
				file.WriteLine("img { ");
				file.WriteLine("	page-break-inside:avoid; ");
				file.WriteLine("    page-break-after:avoid; ");
				file.WriteLine("}");
				file.WriteLine("table { ");
				file.WriteLine("	page-break-inside:avoid");
				file.WriteLine(" }");
				file.WriteLine("}*/");
				file.WriteLine("");

				file.Flush();

			    file.Close();
			    file = null;
			} finally {
			    if (file != null) {
			        try {file.Close();}
			        catch {}

			        file = null;
			    }
			}
		}

		// creates histograms of column values and saves them as PNG images
		private static void createHistograms(Layer layer, string path) {
			// Columns are skipped and indexed exactly as in CreateIndex, so each saved file
			// matches an img tag on the page.
			for (int i = 0; i < layer.Columns.Count; i++) {
				// no histogram for columns containing text
				if (layer.Columns[i].Type == LayerColumnType.String) {
					continue;
				}

				// create bitmap
				decimal minimumX = 0;
				decimal maximumX = 0;
				// The plot width of 300 is passed in, and the outputs give the value range that
				// labels the x axis at both ends.
				uint[] heights = layer.Columns[i].CreateHistogram(_Width - 18,
					null, out minimumX, out maximumX);
				Bitmap bitmap = DrawHistogram(heights, _Width - 18, _Height - 36, minimumX, maximumX);
				// DrawHistogram returns null when no height array came back; that column then gets
				// no image file.
				if (bitmap == null) {
					continue;
				}

				// create image
				Bitmap image = new Bitmap(_Width, _Height, PixelFormat.Format32bppArgb);
				Graphics graphics = Graphics.FromImage(image);
				System.Drawing.Font font = new Font("Microsoft Sans Serif", 8.25f);
				SolidBrush textBrush = new SolidBrush(Color.Black);
				StringFormat rightAligned = new StringFormat();
				rightAligned.Alignment = StringAlignment.Far;
				StringFormat leftAligned = new StringFormat();
				leftAligned.Alignment = StringAlignment.Near;

				// The plot fills the area from (18, 18). Counts are labelled along the left edge,
				// and the minimum and maximum values along the bottom strip from y = 218.
				graphics.DrawImage(bitmap, new Point(18, 18));

				// The top-left label is the tallest bar's count, and "0" is drawn at y = 200. With
				// heights {3, 7, 2}, the labels are 7 and 0.
				graphics.DrawString(GetMaximum(heights).ToString(), font, textBrush, 0f, 0f);
				graphics.DrawString("0", font, textBrush, 0f, _Height - 36);

				// display minimum value
				graphics.DrawString(minimumX.ToString("N" + layer.Columns[i].DecimalPlaces), font,
					textBrush, new RectangleF(0f, _Height - 18, _Width, _Height), leftAligned);
				// display maximum value
				graphics.DrawString(maximumX.ToString("N" + layer.Columns[i].DecimalPlaces), font,
					textBrush, new RectangleF(0f, _Height - 18, _Width, _Height), rightAligned);

				// The drawing objects and the plot bitmap are disposed before the save because
				// only the composed image is still needed.
				rightAligned.Dispose();
				leftAligned.Dispose();
				font.Dispose();
				textBrush.Dispose();
				graphics.Dispose();
				bitmap.Dispose();

				// The file name histogram{i}.png must match the img src that CreateIndex writes
				// for the same column index.
				image.Save(path + "histogram" + i + ".png", ImageFormat.Png);
				image.Dispose();
			}
		}

		/// <summary>
		/// Returns the largest bar height for the axis label. An array that is null or empty gives
		/// 0.
		/// </summary>
		private static uint GetMaximum(uint[] heights) {
			uint max = 0;

			if (heights != null) {
				for (int i = 0; i < heights.Length; i++) {
					if (max < heights[i]) {
						max = heights[i];
					}
				}
			}

			return max;
		}

		/// <summary>
		/// Returns null for a null array. Otherwise it renders the bars over the whole bitmap,
		/// passing an empty range array and RangeBoundsMode.MiddleOfStep, and the caller takes
		/// ownership of the returned bitmap.
		/// </summary>
		private static Bitmap DrawHistogram(uint[] heights, int width, int height, decimal minimumX, decimal maximumX) {
			if (heights == null) {
				return null;
			}

			// create an empty bitmap which will show the histogram
			Bitmap bitmap = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(bitmap);

			HistogramRenderer.RenderHistogram(heights, minimumX, maximumX,
				new Range[0], RangeBoundsMode.MiddleOfStep, g,
				new Rectangle(0, 0, width, height), LayerType.Undefined);

			// Only the Graphics is disposed here; the bitmap is returned and createHistograms
			// disposes it after copying it into the final image.
			g.Dispose();

			return (bitmap);
		}
	}
}
