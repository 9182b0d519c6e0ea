using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Xml.XPath;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
}
