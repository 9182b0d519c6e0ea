/*
 * Loads a layer's metadata entries into editable fields, using an empty string for each missing
 * key, and writes them back on Save. The caller edits the fields and sets Changed; Save returns at
 * once while it is false, writes inside one transaction, and clears the flag after the commit.
 * InitializeUsingName fills fields that are still empty from the application's metadata for the
 * layer name. Clone returns a separate container for the same layer holding the current field
 * values. Save loads the layer if it is not open locally, and only in that case saves and closes
 * it afterwards.
 */
using SymeLor.GeoMarketing.Api;
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class contains the additional meta data for a resource.
    /// 
    /// Changes need to be reported using the Changed attribute and written into the resource using the Save method.
    /// </summary>
    internal class LayerMetaDataContainer : ICloneable
    {
        #region attributes
        
        /// <summary>
        /// The layer read by the constructor and written by Save; Clone passes this same reference
        /// to the copy.
        /// </summary>
        public Layer Layer;
        public string LayerKey;
        public string LayerVersion;
        public string LayerLanguage;
        public string LayerSource;
        public string LayerCountry;
        public string LayerDomain;
        public string LayerSubtype;
        public string LayerScale;
        public string LayerComment;
        public string LayerNameDE;
        public string LayerNameEN;
        public string LayerLegendNameDE;
        public string LayerLegendNameEN;

        /// <summary>
        /// Backs Changed; Save resets it to false only after a successful commit, so after a failed
        /// save the flag is still set and Save can be called again.
        /// </summary>
        private bool _ChangedLocally;
        public bool Changed
        {
            get { return _ChangedLocally; }
            set { _ChangedLocally = value; }

        }

        #endregion


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="layer">The layer for which metadata should be displayed.</param>
        public LayerMetaDataContainer(Layer layer)
        {
            // store resource information
            Layer = layer;

            // initialize the class attributes
            Changed = false;

            // Every field below is non-null after construction, which InitializeUsingName relies
            // on when it compares with "".
            IDictionary<string, string> metaData = layer.Metadata;

            if (metaData.ContainsKey("LayerCountry"))
                LayerCountry = metaData["LayerCountry"];
            else
                LayerCountry = "";

            if (metaData.ContainsKey("LayerDomain"))
                LayerDomain = metaData["LayerDomain"];
            else
                LayerDomain = "";

            if (metaData.ContainsKey("LayerKey"))
                LayerKey = metaData["LayerKey"];
            else
                LayerKey = "";

            if (metaData.ContainsKey("LayerLanguage"))
                LayerLanguage = metaData["LayerLanguage"];
            else
                LayerLanguage = "";

            if (metaData.ContainsKey("LayerScale"))
                LayerScale = metaData["LayerScale"];
            else
                LayerScale = "";

            if (metaData.ContainsKey("LayerSource"))
                LayerSource = metaData["LayerSource"];
            else
                LayerSource = "";

            if (metaData.ContainsKey("LayerSubtype"))
                LayerSubtype = metaData["LayerSubtype"];
            else
                LayerSubtype = "";

            if (metaData.ContainsKey("LayerVersion"))
                LayerVersion = metaData["LayerVersion"];
            else
                LayerVersion = "";

            if (metaData.ContainsKey("LayerComment"))
                LayerComment = metaData["LayerComment"];
            else
                LayerComment = "";

            if (metaData.ContainsKey("Name:de"))
                LayerNameDE = metaData["Name:de"];
            else
                LayerNameDE = string.Empty;

            if (metaData.ContainsKey("Name:en"))
                LayerNameEN = metaData["Name:en"];
            else
                LayerNameEN = string.Empty;

            if (metaData.ContainsKey("LayerLegendName:de"))
                LayerLegendNameDE = metaData["LayerLegendName:de"];
            else
                LayerLegendNameDE = string.Empty;

            if (metaData.ContainsKey("LayerLegendName:en"))
                LayerLegendNameEN = metaData["LayerLegendName:en"];
            else
                LayerLegendNameEN = string.Empty;
        }

        /// <summary>
        /// Saves the meta data to the layer if changes were made
        /// </summary>
        public void Save()
        {
            // is there a change?
            if (!Changed)
                return;

            // check if layer is open and open it if not
            bool closeLayer = false;
            if (!Layer.IsLocalOpen)
            {
                Layer.Project.LoadResource(Layer);
                closeLayer = true;
            }

            // start a transaction
            Layer.StartTransaction(
              GuiManager.StringTable.Get("SetMetaData"));
            try
            {
                // The language that selects the Name and the unsuffixed legend name comes from the
                // stored LayerLanguage if it is non-empty, otherwise from the application culture
                // setting. It is read before LayerLanguage is written below, so it follows the
                // value stored before this save.
                string language = GuiComponentAccessor.Instance.RegioApplication.Settings.Culture;
                if (Layer.Metadata.ContainsKey("LayerLanguage") && Layer.Metadata["LayerLanguage"].ToUpper() != "")
                {
                    // Uppercased so that a stored "de" matches the "DE" checks; the culture value
                    // is not uppercased, and any value other than exactly "DE" or "EN" leaves
                    // Layer.Name and LayerLegendName untouched.
                    language = Layer.Metadata["LayerLanguage"].ToUpper();
                }

                // write the values from the fields to the resource
                if (_ChangedLocally)
                {
                    // These nine values are written even when empty, so a cleared field overwrites
                    // the stored entry with an empty string.
                    Layer.Metadata["LayerCountry"] = LayerCountry;
                    Layer.Metadata["LayerDomain"] = LayerDomain;
                    Layer.Metadata["LayerKey"] = LayerKey;
                    Layer.Metadata["LayerLanguage"] = LayerLanguage;
                    Layer.Metadata["LayerScale"] = LayerScale;
                    Layer.Metadata["LayerSource"] = LayerSource;
                    Layer.Metadata["LayerSubtype"] = LayerSubtype;
                    Layer.Metadata["LayerVersion"] = LayerVersion;
                    Layer.Metadata["LayerComment"] = LayerComment;

                    // Each language is handled on its own: a non-empty German name is stored and,
                    // for language DE, becomes the layer's Name; an empty one removes Name:de and
                    // leaves Name unchanged.
                    if (!string.IsNullOrEmpty(LayerNameDE))
                    {
                        Layer.Metadata["Name:de"] = LayerNameDE;
                        if (language.Equals("DE"))
                        {
                            Layer.Name = LayerNameDE;
                        }
                    }
                    else
                    {
                        Layer.Metadata.Remove("Name:de");
                    }

                    if (!string.IsNullOrEmpty(LayerNameEN))
                    {
                        Layer.Metadata["Name:en"] = LayerNameEN;
                        if (language.Equals("EN"))
                        {
                            Layer.Name = LayerNameEN;
                        }
                    }
                    else
                    {
                        Layer.Metadata.Remove("Name:en");
                    }

                    // The legend names follow the same rule, except that clearing the text for the
                    // current language also removes the unsuffixed LayerLegendName key.
                    if (!string.IsNullOrEmpty(LayerLegendNameDE))
                    {
                        Layer.Metadata["LayerLegendName:de"] = LayerLegendNameDE;
                        if (language.Equals("DE"))
                        {
                            Layer.Metadata["LayerLegendName"] = LayerLegendNameDE;
                        }
                    }
                    else
                    {
                        Layer.Metadata.Remove("LayerLegendName:de");
                        if (language.Equals("DE"))
                        {
                            Layer.Metadata.Remove("LayerLegendName");
                        }
                    }

                    if (!string.IsNullOrEmpty(LayerLegendNameEN))
                    {
                        Layer.Metadata["LayerLegendName:en"] = LayerLegendNameEN;
                        if (language.Equals("EN"))
                        {
                            Layer.Metadata["LayerLegendName"] = LayerLegendNameEN;
                        }
                    }
                    else
                    {
                        Layer.Metadata.Remove("LayerLegendName:en");
                        if (language.Equals("EN"))
                        {
                            Layer.Metadata.Remove("LayerLegendName");
                        }
                    }
                }
            }
            catch
            {
                // A failed write rolls back and closes a layer loaded here, without saving it,
                // before rethrowing; StartTransaction is called before the try, so it is not
                // covered by this handler.
                Layer.RollbackTransaction();
                if (closeLayer)
                    Layer.Project.CloseResource(Layer);
                throw;
            }

            // commit the transaction
            Layer.CommitTransaction();
            _ChangedLocally = false;
            if (closeLayer)
            {
                // Saving before CloseResource happens only for a layer loaded by this method.
                Layer.Save();
                Layer.Project.CloseResource(Layer);
            }
        }

        /// <summary>
        /// Fills empty metadata values from the application's layer metadata found via the layer name.
        /// Existing values are kept.
        /// </summary>
        internal void InitializeUsingName()
        {

            // read the application's meta data for the layer name
            IDictionary<string, string> metaData = Layer.Application.GetLayerMetaData(Layer.Name);

            // Each field is replaced only if it is still the empty string and the application
            // metadata has the key. LayerComment is not filled here, and Changed is not set, so
            // the caller must set it for Save to write the results.
            if (LayerSource == "" && metaData.ContainsKey("LayerSource"))
                LayerSource = metaData["LayerSource"];
            if (LayerCountry == "" && metaData.ContainsKey("LayerCountry"))
                LayerCountry = metaData["LayerCountry"];
            if (LayerDomain == "" && metaData.ContainsKey("LayerDomain"))
                LayerDomain = metaData["LayerDomain"];
            if (LayerSubtype == "" && metaData.ContainsKey("LayerSubtype"))
                LayerSubtype = metaData["LayerSubtype"];
            if (LayerScale == "" && metaData.ContainsKey("LayerScale"))
                LayerScale = metaData["LayerScale"];
            if (LayerKey == "" && metaData.ContainsKey("LayerKey"))
                LayerKey = metaData["LayerKey"];
            if (LayerLanguage == "" && metaData.ContainsKey("LayerLanguage"))
                LayerLanguage = metaData["LayerLanguage"];
            if (LayerVersion == "" && metaData.ContainsKey("LayerVersion"))
                LayerVersion = metaData["LayerVersion"];
            if (LayerNameDE == "" && metaData.ContainsKey("Name:de"))
                LayerNameDE = metaData["Name:de"];
            if (LayerNameEN == "" && metaData.ContainsKey("Name:en"))
                LayerNameEN = metaData["Name:en"];
            if (LayerLegendNameDE == "" && metaData.ContainsKey("LayerLegendName:de"))
                LayerLegendNameDE = metaData["LayerLegendName:de"];
            if (LayerLegendNameEN == "" && metaData.ContainsKey("LayerLegendName:en"))
                LayerLegendNameEN = metaData["LayerLegendName:en"];

        }

        #region ICloneable Members

        public object Clone()
        {
            // The new container rereads the layer metadata in its constructor, and the assignments
            // then overwrite every string field with this instance's current values; the copy
            // starts with Changed false.
            LayerMetaDataContainer container = new LayerMetaDataContainer(Layer);
            container.LayerKey = LayerKey;
            container.LayerVersion = LayerVersion;
            container.LayerLanguage = LayerLanguage;
            container.LayerSource = LayerSource;
            container.LayerCountry = LayerCountry;
            container.LayerDomain = LayerDomain;
            container.LayerSubtype = LayerSubtype;
            container.LayerScale = LayerScale;
            container.LayerComment = LayerComment;
            container.LayerNameDE = LayerNameDE;
            container.LayerNameEN = LayerNameEN;
            container.LayerLegendNameDE = LayerLegendNameDE;
            container.LayerLegendNameEN = LayerLegendNameEN;
            return container;
        }

        #endregion
    }
}
