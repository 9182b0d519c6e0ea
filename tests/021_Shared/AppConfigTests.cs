/*
 * Tests that AppConfig reads list and flag values from the appSettings of a given file and that
 * AppLog stops writing to its file once closed. Each test writes its own temporary file and
 * deletes it in a finally block, so a failed assertion leaves no file behind.
 */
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
                // The cultures value is split at ';' into three entries; "True" reads as true and
                // "no" as false.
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

        [Fact]
        public void AppLog_WriteLineAfterClose_SkipsTheFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                AppLog.OpenFile(file);
                AppLog.WriteLine("open {0}", 1);
                AppLog.Close();
                // After Close the line is not written, so the file holds only the formatted first
                // line, "open 1".
                AppLog.WriteLine("closed {0}", 2);
                Assert.Equal("open 1", File.ReadAllText(file).Trim());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
