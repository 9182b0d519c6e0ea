using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// J63: the distance window the drive-distance info tool shows (frmDistanceOrTime) takes the
    /// distance in the display unit and keeps it in metres in the settings.
    /// </summary>
    [Collection("Started program")]
    public class DistanceWindowTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly RegioApplication _app;

        public DistanceWindowTests(StartedProgram started)
        {
            _app = started.App;
        }

        [Fact]
        public void ADistanceTypedInKilometres_IsKeptAsMetres_AndStaysInTheWindow()
        {
            float before = _app.Settings.InfoToolDriveDistance;
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmDistanceOrTime", true);
            try
            {
                using (Form window = (Form)Activator.CreateInstance(type, Any, null, new object[] { true }, null))
                {
                    NumericUpDown box = window.Controls.OfType<NumericUpDown>().Single();
                    box.Value = 2.5m;
                    Assert.Equal(2500f, _app.Settings.InfoToolDriveDistance);
                    Assert.Equal(2.5m, box.Value);
                }
            }
            finally
            {
                _app.Settings.InfoToolDriveDistance = before;
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }

        // J63: with the radius window open, a new drive time (as the info tools' settings dialog writes it)
        // leaves the radius as it is; the window took the minutes as its radius.
        [Fact]
        public void RadiusWindow_KeepsTheRadius_WhenTheDriveTimeChanges()
        {
            float radius = _app.Settings.InfoToolRadius, time = _app.Settings.InfoToolDriveTime;
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmDistanceOrTime", true);
            try
            {
                _app.Settings.InfoToolRadius = 1200;
                using (Form window = (Form)Activator.CreateInstance(type, Any, null, new object[] { false }, null))
                {
                    type.GetProperty("IsRadius").SetValue(window, true);
                    _app.Settings.InfoToolDriveTime = time + 5;
                    Assert.Equal(1200f, _app.Settings.InfoToolRadius);
                }
            }
            finally
            {
                _app.Settings.InfoToolRadius = radius;
                _app.Settings.InfoToolDriveTime = time;
            }
        }

        // J63: with the radius window open, a new display unit (as the options write it) shows the
        // radius and its unit in that unit, so a value typed then is read in the unit shown.
        [Fact]
        public void RadiusWindow_ShowsTheRadiusInANewDisplayUnit()
        {
            float radius = _app.Settings.InfoToolRadius;
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmDistanceOrTime", true);
            try
            {
                _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Kilometer;
                _app.Settings.InfoToolRadius = 2500;
                using (Form window = (Form)Activator.CreateInstance(type, Any, null, new object[] { false }, null))
                {
                    type.GetProperty("IsRadius").SetValue(window, true);
                    _app.Settings.DistanceDisplayUnits = GeoLengthUnit.Meter;
                    Assert.Equal(2500m, window.Controls.OfType<NumericUpDown>().Single().Value);
                    Assert.Equal(2500f, _app.Settings.InfoToolRadius);
                }
            }
            finally
            {
                _app.Settings.DistanceDisplayUnits = unit;
                _app.Settings.InfoToolRadius = radius;
            }
        }

        // J52: the radius window of the info tools shows its unit label whole.
        [Fact]
        public void RadiusWindow_ShowsItsUnitWhole()
        {
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmDistanceOrTime", true);
            using (Form window = (Form)Activator.CreateInstance(type, Any, null, new object[] { false }, null))
            {
                type.GetProperty("IsRadius").SetValue(window, true);
                window.Show();
                Application.DoEvents();
                // the auto-sized label measures its text a few pixels narrower than TextRenderer does
                Assert.Empty(Workable.Problems(window).Where(p => p.Contains(" outside ")));
                // its largest value, with its decimals, lies before the spin buttons
                NumericUpDown box = window.Controls.OfType<NumericUpDown>().Single();
                box.Value = box.Maximum;
                TextBox text = box.Controls.OfType<TextBox>().Single();
                Control spin = box.Controls.Cast<Control>().Single(c => c != text);
                Point last = text.GetPositionFromCharIndex(text.TextLength - 1);
                Assert.True(last.X + TextRenderer.MeasureText("0", text.Font).Width <= spin.Left + 2, text.Text + " ends at " + last.X + ", spin buttons at " + spin.Left);
            }
        }

        // J66: the info tools' settings dialog (frmInfoToolSettings) shows the radius in the distance display unit, as
        // the ribbon captions do, and hands it back in metres (it showed the metres with no unit)
        [Fact]
        public void Radius_IsShownAndTypedInTheDisplayUnit()
        {
            InfoToolSettings(GeoLengthUnit.Kilometer, (dialog, type) =>
            {
                NumericUpDown radius = dialog.Controls.OfType<NumericUpDown>().First();
                type.GetProperty("Radius").SetValue(dialog, 10f);
                Assert.Equal(0.01m, radius.Value);
                radius.Value = 2.5m;
                Assert.Equal(2500f, (float)type.GetProperty("Radius").GetValue(dialog));
            });
        }

        // J66: OK with nothing typed changed the stored distances through the round trip metres -> miles -> metres
        // (a buffer of 800 m came back as 800.0001 m)
        [Fact]
        public void ABufferLeftAsItWas_ComesBackInTheSameMetres()
        {
            InfoToolSettings(GeoLengthUnit.Mile, (dialog, type) =>
            {
                type.GetProperty("Buffer").SetValue(dialog, 800f);
                Assert.Equal(800f, (float)type.GetProperty("Buffer").GetValue(dialog));
            });
        }

        // J66: the labels, with their units, lay over the boxes and were cut at the dialog's right edge
        [Fact]
        public void TheLabelsAndBoxes_LieWholeInTheDialog_NoneOverAnother()
        {
            InfoToolSettings(GeoLengthUnit.Mile, (dialog, type) =>
            {
                Control[] all = dialog.Controls.Cast<Control>().ToArray();
                foreach (Control c in all)
                {
                    Assert.True(dialog.ClientRectangle.Contains(c.Bounds), c.Text + " " + c.Bounds + " outside " + dialog.ClientSize);
                    Assert.Empty(all.Where(o => o != c && o.Bounds.IntersectsWith(c.Bounds)).Select(o => o.Text));
                }
            });
        }

        // The info tools' settings dialog made with the display unit; the unit is set back after check.
        void InfoToolSettings(GeoLengthUnit displayUnit, Action<Form, Type> check)
        {
            GeoLengthUnit unit = _app.Settings.DistanceDisplayUnits;
            _app.Settings.DistanceDisplayUnits = displayUnit;
            Type type = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.frmInfoToolSettings", true);
            try
            {
                using (Form dialog = (Form)Activator.CreateInstance(type, Any, null, new object[0], null))
                    check(dialog, type);
            }
            finally
            {
                _app.Settings.DistanceDisplayUnits = unit;
            }
        }
    }
}
