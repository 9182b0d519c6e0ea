using System.Reflection;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Reporting
{
	public class ReportManager
	{
		#region Properties

		private RegioApplication _Application;
		internal RegioApplication RegioApplication { get { return _Application; } }

		private static StringTable _StringTable = new StringTable("SymeLor.GeoMarketing.Reporting.ReportStrings", System.Reflection.Assembly.GetExecutingAssembly());
		internal static StringTable StringTable { get { return _StringTable; } }

		#endregion

		#region Instantiation

		private static ReportManager _Instance = null;

		/// <summary>
		/// Instance of the singleton.
		/// </summary>
		/// <returns></returns>
		public static ReportManager Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new ReportManager();
				}
				return _Instance;
			}
		}

		private ReportManager()
		{
		}

		#endregion

		public ReportContainer CreateReport(RegioApplication application)
		{
			// Table layout reads this later through Instance.RegioApplication, so CreateReport
			// must run before any DataTable table is added. Each call replaces the application for
			// every container.
			_Application = application;
			
			ReportFormat.Initialize();
			return new ReportContainer();
		}

		/// <summary>
		/// Creates a report built as a new layout of the application's project, in the folder
		/// (null: the top folder), named after the title. Size, margins and padding are in layout
		/// units; titlePage starts the report with a cover page (title, author, date) and
		/// tableOfContents with a page listing its headings.
		/// </summary>
		public Layout.LayoutReport CreateLayoutReport(RegioApplication application, ProjectFolder folder, string title, string author, System.Drawing.Size size, Layout.Margins margins, int padding, bool titlePage, bool tableOfContents)
		{
			return new Layout.LayoutReport(application, folder, title, author, size, margins, padding, titlePage, tableOfContents);
		}
	}
}
