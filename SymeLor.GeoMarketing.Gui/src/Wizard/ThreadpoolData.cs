/*
 * Groups meta filter dictionaries, a template folder and a saved cursor into one object passed
 * around as a unit.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class ThreadpoolData
    {
        public Dictionary<string, string>[] MetaFilters;
        public TemplateFolder Folder;
        public Cursor OldCursor;
    }
}
