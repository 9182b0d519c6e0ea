/*
 * Builds, once per process, the lists of import and export filters that the licensed features
 * allow, and hands out copies of them. The static constructor asks FeatureManager about each
 * feature name and adds the matching filter, and the two properties return clones of the cached
 * arrays.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Filters
{
	/// <summary>
	/// Directory with access to all Import-/Export-Filters the application has,
	/// depending on the available licences
	/// </summary>
	public static class Directory
	{
		static IImportFilter[] _importFilters;
		static IExportFilter[] _exportFilters;
		
		/// <summary>
		/// Runs once before the first use of either property, so licence answers are read only then
		/// and later changes are not picked up.
		/// </summary>
		static Directory()
		{
			List<IImportFilter> i = new List<IImportFilter>();
			if (FeatureManager.SupportsFeature("LayImport"))
				i.Add(new NativeImportFilter());
			if (FeatureManager.SupportsFeature("Rx5Import"))
				i.Add(new Rx5ImportFilter());
			if (FeatureManager.SupportsFeature("MidMifImport"))
				i.Add(new MidMifImportFilter());
			if (FeatureManager.SupportsFeature("ShpImport"))
				i.Add(new ShpImportFilter());
			if (FeatureManager.SupportsFeature("KMLImport"))
				i.Add(new KMLImportFilter());
			if (FeatureManager.SupportsFeature("GPXImport"))
				i.Add(new GPXImportFilter());
			// With no supported import feature this is an empty array, not null.
			_importFilters = i.ToArray();
			
			List<IExportFilter> e = new List<IExportFilter>();
			if (FeatureManager.SupportsFeature("LayExport"))
				e.Add(new NativeExportFilter());
			if (FeatureManager.SupportsFeature("Rx5Export"))
				e.Add(new Rx5ExportFilter());
			if (FeatureManager.SupportsFeature("MidMifExport"))
				e.Add(new MidMifExportFilter());
			if (FeatureManager.SupportsFeature("ShpExport"))
				e.Add(new ShpExportFilter());
			if (FeatureManager.SupportsFeature("KMLExport"))
				e.Add(new KMLExportFilter());
			_exportFilters = e.ToArray();
		}
		

		/// <summary>
		/// Gets the import filters.
		/// </summary>
		public static IImportFilter[] ImportFilters
		{
			// Clone is shallow, so callers may change their own array but share the same filter
			// instances.
			get { return (IImportFilter[])_importFilters.Clone(); }
		}

		/// <summary>
		/// Gets the export filters.
		/// </summary>
		public static IExportFilter[] ExportFilters
		{
			get { return (IExportFilter[])_exportFilters.Clone(); }
		}
	}
}
