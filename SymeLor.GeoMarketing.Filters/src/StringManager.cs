/*
 * Looks up strings in the assembly's FilterStrings resources and fills in any arguments given with
 * String.Format.
 */
namespace SymeLor.GeoMarketing.Filters
{
	using System;
	using System.Reflection;
	using System.Resources;

	internal class StringManager
	{
		private static ResourceManager _rm;

		private StringManager()
		{
		}

		public static string GetString(string name, params object[] args)
		{
			if (_rm == null)
				_rm = new ResourceManager("SymeLor.GeoMarketing.Filters.FilterStrings",
										  Assembly.GetExecutingAssembly());
			String s = _rm.GetString(name);
			
			// A missing key returns a fixed placeholder text instead of null.
			if(s == null)
				return "unsupported string";
				
			if (args == null || args.Length == 0)
				return s;
			else
				return String.Format(s, args);
		}
	}
}
