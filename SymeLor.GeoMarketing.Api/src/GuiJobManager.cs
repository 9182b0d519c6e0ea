using System;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>Names a project layer for a job handed to GuiJobManager.</summary>
	public class LayerInfo
	{
		internal readonly Layer Layer;

		internal LayerInfo(Layer layer)
		{
			Layer = layer;
		}
	}

	/// <summary>A job that sets the flag state of the layers it is run on.</summary>
	public class SetLayerFlagsJob
	{
		readonly bool _Flag;

		public SetLayerFlagsJob(bool flag)
		{
			_Flag = flag;
		}

		internal void Run(Layer layer)
		{
			layer.Metadata["Flag"] = _Flag.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>Runs jobs on project layers.</summary>
	public static class GuiJobManager
	{
		/// <summary>Runs the job on each given layer; null entries (layer not found) are skipped.</summary>
		public static void AddJob(SetLayerFlagsJob job, LayerInfo[] layers)
		{
			foreach (LayerInfo info in layers)
			{
				if (info != null) job.Run(info.Layer);
			}
		}
	}
}
