using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
    /// <summary>
    /// A "helper" panel of a dynamic wizard: steps name their worker, and the wizard shows it beside the
    /// step (several steps may share one worker). The wizard tells it when it is shown and hidden.
    /// </summary>
    internal class BaseWorker : UserControl
    {
        public virtual void OnWorkerShown()
        {
        }

        public virtual void OnWorkerHidden()
        {
        }
    }
}
