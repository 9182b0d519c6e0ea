using System.Collections.Generic;
using System.Text;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The text one filter value of the SVG export writes: the JavaScript data file and, in the
	/// dynamic modes, one PHP include per key (layer or "fitrect").
	/// </summary>
	internal class BuilderSet
	{
		private StringBuilder _javaScriptBuilder = new StringBuilder();
		private Dictionary<string, StringBuilder> _serverBuildersPerLayer;

		public BuilderSet(bool withServerBuilders)
		{
			if (withServerBuilders)
				_serverBuildersPerLayer = new Dictionary<string, StringBuilder>();
		}

		public StringBuilder JavaScriptBuilder
		{
			get { return _javaScriptBuilder; }
		}

		/// <summary>
		/// null when the set writes no server files.
		/// </summary>
		public Dictionary<string, StringBuilder> ServerBuildersPerLayer
		{
			get { return _serverBuildersPerLayer; }
		}

		public void AppendJavaScriptLine()
		{
			_javaScriptBuilder.AppendLine();
		}

		public void AppendJavaScriptLine(string line)
		{
			_javaScriptBuilder.AppendLine(line);
		}

		/// <summary>
		/// The first line for a key starts its include.
		/// </summary>
		public void AppendServerLine(string key, string line)
		{
			StringBuilder builder;
			if (!_serverBuildersPerLayer.TryGetValue(key, out builder))
			{
				builder = new StringBuilder();
				_serverBuildersPerLayer[key] = builder;
			}
			builder.AppendLine(line);
		}

		public override string ToString()
		{
			return _javaScriptBuilder.ToString();
		}
	}
}
