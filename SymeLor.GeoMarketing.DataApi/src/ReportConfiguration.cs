/*
 * Keeps per-layer report settings as an XML string in the info layer's "ReportData" metadata.
 * ReportConfiguration parses that string when it is constructed, creating one
 * ReportTargetConfiguration per target element, and SaveSettings writes it back. Each target is
 * read by handing the shared XmlTextReader to the ReportTargetConfiguration constructor, which
 * reads the target's attributes and nested group elements up to the closing target tag, so the
 * outer loop resumes after it. On load, a stored target is dropped when its layer cannot be found
 * or the layer's current groups differ from the stored ones. GetConfiguration returns a matching
 * entry or registers a new default, and nothing persists until SaveSettings runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;
using System.IO;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// Holds the info filter and the per-target settings for one info layer. Everything is loaded
    /// in the constructor, so an instance reflects the metadata as it stood when it was created.
    /// </summary>
    class ReportConfiguration
    {
        Layer _InfoLayer = null;
        SelectionSettings _InfoFilter = null;
        /// <summary>
        /// Read from the root element's filter attribute; stays null when that attribute is absent
        /// or fails to deserialize, and SaveSettings hands whatever value it holds to the
        /// serializer.
        /// </summary>
        public SelectionSettings InfoFilter
        {
            get { return _InfoFilter; }
            set { _InfoFilter = value; }
        }
        bool _InfoFilterActive = false;
        public bool InfoFilterActive
        {
            get { return _InfoFilterActive; }
            set { _InfoFilterActive = value; }
        }
        /// <summary>
        /// Target entries in load order; lookups take the first match, and entries created by
        /// GetConfiguration are appended.
        /// </summary>
        List<ReportTargetConfiguration> _ReportLayerSettings = new List<ReportTargetConfiguration>();

        public ReportConfiguration(Layer infoLayer)
        {
            _InfoLayer = infoLayer;
            LoadSettings();
        }
        
        private void LoadSettings()
        {
            // Clearing first keeps the list from doubling if the settings are ever read again into
            // the same instance.
            _ReportLayerSettings.Clear();
            if (_InfoLayer.Metadata.ContainsKey("ReportData"))
            {
                string data = _InfoLayer.Metadata["ReportData"];
                //  "<reportconfiguration version="1.0" >
                //    <target isLocalLayer="true|false" locakLayerKey="xx" />
                //    <target isLocalLayer="true|false" projectGuid="xx" backgroundLayerKey="xx" />
                //  </reportconfiguration>

                using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data)))
                {
                    using (XmlTextReader reader = new XmlTextReader(ms))
                    {
                        // Keeps the reader from resolving DTDs or external entities referenced by
                        // the stored string.
                        reader.XmlResolver = null;
                        // Any parse error ends reading but keeps whatever was read before it, so
                        // corrupt metadata yields a partial or empty configuration instead of an
                        // exception.
                        try
                        {
                            while (reader.Read())
                            {
                                // Element names are compared in lower case, so "Target" and
                                // "target" both match; text and whitespace nodes have names that
                                // match no case and are passed over.
                                switch (reader.Name.ToLower(CultureInfo.InvariantCulture))
                                {
                                    case "reportconfiguration":
                                        // The closing tag carries the same name, so this check
                                        // keeps the end of the root element from being read as a
                                        // second root.
                                        if (reader.IsStartElement())
                                        {
                                            try
                                            {
                                                // The filter is a whole SelectionSettings XML
                                                // document stored as one attribute value; the reader
                                                // has already unescaped it, so it can be
                                                // deserialized directly.
                                                string fil = reader.GetAttribute("filter");
                                                if(fil != null)
                                                {
                                                    MemoryStream ms2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(fil));
                                                    using(ms2)
                                                    {
                                                        XmlSerializer xmls = new XmlSerializer(typeof(SelectionSettings));
                                                        _InfoFilter = (SelectionSettings)xmls.Deserialize(ms2);
                                                    }
                                                }
                                            }
                                            catch { }
                                            try
                                            {
                                                // Only the exact string "true" enables the filter; a
                                                // missing attribute gives null and so false.
                                                _InfoFilterActive = reader.GetAttribute("filteractive") == "true";
                                            }
                                            catch { }
                                        }
                                        break;
                                    case "target":
                                        if (reader.IsStartElement())
                                        {
                                            // The constructor advances this same reader through
                                            // the target's children, so when it returns, the loop
                                            // continues after the target's end tag.
                                            ReportTargetConfiguration rtc = new ReportTargetConfiguration(reader);
                                            // An entry is kept only when its layer still exists
                                            // and its groups match the layer's current
                                            // definitions; otherwise it is discarded, and
                                            // GetConfiguration later builds a default for that
                                            // layer.
                                            if(!rtc.CheckForNewSettings())
                                                _ReportLayerSettings.Add(rtc);
                                        }
                                        break;
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole ReportData string from the in-memory state and overwrites the
        /// metadata entry, adding it if it is missing.
        /// </summary>
        public void SaveSettings()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(ms, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    // Passing true writes standalone="yes" in the XML declaration.
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("reportconfiguration");
                    writer.WriteAttributeString("version", "1.0");
                    using (MemoryStream ms2 = new MemoryStream())
                    {
                        XmlSerializer xmls = new XmlSerializer(typeof(SelectionSettings));
                        // The filter is serialized as its own XML document into a separate stream
                        // and then stored as an attribute string, which the writer escapes;
                        // LoadSettings reverses this.
                        xmls.Serialize(ms2, _InfoFilter);
                        ms2.Flush();
                        byte[] buffer = ms2.ToArray();
                        string data = System.Text.Encoding.UTF8.GetString(buffer);
                        writer.WriteAttributeString("filter", data);
                        writer.WriteAttributeString("filteractive", _InfoFilterActive ? "true":"false");
                    }
                    
                    foreach (ReportTargetConfiguration rtc in _ReportLayerSettings)
                    {
                        rtc.SaveToXml(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flushing pushes the writer's buffered output into ms; without it, ToArray
                    // could return an incomplete document.
                    writer.Flush();
                    {
                        byte[] buffer = ms.ToArray();
                        string data = System.Text.Encoding.UTF8.GetString(buffer);
                        if (_InfoLayer.Metadata.ContainsKey("ReportData"))
                            _InfoLayer.Metadata["ReportData"] = data;
                        else
                            _InfoLayer.Metadata.Add("ReportData", data);
                    }
                }
            }
        }

        /// <summary>
        /// Local entries match when the layer belongs to the currently open project and the keys
        /// are equal, without comparing the project Guid. Other entries match on both project Guid
        /// and layer key. A match has its group columns rebuilt once from the live layer. Without a
        /// match, a new default entry is built from the layer and appended, so the next
        /// SaveSettings persists it. The result is never null.
        /// </summary>
        public ReportTargetConfiguration GetConfiguration(Layer targetLayer)
        {
            ReportTargetConfiguration ret = null;
            foreach (ReportTargetConfiguration rtc in _ReportLayerSettings)
            {
                if (rtc.TargetIsLocalLayer)
                {
                    if (targetLayer.Project == GuiComponentAccessor.Instance.RegioApplication.Project &&
                    targetLayer.Key == rtc.TargetLayerKey)
                    {
                        ret = rtc;
                        break;
                    }
                } else
                {
                    if (rtc.ProjectGuid.Equals(targetLayer.Project.Guid) && targetLayer.Key == rtc.TargetLayerKey)
                    {
                        ret = rtc;
                        break;
                    }
                }
            }
            if (ret == null)
            {
                ret = new ReportTargetConfiguration(targetLayer);
                _ReportLayerSettings.Add(ret);
            } else
            {
                ret.Initialize(targetLayer);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same matching rules as GetConfiguration and removes only the first match. The
        /// break right after Remove is required, because continuing a foreach over a modified List
        /// throws InvalidOperationException. A layer with no stored entry leaves the list
        /// unchanged.
        /// </summary>
        internal void RemoveSettings(Layer targetLayer)
        {
            foreach (ReportTargetConfiguration rtc in _ReportLayerSettings)
            {
                if (rtc.TargetIsLocalLayer)
                {
                    if (targetLayer.Project == GuiComponentAccessor.Instance.RegioApplication.Project &&
                    targetLayer.Key == rtc.TargetLayerKey)
                    {
                        _ReportLayerSettings.Remove(rtc);
                        break;
                    }
                }
                else
                {
                    if (rtc.ProjectGuid.Equals(targetLayer.Project.Guid) && targetLayer.Key == rtc.TargetLayerKey)
                    {
                        _ReportLayerSettings.Remove(rtc);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Report options for one target layer: which sections to show, which ungrouped columns to
    /// list, the column groups and an optional filter. It is built either from a live layer, which
    /// gives defaults, or from a stored target element.
    /// </summary>
    class ReportTargetConfiguration
    {
	    /// <summary>
	    /// new Guid() is Guid.Empty. It stays empty for projects without a Guid, or when the stored
	    /// projectGuid attribute is missing or malformed.
	    /// </summary>
	    Guid _ProjectGuid = new Guid();
	    string _TargetLayerKey = "";
	    bool _IsLocalLayer = false;
        public Guid ProjectGuid { get { return _ProjectGuid; }}
        public string TargetLayerKey { get { return _TargetLayerKey; } }
        public bool TargetIsLocalLayer { get { return _IsLocalLayer; } }
        bool _ShowMap = true;
        bool _ShowSummary = true;
        bool _ShowCharts = true;
        bool _ShowObjects = false;
        public bool ShowMap { get { return _ShowMap; } set { _ShowMap = value; } }
        public bool ShowSummary { get { return _ShowSummary; } set { _ShowSummary = value; } }
        public bool ShowCharts { get { return _ShowCharts; } set { _ShowCharts = value; } }
        public bool ShowObjects { get { return _ShowObjects; } set { _ShowObjects = value; } }
        // columns that appear in the column list
        List<string> _ListColumnKeys = new List<string>();
        /// <summary>
        /// Keys of columns listed individually, in order; they are persisted as one
        /// semicolon-separated attribute.
        /// </summary>
        public List<string> ListColumnKeys { get { return _ListColumnKeys; } }
        // Column groups
        List<ColumnGroupProperties> _GroupProperties = new List<ColumnGroupProperties>();
        public List<ColumnGroupProperties> GroupProperties { get { return _GroupProperties; } }
        // Selection to take data from, has priority over including/excluding specific column shortcuts in columns
        private SelectionSettings _Filter = null;
        public SelectionSettings Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }
        private bool _FilterActive = false;
        public bool FilterActive
        {
            get { return _FilterActive; }
            set { _FilterActive = value; }
        }

        /// <summary>
        /// The layer counts as local when its project is the application's open project, compared
        /// by reference. All four section flags keep their field defaults, and the groups come from
        /// the layer's own group definitions or the single fallback group.
        /// </summary>
        public ReportTargetConfiguration(Layer targetLayer)
        {
		    _TargetLayerKey = targetLayer.Key;
		    _IsLocalLayer = GuiComponentAccessor.Instance.RegioApplication.Project == targetLayer.Project;
		    if(targetLayer.Project.HasGuid)
		    {
			    _ProjectGuid = targetLayer.Project.Guid;
		    } else
		    {
			    _ProjectGuid = new Guid();
		    }
            GroupProperties.Clear();
            GroupProperties.AddRange(GetGroupProperties(targetLayer));

            // Columns are visited in the layer's order, so the ID column, which the else branch
            // adds when it is a non-user column or the owner column, lands at its own position in
            // that order.
            foreach (Column c in targetLayer.Columns)
            {
                // User columns other than the owner column are listed unless their group key names
                // one of this target's groups; a column whose key names no known group is still
                // listed.
                if (c.Type == LayerColumnType.User && (c != targetLayer.OwnerColumn))
                {
                    // Add only columns which are not in groups
                    if (!(c.Metadata.ContainsKey("ColumnGroupDataKey")) || !(GroupsContain(c.Metadata["ColumnGroupDataKey"])))
                    {
                        _ListColumnKeys.Add(c.Key);
                    }
                } else if (c == targetLayer.IdColumn) _ListColumnKeys.Add(c.Key); // Add ID column as first column
            }
        }
	
	    /// <summary>
	    /// Linear search by group key, relied on while the constructor decides which columns to
	    /// list individually.
	    /// </summary>
	    private bool GroupsContain(string groupKey)
        {
            foreach (ColumnGroupProperties cgp in GroupProperties)
            {
                if (cgp.GroupKey == groupKey) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a stored target element at the reader's current position. Each attribute is read
        /// in its own try block, so one bad value does not lose the rest. Flags become true only
        /// for the exact string "true", so a missing showMap, showSummary or showCharts attribute
        /// turns that flag false instead of leaving its default.
        /// </summary>
        public ReportTargetConfiguration(XmlTextReader reader)
        {
            try
            {
                _IsLocalLayer = reader.GetAttribute("isLocalLayer") == "true";
            }
            catch { }

            try
            {
                _ListColumnKeys.Clear();
                string listKeys = reader.GetAttribute("listColumnKeys");
                // A missing attribute makes Split throw on null, which is caught and leaves the
                // list empty. An empty value splits into one blank entry, which the check skips.
                // "ID;POP;AGE" gives three keys.
                string[] keys = listKeys.Split(';');
                if(keys.Length > 0 && !keys[0].Trim().Equals(""))
                    _ListColumnKeys.AddRange(keys);
            }
            catch { }

            try
            {
                // new Guid(null) or a malformed string throws and is caught, so the Guid stays
                // Guid.Empty.
                _ProjectGuid = new Guid(reader.GetAttribute("projectGuid"));
            }
            catch { }

            try
            {
                _ShowCharts = reader.GetAttribute("showCharts") == "true";
            }
            catch { }
            try
            {
                _ShowMap = reader.GetAttribute("showMap") == "true";
            }
            catch { }
            try
            {
                _ShowSummary = reader.GetAttribute("showSummary") == "true";
            }
            catch { }
            try
            {
                _ShowObjects = reader.GetAttribute("showObjects") == "true";
            }
            catch { }
            try
            {
                _FilterActive = reader.GetAttribute("filteractive") == "true";
            }
            catch { }
            try
            {
                // GetAttribute returns null for a missing attribute, so the key can become null
                // here.
                _TargetLayerKey = reader.GetAttribute("targetLayerKey");
            }
            catch { }
            try
            {
                string fil = reader.GetAttribute("filter");
                // An empty filter attribute is skipped, leaving the filter null.
                if (fil != null && !fil.Equals(""))
                {
                    MemoryStream ms2 = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(fil));
                    using (ms2)
                    {
                        XmlSerializer xmls = new XmlSerializer(typeof(SelectionSettings));
                        _Filter = (SelectionSettings)xmls.Deserialize(ms2);
                    }
                }
            }
            catch { }

            // Read-in group properties
            try
            {
                // Reading continues on the shared reader. Each group start element is parsed by
                // ColumnGroupProperties from that position, and the closing target tag ends the
                // constructor so the caller's loop resumes after it. Without that return, the loop
                // would run on and read later elements as part of this target.
                while (reader.Read())
                {
                    switch (reader.Name.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "group":
                            if (reader.IsStartElement())
                            {
                                ColumnGroupProperties cgp = new ColumnGroupProperties(reader);
                                _GroupProperties.Add(cgp);
                            }
                            break;
                        case "target":
                            if (!reader.IsStartElement()) return;
                            break;
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Writes one target element using the attribute names the reader constructor looks for,
        /// plus a version attribute that it does not read. Groups follow as child elements after
        /// all attributes, since attributes cannot be written once content has started.
        /// </summary>
        public void SaveToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("target");
            writer.WriteAttributeString("version", "1.0");
            writer.WriteAttributeString("isLocalLayer", _IsLocalLayer ? "true": "false");
            writer.WriteAttributeString("showCharts", _ShowCharts ? "true" : "false");
            writer.WriteAttributeString("showMap", _ShowMap ? "true" : "false");
            writer.WriteAttributeString("showSummary", _ShowSummary ? "true" : "false");
            writer.WriteAttributeString("showObjects", _ShowObjects ? "true" : "false");
            writer.WriteAttributeString("filteractive", _FilterActive ? "true" : "false");
            writer.WriteAttributeString("targetLayerKey", _TargetLayerKey);
            writer.WriteAttributeString("projectGuid", _ProjectGuid.ToString());
            using (MemoryStream ms2 = new MemoryStream())
            {
                XmlSerializer xmls = new XmlSerializer(typeof(SelectionSettings));
                xmls.Serialize(ms2, _Filter);
                ms2.Flush();
                byte[] buffer = ms2.ToArray();
                string data = System.Text.Encoding.UTF8.GetString(buffer);
                writer.WriteAttributeString("filter", data);
            }
            StringBuilder sb = new StringBuilder();
            // Joins the keys with ';' and no trailing separator: ["ID","POP"] gives "ID;POP". An
            // empty list gives an empty string, which loads back as no keys.
            for (int i = 0; i < _ListColumnKeys.Count; i++ )
            {
                sb.Append(_ListColumnKeys[i]);
                if (i < _ListColumnKeys.Count - 1) sb.Append(";");
            }
            writer.WriteAttributeString("listColumnKeys", sb.ToString());

            foreach (ColumnGroupProperties cgp in _GroupProperties)
            {
                // A group that fails to write is skipped, so the remaining groups and the closing
                // tag are still written.
                try
                {
                    cgp.SaveToXml(writer);
                } catch {}
            }
                
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the layer's stored group definitions. When there are none, it returns a single
        /// fallback group keyed "GroupNameOthers" that holds every non-user column with its
        /// description. Used both for new defaults and for the change check in CheckForNewSettings.
        /// </summary>
        private ColumnGroupProperties[] GetGroupProperties(Layer targetLayer)
        {
            ColumnGroupProperties[] props = ColumnGroupProperties.GetGroupProperties(targetLayer);
            if (props != null && props.Length > 0) return props;

            ColumnGroupProperties cgp = new ColumnGroupProperties(System.Drawing.Color.White, DataManager.StringTable.Get("GroupNameOthers"), "GroupNameOthers", new string[] { DataManager.StringTable.Get("GroupNameOthers") }, "");
            cgp.Layer = targetLayer;
            foreach (Column c in targetLayer.Columns)
            {
                if (c.Type != LayerColumnType.User)
                {
                    string desc = "";
                    if (c.Metadata.ContainsKey("ColumnDescription"))
                        desc = c.Metadata["ColumnDescription"];
                    cgp.AddColumn(c.Key, c.Name, desc);
                }
            }
            return new ColumnGroupProperties[] { cgp };
        }

        /// <summary>
        /// Refreshes each group's column list from the live layer, at most once per instance.
        /// GetConfiguration calls it on every lookup of a stored entry, so the flag stops repeated
        /// rebuilds. Entries created from a layer start uninitialized, so their first later lookup
        /// also rebuilds their columns.
        /// </summary>
        internal void Initialize(Layer targetLayer)
        {
            if (_Initialized) return;
            foreach (ColumnGroupProperties cgp in _GroupProperties)
            {
                cgp.ResetColumns();
                cgp.Layer = targetLayer;
                foreach (Column c in targetLayer.Columns)
                {
                    // The fallback group has no column keyed to it: it gets back every non-user
                    // column, as GetGroupProperties built it.
                    if (cgp.GroupKey == "GroupNameOthers")
                    {
                        if (c.Type != LayerColumnType.User)
                            cgp.AddColumn(c.Key, c.Name, c.Metadata.ContainsKey("ColumnDescription") ? c.Metadata["ColumnDescription"] : "");
                    }
                    else if (c.Metadata.ContainsKey("ColumnGroupDataKey"))
                    {
                        string key = c.Metadata["ColumnGroupDataKey"];
                        if (key == cgp.GroupKey)
                        {
                            string desc = "";
                            if (c.Metadata.ContainsKey("ColumnDescription"))
                                desc = c.Metadata["ColumnDescription"];
                            // A non-blank ColumnShortName replaces the column name as the label
                            // used in the group.
                            if (c.Metadata.ContainsKey("ColumnShortName") && c.Metadata["ColumnShortName"].Trim() != "")
                            {
                                cgp.AddColumn(c.Key, c.Metadata["ColumnShortName"], desc);
                            }
                            else
                            {
                                cgp.AddColumn(c.Key, c.Name, desc);
                            }
                        }
                    }
                }
            }
            _Initialized = true;
        }

        private bool _Initialized = false;

        /// <summary>
        /// Returns true when a loaded entry should be discarded. That happens when its layer is not
        /// found, either in the open project for local entries or in any available background
        /// project with the stored Guid, or when one of the layer's current groups differs from the
        /// stored ones. If several background projects share the Guid, the last one found is used.
        /// </summary>
        internal bool CheckForNewSettings()
        {
            Layer targetLayer = null;
            if (_IsLocalLayer)
            {
                targetLayer = GuiComponentAccessor.Instance.RegioApplication.Project.Layers[_TargetLayerKey];
            }
            else
            {
                foreach (BackgroundProject bp in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                {
                    if (bp.InternalProject.Guid == _ProjectGuid)
                    {
                        targetLayer = bp.Layers[_TargetLayerKey];
                    }
                }
            }
            if (targetLayer == null) return true;

            {
                    bool openedNow = false;
                    ColumnGroupProperties[] props;
                    // Any exception while opening or comparing is swallowed, and the entry is
                    // kept.
                    try
                    {
                        // A closed layer is opened just for the comparison and closed again in
                        // finally, which also runs on the early return true.
                        if (!targetLayer.IsLocalOpen)
                        {
                            targetLayer.Project.LoadResource(targetLayer);
                            openedNow = true;
                        }
                        props = GetGroupProperties(targetLayer);
                        foreach (ColumnGroupProperties cgp in props)
                        {
                            if (GroupSettingsChanged(cgp)) return true;
                        }
                    } catch {
                    } finally {
                        if (openedNow) targetLayer.Project.CloseResource(targetLayer);
                    }
                    return false; // By default no new settings, so we keep these
            }
        }

        /// <summary>
        /// Compares one current group against the stored group with the same key. Names, and
        /// descriptions element by element, must match in order. Chart and report types are
        /// compared by count and membership, so their order does not matter. A current group with
        /// no stored counterpart counts as changed, while a stored group that the layer no longer
        /// defines is not checked here.
        /// </summary>
        private bool GroupSettingsChanged(ColumnGroupProperties group)
        {
            foreach (ColumnGroupProperties cgp in _GroupProperties)
            {
                if (cgp.GroupKey == group.GroupKey)
                {
                    if (!cgp.GroupName.Equals(group.GroupName)) return true;
                    if (cgp.GroupDescription.Length != group.GroupDescription.Length) return true;
                    for (int i = 0; i < cgp.GroupDescription.Length; i++) if (!cgp.GroupDescription[i].Equals(group.GroupDescription[i])) return true;

                    if (cgp.AllowedChartTypes.Length != group.AllowedChartTypes.Length) return true;
                    foreach (ColumnGroupChartType type in cgp.AllowedChartTypes)
                    {
                        if (Array.IndexOf(group.AllowedChartTypes, type) < 0) return true;
                    }
                    if (cgp.AllowedReportTypes.Length != group.AllowedReportTypes.Length) return true;
                    foreach (ColumnGroupReportType type in cgp.AllowedReportTypes)
                    {
                        if (Array.IndexOf(group.AllowedReportTypes, type) < 0) return true;
                    }

                    if (cgp.ReportType != group.ReportType) return true;
                    return false;
                }
            }
            return true;
        }
    }
}
