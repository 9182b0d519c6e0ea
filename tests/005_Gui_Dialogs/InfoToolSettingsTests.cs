using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J66: the info tools' settings dialog (frmInfoToolSettings) shows the radius in the distance
    /// display unit, as the ribbon captions do, and hands it back in metres.
    /// </summary>
    [Collection("Started program")]
    public class InfoToolSettingsTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly RegioApplication _app;

        public InfoToolSettingsTests(StartedProgram started)
        {
            _app = started.App;
        }

        [Fact]
        public void Radius_IsShownAndTypedInTheDisplayUnit()
        {
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmInfoToolSettings", true);
            try
            {
                using (Form dialog = (Form)Activator.CreateInstance(type, Any, null, new object[0], null))
                {
                    NumericUpDown radius = dialog.Controls.OfType<NumericUpDown>().First();
                    type.GetProperty("Radius").SetValue(dialog, 10f);
                    Assert.Equal(0.01m, radius.Value);
                    radius.Value = 2.5m;
                    Assert.Equal(2500f, (float)type.GetProperty("Radius").GetValue(dialog));
                }
            }
            finally
            {
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }
    }
}
