/*
 * AppLog and AppConfig hold process-wide state in static fields and never need an instance. AppLog
 * writes each formatted log line to an optional file writer and an optional frmLog window:
 * OpenFile and OpenWindow set these up, WriteLine writes to whichever is open, and Close releases
 * both. AppConfig starts with built-in defaults. Load reads the "add" elements of an XML file,
 * from the first "appSettings" element onward, and overwrites the matching fields. The read-only
 * properties then return the current values, so any setting the file does not name keeps its
 * default.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace SymeLor.GeoMarketing.Shared
{

	public class AppLog
	{
		/// <summary>
		/// When this is null, WriteLine skips file output; the window output still works on its
		/// own.
		/// </summary>
		static StreamWriter _writer = null;
		static frmLog _frmLog = null;

		public AppLog()
		{
		}

		/// <summary>
		/// An existing file is appended to and a new file is created. An empty filename leaves the
		/// current writer as it is. Any exception, including the ArgumentNullException that
		/// FileInfo throws for a null name, sets the writer to null, so file logging stops without
		/// any error reaching the caller.
		/// </summary>
		static public void OpenFile(string filename)
		{
			try
			{
				if (filename != "")
				{
					FileInfo fileInfo = new FileInfo(filename);
					if (fileInfo.Exists) 
					{
						_writer = File.AppendText(filename);
					} 
					else 
					{
						_writer = new StreamWriter(filename);
					}
				}
			}
			catch
			{
				_writer = null;
			}
		}

		static public void OpenWindow()
		{
			// Only one window exists at a time, so a repeated call while the window is open does
			// nothing.
			if (_frmLog == null)
			{
				_frmLog = new frmLog();
				_frmLog.Show();
			}
		}

		static public void Close()
		{
			if (_writer != null)
			{
				// The writer is closed and reset, so a later WriteLine skips the file until OpenFile
				// is called again.
				_writer.Close();
				_writer = null;
			}
			// The window is closed, disposed and reset, so IsWindowOpen turns false and the next
			// OpenWindow builds a fresh window.
			if (_frmLog != null)
			{
				_frmLog.Close();
				_frmLog.Dispose();
				_frmLog = null;
			}
		}

		static public bool IsWindowOpen
		{
			get
			{
				return (_frmLog != null);
			}
		}

		/// <summary>
		/// s is a composite format string, formatted with args for both the file and the window.
		/// </summary>
		static public void WriteLine(string s, params object[] args)
		{
			// Both outputs apply the same composite formatting. A format string that does not
			// match args throws here to the caller.
			if (_writer != null)
			{
				_writer.WriteLine(s, args);
			}
			if (_frmLog != null)
			{
				// The window gets the formatted text plus "\n", because it has no line-writing of
				// its own the way the file writer does.
				_frmLog.WriteLine(string.Format(s, args) + "\n");
			}
		}
	}

	/// <summary>
	/// Settings are static and are set only by Load. Properties read before Load, or after a failed
	/// Load, return the defaults below or whatever was assigned before the failure.
	/// </summary>
	public class AppConfig
	{
		private static string _ServerAddress = "";
		private static string _Port = "";
		private static LoggingType _LoggingType = LoggingType.None;
		private static string _Logfile = "";
		/// <summary>
		/// This stays empty unless a non-empty PluginDirectory value is read.
		/// </summary>
		private static string[] _PluginDirectories = new String[0];
		private static string _Culture = "de";
		private static string _DefaultCountryCode = "de";
		/// <summary>
		/// The value is kept as text. Nothing here checks that it is numeric.
		/// </summary>
		private static string _UndoBuffer = "32";
		private static string _HelpFileName = "";
		private static string _UpdateUrl = "";
		private static string _ApplicationName = "RegioGraph";
		private static string _ApplicationAndVersionName = "RegioGraph 0";
		private static string _RestartSessionFileName = "";
		private static string _SkinLibrary = "";
		private static string _QuickStartAssembly = "";
		/// <summary>
		/// Entries are separated by semicolons and split again on every read of LayerOrder.
		/// </summary>
		private static string _LayerOrder = "Uncategorized.Object;User.Location;User.Customer;Point.MajorCity;Point.MinorCity;Point.Settlement;Point.Airport;Point.OpenParkingArea;Point.ParkingGarage;Point.BusStop;Point.RailwayStation;Point.GasStation;Point.Museum;Point.TheaterOpera;Point.Hospital;Point.FerryTerminal;Point.BorderCrossing;Point.GovernmentOffice;Point.ShoppingCenter;Point.University;Point.ExhibitionCenter;Point.ConcertHall;Point.FactoryOutlet;Point.Zoo;Point.RestArea;Point.IndustrialBuilding;Point.OfficeBuilding;Point.Other;Uncategorized.Point;Transport.Highway;Transport.MajorRoad;Transport.Ferry;Transport.MinorRoad;Transport.LocalRoad;Transport.CityRoad;Transport.Driveway;Transport.PedestrianZone;Transport.Walkway;Transport.Railway;Transport.AddressArea;Transport.Other;HydroLine.Major;HydroLine.Minor;HydroLine.Other;Uncategorized.Line;MiscRegion.MajorInternalFrontier;MiscRegion.MinorInternalFrontier;User.IsochronArea;HydroArea.Major;HydroArea.Minor;HydroArea.Other;Uncategorized.Area;Admin.0;MiscRegion.Nuts0;Admin.1;MiscRegion.Nuts1;Admin.2;MiscRegion.Nuts2;Admin.3;MiscRegion.Nuts3;Admin.4;MiscRegion.Nuts4;Admin.5;Admin.6;Admin.7;Admin.8;Admin.9;Admin.Other;Postcode.1;Postcode.2;Postcode.3;Postcode.4;Postcode.5;Postcode.6;Postcode.7;Postcode.8;Postcode.9;Postcode.10;Postcode.Other;MiscRegion.Other;Uncategorized.Region;LandUse.Runway;LandUse.AirportGround;LandUse.Hospital;LandUse.ShoppingCenter;LandUse.University;LandUse.GreenArea;LandUse.IndustrialHarbor;LandUse.Industrial;LandUse.Residential;LandUse.MinorResidential;LandUse.CityDistrict;LandUse.Mud;LandUse.Forest;LandUse.Other;Elevation.Hillshading;Elevation.Elevation;Elevation.Other;Backdrop.Backdrop;HydroArea.Ocean";
		/// <summary>
		/// Load replaces this only with a value that parses as an int.
		/// </summary>
		private static int _GotoTimeout = 15;
		private static string _OverviewLayoutKey = "XWO overview";
		private static string _OverviewMapPath = "";
		private static string _DefaultLayersFolderName = "DefaultLayers";
		private static string _VersionEdition = "an";
		
		private static string _AccessCheckStrategy = "Fast";
		private static int _LockedProjectTimeout = 5;
		private static bool _ShowNotifications = false;
		private static string _NotificationFeedUrl = "";
		private static bool _PrinterReadAsynchronous = false;
		private static bool _PrinterReReadAsynchronous = false;
		private static string[] _AvailableCultures = new String[] {"de", "en"};

		//*** public properties

		public static string ServerAddress
		{
			get {return _ServerAddress;}
		}

		public static string SkinLibrary
		{
			get {return _SkinLibrary;}
		}

		public static string QuickStartAssembly
		{
			get {return _QuickStartAssembly;}
		}

		public static string Port
		{
			get {return _Port;}
		}

		public static LoggingType LoggingType
		{
			get {return _LoggingType;}
		}

		public static string Logfile
		{
			get {return _Logfile;}
		}

		public static string[] PluginDirectories
		{
			get {return _PluginDirectories;}
		}

		public static string Culture
		{
			get {return _Culture;}
		}

		public static string DefaultCountryCode
		{
			get {return _DefaultCountryCode;}
		}

		public static int GotoTimeout
		{
			get {return _GotoTimeout;}
		}

		public static string UndoBuffer
		{
			get {return _UndoBuffer;}
		}

		public static string HelpFileName
		{
			get {return _HelpFileName;}
		}

		public static string UpdateUrl
		{
			get {return _UpdateUrl;}
		}

		public static string ApplicationName
		{
			get {return _ApplicationName;}
		}

		public static string ApplicationAndVersionName
		{
			get {return _ApplicationAndVersionName;}
		}

		public static string VersionNumber
		{
			get
			{
				// Load does not set this; it comes from the running assembly's own version.
				string tmp = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				string[] split_ver = tmp.Split('.');
				return split_ver[0]+"."+split_ver[1]+"."+split_ver[3];
			}
		}

		public static string LongApplicationName
		{
			get 
			{
				// This joins the configured ApplicationName with the assembly version, for example
				// "RegioGraph, 3.1.45".
				return (ApplicationName + ", "+VersionNumber);
			}
		}

		public static string VersionEdition
		{
			get {return _VersionEdition;}
		}
	
		public static string RestartSessionFileName
		{
			get {return _RestartSessionFileName;}
		}

		public static string[] LayerOrder
		{
			// Each read builds a new array, so callers can change the result without touching the
			// setting. A trailing semicolon in the stored list gives an empty last entry.
			get {return _LayerOrder.Split(';');}
		}

		public static string OverviewLayoutKey
		{
			get {return _OverviewLayoutKey;}
		}

		public static string OverviewMapPath
		{
			get {return _OverviewMapPath;}
		}

		public static string DefaultLayersFolderName
		{
			get {return _DefaultLayersFolderName;}
		}

		public static string AccessCheckStrategy
		{
			get {return _AccessCheckStrategy;}
		}

		public static int LockedProjectTimeout
		{
			get {return _LockedProjectTimeout;}
		}

		public static bool ShowNotifications
		{
			get {return _ShowNotifications;}
		}

		public static string NotificationFeedUrl
		{
			get {return _NotificationFeedUrl;}
		}

		public static bool PrinterReadAsynchronous
		{
			get {return _PrinterReadAsynchronous;}
		}

		public static bool PrinterReReadAsynchronous
		{
			get {return _PrinterReReadAsynchronous;}
		}

		public static string[] AvailableCultures
		{
			// The stored array itself is returned, as with PluginDirectories, so changing its
			// elements changes the setting for every caller.
			get {return _AvailableCultures;}
		}

		//*** load property values from configuration file

		public static bool Load(string FileName)
		{
			// Returns true once the whole file has been read. Any exception gives false: a missing
			// file, malformed XML or an invalid LoggingType. Fields assigned before the error keep
			// their new values, because nothing is rolled back.
			XmlTextReader reader = null;
			string sTimeout, sLockedTimeout, sLayerOrder;
			int i;
			try
			{
				reader = new XmlTextReader(FileName);
				// With no resolver, DTDs and other external resources named in the file are not
				// fetched.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					if (reader.Name == "appSettings" && reader.IsStartElement())
					{
						// After the first appSettings start tag, this inner loop reads to the end
						// of the document. "add" elements after appSettings closes, or nested
						// anywhere below it, are therefore processed too.
						while (reader.Read())
						{
							if (reader.Name == "add" && reader.IsStartElement())
							{
								// Unknown keys fall through to default and are ignored. An element
								// with no key attribute yields null, which matches no case. If a
								// key appears twice, the later value wins.
								switch(reader.GetAttribute("key"))
								{
									// For the plain string settings, an element without a value
									// attribute stores null in the field.
									case "ServerAddress" :
										_ServerAddress = reader.GetAttribute("value");
										break;
									case "Port" :
										_Port = reader.GetAttribute("value");
										break;
									case "LoggingType" :
										// Enum.Parse is case-sensitive here and throws on an
										// unknown name or a null value, which ends Load with
										// false.
										_LoggingType = (LoggingType) Enum.Parse(typeof(LoggingType), reader.GetAttribute("value"));
										break;
									case "Logfile" :
										_Logfile = reader.GetAttribute("value");
										break;
									case "PluginDirectory" :
										string tmp = reader.GetAttribute("value");
										// An empty value keeps the directories already set.
										// Otherwise "a;b" gives two directories.
										if (tmp != "")
											_PluginDirectories = tmp.Split(';');
										break;
									case "Culture" :
										_Culture = reader.GetAttribute("value");
										break;
									case "VersionEdition" :
										_VersionEdition = reader.GetAttribute("value");
										break;
									case "DefaultCountryCode" :
										_DefaultCountryCode = reader.GetAttribute("value");
										break;
									case "GotoTimeout" :
										sTimeout = reader.GetAttribute("value");
										i = 5;
										// TryParse assigns i itself. A missing or non-numeric
										// value fails the parse and leaves the timeout already
										// set.
										if (int.TryParse(sTimeout, out i))
										{
											_GotoTimeout	= i;
										}
										break;
									case "LockedProjectTimeout" :
										sLockedTimeout = reader.GetAttribute("value");
										i = 5;
										// This works the same as GotoTimeout: only a value that
										// parses as an int replaces the current one.
										if (int.TryParse(sLockedTimeout, out i))
										{
											_LockedProjectTimeout	= i;
										}
										break;
									case "UndoBuffer" :
										_UndoBuffer = reader.GetAttribute("value");
										break;
									case "HelpFileName" :
										_HelpFileName = reader.GetAttribute("value");
										break;
									case "UpdateUrl" :
										_UpdateUrl = reader.GetAttribute("value");
										break;
									case "ApplicationName" :
										_ApplicationName = reader.GetAttribute("value");
										break;
									case "ApplicationAndVersionName" :
										_ApplicationAndVersionName = reader.GetAttribute("value");
										break;
									case "RestartSessionFileName" :
										_RestartSessionFileName = reader.GetAttribute("value");
										break;
									case "LayerOrder" :
										sLayerOrder = reader.GetAttribute("value");
										// A missing or empty value keeps the built-in layer list
										// instead of clearing it.
										if (sLayerOrder != null && sLayerOrder.Length > 0)
											_LayerOrder = sLayerOrder;
										break;
									case "SkinLibrary" :
										_SkinLibrary = reader.GetAttribute("value");
										break;
									case "QuickStartAssembly" :
										_QuickStartAssembly = reader.GetAttribute("value");
										break;
									case "OverviewLayoutKey" :
										_OverviewLayoutKey = reader.GetAttribute("value");
										break;
									case "OverviewMapPath" :
										_OverviewMapPath = reader.GetAttribute("value");
										break;
									case "DefaultLayersFolderName" :
										_DefaultLayersFolderName = reader.GetAttribute("value");
										break;
									case "AccessCheckStrategy" :
										_AccessCheckStrategy = reader.GetAttribute("value");
										break;
									case "ShowNotifications" :
										// Only "true", in any letter case, gives true. Any other
										// text or a missing value gives false. The same rule
										// applies to the two printer flags.
										_ShowNotifications = String.Equals(reader.GetAttribute("value"), "true", StringComparison.OrdinalIgnoreCase);
										break;
									case "NotificationFeedUrl" :
										_NotificationFeedUrl = reader.GetAttribute("value");
										break;
									case "PrinterReadAsynchronous" :
										_PrinterReadAsynchronous = String.Equals(reader.GetAttribute("value"), "true", StringComparison.OrdinalIgnoreCase);
										break;
									case "PrinterReReadAsynchronous" :
										_PrinterReReadAsynchronous = String.Equals(reader.GetAttribute("value"), "true", StringComparison.OrdinalIgnoreCase);
										break;
									case "AvailableCultures" :
										string cultures = reader.GetAttribute("value");
										// A missing or empty value keeps the current list.
										// Otherwise "de;en;fr" yields three cultures.
										if (cultures != null && cultures.Length > 0)
											_AvailableCultures = cultures.Split(';');
										break;
									default :
										break;
								}
							}
						}
					}
				}
				reader.Close();
				return true;
			}
			catch
			{
				// The reader is null when the XmlTextReader constructor itself threw, so there is
				// nothing to close.
				if (reader != null)
					reader.Close();
				return false;
			}
		}
	}
}
