using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class CountryLayerContainer
	{
		public List<Api.TemplateFile> PostalFiles=new List<GeoMarketing.Api.TemplateFile>();
		public List<Api.TemplateFile> SpecialFiles=new List<GeoMarketing.Api.TemplateFile>();
		public List<Api.TemplateFile> AdminFiles=new List<GeoMarketing.Api.TemplateFile>();
		public string CountryCode="";
		public string Name="";
		public CountryLayerContainer(string countryCode, string name)
		{
			Name=name;
			CountryCode=countryCode;
		}
		public override string ToString()
		{
			return Name;
		}
	}
}
