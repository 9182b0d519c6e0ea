using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Shows the application's help file, at a topic or at its start page.
    /// </summary>
    public class HelpManager
    {
        private static readonly HelpManager _Instance = new HelpManager();

        public static HelpManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Opens the help file named by the application settings (AppConfig.HelpFileName),
        /// or the one the modal forms use, at the given topic; without a topic at its start.
        /// </summary>
        public void ShowHelp(Control owner, string topic)
        {
            string file = AppConfig.HelpFileName;
            if (string.IsNullOrEmpty(file))
                file = DefaultModalFormBase.HelpFileName;
            if (string.IsNullOrEmpty(file))
                return;
            if (string.IsNullOrEmpty(topic))
                Help.ShowHelp(owner, file);
            else
                Help.ShowHelp(owner, file, HelpNavigator.Topic, topic);
        }
    }
}
