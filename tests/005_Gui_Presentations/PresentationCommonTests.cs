using System;
using System.Reflection;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The common controls of the presentation editors (J19): the range bounds the toolbar
    /// offers are the ones the ranges get.
    /// </summary>
    [Collection("Started program")]
    public class PresentationCommonTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;

        public PresentationCommonTests(StartedProgram started)
        {
        }

        // Each item of the range bounds combo stands for one mode, both ways: the mode of a
        // presentation selects its item, and the user's choice of an item reports its mode.
        [Fact]
        public void RangeBoundsCombo_ShowsAndReportsTheModeOfEachItem()
        {
            Type type = Gui.GetType("SymeLor.GeoMarketing.Gui.Presentations.CommonControls.PresentationToolbar", true);
            object toolbar = Activator.CreateInstance(type, true);
            Infragistics.Win.UltraWinToolbars.ComboBoxTool combo = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)type.GetField("cbRangeMode", Any).GetValue(toolbar);
            RangeBoundsMode reported = 0;
            EventInfo changed = type.GetEvent("RangeBoundsModeChanged");
            changed.AddEventHandler(toolbar, Delegate.CreateDelegate(changed.EventHandlerType, new Recorder(m => reported = m), "Record"));

            string[] texts = { "> a", "< a", "≥ a", "≤ a", "≥ a - < b", "> a - ≤ b" };
            RangeBoundsMode[] modes = { RangeBoundsMode.GreaterA, RangeBoundsMode.SmallerA, RangeBoundsMode.GreaterEqualA,
                RangeBoundsMode.SmallerEqualA, RangeBoundsMode.GreaterEqualA_SmallerB, RangeBoundsMode.GreaterA_SmallerEqualB };
            for (int i = 0; i < modes.Length; i++)
            {
                type.GetMethod("SetRangeBoundsMode").Invoke(toolbar, new object[] { modes[i] });
                Assert.Equal(texts[i], combo.Text);
            }
            Assert.Equal((RangeBoundsMode)0, reported);

            for (int i = 0; i < modes.Length; i++)
            {
                combo.SelectedIndex = (i + 1) % modes.Length;
                combo.SelectedIndex = i;
                Assert.Equal(modes[i], reported);
            }
        }

        class Recorder
        {
            readonly Action<RangeBoundsMode> _record;
            public Recorder(Action<RangeBoundsMode> record) { _record = record; }
            public void Record(RangeBoundsMode mode) { _record(mode); }
        }
    }
}
