/*
 * Builds the wizard step in which the user picks a country entry, source columns for zip, city and
 * street, and a name for a new point layer, then runs the import. When the step is shown after the
 * source columns changed, InitializeTargetLayers saves the step texts, locks the wizard and queues
 * FillCombos on the thread pool. FillCombos merges the available geocoders and postcode templates
 * into one entry per country code and hands them back through Control.Invoke to FillCountryCombo,
 * which fills the country list and restores the step. On Next, the ValidateStep handler checks the
 * selection and imports either by address geocoding or by exact zip matching against a postal
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Zusammendfassung für StartGeocoderLayerAndColumns.
	/// </summary>
	internal partial class StartGeocoderLayerAndColumns : BaseInteriorStep
	{
		/// <summary>
		/// Hold the step title and description while the loading texts are shown, so that
		/// FillCountryCombo can put them back.
		/// </summary>
		private string _OldTitle = "";
		private string _OldDescription = "";
		/// <summary>
		/// Street and city quality applied to the DataHandler only for the length of the address
		/// geocoding run; its previous values are read first and written back after Execute
		/// returns.
		/// </summary>
		private int _WizStreetQuality = 65;
		private int _WizCityQuality = 50;

		/// <summary>
		/// Same signature as FillCountryCombo, so that the pool thread can pass the country entries
		/// and the saved cursor to the UI thread through cbCountries.Invoke.
		/// </summary>
		private delegate void InvokeHelper(CountryGeocoderWrapper[] geocoderwrappers, Cursor cursor);

		/// <summary>
		/// Konstruktor
		/// </summary>
		public StartGeocoderLayerAndColumns()
		{
			// InitializeStrings assigns controls and step texts, so it must run after
			// InitializeComponent has created them.
			InitializeComponent();
			InitializeStrings();
		}

		/// <summary>
		/// Runs on the UI thread and starts the asynchronous load; every control and wizard state
		/// it locks here is unlocked again only in FillCountryCombo.
		/// </summary>
		private void InitializeTargetLayers()
		{
			// Pending messages are processed before the wizard is locked, so the step finishes
			// painting first.
			Application.DoEvents();
			// Cleared so that showing the step again does not append the countries a second time.
			cbCountries.Items.Clear();
			// Only templates whose LayerDomain metadata equals Postcode pass this filter, so only
			// postcode layers can become match layers.
			Dictionary<string, string>[] metaFilters = new Dictionary<string, string>[1];
			Dictionary<string, string> metaFilter = new Dictionary<string, string>();
			metaFilter.Add(LayerMetaKeys.LayerDomain.ToString(), LayerDomain.Postcode.ToString());
			metaFilters[0] = metaFilter;
			Cursor cursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			// The parent and the wizard buttons stay disabled while the pool thread runs, so the
			// user cannot leave or validate the step with a half filled country list.
			Parent.Enabled = false;
			this.Wizard.EnableButtons(false);
			_OldTitle = this.StepTitle;
			_OldDescription = this.StepDescription;
			this.StepDescription = GuiManager.StringTable.Get("WizardGettingLayerPleaseWait");
			this.StepTitle=GuiManager.StringTable.Get("WizardGettingLayerInformation");
			ThreadpoolData tpd = new ThreadpoolData();
			// The pool thread gets the template root, filter and original cursor through
			// ThreadpoolData instead of reading them itself.
			tpd.Folder = ((DataHandlerWizard)this.Wizard).DataHandler.Project.Application.TemplateRoot;
			tpd.MetaFilters = metaFilters;
			tpd.OldCursor = cursor;
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FillCombos), tpd);
		}

		/// <summary>
		/// Runs on a thread pool thread and touches no control until the final Invoke, which blocks
		/// until FillCountryCombo has finished on the UI thread.
		/// </summary>
		private void FillCombos(object state)
		{
			ThreadpoolData tpd = (ThreadpoolData)state;
			System.Collections.Generic.Dictionary<string, string> metaFilter = tpd.MetaFilters[0];

			// Searches the template root recursively for templates that match the postcode filter.
			ICollection<TemplateFile> postalLayers = tpd.Folder.GetTemplatesRecursive(new IDictionary<string, string>[] { metaFilter }, false);
			System.Collections.Generic.Dictionary<string, CountryGeocoderWrapper> countryGeocoderWrappers = new System.Collections.Generic.Dictionary<string, CountryGeocoderWrapper>();

			//Vorhandene Geocoder verarbeiten:
			if (GuiComponentAccessor.Instance.RegioApplication.IsGeocoderPresent)
			{
				// Each geocoder becomes an entry keyed by its upper-case country code.
				IAddressLocator[] geocoders;
				geocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders();
				if (geocoders != null)
				{
					for (int i = 0; i < geocoders.Length; i++)
					{ 
						CountryGeocoderWrapper countryGeocoderWrapper = new CountryGeocoderWrapper();
						countryGeocoderWrapper.Geocoder = geocoders[i];
						countryGeocoderWrapper.CountryName = geocoders[i].Name;
						countryGeocoderWrapper.CountryCode = geocoders[i].CountryCode.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
						int counter = 0;
						string key = countryGeocoderWrapper.CountryCode;
						// A duplicate country code gets a counter suffix: two geocoders for DE are
						// stored under DE and DE(1). Only the unsuffixed key is found by the
						// template loop below, so templates are joined only to the first geocoder
						// of a code.
						while (countryGeocoderWrappers.ContainsKey(key))
						{
							counter = counter + 1;
							key = countryGeocoderWrapper.CountryCode + "(" + counter + ")";
						}
						countryGeocoderWrappers.Add(key, countryGeocoderWrapper);
					}
				}
			}

			// Each postcode template is attached to the entry for its country, and an entry
			// without a geocoder is created when none exists yet.
			foreach (TemplateFile templateFile in postalLayers)
			{
				try
				{
					// Any template whose metadata lookup throws, for example because the country
					// or subtype key is missing, is passed over by the empty catch and adds no
					// entry.
					System.Collections.Generic.IDictionary<string, string> metaData = templateFile.GetMetaData();
					string countryCode = metaData[LayerMetaKeys.LayerCountry.ToString()].ToUpper(System.Globalization.CultureInfo.InvariantCulture);;
					string key = metaData[LayerMetaKeys.LayerSubtype.ToString()];
					// int.TryParse writes 0 on failure, so a subtype that is not a number is
					// compared as 0 and not as -1.
					int subType = -1;
					int.TryParse(key, out subType);

					// The country name falls back to the code itself when
					// StartImporterWizard.CountryTable has no entry for it.
					string countryName = countryCode;
					CountryGeocoderWrapper countryGeocoderWrapper = null;
					if(StartImporterWizard.CountryTable.Contains(countryCode))
						countryName = StartImporterWizard.CountryTable.Get(countryCode);
					if (countryGeocoderWrappers.ContainsKey(countryCode))
						countryGeocoderWrapper = countryGeocoderWrappers[countryCode];
					else 
					{
						countryGeocoderWrapper = new CountryGeocoderWrapper();
						countryGeocoderWrapper.CountryCode = countryCode;
						countryGeocoderWrapper.CountryName = countryName;
						countryGeocoderWrappers.Add(countryGeocoderWrapper.CountryCode, countryGeocoderWrapper);
					}
					// The template with the highest subtype wins for each country: with subtypes 1
					// and 3 for FR, the second replaces the first, while a later 2 is ignored. The
					// first template of a country is always taken.
					if(!countryGeocoderWrapper.HasLayer || (countryGeocoderWrapper.HasLayer && countryGeocoderWrapper.SubType < subType))
					{
						countryGeocoderWrapper.BasePostalLayer = templateFile;
						countryGeocoderWrapper.SubType = subType;
					}
					
				}
				catch {} //do not fill
			}
			// The dictionary values are copied into an array so that they can travel to the UI
			// thread as a plain argument.
			CountryGeocoderWrapper[] countryWrappers = new CountryGeocoderWrapper[countryGeocoderWrappers.Values.Count];
			countryGeocoderWrappers.Values.CopyTo(countryWrappers, 0);
			cbCountries.Invoke(new InvokeHelper(FillCountryCombo), new object[] {countryWrappers, tpd.OldCursor});
		}

		/// <summary>
		/// Runs on the UI thread through Invoke and undoes everything InitializeTargetLayers
		/// locked.
		/// </summary>
		private void FillCountryCombo(CountryGeocoderWrapper[] geocoderwrappers, Cursor cursor)
		{
			if (geocoderwrappers != null && geocoderwrappers.Length > 0) 
			{
				cbCountries.Items.AddRange(geocoderwrappers);
			}
			// Selecting the first entry raises SelectedIndexChanged, which enables the column
			// lists that fit that country.
			if(cbCountries.Items.Count > 0)
				cbCountries.SelectedIndex = 0;
			this.Cursor = cursor;
			this.Parent.Enabled = true;
			this.StepDescription = _OldDescription;
			this.StepTitle = _OldTitle;
			this.Wizard.EnableButtons(true);
		}

		/// <summary>
		/// Sets the default target layer name and the step texts from the string table.
		/// </summary>
		private void InitializeStrings()
		{
			tbLayerName.Text = GuiManager.StringTable.Get("Customers");
			this.StepTitle = GuiManager.StringTable.Get("StartGeocoderLayerAndColumnsStepTitle");
			this.StepDescription = GuiManager.StringTable.Get("StartGeocoderLayerAndColumnsStepDescription");
		}

		/// <summary>
		/// The lists and the country load are rebuilt only when the DataHandler marks the matching
		/// as invalid; the flag is then cleared so that returning to this step keeps the user's
		/// choices.
		/// </summary>
		private void StartGeocoderLayerAndColumns_ShowStep(object sender, ShowStepEventArgs e)
		{
			if(((DataHandlerWizard)this.Wizard).DataHandler.MatchingInvalid)
			{
				// Each column list starts with an empty string at index 0 meaning no column; the
				// validation tells a chosen column from this entry by checking for
				// SourceColumnWrapper.
				cbCity.Items.Clear();
				cbCity.Items.Add("");
				cbCity.Items.AddRange(((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns);
				cbCity.SelectedIndex = 0;
				
				cbZip.Items.Clear();
				cbZip.Items.Add("");
				cbZip.Items.AddRange(((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns);
				cbZip.SelectedIndex = 0;

                cbStreet.Items.Clear();
                cbStreet.Items.Add("");
                cbStreet.Items.AddRange(((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns);
                cbStreet.SelectedIndex = 0;

				// Starts the asynchronous country load after the column lists are filled.
				InitializeTargetLayers();
				((DataHandlerWizard)this.Wizard).DataHandler.MatchingInvalid = false;
			}
		}

		/// <summary>
		/// Setting e.Cancel keeps the wizard on this step; it is set for a missing country, an
		/// incomplete selection, a failed import or any exception.
		/// </summary>
		private void StartGeocoderLayerAndColumns_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (cbCountries.SelectedItem == null)
			{
				e.Cancel = true;
				GuiMessages.ShowMessage(GuiManager.StringTable.Get("ImportWizard_LayerNotFound"));
				return;
			}

			try
			{
				// The step passes in two cases only: the country has a postal layer, a zip column
				// is chosen and city and street stay empty; or the country has a geocoder and all
				// three columns are chosen.
				CountryGeocoderWrapper geocoderWrapper = (CountryGeocoderWrapper)cbCountries.SelectedItem;
                
                if (!geocoderWrapper.HasLayer || (!(cbZip.SelectedItem is SourceColumnWrapper) || !(cbCity.SelectedItem is string)
                    || !(cbStreet.SelectedItem is string)))
                {
                    if (!geocoderWrapper.HasGeocoder ||
                        (!(cbZip.SelectedItem is SourceColumnWrapper) || !(cbCity.SelectedItem is SourceColumnWrapper) || !(cbStreet.SelectedItem is SourceColumnWrapper)))
                    {
                        // The message names what the country supports; a country with neither a
                        // geocoder nor a layer gets no message but is still held back.
                        if (geocoderWrapper.HasGeocoder && geocoderWrapper.HasLayer)
                            GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoColumnChosenPlzOrAll"));
                        else if (geocoderWrapper.HasGeocoder && !geocoderWrapper.HasLayer)
                            GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoColumnChosenOnlyGeocoder"));
                        else if (!geocoderWrapper.HasGeocoder && geocoderWrapper.HasLayer)
                            GuiMessages.ShowMessage(GuiManager.StringTable.Get("NoColumnChosenOnlyPlz"));
                        // Focus goes to the first list still on the empty entry, otherwise to the
                        // street list.
                        if (cbZip.SelectedItem is string)
                            cbZip.Focus();
                        else if (cbCity.SelectedItem is string)
                            cbCity.Focus();
                        else
                            cbStreet.Focus();

                        e.Cancel = true;
                        return;
                    }
                }
				// The progress display and the cancel handler are set up before the import and
				// removed again in the finally blocks of both branches.
				this.Wizard.EnableProgress();
				this.Wizard.CancelClicked += new EventHandler(Wizard_CancelClicked);
				
				string erg = "";

                // A layer made by an earlier run of this step, such as after going back, is
                // deleted before a new one is created.
                RemoveExistingTargetLayer();
				                
                //import per geocoder:
				//import per address
                if (geocoderWrapper.HasGeocoder)
					((DataHandlerWizard)this.Wizard).DataHandler.SetGeocoderProjectKey(geocoderWrapper.Geocoder);
				else
					((DataHandlerWizard)this.Wizard).DataHandler.GeocoderProjectKey = null;

                    // Address geocoding is used only when a geocoder exists and all three columns
                    // are chosen; every other selection that passed the checks above is imported
                    // by matching the zip column.
                    if (geocoderWrapper.HasGeocoder && (cbZip.SelectedItem is SourceColumnWrapper && cbCity.SelectedItem is SourceColumnWrapper 
                        && cbStreet.SelectedItem is SourceColumnWrapper))
                    {
                        ((DataHandlerWizard)this.Wizard).DataHandler.Geocoders = new IAddressLocator[1]{geocoderWrapper.Geocoder};
                        ((DataHandlerWizard)this.Wizard).DataHandler.GeocodeType = GeocodeType.Address;
                        ((DataHandlerWizard)this.Wizard).DataHandler.SourceStartCity = (SourceColumnWrapper)cbCity.SelectedItem;
                        ((DataHandlerWizard)this.Wizard).DataHandler.SourceStartZip = (SourceColumnWrapper)cbZip.SelectedItem;
                        ((DataHandlerWizard)this.Wizard).DataHandler.SourceStartStreet = (SourceColumnWrapper)cbStreet.SelectedItem;

                        ((DataHandlerWizard)this.Wizard).DataHandler.GeocodeLayer = ((DataHandlerWizard)this.Wizard).DataHandler.Project.NewLayer(tbLayerName.Text, Api.LayerType.Point, null);
                        //copy all data columns with no action
                        ImportColumnMatching[] translatedMatching = new ImportColumnMatching[((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns.Length];
                        // Every source column is copied to the new layer under its own name, with
                        // the type, action, index and number format taken from its wrapper.
                        for (int i = 0; i < ((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns.Length; i++)
                        {
                            SourceColumnWrapper wrapper = ((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns[i];
                            translatedMatching[i] = new ImportColumnMatching(wrapper.SourceColumnName, "-2147483648",
                                                                            wrapper.SourceColumnName, wrapper.ColumnType, wrapper.Action, wrapper.SourceColumnIndex, true, wrapper.NumberFormat);
                        }
                        ((DataHandlerWizard)this.Wizard).DataHandler.Matching = translatedMatching;
                        
                        // The DataHandler's own quality values are saved and swapped for the
                        // wizard values around the run, then written back.
                        try
                        {
                            int streetQuality = ((DataHandlerWizard)this.Wizard).DataHandler.StreetQuality;
                            ((DataHandlerWizard)this.Wizard).DataHandler.StreetQuality = _WizStreetQuality;
                            int cityQuality = ((DataHandlerWizard)this.Wizard).DataHandler.CityQuality;
                            ((DataHandlerWizard)this.Wizard).DataHandler.CityQuality = _WizCityQuality;
                            // Execute returns a result string that handleErrorString turns into a
                            // message and the cancel decision.
                            erg = ((DataHandlerWizard)this.Wizard).DataHandler.Execute(this.Wizard);
                            ((DataHandlerWizard)this.Wizard).DataHandler.StreetQuality = streetQuality;
                            ((DataHandlerWizard)this.Wizard).DataHandler.CityQuality = cityQuality;
                        }
                        finally
                        {
                            // Removes the progress display and the cancel handler whether Execute
                            // succeeded or threw.
                            this.Wizard.DisableProgress();
                            this.Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
                        }
                    }
                    else //import per geo id (only postalcode) or with geocoder-geoid
                    {
		    			((DataHandlerWizard)this.Wizard).DataHandler.GeocodeType = GeocodeType.Match;
                        // Ensures that DataHandler.MatchLayer is an imported copy of the chosen
                        // country's postal template before it is loaded.
                        SetNewMatchLayer();
                        ((DataHandlerWizard)this.Wizard).DataHandler.Project.LoadResource(((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer);        
                        ((DataHandlerWizard)this.Wizard).DataHandler.MatchType = LayerImportMatching.Exact;
                        // The match layer is opened only to read its id column, which becomes the
                        // overwrite target for the matched geo id; index -1 marks it as not coming
                        // from the source.
                        Column idColumn = ((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer.IdColumn;
                        ImportColumnMatching geoIdColumn = new ImportColumnMatching(idColumn.Name, idColumn.Key, idColumn.Name, idColumn.Type, ColumnImportAction.Overwrite, -1, false, null);
                        ((DataHandlerWizard)this.Wizard).DataHandler.Project.CloseResource(((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer);        
                        ((DataHandlerWizard)this.Wizard).DataHandler.LayerMatchColumn = geoIdColumn;
                        ((DataHandlerWizard)this.Wizard).DataHandler.SourceStartMatchColumn = (SourceColumnWrapper)cbZip.SelectedItem;

                        ((DataHandlerWizard)this.Wizard).DataHandler.GeocodeLayer = ((DataHandlerWizard)this.Wizard).DataHandler.Project.NewLayer(tbLayerName.Text, Api.LayerType.Point, null);

                        //copy all data columns with no action
                        ImportColumnMatching[] translatedMatching = new ImportColumnMatching[((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns.Length];
                        // Same column copy as in the address branch, so both imports carry all
                        // source columns into the new layer.
                        for (int i = 0; i < ((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns.Length; i++)
                        {
                            SourceColumnWrapper wrapper = ((DataHandlerWizard)this.Wizard).DataHandler.SourceColumns[i];
                            translatedMatching[i] = new ImportColumnMatching(wrapper.SourceColumnName, "-2147483648",
                                                                            wrapper.SourceColumnName, wrapper.ColumnType, wrapper.Action, wrapper.SourceColumnIndex, true, wrapper.NumberFormat);
                        }
                        ((DataHandlerWizard)this.Wizard).DataHandler.Matching = translatedMatching;
                        // Both branches share the same cleanup around Execute.
                        try
                        {
                            erg = ((DataHandlerWizard)this.Wizard).DataHandler.Execute(this.Wizard);
                        }
                        finally
                        {
                            this.Wizard.DisableProgress();
                            this.Wizard.CancelClicked -= new EventHandler(Wizard_CancelClicked);
                        }

                    }
                
                ((DataHandlerWizard)this.Wizard).DataHandler.MatchingInvalid = false;
				// Cancelling depends only on the result string, after MatchingInvalid has been
				// cleared.
				e.Cancel = handleErrorString(erg);		
			}
			catch(RegioApplicationException)
			{
				// A RegioApplicationException gets the resource loading message; every other
				// exception falls through to the generic message below.
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnableToLoadResource"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
			catch
			{
				MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizardUnknownError"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
		}

        /// <summary>
        /// Closes the layer first if it is open locally, then deletes it from its project.
        /// </summary>
        private void RemoveExistingTargetLayer()
        {
            if(((DataHandlerWizard)this.Wizard).DataHandler.GeocodeLayer != null)
            {
                Layer existingLayer = ((DataHandlerWizard)this.Wizard).DataHandler.GeocodeLayer;
                if(existingLayer.IsLocalOpen)
                    existingLayer.Project.CloseResource(existingLayer);
                existingLayer.Project.DeleteResource(existingLayer);
            }
        }

        /// <summary>
        /// Keeps the current match layer when its LayerKey metadata equals that of the chosen
        /// template; otherwise the template is imported as the new match layer and the old one is
        /// closed and deleted afterwards.
        /// </summary>
        private void SetNewMatchLayer()
        {
            CountryGeocoderWrapper geocoderWrapper = (CountryGeocoderWrapper)cbCountries.SelectedItem;
            if (((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer != null)
            {
                if (!geocoderWrapper.BasePostalLayer.GetMetaData()[LayerMetaKeys.LayerKey.ToString()].Equals(
                    ((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer.Metadata[LayerMetaKeys.LayerKey.ToString()]))
                {
                    // The old layer is kept in a variable so it can be deleted after the
                    // replacement has been assigned.
                    Layer oldMatch = ((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer;
                    ((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer =
                        ((DataHandlerWizard)this.Wizard).DataHandler.Project.ImportTemplate(geocoderWrapper.BasePostalLayer, null, null);
                    if (oldMatch.IsLocalOpen)
                        oldMatch.Project.CloseResource(oldMatch);
                    oldMatch.Project.DeleteResource(oldMatch);
                }
            }
            else
                ((DataHandlerWizard)this.Wizard).DataHandler.MatchLayer =
                    ((DataHandlerWizard)this.Wizard).DataHandler.Project.ImportTemplate(geocoderWrapper.BasePostalLayer, null, null);
        }

		/// <summary>
		/// Street and city need a geocoder, while zip can be used with either a geocoder or a
		/// postal layer.
		/// </summary>
		private void cbCountries_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			CountryGeocoderWrapper wrapper = (CountryGeocoderWrapper)cbCountries.SelectedItem;
			cbStreet.Enabled = wrapper.HasGeocoder;
			cbCity.Enabled = wrapper.HasGeocoder;
			cbZip.Enabled = wrapper.HasGeocoder | wrapper.HasLayer;
		}

		/// <summary>
		/// Maps a result string from DataHandler.Execute to a warning box and returns true to keep
		/// the wizard on this step.
		/// </summary>
		private bool handleErrorString(string error)
		{
			switch(error)
			{
				case "ErrorFileNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("FileDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorIllegalFileName":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_IllegalFilename"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorOpenDB":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorAccessDB":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorOpenDB"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorNoTablePresent":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_NoTables"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorNoDataPresent":
					MessageBox.Show(this, GuiManager.StringTable.Get("NoStringPresent"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorCantImportInColumn":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_CantImportInColumn"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorNoMatchCol":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoMatchCol"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorNoCols":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_NoCols"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorCancel":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorSavedImportDoesNotExist":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_SavedImportDoesNotExist"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorAccessFile":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWzrd_Msg_ErrorRead"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorInternal":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Cancel"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorConcurrency":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_Concurrency"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorXml":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_XML"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorLayerNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_LayerNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorColumnNotFound":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_ColumnNotFound"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorInvalidConfiguration":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_InvalidConfiguration"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				case "ErrorPluginInterrupt":
					MessageBox.Show(this, GuiManager.StringTable.Get("ImportWizard_PluginInterrupt"), GuiManager.StringTable.Get("ImportException"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;

				// A user interrupt holds the step without any message.
				case "ErrorUserInterrupt":
					return true;

				// Any string not listed here, including an empty result, returns false and lets
				// the wizard move on.
				default:
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Only raises the Cancelled flag on the DataHandler, and any exception while doing so is
		/// reported through GuiTools instead of escaping the event.
		/// </summary>
		private void Wizard_CancelClicked(object sender, EventArgs e)
		{ 
			try
			{
				DataHandler dataHandler = ((DataHandlerWizard)this.Wizard).DataHandler;
				dataHandler.Cancelled = true;

			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
