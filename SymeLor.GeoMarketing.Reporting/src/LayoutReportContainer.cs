using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Reporting
{
	/// <summary>
	/// Builds a report as a new layout of the project, named as given: sections of a page size and
	/// tables of a layer placed one below the other within the margins. All sizes are in layout
	/// units (1/100 mm).
	/// </summary>
	public class LayoutReportContainer
	{
		#region Members

		private Project _Project;
		private string _Name;
		private SymeLor.GeoMarketing.Api.Layout _Layout;
		private Section _Section;
		private Page _Page;
		private int _MarginX;
		private int _MarginY;

		// top of the free space on the page
		private int _Y;

		#endregion

		public LayoutReportContainer(Project project, string name)
		{
			_Project = project;
			_Name = name;
		}

		/// <summary>
		/// The layout the report is built in; null until the first section is created.
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layout Layout
		{
			get { return _Layout; }
		}

		/// <summary>
		/// Starts a section with pages of the given size. The first one creates the layout and
		/// opens it; each later one is added after the last section.
		/// </summary>
		public void CreateNewSection(int width, int height)
		{
			Size size = new Size(width, height);
			if (_Layout == null)
			{
				_Layout = _Project.NewLayout(_Name, null, size, _MarginY, _MarginY);
				_Project.LoadResource(_Layout);
				_Section = _Layout.GetSections()[0];
			}
			else
			{
				_Section = _Layout.InsertSection(_Layout.SectionCount, _Section);
				_Section.SetSizeAndMargins(size, _MarginY, _MarginY);
			}
			_Page = _Section.GetPages()[0];
			_Y = _MarginY;
		}

		/// <summary>
		/// Sets the left and right margin to horizontal, the top and bottom margin to vertical,
		/// from here on and for the current section.
		/// </summary>
		public void SetMargins(int horizontal, int vertical)
		{
			_MarginX = horizontal;
			_MarginY = vertical;
			if (_Section != null)
			{
				_Section.SetSizeAndMargins(_Section.Size, vertical, vertical);
				_Y = vertical;
			}
		}

		/// <summary>
		/// Adds a table of the layer's columns (keys, with their relative widths) for the objects
		/// (-3: all), with column titles repeated on each page, below what is on the page.
		/// </summary>
		public void AddTable(Size size, Layer layer, string[] columnKeys, float[] columnWidths, int[] objectKeys)
		{
			// layout coordinates have y pointing upward
			RECTANGLE r = new RECTANGLE(_MarginX, _Section.Height - _Y, _MarginX + size.Width, _Section.Height - _Y - size.Height);
			_Layout.StartTransaction("TA_CreateLayoutReport");
			try
			{
				// no statistics rows: their four labels (average, sum, maximum, minimum) stay empty
				_Page.AddTable(layer, columnKeys, objectKeys, r, columnWidths, null, new string[4], true, true, false);
				_Y += size.Height;
			}
			finally
			{
				_Layout.CommitTransaction();
			}
		}
	}
}
