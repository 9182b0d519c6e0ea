using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// A folder of the template tree: its subfolders and the files in it that an import filter
	/// of the backend accepts. The lists are read from the disk on creation and on Refresh.
	/// </summary>
	public class TemplateFolder : ITemplateFolder
	{
		private readonly DirectoryInfo _directory;
		private readonly Backend _backend;
		private List<TemplateFolder> _folders;
		private List<ITemplateFile> _templates;

		public TemplateFolder(DirectoryInfo directory, Backend backend)
		{
			_directory = directory;
			_backend = backend;
			Refresh();
		}

		public string Name
		{
			get { return _directory.Name; }
		}

		public ICollection Folders
		{
			get { return _folders.ToArray(); }
		}

		public ICollection Templates
		{
			get { return _templates.ToArray(); }
		}

		/// <summary>
		/// Reads the subfolders and the template files again; a folder that does not exist is
		/// empty.
		/// </summary>
		public void Refresh()
		{
			List<TemplateFolder> folders = new List<TemplateFolder>();
			List<ITemplateFile> templates = new List<ITemplateFile>();
			_directory.Refresh();
			if (_directory.Exists)
			{
				foreach (DirectoryInfo sub in _directory.GetDirectories())
					folders.Add(new TemplateFolder(sub, _backend));
				foreach (FileInfo file in _directory.GetFiles())
				{
					ITemplateFile template = _backend.GetTemplateFile(file.FullName);
					if (template != null)
						templates.Add(template);
				}
			}
			_folders = folders;
			_templates = templates;
		}

		/// <summary>
		/// The templates of this folder and all folders below whose metadata match the filters:
		/// a template matches a filter when it has every key of it with the same value; it is
		/// taken when it matches all filters (matchAll) or any of them. Without filters all
		/// templates are taken.
		/// </summary>
		public ICollection<ITemplateFile> GetTemplatesRecursive(IDictionary<string, string>[] metaFilters, bool matchAll)
		{
			List<ITemplateFile> result = new List<ITemplateFile>();
			CollectTemplates(result, metaFilters, matchAll);
			return result;
		}

		private void CollectTemplates(List<ITemplateFile> result, IDictionary<string, string>[] metaFilters, bool matchAll)
		{
			foreach (ITemplateFile template in _templates)
			{
				if (Matches(template, metaFilters, matchAll))
					result.Add(template);
			}
			foreach (TemplateFolder folder in _folders)
				folder.CollectTemplates(result, metaFilters, matchAll);
		}

		private static bool Matches(ITemplateFile template, IDictionary<string, string>[] metaFilters, bool matchAll)
		{
			if (metaFilters == null || metaFilters.Length == 0)
				return true;
			IDictionary<string, string> metadata = template.GetMetaData() ?? new Dictionary<string, string>();
			foreach (IDictionary<string, string> filter in metaFilters)
			{
				bool match = true;
				foreach (KeyValuePair<string, string> pair in filter)
				{
					string value;
					if (!metadata.TryGetValue(pair.Key, out value) || value != pair.Value)
					{
						match = false;
						break;
					}
				}
				if (match && !matchAll)
					return true;
				if (!match && matchAll)
					return false;
			}
			return matchAll;
		}
	}
}
