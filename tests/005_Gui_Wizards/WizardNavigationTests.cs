using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The wizard frame every wizard job runs in (import, shading, circles, export): steps found by
    /// their NextStep/PreviousStep names, a step's ValidateStep able to hold the wizard on its page,
    /// Back to the page shown before, and Next on the finished page closing with OK; the dynamic
    /// wizards show the worker a step names beside it.
    /// </summary>
    public class WizardNavigationTests
    {
        private static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static object New(string type) { return Activator.CreateInstance(Gui.GetType(type, true), true); }
        private static object Get(object o, string name) { return o.GetType().GetProperty(name, Any).GetValue(o); }
        private static void Set(object o, string name, object value) { o.GetType().GetProperty(name, Any).SetValue(o, value); }
        private static void Click(Form wizard, string button)
        {
            Type t = wizard.GetType();
            while (t.GetField(button, Any) == null) t = t.BaseType;
            ((Button)t.GetField(button, Any).GetValue(wizard)).PerformClick();
        }

        [Fact]
        public void Wizard_FollowsStepNames_ValidatesAndFinishes()
        {
            using (Form wizard = (Form)New("SymeLor.GeoMarketing.Gui.Wizard.BaseWizard"))
            {
                object a = New("SymeLor.GeoMarketing.Gui.Wizard.BaseInteriorStep"), b = New("SymeLor.GeoMarketing.Gui.Wizard.BaseInteriorStep"), c = New("SymeLor.GeoMarketing.Gui.Wizard.BaseExteriorStep");
                Set(a, "NextStep", "B"); Set(b, "NextStep", "C"); Set(c, "IsFinished", true);
                bool holdB = true;
                b.GetType().GetEvent("ValidateStep").AddEventHandler(b, new CancelEventHandler((s, e) => e.Cancel = holdB));
                MethodInfo add = wizard.GetType().GetMethod("AddStep", Any);
                add.Invoke(wizard, new[] { "A", a }); add.Invoke(wizard, new[] { "B", b }); add.Invoke(wizard, new[] { "C", c });
                Set(wizard, "FirstStepName", "A");
                wizard.Show();
                Assert.Same(a, Get(wizard, "CurrentStep"));
                Click(wizard, "next");
                Assert.Same(b, Get(wizard, "CurrentStep"));
                Click(wizard, "next");                       // B's validation holds the wizard
                Assert.Same(b, Get(wizard, "CurrentStep"));
                holdB = false;
                Click(wizard, "next");
                Assert.Same(c, Get(wizard, "CurrentStep"));
                Click(wizard, "back");                       // C names no previous step: back to B
                Assert.Same(b, Get(wizard, "CurrentStep"));
                Click(wizard, "next");
                Click(wizard, "next");                       // C is finished: Next closes with OK
                Assert.Equal(DialogResult.OK, wizard.DialogResult);
            }
        }

        [Fact]
        public void DynamicWizard_ShowsTheStepsWorkerBesideIt_AndMovesOneStepANext()
        {
            using (Form wizard = (Form)New("SymeLor.GeoMarketing.Gui.DynamicWizard.BaseWizard"))
            {
                object step = New("SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep");
                Control worker = (Control)New("SymeLor.GeoMarketing.Gui.DynamicWizard.BaseWorker");
                int shown = 0;
                worker.GetType().GetEvent("WorkerShown").AddEventHandler(worker, new EventHandler((s, e) => shown++));
                wizard.GetType().GetMethod("AddWorker", Any).Invoke(wizard, new object[] { "Source", worker });
                Set(step, "Worker", "Source");
                Set(step, "NextStep", "End");
                object end = New("SymeLor.GeoMarketing.Gui.DynamicWizard.BaseExteriorStep");
                Set(end, "IsFinished", true);
                object steps = Get(wizard, "Steps");
                steps.GetType().GetMethod("Add").Invoke(steps, new[] { "Start", step });
                steps.GetType().GetMethod("Add").Invoke(steps, new[] { "End", end });
                Set(wizard, "FirstStepName", "Start");
                wizard.Show();
                Assert.Same(worker, Get(step, "MyWorkerControl"));
                Assert.Same(((Control)step).Parent, worker.Parent);
                Assert.Equal(1, shown);
                Click(wizard, "next");                       // one Next moves one step: the shown step alone acts on it
                Assert.Same(end, Get(wizard, "CurrentStep"));
                Assert.NotEqual(DialogResult.OK, wizard.DialogResult);
            }
        }
    }
}
