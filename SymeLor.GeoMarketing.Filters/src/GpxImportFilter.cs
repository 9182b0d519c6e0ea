using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Text;
using System.Xml;
using System.Globalization;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Filters
{

	/// <summary>
	///   Import filter for GPS GPX files (GPS Exchange Format).
	/// <para>
	///  Version 1.1 of the format is supported.
	/// Any exceptions in the import process are eaten so the returned objects are not necessarily complete.
	/// </para>
    ///  <para>The GPX format is described in <a href="http://www.TopoGrafix.com/gpx/gpx_schema_documentation.htm">Documentation for the TopoGrafix GPX schema</a>.
	///  The changes made in version 1.1 are described in <a href="http://www.topografix.com/gpx/1/1/#changelog">the GPX 1.1 Changelog</a>.</para>
	/// </summary>
	public class GPXImportFilter : IImportFilter
	{
		/// <summary>
		/// Renderer type used as default renderer of the created layers.
		/// </summary>
		private const ushort STANDARD_RENDERER_TYPE = 1;

		/// <summary>
		/// Renderer type used as default label renderer of the created layers.
		/// </summary>
		private const ushort LABEL_RENDERER_TYPE = 2;

		/// <summary>
		/// A GPX point.
		/// </summary>
		public struct GPXPoint
		{
			/// <summary>
			/// Name of the point.
			/// </summary>
			public string Name;

			/// <summary>
			/// X,Y coordinates of the point in micro degrees.
			/// </summary>
			public System.Drawing.Point Point;

			/// <summary>
			/// GPS Elevation in meters. If decimal is -1, the value is missing.
			/// </summary>
			public decimal Ele;

			/// <summary>
			/// Time the point was created in dateTime format. If string is empty, the value is missing.
			/// </summary>
			public string Time;

			/// <summary>
			/// Comment about the point. If string is empty, the value is missing.
			/// </summary>
			public string Comment;

			/// <summary>
			/// Description of the point. If string is empty, the value is missing.
			/// </summary>
			public string Description;

			/// <summary>
			/// Symbol of the point. If string is empty, the value is missing.
			/// </summary>
			public string Symbol;

			/// <summary>
			/// Symbol identifier. If string is empty, the value is missing.
			/// </summary>
			public string Type;

			/// <summary>
			/// Amount of satellites used. If int is int.MinValue, the value is missing.
			/// </summary>
			public int SatelliteNumber;

			/// <summary>
			/// Horizontal dilution of precision. If decimal is -1, the value is missing.
			/// </summary>
			public decimal HDOP;

			/// <summary>
			/// Vertical dilution of precision. If decimal is -1, the value is missing.
			/// </summary>
			public decimal VDOP;

			/// <summary>
			/// 3D dilution of precision. If decimal is -1, the value is missing.
			/// </summary>
			public decimal DOP3D;

			/// <summary>
			/// Age of DGPS data used in seconds. If decimal is -1, the value is missing.
			/// </summary>
			public decimal Age;

			/// <summary>
			/// ID of DGPS data used. If int is int.MinValue, the value is missing.
			/// </summary>
			public int DGPSID;

			/// <summary>
			/// Link to additional data. If string is empty, the value is missing.
			/// </summary>
			public string Link;

			/// <summary>
			/// Height above ellipsoid in meters. If decimal is -1, the value is missing.
			/// </summary>
			public decimal GeoidHeight;
		}

		/// <summary>
		/// A GPX Route.
		/// </summary>
		public struct GPXRoute
		{

			/// <summary>
			/// Name of the route.
			/// </summary>
			public string Name;

			/// <summary>
			/// All the points of the route.
			/// </summary>
			public System.Drawing.Point[] Points;

			/// <summary>
			/// Comment of the route. If string is empty, the value is missing.
			/// </summary>
			public string Comment;

			/// <summary>
			/// Description. If string is empty, the value is missing.
			/// </summary>
			public string Description;

			/// <summary>
			/// Source of the route. If string is empty, the value is missing.
			/// </summary>
			public string Source;

			/// <summary>
			/// Identifying number of the route. If int is int.MinValue, the value is missing.
			/// </summary>
			public int Number;

			/// <summary>
			/// Type of the route. If string is empty, the value is missing.
			/// </summary>
			public string Type;

			/// <summary>
			/// Link. If string is empty, the value is missing.
			/// </summary>
			public string Link;
		}

		/// <summary>
		/// A GPX Track.
		/// </summary>
		public struct GPXTrack
		{
			/// <summary>
			/// Name of the track.
			/// </summary>
			public string Name;

			/// <summary>
			/// First dimension describes the segmentation of the track.
			/// Second dimension contains all the points of a segment of the track.
			/// </summary>
			public System.Drawing.Point[][] Track;

			/// <summary>
			/// Comment of the track. If string is empty, the value is missing.
			/// </summary>
			public string Comment;

			/// <summary>
			/// Description of the track. If string is empty, the value is missing.
			/// </summary>
			public string Description;

			/// <summary>
			/// Source of the track. If string is empty, the value is missing.
			/// </summary>
			public string Source;

			/// <summary>
			/// Identifying number of the track. If int is int.MinValue, the value is missing.
			/// </summary>
			public int Number;

			/// <summary>
			/// Type of the track. If string is empty, the value is missing.
			/// </summary>
			public string Type;

			/// <summary>
			/// Link. If string is empty, the value is missing.
			/// </summary>
			public string Link;
		}

		#region IImportFilter Members

		#region Properties

		///<summary>
		///  The file filter which should be used when browsing the file system to import GPX files.
		///  <para>Returns <b>*.gpx</b> </para>
		///</summary>
		public string FileFilter
		{
			get
			{
				return "*.gpx";
			}
		}

		///<summary>
		///  Name of the import filter as used in the graphical user interface.
		///</summary>
		public string Name
		{
			get
			{
				return StringManager.GetString("Filter_GPX");
			}
		}

		///<summary>
		///  Indicates wether the import filter can import from a stream object. In our case returns false.
		///</summary>
		public bool SupportsStreams
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region Methods

		///<summary>
		///  Determines wether this filter can import a given contents. In our case not supported.
		///</summary>
		///<param name = "stream">The stream from which to read.</param>
		///<returns>
		///  <b>True</b> if the GPX file contains valid data.</returns>
		///<exception cref="NotSupportedException">Thrown in all cases, because not supported.</exception>
		public bool CanImport(Stream stream)
		{
			throw new NotSupportedException();
		}

		///<summary>
		///  In this case not supported.
		///</summary>
		///<param name = "backend">The backend.</param>
		///<param name = "project">The project.</param>
		///<param name = "stream">The stream to import.</param>
		///<param name = "outerProgress">The outer progress.</param>
		///<param name = "targetFolder">The target folder.</param>
		///<returns></returns>
		///<exception cref="NotSupportedException">Thrown in all cases, because not supported.</exception>
		public ILayer[] Import(IBackend backend, IProject project, Stream stream, Progress outerProgress, IProjectFolder targetFolder)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		///   Imports GpsExchange objects from a gpx file and saves it into database.
		/// </summary>
		/// <param name = "backend">The backend.</param>
		/// <param name = "project">The project.</param>
		/// <param name = "filename">The filename of the gpx file.</param>
		/// <param name = "outerProgress">The outer progress object.</param>
		/// <param name = "targetFolder">The target project folder.</param>
		/// <returns>Returns the created layers (at most 3).</returns>
		public ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{
			// Every public entry point first checks the feature flag. In Import, the return null
			// for a bad file comes only after this check.
			if(FeatureManager.SupportsFeature(FeatureNames.GPXImport) == false)
				throw new NotSupportedException();
			return ImportLicensed(backend, project, filename, outerProgress, targetFolder);
		}

		private ILayer[] ImportLicensed(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder)
		{

			// CanImport reads the file, so this check also rejects files whose XML has no gpx
			// element.
			if (string.IsNullOrEmpty(filename) || File.Exists(filename) == false || CanImportLicensed(filename) == false)
				return null;
			
			// Text values are cut to this many characters. Column widths are the longest value
			// seen after the cut, so a width never exceeds 100 and is 0 when no value was present.
			const int MAX_COLUMN_LENGTH = 100;
			
			string geoObjectsTempPath = Path.GetFileNameWithoutExtension(filename);
			// A single temp file holds points, routes and tracks in document order. Separate
			// position lists tell them apart later.
			string objectTemp = Path.GetTempFileName();
			FileStream fsObject = File.Create(objectTemp);
			BinaryWriter bwObject = new BinaryWriter(fsObject, Encoding.UTF8);

			List<ImportObjectDescription> wptHilbertCodes = new List<ImportObjectDescription>();
			List<ImportObjectDescription> rteHilbertCodes = new List<ImportObjectDescription>();
			List<ImportObjectDescription> trkHilbertCodes = new List<ImportObjectDescription>();
			List<long> wptFilePositions = new List<long>();
			List<long> rteFilePositions = new List<long>();
			List<long> trkFilePositions = new List<long>();
			
			// Both block sizes start at 1024 and grow per object. Routes and tracks share
			// lineGeoBlockSize, so each line layer gets the combined size of both kinds.
			long fileGeoBlockSize = 1024;
			long lineGeoBlockSize = 1024;
			int rteCounter = 0;
			int trkCounter = 0;

			int wptNameLength = 0;
			int wptCommentLength = 0;
			int wptDescriptionLength = 0;
			int wptSymbolLength = 0;
			int wptTypeLength = 0;
			int wptTimeLength = 0;
			int wptLinkLength = 0;
			
			int rteNameLength = 0;
			int rteCommentLength = 0;
			int rteDescriptionLength = 0;
			int rteSourceLength = 0;
			int rteTypeLength = 0;
			int rteLinkLength = 0;

			int trkNameLength = 0;
			int trkCommentLength = 0;
			int trkDescriptionLength = 0;
			int trkSourceLength = 0;
			int trkTypeLength = 0;
			int trkLinkLength = 0;

			XmlReader reader = null;

			ILayer pointLayer = null;
			ILayer lineLayer = null;
			ILayer multiLineLayer = null;

			// The count covers every wpt, rte and trk element, including ones skipped later, so it
			// is the upper bound for the first progress phase.
			int objectNumber = DetermineObjectNumber(filename);

			Progress progressTemplate;
			if (outerProgress == null)
				progressTemplate = new Progress("Progress_AnalyzeTemplate",
					                                0, objectNumber, 0, false);
			else
				progressTemplate = outerProgress.CreateChild("Progress_AnalyzeTemplate",
					                                             0, objectNumber, false);
			// The file name without extension is shown in the progress text and also used as the
			// layer name base.
			progressTemplate.SetFormatArgs(geoObjectsTempPath);
			progressTemplate.IsLast = false;
			EventProgressParam pp = backend.CreateProgress(progressTemplate);
			pp.FireStart();

			try
			{
				reader = XmlReader.Create(filename);
				
				//the metadata is already known.
				
				//skip everything that is not wpt, rte or trk
				reader.MoveToContent();
				int currentObjectNumber = 0;

				// This first pass only writes records to the temp file and collects Hilbert codes
				// and column widths. Layers are created after the file is closed.
				while (reader.Read())
				{
					//get all the elements except metadata.
					if (reader.Name.Equals("wpt"))
					{
						currentObjectNumber++;
						// Progress is reported and cancellation checked once per element, before
						// it is parsed. A cancel throws and is caught below, and nothing is
						// imported.
						pp.FireStep(currentObjectNumber);
						if(pp.Cancelled)
							throw new TransactionCancelledException();
						// An empty element (a self-closing waypoint) has no end tag, and reading
						// into it would consume siblings: its content is not read.
						{
							string latitude = reader.GetAttribute("lat");
							string longitude = reader.GetAttribute("lon");
							decimal latDecimal = -1;
							decimal lonDecimal = -1;
							string name = string.Empty;
							decimal ele = -1;
							string time = string.Empty;
							string comment = string.Empty;
							string desc = string.Empty;
							string sym = string.Empty;
							string type = string.Empty;
							int sat = int.MinValue;
							decimal hdop = -1;
							decimal vdop = -1;
							decimal pdop = -1;
							decimal age = -1;
							int dgpsId = int.MinValue;
							string linkHref = string.Empty;
							string linkText = string.Empty;
							decimal geoidHeight = -1;

							if (!(string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude)))
							{
								//lat and lon are attributes that are given for all elements in GPX
								//they should be readily available, but to be sure we test this
								if (Decimal.TryParse(latitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latDecimal) == false)
									latDecimal = -1;
								if (Decimal.TryParse(longitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out lonDecimal) == false)
									lonDecimal = -1;

								// The inner loop runs until the reader is back on the "wpt" end
								// tag. Each child case leaves the reader on its own end tag, which
								// the Read at the bottom of the loop steps over.
								if (!reader.IsEmptyElement)
									reader.Read();//go to the first subtag of wpt
								while (!reader.Name.Equals("wpt"))
								{
									switch (reader.Name)
									{
										case "name":
											if (reader.IsEmptyElement)
												break;
											// A non-empty simple element is read as start tag,
											// text node, end tag. The value is taken from the text
											// node and the second Read lands on the end tag.
											reader.Read();
											name = reader.Value;
											reader.Read();
											break;
										case "ele":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											// Unparseable numbers fall back to the -1 missing
											// marker instead of failing the point.
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out ele) == false)
												ele = -1;
											reader.Read();
											break;
										case "time":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											time = reader.Value;
											reader.Read();
											break;
										case "cmt":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											comment = reader.Value;
											reader.Read();
											break;
										case "geoidheight":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out geoidHeight) == false)
												geoidHeight = -1;
											reader.Read();
											break;
										case "link":
											if (reader.IsEmptyElement)
												break;
											// The href attribute has to be read while the reader
											// is still on the link start tag. A missing href
											// becomes empty so later concatenation and Length
											// work.
											linkHref = reader.GetAttribute("href");
											if (linkHref == null)
												linkHref = string.Empty;
											reader.Read();
											// Scans to the link end tag and keeps only the text
											// child's content.
											while (!reader.Name.Equals("link"))
											{
												if (reader.Name.Equals("text"))
												{
													if (reader.IsEmptyElement == false)
													{
														reader.Read();
														linkText = reader.Value;
														reader.Read();
													}
												}
												reader.Read();
											}
											break;
										case "desc":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											desc = reader.Value;
											reader.Read();
											break;
										case "sym":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											sym = reader.Value;
											reader.Read();
											break;
										case "type":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											type = reader.Value;
											reader.Read();
											break;
										case "sat":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Int32.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out sat) == false)
												sat = Int32.MinValue;
											reader.Read();
											break;
										case "hdop":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out hdop) == false)
												hdop = -1;
											reader.Read();
											break;
										case "vdop":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out vdop) == false)
												vdop = -1;
											reader.Read();
											break;
										case "pdop":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out pdop) == false)
												pdop = -1;
											reader.Read();
											break;
										case "ageofdgpsdata":
											if (reader.IsEmptyElement)
												break;
											reader.Read();
											if (Decimal.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out age) == false)
												age = -1;
											reader.Read();
											break;
										case "dgpsid":
											if (!reader.IsEmptyElement)
											{
												reader.Read();
												if (Int32.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out dgpsId) == false)
													dgpsId = Int32.MinValue;
												reader.Read();
											}
											break;

									}
									reader.Read();
								}
								// if latitude and longitude are inside their norms
								if (latDecimal >= -90 && latDecimal <= 90
									&& lonDecimal >= -180 && lonDecimal < 180)
								{
									GPXPoint aGpxPoint = new GPXPoint();
									// Coordinates are stored as micro degrees, truncated toward
									// zero by the cast. For example, lat 52.5123456 and lon 13.4
									// give Y 52,512,345 and X 13,400,000. The accepted range, up
									// to 180,000,000, fits in an int.
									aGpxPoint.Point = new Point((int)(lonDecimal * 1000000), (int)(latDecimal * 1000000));
									//strings are cut off at 100 characters
									//the length is only recalculated, if the current string is longer than the longest before
									if (name.Length > MAX_COLUMN_LENGTH)
										name = name.Substring(0, MAX_COLUMN_LENGTH);
									if (name.Length > wptNameLength)
										wptNameLength = name.Length;
									aGpxPoint.Name = name;
									aGpxPoint.Ele = ele;
									if (time.Length > MAX_COLUMN_LENGTH)
										time = time.Substring(0, MAX_COLUMN_LENGTH);
									if (time.Length > wptTimeLength)
										wptTimeLength = time.Length;
									aGpxPoint.Time = time;
									if (comment.Length > MAX_COLUMN_LENGTH)
										comment = comment.Substring(0, MAX_COLUMN_LENGTH);
									if (comment.Length > wptCommentLength)
										wptCommentLength = comment.Length;
									aGpxPoint.Comment = comment;
									aGpxPoint.Age = age;
									if (desc.Length > MAX_COLUMN_LENGTH)
										desc = desc.Substring(0, MAX_COLUMN_LENGTH);
									if (desc.Length > wptDescriptionLength)
										wptDescriptionLength = desc.Length;
									aGpxPoint.Description = desc;
									aGpxPoint.DGPSID = dgpsId;
									aGpxPoint.DOP3D = pdop;
									aGpxPoint.HDOP = hdop;
									aGpxPoint.SatelliteNumber = sat;
									if (sym.Length > MAX_COLUMN_LENGTH)
										sym = sym.Substring(0, MAX_COLUMN_LENGTH);
									if (sym.Length > wptSymbolLength)
										wptSymbolLength = sym.Length;
									aGpxPoint.Symbol = sym;
									if (type.Length > MAX_COLUMN_LENGTH)
										type = type.Substring(0, MAX_COLUMN_LENGTH);
									if (type.Length > wptTypeLength)
										wptTypeLength = type.Length;
									aGpxPoint.Type = type;
									aGpxPoint.VDOP = vdop;
									// The link column holds "text: href" when text is present,
									// otherwise just href. For example, text "Map" and href "x"
									// give "Map: x".
									string aLink = string.Empty;
									if (!string.IsNullOrEmpty(linkText))
										aLink = linkText + ": " + linkHref;
									else
										aLink = linkHref;
									if (aLink.Length > MAX_COLUMN_LENGTH)
										aLink = aLink.Substring(0, MAX_COLUMN_LENGTH);
									if (aLink.Length > wptLinkLength)
										wptLinkLength = aLink.Length;
									aGpxPoint.Link = aLink;
									aGpxPoint.GeoidHeight = geoidHeight;

									//remember position in the file so we do not have to store everything in memory
									wptFilePositions.Add(fsObject.Position);
									// The record is written with the same field order and types
									// that CreatePointLayer reads back.
									WritePointToTemp(bwObject, ref fileGeoBlockSize, aGpxPoint);

									//---- now all information about the gpx point is in the temporary file.
									
									//create an import object description for the point
									ImportObjectDescription wpt = new ImportObjectDescription();
									// ObjectIndex equals the number of points accepted so far,
									// which is also the index of the position just added to
									// wptFilePositions. The two lists must stay in step because
									// CreatePointLayer seeks through that index.
									wpt.ObjectIndex = wptHilbertCodes.Count;

									//create a boundingbox for the point and a hilbert code
									BoundingBox wptBBox = new BoundingBox();
									wptBBox.West = aGpxPoint.Point.X;
									wptBBox.South = aGpxPoint.Point.Y;
									wptBBox.East = wptBBox.West;
									wptBBox.North = wptBBox.South;
									wptBBox.BackWest = wptBBox.West;
									// The back coordinates map longitude into 0..360 degrees. For
									// example, -10.5 degrees is -10,500,000 micro degrees, which
									// becomes 349,500,000; a positive longitude stays as it is.
									if (wptBBox.BackWest < 0)
										wptBBox.BackWest += 360000000;
									wptBBox.BackEast = wptBBox.BackWest;
									wpt.BoundingBox = wptBBox;
									// The Hilbert code is taken from the box centre, which for a
									// point is the point itself. These codes decide the order used
									// in CreatePointLayer after sorting.
									wpt.HilbertCode = GeometryTools.CalcHilbertCode(wpt.BoundingBox.Center);

									wptHilbertCodes.Add(wpt);
								}
							}
						}
					}

					else if (reader.Name.Equals("trk"))
					{
						currentObjectNumber ++;
						pp.FireStep(currentObjectNumber);
						if(pp.Cancelled)
							throw new TransactionCancelledException();
						if (!reader.IsEmptyElement)
						{
							string name = string.Empty;
							string comment = string.Empty;
							string desc = string.Empty;
							// One array per non-empty trkseg, in document order. Empty segments
							// add nothing.
							List<Point[]> track = new List<Point[]>();
							int number = int.MinValue;
							string src = string.Empty;
							string type = string.Empty;
							string linkHref = string.Empty;
							string linkText = string.Empty;
							reader.Read();
							while (!reader.Name.Equals("trk")) // go through all subelements
							{
								switch(reader.Name)
								{
									case "name":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										name = reader.Value;
										reader.Read();
										break;
									case "cmt":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										comment = reader.Value;
										reader.Read();
										break;
									case "desc":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										desc = reader.Value;
										reader.Read();
										break;
									case "number":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										if (Int32.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out number) == false)
											number = Int32.MinValue;
										reader.Read();
										break;
									case "src":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										src = reader.Value;
										reader.Read();
										break;
									case "type":
										if (reader.IsEmptyElement)
											break;
										reader.Read();
										type = reader.Value;
										reader.Read();
										break;
									case "link":
										if (reader.IsEmptyElement)
											break;
										linkHref = reader.GetAttribute("href");
										if (linkHref == null)
											linkHref = string.Empty;
										reader.Read();
										while (!reader.Name.Equals("link"))
										{
											if (reader.Name.Equals("text"))
											{
												if (reader.IsEmptyElement == false)
												{
													reader.Read();
													linkText = reader.Value;
													reader.Read();
												}
											}
											reader.Read();
										}
										break;
									case "trkseg": // one coordinate list per segment
										if (reader.IsEmptyElement)
											break;
										List<Point> segment = new List<Point>();
										reader.Read();
										while(!reader.Name.Equals("trkseg"))
										{
											if (reader.Name.Equals("trkpt"))
											{
												// Track points that lack coordinates (as the end tag
												// of a point with content) or fall out of range are
												// skipped without ending the segment.
												string latitude = reader.GetAttribute("lat");
												string longitude = reader.GetAttribute("lon");
												decimal latDecimal = -1;
												decimal lonDecimal = -1;
												if (string.IsNullOrEmpty(latitude) ||
												    string.IsNullOrEmpty(longitude))
												{
													reader.Read();
													continue;
												}
												if (Decimal.TryParse(latitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latDecimal) == false)
													latDecimal = -1;
												if (Decimal.TryParse(longitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out lonDecimal) == false)
													lonDecimal = -1;
												// Same range rule as waypoints: longitude 180 itself
												// is excluded.
												if (latDecimal < -90 || latDecimal > 90 ||
												    lonDecimal < -180 || lonDecimal >= 180)
												{
													reader.Read();
													continue;
												}
												Point track_coordinate = new Point((int)(lonDecimal*1000000),
												                                   (int) (latDecimal*1000000));
												segment.Add(track_coordinate);
											}
											reader.Read();
										}
										// A segment is added even if none of its points were
										// valid, so a segment may hold zero points.
										track.Add(segment.ToArray());
										break;
								}
								reader.Read();
							}
							GPXTrack aGpxTrack = new GPXTrack();
							
							//strings are cut off at 100 characters
							//the length is only recalculated, if the current string is longer than the longest before
							if(name.Length > MAX_COLUMN_LENGTH)
								name = name.Substring(0, MAX_COLUMN_LENGTH);
							if (name.Length > trkNameLength)
								trkNameLength = name.Length;
							aGpxTrack.Name = name;
							aGpxTrack.Track = track.ToArray();

							if (comment.Length > MAX_COLUMN_LENGTH)
								comment = comment.Substring(0, MAX_COLUMN_LENGTH);
							if (comment.Length > trkCommentLength)
								trkCommentLength = comment.Length;
							aGpxTrack.Comment = comment;

							if (desc.Length > MAX_COLUMN_LENGTH)
								desc = desc.Substring(0, MAX_COLUMN_LENGTH);
							if (desc.Length > trkDescriptionLength)
								trkDescriptionLength = desc.Length;
							aGpxTrack.Description = desc;

							aGpxTrack.Number = number;

							if (src.Length > MAX_COLUMN_LENGTH)
								src = src.Substring(0, MAX_COLUMN_LENGTH);
							if (src.Length > trkSourceLength)
								trkSourceLength = src.Length;
							aGpxTrack.Source = src;

							if (type.Length > MAX_COLUMN_LENGTH)
								type = type.Substring(0, MAX_COLUMN_LENGTH);
							if (type.Length > trkTypeLength)
								trkTypeLength = type.Length;
							aGpxTrack.Type = type;

							string aLink = string.Empty;
							if (!(string.IsNullOrEmpty(linkText)))
								aLink = linkText + ": " + linkHref;
							else
								aLink = linkHref;
							if (aLink.Length > MAX_COLUMN_LENGTH)
								aLink = aLink.Substring(0, MAX_COLUMN_LENGTH);
							if (aLink.Length > trkLinkLength)
								trkLinkLength = aLink.Length;
							aGpxTrack.Link = aLink;

							//remember position in the file so we do not have to store everything in memory
							trkFilePositions.Add(fsObject.Position);
							WriteTrackToTemp(bwObject, aGpxTrack, ref lineGeoBlockSize);
							//---- now all information about the gpx track is in the temporary file.
							
							//create an import object description for the track
							RememberTrackHilbertCodes(ref trkCounter, ref aGpxTrack, ref trkHilbertCodes);
						}
					}
					else if (reader.Name.Equals("rte"))
					{
						currentObjectNumber ++;
						pp.FireStep(currentObjectNumber);
						if(pp.Cancelled)
							throw new TransactionCancelledException();
						if (!reader.IsEmptyElement)
						{
							string name = string.Empty;
							string comment = string.Empty;
							string desc = string.Empty;
							List<Point> rtept = new List<Point>();
							int number = int.MinValue;
							string src = string.Empty;
							string type = string.Empty;
							string linkHref = string.Empty;
							string linkText = string.Empty;
							reader.Read();
							// Route children are read the same way as waypoint children. Each
							// non-empty rtept with valid coordinates adds one vertex in document
							// order.
							while (!reader.Name.Equals("rte")) // go through all subelements
							{
								switch (reader.Name)
								{
									case "name":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											name = reader.Value;
											reader.Read();
										}
										break;
									case "cmt":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											comment = reader.Value;
											reader.Read();
										}
										break;
									case "desc":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											desc = reader.Value;
											reader.Read();
										}
										break;
									case "number":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											if (Int32.TryParse(reader.Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out number) == false)
												number = Int32.MinValue;
											reader.Read();
										}
										break;
									case "src":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											src = reader.Value;
											reader.Read();
										}
										break;
									case "type":
										if (!reader.IsEmptyElement)
										{
											reader.Read();
											type = reader.Value;
											reader.Read();
										}
										break;
									case "link":
										if (!reader.IsEmptyElement)
										{
											linkHref = reader.GetAttribute("href");
											if (linkHref == null)
												linkHref = string.Empty;
											reader.Read();
											while (!reader.Name.Equals("link"))
											{
												if (reader.Name.Equals("text"))
												{
													if (reader.IsEmptyElement == false)
													{
														reader.Read();
														linkText = reader.Value;
														reader.Read();
													}
												}
												reader.Read();
											}
										}
										break;
									// Invalid rtept elements are dropped silently, so a route can
									// end up with fewer points than the file lists.
									case "rtept": // one point in a row, so we only need one coordinate list
										{
											string latitude = reader.GetAttribute("lat");
											string longitude = reader.GetAttribute("lon");
											decimal latDecimal = -1;
											decimal lonDecimal = -1;
											if (!(string.IsNullOrEmpty(latitude) ||
											    string.IsNullOrEmpty(longitude)))
											{
												if (Decimal.TryParse(latitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latDecimal) == false)
													latDecimal = -1;
												if (Decimal.TryParse(longitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out lonDecimal) == false)
													lonDecimal = -1;
												if (latDecimal >= -90 && latDecimal <= 90 &&
												    lonDecimal >= -180 && lonDecimal < 180)
												{
													Point route_coordinate = new Point((int) (lonDecimal*1000000),
													                                   (int) (latDecimal*1000000));
													rtept.Add(route_coordinate);
												}
											}
											// The point's own children (name, desc, ...) are not the route's.
											if (!reader.IsEmptyElement)
												reader.Read();
											while (!reader.Name.Equals("rtept"))
												reader.Read();
										}
										break;
								}
								reader.Read();
							}
							GPXRoute aGpxRoute = new GPXRoute();
							
							//strings are cut off at 100 characters
							//the length is only recalculated, if the current string is longer than the longest before
							if (name.Length > MAX_COLUMN_LENGTH)
								name = name.Substring(0, MAX_COLUMN_LENGTH);
							if (name.Length > rteNameLength)
								rteNameLength = name.Length;
							aGpxRoute.Name = name;
							aGpxRoute.Points = rtept.ToArray();

							if (comment.Length > MAX_COLUMN_LENGTH)
								comment = comment.Substring(0, MAX_COLUMN_LENGTH);
							if (comment.Length > rteCommentLength)
								rteCommentLength = comment.Length;
							aGpxRoute.Comment = comment;
							
							if (desc.Length > MAX_COLUMN_LENGTH)
								desc = desc.Substring(0, MAX_COLUMN_LENGTH);
							if (desc.Length > rteDescriptionLength)
								rteDescriptionLength = desc.Length;
							aGpxRoute.Description = desc;
							aGpxRoute.Number = number;

							if (src.Length > MAX_COLUMN_LENGTH)
								src = src.Substring(0, MAX_COLUMN_LENGTH);
							if (src.Length > rteSourceLength)
								rteSourceLength = src.Length;
							aGpxRoute.Source = src;

							if (type.Length > MAX_COLUMN_LENGTH)
								type = type.Substring(0, MAX_COLUMN_LENGTH);
							if (type.Length > rteTypeLength)
								rteTypeLength = type.Length;
							aGpxRoute.Type = type;

							string aLink = string.Empty;
							if (!string.IsNullOrEmpty(linkText))
								aLink = linkText + ": " + linkHref;
							else
								aLink = linkHref;
							if (aLink.Length > MAX_COLUMN_LENGTH)
								aLink = aLink.Substring(0, MAX_COLUMN_LENGTH);
							if (aLink.Length > rteLinkLength)
								rteLinkLength = aLink.Length;
							aGpxRoute.Link = aLink;

							//remember position in the file so we do not have to store everything in memory
							rteFilePositions.Add(fsObject.Position);
							WriteRouteToTemp(bwObject,aGpxRoute, ref lineGeoBlockSize);
							//---- now all information about the gpx route is in the temporary file.
							
							//create an import object description for the route
							RememberRouteHilbertCodes(ref rteCounter, ref aGpxRoute, ref rteHilbertCodes);
						}
					}
				}
			}
			catch (TransactionCancelledException)
			{
				// A cancel imports nothing, as one while the layers are created does.
				wptFilePositions.Clear();
				rteFilePositions.Clear();
				trkFilePositions.Clear();
			}
			catch (Exception)
			{
				// some error in the importing happened.
				// The objects read so far are imported.
			}
			finally
			{
				// The temp writer and stream must be closed before the layer creation opens the
				// file again with File.Open.
				if(bwObject != null)
					bwObject.Close();
				if(fsObject != null)
					fsObject.Close();
				if(reader != null)
					reader.Close();
			}
			//create information for the progress
			int geoObjectsNumber = wptFilePositions.Count + rteFilePositions.Count + trkFilePositions.Count;

			pp.FireReset();
			Progress progressImport;
			if (outerProgress == null)
				progressImport = new Progress("Progress_Import",
					                              0, geoObjectsNumber, 0, false);
			else
				progressImport = outerProgress.CreateChild("Progress_Import",
					                                           0, geoObjectsNumber, false);
			progressImport.SetFormatArgs(geoObjectsTempPath);
			pp = backend.CreateProgress(progressImport);
			pp.FireStart();

			int importedObjectNumber = 0;
			List<ILayer> resultLayers = new List<ILayer>();

			//import the temporary file into mifa.
			try
			{
				//create a layer for importing.
				if (wptFilePositions.Count > 0)
					pointLayer = CreatePointLayer(wptHilbertCodes, objectTemp, wptFilePositions, fileGeoBlockSize, project,
					                              targetFolder, geoObjectsTempPath, pointLayer, pp,
					                              ref importedObjectNumber, wptNameLength, wptCommentLength,
					                              wptDescriptionLength, wptSymbolLength, wptTypeLength, wptTimeLength,
					                              wptLinkLength);
				if (rteFilePositions.Count > 0)
					lineLayer = CreateRouteLayer(rteHilbertCodes, objectTemp, rteFilePositions, lineGeoBlockSize, project,
					                             targetFolder, geoObjectsTempPath, lineLayer, pp, ref importedObjectNumber,
					                             rteNameLength, rteCommentLength, rteDescriptionLength, rteSourceLength,
					                             rteTypeLength, rteLinkLength);
				if (trkFilePositions.Count > 0)
					multiLineLayer = CreateTrackLayer(trkHilbertCodes, objectTemp, trkFilePositions, lineGeoBlockSize,
					                                  project, targetFolder, geoObjectsTempPath, multiLineLayer, pp,
					                                  ref importedObjectNumber, trkNameLength, trkCommentLength,
					                                  trkDescriptionLength, trkSourceLength, trkTypeLength, trkLinkLength);
				if (pointLayer != null)
				{
					pointLayer.Save();
					resultLayers.Add(pointLayer);
				}
				if (lineLayer != null)
				{
					lineLayer.Save();
					resultLayers.Add(lineLayer);
				}
				if (multiLineLayer != null)
				{
					multiLineLayer.Save();
					resultLayers.Add(multiLineLayer);
				}
			}
			catch (Exception)
			{
				//database did something wrong.
			}
			finally
			{
				// IsLast marks the end of the whole import in the progress sequence; the first
				// phase set it to false.
				pp.Progress.IsLast = true;
				pp.FireReset();
			}
			//delete the temp file
			try
			{
				// The temp file is deleted even when layer creation failed, and errors while
				// deleting are ignored.
				if(objectTemp != null && File.Exists(objectTemp))
					File.Delete(objectTemp);
			}
			catch (Exception)
			{
			}
			// May be empty if nothing valid was found or the database step failed.
			return resultLayers.ToArray();
		}

		///<summary>
		///  <para>Returns the type of layer that should be created when this file is imported.</para>
		///  <para>If the file contains only <b>wpt</b> elements, <see cref="LayerType.Point" /> is returned.</para>
		///  <para>If the file contains only <b>rte</b> or <b>trk</b> elements, <see cref="LayerType.Line" /> is returned.</para>
		///  <para>If the file contains both points and lines, or no valid data is found, <b>LayerType.Unknown</b> is returned</para>
		///</summary>
		///<param name = "filename">Filename of the file to preview.</param>
		///<returns>The type of the layer that will be created.</returns>
		public LayerType PreviewType(string filename)
		{
			if(FeatureManager.SupportsFeature(FeatureNames.GPXImport) == false)
				throw new NotSupportedException();

			if (File.Exists(filename) == false || CanImport(filename) == false)
				return LayerType.Unknown;
			LayerType aType = LayerType.Unknown;
			XmlReader reader = XmlReader.Create(filename);
			try
			{
				while (reader.Read())
				{
					// The first non-empty wpt fixes Point and the first rte or trk fixes Line. A
					// later element of the other kind returns Unknown at once.
					switch(reader.Name)
					{
						case "wpt": //point layer
							if (reader.IsEmptyElement)
								break;
							if (aType == LayerType.Unknown)
								aType = LayerType.Point;
							else if (aType != LayerType.Point)
								return LayerType.Unknown;
							reader.Read();
							// Skips the waypoint's content up to its end tag so children are not
							// mistaken for top-level elements.
							while (!reader.Name.Equals("wpt"))
							{
								reader.Read();
							}
							break;
						case "trk":
						case "rte":
							if (reader.IsEmptyElement)
								break;
							if (aType == LayerType.Unknown)
								aType = LayerType.Line;
							else if (aType != LayerType.Line)
								return LayerType.Unknown;
							reader.Read();
							// Stops at either end tag.
							while (!(reader.Name.Equals("trk") || reader.Name.Equals("rte")))
							{
								reader.Read();
							}
							break;
					}
				}
			}
			catch (Exception)
			{
				// Unreadable XML reports Unknown instead of throwing.
				return LayerType.Unknown;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return aType;
		}

		///<summary>
		///  Determines wether the file is a segmented file. GPX files cannot be segmented. In this case not implemented.
		///</summary>
		///<param name = "filename">The filename of the file to examine.</param>
		///<returns><b>False</b> - in all cases, because not implemented.</returns>
		public bool PreviewSegmented(string filename)
		{
			return false;
		}

		///<summary>
		///  Determines wether the file is an incomplete file. In our case not implemented.
		///</summary>
		///<param name = "filename">The filename of the file to examine.</param>
		///<returns>
		///  <b>False</b> - in all cases, because not implemented.</returns>
		public bool IsIncomplete(string filename)
		{
			return false;
		}

		///<summary>
		///  Returns a <see cref="IDictionary{K,V}">dictionary</see> containing name value pairs of general metadata.
		///  <para>Currently searched tags are: name, desc, time, keywords, author, copyright, bounds and link.</para>
		///  <para>The dictionary gets filled in the following way: </para>
		///
		///  <para>name: Name</para>
		///  <para>desc: Description</para>
		///  <para>time: DateTime</para>
		///  <para>keywords: KeyWords</para>
		///  <para>author: Author</para>
		///  <para>copyright: CopyRight</para>
		///  <para>bounds: Bounds, containing the bounds provided in the element.</para>
		///  <para>link: Link, containing the uri of the link, followed by a colon and an optional title
		///  provided by the text element of the link.</para>
		///</summary>
		///<param name = "filename">The filename of the file to read the metadata from.</param>
		///<returns>A dictionary containing the gpx metadata of the file.</returns>
		public IDictionary<string, string> GetMetadataPreview(string filename)
		{
			if(FeatureManager.SupportsFeature(FeatureNames.GPXImport) == false)
				throw new NotSupportedException();

			if (File.Exists(filename) == false || CanImport(filename) == false)
				return new Dictionary<string, string>();
			Dictionary<string, string> retVal = new Dictionary<string, string>();
			XmlReader reader = XmlReader.Create(filename);
			try
			{
				while (reader.Read())
				{
					// Only a non-empty metadata element is walked; everything else is skipped.
					if (!(reader.Name.Equals("metadata") && reader.IsEmptyElement == false))
						continue;

					reader.Read();
					while (!reader.Name.Equals("metadata")) // go through metadata subelements
					{
						switch(reader.Name)
						{
							case "name":
								if (reader.IsEmptyElement)
									break;
								reader.Read();
								// Later occurrences of the same tag overwrite earlier ones in the
								// dictionary.
								retVal["Name"] = reader.Value;
								reader.Read();
								break;
							case "desc":
								if (reader.IsEmptyElement)
									break;
								reader.Read();
								retVal["Description"] = reader.Value;
								reader.Read();
								break;
							case "time":
								if (reader.IsEmptyElement)
									break;
								reader.Read();
								retVal["DateTime"] = reader.Value;
								reader.Read();
								break;
							case "keywords":
								if (reader.IsEmptyElement)
									break;
								reader.Read();
								retVal["KeyWords"] = reader.Value;
								reader.Read();
								break;
							case "author":
								if (reader.IsEmptyElement)
									break;
								reader.Read();
								string authorName = string.Empty;
								string authorEmail = string.Empty;
								string linkAuthor = string.Empty;
								// Author children are name, email and link; the loop ends on the
								// author end tag.
								while (!reader.Name.Equals("author"))
								{
									if (reader.Name.Equals("name"))
									{
										if (reader.IsEmptyElement == false)
										{
											reader.Read();
											authorName = reader.Value;
											reader.Read();
										}
									}
									if (reader.Name.Equals("email"))
									{
										string id = reader.GetAttribute("id");
										string domain = reader.GetAttribute("domain");
										//the email site needs both parameters. if one missing, there is no address.
										if (!(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(domain)))
										{
											authorEmail = id + "@" + domain;
										}
										if (reader.IsEmptyElement == false)
										{
											// For a non-empty email element, reads through to its
											// end tag.
											while (!reader.Name.Equals("email"))
											{
												reader.Read();
											}
										}
									}
									if (reader.Name.Equals("link"))
									{
										string linkHref = reader.GetAttribute("href");
										string linkText = string.Empty;
										if (reader.IsEmptyElement == false)
										{
											reader.Read();
											while (!reader.Name.Equals("link"))
											{
												if (reader.Name.Equals("text"))
												{
													if (reader.IsEmptyElement == false)
													{
														reader.Read();
														linkText = reader.Value;
														reader.Read();
													}
												}
												reader.Read();
											}
										}
										// The author link is "href: text" when href exists,
										// otherwise just the text.
										if (!string.IsNullOrEmpty(linkHref))
											linkAuthor = (linkHref + ": " + linkText);
										else
											if (!string.IsNullOrEmpty(linkText))
										    	linkAuthor = linkText;
									}
									reader.Read();
								}
								StringBuilder author = new StringBuilder();
								if (!string.IsNullOrEmpty(authorName))
								{
									author.Append(authorName);
									if (!string.IsNullOrEmpty(authorEmail))
									{
										author.Append(" " + authorEmail);
									}
									if (!string.IsNullOrEmpty(linkAuthor))
									{
										author.Append(" " + linkAuthor);
									}
									retVal["Author"] = author.ToString();
								}
								break;
							case "copyright":
								string copyrAuthor = reader.GetAttribute("author");
								string license = string.Empty;
								string year = string.Empty;
								if (reader.IsEmptyElement == false)
								{
									reader.Read();
									while (!reader.Name.Equals("copyright"))
									{
										if (reader.Name.Equals("license"))
										{
											if (reader.IsEmptyElement == false)
											{
												reader.Read();
												license = reader.Value;
												reader.Read();
											}

										}
										if (reader.Name.Equals("year"))
										{
											if (reader.IsEmptyElement == false)
											{
												reader.Read();
												year = reader.Value;
												reader.Read();
											}
										}
										reader.Read();
									}
								}
								if (!string.IsNullOrEmpty(copyrAuthor))
								{
									StringBuilder copyright = new StringBuilder();
									copyright.Append("(c) ");
									if (!string.IsNullOrEmpty(year))
										copyright.Append(year + " ");
									copyright.Append(copyrAuthor);
									if (!string.IsNullOrEmpty(license))
										copyright.Append(" " + license);
									retVal["CopyRight"] = copyright.ToString();
								}
								break;
							case "link":
								string metaHref = reader.GetAttribute("href");
								string metaText = string.Empty;
								if (reader.IsEmptyElement == false)
								{
									reader.Read();
									while (!reader.Name.Equals("link"))
									{
										if (reader.Name.Equals("text"))
										{
											if (reader.IsEmptyElement == false)
											{
												reader.Read();
												metaText = reader.Value;
												reader.Read();
											}
										}
										reader.Read();
									}
								}

								// The metadata link puts href first: "href: text", or just the
								// text when href is missing.
								if (!string.IsNullOrEmpty(metaHref))
									retVal["Link"] = metaHref + ": " + metaText;
								else
									if (!string.IsNullOrEmpty(metaText))
										retVal["Link"] = metaText;
								break;
							case "bounds":
								string metaBoundsMinLat = reader.GetAttribute("minlat");
								string metaBoundsMinLon = reader.GetAttribute("minlon");
								string metaBoundsMaxLat = reader.GetAttribute("maxlat");
								string metaBoundsMaxLon = reader.GetAttribute("maxlon");
								// Bounds are reported only when all four attributes are present;
								// the values are copied as text, unparsed.
								if (!(string.IsNullOrEmpty(metaBoundsMinLat) || string.IsNullOrEmpty(metaBoundsMinLon)
								|| string.IsNullOrEmpty(metaBoundsMaxLat) || string.IsNullOrEmpty(metaBoundsMaxLon)))
									retVal["Bounds"] = "minimum latitude: " + metaBoundsMinLat + ", maximum latitude: " + metaBoundsMaxLat
									+ ", minimum longitude: " + metaBoundsMinLon + ", maximum longitude: " + metaBoundsMaxLon;
								// A non-empty bounds element is skipped to its end tag so its
								// content is not read as metadata.
								if (reader.IsEmptyElement == false)
								{
									reader.Read();
									while (!reader.Name.Equals("bounds"))
									{
										reader.Read();
									}
								}
								break;
						}
						reader.Read();
					}
				}
			}
			catch (Exception )
			{
				//an error happened; no metadata could be found.
				return new Dictionary<string, string>();
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return retVal;
		}

		///<summary>
		///  Calculates a bounding box based on all the point, tracks and routes in the file.
		///</summary>
		///<param name = "filename">The filename of the file.</param>
		///<returns>
		///  A <see cref="BoundingBox"/></returns>
		public BoundingBox GetBoundingBox(string filename)
		{
			if(FeatureManager.SupportsFeature(FeatureNames.GPXImport) == false)
				throw new NotSupportedException();
			
			if (File.Exists(filename) == false || CanImport(filename) == false)
				return new BoundingBox();

			BoundingBox retVal = new BoundingBox();
			XmlReader reader = XmlReader.Create(filename);
			bool hasValue = false;

			try
			{
				while (reader.Read())
				{
					// Waypoints, track points and route points all feed the box, using the same
					// validity rules as Import.
					if (reader.Name.Equals("wpt") || reader.Name.Equals("trkpt") || reader.Name.Equals("rtept"))
					{
						String latitude = reader.GetAttribute("lat");
						String longitude = reader.GetAttribute("lon");
						decimal latDecimal = -1;
						decimal lonDecimal = -1;
						if (string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude))
							continue;
						if (Decimal.TryParse(latitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out latDecimal) == false)
							latDecimal = -1;
						if (Decimal.TryParse(longitude, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out lonDecimal) == false)
							lonDecimal = -1;
						if (latDecimal < -90 || latDecimal > 90 ||
						    lonDecimal < -180 || lonDecimal >= 180)
							continue;

						Point p = new Point((int) (lonDecimal*1000000),
						                    (int) (latDecimal*1000000));
						// The first valid point creates the box; every later one extends it. If
						// there are no valid points, the default box is returned.
						if (hasValue == false)
						{
							retVal = new BoundingBox(p);
							hasValue = true;
							continue;
						}
						// from here on hasValue is true:
						retVal.Extend(p);

						//skip the sub-entries
						while (!(reader.Name.Equals("wpt") || reader.Name.Equals("rtept") || reader.Name.Equals("trkpt")))
						{
							reader.Read();
						}
					}
				}
			}
			catch (Exception)
			{
				// A read error returns an empty box instead of a partial one.
				return new BoundingBox();
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return retVal;
		}

		///<summary>
		///  Gets the name for the layers generated from this file. In this case returns the filename without extension.
		///</summary>
		///<param name = "filename">The filename of the file.</param>
		///<returns></returns>
		public string GetName(string filename)
		{
			return Path.GetFileNameWithoutExtension(filename);
		}

		#endregion

		#endregion

		/// <summary>
		///  Determines wether this filter can import a given contents.
		///  <para>Returns <b>True</b> File extension is <b>*.gpx</b>, file exists and file contains a
		///  gpx element.</para>
		/// </summary>
		/// <param name = "filename">The filename.</param>
		/// <returns>
		///   <b>True</b> if the GPX file contains valid data.
		/// </returns>
		public bool CanImport(string filename)
		{
			if (FeatureManager.SupportsFeature(FeatureNames.GPXImport) == false)
				return false;
			return CanImportLicensed(filename);
		}

		private bool CanImportLicensed(string filename)
		{

			// The extension check is case-insensitive via invariant upper-casing, so ".Gpx" is
			// accepted.
			if (filename.ToUpper(CultureInfo.InvariantCulture).EndsWith(".GPX") == false)
				return false;
			if (File.Exists(filename) == false)
				return false;
			XmlReader reader = null;
			try
			{
				reader = XmlReader.Create(filename);
				while (reader.Read())
				{
					// Any element named gpx is enough; the content is not validated here.
					if (reader.Name.Equals("gpx"))
					{
						return true;
					}
					reader.Read();
				}
			}
			catch (Exception )
			{
				return false;
			}
			finally
			{
				if(reader != null) 
					reader.Close();
			}
			return false;
		}

		/// <summary>
		/// Get the filepath of the file, since
		/// every GPXFile consists of only one file 
		/// we only return one string.
		/// The file path is work relative.
		/// </summary>
		/// <param name="filename">The filename of a gpx file.</param>
		/// <returns>A string array of all relevant files.</returns>
		public string[] GetTouchedFiles(string filename)
		{
			return new[] { filename };
		}

		#region Helper methods

		/// <summary>
		/// Writes all necessary gpx point data to a temporary binary file.
		/// </summary>
		/// <param name="bw">The BinaryWriter object used to write to the file.</param>
		/// <param name="pointGeoBlockSize">the size of the geodata block</param>
		/// <param name="gpxPoint">The gpxPoint structure containing the data that should be written to the file.</param>
		private static void WritePointToTemp(BinaryWriter bw, ref long pointGeoBlockSize, GPXPoint gpxPoint)
		{
			bw.Write(gpxPoint.Name);
			bw.Write(gpxPoint.Point.X);
			bw.Write(gpxPoint.Point.Y);
			bw.Write(gpxPoint.Ele);
			bw.Write(gpxPoint.Time);
			bw.Write(gpxPoint.Comment);
			bw.Write(gpxPoint.Description);
			bw.Write(gpxPoint.Symbol);
			bw.Write(gpxPoint.Type);
			bw.Write(gpxPoint.SatelliteNumber);
			bw.Write(gpxPoint.HDOP);
			bw.Write(gpxPoint.VDOP);
			bw.Write(gpxPoint.DOP3D);
			bw.Write(gpxPoint.Age);
			bw.Write(gpxPoint.DGPSID);
			bw.Write(gpxPoint.Link);
			bw.Write(gpxPoint.GeoidHeight);

			unsafe
				//8 for point + one header per point
			{
				// Each point adds one object header plus 8 bytes for its two Int32 coordinates.
				// For example, with the starting value of 1024 and three points, the total is 1024
				// + 3 * (header + 8). The point layer passes this total to AllocationHint.
				pointGeoBlockSize += ((sizeof (RGX_GeoObjectHeader)) + 8);
			}
		}

		/// <summary>
		/// Creates a point layer and fills it with data from a previously created temporary file.
		/// </summary>
		/// <param name="pointHilbertCodes">The import object descriptions for the points.</param>
		/// <param name="objectTemp">Location of the temporary file.</param>
		/// <param name="geoObjectStartPositions">Vector of start positions of the points in <see cref="objectTemp"/>.</param>
		/// <param name="geoBlockSize">Size of the geo block.</param>
		/// <param name="project">The project into which to import.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <param name="layerName">Name of the layer.</param>
		/// <param name="pointLayer">The point layer object, if one exists already.</param>
		/// <param name="pp">The progress argument object used to report progress to the GUI.</param>
		/// <param name="currentObjectNumber">A reference to an integer counting the imported objects for the progress object.</param>
		/// <param name="wptNameLength">Length of the name column.</param>
		/// <param name="wptCommentLength">Length of the comment column.</param>
		/// <param name="wptDescriptionLength">Length of the description column.</param>
		/// <param name="wptSymbolLength">Length of the symbol column.</param>
		/// <param name="wptTypeLength">Length of the type column.</param>
		/// <param name="wptTimeLength">Length of the time column.</param>
		/// <param name="wptLinkLength">Length of the link column.</param>
		/// <returns>The point layer created during import.</returns>
		private ILayer CreatePointLayer(List<ImportObjectDescription> pointHilbertCodes, string objectTemp,
		                                      List<long> geoObjectStartPositions, long geoBlockSize, IProject project,
		                                      IProjectFolder targetFolder, string layerName, ILayer pointLayer, EventProgressParam pp,
											 ref int currentObjectNumber, int wptNameLength, int wptCommentLength, int wptDescriptionLength,
											 int wptSymbolLength, int wptTypeLength, int wptTimeLength, int wptLinkLength) // point layer
		{
			pointLayer = project.CreateLayer(
				StringManager.GetString(nameof(FilterStrings.Layername_GPX_Point), layerName),
				LayerType.Point, targetFolder);

			pointLayer.StartTransaction("");
			try
			{
				pointLayer.WriteLock();
				project.DeactivateUndoForCurrentTransaction();
				//create columns in layer.
				IColumn idCol = pointLayer.IDColumn;
				idCol.Name = "Name";
				idCol.Length = wptNameLength;
				pointLayer.IDColumn = idCol;

				int[] cols = new int[] { idCol.ColumnID };

				pointLayer.DefaultRenderer = project.CreateLayerRenderer(STANDARD_RENDERER_TYPE, pointLayer);
				pointLayer.DefaultLabelRenderer = project.CreateLayerRenderer(LABEL_RENDERER_TYPE, pointLayer);
				pointLayer.DefaultLabelRenderer.SetParameter(Parameters.COLUMNS, cols);
				IColumn elevation = pointLayer.AddColumn(pointLayer.ColumnCount, "Elevation",
				                                         ColumnType.Float32, -1);
				IColumn timeCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Time",
				                                   ColumnType.Text, wptTimeLength);
				IColumn commentCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Comment",
				                                   ColumnType.Text, wptCommentLength);
				IColumn descriptionCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Description",
				                                   ColumnType.Text, wptDescriptionLength);
				IColumn symbolCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Symbol",
				                                   ColumnType.Text, wptSymbolLength);
				IColumn typeCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Type",
				                                   ColumnType.Text, wptTypeLength);
				IColumn satNumber = pointLayer.AddColumn(pointLayer.ColumnCount, "Number of Satellites",
				                                   ColumnType.Integer, -1);
				IColumn hdop = pointLayer.AddColumn(pointLayer.ColumnCount, "HDOP",
				                                   ColumnType.Float32, -1);
				IColumn vdop = pointLayer.AddColumn(pointLayer.ColumnCount, "VDOP",
				                                   ColumnType.Float32, -1);
				IColumn pdop = pointLayer.AddColumn(pointLayer.ColumnCount, "PDOP",
				                                   ColumnType.Float32, -1);
				IColumn ageOfData = pointLayer.AddColumn(pointLayer.ColumnCount, "Age of DGPS Data",
				                                   ColumnType.Float32, -1);
				IColumn dgpsID = pointLayer.AddColumn(pointLayer.ColumnCount, "DGPS ID",
				                                   ColumnType.Integer, -1);
				IColumn linkCol = pointLayer.AddColumn(pointLayer.ColumnCount, "Link",
				                                   ColumnType.Text, wptLinkLength);
				IColumn geoHeightCol = pointLayer.AddColumn(pointLayer.ColumnCount, "GEOID_HEIGHT",
				                                   ColumnType.Float32, -1);

				// The hint receives the object count, column count and the precomputed geo block
				// size. It has to come after all columns are added, because ColumnCount is read
				// here.
				pointLayer.AllocationHint(pointHilbertCodes.Count, pointLayer.ColumnCount, geoBlockSize, 0);

				//User Columns Done.
				//Now create row data and geo information
				BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
				// The rectangle starts inverted with infinities so the first AddL replaces every
				// edge.
				RectF projectedBBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

				IProjection layerProjection = pointLayer.DefaultProjection;

				long pointGeoDataLen = 0;

				LayerStreamBundle streamBundle = pointLayer.GetStreamBundle(false, false);
				BinaryWriter geoDataWriter = new BinaryWriter(streamBundle.GeoDataStream);
				BinaryWriter geoPointerWriter = new BinaryWriter(streamBundle.GeoPointerStream);
				BinaryWriter objectKeyWriter = new BinaryWriter(streamBundle.ObjectKeyStream);
				BinaryWriter keyIndexWriter = new BinaryWriter(streamBundle.KeyIndexStream);
				BinaryWriter sortOrderWriter = new BinaryWriter(streamBundle.SortOrderStream);
				BinaryWriter sortIndexWriter = new BinaryWriter(streamBundle.SortIndexStream);
				BinaryWriter mapAnchorsWriter = new BinaryWriter(streamBundle.MapAnchorsStream);
				pointLayer.MarkDataBlocksDirty();

				// Sorts the descriptions before any data is written. Geometry and column rows are
				// then produced in sorted order, while ObjectIndex keeps the original file order
				// for the key streams.
				pointHilbertCodes.Sort();

				// open the temp file
				FileStream fileStreamObject = File.Open(objectTemp, FileMode.Open);
				BinaryReader binaryReaderObject = new BinaryReader(fileStreamObject, Encoding.UTF8);

				//write the points into the layer
				pointLayer.ObjectCount = pointHilbertCodes.Count;
				for (int index = 0; index < pointHilbertCodes.Count; index++)
				{
					currentObjectNumber ++;
					pp.FireStep(currentObjectNumber);
					if(pp.Cancelled)
						throw new TransactionCancelledException();
					ImportObjectDescription iObject = pointHilbertCodes[index];
					// Records where this object's geometry starts in the geo data stream before
					// anything is written for it. CreateGeoIndex reads these offsets from the
					// list, so the updated copy must be stored back into the list:
					// ImportObjectDescription is copied out and has to be reassigned.
					iObject.RgpOffset = geoDataWriter.BaseStream.Position;
					pointHilbertCodes[index] = iObject;

					//key index
					sortOrderWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					sortOrderWriter.Write(index);
					// The sort index is written sequentially, so entry n holds the file-order
					// index of the n-th sorted object. Together with the sort order stream it maps
					// both ways between the two orders.
					sortIndexWriter.Write(iObject.ObjectIndex);

					//key
					objectKeyWriter.Write(iObject.ObjectIndex);

					// Same layout as the sort order stream: 4 bytes per object, addressed by
					// ObjectIndex. The key index therefore maps a key to its position in the
					// written layer.
					keyIndexWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					keyIndexWriter.Write(index);

					//no Anchors
					mapAnchorsWriter.Write(0L);

					// geodata
					geoPointerWriter.Write(geoDataWriter.BaseStream.Position);

					//*now get the needed information from the file*
					fileStreamObject.Seek(geoObjectStartPositions[iObject.ObjectIndex], SeekOrigin.Begin);

					// Fields must be read in exactly the order and type WritePointToTemp writes
					// them. Changing one side without the other shifts every later field and every
					// later record.
					GPXPoint gpxPoint = new GPXPoint();
					gpxPoint.Name = binaryReaderObject.ReadString();
					gpxPoint.Point.X = binaryReaderObject.ReadInt32();
					gpxPoint.Point.Y = binaryReaderObject.ReadInt32();
					gpxPoint.Ele = binaryReaderObject.ReadDecimal();
					gpxPoint.Time = binaryReaderObject.ReadString();
					gpxPoint.Comment = binaryReaderObject.ReadString();
					gpxPoint.Description = binaryReaderObject.ReadString();
					gpxPoint.Symbol = binaryReaderObject.ReadString();
					gpxPoint.Type = binaryReaderObject.ReadString();
					gpxPoint.SatelliteNumber = binaryReaderObject.ReadInt32();
					gpxPoint.HDOP = binaryReaderObject.ReadDecimal();
					gpxPoint.VDOP = binaryReaderObject.ReadDecimal();
					gpxPoint.DOP3D = binaryReaderObject.ReadDecimal();
					gpxPoint.Age = binaryReaderObject.ReadDecimal();
					gpxPoint.DGPSID = binaryReaderObject.ReadInt32();
					gpxPoint.Link = binaryReaderObject.ReadString();
					gpxPoint.GeoidHeight = binaryReaderObject.ReadDecimal();

					ImportPoint(gpxPoint.Point, geoDataWriter, layerProjection, ref geoBBox, ref projectedBBox, index);

					// column data
					if (index == 0)
					{
						SymbolDescription symbol = SymbolDescription.CreateDefault();
						FontDescription font = FontDescription.CreateDefault();
						pointLayer.DefaultRenderer.SetParameter(Parameters.SYMBOL_I,
						                                            -3, symbol);
						pointLayer.DefaultLabelRenderer.SetParameter(Parameters.FONT_I,
						                                                 -3, font);
						
					}
					if(string.IsNullOrEmpty(gpxPoint.Name))
						idCol[index] = DBNull.Value;
					else
						idCol[index] = gpxPoint.Name;

					// Numeric fields use -1 as "missing". Here any value greater than -1 is stored
					// and anything else becomes null.
					if (gpxPoint.Ele > -1)
						elevation[index] = (float) gpxPoint.Ele;
					else
						elevation[index] = DBNull.Value;

					if (string.IsNullOrEmpty(gpxPoint.Time))
						timeCol[index] = DBNull.Value;
					else
						timeCol[index] = gpxPoint.Time;

					if (string.IsNullOrEmpty(gpxPoint.Comment))
						commentCol[index] = DBNull.Value;
					else
						commentCol[index] = gpxPoint.Comment;

					if (string.IsNullOrEmpty(gpxPoint.Description))
						descriptionCol[index] = DBNull.Value;
					else
						descriptionCol[index] = gpxPoint.Description;

					if (string.IsNullOrEmpty(gpxPoint.Symbol))
						symbolCol[index] = DBNull.Value;
					else
						symbolCol[index] = gpxPoint.Symbol;

					if (string.IsNullOrEmpty(gpxPoint.Type))
						typeCol[index] = DBNull.Value;
					else
						typeCol[index] = gpxPoint.Type;

					// int.MinValue marks a missing or unparseable value and becomes a null cell.
					if (gpxPoint.SatelliteNumber > Int32.MinValue)
						satNumber[index] = gpxPoint.SatelliteNumber;
					else
						satNumber[index] = DBNull.Value;

					if (gpxPoint.HDOP > -1)
						hdop[index] = (float) gpxPoint.HDOP;
					else
						hdop[index] = DBNull.Value;

					if (gpxPoint.VDOP > -1)
						vdop[index] = (float) gpxPoint.VDOP;
					else
						vdop[index] = DBNull.Value;

					if (gpxPoint.DOP3D > -1)
						pdop[index] = (float) gpxPoint.DOP3D;
					else
						pdop[index] = DBNull.Value;
					
					// Age is tested for exactly -1, so other negative values are stored.
					if (gpxPoint.Age == -1)
						ageOfData[index] = DBNull.Value;
					else
						ageOfData[index] = (float) gpxPoint.Age;

					if (gpxPoint.DGPSID > Int32.MinValue)
						dgpsID[index] = gpxPoint.DGPSID;
					else
						dgpsID[index] = DBNull.Value;

					if (string.IsNullOrEmpty(gpxPoint.Link))
						linkCol[index] = DBNull.Value;
					else
						linkCol[index] = gpxPoint.Link;

					if (gpxPoint.GeoidHeight > -1)
						geoHeightCol[index] = (float) gpxPoint.GeoidHeight;
					else
						geoHeightCol[index] = DBNull.Value;
				}
				binaryReaderObject.Close();
				fileStreamObject.Close();

				// The geo data length is taken before the writer is closed; CreateGeoIndex needs
				// it as the end of the data.
				pointGeoDataLen = geoDataWriter.BaseStream.Position;
				geoDataWriter.Close();
				geoPointerWriter.Close();
				objectKeyWriter.Close();
				sortOrderWriter.Close();
				mapAnchorsWriter.Close();

				// Statistics are switched on only after all rows are filled.
				idCol.StatCalculationActive = true;
				elevation.StatCalculationActive = true;
				timeCol.StatCalculationActive = true;
				descriptionCol.StatCalculationActive = true;
				symbolCol.StatCalculationActive = true;
				typeCol.StatCalculationActive = true;
				satNumber.StatCalculationActive = true;
				hdop.StatCalculationActive = true;
				vdop.StatCalculationActive = true;
				pdop.StatCalculationActive = true;
				ageOfData.StatCalculationActive = true;
				dgpsID.StatCalculationActive = true;
				linkCol.StatCalculationActive = true;
				geoHeightCol.StatCalculationActive = true;

				//bbox
				pointLayer.SetBoundingBox(geoBBox, projectedBBox);

				//create index
				pointLayer.CreateGeoIndex(pointHilbertCodes, pointGeoDataLen, pointHilbertCodes.Count);

				//end and save transaction
				pointLayer.CommitTransaction();
				pointLayer.Save();

			}
			catch (Exception)
			{
				// On failure the transaction is still committed and the partly built layer is
				// removed from the project. The exception is then rethrown so Import stops
				// creating further layers.
				pointLayer.CommitTransaction();
				project.DeleteMember(pointLayer.Key);
				throw;
			}
			return pointLayer;
		}

		/// <summary>
		/// Creates a route layer and fills it with data from a previously created temporary file.
		/// </summary>
		/// <param name="lineHilbertCodes">The import object descriptions for the lines.</param>
		/// <param name="objectTemp">Location of the temporary file.</param>
		/// <param name="geoObjectStartPositions">Vector of start positions of the lines in <see cref="objectTemp"/>.</param>
		/// <param name="geoBlockSize">Size of the geo block.</param>
		/// <param name="project">The project into which to import.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <param name="layerName">Name of the layer.</param>
		/// <param name="lineLayer">The line layer object, if one exists already.</param>
		/// <param name="pp">The progress argument object used to report progress to the GUI.</param>
		/// <param name="currentObjectNumber">A reference to an integer counting the imported objects for the progress object.</param>
		/// <param name="rteNameLength">Length of the name column.</param>
		/// <param name="rteCommentLength">Length of the comment column.</param>
		/// <param name="rteDescriptionLength">Length of the description column.</param>
		/// <param name="rteSourceLength">Length of the source column.</param>
		/// <param name="rteTypeLength">Length of the type colum.</param>
		/// <param name="rteLinkLength">Length of the link column.</param>
		/// <returns>The line layer created during import.</returns>
		private ILayer CreateRouteLayer(List<ImportObjectDescription> lineHilbertCodes, string objectTemp,
		                                           List<long> geoObjectStartPositions, long geoBlockSize, IProject project,
		                                           IProjectFolder targetFolder, string layerName, ILayer lineLayer, EventProgressParam pp,
		                                ref int currentObjectNumber, int rteNameLength, int rteCommentLength, int rteDescriptionLength,
											 int rteSourceLength, int rteTypeLength, int rteLinkLength)
		{
			lineLayer = project.CreateLayer(StringManager.GetString(nameof(FilterStrings.Layername_GPX_Route), layerName),
				                                LayerType.Line, targetFolder);
			lineLayer.StartTransaction("");
			try
			{
				lineLayer.WriteLock();
				project.DeactivateUndoForCurrentTransaction();
				//create columns in layer.
				IColumn idCol = lineLayer.IDColumn;
				idCol.Name = "Name";
				idCol.Length = rteNameLength;
				lineLayer.IDColumn = idCol;

				int[] cols = new[] { idCol.ColumnID };

				lineLayer.DefaultRenderer = project.CreateLayerRenderer(STANDARD_RENDERER_TYPE, lineLayer);
				lineLayer.DefaultLabelRenderer = project.CreateLayerRenderer(LABEL_RENDERER_TYPE, lineLayer);
				lineLayer.DefaultLabelRenderer.SetParameter(Parameters.COLUMNS, cols);

				IColumn commCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Comment", ColumnType.Text, rteCommentLength);

				IColumn descrCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Description", ColumnType.Text, rteDescriptionLength);

				IColumn numberCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Route number", ColumnType.Integer, -1);

				IColumn sourceCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Source", ColumnType.Text, rteSourceLength);

				IColumn typeCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Type", ColumnType.Text, rteTypeLength);

				IColumn linkCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Link", ColumnType.Text, rteLinkLength);

				lineLayer.AllocationHint(lineHilbertCodes.Count, lineLayer.ColumnCount, geoBlockSize, 0);

				//User Columns Done.
				//Now create row data and geo information
				BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
				RectF projectedBBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

				IProjection layerProjection = lineLayer.DefaultProjection;

				long pointGeoDataLen = 0;
				
				LayerStreamBundle streamBundle = lineLayer.GetStreamBundle(false, false);
				BinaryWriter geoDataWriter = new BinaryWriter(streamBundle.GeoDataStream);
				BinaryWriter geoPointerWriter = new BinaryWriter(streamBundle.GeoPointerStream);
				BinaryWriter objectKeyWriter = new BinaryWriter(streamBundle.ObjectKeyStream);
				BinaryWriter keyIndexWriter = new BinaryWriter(streamBundle.KeyIndexStream);
				BinaryWriter sortOrderWriter = new BinaryWriter(streamBundle.SortOrderStream);
				BinaryWriter sortIndexWriter = new BinaryWriter(streamBundle.SortIndexStream);
				BinaryWriter mapAnchorsWriter = new BinaryWriter(streamBundle.MapAnchorsStream);
				lineLayer.MarkDataBlocksDirty();

				lineHilbertCodes.Sort();

				// open the temp file
				FileStream fileStreamObject = File.Open(objectTemp, FileMode.Open);
				BinaryReader binaryReaderObject = new BinaryReader(fileStreamObject, Encoding.UTF8);

				//write the points into the layer
				lineLayer.ObjectCount = lineHilbertCodes.Count;
				for (int index = 0; index < lineHilbertCodes.Count; index++)
				{
					currentObjectNumber ++;
					pp.FireStep(currentObjectNumber);
					if(pp.Cancelled)
						throw new TransactionCancelledException();
					ImportObjectDescription iObject = lineHilbertCodes[index];
					iObject.RgpOffset = geoDataWriter.BaseStream.Position;
					lineHilbertCodes[index] = iObject;

					//key index
					sortOrderWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					sortOrderWriter.Write(index);
					sortIndexWriter.Write(iObject.ObjectIndex);

					//key
					objectKeyWriter.Write(iObject.ObjectIndex);

					keyIndexWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					keyIndexWriter.Write(index);

					//no Anchors
					mapAnchorsWriter.Write(0L);

					// geodata
					geoPointerWriter.Write(geoDataWriter.BaseStream.Position);

					//*now get the needed information from the file*
					fileStreamObject.Seek(geoObjectStartPositions[iObject.ObjectIndex], SeekOrigin.Begin);

					GPXRoute gpxRoute = new GPXRoute();
					gpxRoute.Name = binaryReaderObject.ReadString();
					gpxRoute.Comment = binaryReaderObject.ReadString();
					gpxRoute.Description = binaryReaderObject.ReadString();
					// Read order matches WriteRouteToTemp: name, comment, description, number,
					// source, type, link, count, pairs.
					gpxRoute.Number = binaryReaderObject.ReadInt32();
					gpxRoute.Source = binaryReaderObject.ReadString();
					gpxRoute.Type = binaryReaderObject.ReadString();
					gpxRoute.Link = binaryReaderObject.ReadString();
					int length = binaryReaderObject.ReadInt32();
					gpxRoute.Points = new Point[length];
					for (int point = 0; point < length; point++)
					{
						gpxRoute.Points[point].X = binaryReaderObject.ReadInt32();
						gpxRoute.Points[point].Y = binaryReaderObject.ReadInt32();
					}

					ImportLine(gpxRoute.Points, geoDataWriter, layerProjection, ref geoBBox, ref projectedBBox, index);

					// column data
					if (index == 0)
					{
						PenDescription pen = PenDescription.CreateDefault();
						FontDescription font = FontDescription.CreateDefault();
						lineLayer.DefaultRenderer.SetParameter(Parameters.PEN_I,
						                                            -3, pen);
						lineLayer.DefaultLabelRenderer.SetParameter(Parameters.FONT_I,
						                                                 -3, font);
						
					}

					if(string.IsNullOrEmpty(gpxRoute.Name))
						idCol[index] = DBNull.Value;
					else
						idCol[index] = gpxRoute.Name;

					if(string.IsNullOrEmpty(gpxRoute.Comment))
						commCol[index] = DBNull.Value;
					else
						commCol[index] = gpxRoute.Comment;

					if(string.IsNullOrEmpty(gpxRoute.Description))
						descrCol[index] = DBNull.Value;
					else
						descrCol[index] = gpxRoute.Description;

					// int.MinValue is the missing marker written when number was absent or
					// unparseable.
					if (gpxRoute.Number == Int32.MinValue)
						numberCol[index] = DBNull.Value;
					else
						numberCol[index] = gpxRoute.Number;

					if(string.IsNullOrEmpty(gpxRoute.Source))
						sourceCol[index] = DBNull.Value;
					else
						sourceCol[index] = gpxRoute.Source;

					if(string.IsNullOrEmpty(gpxRoute.Type))
						typeCol[index] = DBNull.Value;
					else
						typeCol[index] = gpxRoute.Type;

					if(string.IsNullOrEmpty(gpxRoute.Link))
						linkCol[index] = DBNull.Value;
					else
						linkCol[index] = gpxRoute.Link;
				}
				binaryReaderObject.Close();
				fileStreamObject.Close();

				pointGeoDataLen = geoDataWriter.BaseStream.Position;
				geoDataWriter.Close();
				geoPointerWriter.Close();
				objectKeyWriter.Close();
				sortOrderWriter.Close();
				mapAnchorsWriter.Close();

				idCol.StatCalculationActive = true;
				numberCol.StatCalculationActive = true;
				commCol.StatCalculationActive = true;
				descrCol.StatCalculationActive = true;
				typeCol.StatCalculationActive = true;
				sourceCol.StatCalculationActive = true;
				linkCol.StatCalculationActive = true;

				//bbox
				lineLayer.SetBoundingBox(geoBBox, projectedBBox);

				//create index
				lineLayer.CreateGeoIndex(lineHilbertCodes, pointGeoDataLen, lineHilbertCodes.Count);

				//end and save transaction
				lineLayer.CommitTransaction();
				lineLayer.Save();
			}
			catch (Exception)
			{
				lineLayer.CommitTransaction();
				project.DeleteMember(lineLayer.Key);
				throw;
			}
			return lineLayer;
		}

		/// <summary>
		/// Creates a track layer and fills it with data from a previously created temporary file.
		/// </summary>
		/// <param name="lineHilbertCodes">The import object descriptions for the tracks.</param>
		/// <param name="objectTemp">Location of the temporary file.</param>
		/// <param name="geoObjectStartPositions">Vector of start positions of the tracks in <see cref="objectTemp"/>.</param>
		/// <param name="geoBlockSize">Size of the geo block.</param>
		/// <param name="project">The project into which to import.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <param name="layerName">Name of the layer.</param>
		/// <param name="lineLayer">The line layer object, if one exists already.</param>
		/// <param name="pp">The progress argument object used to report progress to the GUI.</param>
		/// <param name="currentObjectNumber">A reference to an integer counting the imported objects for the progress object.</param>
		/// <param name="trkNameLength">Length of the name column.</param>
		/// <param name="trkCommentLength">Length of the comment column.</param>
		/// <param name="trkDescriptionLength">Length of the description column.</param>
		/// <param name="trkSourceLength">Length of the source column.</param>
		/// <param name="trkTypeLength">Length of the type colum.</param>
		/// <param name="trkLinkLength">Length of the link column.</param>
		/// <returns>The line layer created during import.</returns>
		private ILayer CreateTrackLayer(List<ImportObjectDescription> lineHilbertCodes, string objectTemp,
		                                          List<long> geoObjectStartPositions, long geoBlockSize, IProject project,
		                                          IProjectFolder targetFolder, string layerName, ILayer lineLayer, EventProgressParam pp,
		                                          ref int currentObjectNumber, int trkNameLength, int trkCommentLength, int trkDescriptionLength,
												  int trkSourceLength, int trkTypeLength, int trkLinkLength)
		{
			lineLayer = project.CreateLayer(StringManager.GetString(nameof(FilterStrings.Layername_GPX_Track), layerName),
			                                     LayerType.Line, targetFolder);

			lineLayer.StartTransaction("");
			try
			{
				lineLayer.WriteLock();
				project.DeactivateUndoForCurrentTransaction();
				//create columns in layer.
				IColumn idCol = lineLayer.IDColumn;
				idCol.Name = "Name";
				idCol.Length = trkNameLength;
				lineLayer.IDColumn = idCol;

				int[] cols = new[] { idCol.ColumnID };

				lineLayer.DefaultRenderer = project.CreateLayerRenderer(STANDARD_RENDERER_TYPE, lineLayer);
				lineLayer.DefaultLabelRenderer = project.CreateLayerRenderer(LABEL_RENDERER_TYPE, lineLayer);
				lineLayer.DefaultLabelRenderer.SetParameter(Parameters.COLUMNS, cols);

				IColumn commCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Comment", ColumnType.Text, trkCommentLength);
				IColumn descrCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Description", ColumnType.Text, trkDescriptionLength);
				IColumn numberCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Track number", ColumnType.Integer, -1);
				IColumn sourceCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Source", ColumnType.Text, trkSourceLength);
				IColumn typeCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Type", ColumnType.Text, trkTypeLength);
				IColumn linkCol = lineLayer.AddColumn(lineLayer.ColumnCount, "Link", ColumnType.Text, trkLinkLength);

				lineLayer.AllocationHint(lineHilbertCodes.Count, lineLayer.ColumnCount, geoBlockSize, 0);

				//User Columns Done.
				//Now create row data and geo information
				BoundingBox geoBBox = BoundingBox.CreateEmptyBoundingBox();
				RectF projectedBBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);

				IProjection layerProjection = lineLayer.DefaultProjection;

				long pointGeoDataLen = 0;

				LayerStreamBundle streamBundle = lineLayer.GetStreamBundle(false, false);
				BinaryWriter geoDataWriter = new BinaryWriter(streamBundle.GeoDataStream);
				BinaryWriter geoPointerWriter = new BinaryWriter(streamBundle.GeoPointerStream);
				BinaryWriter objectKeyWriter = new BinaryWriter(streamBundle.ObjectKeyStream);
				BinaryWriter keyIndexWriter = new BinaryWriter(streamBundle.KeyIndexStream);
				BinaryWriter sortOrderWriter = new BinaryWriter(streamBundle.SortOrderStream);
				BinaryWriter sortIndexWriter = new BinaryWriter(streamBundle.SortIndexStream);
				BinaryWriter mapAnchorsWriter = new BinaryWriter(streamBundle.MapAnchorsStream);
				lineLayer.MarkDataBlocksDirty();

				lineHilbertCodes.Sort();

				// open the temp file
				FileStream fileStreamObject = File.Open(objectTemp, FileMode.Open);
				BinaryReader binaryReaderObject = new BinaryReader(fileStreamObject, Encoding.UTF8);

				//write the points into the layer
				lineLayer.ObjectCount = lineHilbertCodes.Count;
				for (int index = 0; index < lineHilbertCodes.Count; index++)
				{
					currentObjectNumber ++;
					pp.FireStep(currentObjectNumber);
					if(pp.Cancelled)
						throw new TransactionCancelledException();
					ImportObjectDescription iObject = lineHilbertCodes[index];
					iObject.RgpOffset = geoDataWriter.BaseStream.Position;
					lineHilbertCodes[index] = iObject;

					//key index
					sortOrderWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					sortOrderWriter.Write(index);
					sortIndexWriter.Write(iObject.ObjectIndex);

					//key
					objectKeyWriter.Write(iObject.ObjectIndex);

					keyIndexWriter.BaseStream.Position = 4L * iObject.ObjectIndex;
					keyIndexWriter.Write(index);

					//no Anchors
					mapAnchorsWriter.Write(0L);

					// geodata
					geoPointerWriter.Write(geoDataWriter.BaseStream.Position);

					//*now get the needed information from the file*
					fileStreamObject.Seek(geoObjectStartPositions[iObject.ObjectIndex], SeekOrigin.Begin);

					GPXTrack gpxTrack = new GPXTrack();
					gpxTrack.Name = binaryReaderObject.ReadString();
					gpxTrack.Comment = binaryReaderObject.ReadString();
					gpxTrack.Description = binaryReaderObject.ReadString();
					// Read order matches WriteTrackToTemp; Number is an Int32 between the
					// Description and Source strings.
					gpxTrack.Number = binaryReaderObject.ReadInt32();
					gpxTrack.Source = binaryReaderObject.ReadString();
					gpxTrack.Type = binaryReaderObject.ReadString();
					gpxTrack.Link = binaryReaderObject.ReadString();
					int segmentation = binaryReaderObject.ReadInt32();
					gpxTrack.Track = new Point[segmentation][];
					for (int s = 0; s < segmentation; s++)
					{
						int length = binaryReaderObject.ReadInt32();
						gpxTrack.Track[s] = new Point[length];
						for (int point = 0; point < length; point++)
						{
							gpxTrack.Track[s][point].X = binaryReaderObject.ReadInt32();
							gpxTrack.Track[s][point].Y = binaryReaderObject.ReadInt32();
						}
					}

					ImportMultiLine(gpxTrack.Track, geoDataWriter, layerProjection, ref geoBBox, ref projectedBBox, index);

					// column data
					if (index == 0)
					{
						PenDescription pen = PenDescription.CreateDefault();
						FontDescription font = FontDescription.CreateDefault();
						lineLayer.DefaultRenderer.SetParameter(Parameters.PEN_I,
						                                            -3, pen);
						lineLayer.DefaultLabelRenderer.SetParameter(Parameters.FONT_I,
						                                                 -3, font);
						
					}

					if(string.IsNullOrEmpty(gpxTrack.Name))
						idCol[index] = DBNull.Value;
					else
						idCol[index] = gpxTrack.Name;

					if(string.IsNullOrEmpty(gpxTrack.Comment))
						commCol[index] = DBNull.Value;
					else
						commCol[index] = gpxTrack.Comment;

					if(string.IsNullOrEmpty(gpxTrack.Description))
						descrCol[index] = DBNull.Value;
					else
						descrCol[index] = gpxTrack.Description;

					if (gpxTrack.Number == Int32.MinValue)
						numberCol[index] = DBNull.Value;
					else
						numberCol[index] = gpxTrack.Number;

					if(string.IsNullOrEmpty(gpxTrack.Source))
						sourceCol[index] = DBNull.Value;
					else
						sourceCol[index] = gpxTrack.Source;

					if(string.IsNullOrEmpty(gpxTrack.Type))
						typeCol[index] = DBNull.Value;
					else
						typeCol[index] = gpxTrack.Type;

					if(string.IsNullOrEmpty(gpxTrack.Link))
						linkCol[index] = DBNull.Value;
					else
						linkCol[index] = gpxTrack.Link;
				}
				binaryReaderObject.Close();
				fileStreamObject.Close();

				pointGeoDataLen = geoDataWriter.BaseStream.Position;
				geoDataWriter.Close();
				geoPointerWriter.Close();
				objectKeyWriter.Close();
				sortOrderWriter.Close();
				mapAnchorsWriter.Close();

				idCol.StatCalculationActive = true;
				numberCol.StatCalculationActive = true;
				commCol.StatCalculationActive = true;
				descrCol.StatCalculationActive = true;
				typeCol.StatCalculationActive = true;
				sourceCol.StatCalculationActive = true;
				linkCol.StatCalculationActive = true;

				//bbox
				lineLayer.SetBoundingBox(geoBBox, projectedBBox);

				//create index
				lineLayer.CreateGeoIndex(lineHilbertCodes, pointGeoDataLen, lineHilbertCodes.Count);

				//end and save transaction
				lineLayer.CommitTransaction();
				lineLayer.Save();
			}
			catch (Exception)
			{
				lineLayer.CommitTransaction();
				project.DeleteMember(lineLayer.Key);
				throw;
			}
			return lineLayer;
		}

		/// <summary>
		/// Imports a line into a layer.
		/// </summary>
		/// <param name="line">The line to import.</param>
		/// <param name="geoDataWriter">The writer to use to write geometric data.</param>
		/// <param name="layerProjection">The layer projection.</param>
		/// <param name="geoBBox">The geo bbox.</param>
		/// <param name="projectedBBox">The projected bbox.</param>
		/// <param name="rgxIndex">Index of the rgx.</param>
		private unsafe void ImportLine(Point[] line, BinaryWriter geoDataWriter, IProjection layerProjection,
		                               ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			// The header box comes from the raw input points.
			BoundingBox objBBox = new BoundingBox(line);
			Point[][] coords = new []{line};
			// The line becomes a single-part object. Repair and CalcCentroid run before the header
			// fields are copied from it.
			UnboundGeoObject obj = new UnboundGeoObject(coords, Point.Empty);
			obj.Repair(LayerType.Line);
			obj.CalcCentroid(LayerType.Line);
			RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();

			// Populate structure members from UnboundGeoObject
			geoObjHeader.ObjectIndex = rgxIndex;
			geoObjHeader.BoundingBox = new RGX_BoundingBox(objBBox);
			geoObjHeader.Centroid = obj.Centroid;
			geoObjHeader.ChildCount = obj.PartCount;
			// Object size = object header + one part header + 8 bytes per point. For example, 10
			// points give header + part header + 80. obj.TotalPointCount is used, so the figure
			// follows the geometry after Repair.
			geoObjHeader.ObjectSize = sizeof (RGX_GeoObjectHeader) + sizeof (RGX_ObjectPartHeader) + 8 * obj.TotalPointCount;
			geoObjHeader.AggregationLocked = 0;

			// Write object meta info
			geoObjHeader.WriteTo(geoDataWriter);

			// *** Write object data (1-n geometric parts):
			// Reset partial bounding box = this takes care of incorrect bounding boxes (too small/ too big) in headers of imported data

			geoBBox.ResetExtend();
			// Write part(s) - for one line there is only one part present.
			Point[] points = obj.GetCoords(0);
			RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
			partHeader.BoundingBox = new RGX_BoundingBox(objBBox);
			partHeader.ChildCount = points.Length;
			partHeader.ObjectSize = sizeof (RGX_ObjectPartHeader) + points.Length * 8;

			partHeader.WriteTo(geoDataWriter);
			// Write each coordinate of the part to the data file.
			foreach (Point p in points)
			{
				// store point for createIndex
				geoDataWriter.Write(p.X);
				geoDataWriter.Write(p.Y);

				// extend bboxes
				geoBBox.Extend(p);
				// The projected box is extended with every projected coordinate, so it covers the
				// geometry in layer projection units.
				projectedBBox = projectedBBox.AddL(layerProjection.Project(p));
			}
		}

		/// <summary>
		/// Imports a multiline into a layer.
		/// </summary>
		/// <param name="multiLine">The multiline to import.</param>
		/// <param name="geoDataStream">The stream to write geo data into.</param>
		/// <param name="layerProjection">The layer projection.</param>
		/// <param name="geoBBox">The geo bbox.</param>
		/// <param name="projectedBBox">The projected bbox.</param>
		/// <param name="rgxIndex">Index of the rgx.</param>
		private unsafe void ImportMultiLine(Point[][] multiLine, BinaryWriter geoDataStream, IProjection layerProjection,
		                               ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			// multiLine[0] must exist; the object box starts from the first segment and grows by
			// merging the rest. The per-part boxes are kept for the part headers written below.
			BoundingBox objBBox = new BoundingBox(multiLine[0]);
			BoundingBox[] partBBox = new BoundingBox[multiLine.GetLength(0)];
			partBBox[0] = objBBox;
			for(int i = 1; i < multiLine.GetLength(0); i++)
			{
				BoundingBox single = new BoundingBox(multiLine[i]);
				partBBox[i] = single;
				objBBox.Merge(single);
			}
			UnboundGeoObject obj = new UnboundGeoObject(multiLine, Point.Empty);
			obj.Repair(LayerType.Line);
			obj.CalcCentroid(LayerType.Line);
			RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();

			// Populate structure members from UnboundGeoObject
			geoObjHeader.ObjectIndex = rgxIndex;
			geoObjHeader.BoundingBox = new RGX_BoundingBox(objBBox);
			geoObjHeader.Centroid = obj.Centroid;
			geoObjHeader.ChildCount = obj.PartCount;
			// Same rule as for a single line, with one part header per part. For example, 2 parts
			// with 5 and 7 points give header + 2 part headers + 96.
			geoObjHeader.ObjectSize = sizeof (RGX_GeoObjectHeader) + obj.PartCount * sizeof (RGX_ObjectPartHeader) + 8 * obj.TotalPointCount;
			geoObjHeader.AggregationLocked = 0;

			// Write object meta info
			geoObjHeader.WriteTo(geoDataStream);

			// *** Write object data (1-n geometric parts):
			// Reset partial bounding box = this takes care of incorrect bounding boxes (too small/ too big) in headers of imported data
			geoBBox.ResetExtend();
			// Write part(s)
			for (int p = 0; p < obj.PartCount; p++)
			{
				Point[] points = obj.GetCoords(p);
				RGX_ObjectPartHeader partHeader = new RGX_ObjectPartHeader();
				// partBBox is indexed by the segment order of the input array.
				partHeader.BoundingBox = new RGX_BoundingBox(partBBox[p]);
				partHeader.ChildCount = points.Length;
				partHeader.ObjectSize = sizeof (RGX_ObjectPartHeader) + points.Length * 8;

				partHeader.WriteTo(geoDataStream);
				// Write each coordinate of the part to the data file.
				foreach (Point point in points)
				{
					// store point for createIndex
					geoDataStream.Write(point.X);
					geoDataStream.Write(point.Y);

					// extend bboxes
					geoBBox.Extend(point);
					projectedBBox = projectedBBox.AddL(layerProjection.Project(point));
				}
			}
		}


		/// <summary>
		/// Imports a point into a layer.
		/// </summary>
		/// <param name="point">The point to import.</param>
		/// <param name="geodataWriter">The writer used to write geometric data.</param>
		/// <param name="layerProjection">The layer projection.</param>
		/// <param name="geoBBox">The geo bbox.</param>
		/// <param name="projectedBBox">The projected bbox.</param>
		/// <param name="rgxIndex">Index of the rgx.</param>
		private unsafe void ImportPoint(Point point, BinaryWriter geodataWriter, IProjection layerProjection,
		                                ref BoundingBox geoBBox, ref RectF projectedBBox, int rgxIndex)
		{
			// store point for createIndex
			geoBBox.Add(point);
			projectedBBox = projectedBBox.AddL(layerProjection.Project(point));

			RGX_GeoObjectHeader geoObjHeader = new RGX_GeoObjectHeader();

			// Populate structure members from ImportObjectDescription
			geoObjHeader.ObjectIndex = rgxIndex;
			geoObjHeader.BoundingBox = new RGX_BoundingBox(new BoundingBox(point));
			geoObjHeader.Centroid = point;
			geoObjHeader.ChildCount = 1;
			// A point object is a header plus 8 bytes for X and Y, with no part header. This
			// matches the per-point amount added in WritePointToTemp.
			geoObjHeader.ObjectSize = sizeof (RGX_GeoObjectHeader) + 8;
			geoObjHeader.AggregationLocked = 0;

			// Write object meta info
			geoObjHeader.WriteTo(geodataWriter);

			// Write object data (1-n geometric parts):
			geodataWriter.Write(point.X);
			geodataWriter.Write(point.Y);
		}

		/// <summary>
		/// Determines the number of point and line objects in the file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>Number of gpx elements (wpt, trk or rte) in the file, counted up to the first read error.</returns>
		private int DetermineObjectNumber(string fileName)
		{
			// Empty elements are counted too; after a read error the count so far is returned.
			int objectCounter = 0;
			if (File.Exists(fileName) == false || CanImport(fileName) == false)
				return 0;
			XmlReader reader = XmlReader.Create(fileName);
			try
			{
				string current_object = string.Empty;
				while (reader.Read())
				{
					switch(reader.Name)
					{
						case "wpt":
						case "rte":
						case "trk":
							// Remembers which element started so the skip loop stops at its
							// matching end tag.
							current_object = reader.Name;
							objectCounter++;
							if (reader.IsEmptyElement)
								break;
							reader.Read();
							while (!reader.Name.Equals(current_object))
							{
								reader.Read();
							}
							break;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return objectCounter;
		}

		/// <summary>
		/// Remembers the route hilbert codes for the route.
		/// </summary>
		/// <param name="routeCounter">Counter used for numbering the routes.</param>
		/// <param name="gpxRoute">The gpx route for which to record the hilbert code.</param>
		/// <param name="routeHilbertCodes">The vector of hilbert codes to which the hilbert code should be added.</param>
		private static void RememberRouteHilbertCodes(ref int routeCounter, ref GPXRoute gpxRoute, ref List<ImportObjectDescription> routeHilbertCodes)
		{
			ImportObjectDescription rte = new ImportObjectDescription();
			// The post-increment hands out 0, 1, 2, ... in the same order the route positions are
			// added in Import. CreateRouteLayer relies on this to seek to the matching temp
			// record.
			rte.ObjectIndex = routeCounter++;
			BoundingBox rteBBox = new BoundingBox(gpxRoute.Points);
			// Lines get the full 0..360,000,000 back range instead of a value derived from their
			// coordinates. Only the centre, taken from the coordinate box, feeds the Hilbert code.
			rteBBox.BackWest = 0;
			rteBBox.BackEast = 360000000;
			rte.BoundingBox = rteBBox;
			rte.HilbertCode = GeometryTools.CalcHilbertCode(rte.BoundingBox.Center);

			routeHilbertCodes.Add(rte);
		}

		/// <summary>
		/// Remembers the track hilbert codes for the track.
		/// </summary>
		/// <param name="trackCounter">Counter used for numbering the tracks.</param>
		/// <param name="gpxTrack">The gpx track for which to record the hilbert code.</param>
		/// <param name="trackHilbertCodes">The vector of hilbert codes to which the hilbert code should be added.</param>
		private static void RememberTrackHilbertCodes(ref int trackCounter, ref GPXTrack gpxTrack, ref List<ImportObjectDescription> trackHilbertCodes)
		{
		    ImportObjectDescription trk = new ImportObjectDescription();
		    trk.ObjectIndex = trackCounter++;
			// Track[0] is read without a length check. A track is written only after its trkseg
			// loop, so a track with no non-empty segments gives an empty outer array here, and the
			// exception is caught by Import's catch.
			BoundingBox trkBBox = new BoundingBox(gpxTrack.Track[0]);
			trkBBox.BackWest = 0;
			trkBBox.BackEast = 360000000;
			// Merges every further segment so the centre, and with it the Hilbert code, covers the
			// whole track.
			for (int i = 1; i < gpxTrack.Track.GetLength(0); i++)
			{
				BoundingBox tempBBox = new BoundingBox(gpxTrack.Track[i]);
				trkBBox.Merge(tempBBox);
			}
			trk.BoundingBox = trkBBox;
			trk.HilbertCode = GeometryTools.CalcHilbertCode(trk.BoundingBox.Center);

			trackHilbertCodes.Add(trk);
		}

		/// <summary>
		/// Writes the specified GPX route to a temporary binary file.
		/// </summary>
		/// <param name="bw">The BinaryWriter object used to write to the file.</param>
		/// <param name="gpxRoute">The gpx route that should be written to the file.</param>
		/// <param name="lineGeoBlockSize">A reference to the current lineGeoBlockSize.</param>
		private static void WriteRouteToTemp(BinaryWriter bw, GPXRoute gpxRoute, ref long lineGeoBlockSize)
		{
			unsafe
			{
				// Line block size = one object header, plus one part header per part, plus 8 bytes
				// per point. For example, a route of 4 points adds header + part header + 32.
				lineGeoBlockSize += sizeof (RGX_GeoObjectHeader);
			}
			bw.Write(gpxRoute.Name);
			bw.Write(gpxRoute.Comment);
			bw.Write(gpxRoute.Description);
			bw.Write(gpxRoute.Number);
			bw.Write(gpxRoute.Source);
			bw.Write(gpxRoute.Type);
			bw.Write(gpxRoute.Link);
			unsafe
			{
				lineGeoBlockSize += sizeof (RGX_ObjectPartHeader);
			}
			lineGeoBlockSize += gpxRoute.Points.Length*8;
			// The point count is written before the coordinates so the reader can size the array.
			// CreateRouteLayer reads this Int32 right after Link.
			bw.Write(gpxRoute.Points.Length);
			for (int it = 0; it < gpxRoute.Points.Length; it++)
			{
				bw.Write(gpxRoute.Points[it].X);
				bw.Write(gpxRoute.Points[it].Y);
			}
		}

		/// <summary>
		/// Writes the specified GPX track to a temporary binary file.
		/// </summary>
		/// <param name="bw">The BinaryWriter object used to write to the file.</param>
		/// <param name="gpxTrack">The gpx track that should be written to the file.</param>
		/// <param name="lineGeoBlockSize">A reference to the current lineGeoBlockSize.</param>
		private static void WriteTrackToTemp(BinaryWriter bw, GPXTrack gpxTrack, ref long lineGeoBlockSize)
		{
			unsafe
				//add size of line to linegeoblocksize.
			{
				lineGeoBlockSize += sizeof (RGX_GeoObjectHeader);
			}
			bw.Write(gpxTrack.Name);
			bw.Write(gpxTrack.Comment);
			bw.Write(gpxTrack.Description);
			bw.Write(gpxTrack.Number);
			bw.Write(gpxTrack.Source);
			bw.Write(gpxTrack.Type);
			bw.Write(gpxTrack.Link);
			// Track record layout: segment count, then for each segment its point count followed
			// by X,Y pairs. CreateTrackLayer reads this nesting in the same order.
			bw.Write(gpxTrack.Track.GetLength(0));
			for (int segmentation = 0; segmentation < gpxTrack.Track.GetLength(0); segmentation++)
			{
				unsafe
				{
					lineGeoBlockSize += sizeof (RGX_ObjectPartHeader);
				}
				lineGeoBlockSize += gpxTrack.Track[segmentation].Length*8;
				bw.Write(gpxTrack.Track[segmentation].Length);
				for (int it = 0; it < gpxTrack.Track[segmentation].Length; it++)
				{
					bw.Write(gpxTrack.Track[segmentation][it].X);
					bw.Write(gpxTrack.Track[segmentation][it].Y);
				}
			}
		}

		#endregion
	}
}
