namespace SymeLor.GeoMarketing.Interfaces
{
	using System.Collections;
	using System.Collections.Generic;

	public interface ITemplateFolder
	{
		ICollection Folders { get; }
		ICollection Templates { get; }
		string Name { get; }
		void Refresh();
		/// <summary>
		/// Each filter is a dictionary of metadata values; matchAll chooses whether every filter
		/// must match or any one is enough.
		/// </summary>
		ICollection<ITemplateFile> GetTemplatesRecursive(IDictionary<string, string>[] metaFilters, bool matchAll);
	}
}
