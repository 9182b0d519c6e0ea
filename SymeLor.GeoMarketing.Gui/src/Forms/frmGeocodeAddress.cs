/*
 * Lets the user type a street plus a city or postcode, geocodes it with one chosen address locator
 * or with all of them in parallel, and keeps the best-scoring match. The match is shown as
 * coloured text and as a point on a separate virtual map built from filtered background maps, and
 * the dialog changes its height to reveal or hide that area. OK writes the match as an address
 * point into a chosen or new point layer, along with the typed and corrected address in tagged
 * text columns. Fields hold the last match and the input it came from; editing any address box
 * clears them and disables OK. The virtual map is released when the form closes.
 */
#region USED NAMESPACES
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using System.Drawing;
using System.Globalization;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;
using SymeLor.GeoMarketing.Shared;
using System.Threading.Tasks;
#endregion

namespace SymeLor.GeoMarketing.Gui.Forms
{
	/// <summary>
	/// Dialog to geocode address and to create a geoobject
	/// </summary>
    partial class frmGeocodeAddress : DefaultModalFormBase
    {
        #region CONSTRUCTOR
		/// <summary>
		/// Constructor, initializes the dialog
		/// </summary>
		/// <param name="addressLocators">AddressLocators to geocode the supported countries</param>
		/// <param name="map">map to create geoobject</param>
        public frmGeocodeAddress(IAddressLocator[] addressLocators, Map map)
        {
            // The feature check comes before InitializeComponent, so no controls are built when
            // geocoding is unavailable; the argument checks follow and use localized messages.
            if (!FeatureManager.SupportsFeature("Geocoder"))
                throw new NotSupportedException("Geocoding not supported");
            InitializeComponent();
            if (addressLocators == null || addressLocators.Length == 0)
                throw new ArgumentException(GuiManager.StringTable.Get("GeocodeAddress_GeocoderNotFound"));
            if (map == null)
                throw new ArgumentException(GuiManager.StringTable.Get("GeocodeAddress_MapNotFound"));
            // Entry 0 is the "all countries" choice, so locator i sits at combo index i + 1;
            // bValidate_Click relies on index 0 meaning every locator.
            cbCountries.Items.Add(GuiManager.StringTable.Get("GeocodeAddress_AllCountriesSlow"));
            foreach (IAddressLocator al in addressLocators)
            {
                cbCountries.Items.Add(al);
            }
            cbCountries.SelectedIndex = 0;
            _locators = addressLocators;
            _map = map;
            // Reset clears the boxes, collapses the result area and gives _position its empty
            // value with quality 0, which bValidate_Click and ShowResult read.
            Reset();
            cbLayer.Items.Add(GuiManager.StringTable.Get("GeocodeAddress_NewLayer"));
            // Only point layers are offered, because OK adds an address point; entry 0 stands for
            // creating a new layer.
            if (map.MapLayers != null && map.MapLayers.Count > 0)
            {
                foreach (MapLayer ml in map.MapLayers)
                {
                    if (ml.Layer.Type == LayerType.Point)
                    {
                        cbLayer.Items.Add(ml);
                    }
                }
            }
            cbLayer.SelectedIndex = 0;
            lInitializeMap.Text = GuiManager.StringTable.Get("GeocodeAddress_InitializeMap");
        }
        #endregion

        #region FIELDS
		/// <summary>
		/// A list of AddressLocators used to determine the result
		/// </summary>
        IAddressLocator[] _locators;
		/// <summary>
		/// The current map
		/// </summary>
		Map _map;
		/// <summary>
		/// A visible map to show the selected position
		/// </summary>
		MapLayer _virtualMapLayer;
		/// <summary>
		/// Information about the determined position
		/// </summary>
		AddressGeocodeResult _position;
		/// <summary>
		/// The corrected street of the determined position
		/// </summary>
		string _correctedStreet;
		/// <summary>
		/// The corrected postcode of the determined position
		/// </summary>
		string _correctedPostcode;
		/// <summary>
		/// The corrected city of the determined position
		/// </summary>
		string _correctedCity;
		/// <summary>
		/// The inserted street
		/// </summary>
		string _inputStreet;
		/// <summary>
		/// The inserted postcode
		/// </summary>
		string _inputPostcode;
		/// <summary>
		/// The inserted city
		/// </summary>
		string _inputCity;
        #endregion

