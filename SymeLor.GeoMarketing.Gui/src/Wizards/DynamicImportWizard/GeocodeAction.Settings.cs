/*
 * Loads the handler's match configurations into the step's controls and writes them back. When the
 * step is shown, the source-column combos, the layer list and the geocoder list are refilled, then
 * the first configuration is loaded, and the second too for line layers; _Initializing is set
 * meanwhile so that UpdateDataImporter skips. UpdateDataImporter builds each configuration from
 * the controls through BuildConfiguration and stores it in the handler. CancelAfterCheckSettings
 * writes the configurations first and then checks the first one. Source combos hold an empty entry
 * at index 0, so a combo index is the schema position plus one.
 */
namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Api.Geocoding;
	using SymeLor.GeoMarketing.Api.Import;
	using SymeLor.GeoMarketing.Shared;
	using SymeLor.GeoMarketing.Gui.DynamicWizard;

	/// <summary>
	/// The settings of the step: how the rows find their position (address, coordinates, IP
	/// address or an attribute of another layer). The controls are filled from the match
	/// configurations of the handler and written back to them; the end point (second match) is
	/// used only for line layers.
	/// </summary>
	internal partial class GeocodeAction
	{
		private void GeocodeAction_ShowStep(object sender, ShowStepEventArgs e)
		{
			// The previous guard value is saved and restored instead of being cleared, so a call
			// made while another initialization is running leaves the guard set.
			bool defSet = _Initializing;
			_Initializing = true;

			// Every source column combo starts with an empty entry for "no column".
			List<string> names = new List<string>();
			names.Add("");
			foreach (SourceColumnDescription scd in _DataHandler.Source.Schema)
				names.Add(scd.Name);
			foreach (ComboBox cb in SourceColumnCombos())
			{
				cb.Items.Clear();
				cb.Items.AddRange(names.ToArray());
			}

			cbLayer.Items.Clear();
			cbLayer.Items.AddRange(GetDefaultMatchLayers());

			clbGeocoders.Items.Clear();
			// Without a geocoder API the list stays empty. The address check then reports that no
			// geocoder is selected.
			IAddressLocator[] geocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi == null
				? new IAddressLocator[0]
				: GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders();
			foreach (IAddressLocator geocoder in geocoders)
				clbGeocoders.Items.Add(new GeocoderWrapper(geocoder));

			// A missing target layer counts as not a line layer, which hides the end panel.
			bool isLine = _DataHandler.TargetLayer != null && _DataHandler.TargetLayer.Type == LayerType.Line;
			pnlEnd.Visible = isLine;

			// When no second configuration is loaded, the end combos keep no selection after
			// Items.Clear. GetSourceColumn reads that as -1.
			ShowConfiguration(_DataHandler.FirstPointConfiguration, true);
			if (isLine && _DataHandler.SecondPointConfiguration.HasValue)
				ShowConfiguration(_DataHandler.SecondPointConfiguration.Value, false);

			// Without stored geocoders, those of the default background projects are checked.
			for (int i = 0; i < clbGeocoders.Items.Count; i++)
			{
				IAddressLocator locator = ((GeocoderWrapper)clbGeocoders.Items[i]).Locator;
				// Checked geocoders come only from the first configuration. A stored non-empty
				// array checks exactly its members; a null or empty one checks the default
				// background-project geocoders.
				bool stored = _DataHandler.FirstPointConfiguration.Geocoders != null && _DataHandler.FirstPointConfiguration.Geocoders.Length > 0;
				clbGeocoders.SetItemChecked(i, stored
					? Array.IndexOf(_DataHandler.FirstPointConfiguration.Geocoders, locator) >= 0
					: IsDefaultBGProject(locator));
			}
			_Initializing = defSet;
			clbGeocoders_SelectedIndexChanged(this, EventArgs.Empty);

			// The neighbouring steps are looked up again each time the step is shown.
			PreviousStep = ((DynamicImportWizard)e.Wizard).GetPreviousStep(this);
			NextStep = ((DynamicImportWizard)e.Wizard).GetNextStep(this);
		}

		private ComboBox[] SourceColumnCombos()
		{
			// Every combo in this list, start and end alike, gets the same item list. That keeps
			// combo index = schema position + 1 for all of them.
			return new ComboBox[] { cbStartStreet, cbStartZip, cbStartCity, cbEndStreet, cbEndZip, cbEndCity,
				cbGeoStartX, cbGeoStartY, cbGeoEndX, cbGeoEndY, cbStartIP, cbEndIP, cbSourceStart, cbSourceEnd };
		}

		/// <summary>
		/// Shows one match configuration: the start controls for the first match, the end controls
		/// for the second.
		/// </summary>
		private void ShowConfiguration(MatchConfiguration config, bool start)
		{
			SelectSourceColumn(start ? cbStartStreet : cbEndStreet, config.SourceStreetColumnIndex);
			SelectSourceColumn(start ? cbStartZip : cbEndZip, config.SourcePostcodeColumnIndex);
			SelectSourceColumn(start ? cbStartCity : cbEndCity, config.SourceCityColumnIndex);
			SelectSourceColumn(start ? cbGeoStartX : cbGeoEndX, config.SourceLongitudeColumnIndex);
			SelectSourceColumn(start ? cbGeoStartY : cbGeoEndY, config.SourceLatitudeColumnIndex);
			SelectSourceColumn(start ? cbStartIP : cbEndIP, config.SourceIPColumnIndex);
			// Only the first match column is shown. Any further ones are ignored here.
			MatchColumnConfiguration? match = null;
			if (config.MatchColumns != null && config.MatchColumns.Length > 0)
				match = config.MatchColumns[0];
			SelectSourceColumn(start ? cbSourceStart : cbSourceEnd, match.HasValue ? match.Value.SourceColumnIndex : -1);
			// The end configuration sets only its source columns. Mode, qualities, geocoders and
			// match layer settings are shared controls taken from the first configuration.
			if (!start)
				return;

			// Five coordinate modes map to one radio button. BuildConfiguration writes that button
			// back as LatLon, so a LonLat configuration becomes LatLon once the step saves it; the
			// same applies to IPGeocode → IP and ExactMatch → Match.
			switch (config.MatchMode)
			{
				case ImportPositionMode.Coordinates:
				case ImportPositionMode.LatLon:
				case ImportPositionMode.LonLat:
				case ImportPositionMode.LatitudeLongitude:
				case ImportPositionMode.LongitudeLatitude:
					rbGeoData.Checked = true;
					break;
				case ImportPositionMode.IP:
				case ImportPositionMode.IPGeocode:
					rbIPAddress.Checked = true;
					break;
				case ImportPositionMode.Match:
				case ImportPositionMode.ExactMatch:
					rbMatchLayer.Checked = true;
					break;
				default:
					rbAddress.Checked = true;
					break;
			}

			// Out-of-range qualities leave the track bar unchanged; assigning them would make
			// TrackBar.Value throw.
			if (config.MinimumCityQuality >= tbCity.Minimum && config.MinimumCityQuality <= tbCity.Maximum)
				tbCity.Value = config.MinimumCityQuality;
			if (config.MinimumStreetQuality >= tbStreet.Minimum && config.MinimumStreetQuality <= tbStreet.Maximum)
				tbStreet.Value = config.MinimumStreetQuality;

			if (match.HasValue)
			{
				// No break: if several items hold the same layer (compared by reference), the last
				// one stays selected.
				for (int i = 0; i < cbLayer.Items.Count; i++)
				{
					object item = cbLayer.Items[i];
					Layer layer = item is Layer ? (Layer)item : item is DefaultLayerWrapper ? ((DefaultLayerWrapper)item).Layer : null;
					if (layer != null && layer == match.Value.Layer)
						cbLayer.SelectedIndex = i;
				}
				for (int i = 0; i < cbMatchCol.Items.Count; i++)
					if (((ColumnWrapper)cbMatchCol.Items[i]).ColumnKey == match.Value.LayerColumnKey)
						cbMatchCol.SelectedIndex = i;
				rbCompareAsText.Checked = match.Value.CompareAsText;
				rbNumeric.Checked = !match.Value.CompareAsText;
				// Clamped because NumericUpDown.Value throws outside its range: with a maximum of
				// 10, a stored 12 shows as 10.
				nudCutDigits.Value = Math.Max(nudCutDigits.Minimum, Math.Min(nudCutDigits.Maximum, match.Value.TrimmedCharacters));
				// The PO box option is only shown as checked while its check box is enabled.
				ckbUsePOBoxData.Checked = match.Value.UseAdditionalMatchings && ckbUsePOBoxData.Enabled;
				for (int i = 0; i < cbNotFoundAction.Items.Count; i++)
					if (((MatchTypeWrapper)cbNotFoundAction.Items[i]).MatchType == match.Value.MatchType)
						cbNotFoundAction.SelectedIndex = i;
			}
			else if (cbLayer.SelectedIndex < 0 && cbLayer.Items.Count > 0)
			{
				cbLayer.SelectedIndex = 0;
			}
		}

		private void SelectSourceColumn(ComboBox cb, int sourceColumnIndex)
		{
			// Index 0 is the empty entry, kept for negative or unknown indexes. Example: source
			// index 7 at schema position 2 selects entry 3.
			cb.SelectedIndex = 0;
			SourceColumnDescription[] schema = _DataHandler.Source.Schema;
			for (int i = 0; i < schema.Length; i++)
				if (sourceColumnIndex >= 0 && schema[i].Index == sourceColumnIndex)
					cb.SelectedIndex = i + 1;
		}

		/// <summary>
		/// The source column index chosen in a combo, or -1 for the empty entry.
		/// </summary>
		private int GetSourceColumn(ComboBox cb)
		{
			// SelectedIndex 0 (empty entry) and -1 (no selection) both mean no column.
			if (cb.SelectedIndex <= 0)
				return -1;
			return _DataHandler.Source.Schema[cb.SelectedIndex - 1].Index;
		}

		/// <summary>
		/// Compares as text unless the source column and the chosen layer column both hold whole
		/// numbers.
		/// </summary>
		private void SetCompareOption()
		{
			// Without a source column or a chosen layer column the current compare choice is kept.
			if (cbSourceStart.SelectedIndex <= 0 || !(cbMatchCol.SelectedItem is ColumnWrapper))
				return;

			// _SetCompareOption is true only while this method sets the two radio buttons.
			_SetCompareOption = true;
			ColumnType sourceType = _DataHandler.Source.Schema[cbSourceStart.SelectedIndex - 1].Type;
			// Example: a LongInteger source against an Integer layer column compares numerically;
			// an Integer source against a text column compares as text.
			bool numeric = (sourceType == ColumnType.Integer || sourceType == ColumnType.LongInteger)
				&& ((ColumnWrapper)cbMatchCol.SelectedItem).ColumnType == LayerColumnType.Integer;
			rbNumeric.Checked = numeric;
			rbCompareAsText.Checked = !numeric;
			_SetCompareOption = false;
		}

		/// <summary>
		/// Writes the settings of the controls to the match configurations of the handler.
		/// </summary>
		private void UpdateDataImporter()
		{
			if (_Initializing || _DataHandler == null || _DataHandler.Source == null)
				return;

			// A running match keeps its configuration: it is stopped before the new one is set.
			_DataHandler.ResetMatching();
			// MatchConfiguration is a value type, so BuildConfiguration changes a copy. The result
			// has to be assigned back to the handler.
			MatchConfiguration first = BuildConfiguration(_DataHandler.FirstPointConfiguration, true);
			_DataHandler.FirstPointConfiguration = first;
			if (pnlEnd.Visible)
			{
				// A line layer without an end configuration starts from the default one.
				MatchConfiguration second = _DataHandler.SecondPointConfiguration.HasValue
					? _DataHandler.SecondPointConfiguration.Value : MatchConfiguration.CreateDefault();
				_DataHandler.SecondPointConfiguration = BuildConfiguration(second, false);
			}
			else
			{
				_DataHandler.SecondPointConfiguration = null;
			}
		}

		private MatchConfiguration BuildConfiguration(MatchConfiguration config, bool start)
		{
			// Every source column is overwritten on each build; an empty combo entry stores -1.
			config.SourceStreetColumnIndex = GetSourceColumn(start ? cbStartStreet : cbEndStreet);
			config.SourcePostcodeColumnIndex = GetSourceColumn(start ? cbStartZip : cbEndZip);
			config.SourceCityColumnIndex = GetSourceColumn(start ? cbStartCity : cbEndCity);
			config.SourceLongitudeColumnIndex = GetSourceColumn(start ? cbGeoStartX : cbGeoEndX);
			config.SourceLatitudeColumnIndex = GetSourceColumn(start ? cbGeoStartY : cbGeoEndY);
			config.SourceIPColumnIndex = GetSourceColumn(start ? cbStartIP : cbEndIP);
			config.MinimumCityQuality = tbCity.Value;
			config.MinimumStreetQuality = tbStreet.Value;

			// Geocoders and quality limits come from shared controls, so both end points get the
			// same values.
			List<IAddressLocator> geocoders = new List<IAddressLocator>();
			foreach (object item in clbGeocoders.CheckedItems)
				geocoders.Add(((GeocoderWrapper)item).Locator);
			config.Geocoders = geocoders.ToArray();

			// If no radio button is checked, MatchMode keeps the value of the incoming
			// configuration.
			if (rbAddress.Checked)
			{
				config.MatchMode = ImportPositionMode.Geocode;
			}
			else if (rbGeoData.Checked)
			{
				config.MatchMode = ImportPositionMode.LatLon;
			}
			else if (rbIPAddress.Checked)
			{
				config.MatchMode = ImportPositionMode.IP;
				// All available IP geocoders are stored. Without a geocoder API the previous
				// IPGeocoders stay.
				if (GuiComponentAccessor.Instance.RegioApplication.GeocoderApi != null)
					config.IPGeocoders = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableIPGeocoders();
			}
			else if (rbMatchLayer.Checked)
			{
				config.MatchMode = ImportPositionMode.Match;
				Layer layer = GetSelectedLayer();
				int source = GetSourceColumn(start ? cbSourceStart : cbSourceEnd);
				// An incomplete choice stores an empty array, which CancelAfterCheckSettings
				// reports as missing match columns. In other modes MatchColumns is not touched.
				if (layer != null && source >= 0 && cbMatchCol.SelectedItem is ColumnWrapper)
				{
					MatchColumnConfiguration match = new MatchColumnConfiguration();
					match.Layer = layer;
					match.LayerColumnKey = ((ColumnWrapper)cbMatchCol.SelectedItem).ColumnKey;
					match.LayerColumnName = ((ColumnWrapper)cbMatchCol.SelectedItem).ColumnName;
					match.SourceColumnIndex = source;
					match.CompareAsText = rbCompareAsText.Checked;
					match.TrimmedCharacters = (int)nudCutDigits.Value;
					// With no not-found action selected, Exact is used.
					match.MatchType = cbNotFoundAction.SelectedItem == null ? MatchType.Exact : ((MatchTypeWrapper)cbNotFoundAction.SelectedItem).MatchType;
					match.UseAdditionalMatchings = ckbUsePOBoxData.Enabled && ckbUsePOBoxData.Checked;
					config.MatchColumns = new MatchColumnConfiguration[] { match };
				}
				else
				{
					config.MatchColumns = new MatchColumnConfiguration[0];
				}
			}
			return config;
		}

		/// <summary>
		/// Checks that the chosen way of positioning has its columns (and, for addresses, a
		/// geocoder). Returns true when the step has to stay open; the message is shown unless
		/// quiet is set.
		/// </summary>
		private bool CancelAfterCheckSettings(bool quiet)
		{
			// Writes the controls first so the check reads current values. If _Initializing is
			// set, that write is skipped and the stored configuration is checked. Only the first
			// configuration is checked.
			UpdateDataImporter();
			MatchConfiguration config = _DataHandler.FirstPointConfiguration;
			string errorKey = null;
			if (rbAddress.Checked)
			{
				// A street column alone is not enough: a city or a postcode column is needed.
				if (config.Geocoders == null || config.Geocoders.Length == 0)
					errorKey = "DynamicImportWizard_NoGeocoderSelected";
				else if (config.SourceCityColumnIndex < 0 && config.SourcePostcodeColumnIndex < 0)
					errorKey = "DynamicImportWizard_NoAddressColumns";
			}
			else if (rbGeoData.Checked)
			{
				if (config.SourceLatitudeColumnIndex < 0 || config.SourceLongitudeColumnIndex < 0)
					errorKey = "DynamicImportWizard_NoCoordinateColumns";
			}
			else if (rbIPAddress.Checked)
			{
				if (config.SourceIPColumnIndex < 0)
					errorKey = "DynamicImportWizard_NoIPColumn";
			}
			else if (rbMatchLayer.Checked)
			{
				if (config.MatchColumns == null || config.MatchColumns.Length == 0)
					errorKey = "DynamicImportWizard_NoMatchColumns";
			}

			// False lets the wizard leave the step.
			if (errorKey == null)
				return false;
			if (!quiet)
				GuiMessages.ShowError(GuiManager.StringTable.Get(errorKey));
			return true;
		}

		/// <summary>
		/// Shows a geocoder by its name in the list.
		/// </summary>
		private class GeocoderWrapper
		{
			public readonly IAddressLocator Locator;

			public GeocoderWrapper(IAddressLocator locator)
			{
				Locator = locator;
			}

			public override string ToString()
			{
				return Locator.Name;
			}
		}
	}
}
