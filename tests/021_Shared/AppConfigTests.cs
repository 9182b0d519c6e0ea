using System.IO;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Shared
{
    public class AppConfigTests
    {
        [Fact]
        public void Load_ReadsCulturesListAndPrinterFlags()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<configuration><appSettings>" +
                    "<add key=\"AvailableCultures\" value=\"de;en;fr\" />" +
                    "<add key=\"PrinterReadAsynchronous\" value=\"True\" />" +
                    "<add key=\"PrinterReReadAsynchronous\" value=\"no\" />" +
                    "</appSettings></configuration>");
                Assert.True(AppConfig.Load(file));
                Assert.Equal(new[] { "de", "en", "fr" }, AppConfig.AvailableCultures);
                Assert.True(AppConfig.PrinterReadAsynchronous);
                Assert.False(AppConfig.PrinterReReadAsynchronous);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
