using System.Drawing.Drawing2D;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Datastructure to edit/save/load ChartElement.
	/// Needed beause ChartElement is a struct with readonly properties.
	/// </summary>
    internal class DocumentChartData
	{
		/// <summary>
		/// Data source for the chart.
		/// </summary>
		public object DataSource;

		/// <summary>
		/// Description of the GUI chart.
		/// </summary>
		public ChartPresentationDescription15 Description;

		/// <summary>
		/// Create from existing ChartElement.
		/// </summary>
        public static DocumentChartData Create(ChartElement chartElement)
		{
			// SourceLayer wins over SourceMapLayer. If neither is set, DataSource stays null.
			DocumentChartData data = new DocumentChartData();
			if (chartElement.SourceLayer != null)
			{
				data.DataSource = chartElement.SourceLayer;
			}
			else if (chartElement.SourceMapLayer != null)
			{
				data.DataSource = chartElement.SourceMapLayer;
			}

			// The description is cloned so that edits to this data do not reach the element's
			// description.
			data.Description = chartElement.ChartPresentationDescription15.DeepClone();
			return data;
		}

		/// <summary>
		/// Create default chart description.
		/// </summary>
        public static DocumentChartData Create(Layer layer)
		{
			DocumentChartData data = new DocumentChartData();
            ChartPresentationDescription15 description = new ChartPresentationDescription15(true);
			// The default description is derived from the given layer, which also becomes the data
			// source.
			description.InitDefault(layer);

			data.DataSource = layer;
			data.Description = description;
			return data;
		}

		/// <summary>
		/// Create a deep clone of this instance.
		/// </summary>
        public DocumentChartData DeepClone()
		{
			DocumentChartData data = new DocumentChartData();

			// Only the reference to the data source is copied. The Description is the only member
			// that is deep-copied.
			data.DataSource = DataSource;

			if (Description != null)
			{
				data.Description = this.Description.DeepClone();
			}

			return data;
		}

		/// <summary>
		/// Return true if all members are equal on value-basis.
		/// </summary>
		public bool MembersEqual(DocumentChartData other)
		{
			// Two null data sources count as equal, while null against non-null does not.
			if (DataSource == null && other.DataSource != null)
			{
				return false;
			}
			if (DataSource != null && other.DataSource == null)
			{
				return false;
			}
			if (DataSource != null && other.DataSource != null)
			{
                // Layers are matched by Key, and map layers by the Key of their layer, so distinct
                // instances with the same key are equal. A Layer never matches a MapLayer. A data
                // source of any other type is not compared further.
                if (DataSource is Layer)
				{
                    if (!(other.DataSource is Layer))
					{
						return false;
					}

                    if (((Layer)DataSource).Key != ((Layer)other.DataSource).Key)
					{
						return false;
					}
				}
                else if (DataSource is MapLayer)
				{
                    if (!(other.DataSource is MapLayer))
					{
						return false;
					}

                    if (((MapLayer)DataSource).Layer.Key != ((MapLayer)other.DataSource).Layer.Key)
					{
						return false;
					}
				}
			}

			// Descriptions follow the same null rules and are then compared by their own member
			// equality.
			if (Description == null && other.Description != null)
			{
				return false;
			}
			if (Description != null && other.Description == null)
			{
				return false;
			}
			if (Description != null && other.Description != null)
			{
				if (!Description.MembersEqual(other.Description))
				{
					return false;
				}
			}

			return true;
		}
	}
}