        #region PRIVATE METHODS
		/// <summary>
		/// Begins the search for the inserted address
		/// </summary>
		void bValidate_Click(object sender, EventArgs e)
		{
            if (!FeatureManager.SupportsFeature("Geocoder"))
                throw new NotSupportedException("Geocoding not supported");
            // A match that is already shown is kept; editing any address box runs tb_TextChanged,
            // which sets the quality back to 0 so a new search can run.
            if (_position.AddressQuality > 0)
                return;
			_map.Layout.StartTransaction();
			try
			{
				ResetAddressAndPosition();

				// A search needs a street and at least a city or a postcode; otherwise nothing is
				// geocoded, _position stays at quality 0 and ShowResult reports not found.
				if (!string.IsNullOrEmpty(tbStreet.Text) && (!string.IsNullOrEmpty(tbCity.Text) || !string.IsNullOrEmpty(tbPostcode.Text)))
				{
                    IAddressLocator[] selectedLocators=null;
				    if (cbCountries.SelectedIndex == 0)
				    {
				        selectedLocators = _locators;
				    }
				    else
				    {
				        selectedLocators = new[] {(IAddressLocator) cbCountries.SelectedItem};
				    }
				    AddressGeocodeResult[] results = new AddressGeocodeResult[selectedLocators.Length];
				    // The text is copied into locals so that the worker threads below never read
				    // the text boxes themselves.
				    string city = tbCity.Text, postcode = tbPostcode.Text, street = tbStreet.Text;
				    // Each iteration writes only its own slot of results, so the locators run at
				    // once without sharing any output.
				    Parallel.For(0, selectedLocators.Length, i =>
				                                                 {
				                                                     results[i] = selectedLocators[i].Geocode(city, postcode, street);
				                                                 });

				    // Seed of quality 0: only a strictly higher quality replaces it, so ties keep
				    // the earlier locator, and if every result scores 0, locator stays null.
				    // Example: qualities 70, 95, 95 select index 1.
				    AddressGeocodeResult result =
				        new AddressGeocodeResult(null, 0, new Point(0, 0), null, null, null, 0, 0, null);
				    IAddressLocator locator = null;
				    for (int i = 0; i < selectedLocators.Length; i++)
				    {
                        if (result.AddressQuality < results[i].AddressQuality)
                        {
                            result = results[i];
                            locator = selectedLocators[i];
                        }
				    }
				    if (locator != null)
				    {
                        lFoundAddress.Text = GuiManager.StringTable.Get("GeocodeAddress_Result", locator.FormatAddress(result), result.AddressQuality);
                        // Above 90 is green, 66 to 90 orange, everything else red; a quality of 90
                        // therefore shows orange.
                        if (result.AddressQuality > 90)
                            lFoundAddress.ForeColor = Color.Green;
                        else if (result.AddressQuality > 65)
                            lFoundAddress.ForeColor = Color.DarkOrange;
                        else
                            lFoundAddress.ForeColor = Color.Red;
                        lFoundAddress.Visible = true;
                        // The typed values are stored with the match so that bOk_Click writes the
                        // input that produced this result.
                        _position = result;
                        _correctedStreet = locator.FormatStreetAddress(result.Street, result.HouseNumber);
                        _correctedPostcode = result.PostCode;
                        _correctedCity = result.City;
                        _inputStreet = tbStreet.Text;
                        _inputPostcode = tbPostcode.Text;
                        _inputCity = tbCity.Text;
				    }
				}
            }
			catch
			{
				_map.Layout.RollbackTransaction();
				throw;
			}

			finally
			{
				_map.Layout.CommitTransaction();
			}
			ShowResult();
		}

