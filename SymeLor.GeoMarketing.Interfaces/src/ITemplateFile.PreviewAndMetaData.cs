namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Collections.Generic;
	using System.Drawing;

	using SymeLor.GeoMarketing.Shared;

	public interface ITemplateFile
	{
		string Name { get; }
		string FileName { get; }
		string FullFileName { get; }
		BoundingBox BoundingBox { get; }
		Image PreviewImage { get; }
		LayerType PreviewType { get; }
		bool PreviewSegmented { get; }
		/// <summary>
		/// Marks a template that was not fully loaded.
		/// </summary>
		bool IsIncomplete { get; }
		IDictionary<string, string> GetMetaData();
	}
}
