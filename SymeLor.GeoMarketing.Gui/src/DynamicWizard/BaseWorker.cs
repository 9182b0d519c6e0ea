using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
    /// <summary>
    /// A "helper" panel of a dynamic wizard: steps name their worker, and the wizard shows it beside the
    /// step (several steps may share one worker). The wizard tells it when it is shown and hidden.
    /// </summary>
    internal class BaseWorker : UserControl
    {
        public event EventHandler WorkerShown;

        private BaseWizard _Wizard;

        /// <summary>
        /// The wizard the worker was added to (null before AddWorker).
        /// </summary>
        public BaseWizard Wizard
        {
            get { return _Wizard; }
            set { _Wizard = value; }
        }

        public virtual void OnWorkerShown()
        {
            if (WorkerShown != null)
            {
                WorkerShown(this, EventArgs.Empty);
            }
        }

        public virtual void OnWorkerHidden()
        {
        }
    }
}
