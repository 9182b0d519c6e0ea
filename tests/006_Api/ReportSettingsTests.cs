/*
 * Checks that report styles set through SetReportSettings come back from GetReportSettings with
 * their edited values but as separate objects. Changing a style object held by the caller
 * therefore does not reach the stored settings.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    public class ReportSettingsTests
    {
        [Fact]
        public void ReportStyles_PassThroughTheSettings_AsOwnCopies()
        {
            Settings settings = new Settings(null);
            ReportSettings edited = settings.GetReportSettings();
            edited.TocHeading1 = new RgFont(new Font("Arial", 30, FontStyle.Bold), Color.Red, Color.Transparent);
            edited.GridLine = new RgPen(Color.Green);
            edited.MapBackground = Color.Navy;
            settings.SetReportSettings(edited);

            ReportSettings stored = settings.GetReportSettings();
            Assert.Equal(30f, stored.TocHeading1.Size);
            Assert.Equal(Color.Green.ToArgb(), stored.GridLine.Color.ToArgb());
            Assert.Equal(Color.Navy, stored.MapBackground);
            // The check on DefaultSymbol, which was never edited, shows that every style is copied
            // and not only the changed ones.
            Assert.NotSame(edited.GridLine, stored.GridLine);
            Assert.NotSame(edited.DefaultSymbol, stored.DefaultSymbol);
        }
    }
}
