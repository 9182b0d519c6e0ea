using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    // Menüpunkte, die auf die ToolsCollection verweisen (Punkte, mit denen temporäre Tools aktiviert werden können):
    // diese intern verwalten, sonst verwirbelt MenuToolsManager.UpdateToolbarState() die Anzeige der Menüpunkte.
    // Ausserdem kommen die Tools da nicht mehr in MenuToolsManager selber rein, sonst rampt's bei denen
    // bei MenuToolsManager.UpdateUI().
    // Dafür brauchen wir diese Klasse, die Mechanismen bieten soll, sie ähnlich zum normalen Handling anzusprechen.
    internal class MenuToolsCollection
    {
        private Dictionary<string, DictEntry> _Dictionary = new Dictionary<string, DictEntry>();

        /// <summary>
        /// Every key starts out visible and enabled. A duplicate key in the array makes
        /// Dictionary.Add throw.
        /// </summary>
        public MenuToolsCollection(string[] ToolKeys)
        {
            for (int i = 0; i < ToolKeys.Length; i++)
            {
                _Dictionary.Add(ToolKeys[i], new DictEntry(true, true));
            }
        }

        /// <summary>
        /// Only keys passed to the constructor are known. Any other key throws KeyNotFoundException
        /// here and in the other accessors.
        /// </summary>
        public void SetToolVisible(string ToolKey, bool visible)
        {
            _Dictionary[ToolKey].Visible = visible;
        }

        public bool IsToolVisible(string ToolKey)
        {
            return _Dictionary[ToolKey].Visible;
        }

        public void EnableTool(string ToolKey, bool enable)
        {
            _Dictionary[ToolKey].Enabled = enable;
        }

        public bool IsToolEnabled(string ToolKey)
        {
            return _Dictionary[ToolKey].Enabled;
        }

        #region ==================== Inner class: DictEntry ====================
        /// <summary>
        /// This is a class rather than a struct so that setting Visible or Enabled through the
        /// dictionary indexer changes the stored entry.
        /// </summary>
        private class DictEntry
        {
            public bool Visible;
            public bool Enabled;

            public DictEntry(bool visible, bool enabled)
            {
                Visible = visible;
                Enabled = enabled;
            }
        }
        #endregion ==================== Innerclass: DictEntry ====================
    }
}
