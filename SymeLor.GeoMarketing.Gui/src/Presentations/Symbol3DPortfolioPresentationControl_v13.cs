/*
 * Edits a symbol presentation with three independent dimensions: symbol shape, colour and size.
 * Each dimension is either fixed through DefaultSymbol or driven by a layer column using value
 * ranges or individual values. Init fills the three column combo boxes, loads the layer's
 * description, reconciles it through initPresentation and checkDescription, and copies it into the
 * controls through initGui, while _initializing stops the change handlers from editing it. After
 * that the combo, radio, button and text handlers edit _presentationDescription in place and
 * report each edit through descriptionChanged. SetPresentationToMapLayer validates with the
 * parameterless checkDescription and applies the description inside a layout transaction, and
 * UpdateAfterColumnsChanged reruns Init when the layer's columns change.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Infragistics.Win;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    using ToolTip = System.Windows.Forms.ToolTip;
	/// <summary>
	/// This control allows the user to initialize a Multidimensional Symbols presentation presentation for a <see cref="MapLayer"/> object. 
	/// It is shown as a child control on the presentations tab of the <see cref="MapLayerForm"/> form.
	/// </summary>
	internal class Symbol3DPortfolioPresentationControl_v13 : PresentationBaseControl_v13
	{
		/// <summary>
		/// Sentinel stored in the ColumnKey_Symbol, ColumnKey_Color and ColumnKey_Size fields
		/// meaning that no column drives that dimension. Combo entry 0, the "same
		/// symbol/colour/size" item, maps to it, and the dimension then falls back to
		/// DefaultSymbol.
		/// </summary>
		private const string VoidKey = "-2147483648";

		/// <summary>
		/// Set by Init. The handlers, SetPresentationToMapLayer and the format-tab methods
		/// dereference it without checks, so Init must run before any of them.
		/// </summary>
		private MapLayer _mapLayer;
        private string _initializationErrorMessage = "";
		/// <summary>
		/// True only while initGui pushes the description into the controls. Handlers that test it
		/// return before changing the description, so programmatic selections neither clear ranges
		/// nor report changes.
		/// </summary>
		private bool _initializing;

		/// <summary>
		/// Working copy that every handler edits in place. Init replaces it from the layer's
		/// presentation, and initPresentation may replace it again with the description stored in
		/// DialogManager for this layer key.
		/// </summary>
		private Symbol3DPortfolioPresentationDescription _presentationDescription;
		/// <summary>
		/// True only during the Init call made by UpdateAfterColumnsChanged, when a column used by
		/// the description changed type. It makes initPresentation reload the stored description
		/// and makes checkDescription reset every dimension that has a column key.
		/// </summary>
		private bool _columnTypeChanged;

		private System.ComponentModel.IContainer components;
		private UltraTabControl ultraTabControl1;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private UltraTabPageControl ultraTabPageControl1;
		private ToolTip toolTip1;
		private Symbol3DPortfolioDataControl dataControl;

		/// <summary>
		/// Scaler settings are handed to the size range and size value dialogs and read back only
		/// after OK. Edits therefore carry over between openings for the lifetime of this control,
		/// starting from 3, 2 and 5.
		/// </summary>
		private float _defScalerEqualSize = 3;
        private float _defScalerFromScale = 2;
        private float _defScalerToScale = 5; 

		#region constructor
		public Symbol3DPortfolioPresentationControl_v13()
        {
			// Must come first: it creates ultraTabControl1, dataControl and toolTip1, which the
			// rest of the constructor wires up.
			InitializeComponent();

			// Skipped when GuiManager.Instance is null, leaving the Data tab as loaded from
			// resources.
			if (GuiManager.Instance != null)
			{
				// The tab text is emptied so the tab shows only the centred presentation image,
				// and the presentation name moves into the tooltip.
				this.ultraTabControl1.Tabs["Data"].Text = "";
				this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Symbol3DPortfolio));
				this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Symbol3DPortfolio);
				this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
				this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
			}
			
            this.ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

			// All three combo boxes share one handler, which tells them apart by sender.
			dataControl.comboBox1.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
			dataControl.comboBox2.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
			dataControl.comboBox3.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);
			dataControl.btnSetSymbol.Click += new EventHandler(Symbols_Click);
			dataControl.btnSetColor.Click += new EventHandler(Colors_Click);
			dataControl.btnSetSize.Click += new EventHandler(Sizes_Click);
			dataControl.panel1.Paint += new PaintEventHandler(panel1_Paint);
			dataControl.panel3.Paint += new PaintEventHandler(panel3_Paint);
			dataControl.tbSize.TextChanged += new EventHandler(tbSize_TextChanged);
			// The handler reads rbSymbolValue.Checked rather than the sender, so it gives the same
			// result whichever button of the pair raised the event; the colour and size pairs
			// below work the same way.
			dataControl.rbSymbolValue.CheckedChanged += new EventHandler(rbSymbol_CheckedChanged);
			dataControl.rbSymbolCat.CheckedChanged += new EventHandler(rbSymbol_CheckedChanged);
			dataControl.rbColorValue.CheckedChanged += new EventHandler(rbColor_CheckedChanged);
			dataControl.rbColorCat.CheckedChanged += new EventHandler(rbColor_CheckedChanged);
			dataControl.rbSizeValue.CheckedChanged += new EventHandler(rbSizeValue_CheckedChanged);
			dataControl.rbSizeCat.CheckedChanged += new EventHandler(rbSizeValue_CheckedChanged);
			dataControl.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
			dataControl.Toolbar.ShowHideLayerObjectsClicked += new EventHandler(handle__PresentationToolbar_ShowHideLayerObjectsClicked);

            this.HelpTopic = "multidimensionale_symbole.htm";

            InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		#endregion

		#region public methods
		/// <summary>
		/// Initializes the <see cref="Symbol3DPortfolioPresentationControl_v13"/>, which allows the user to initialize a Multidimensional Symbols presentation presentation for a <see cref="MapLayer"/> object.
		/// </summary>
		/// <param name="mapLayer">the <see cref="MapLayer"/> this presentation is applied to</param>
		/// <param name="showErrorMessage">not used here, can be false</param>
		/// <returns>always true</returns>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Change tracking is switched off while the description and controls are rebuilt. It
			// is switched on again, and given its baseline, only after everything is settled.
			DirtyChecker.IsActive = false;
			this._initializationErrorMessage = "";
			_mapLayer = mapLayer;

			// Items are rebuilt on every call. Index 0 is always the "same ..." entry and column i
			// sits at index i + 1, which is why the handlers treat SelectedIndex == 0 as the
			// no-column case.
			dataControl.comboBox1.Items.Clear();
			dataControl.comboBox2.Items.Clear();
			dataControl.comboBox3.Items.Clear();
			dataControl.comboBox1.Items.Add(GuiManager.StringTable.Get("Symbol3DPortfolio_SameSymbol"));
			dataControl.comboBox2.Items.Add(GuiManager.StringTable.Get("Symbol3DPortfolio_SameColor"));
			dataControl.comboBox3.Items.Add(GuiManager.StringTable.Get("Symbol3DPortfolio_SameSize"));
			for (int i = 0; i < this._mapLayer.Layer.Columns.Count; i++)
			{
				dataControl.comboBox1.Items.Add(this._mapLayer.Layer.Columns[i]);
				dataControl.comboBox2.Items.Add(this._mapLayer.Layer.Columns[i]);
				dataControl.comboBox3.Items.Add(this._mapLayer.Layer.Columns[i]);
			}

			// Description currently held by the layer's presentation; initPresentation may replace
			// it.
			this._presentationDescription = this._mapLayer.Presentations.Symbol3DPortfolio.GetDescription();
			
			// Region-list layers do not get the show/hide-objects button. For other layer types
			// the button starts from DrawObjectOutlines.
			if (this._mapLayer.Layer.Type != LayerType.RegionsList)
            {
				dataControl.Toolbar.ButtonVisible_ShowHideLayerObjects = true;
				dataControl.Toolbar.InitShowHideLayerObjects(this._presentationDescription.DrawObjectOutlines);
			}
			else
			{
				dataControl.Toolbar.ButtonVisible_ShowHideLayerObjects = false;
			}

			// Order matters: initPresentation settles which description is used and cleans it
			// before initGui reads it into the controls.
			initPresentation();
			initGui();

			// The legend settings button is hidden while full-screen mode is active.
			dataControl.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

			DirtyChecker.IsActive = true;
			// The baseline is set last, with the same description initGui displayed, so it matches
			// what the user sees before any edit.
			DirtyChecker.SetInitialData(this._mapLayer, this._presentationDescription);
			// Returns true on every path; showErrorMessage is not read.
			return true;
		}

		/// <summary>
        /// Called when this control has been activated, e.g. when it has become visible.
		/// </summary>
        public void ControlActivated()
        {
            // Makes no edit; it only re-reports the current description so the dirty state is
            // refreshed when the control is shown again.
            DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
        }
		#endregion

		#region private methods
		#region generic event handlers
        /// <summary>
        /// Common tail of every edit handler. With true, the presentation builds default legend
        /// texts from the description and the returned description replaces the working copy before
        /// the change is reported. Handlers pass true when a column, ranges, values or the size
        /// mode change, and false for default-symbol, default-size, outline, symbol-mode or
        /// colour-mode edits.
        /// </summary>
        private void descriptionChanged(bool setDefaultLegendText)
        {
            if (setDefaultLegendText)
            {
                this._presentationDescription = this._mapLayer.Presentations.Symbol3DPortfolio.GetDefaultLegendTexts(this._presentationDescription);
            }

            DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
        }
		#endregion

		#region gui initialization
		private void initPresentation()
		{
			// A description counts as blank when it has no ranges, no values and empty legend
			// texts. In that case, or when a used column changed type, the description stored per
			// layer key in DialogManager is used instead. Either way the result passes through
			// checkDescription.
			if (IsUnititialized(this._presentationDescription) || this._columnTypeChanged)
			{
				Symbol3DPortfolioPresentationDescription sppd = DialogManager.Instance.GetSymbol3DPortfolioPresentationDescription(this._mapLayer.Layer.Key);
				sppd = checkDescription(sppd);
				_presentationDescription = sppd;
			}
			else
			{
				_presentationDescription = checkDescription(_presentationDescription);
			}
		}

		/// <summary>
		/// Mutates the passed description and returns the same instance. A dimension whose column
		/// key no longer exists in the layer, or any keyed dimension while _columnTypeChanged is
		/// set, gets VoidKey and empty ranges and values. Symbols, Colors, Sizes and DefaultSymbol
		/// are not touched. Example: if the symbol column was deleted but the colour column still
		/// exists, only the symbol dimension is reset.
		/// </summary>
		private Symbol3DPortfolioPresentationDescription checkDescription(Symbol3DPortfolioPresentationDescription saved)
		{
			if (saved.ColumnKey_Symbol != VoidKey)
			{
				if (!this._mapLayer.Layer.Columns.Exist(saved.ColumnKey_Symbol) || this._columnTypeChanged)
				{
					saved.ColumnKey_Symbol = VoidKey;
					saved.Ranges_Symbol = new Range[0];
					saved.Values_Symbol = new object[0];
				}
			}
			if (saved.ColumnKey_Color != VoidKey)
			{
				if (!this._mapLayer.Layer.Columns.Exist(saved.ColumnKey_Color) || this._columnTypeChanged)
				{
					saved.ColumnKey_Color = VoidKey;
					saved.Ranges_Color = new Range[0];
					saved.Values_Color = new object[0];
				}
			}
			if (saved.ColumnKey_Size != VoidKey)
			{
				if (!this._mapLayer.Layer.Columns.Exist(saved.ColumnKey_Size) || this._columnTypeChanged)
				{
					saved.ColumnKey_Size = VoidKey;
					saved.Ranges_Size = new Range[0];
					saved.Values_Size = new object[0];
				}
			}

			return saved;
		}

		/// <summary>
		/// Initializes the form according to the <see cref="_presentationDescription"/>.
		/// </summary>
		private void initGui()
		{
			// Set so that the handlers fired by the SelectedIndex, SelectedItem and Checked
			// assignments below return early.
			_initializing = true;

			// Same pattern for each dimension. Without a column, the combo shows entry 0 and the
			// button image depends on DefaultSymbol. With a column, the button image depends on
			// whether the active list (Values when UseCharacteristics is set, Ranges otherwise) is
			// non-empty. ImageIndex 0 marks a dimension as configured and 1 as not configured.
			if (this._presentationDescription.ColumnKey_Symbol == VoidKey)
			{
				dataControl.comboBox1.SelectedIndex = 0;
				if (_presentationDescription.DefaultSymbol != null)
				{
					dataControl.btnSetSymbol.ImageIndex = 0;
				}
				else
				{
					dataControl.btnSetSymbol.ImageIndex = 1;
				}
			}
			else
			{
				// The lookup can return null. Then only the combo falls back to entry 0, and the
				// description's key is left as it is.
				Column column = this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey_Symbol];
				if (column == null)
				{
					dataControl.comboBox1.SelectedIndex = 0;
				}
				else
				{
					// Selecting a column fires cb_SelectedIndexChanged. Before its _initializing
					// check, that handler enables the radio buttons by column type and, for a text
					// column, checks rbSymbolCat.
					dataControl.comboBox1.SelectedItem = column;
				}
				if (_presentationDescription.UseCharacteristics_Symbol)
				{
					dataControl.rbSymbolValue.Checked = true;
					if (_presentationDescription.Values_Symbol.Length > 0)
					{
						dataControl.btnSetSymbol.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetSymbol.ImageIndex = 1;
					}
				}
				else
				{
					dataControl.rbSymbolCat.Checked = true;
					if (_presentationDescription.Ranges_Symbol.Length > 0)
					{
						dataControl.btnSetSymbol.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetSymbol.ImageIndex = 1;
					}
				}
			}

			if (this._presentationDescription.ColumnKey_Color == VoidKey)
			{
				dataControl.comboBox2.SelectedIndex = 0;
				if (_presentationDescription.DefaultSymbol != null)
				{
					dataControl.btnSetColor.ImageIndex = 0;
				}
				else
				{
					dataControl.btnSetColor.ImageIndex = 1;
				}
			}
			else
			{
				Column column = this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey_Color];
				if (column == null)
				{
					dataControl.comboBox2.SelectedIndex = 0;
				}
				else
				{
					dataControl.comboBox2.SelectedItem = column;
				}
				if (_presentationDescription.UseCharacteristics_Color)
				{
					dataControl.rbColorValue.Checked = true;
					if (_presentationDescription.Values_Color.Length > 0)
					{
						dataControl.btnSetColor.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetColor.ImageIndex = 1;
					}
				}
				else
				{
					dataControl.rbColorCat.Checked = true;
					if (_presentationDescription.Ranges_Color.Length > 0)
					{
						dataControl.btnSetColor.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetColor.ImageIndex = 1;
					}
				}
			}

			if (this._presentationDescription.ColumnKey_Size == VoidKey)
			{
				dataControl.comboBox3.SelectedIndex = 0;
				if (this._presentationDescription.DefaultSymbol != null)
				{
					dataControl.btnSetSize.ImageIndex = 0;
				}
				else
				{
					dataControl.btnSetSize.ImageIndex = 1;
				}
			}
			else
			{
				Column column = this._mapLayer.Layer.Columns[this._presentationDescription.ColumnKey_Size];
				if (column == null)
				{
					dataControl.comboBox3.SelectedIndex = 0;
				}
				else
				{
					dataControl.comboBox3.SelectedItem = column;
				}
				if (this._presentationDescription.UseCharacteristics_Size)
				{
					dataControl.rbSizeValue.Checked = true;
					if (this._presentationDescription.Values_Size.Length > 0)
					{
						dataControl.btnSetSize.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetSize.ImageIndex = 1;
					}
				}
				else
				{
					dataControl.rbSizeCat.Checked = true;
					if (this._presentationDescription.Ranges_Size.Length > 0)
					{
						dataControl.btnSetSize.ImageIndex = 0;
					}
					else
					{
						dataControl.btnSetSize.ImageIndex = 1;
					}
				}
			}

			// Repaints the default-symbol preview and the colour swatch for the state just loaded.
			dataControl.panel1.Refresh();
			dataControl.panel3.Refresh();
			if (this._presentationDescription.DefaultSymbol != null)
			{
				// Shown with one decimal in the current culture, e.g. a size of 3 becomes "3.0".
				// tbSize_TextChanged ignores this assignment because _initializing is still set.
				dataControl.tbSize.Text = this._presentationDescription.DefaultSymbol.Size.ToString("F1");
			}
			else
			{
				// Text shown when no default symbol exists.
				dataControl.tbSize.Text = 3f.ToString("F1");
			}
			
			if (this._presentationDescription.UseCharacteristics_Symbol)
			{
				dataControl.rbSymbolCat.Checked = true;
			}
			else
			{
				dataControl.rbSymbolValue.Checked = true;
			}
			if (this._presentationDescription.UseCharacteristics_Color)
			{
				dataControl.rbColorCat.Checked = true;
			}
			else
			{
				dataControl.rbColorValue.Checked = true;
			}
			if (this._presentationDescription.UseCharacteristics_Size)
			{
				dataControl.rbSizeCat.Checked = true;
			}
			else
			{
				dataControl.rbSizeValue.Checked = true;
			}
			// From here the handlers apply user edits to the description again.
			_initializing = false;
		}

		/// <summary>
		/// True only when all six range and value arrays are empty and both legend texts equal "".
		/// A single range, value or legend text makes the description count as already set up.
		/// </summary>
		private bool IsUnititialized(Symbol3DPortfolioPresentationDescription s)
		{
			return s.Ranges_Color.Length == 0 && s.Ranges_Symbol.Length == 0 && s.Ranges_Size.Length == 0 &&
				s.Values_Color.Length == 0 && s.Values_Symbol.Length == 0 && s.Values_Size.Length == 0 &&
				s.LegendTitle == "" && s.LegendSubtitle == "";
		}
		#endregion

		#region GUI event handlers

		/// <summary>
		/// After any change, the tooltip is set to the selected text and the radio buttons are
		/// enabled for the selection. During initialisation the handler stops there. Otherwise,
		/// picking "same" or a different column resets that dimension's key and clears its ranges
		/// and values. Picking the column already stored keeps them. Finally the previews repaint
		/// and legend texts are rebuilt. Exceptions go to HandleUnexpectedException.
		/// </summary>
		private void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				ComboBox comboBox = ((ComboBox)sender);
				this.toolTip1.SetToolTip(comboBox, comboBox.Text);
				if (comboBox == dataControl.comboBox1)
				{
					// Without a column there is no range-or-value choice, so both mode buttons are
					// disabled.
					if (comboBox.SelectedIndex == 0)
					{
						dataControl.rbSymbolCat.Enabled = false;
						dataControl.rbSymbolValue.Enabled = false;

						if (_initializing)
						{
							return;
						}
						if (_presentationDescription.ColumnKey_Symbol != VoidKey)
						{
							this._presentationDescription.ColumnKey_Symbol = VoidKey;
							this._presentationDescription.Ranges_Symbol = new Range[0];
							this._presentationDescription.Values_Symbol = new object[0];
							dataControl.btnSetSymbol.ImageIndex = 1;
						}
					}
					else
					{
						dataControl.rbSymbolCat.Enabled = true;
						// Text columns allow only the rbSymbolCat mode. Checking it here raises
						// rbSymbol_CheckedChanged, which, outside initialisation, clears the
						// symbol ranges and values and updates UseCharacteristics_Symbol.
						if (((Column)comboBox.SelectedItem).Type != LayerColumnType.Text)
						{
							dataControl.rbSymbolValue.Enabled = true;
						}
						else
						{
							dataControl.rbSymbolValue.Enabled = false;
							dataControl.rbSymbolCat.Checked = true;
						}

						if (_initializing)
						{
							return;
						}
						// Comparing keys keeps existing ranges and values when the selection
						// resolves to the column already stored.
						if (this._presentationDescription.ColumnKey_Symbol != ((Column)comboBox.SelectedItem).Key)
						{
							this._presentationDescription.ColumnKey_Symbol = ((Column)comboBox.SelectedItem).Key;
							this._presentationDescription.Ranges_Symbol = new Range[0];
							this._presentationDescription.Values_Symbol = new object[0];
							dataControl.btnSetSymbol.ImageIndex = 1;
						}
					}
				
				}
				else if (comboBox == dataControl.comboBox2)
				{
					if (comboBox.SelectedIndex == 0)
					{
						dataControl.rbColorCat.Enabled = false;
						dataControl.rbColorValue.Enabled = false;

						if (_initializing)
						{
							return;
						}
						if (this._presentationDescription.ColumnKey_Color != VoidKey)
						{
							this._presentationDescription.ColumnKey_Color = VoidKey;							
							this._presentationDescription.Ranges_Color = new Range[0];
							this._presentationDescription.Values_Color = new object[0];
							dataControl.btnSetColor.ImageIndex = 1;
						}
					}
					else
					{
						dataControl.rbColorCat.Enabled = true;
						if (((Column)comboBox.SelectedItem).Type != LayerColumnType.Text)
						{
							dataControl.rbColorValue.Enabled = true;
						}
						else
						{
							dataControl.rbColorValue.Enabled = false;
							dataControl.rbColorCat.Checked = true;
						}
						if (_initializing)
						{
							return;
						}
						if (this._presentationDescription.ColumnKey_Color != ((Column)comboBox.SelectedItem).Key)
						{
							this._presentationDescription.ColumnKey_Color = ((Column)comboBox.SelectedItem).Key;
							this._presentationDescription.Ranges_Color = new Range[0];
							this._presentationDescription.Values_Color = new object[0];
							dataControl.btnSetColor.ImageIndex = 1;
						}
					}		
				}
				else if (comboBox == dataControl.comboBox3)
				{
					// The size dimension also switches controls. Without a column, the size dialog
					// button is disabled and the default size box is enabled; picking a column
					// reverses this. The symbol and colour buttons stay enabled in the no-column
					// case because they edit DefaultSymbol.
					if (comboBox.SelectedIndex == 0)
					{
						dataControl.rbSizeCat.Enabled = false;
						dataControl.rbSizeValue.Enabled = false;
						dataControl.btnSetSize.Enabled = false;
						dataControl.lbSize1.Enabled = true;
						dataControl.lbSize2.Enabled = true;
						dataControl.tbSize.Enabled = true;
					
						if (_initializing)
						{
							return;
						}
						if (this._presentationDescription.ColumnKey_Size != VoidKey)
						{
							this._presentationDescription.ColumnKey_Size = VoidKey;							
							this._presentationDescription.Ranges_Size = new Range[0];
							this._presentationDescription.Values_Size = new object[0];
							dataControl.btnSetSize.ImageIndex = 1;
						}
					}
					else
					{
						dataControl.rbSizeCat.Enabled = true;
						dataControl.btnSetSize.Enabled = true;
						if (((Column)comboBox.SelectedItem).Type != LayerColumnType.Text)
						{
							dataControl.rbSizeValue.Enabled = true;
						}
						else
						{
							dataControl.rbSizeValue.Enabled = false;
							dataControl.rbSizeCat.Checked = true;
						}
						dataControl.lbSize1.Enabled = false;
						dataControl.lbSize2.Enabled = false;
						dataControl.tbSize.Enabled = false;

						if (_initializing)
						{
							return;
						}
						if (this._presentationDescription.ColumnKey_Size != ((Column)comboBox.SelectedItem).Key)
						{
							this._presentationDescription.ColumnKey_Size = ((Column)comboBox.SelectedItem).Key;
							this._presentationDescription.Ranges_Size = new Range[0];
							this._presentationDescription.Values_Size = new object[0];
							dataControl.btnSetSize.ImageIndex = 1;
						}
					}
				}

				dataControl.panel1.Refresh();
				dataControl.panel3.Refresh();
			
				// A column change always rebuilds the default legend texts.
				descriptionChanged(true);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// The path depends on control state. With combo entry 0, a default symbol is picked. With
		/// rbSymbolValue checked, the range editor opens. Otherwise the value editor opens.
		/// Cancelling any dialog leaves the description unchanged.
		/// </summary>
		private void Symbols_Click(object sender, EventArgs e)
		{
			if (dataControl.comboBox1.SelectedIndex == 0)
			{
				// DefaultSymbol may be null here. When set, its size and colour are copied onto the
				// picked symbol because the picker only chooses the shape, and size and colour
				// have their own controls.
				RgSymbol oldSymbol = _presentationDescription.DefaultSymbol;

				// The picker starts from the current default symbol. A null result leaves the
				// description and the controls unchanged.
				RgSymbol symbol = Dialogs.PickSymbol(null, dataControl.btnSetSymbol, this._presentationDescription.DefaultSymbol, false);
				if (symbol != null)
				{
					if (oldSymbol != null)
					{
						symbol.Size = oldSymbol.Size;
						symbol.Color = oldSymbol.Color;
					}
					symbol.UsesOriginalColor = false;
					_presentationDescription.DefaultSymbol = symbol;
					dataControl.btnSetSymbol.ImageIndex = 0;
					dataControl.panel1.Refresh();

					descriptionChanged(false);
				}
			}
			else if (dataControl.rbSymbolValue.Checked)
			{
				frmRange f = new frmRange("RgSymbol");

				// The range editor gets clones of the ranges, each carrying a clone of the symbol
				// at the same index. This requires Symbols to be at least as long as
				// Ranges_Symbol; for example, 3 ranges need Symbols[0] to Symbols[2].
				Range[] ranges = new Range[this._presentationDescription.Ranges_Symbol.Length];
				for (int i = 0; i < ranges.Length; ++i)
				{
					ranges[i] = (Range)this._presentationDescription.Ranges_Symbol[i].Clone();
					ranges[i].Symbol = (RgSymbol)this._presentationDescription.Symbols[i].Clone();
                }
                f.Init(this._mapLayer, ranges, this._presentationDescription.RangeBoundsMode_Symbol, this._presentationDescription.ColumnKey_Symbol);

				if (f.ShowDialog(this) == DialogResult.OK)
				{
					this._presentationDescription.Ranges_Symbol = f.Ranges;
					this._presentationDescription.Symbols = f.Symbols;
					this._presentationDescription.RangeBoundsMode_Symbol = f.RangeBoundsMode;
					dataControl.btnSetSymbol.ImageIndex = 0;

					descriptionChanged(true);
				}
			}
			else
			{
				// All three lists are passed to the dialog, but only Values_Symbol and Symbols are
				// read back on OK.
				frmValues f = new frmValues(1);
				f.Init(this._mapLayer, this._presentationDescription.ColumnKey_Symbol, this._presentationDescription.Values_Symbol, this._presentationDescription.Symbols, this._presentationDescription.Colors, this._presentationDescription.Sizes);
				if (f.ShowDialog(this) == DialogResult.OK)
				{
					this._presentationDescription.Values_Symbol = f.Values;
					this._presentationDescription.Symbols = f.Symbols;
					dataControl.btnSetSymbol.ImageIndex = 0;

					descriptionChanged(true);
				}
			}
		}

		private void Colors_Click(object sender, EventArgs e)
		{
			if (dataControl.comboBox2.SelectedIndex == 0)
			{
				// With combo entry 0, the colour belongs to DefaultSymbol, which must therefore be
				// set.
				Color color = this._presentationDescription.DefaultSymbol.Color;
				if (Dialogs.PickSolidColor(null, dataControl.btnSetColor, ref color) == DialogResult.OK)
				{
					this._presentationDescription.DefaultSymbol.Color = color;

					descriptionChanged(false);
				}
				// The button image and both previews update even when the colour dialog is
				// cancelled.
				dataControl.btnSetColor.ImageIndex = 0;
				dataControl.panel1.Refresh();
				dataControl.panel3.Refresh();
				return;
			}
			if (dataControl.rbColorValue.Checked)
			{
				frmRange frm = new frmRange("SolidBrush");
				// Each range's Brush is first rebuilt from Colors[i], so Colors must be at least
				// as long as Ranges_Color. The description's own Range objects are then passed to
				// the editor.
				for (int i = 0; i < this._presentationDescription.Ranges_Color.Length; i++)
				{
					this._presentationDescription.Ranges_Color[i].Brush = new RgBrush(this._presentationDescription.Colors[i]);
				}
				frm.Init(this._mapLayer, this._presentationDescription.Ranges_Color, this._presentationDescription.RangeBoundsMode_Color, this._presentationDescription.ColumnKey_Color);
				if (frm.ShowDialog(this) == DialogResult.OK)
				{
					this._presentationDescription.Ranges_Color = frm.Ranges;
					this._presentationDescription.Colors = frm.Colors;
					this._presentationDescription.RangeBoundsMode_Color = frm.RangeBoundsMode;
					dataControl.btnSetColor.ImageIndex = 0;

					descriptionChanged(true);
				}
			}
			else
			{
				// Only Values_Color and Colors are read back from the dialog.
				frmValues f = new frmValues(4);
				f.Init(this._mapLayer, this._presentationDescription.ColumnKey_Color, this._presentationDescription.Values_Color, this._presentationDescription.Symbols, this._presentationDescription.Colors, this._presentationDescription.Sizes);
				if (f.ShowDialog(this) == DialogResult.OK)
				{
					this._presentationDescription.Values_Color = f.Values;
					this._presentationDescription.Colors = f.Colors;
					dataControl.btnSetColor.ImageIndex = 0;

					descriptionChanged(true);
				}
			}
		}

		private void Sizes_Click(object sender, EventArgs e)
		{
			// Nothing happens while the size combo is on "same"; the handler for that combo also
			// disables this button then.
			if (dataControl.comboBox3.SelectedIndex > 0)
			{
				if (dataControl.rbSizeValue.Checked)
				{
					frmRange frm = new frmRange("Size");
					for (int i = 0; i < this._presentationDescription.Ranges_Size.Length; i++)
					{
						// Copies Sizes[i] into each range before editing, so Sizes must be at
						// least as long as Ranges_Size.
						this._presentationDescription.Ranges_Size[i].Size = this._presentationDescription.Sizes[i];
					}
					frm.Init(this._mapLayer, this._presentationDescription.Ranges_Size, this._presentationDescription.RangeBoundsMode_Size, this._presentationDescription.ColumnKey_Size);
					// The editor starts from the scaler values kept in the _defScaler fields.
					frm.SetScalerValues(_defScalerEqualSize, _defScalerFromScale, _defScalerToScale);
					if (frm.ShowDialog(this) == DialogResult.OK)
					{
						frm.GetScalerValues(out _defScalerEqualSize, out _defScalerFromScale, out _defScalerToScale);
						this._presentationDescription.Ranges_Size = frm.Ranges;
						this._presentationDescription.Sizes = frm.Sizes;
						this._presentationDescription.RangeBoundsMode_Size = frm.RangeBoundsMode;
						dataControl.btnSetSize.ImageIndex = 0;

						descriptionChanged(true);
					}
				}
				else
				{
					// Only Values_Size and Sizes are read back, together with the scaler values.
					frmValues f = new frmValues(3);
					f.Init(this._mapLayer, this._presentationDescription.ColumnKey_Size, this._presentationDescription.Values_Size, this._presentationDescription.Symbols, this._presentationDescription.Colors, this._presentationDescription.Sizes);
					f.SetScalerValues(_defScalerEqualSize, _defScalerFromScale, _defScalerToScale);
					if (f.ShowDialog(this) == DialogResult.OK)
					{
						f.GetScalerValues(out _defScalerEqualSize, out _defScalerFromScale, out _defScalerToScale);
						this._presentationDescription.Values_Size = f.Values;
						this._presentationDescription.Sizes = f.Sizes;
						dataControl.btnSetSize.ImageIndex = 0;

						descriptionChanged(true);
					}
				}
			}
		}

		/// <summary>
		/// Previews the default symbol only while combo entry 0 is selected; otherwise the panel is
		/// filled with the control colour. The clip leaves 2 pixels at the left and top and 4 at
		/// the right and bottom; for a 100 x 50 panel, drawing is limited to x 2..96 and y 2..46.
		/// </summary>
		private void panel1_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				if (dataControl.comboBox1.SelectedIndex == 0)
				{
					e.Graphics.SetClip(new Rectangle(2, 2, dataControl.panel1.Width - 6, dataControl.panel1.Height - 6));

					// draw default symbol
					this._presentationDescription.DefaultSymbol.DrawTo(e.Graphics, false, PreviewBackground.White, true);

					e.Graphics.ResetClip();
				}
				else
				{
					SolidBrush br = new SolidBrush(SystemColors.Control);
					e.Graphics.FillRectangle(br, new Rectangle(0, 0, dataControl.panel1.Width, dataControl.panel1.Height));
					br.Dispose();
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}

		/// <summary>
		/// Colour swatch. It is filled with DefaultSymbol's colour while combo entry 0 is selected,
		/// and with the control colour otherwise.
		/// </summary>
		private void panel3_Paint(object sender, PaintEventArgs e)
		{
			Brush br = new SolidBrush(this._presentationDescription.DefaultSymbol.Color);

			try
			{
				if (dataControl.comboBox2.SelectedIndex == 0)
				{
					e.Graphics.SetClip(new Rectangle(0, 0, dataControl.panel1.Width, dataControl.panel1.Height));

					// fill panel with color
					e.Graphics.FillRectangle(br, new Rectangle(0, 0, dataControl.panel3.Width, dataControl.panel3.Height));

					e.Graphics.ResetClip();
				}
				else
				{
					SolidBrush br2 = new SolidBrush(SystemColors.Control);
					e.Graphics.FillRectangle(br2, new Rectangle(0, 0, dataControl.panel3.Width, dataControl.panel3.Height));
					br2.Dispose();
				}
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
			br.Dispose();
		}

		/// <summary>
		/// Parses the text in the current culture. On success the value becomes DefaultSymbol.Size.
		/// On failure the box reverts to the current size formatted "F1", e.g. typing "abc" over a
		/// size of 3 gives "3.0". That assignment re-enters this handler once with text that
		/// parses. Both paths report a change.
		/// </summary>
		private void tbSize_TextChanged(object sender, EventArgs e)
		{
			if (_initializing)
			{
				return;
			}
			
			float size = _presentationDescription.DefaultSymbol.Size;
			if (float.TryParse(dataControl.tbSize.Text, out size))
			{
				_presentationDescription.DefaultSymbol.Size = size;
			}
			else
			{
				dataControl.tbSize.Text = _presentationDescription.DefaultSymbol.Size.ToString("F1");
			}

			descriptionChanged(false);
		}

		/// <summary>
		/// A mode switch discards the symbol ranges and values, because they belong to the mode
		/// just left, and marks the button as unconfigured.
		/// </summary>
		private void rbSymbol_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
			{
				return;
			}

			if (dataControl.rbSymbolValue.Checked)
			{
				this._presentationDescription.UseCharacteristics_Symbol = true;
			}
			else
			{
				this._presentationDescription.UseCharacteristics_Symbol = false;
			}
			this._presentationDescription.Ranges_Symbol = new Range[0];
			this._presentationDescription.Values_Symbol = new object[0];

			dataControl.btnSetSymbol.ImageIndex = 1;

			descriptionChanged(false);
		}

		private void rbColor_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
			{
				return;
			}

			if (dataControl.rbColorValue.Checked)
			{
				this._presentationDescription.UseCharacteristics_Color = true;
			}
			else
			{
				this._presentationDescription.UseCharacteristics_Color = false;
			}
			this._presentationDescription.Ranges_Color = new Range[0];
			this._presentationDescription.Values_Color = new object[0];

			dataControl.btnSetColor.ImageIndex = 1;

			descriptionChanged(false);
		}
		/// <summary>
		/// Unlike the symbol and colour mode handlers, this one passes true, so the legend texts
		/// are rebuilt.
		/// </summary>
		private void rbSizeValue_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
			{
				return;
			}

			if (dataControl.rbSizeValue.Checked)
			{
				this._presentationDescription.UseCharacteristics_Size = true;
			}
			else
			{
				this._presentationDescription.UseCharacteristics_Size = false;
			}
			this._presentationDescription.Ranges_Size = new Range[0];
			this._presentationDescription.Values_Size = new object[0];

			dataControl.btnSetSize.ImageIndex = 1;

			descriptionChanged(true);
		}
		#endregion
		#endregion

		public override string InitializationErrorMessage
		{
			get
			{
				return this._initializationErrorMessage;
			}
		}

		/// <summary>
		/// Sets the Multidimensional Symbols presentation initialized by this control to the <see cref="MapLayer"/> passed in 
		/// the call of the <see cref="Init"/> method of this control instance.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			try
			{
				// The three mode flags are taken from the Cat radio buttons just before validation
				// and replace whatever the handlers stored.
				_presentationDescription.UseCharacteristics_Symbol = dataControl.rbSymbolCat.Checked;
				_presentationDescription.UseCharacteristics_Color = dataControl.rbColorCat.Checked;
				_presentationDescription.UseCharacteristics_Size = dataControl.rbSizeCat.Checked;

				// On a failed check a hint has already been shown and a control focused, so
				// nothing is applied and no transaction is opened.
				if (!checkDescription())
				{
					return;
				}

				// Initialising, storing the description under the layer key (the store
				// initPresentation reads from) and activating run as one layout transaction. Any
				// exception rolls the transaction back and is reported.
				this._mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

				this._mapLayer.Presentations.Symbol3DPortfolio.Initialize(this._presentationDescription);
				DialogManager.Instance.AddSymbol3DPortfolioPresentationDescription(this._mapLayer.Layer.Key, this._presentationDescription);

				this._mapLayer.Presentations.Symbol3DPortfolio.Activate();
				this._mapLayer.Map.Layout.CommitTransaction();

				return;
			}
			catch (Exception exc)
			{
				this._mapLayer.Map.Layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, exc);
			}
			
		}

		/// <summary>
		/// Shape layers show fill, pen and font; text-label lists show pen and font; region lists
		/// show font only; any other layer type shows none. These match what
		/// AdjustFormatTabsVisibility makes visible.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if (this._mapLayer.Layer.Type == LayerType.Shape)
			{
				return formatType == FormatType.Fill || formatType == FormatType.Pen || formatType == FormatType.Font;
			}
			else if (this._mapLayer.Layer.Type == LayerType.TextLabelList)
			{
				return formatType == FormatType.Pen || formatType == FormatType.Font;
			}
			else if (this._mapLayer.Layer.Type == LayerType.RegionsList)
			{
				return formatType == FormatType.Font;
			}
			return false;
		}

		/// <summary>
		/// Returns true at once for other layers. For this layer, the type-change flag is set only
		/// when changes is non-null, the changed column drives any of the three dimensions, and
		/// changes contains ColumnType. Init reruns in every case, so columns deleted from the
		/// layer are reset by checkDescription even without a type change. The flag is cleared
		/// again afterwards.
		/// </summary>
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			if (!this._mapLayer.Layer.Equals(layer))
			{
				return true;
			}

			this._columnTypeChanged = false;

			if (changes != null)
			{
				if (this._presentationDescription.ColumnKey_Symbol == column.Key || this._presentationDescription.ColumnKey_Color == column.Key || this._presentationDescription.ColumnKey_Size == column.Key)
				{
					for (int i = 0; i < changes.Length; ++i)
					{
						if (changes[i] == ColumnChangeEventInfo.ColumnType)
						{
							this._columnTypeChanged = true;
							break;
						}
					}
				}
			}

			bool initialized = Init(this._mapLayer, false);

			this._columnTypeChanged = false;
			return initialized;
		}

		public override bool HasAnyTextboxFocus()
		{
			// tbSize is the only text box this control checks.
			return dataControl.tbSize.Focused;
		}

		/// <summary>
		/// Format tabs are switched per layer type as in IsFormatTypeVisible; the Symbol and
		/// Unknown tabs are always hidden, and other layer types are left unchanged.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			if (this._mapLayer.Layer.Type == LayerType.Shape)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Font, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
			else if (this._mapLayer.Layer.Type == LayerType.TextLabelList)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Font, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
			else if (this._mapLayer.Layer.Type == LayerType.RegionsList)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, false);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Font, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
		}

		/// <summary>
		/// Checks symbol, then colour, then size; the first failure shows a hint, focuses the
		/// related control and returns false. A dimension with a column needs a non-empty active
		/// list (Values when UseCharacteristics is set, Ranges otherwise) whose length matches
		/// Symbols, Colors or Sizes. Example: 4 colour ranges with 3 colours gives the
		/// ColorsInvalid hint. A dimension without a column needs DefaultSymbol, and the size
		/// dimension also needs a size above 0.
		/// </summary>
		private bool checkDescription()
		{
			if (this._presentationDescription.ColumnKey_Symbol != VoidKey)
			{
				if (this._presentationDescription.UseCharacteristics_Symbol)
				{
					if (this._presentationDescription.Values_Symbol.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SymbolsMissing"));
						dataControl.btnSetSymbol.Focus();
						return false;
					}
					else if (this._presentationDescription.Symbols.Length != this._presentationDescription.Values_Symbol.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SymbolsInvalid"));
						dataControl.btnSetSymbol.Focus();
						return false;
					}
				}
				else
				{
					if (this._presentationDescription.Ranges_Symbol.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SymbolsMissing"));
						dataControl.btnSetSymbol.Focus();
						return false;
					}
					else if (this._presentationDescription.Symbols.Length != this._presentationDescription.Ranges_Symbol.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SymbolsInvalid"));
						dataControl.btnSetSymbol.Focus();
						return false;
					}
				}
			}
			else if (this._presentationDescription.DefaultSymbol == null)
			{
				GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_DefaultSymbolMissing"));
				dataControl.btnSetSymbol.Focus();
				return false;
			}

			if (this._presentationDescription.ColumnKey_Color != VoidKey)
			{
				if (this._presentationDescription.UseCharacteristics_Color)
				{
					if (this._presentationDescription.Values_Color.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_ColorsMissing"));
						dataControl.btnSetColor.Focus();
						return false;
					}
					else if (this._presentationDescription.Colors.Length != this._presentationDescription.Values_Color.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_ColorsInvalid"));
						dataControl.btnSetColor.Focus();
						return false;
					}
				}
				else
				{
					if (this._presentationDescription.Ranges_Color.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_ColorsMissing"));
						dataControl.btnSetColor.Focus();
						return false;
					}
					else if (this._presentationDescription.Colors.Length != this._presentationDescription.Ranges_Color.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_ColorsInvalid"));
						dataControl.btnSetColor.Focus();
						return false;
					}
				}
			}
			else if (this._presentationDescription.DefaultSymbol == null)
			{
				GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_DefaultSymbolMissing"));
				dataControl.btnSetSymbol.Focus();
				return false;
			}

			if (this._presentationDescription.ColumnKey_Size != VoidKey)
			{
				if (this._presentationDescription.UseCharacteristics_Size)
				{
					if (this._presentationDescription.Values_Size.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SizesMissing"));
						dataControl.btnSetSize.Focus();
						return false;
					}
					else if (this._presentationDescription.Sizes.Length != this._presentationDescription.Values_Size.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SizesInvalid"));
						dataControl.btnSetSize.Focus();
						return false;
					}
				}
				else
				{
					if (this._presentationDescription.Ranges_Size.Length == 0)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SizesMissing"));
						dataControl.btnSetSize.Focus();
						return false;
					}
					else if (this._presentationDescription.Sizes.Length != this._presentationDescription.Ranges_Size.Length)
					{
						GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_SizesInvalid"));
						dataControl.btnSetSize.Focus();
						return false;
					}
				}
			}
			else
			{
				if (this._presentationDescription.DefaultSymbol == null)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_DefaultSymbolMissing"));
					dataControl.btnSetSymbol.Focus();
					return false;
				}
				else if (this._presentationDescription.DefaultSymbol.Size <= 0)
				{
					GuiMessages.ShowHint(GuiManager.StringTable.Get("Symbol3DPortfolio_DefaultSizeInvalid"));
					dataControl.tbSize.Focus();
					return false;
				}
			}
			return true;
		}

		/// <summary>
        /// Stores the state of the "Show Objects" button of the toolbar in the presentation description.
		/// </summary>
		private void handle__PresentationToolbar_ShowHideLayerObjectsClicked(object sender, EventArgs e)
        {
			// Only the outline flag changes, so the legend texts are not rebuilt.
			_presentationDescription.DrawObjectOutlines = dataControl.Toolbar.ShowLayerObjects;
			descriptionChanged(false);
        }

        /// <summary>
        /// Refreshes the dirty state of whichever page is now shown. The Data tab re-reports the
        /// description, the settings tab asks the attached settings control, and any other tab asks
        /// the attached format control. A null tab is ignored.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
                return;

            if (e.Tab.Key == "Data")
            {
                DirtyChecker.DataChanged(this._mapLayer, this._presentationDescription);
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
				if (_attachedSettingsControl != null)
				{
					_attachedSettingsControl.UpdateDirtyState();
				}
			}
			else
			{
				IndividualFormatControl_v13 ifc = this.AttachedFormatControl;
				if (ifc != null)
				{
					ifc.UpdateDirtyState();
				}
			}
				
        }

		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
		{
			base.ShowLegendSettings(this._mapLayer);
		}
		#region Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns toolTip1, so disposing it also disposes the tooltip.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Symbol3DPortfolioPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
			UltraTab ultraTab1 = new UltraTab();
			this.ultraTabPageControl1 = new UltraTabPageControl();
			this.dataControl = new SymeLor.GeoMarketing.Gui.Presentations.Symbol3DPortfolioDataControl();
			this.toolTip1 = new ToolTip(this.components);
			this.ultraTabControl1 = new UltraTabControl();
			this.ultraTabSharedControlsPage1 = new UltraTabSharedControlsPage();
			this.ultraTabPageControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Controls.Add(this.dataControl);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// dataControl
			// 
			resources.ApplyResources(this.dataControl, "dataControl");
			this.dataControl.Name = "dataControl";
			// 
			// ultraTabControl1
			// 
			appearance1.BackColor = Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			this.ultraTabControl1.Appearance = appearance1;
			appearance11.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			this.ultraTabControl1.ClientAreaAppearance = appearance11;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = UltraTabControlStyle.Office2007Ribbon;
			ultraTab1.Key = "Data";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new UltraTab[] {
            ultraTab1});
			this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// Symbol3DPortfolioPresentationControl_v13
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "Symbol3DPortfolioPresentationControl_v13";
			resources.ApplyResources(this, "$this");
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		
	}
}
