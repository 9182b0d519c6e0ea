/*
 * A wizard step where the user picks a country and then a postal, admin or special layer template;
 * when the step is validated, the chosen template is imported into the project. When the step is
 * shown with no countries loaded, it locks the wizard, shows a wait title and description, and
 * queues a thread-pool job. That job scans the template root once for each layer domain and groups
 * the templates by upper-cased LayerCountry. The grouped result comes back to the UI thread
 * through Invoke, which fills the country combo and restores the locked UI. Choosing a country
 * refills the three layer combos, and the radio buttons decide which combo is enabled and checked.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard
{
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Gui;
    using SymeLor.GeoMarketing.Shared;
    using SymeLor.GeoMarketing.RegioControls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    internal class StartImporterFilterTargetLayer : BaseInteriorStep
    {
        private IContainer components;
        private ComboBox cbPostalLayer;
        private ComboBox cbCountry;
        private Label label1;
        private ComboBox cbAdmin;
        private ComboBox cbSpecial;
        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private RadioButton radioButton3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// radioButton1 starts checked, so the postal layer is the default choice. All three radios
        /// share rb_CheckedChanged, so each switch raises it twice, once for the button turned off
        /// and once for the one turned on, with the same result.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartImporterFilterTargetLayer));
            this.cbPostalLayer = new System.Windows.Forms.ComboBox();
            this.cbCountry = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbAdmin = new System.Windows.Forms.ComboBox();
            this.cbSpecial = new System.Windows.Forms.ComboBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // cbPostalLayer
            // 
            this.cbPostalLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPostalLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbPostalLayer, "cbPostalLayer");
            this.cbPostalLayer.Name = "cbPostalLayer";
            // 
            // cbCountry
            // 
            this.cbCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCountry.FormattingEnabled = true;
            resources.ApplyResources(this.cbCountry, "cbCountry");
            this.cbCountry.Name = "cbCountry";
            this.cbCountry.SelectedIndexChanged += new System.EventHandler(this.cbCountry_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbAdmin
            // 
            this.cbAdmin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAdmin.FormattingEnabled = true;
            resources.ApplyResources(this.cbAdmin, "cbAdmin");
            this.cbAdmin.Name = "cbAdmin";
            // 
            // cbSpecial
            // 
            this.cbSpecial.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpecial.FormattingEnabled = true;
            resources.ApplyResources(this.cbSpecial, "cbSpecial");
            this.cbSpecial.Name = "cbSpecial";
            // 
            // radioButton1
            // 
            this.radioButton1.Checked = true;
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // radioButton3
            // 
            resources.ApplyResources(this.radioButton3, "radioButton3");
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // StartImporterFilterTargetLayer
            // 
            this.Controls.Add(this.cbSpecial);
            this.Controls.Add(this.cbAdmin);
            this.Controls.Add(this.cbCountry);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbPostalLayer);
            this.Controls.Add(this.radioButton3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Name = "StartImporterFilterTargetLayer";
            this.StepDescription = "Wählen Sie das Land und die Gebietseinheit aus, auf der Sie Ihre Marktdaten analys" +
                "ieren wollen. ";
            this.StepTitle = "Auf welcher Gebietseinheit wollen Sie die Daten analysieren?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.StartImporterFilterTargetLayer_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.StartImporterFilterTargetLayer_ValidateStep);
            this.Controls.SetChildIndex(this.radioButton1, 0);
            this.Controls.SetChildIndex(this.radioButton2, 0);
            this.Controls.SetChildIndex(this.radioButton3, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbPostalLayer, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.cbCountry, 0);
            this.Controls.SetChildIndex(this.cbAdmin, 0);
            this.Controls.SetChildIndex(this.cbSpecial, 0);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// These hold the step text while the wait message is shown. InitializeTargetLayers writes
        /// them and FillTargetLayerCombos writes them back, so the two must run as a pair.
        /// </summary>
        private string _OldTitle = "";
        private string _OldDescription = "";

        public StartImporterFilterTargetLayer()
        {
            // InitStrings runs after InitializeComponent, so the string-table title and
            // description replace the fixed German text set in InitializeComponent.
            this.InitializeComponent();
            this.InitStrings();
        }

        private void InitStrings()
        {
            base.StepTitle = GuiManager.StringTable.Get("StartImporterFilterTargetLayerStepTitle");
            base.StepDescription = GuiManager.StringTable.Get("StartImporterFilterTargetLayerStepDescription");
        }

        /// <summary>
        /// Each filter holds a single LayerDomain entry, with index 0 for postal, 1 for admin and 2
        /// for special; FillCombos reads them by those indexes. The method only queues the work and
        /// returns at once, so the combos are still empty when it returns.
        /// </summary>
        private void InitializeTargetLayers()
        {
            
            // Alle Zielebenen finden

                    
            Dictionary<String, String>[] Filters = new Dictionary<String, String>[3];
            //PostalLayer Filter
            Filters[0] = new Dictionary<String, String>();
            Filters[0].Add("LayerDomain", LayerDomain.PostalLayer.ToString());
            
            //AdminLayer Filter
            Filters[1] = new Dictionary<String, String>();
            Filters[1].Add("LayerDomain", LayerDomain.AdminLayer.ToString());
            
            //SpecialLayer Filter
            Filters[2] = new Dictionary<String, String>();
            Filters[2].Add("LayerDomain", LayerDomain.SpecialLayer.ToString());

            // The current cursor travels with the work item so the UI-thread callback can put it
            // back. Disabling the parent and the wizard buttons keeps the user from leaving the
            // step or changing input while the scan runs.
            Cursor OldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            this.Parent.Enabled = false;
            this.Wizard.EnableButtons(false);

            _OldTitle = StepTitle;
            _OldDescription = StepDescription;
            this.StepDescription = GuiManager.StringTable.Get("WizardGettingLayerPleaseWait");
            this.StepTitle = GuiManager.StringTable.Get("WizardGettingLayerInformation");

            //Load all Layers in a background thread
            ThreadpoolData Data = new ThreadpoolData();
            // The cast throws InvalidCastException if the hosting wizard is not a
            // DataHandlerWizard.
            Data.Folder = ((DataHandlerWizard)this.Wizard).DataHandler.Project.Application.TemplateRoot;
            Data.MetaFilters = Filters;
            Data.OldCursor = OldCursor;
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FillCombos), Data);
        }

        /// <summary>
        /// This runs on a thread-pool thread and builds only a local dictionary; it touches no
        /// control until the Invoke at the end.
        /// </summary>
        private void FillCombos(object state)
        {
            ThreadpoolData ThreadData = (ThreadpoolData)state;
            Dictionary<String, CountryLayerContainer> LocalContainerList = new Dictionary<string, CountryLayerContainer>();

            
            ICollection<TemplateFile> Files = ThreadData.Folder.GetTemplatesRecursive(new Dictionary<string, string>[] { ThreadData.MetaFilters[0] }, false);
            foreach (TemplateFile TF in Files)
            {
                // Every pass upper-cases the key with the invariant culture, so a country stored
                // as "de" in one pass and "DE" in another shares one entry.
                String Key = TF.GetMetaData()["LayerCountry"].ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                CountryLayerContainer Container = null;
                if (LocalContainerList.ContainsKey(Key))
                {
                    Container = LocalContainerList[Key];
                }
                else
                {
                    // When CountryTable has no entry for the key, the code itself is the display
                    // value; for example, an unlisted "XX" is shown as "XX".
                    String Value = Key;
                    if (StartImporterWizard.CountryTable.Contains(Key))
                        Value = StartImporterWizard.CountryTable.Get(Key);
                    Container = new CountryLayerContainer(Key, Value);
                    LocalContainerList.Add(Key, Container);
                }
                Container.PostalFiles.Add(TF);
            }

            
            // This admin pass reuses containers made by the postal pass. A country found only
            // among admin templates still gets a container, with empty PostalFiles.
            Files = ThreadData.Folder.GetTemplatesRecursive(new Dictionary<string, string>[] { ThreadData.MetaFilters[1] }, false);
            foreach (TemplateFile TF in Files)
            {
                String Key = TF.GetMetaData()["LayerCountry"].ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                CountryLayerContainer Container = null;
                if (LocalContainerList.ContainsKey(Key))
                {
                    Container = LocalContainerList[Key];
                }
                else
                {
                    String Value = Key;
                    if (StartImporterWizard.CountryTable.Contains(Key))
                        Value = StartImporterWizard.CountryTable.Get(Key);
                    Container = new CountryLayerContainer(Key, Value);
                    LocalContainerList.Add(Key, Container);
                }
                Container.AdminFiles.Add(TF);
            }

            
            // The special pass follows the same merging, so one container per country ends up
            // holding all three lists.
            Files = ThreadData.Folder.GetTemplatesRecursive(new Dictionary<string, string>[] { ThreadData.MetaFilters[2] }, false);
            foreach (TemplateFile TF in Files)
            {
                String Key = TF.GetMetaData()["LayerCountry"].ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                CountryLayerContainer Container = null;
                if (LocalContainerList.ContainsKey(Key))
                {
                    Container = LocalContainerList[Key];
                }
                else
                {
                    String Value = Key;
                    if (StartImporterWizard.CountryTable.Contains(Key))
                        Value = StartImporterWizard.CountryTable.Get(Key);
                    Container = new CountryLayerContainer(Key, Value);
                    LocalContainerList.Add(Key, Container);
                }
                Container.SpecialFiles.Add(TF);
            }
            try
            {
                // Invoke blocks until FillTargetLayerCombos has finished on the UI thread. The
                // empty catch discards any exception from Invoke or from that call, so the worker
                // ends quietly.
                cbCountry.Invoke(new InvokeHelper(FillTargetLayerCombos), LocalContainerList, ThreadData.OldCursor);
            }
            catch { }
        }

        /// <summary>
        /// This signature matches FillTargetLayerCombos so it can be passed to Control.Invoke with
        /// the dictionary and cursor as arguments.
        /// </summary>
        private delegate void InvokeHelper(Dictionary<String, CountryLayerContainer> countries, Cursor cursor);

        private void FillTargetLayerCombos(Dictionary<String, CountryLayerContainer> countries, Cursor cursor)
        {
            // A null or empty dictionary leaves the existing country items as they are, but the
            // cursor, text and buttons below are still restored.
            if (countries != null)
            {
                if (countries.Count > 0)
                {
                    this.cbCountry.Items.Clear();
                    foreach (var item in countries.Values)
                    {
                        this.cbCountry.Items.Add(item);
                    }
                    // Setting SelectedIndex to 0 raises cbCountry_SelectedIndexChanged, which
                    // fills the three layer combos for the first country.
                    if (cbCountry.Items.Count > 0)
                        cbCountry.SelectedIndex = 0;
                }
            }
            this.Cursor = cursor;
            
            StepDescription = _OldDescription;
            StepTitle = _OldTitle;
            this.Wizard.EnableButtons(true);
            this.Parent.Enabled = true;
        }

        private void StartImporterFilterTargetLayer_ShowStep(object sender, ShowStepEventArgs e)
        {
            // Calling the radio handler directly syncs the combo enabled states with the current
            // radio choice each time the step is shown.
            this.rb_CheckedChanged(this, null);

            // The country combo is empty only before the first load or after a scan that found
            // nothing, so a scan with no results is repeated on the next show.
            if (this.cbCountry.Items.Count == 0)
            {
                this.InitializeTargetLayers();
                if (cbCountry.Items.Count > 0)
                    cbCountry.SelectedIndex = 0;
            }
        }

        private void StartImporterFilterTargetLayer_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The step is cancelled when the combo for the checked radio has no selection, for
            // example when the chosen country has no special templates and radioButton3 is
            // checked.
            if ((this.radioButton1.Checked && (this.cbPostalLayer.SelectedItem == null)) || (this.radioButton2.Checked && (this.cbAdmin.SelectedItem == null)) || (this.radioButton3.Checked && (this.cbSpecial.SelectedItem == null)))
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("MsgStartImporterNoLayerSelected"));
                e.Cancel = true;
            }
            else
            {
                bool importNeeded = true;
                DataHandlerWizard wizard = (DataHandlerWizard)this.Wizard;
                Layer importLayer = wizard.DataHandler.ImportLayer;
                TemplateFile templateFile = null;
                if (this.radioButton1.Checked)
                {
                    templateFile = (TemplateFile)this.cbPostalLayer.SelectedItem;
                }
                else if (this.radioButton2.Checked)
                {
                    templateFile = (TemplateFile)this.cbAdmin.SelectedItem;
                }
                else
                {
                    templateFile = (TemplateFile)this.cbSpecial.SelectedItem;
                }
                // Re-import is skipped only when both layer keys match. A template without
                // LayerKey compares as "", so it matches only an import layer whose key is also
                // "".
                if ((wizard.DataHandler.ImportLayer != null) && importLayer.Metadata.ContainsKey("LayerKey"))
                {
                    string currentKey = importLayer.Metadata["LayerKey"];
                    string selectedKey = "";
                    IDictionary<string, string> templateMetaData = templateFile.GetMetaData();
                    if (templateMetaData.ContainsKey("LayerKey"))
                    {
                        selectedKey = templateMetaData["LayerKey"];
                    }
                    if (currentKey.Equals(selectedKey))
                    {
                        importNeeded = false;
                    }
                }
                if (importNeeded)
                {
                    // ImportLayer is cleared before the old layer is removed. The old layer is
                    // closed and deleted only when it is open locally, and then the selected
                    // template is imported as the new ImportLayer.
                    wizard.DataHandler.ImportLayer = null;
                    if ((importLayer != null) && importLayer.IsLocalOpen)
                    {
                        importLayer.Project.CloseResource(importLayer);
                        importLayer.Project.DeleteResource(importLayer);
                    }
                    wizard.DataHandler.ImportLayer = wizard.DataHandler.Project.ImportTemplate(templateFile, null, null);
                }
            }
        }

        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            // All three combos are disabled first and then exactly one is enabled. The else branch
            // also applies when no radio is checked, which leaves cbSpecial enabled.
            this.cbAdmin.Enabled = false;
            this.cbPostalLayer.Enabled = false;
            this.cbSpecial.Enabled = false;
            if (this.radioButton1.Checked)
            {
                this.cbPostalLayer.Enabled = true;
            }
            else if (this.radioButton2.Checked)
            {
                this.cbAdmin.Enabled = true;
            }
            else
            {
                this.cbSpecial.Enabled = true;
            }
        }

        /// <summary>
        /// Choosing a country replaces all three layer lists and selects the first entry of each
        /// non-empty list. A list that is empty has no selection, and validation rejects it if its
        /// radio is the checked one.
        /// </summary>
        private void cbCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbCountry.SelectedItem != null)
            {
                CountryLayerContainer container = (CountryLayerContainer)cbCountry.SelectedItem;
                this.cbPostalLayer.Items.Clear();
                this.cbPostalLayer.Items.AddRange(container.PostalFiles.ToArray());
                this.cbAdmin.Items.Clear();
                this.cbAdmin.Items.AddRange(container.AdminFiles.ToArray());
                this.cbSpecial.Items.Clear();
                this.cbSpecial.Items.AddRange(container.SpecialFiles.ToArray());
                if (this.cbPostalLayer.Items.Count > 0)
                {
                    this.cbPostalLayer.SelectedIndex = 0;
                }
                if (this.cbAdmin.Items.Count > 0)
                {
                    this.cbAdmin.SelectedIndex = 0;
                }
                if (this.cbSpecial.Items.Count > 0)
                {
                    this.cbSpecial.SelectedIndex = 0;
                }
            }
        }
    
    
    }
}
