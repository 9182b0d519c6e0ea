using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Filters
{
    /// <summary>J9 in the started program: templates imported as the template explorer's drop on a map imports them.</summary>
    [Collection("Started program")]
    public class TemplateImportTests
    {
        readonly StartedProgram _started;

        public TemplateImportTests(StartedProgram started)
        {
            _started = started;
        }

        // An import filter behind its licence checks: Import goes to the code they guard, and its error is handed on.
        class BehindTheChecks : RealProxy
        {
            readonly object _filter;
            public BehindTheChecks(object filter) : base(typeof(IImportFilter)) { _filter = filter; }
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo m = _filter.GetType().GetMethod(call.MethodName == "Import" ? "ImportLicensed" : call.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, ((MethodInfo)call.MethodBase).GetParameters().Select(p => p.ParameterType).ToArray(), null);
                try
                {
                    return new ReturnMessage(m.Invoke(_filter, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
            }
        }

        // A KML file with a point, a line and a polygon gives three layers: all of them are the imported ones (the map shows them).
        [Fact]
        public void ImportTemplates_GivesEveryLayerOfAFile()
        {
            Project project = _started.App.NewProject(Path.Combine(_started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
            try
            {
                string file = Path.Combine(_started.Dir, "shops.kml");
                File.WriteAllText(file, "<kml><Document><Placemark><name>North</name><Point><coordinates>8,50</coordinates></Point></Placemark>"
                    + "<Placemark><name>Mid</name><LineString><coordinates>8,50 8.5,50.5</coordinates></LineString></Placemark>"
                    + "<Placemark><name>South</name><Polygon><outerBoundaryIs><LinearRing><coordinates>8,50 8.5,50 8,50.5 8,50</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark></Document></kml>");
                object template = Activator.CreateInstance(typeof(TemplateFile), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { new SymeLor.GeoMarketing.Backend.TemplateFile(new FileInfo(file), (IImportFilter)new BehindTheChecks(new KMLImportFilter()).GetTransparentProxy()) }, null);
                ArrayList imported = project.ImportTemplates(new ArrayList { template }, ApiTools.CreateRootFolderKey(SymeLor.GeoMarketing.Api.ProjectResourceType.Layer));
                Assert.Equal(new[] { "shops KML areas", "shops KML lines", "shops KML points" }, imported.Cast<Layer>().Select(l => l.Name).OrderBy(n => n).ToArray());
            }
            finally
            {
                _started.App.CloseProject();
            }
        }

        // J9: one dropped MIF file in projected metres, not degrees, cannot be imported; that is reported (the drop
        // handlers show the RegioApplicationException) rather than giving an empty list as if it had worked.
        [Fact]
        public void ImportTemplates_OneFileThatCannotBeImported_ReportsTheError()
        {
            Project project = _started.App.NewProject(Path.Combine(_started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
            try
            {
                string file = Path.Combine(_started.Dir, "projected.mif");
                File.WriteAllText(file, "Version 300\nCharset \"WindowsLatin1\"\nDelimiter \",\"\nColumns 1\n  Name Char(20)\nData\n\nPoint 800000 5000000\n");
                File.WriteAllText(Path.ChangeExtension(file, ".mid"), "\"North\"\n");
                object template = Activator.CreateInstance(typeof(TemplateFile), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { new SymeLor.GeoMarketing.Backend.TemplateFile(new FileInfo(file), (IImportFilter)new BehindTheChecks(new MidMifImportFilter()).GetTransparentProxy()) }, null);
                Assert.Throws<RegioApplicationException>(() => project.ImportTemplates(new ArrayList { template }, ApiTools.CreateRootFolderKey(SymeLor.GeoMarketing.Api.ProjectResourceType.Layer)));
            }
            finally
            {
                _started.App.CloseProject();
            }
        }
    }
}
