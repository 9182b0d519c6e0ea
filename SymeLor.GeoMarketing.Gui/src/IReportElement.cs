/*
 * Report parts that have an XML name and save under a parent node.
 */
using System.Xml;

namespace SymeLor.GeoMarketing.Gui
{
	public interface IReportElement
	{
		string XmlName{get;}
		void SaveToElement(XmlNode parentNode);
	}
}
