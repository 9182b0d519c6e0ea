/*
 * Copies one column's metadata, plus the quickinfo prefixes and suffixes and the language stored
 * on its layer, into editable fields, and writes them back on Save. Most texts come as German and
 * English pairs stored under keys ending in ":de" and ":en", and Save also copies the variant
 * matching Language into an unsuffixed key, the column name or a quickinfo entry. The caller edits
 * the fields and sets Changed, because Save returns at once while it is false. Save loads the
 * layer when it is not open locally and wraps all writes in one transaction. It saves and closes
 * the layer afterwards only if Save itself loaded it.
 */
using System.Collections.Generic;
using System.Text;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class contains the additional meta data for a resource.
    /// 
    /// Changes need to be reported using the Changed attribute and written into the resource using the Save method.
    /// </summary>
    internal class ColumnMetaDataContainer
    {
        #region attributes

        /// <summary>
        /// InternalColumnKey is the key of the layer-specific column in the project layer.
        /// </summary>
        public string InternalColumnKey;

        public string ColumnKey; // This is the key of the data for aggregation/merge. The key of the master in a DHM.
        public string ColumnDescriptionDE;
        public string ColumnDescriptionEN;
        public string ColumnNameDE;
        public string ColumnNameEN;
        public string ColumnShortNameDE;
        public string ColumnShortNameEN;
        public string ColumnAggregationMode;
        public string ColumnMatchLayerKey;

        /// <summary>
        /// Must be set to true by the code that edits the fields; Save writes nothing while it is
        /// false and never resets it.
        /// </summary>
        public bool Changed;

        #region Additional Metadata

        /// <summary>
        /// Maps each free text in the layer language to its translation in the other language; the
        /// constructor fills it from two semicolon-separated lists and Save joins it back into
        /// them.
        /// </summary>
        public Dictionary<string, string> FreeTexts;

        /// <summary>
        /// Lowercased LayerLanguage of the column's layer, or empty; only "de" and "en" select
        /// which variant Save copies into the unsuffixed key, the column name or a quickinfo.
        /// </summary>
        public string Language;

        /// <summary>
        /// True when this column's key appears among the layer's default quickinfos; Save touches
        /// the quickinfo keys only in that case.
        /// </summary>
        public bool HasDefaultQuickinfo;
        /// <summary>
        /// The four quickinfo texts are assigned only when a default quickinfo matches this column,
        /// so they stay null otherwise; Save tests them with IsNullOrEmpty.
        /// </summary>
        public string QuickinfoPrefixDE;
        public string QuickinfoPrefixEN;
        public string QuickinfoSuffixDE;
        public string QuickinfoSuffixEN;

        #endregion

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="column">The column for which metadata should be displayed.</param>
        public ColumnMetaDataContainer(Column column)
        {
            // store resource information
            InternalColumnKey = column.Key;

            // initialize the class attributes
            Changed = false;

            // Each lookup below falls back to an empty string, so these fields are never null
            // after construction.
            IDictionary<string, string> metaData = column.Metadata;

            if (metaData.ContainsKey("ColumnAggregationMode"))
                ColumnAggregationMode = metaData["ColumnAggregationMode"];
            else
                ColumnAggregationMode = "";

            if (metaData.ContainsKey("ColumnDescription:de"))
                ColumnDescriptionDE = metaData["ColumnDescription:de"];
            else
                ColumnDescriptionDE = "";

            if (metaData.ContainsKey("ColumnDescription:en"))
                ColumnDescriptionEN = metaData["ColumnDescription:en"];
            else
                ColumnDescriptionEN = "";

            if (metaData.ContainsKey("ColumnKey"))
                ColumnKey = metaData["ColumnKey"];
            else
                ColumnKey = "";

            if (metaData.ContainsKey("ColumnMatchLayerKey"))
                ColumnMatchLayerKey = metaData["ColumnMatchLayerKey"];
            else
                ColumnMatchLayerKey = "";

            if (metaData.ContainsKey("ColumnName:de"))
                ColumnNameDE = metaData["ColumnName:de"];
            else
                ColumnNameDE = "";

            if (metaData.ContainsKey("ColumnName:en"))
                ColumnNameEN = metaData["ColumnName:en"];
            else
                ColumnNameEN = "";

            if (metaData.ContainsKey("ColumnShortName:de"))
                ColumnShortNameDE = metaData["ColumnShortName:de"];
            else
                ColumnShortNameDE = "";

            if (metaData.ContainsKey("ColumnShortName:en"))
                ColumnShortNameEN = metaData["ColumnShortName:en"];
            else
                ColumnShortNameEN = "";

            HasDefaultQuickinfo = false;
            // The position i of a matching quickinfo in this array names its layer metadata keys,
            // for example index 2 gives "QIP2:de", "QIP2:en", "QIS2:de" and "QIS2:en"; Save
            // rebuilds the same keys from the same array order.
            QuickInfoDescription[] qids = column.Layer.GetDefaultQuickInfos();
            for (int i = 0; i < qids.Length; i++)
            {
                // If several quickinfos refer to this column, each match overwrites the four
                // texts, so the last match wins.
                if (qids[i].ColumnKey.Equals(column.Key))
                {
                    HasDefaultQuickinfo = true;

                    if (column.Layer.Metadata.ContainsKey("QIP" + i + ":de"))
                        QuickinfoPrefixDE = column.Layer.Metadata["QIP" + i + ":de"];
                    else
                        QuickinfoPrefixDE = "";

                    if (column.Layer.Metadata.ContainsKey("QIP" + i + ":en"))
                        QuickinfoPrefixEN = column.Layer.Metadata["QIP" + i + ":en"];
                    else
                        QuickinfoPrefixEN = "";

                    if (column.Layer.Metadata.ContainsKey("QIS" + i + ":de"))
                        QuickinfoSuffixDE = column.Layer.Metadata["QIS" + i + ":de"];
                    else
                        QuickinfoSuffixDE = "";

                    if (column.Layer.Metadata.ContainsKey("QIS" + i + ":en"))
                        QuickinfoSuffixEN = column.Layer.Metadata["QIS" + i + ":en"];
                    else
                        QuickinfoSuffixEN = "";
                }
            }

            // Lowercasing lets a stored "DE" or "En" match the "de" and "en" checks used
            // throughout.
            if (column.Layer.Metadata.ContainsKey("LayerLanguage"))
                Language = column.Layer.Metadata["LayerLanguage"].ToLower();
            else
                Language = "";

            FreeTexts = new Dictionary<string, string>();
            // Free texts are read only when both language lists exist; each list is split on
            // semicolons and the two must have the same count, otherwise FreeTexts stays empty.
            // For example "Nord;Sued" and "North;South" with Language "de" give {Nord: North,
            // Sued: South}.
            if (metaData.ContainsKey("ColumnFreeText:de") && metaData.ContainsKey("ColumnFreeText:en"))
            {
                char[] delimiter = { ';' };
                string[] names_de = metaData["ColumnFreeText:de"].Split(delimiter);
                string[] names_en = metaData["ColumnFreeText:en"].Split(delimiter);

                if(names_de.Length == names_en.Length)
                {
                    for (int i = 0; i < names_de.Length; i++)
                    {
                        // The key side follows the layer language; with neither "de" nor "en" no
                        // entry is added.
                        if (Language.Equals("de"))
                        {
                            // A repeated text keeps the translation of its last occurrence.
                            FreeTexts[names_de[i]] = names_en[i];
                        }
                        else if (Language.Equals("en"))
                        {
                            FreeTexts[names_en[i]] = names_de[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the meta data to the layer if changes were made
        /// </summary>
        public void Save(Layer layer)
        {
            // is there a change?
            if (!Changed)
                return;

            // check if layer is open and open it if not
            bool closeLayer = false;
            // closeLayer records that the layer was loaded here, so it is saved and closed after
            // the writes succeed, or only closed if they fail.
            if (!layer.IsLocalOpen)
            {
                closeLayer = true;
                layer.Project.LoadResource(layer);
            }

            // The transaction is committed at the end of the try block; on an error it is rolled
            // back and a layer opened here is closed again before the rethrow.
            try
            {
                // start a transaction
                layer.StartTransaction(GuiManager.StringTable.Get("SetMetaData"));

                // write the values from the fields to the resource
                Column column = layer.Columns[InternalColumnKey];

                // Written unconditionally, even when empty, as are ColumnKey and
                // ColumnMatchLayerKey below.
                column.Metadata["ColumnAggregationMode"] = ColumnAggregationMode;

                string desc_de = "ColumnDescription:de";
                string desc_en = "ColumnDescription:en";
                // The description pair is kept when either text is non-empty, unlike names and
                // short names, which need both; clearing removes only the two suffixed keys and
                // leaves the unsuffixed ColumnDescription as it was.
                if (!string.IsNullOrEmpty(ColumnDescriptionDE) || !string.IsNullOrEmpty(ColumnDescriptionEN))
                {
                    column.Metadata[desc_de] = ColumnDescriptionDE;
                    if (Language.Equals("de"))
                    {
                        column.Metadata["ColumnDescription"] = ColumnDescriptionDE;
                    }

                    column.Metadata[desc_en] = ColumnDescriptionEN;
                    if (Language.Equals("en"))
                    {
                        column.Metadata["ColumnDescription"] = ColumnDescriptionEN;
                    }
                }
                else
                {
                    if (column.Metadata.ContainsKey(desc_de)) column.Metadata.Remove(desc_de);
                    if (column.Metadata.ContainsKey(desc_en)) column.Metadata.Remove(desc_en);
                }

                column.Metadata["ColumnKey"] = ColumnKey;
                column.Metadata["ColumnMatchLayerKey"] = ColumnMatchLayerKey;

                string name_de = "ColumnName:de";
                string name_en = "ColumnName:en";
                // Both names must be non-empty, and the one matching Language also becomes the
                // column's Name. If either is empty, both suffixed keys are removed and Name is
                // left unchanged.
                if (!string.IsNullOrEmpty(ColumnNameDE) && !string.IsNullOrEmpty(ColumnNameEN))
                {
                    column.Metadata[name_de] = ColumnNameDE;
                    if (Language.Equals("de"))
                    {
                        column.Name = ColumnNameDE;
                    }

                    column.Metadata[name_en] = ColumnNameEN;
                    if (Language.Equals("en"))
                    {
                        column.Name = ColumnNameEN;
                    }
                }
                else
                {
                    if (column.Metadata.ContainsKey(name_de)) column.Metadata.Remove(name_de);
                    if (column.Metadata.ContainsKey(name_en)) column.Metadata.Remove(name_en);
                }

                string sname_de = "ColumnShortName:de";
                string sname_en = "ColumnShortName:en";
                // Same rule as the names, with the matching variant copied into the unsuffixed
                // ColumnShortName key.
                if (!string.IsNullOrEmpty(ColumnShortNameDE) && !string.IsNullOrEmpty(ColumnShortNameEN))
                {
                    column.Metadata[sname_de] = ColumnShortNameDE;
                    if (Language.Equals("de"))
                    {
                        column.Metadata["ColumnShortName"] = ColumnShortNameDE;
                    }

                    column.Metadata[sname_en] = ColumnShortNameEN;
                    if (Language.Equals("en"))
                    {
                        column.Metadata["ColumnShortName"] = ColumnShortNameEN;
                    }
                }
                else
                {
                    if (column.Metadata.ContainsKey(sname_de))
                        column.Metadata.Remove(sname_de);
                    if (column.Metadata.ContainsKey(sname_en))
                        column.Metadata.Remove(sname_en);
                }

                if (HasDefaultQuickinfo)
                {
                    // The quickinfos are read again from the layer so that index i yields the same
                    // QIP/QIS key numbers the constructor used.
                    QuickInfoDescription[] qids = layer.GetDefaultQuickInfos();
                    for (int i = 0; i < qids.Length; i++)
                    {
                        if (qids[i].ColumnKey.Equals(column.Key))
                        {
                            string pre_de = "QIP" + i + ":de";
                            string pre_en = "QIP" + i + ":en";
                            string suf_de = "QIS" + i + ":de";
                            string suf_en = "QIS" + i + ":en";
                            // Prefix and suffix are each written only when both languages are
                            // non-empty; the variant for Language is also set on the quickinfo
                            // entry, while removing the keys leaves the entry's Prefix or Suffix
                            // untouched.
                            if (!string.IsNullOrEmpty(QuickinfoPrefixDE) && !string.IsNullOrEmpty(QuickinfoPrefixEN))
                            {
                                layer.Metadata[pre_de] = QuickinfoPrefixDE;
                                layer.Metadata[pre_en] = QuickinfoPrefixEN;
                                if (Language.Equals("de"))
                                {
                                    qids[i].Prefix = QuickinfoPrefixDE;
                                }
                                else if (Language.Equals("en"))
                                {
                                    qids[i].Prefix = QuickinfoPrefixEN;
                                }
                            }
                            else
                            {
                                if (layer.Metadata.ContainsKey(pre_de)) layer.Metadata.Remove(pre_de);
                                if (layer.Metadata.ContainsKey(pre_en)) layer.Metadata.Remove(pre_en);
                            }

                            if (!string.IsNullOrEmpty(QuickinfoSuffixDE) && !string.IsNullOrEmpty(QuickinfoSuffixEN))
                            {
                                layer.Metadata[suf_de] = QuickinfoSuffixDE;
                                layer.Metadata[suf_en] = QuickinfoSuffixEN;
                                if (Language.Equals("de"))
                                {
                                    qids[i].Suffix = QuickinfoSuffixDE;
                                }
                                else if (Language.Equals("en"))
                                {
                                    qids[i].Suffix = QuickinfoSuffixEN;
                                }
                            }
                            else
                            {
                                if (layer.Metadata.ContainsKey(suf_de)) layer.Metadata.Remove(suf_de);
                                if (layer.Metadata.ContainsKey(suf_en)) layer.Metadata.Remove(suf_en);
                            }
                        }
                    }

                    // Runs once after the loop, so all matching entries are passed to the layer
                    // together.
                    layer.SetDefaultQuickInfos(qids);
                }
                // Free texts are never written for id, owner or alternative owner columns; their
                // stored free-text keys stay as they are.
                if (FreeTexts != null && !column.IsIdColumn && !column.IsOwnerColumn &&
                        !column.IsAlternativeOwnerColumn)
                {
                    // Write free texts to metadata
                    StringBuilder ft_de = new StringBuilder();
                    StringBuilder ft_en = new StringBuilder();
                    // Becomes true after the first entry, so each later entry is preceded by a
                    // semicolon in both lists.
                    bool first = false;
                    foreach (KeyValuePair<string, string> item in FreeTexts)
                    {
                        if (first)
                        {
                            ft_de.Append(";");
                            ft_en.Append(";");
                        }
                        else
                        {
                            first = true;
                        }
                        // This reverses the constructor's split: with Language "de", {Nord: North,
                        // Sued: South} becomes "Nord;Sued" and "North;South", and both lists keep
                        // the same order.
                        if (Language.Equals("de"))
                        {
                            ft_de.Append(item.Key);
                            ft_en.Append(item.Value);
                        }
                        else if (Language.Equals("en"))
                        {
                            ft_de.Append(item.Value);
                            ft_en.Append(item.Key);
                        }
                    }
                    string key_de = "ColumnFreeText:de";
                    string key_en = "ColumnFreeText:en";
                    // An empty FreeTexts leaves both builders empty, which removes the two
                    // free-text keys.
                    if (ft_de.Length > 0 && ft_en.Length > 0)
                    {
                        column.Metadata[key_de] = ft_de.ToString();
                        column.Metadata[key_en] = ft_en.ToString();
                    }
                    else
                    {
                        if (column.Metadata.ContainsKey(key_de)) column.Metadata.Remove(key_de);
                        if (column.Metadata.ContainsKey(key_en)) column.Metadata.Remove(key_en);
                    }
                }

                // commit the transaction
                layer.CommitTransaction();
            }
            catch
            {
                // The rollback sits in try/finally so that a layer loaded here is closed even if
                // rolling back throws; this path never calls layer.Save, and throw rethrows the
                // original exception when the rollback succeeded.
                try
                {
                    layer.RollbackTransaction();
                }
                finally
                {
                    if (closeLayer)
                        layer.Project.CloseResource(layer);
                }
                throw;
            }

            // unload and close the resource
            if (closeLayer)
            {
                // The layer is saved before CloseResource, and only when it was loaded by this
                // method.
                layer.Save();
                layer.Project.CloseResource(layer);
            }
        }
    }
}
