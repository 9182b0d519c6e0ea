using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Exposes a backend level (DLL internal) layer data source for import.
	/// </summary>
	public interface ILayerDataSource : IImportGeoDataSource, IImportDataSource
	{
		/// <summary>
		/// The layer whose backend data this source exposes.
		/// </summary>
		ILayer Layer
		{
			// Read-only. The source is bound to one layer.
			get;
		}
	}
}
