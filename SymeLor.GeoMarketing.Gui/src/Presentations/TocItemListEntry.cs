/*
 * Pairs a TOC part type with its display text for the list box. ToString returns that text, and
 * the list box shows it. The type is used to match entries when saving and restoring selections.
 */
using System;

namespace SymeLor.GeoMarketing.Gui.Presentations {
    internal class TocItemListEntry {
        private TocControl.ListboxTocItemType _type = TocControl.ListboxTocItemType.Unknown;
        private string _name = "";

        public TocItemListEntry(TocControl.ListboxTocItemType type, string name) {
            _type = type;
            _name = name;
        }

        public TocControl.ListboxTocItemType Type {
            get { return _type; }
        }

        public string Name {
            get { return _name; }
        }

        public override string ToString() {
            return _name;
        }
    }
}
