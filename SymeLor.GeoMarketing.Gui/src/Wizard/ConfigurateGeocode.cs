/*
 * Lets the user pick one of three ways to place imported records, checks that every needed list
 * has a choice, and writes the choices into the DataHandler that the wizard steps share. When the
 * step is shown, its drop-down lists are filled from the handler's source columns, its layers and
 * the available geocoders, and the handler's invalid flag is then cleared. The radio buttons
 * enable only the panel of the chosen mode. On validation, FirstEmpty finds the first list without
 * a choice; that stops the step, otherwise the settings go to the handler and MatchColumns is told
 * to come back here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Chooses how the records of a geocoding import get their position: by the key of an object of
	/// another layer (Match), by coordinate columns (Coordinates) or by their address through the
	/// geocoder (Address). Lines need a start and an end. The choices go to the DataHandler; the
	/// next step is MatchColumns, which sends address geocoding on to ConfigurateAddressGeocode.
	/// </summary>
	internal class ConfigurateGeocode : BaseInteriorStep
	{
		/// <summary>
		/// Created in InitializeComponent and disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private RadioButton rbMatch;
		private RadioButton rbCoordinates;
		private RadioButton rbAddress;
		private Panel pnlMatch;
		private Panel pnlCoordinates;
		private Panel pnlAddress;
		private ComboBox cbMatchLayer;
		private ComboBox cbLayerMatchColumn;
		private ComboBox cbStartMatch;
		private ComboBox cbEndMatch;
		private ComboBox cbStartX;
		private ComboBox cbStartY;
		private ComboBox cbEndX;
		private ComboBox cbEndY;
		private ComboBox cbGeocoder;
		private ComboBox cbStartStreet;
		private ComboBox cbStartZip;
		private ComboBox cbStartCity;
		private ComboBox cbEndStreet;
		private ComboBox cbEndZip;
		private ComboBox cbEndCity;

		public ConfigurateGeocode()
		{
			InitializeComponent();
			InitStrings();
		}

		private void InitStrings()
		{
			StepTitle = GuiManager.StringTable.Get("ConfigurateGeocodeStepTitle");
			StepDescription = GuiManager.StringTable.Get("ConfigurateGeocodeStepDescription");
		}

		/// <summary>
		/// Cast on every access, so the step works only inside a DataHandlerWizard; any other
		/// wizard makes the cast throw.
		/// </summary>
		private DataHandler Handler
		{
			get { return ((DataHandlerWizard)Wizard).DataHandler; }
		}

		/// <summary>
		/// The lists are rebuilt only when the handler marks the geocode settings as invalid (another
		/// source, target layer or mode); otherwise the earlier choices stay.
		/// </summary>
		private void ConfigurateGeocode_ShowStep(object sender, ShowStepEventArgs e)
		{
			try
			{
				DataHandler handler = Handler;
				if (!handler.GeocodeInvalid)
					return;

				// Every source-column list gets the same items and no selection, so FirstEmpty
				// reports each one until the user picks a column.
				foreach (ComboBox cb in new ComboBox[] { cbStartMatch, cbEndMatch, cbStartX, cbStartY, cbEndX, cbEndY,
					cbStartStreet, cbStartZip, cbStartCity, cbEndStreet, cbEndZip, cbEndCity })
				{
					cb.Items.Clear();
					cb.Items.AddRange(handler.SourceColumns);
					cb.SelectedIndex = -1;
				}

				cbMatchLayer.Items.Clear();
				// The target layer is left out so it cannot be matched against itself.
				foreach (Layer layer in handler.GetAllLayers())
				{
					if (layer != handler.GeocodeLayer)
						cbMatchLayer.Items.Add(layer);
				}
				// After the Clear the index is -1, so selecting a stored layer that is in the list
				// raises SelectedIndexChanged and refills the key columns. A null layer or one not
				// in the list leaves no choice.
				cbMatchLayer.SelectedItem = handler.MatchLayer;

				cbGeocoder.Items.Clear();
				// Without a geocoder the list stays empty and Address is disabled, so the choice
				// below falls back to Match even if Address was stored.
				bool geocoderPresent = GuiManager.RegioApplication.IsGeocoderPresent;
				if (geocoderPresent)
				{
					IAddressLocator[] geocoders = GuiManager.RegioApplication.GeocoderApi.GetAvailableGeocoders();
					if (geocoders != null)
						cbGeocoder.Items.AddRange(geocoders);
					if (cbGeocoder.Items.Count > 0)
						cbGeocoder.SelectedIndex = 0;
				}
				rbAddress.Enabled = geocoderPresent;

				// A line needs the position of both ends.
				bool line = handler.GeocodeLayer != null && handler.GeocodeLayer.Type == LayerType.Line;
				// For points and polygons the end lists are disabled, and ValidateStep neither
				// checks nor stores them.
				foreach (ComboBox cb in new ComboBox[] { cbEndMatch, cbEndX, cbEndY, cbEndStreet, cbEndZip, cbEndCity })
				{
					cb.Enabled = line;
				}

				if (handler.GeocodeType == GeocodeType.Address && geocoderPresent)
					rbAddress.Checked = true;
				else if (handler.GeocodeType == GeocodeType.Coordinates)
					rbCoordinates.Checked = true;
				else
					rbMatch.Checked = true;
				// Called directly because setting Checked to the value it already has raises no
				// CheckedChanged, which would leave the panels out of step with the radios.
				rb_CheckedChanged(this, EventArgs.Empty);

				// Cleared last, so an exception above leaves the flag set and the next show
				// rebuilds everything.
				handler.GeocodeInvalid = false;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Shared by all three radio buttons through NewRadio.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			pnlMatch.Enabled = rbMatch.Checked;
			pnlCoordinates.Enabled = rbCoordinates.Checked;
			pnlAddress.Enabled = rbAddress.Checked;
		}

		/// <summary>
		/// The columns of the chosen layer are offered as key; its ID column comes first chosen.
		/// </summary>
		private void cbMatchLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// Cleared first, so with no layer the key list is empty and FirstEmpty flags it.
				cbLayerMatchColumn.Items.Clear();
				Layer layer = cbMatchLayer.SelectedItem as Layer;
				if (layer == null)
					return;
				for (int i = 0; i < layer.Columns.Count; i++)
					cbLayerMatchColumn.Items.Add(layer.Columns[i]);
				cbLayerMatchColumn.SelectedItem = layer.IdColumn;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Stores the kind of geocoding and its columns in the handler. A missing column keeps the
		/// wizard on this step.
		/// </summary>
		private void ConfigurateGeocode_ValidateStep(object sender, CancelEventArgs e)
		{
			try
			{
				DataHandler handler = Handler;
				// Same test as in ShowStep, so end columns are required exactly where their lists
				// were enabled.
				bool line = handler.GeocodeLayer != null && handler.GeocodeLayer.Type == LayerType.Line;
				ComboBox missing = null;
				if (rbMatch.Checked)
				{
					// Array order decides which list gets focus: for a line with layer and key
					// chosen but neither start nor end column, cbStartMatch is returned.
					missing = FirstEmpty(line, new ComboBox[] { cbMatchLayer, cbLayerMatchColumn, cbStartMatch }, new ComboBox[] { cbEndMatch });
					if (missing == null)
					{
						handler.GeocodeType = GeocodeType.Match;
						handler.MatchLayer = (Layer)cbMatchLayer.SelectedItem;
						Column column = (Column)cbLayerMatchColumn.SelectedItem;
						// The key column is wrapped from the layer column's name, key and type;
						// the remaining arguments are fixed.
						handler.LayerMatchColumn = new ImportColumnMatching(column.Name, column.Key, column.Name, column.Type, ColumnImportAction.Overwrite, -1, false, null);
						handler.SourceStartMatchColumn = (SourceColumnWrapper)cbStartMatch.SelectedItem;
						// For non-lines the end column is set to null so a choice made earlier for
						// a line layer does not remain.
						handler.SourceEndMatchColumn = line ? (SourceColumnWrapper)cbEndMatch.SelectedItem : null;
					}
				}
				else if (rbCoordinates.Checked)
				{
					missing = FirstEmpty(line, new ComboBox[] { cbStartX, cbStartY }, new ComboBox[] { cbEndX, cbEndY });
					if (missing == null)
					{
						handler.GeocodeType = GeocodeType.Coordinates;
						handler.SourceStartXColumn = (SourceColumnWrapper)cbStartX.SelectedItem;
						handler.SourceStartYColumn = (SourceColumnWrapper)cbStartY.SelectedItem;
						handler.SourceEndXColumn = line ? (SourceColumnWrapper)cbEndX.SelectedItem : null;
						handler.SourceEndYColumn = line ? (SourceColumnWrapper)cbEndY.SelectedItem : null;
					}
				}
				else
				{
					// The geocoder list counts as a required choice, so an empty geocoder list
					// returns cbGeocoder first.
					missing = FirstEmpty(line, new ComboBox[] { cbGeocoder, cbStartStreet, cbStartZip, cbStartCity }, new ComboBox[] { cbEndStreet, cbEndZip, cbEndCity });
					if (missing == null)
					{
						IAddressLocator geocoder = (IAddressLocator)cbGeocoder.SelectedItem;
						handler.GeocodeType = GeocodeType.Address;
						// Only the chosen geocoder is stored, as a one-element array.
						handler.Geocoders = new IAddressLocator[] { geocoder };
						handler.SetGeocoderProjectKey(geocoder);
						handler.SourceStartStreet = (SourceColumnWrapper)cbStartStreet.SelectedItem;
						handler.SourceStartZip = (SourceColumnWrapper)cbStartZip.SelectedItem;
						handler.SourceStartCity = (SourceColumnWrapper)cbStartCity.SelectedItem;
						handler.SourceEndStreet = line ? (SourceColumnWrapper)cbEndStreet.SelectedItem : null;
						handler.SourceEndZip = line ? (SourceColumnWrapper)cbEndZip.SelectedItem : null;
						handler.SourceEndCity = line ? (SourceColumnWrapper)cbEndCity.SelectedItem : null;
					}
				}

				// The handler is written only when nothing is missing, so a failed check leaves it
				// unchanged.
				if (missing != null)
				{
					e.Cancel = true;
					GuiMessages.ShowMessage(GuiManager.StringTable.Get("ConfigurateGeocodeColumnMissing"));
					missing.Focus();
					return;
				}

				// MatchColumns is pointed back here, so its Back button returns to this step.
				NextStep = "MatchColumns";
				Wizard.GetStep(NextStep).PreviousStep = "ConfigurateGeocode";
			}
			catch (Exception ex)
			{
				// An exception also cancels, keeping the wizard on this step.
				e.Cancel = true;
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>The first combo box without a choice; the end ones count only for lines.</summary>
		private static ComboBox FirstEmpty(bool line, ComboBox[] start, ComboBox[] end)
		{
			// Start lists are checked before end lists; with all chosen or empty arrays the result
			// is null.
			foreach (ComboBox cb in start)
				if (cb.SelectedItem == null)
					return cb;
			if (line)
				foreach (ComboBox cb in end)
					if (cb.SelectedItem == null)
						return cb;
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Each radio is added to the step itself, not to a panel, so the three share one container
		/// and exclude each other.
		/// </summary>
		private RadioButton NewRadio(string text, int top)
		{
			RadioButton rb = new RadioButton();
			rb.Text = text;
			rb.Location = new Point(12, top);
			rb.Size = new Size(420, 20);
			rb.CheckedChanged += new EventHandler(this.rb_CheckedChanged);
			this.Controls.Add(rb);
			return rb;
		}

		/// <summary>
		/// Each row is 26 pixels high, so the four-row address panel is 104 pixels tall.
		/// </summary>
		private Panel NewPanel(int top, int rows)
		{
			Panel panel = new Panel();
			panel.Location = new Point(30, top);
			panel.Size = new Size(440, rows * 26);
			this.Controls.Add(panel);
			return panel;
		}

		/// <summary>A label and a drop-down list in a row of a panel; column 0 is the start, 1 the end.</summary>
		private ComboBox NewCombo(Panel panel, string labelKey, int row, int column)
		{
			// Row 2, column 1 puts the label at (220, 56) and the list at (320, 52); the label
			// sits 4 pixels lower to line up with the list's text.
			Label label = new Label();
			label.Text = GuiManager.StringTable.Get(labelKey);
			label.Location = new Point(column * 220, row * 26 + 4);
			label.Size = new Size(100, 20);
			ComboBox cb = new ComboBox();
			// DropDownList allows only items from the list, so SelectedItem is always one of the
			// added objects or null.
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.Location = new Point(column * 220 + 100, row * 26);
			cb.Size = new Size(110, 21);
			panel.Controls.Add(label);
			panel.Controls.Add(cb);
			return cb;
		}

		/// <summary>
		/// Each radio is followed 22 pixels lower by its panel, at tops 70, 150 and 230. The match
		/// and geocoder lists show the Name of their items.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			this.rbMatch = NewRadio(GuiManager.StringTable.Get("ConfigurateGeocodeByMatch"), 70);
			this.pnlMatch = NewPanel(92, 2);
			this.cbMatchLayer = NewCombo(pnlMatch, "ConfigurateGeocodeMatchLayer", 0, 0);
			this.cbMatchLayer.DisplayMember = "Name";
			this.cbMatchLayer.SelectedIndexChanged += new EventHandler(this.cbMatchLayer_SelectedIndexChanged);
			this.cbLayerMatchColumn = NewCombo(pnlMatch, "MatchColumnName", 0, 1);
			this.cbLayerMatchColumn.DisplayMember = "Name";
			this.cbStartMatch = NewCombo(pnlMatch, "StartMatchColumnName", 1, 0);
			this.cbEndMatch = NewCombo(pnlMatch, "EndMatchColumnName", 1, 1);
			this.rbCoordinates = NewRadio(GuiManager.StringTable.Get("ConfigurateGeocodeByCoordinates"), 150);
			this.pnlCoordinates = NewPanel(172, 2);
			this.cbStartX = NewCombo(pnlCoordinates, "StartXColumnName", 0, 0);
			this.cbEndX = NewCombo(pnlCoordinates, "EndXColumnName", 0, 1);
			this.cbStartY = NewCombo(pnlCoordinates, "StartYColumnName", 1, 0);
			this.cbEndY = NewCombo(pnlCoordinates, "EndYColumnName", 1, 1);
			this.rbAddress = NewRadio(GuiManager.StringTable.Get("ConfigurateGeocodeByAddress"), 230);
			this.pnlAddress = NewPanel(252, 4);
			this.cbGeocoder = NewCombo(pnlAddress, "ConfigurateGeocodeGeocoder", 0, 0);
			this.cbGeocoder.DisplayMember = "Name";
			this.cbStartStreet = NewCombo(pnlAddress, "StartStreetColumnName", 1, 0);
			this.cbEndStreet = NewCombo(pnlAddress, "EndStreetColumnName", 1, 1);
			this.cbStartZip = NewCombo(pnlAddress, "StartZipColumnName", 2, 0);
			this.cbEndZip = NewCombo(pnlAddress, "EndZipColumnName", 2, 1);
			this.cbStartCity = NewCombo(pnlAddress, "StartCityColumnName", 3, 0);
			this.cbEndCity = NewCombo(pnlAddress, "EndCityColumnName", 3, 1);
			this.Name = "ConfigurateGeocode";
			this.NextStep = "MatchColumns";
			this.PreviousStep = "SelectDataSource";
			this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigurateGeocode_ShowStep);
			this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurateGeocode_ValidateStep);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
