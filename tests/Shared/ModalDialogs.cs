using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>Answers the modal dialogs that the program shows to the user while a call runs.</summary>
    public static class ModalDialogs
    {
        /// <summary>Runs the call and closes each modal dialog of the named form type that it shows, as its close box does; returns how many.</summary>
        public static int Close(string formType, Action call)
        {
            int closed = 0;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Modal && form.GetType().Name == formType)
                    {
                        form.Close();
                        closed++;
                        break;
                    }
            };
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Dispose();
            }
            return closed;
        }
    }
}
