/*
 * Pairs a PdfReport with a free-form text tag through two plain settable properties; Report stays
 * null until assigned, while Tag starts as an empty string.
 */
using System.Xml.Serialization;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    public class ReportMember
    {
        PdfReport _Report;
        public PdfReport Report
        {
            set { _Report = value; }
            get { return _Report; }
        }
        string _Tag = "";
        public string Tag
        {
            set { _Tag = value; }
            get { return _Tag; }
        }
    }
}
