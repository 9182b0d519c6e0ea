using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A recorded command run: the dialog settings it ran with, one key to its values, as a
    /// dialog's GetDialogSettings writes them and its Initialize reads them back.
    /// </summary>
    public class Activity
    {
        private readonly Dictionary<string, string[]> _Settings = new Dictionary<string, string[]>();

        public Activity(KeyValuePair<string, string[]>[] dialogSettings)
        {
            foreach (KeyValuePair<string, string[]> setting in dialogSettings)
                _Settings[setting.Key] = setting.Value;
        }

        public string[] this[string key]
        {
            get { return _Settings[key]; }
        }
    }
}