		/// <summary>
		/// Creates a geoobject at the determined position
		/// </summary>
		private void bOk_Click(object sender, EventArgs e)
		{
			Layer layer = null;
			// Index 0 means a new point layer. It is created, added to the map and then added to
			// the combo and selected, so later OK clicks reuse it and do not create another.
			if (cbLayer.SelectedIndex == 0)
			{
				layer = _map.Project.NewLayer(GuiManager.CreateNameForNewLayer(LayerType.Point, false), LayerType.Point, null);
				MapLayer _mapLayer = _map.ElementRoot.InsertLayer(layer, -1);
				cbLayer.SelectedIndex = cbLayer.Items.Add(_mapLayer);
			}
			else layer = ((MapLayer)cbLayer.SelectedItem).Layer;
			layer.StartTransaction("TA_Layer_NewGeoObject");
			try
			{
				// Each value gets a text column tagged with its special-import code. An existing
				// tagged column is reused and widened if needed; otherwise a new one is made with
				// the default length (5 or 50) or the text length, whichever is larger.
				int postcodeIndex = GetOrCreateAddressColumn(layer, -41, _inputPostcode, 5);
				int cityIndex = GetOrCreateAddressColumn(layer, -42, _inputCity, 50);
				int streetIndex = GetOrCreateAddressColumn(layer, -43, _inputStreet, 50);

				int postcodeCorIndex = GetOrCreateAddressColumn(layer, -19, _correctedPostcode, 5);
				int cityCorIndex = GetOrCreateAddressColumn(layer, -20, _correctedCity, 50);
				int streetCorIndex = GetOrCreateAddressColumn(layer, -22, _correctedStreet, 50);

				// The point is built from the stored match, not from the current box contents.
				int _newObject = layer.AddAddressPoint(_position);
				if (!string.IsNullOrEmpty(tbID.Text))
				{
					// The ID column is widened first so that the typed ID fits; an empty ID box
					// leaves the ID unset.
					if (layer.IdColumn.Length < tbID.Text.Length)
						layer.IdColumn.Length = tbID.Text.Length;
					layer.SetValue(_newObject, layer.IdColumnIndex, tbID.Text);
				}
				// A value is written only when its column index is valid and the text is not
				// empty, so empty parts of the address leave cells unset.
				if (streetIndex > -1 && !string.IsNullOrEmpty(_inputStreet))
					layer.SetValue(_newObject, streetIndex, _inputStreet);
				if (postcodeIndex > -1 && !string.IsNullOrEmpty(_inputPostcode))
					layer.SetValue(_newObject, postcodeIndex, _inputPostcode);
				if (cityIndex > -1 && !string.IsNullOrEmpty(_inputCity))
					layer.SetValue(_newObject, cityIndex, _inputCity);

				if (streetCorIndex > -1 && !string.IsNullOrEmpty(_correctedStreet))
					layer.SetValue(_newObject, streetCorIndex, _correctedStreet);
				if (postcodeCorIndex > -1 && !string.IsNullOrEmpty(_correctedPostcode))
					layer.SetValue(_newObject, postcodeCorIndex, _correctedPostcode);
				if (cityCorIndex > -1 && !string.IsNullOrEmpty(_correctedCity))
					layer.SetValue(_newObject, cityCorIndex, _correctedCity);
			}
			catch
			{
				layer.RollbackTransaction();
				throw;
			}
			finally
			{
				layer.CommitTransaction();
			}
			// Reset clears the inputs and disables OK, so the same match cannot be stored twice by
			// accident.
			Reset();
		}

		/// <summary>
		/// Creates a virtual project and a virtual map on that project
		/// </summary>
		private void InitializeMap()
		{
			// The virtual map is built only once; CloseVirtualMap sets _virtualMapLayer back to
			// null, after which a new call would rebuild it.
			if (_virtualMapLayer != null) return;
			Map virtualMap = GuiComponentAccessor.Instance.RegioApplication.Project.CreateVirtualMap();
			virtualMap.Layout.StartTransaction("");
			virtualMap.BackgroundScaleFactor = 1f;
			AddBackgroundMaps(virtualMap, GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.Root);
			// The preview layer is a new point layer in the virtual map's project; CloseVirtualMap
			// later deletes it as a resource.
			_virtualMapLayer = virtualMap.ElementRoot.InsertLayer(virtualMap.Project.NewLayer(GuiManager.StringTable.Get("GeocodeAddress_Preview"), LayerType.Point, null), -1);
			RgSymbol symbol = new RgSymbol();
			symbol.HotSpot = new PointF(50, 50);
			symbol.Size = 2;
			_virtualMapLayer.Presentations.Individual.SetSymbol(-3, symbol, AttributeUpdateType.All);
			virtualMap.Layout.CommitTransaction();
            // The control is attached only after the transaction commits, so it takes the finished
            // map with its backgrounds and preview layer.
            virtualMapControl.SetMaximizedMap(virtualMap, true);
			lInitializeMap.Text = GuiManager.StringTable.Get("GeocodeAddress_DrawMap");
		}

