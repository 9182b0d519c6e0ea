using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Opens the program's help file: at a topic, or at its contents when no topic is given.
    /// </summary>
    internal class HelpManager
    {
        private static readonly HelpManager _Instance = new HelpManager();

        public static HelpManager Instance
        {
            get { return _Instance; }
        }

        public void ShowHelp(Control parent, string topic)
        {
            if (string.IsNullOrEmpty(topic))
                Help.ShowHelp(parent, RegioApplication.HelpFile);
            else
                Help.ShowHelp(parent, RegioApplication.HelpFile, HelpNavigator.Topic, topic);
        }
    }
}
