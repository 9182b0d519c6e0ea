/*
 * Contract for content that writes itself into an Infragistics report section, header, footer or
 * group.
 */
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report;

namespace SymeLor.GeoMarketing.Gui
{
	public interface IPdfContent
	{
		void Materialize(ISection section);
		void Materialize(ISectionHeader header);
		void Materialize(ISectionFooter footer);
		void Materialize(IGroup group);
	}
}