		/// <summary>
		/// Shows a virtual project and a virtual map at the determined position
		/// </summary>
		private void ShowMap(float scale)
		{
			// InitializeMap runs lazily on the first match, which is why lInitializeMap shows a
			// placeholder text until then.
			if (_virtualMapLayer == null) InitializeMap();
			Map virtualMap = _virtualMapLayer.Map;
			virtualMap.Layout.StartTransaction("");
			try
			{
                // The previous preview point is removed first, so the layer holds only the current
                // match before the view is fitted to it.
                _virtualMapLayer.Layer.DeleteObjects(-3);
                _virtualMapLayer.Layer.AddAddressPoint(_position);
				virtualMap.FitInMapLayers(_virtualMapLayer.Key);
				// The fit centres on the point, then the fixed scale passed in (5000 from
				// ShowResult) replaces the zoom the fit chose.
				virtualMap.Scale = scale;
                lInitializeMap.Visible = false;
                // Clicks are switched off, so the preview is for display only.
                virtualMapControl.ClickType = LayoutClickType.None;
				virtualMapControl.Visible = true;
			}
			catch
			{
				virtualMap.Layout.RollbackTransaction();
			}
			finally
			{
				virtualMap.Layout.CommitTransaction();
			}
		}

        private void AddBackgroundMaps(Map virtualMap, BackgroundProjectTreeNode backgroundProjectTreeNode)
        {
            try
            {
                // Subfolders are walked recursively before this node's own projects, so deeper
                // maps are inserted first.
                foreach (BackgroundProjectTreeNode folder in backgroundProjectTreeNode.Folders)
                {
                    AddBackgroundMaps(virtualMap, folder);
                }
                // The key list is local to each call, so it stops repeated keys only among this
                // node's projects.
                List<string> nutMaps = new List<string>();
                foreach (BackgroundProject backgroundProject in backgroundProjectTreeNode.BackgroundProjects)
                {
                    foreach (BackgroundMap backgroundMap in backgroundProject.BackgroundMaps)
                    {
                        // Only background maps whose metadata key contains one of these five
                        // substrings go into the preview.
                        if (backgroundMap.MetadataKey.Contains("transport") ||
                            backgroundMap.MetadataKey.Contains("cities") ||
                            backgroundMap.MetadataKey.Contains("hydro") ||
                            backgroundMap.MetadataKey.Contains("topo") ||
                            backgroundMap.MetadataKey.Contains("background"))
                        {
                            if (!nutMaps.Contains(backgroundMap.MetadataKey))
                            {
                                virtualMap.InsertSorted(backgroundMap, true);
                                nutMaps.Add(backgroundMap.MetadataKey);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

		/// <summary>
		/// resets all input fields and shows the initial dialog state
		/// </summary>
		private void bReset_Click(object sender, EventArgs e)
		{
			Reset();
		}

		/// <summary>
		/// resets all input fields and shows the initial dialog state
		/// </summary>
		private void Reset()
		{
			tbStreet.Focus();
			tbStreet.Text = string.Empty;
			tbPostcode.Text = string.Empty;
			tbCity.Text = string.Empty;
			tbID.Text = string.Empty;
			ResetResultView();
        }
        #endregion
        #region PRIVATE METHODS (misc)
        /// <summary>
        /// initial dialog state
        /// </summary>
        private void ResetResultView()
        {
            lFoundAddress.Visible = false;
            virtualMapControl.Visible = false;
            lInitializeMap.Visible = true;
            // The height is cut to just above the result label, which hides the label, the map and
            // OK; ShowResult grows it back.
            this.ClientSize = new Size(this.ClientSize.Width, lFoundAddress.Location.Y - 1);
            // OK stays disabled until ShowResult finds a match, so no geoobject can be created
            // from an empty position.
            bOk.Enabled = false;
            ResetAddressAndPosition();
        }

        /// <summary>
        /// Resets informations about the determined position
        /// </summary>
		void ResetAddressAndPosition()
		{
			_position = new AddressGeocodeResult(null, 0, new Point(0,0), null, null, null, 0, 0, null);
			_correctedCity = string.Empty;
			_correctedPostcode = string.Empty;
			_correctedStreet = string.Empty;
			_inputCity = string.Empty;
			_inputPostcode = string.Empty;
			_inputStreet = string.Empty;
		}

		/// <summary>
		/// Calls ResetResultView() after any TextBox value changed
		/// </summary>
		void tb_TextChanged(object sender, EventArgs e)
		{
			// The three address boxes share this handler, so any edit discards a match that would
			// no longer fit the typed text.
			ResetResultView();
		}

		/// <summary>
		/// Shows the determined position
		/// </summary>
		void ShowResult()
		{
			// Quality 0 means no locator found anything. The window then grows only far enough to
			// show the message, stopping 5 pixels above the map control.
			if (_position.AddressQuality == 0)
			{
				lFoundAddress.Text = GuiManager.StringTable.Get("GeocodeAddress_AddressNotFound");
				lFoundAddress.ForeColor = Color.Red;
				lFoundAddress.Visible = true;
				this.ClientSize = new Size(this.ClientSize.Width, virtualMapControl.Location.Y - 5);
				bOk.Enabled = false;
                return;
			}
			// The window grows to 34 pixels below OK, revealing the map and the button.
			this.ClientSize = new Size(this.ClientSize.Width, bOk.Location.Y + 34);
			bOk.Enabled = true;
			// Update repaints the enlarged form before the map is built and drawn, which can take
			// a while on the first match.
			this.Update();
			ShowMap(5000);
		}

		/// <summary>
		/// Close the virtual or isolated project, if it is exists
		/// </summary>
		private void CloseVirtualMap()
		{
			if (_virtualMapLayer != null)
			{
				Layer _layer = _virtualMapLayer.Layer;
				// The layout is detached from the control before its map is closed.
				virtualMapControl.DetachLayout();
				GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualMap(_virtualMapLayer.Map);
				// The preview layer is deleted only while its project still holds it as a
				// resource.
				if (_layer.Project.ResourceExists(_layer.Key))
					_layer.Project.DeleteResource(_layer);
				_virtualMapLayer = null;
			}
		}
		#endregion
		#region PRIVATE METHODS (Column handling)
		/// <summary>
		/// Returns an existing column index with the special column type, or create a new colum
		/// </summary>
		int GetOrCreateAddressColumn(Layer layer, int specialImportColumn, string text, int defaultColumnLength)
		{
			int index = GetSpecialColumnIndex(layer, specialImportColumn);
			if (index > -1)
			{
                // A reused column is only widened, never shrunk, so earlier values keep fitting.
                if (layer.Columns[index].Length < text.Length)
                    layer.Columns[index].Length = text.Length;
				return index;
			}
			Column _column = layer.InsertColumn(DynamicImportHandler.GetSpecialColumnName(specialImportColumn, false), LayerColumnType.Text, -1, Math.Max(defaultColumnLength, text.Length));
			// The tag is stored in invariant culture so that GetSpecialColumnIndex, which formats
			// the same way, finds this column on later saves.
			_column.Metadata.Add("ColumnSpecialImport", specialImportColumn.ToString(CultureInfo.InvariantCulture));
			return _column.Index;
		}

		/// <summary>
		/// Returns an existing column index with the special column type, otherwise -1
		/// </summary>
		int GetSpecialColumnIndex(Layer layer, int specialImportColumn)
		{
			foreach (Column _column in layer.Columns)
			{
                // The first column whose tag matches the code wins; columns without the tag are
                // skipped.
                if (_column.Metadata.ContainsKey("ColumnSpecialImport") && _column.Metadata["ColumnSpecialImport"].Equals(specialImportColumn.ToString(CultureInfo.InvariantCulture)))
					return _column.Index;
			}
			return -1;
		}
        #endregion

        #region EVENT HANDLING
        #region Form Events
        private void frmGeocodeAddress_FormClosing(object sender, FormClosingEventArgs e)
		{
            // Both the close button and closing the window end here, so the virtual map is
            // released either way.
            CloseVirtualMap();
		}
		#endregion
		#region Button Events
		private void bClose_Click(object sender, EventArgs e)
		{
			Close();
		}
        #endregion
        #endregion
    }
}
