using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>
    /// Answers the modal dialogs that the program shows to the user while a call runs: only those
    /// of the types the call expects. The program's unexpected-error dialog (ExceptionManager's),
    /// unless expected, is closed and its text kept; the call then fails with it.
    /// </summary>
    public static class ModalDialogs
    {
        const string ErrorDialog = "frmUnexpectedException";
        // The dialog types the running calls answer; the error dialogs met and the texts of those no call claimed yet.
        static readonly List<string> Answering = new List<string>();
        static readonly HashSet<Form> ErrorDialogs = new HashSet<Form>();
        static readonly List<string> Errors = new List<string>();
        // When each modal dialog that no call answers was first seen: one left open a while is closed as an error, so no run hangs on it.
        static readonly Dictionary<Form, DateTime> Unanswered = new Dictionary<Form, DateTime>();

        /// <summary>Runs the call and closes each modal dialog of the named form type that it shows, as its close box does; returns how many.</summary>
        public static int Close(string formType, Action call)
        {
            return Answer(call, new Dictionary<string, Action<Form>> { { formType, form => form.Close() } });
        }

        /// <summary>Runs the call and answers each modal dialog it shows of a type named in answers, once, with its answer; returns how many.</summary>
        public static int Answer(Action call, IDictionary<string, Action<Form>> answers)
        {
            int answered = 0, errors = Errors.Count;
            HashSet<Form> seen = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Action<Form> answer;
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (form.Modal && answers.TryGetValue(form.GetType().Name, out answer) && seen.Add(form))
                    {
                        answer(form);
                        answered++;
                        break;
                    }
                CloseErrorDialogs();
            };
            Answering.AddRange(answers.Keys);
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Dispose();
                foreach (string type in answers.Keys)
                    Answering.Remove(type);
                FailOnErrors(errors);
            }
            return answered;
        }

        /// <summary>
        /// Runs the call and does each step on its dialog when that dialog is the topmost modal one, in order,
        /// and the step before's dialog is still open or its ShowDialog has returned (Mono drops a closed
        /// dialog from the open forms while its modal loop still runs timers and BeginInvokes);
        /// a failing step or another dialog closes the open dialogs and fails the test.
        /// </summary>
        public static void Answer(Action call, params Tuple<string, Action<Form>>[] steps)
        {
            int next = 0;
            Exception failed = null;
            Form last = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form[] modal = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray();
                if (failed == null && next == steps.Length && modal.Length > 0)
                    failed = new Exception("unexpected dialog " + modal.Last().GetType().Name + ": " + modal.Last().Text);
                if (failed != null)
                    foreach (Form f in modal) f.Close();
                else if (next < steps.Length && modal.Length > 0 && modal.Last().GetType().Name == steps[next].Item1
                    && (last == null || !last.Modal || Application.OpenForms.Cast<Form>().Contains(last)))
                {
                    Action<Form> step = steps[next++].Item2;
                    Form top = last = modal.Last();
                    top.BeginInvoke((Action)(() => { try { step(top); } catch (Exception ex) { failed = ex; } }));
                }
            };
            timer.Start();
            try { call(); } finally { timer.Dispose(); }
            if (failed != null) throw new Exception("step " + next + " failed", failed);
            Assert.Equal(steps.Length, next);
        }

        /// <summary>A step of Answer: the dialog type and what is done on it.</summary>
        public static Tuple<string, Action<Form>> On(string form, Action<Form> step) { return Tuple.Create(form, step); }

        /// <summary>
        /// Types the path into Mono's file dialog and clicks Open (Save), as the user does; false while the dialog's thread
        /// hands a picture of the folder shown to the window (clicked then, Mono's dialog waits for it forever): try again.
        /// </summary>
        public static bool Choose(FileDialog dialog, string path)
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
            object view = typeof(FileDialog).GetField("mwfFileView", Any).GetValue(dialog), thumbs = view.GetType().GetField("thumbCreator", Any).GetValue(view);
            object handing = thumbs == null ? null : thumbs.GetType().GetField("lockobject", Any).GetValue(thumbs);
            if (handing != null && !System.Threading.Monitor.TryEnter(handing))
                return false;
            try
            {
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dialog)).PerformClick();
            }
            finally
            {
                if (handing != null)
                    System.Threading.Monitor.Exit(handing);
            }
            return true;
        }

        /// <summary>Closes the unexpected-error dialogs of calls outside Answer as long as the program runs (the timer's life).</summary>
        internal static Timer WatchErrors()
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) => CloseErrorDialogs();
            timer.Start();
            return timer;
        }

        /// <summary>Fails with the texts of the unexpected-error dialogs met since the first errors.</summary>
        internal static void FailOnErrors(int first)
        {
            if (Errors.Count <= first)
                return;
            string text = string.Join(Environment.NewLine, Errors.Skip(first));
            Errors.RemoveRange(first, Errors.Count - first);
            Assert.Fail("The program showed its unexpected-error dialog: " + text);
        }

        static void CloseErrorDialogs()
        {
            if (Answering.Contains(ErrorDialog))
                return;
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                if (form.Modal && form.GetType().Name == ErrorDialog && ErrorDialogs.Add(form))
                {
                    Errors.Add(form.Controls["txtError"].Text);
                    form.Close();
                }
                else if (form.Modal && form.Visible && !Answering.Contains(form.GetType().Name))
                {
                    DateTime first;
                    if (!Unanswered.TryGetValue(form, out first))
                        Unanswered[form] = DateTime.Now;
                    else if ((DateTime.Now - first).TotalSeconds > 30)
                    {
                        Unanswered.Remove(form);
                        System.Reflection.FieldInfo text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        Errors.Add("a dialog nobody answered: " + form.GetType().Name + " \"" + form.Text + "\" " + (text == null ? "" : text.GetValue(form)));
                        form.Close();
                    }
                }
        }
    }
}
