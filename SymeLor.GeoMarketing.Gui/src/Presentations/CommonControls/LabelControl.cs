/*
 * Edits the label settings of one map layer: the label columns with their fonts, the visibility
 * mode, alignment, connection pen, angle and toolbar options. Setting MapLayer reads the layer's
 * combined label format into the controls and fields, then copies that state into
 * _currentLabelData and passes it to DirtyChecker as the initial data. Each control event updates
 * the preview grid or a field, mirrors the change into _currentLabelData and reports it to
 * DirtyChecker. ApplySettings writes everything back to the layer inside one transaction on the
 * map layout. Init fills the font lists, which the font controls look up by index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Steuerelement zum Formatieren von Beschriftungen.
	/// </summary>
	internal partial class LabelControl : UserControl
	{
		#region Member

		/// <summary>
		/// Size choices offered in cbFontSize, in the same order as the combo items, because
		/// handle_cbFontSize_SelectedIndexChanged maps a selected index straight back into this
		/// array.
		/// </summary>
		private readonly float[] _fontSizes = new float[]
		{
			4, 5, 6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72
		};
		
		/// <summary>
		/// Layer being edited; most methods dereference it without a null check, so MapLayer must
		/// be set before they run.
		/// </summary>
		private MapLayer _mapLayer;
		/// <summary>
		/// Label format read from the layer by updateCommonLabelFormat, either for the selected
		/// objects or for all objects.
		/// </summary>
		private CombinedLabelFormat _commonLabelFormat;
		/// <summary>
		/// Fonts of the first selected object, or of the first object, or one default font per
		/// label column in an empty layer; matched to label columns by position.
		/// </summary>
		private RgFont[] _initialFonts;

		/// <summary>
		/// While true, the font control handlers return early so that filling the controls in code
		/// does not write back to the preview or mark data as changed.
		/// </summary>
		private bool _initializingFontControls;
		/// <summary>
		/// FontFamily built from the selected family name; checkFontStyle asks it which styles
		/// exist. It is disposed and replaced whenever the family selection changes.
		/// </summary>
		private FontFamily _selectedFontFamily;
		/// <summary>
		/// NaN means the selected columns have no common size or the typed text was invalid; in
		/// that case no size is passed to the preview.
		/// </summary>
		private float _selectedFontSize = float.NaN;
		/// <summary>
		/// NaN means no common angle; it is then stored with Angle_Valid set to svInvalid.
		/// </summary>
		private float _labelAngle = float.NaN;
		
		private bool _controlInitialized;
		/// <summary>
		/// False when the selected fonts differ in colour; the selector then shows Transparent and
		/// the colour is not passed to the preview until the user picks one.
		/// </summary>
		private bool _foreColorValid;
		private bool _backColorValid;

		private VisibilityRange _visibilityRange;
		private RgPen _connectionPen;
		/// <summary>
		/// Minimum label distance for line layers; updateControls sets -1 for every other layer
		/// type.
		/// </summary>
		private int _labelDistance;

		/// <summary>
		/// Snapshot of the current dialog state that is handed to DirtyChecker, both as initial
		/// data and on each change.
		/// </summary>
		private LabelData _currentLabelData;

		/// <summary>
		/// Object count taken when MapLayer was last set; UpdateAfterLayerContentChanged compares
		/// it with the live count to spot a layer that was empty and has now been filled.
		/// </summary>
		private int _initialNumberOfLayerObjects;

		#endregion

		#region Init

		public LabelControl()
		{
			// Controls exist only after this call, so all event wiring below must come after it.
			InitializeComponent();

			// Without a GuiManager instance the control keeps only its designer layout: no
			// handlers, tooltips or info panel setup.
			if (GuiManager.Instance == null)
				return;

			labelPreview.SelectionChanged += new EventHandler(handle_labelPreview_SelectionChanged);
			labelPreview.ApplyFontCheckedChanged += new LabelColumnDefinerControl.CheckedChangedHandler(handle_labelPreview_ApplyFontCheckedChanged);
			labelPreview.LabelColumnsChanged += new EventHandler(handle_labelPreview_LabelColumnsChanged);
			cbFontFamily.SelectedIndexChanged += new EventHandler(handle_cbFontFamily_SelectedIndexChanged);
			cbFontSize.SelectedIndexChanged += new EventHandler(handle_cbFontSize_SelectedIndexChanged);
			cbFontSize.KeyDown += new KeyEventHandler(handle_cbFontSize_KeyDown);
			cbFontSize.KeyPress += new KeyPressEventHandler(handle_cbFontSize_KeyPress);
			cbFontSize.LostFocus += new EventHandler(handle_cbFontSize_LostFocus);
			cbFontEffect.SelectedIndexChanged += new EventHandler(handle_cbFontEffect_SelectedIndexChanged);
			cbFontEffect.DrawItem += new DrawItemEventHandler(handle_cbFontEffect_DrawItem);
			ckbFontBold.CheckedChanged += new EventHandler(handle_ckbFontBold_CheckedChanged);
			ckbFontStrikeout.CheckedChanged += new EventHandler(handle_ckbFontStrikeout_CheckedChanged);
			ckbFontUnderline.CheckedChanged += new EventHandler(handle_ckbFontUnderline_CheckedChanged);
			ckbFontItalic.CheckedChanged += new EventHandler(handle_ckbFontItalic_CheckedChanged);
			fbColorSelector.ForegroundChanged += new EventHandler(handle_fbColorSelector_ForegroundChanged);
			fbColorSelector.BackgroundChanged += new EventHandler(handle_fbColorSelector_BackgroundChanged);
			btnManageColumns.Click += new EventHandler(handle_btnManageColumns_Click);
			btnUp.Click += new EventHandler(handle_btnUp_Click);
			btnDown.Click += new EventHandler(handle_btnDown_Click);
			_toolbar.ShowExtendedSettingsClicked += new EventHandler(handle_toolbar_ShowExtendedSettingsClicked);
			_toolbar.SettingsChanged += new EventHandler(handle_toolbar_SettingsChanged);
			rbLabelsOn.Click += new EventHandler(handle_rbLabelsOn_Click);
			rbLabelsOff.Click += new EventHandler(handle_rbLabelsOff_Click);
			rbLabelsAuto.Click += new EventHandler(handle_rbLabelsAuto_Click);
			infoControl_LabelsInvisible1.ShowLabelsClicked += new EventHandler(handle_infoControl_LabelsInvisible1_ShowLabelsClicked);
					
			ultraToolTipManager1.DisplayStyle = Infragistics.Win.ToolTipDisplayStyle.Standard;
			ultraToolTipManager1.SetUltraToolTip(rbLabelsOn, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.LabelVisibilityOn, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));
			ultraToolTipManager1.SetUltraToolTip(rbLabelsOff, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.LabelVisibilityOff, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));
			ultraToolTipManager1.SetUltraToolTip(rbLabelsAuto, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.LabelVisibilityAuto, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));

			ultraToolTipManager1.SetUltraToolTip(btnManageColumns, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.TT_LabelControl_BtnManageColumns, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));
			ultraToolTipManager1.SetUltraToolTip(btnUp, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.TT_LabelControl_BtnUp, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));
			ultraToolTipManager1.SetUltraToolTip(btnDown, new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiStrings.TT_LabelControl_BtnDown, Infragistics.Win.ToolTipImage.Info, "", Infragistics.Win.DefaultableBoolean.True));

			// Hides the different-format info panel, which also sets the preview height to its
			// full value.
			infoControl_DifferentLabelFormat1.Init(labelPreview);
			setDifferentLabelsInfoVisible(false);
			label2.Visible = false;
		}


		public void Init()
		{
			// Guard makes repeated calls harmless, so the lists are filled and the preview set up
			// only once.
			if (_controlInitialized)
				return;

			initLists();

			labelPreview.Init();

			_controlInitialized = true;
		}

		#endregion Init

		
		#region Properties

		public MapLayer MapLayer
		{
			get { return _mapLayer; }
			set 
			{

				// A null value keeps the previous layer and controls, but the snapshot below is
				// still rebuilt from whatever the controls show.
				if (value != null)
				{
					this._mapLayer = value;
					// Recorded so UpdateAfterLayerContentChanged can reload once the first objects
					// arrive in an empty layer.
					this._initialNumberOfLayerObjects = this._mapLayer.Layer.ObjectCount;
					updateControls();

					// Invisible labels replace the preview with the info panel and turn off the up
					// and down buttons.
					if (getVisibility() == LabelVisibilityMode.Invisible)
						setLabelsHiddenInfoVisible(true);
					else
						setLabelsHiddenInfoVisible(false);
				}

				// The controls are filled before the snapshot is taken, so the initial data
				// matches what is shown and the dialog starts as not changed.
				updateLabelData_LabelColumnsChanged(false);
				updateLabelData_VisibilityChanged(false);
				updateLabelData_FontChanged(false);
				updateLabelData_SettingsChanged(false);

				DirtyChecker.SetInitialData(_currentLabelData);
			}
		}

		#endregion Properties

		#region Public methods

		public void ApplySettings()
		{
			// Collects the column keys in their current grid order; this order becomes the layer's
			// label column order.
			List<LabelColumnListEntry> labelColumnsEntrys = labelPreview.LabelColumns;
			string[] labelColumns = new string[labelColumnsEntrys.Count];
			for (int i = 0; i < labelColumnsEntrys.Count; i++)
				labelColumns[i] = labelColumnsEntrys[i].Column.Key;

			// One font per grid row, by the same index as labelColumnsEntrys.
			RgFont[] fonts = labelPreview.GetFonts();

			// Alternative Fonts ermitteln
			// Für alle Spalten, die im Layer schon als Beschriftung definiert sind und bei denen im Dialog die
			// Schrift nicht verändert wurde, muß die Alternativschrift verändert werden.
			// Zugrundegelegt wird hier für jede Spalte die Regel, daß die Alternativschrift des Dialoges neu 
			// gesetzt wird, wenn die betrachtete Spalte bisher nicht als Beschriftung definiert war. Ansonsten
			// bleibt die Alternativschrift unverändert und wird nicht aus dem Dialog gelesen.
			RgFont[] alternativeFonts = new RgFont[labelColumnsEntrys.Count];
			// Example: the layer already labels A, and the grid holds A and B. The result is
			// [null, font of B], so only the newly added column gets an alternative font from the
			// dialog.
			for (int i = 0; i < labelColumnsEntrys.Count; i++)
			{
				// Must be checked before LabelColumns is overwritten below, because it compares
				// with the columns the layer had before.
				if (!this._mapLayer.LabelColumns.Contains(labelColumnsEntrys[i].Column.Key))
					alternativeFonts[i] = fonts[i];
				else
					alternativeFonts[i] = null;
			}

			((ProjectResource)_mapLayer.Map.Layout).StartTransaction("TA_FormatLabel");

			// Any failure rolls back the whole transaction, so columns, fonts and format are
			// applied together or not at all.
			try
			{
				// Columns are assigned first, so the invalid format created below is sized by the
				// new column count.
				_mapLayer.LabelColumns = labelColumns;

				// Schriftart und Schriftstil
				if (_mapLayer.Layer.IsAnySelected())
				{
					// Alternativ-Schriftart, soweit nicht schon Beschriftung vorhanden.
					_mapLayer.SetLabelFonts(-3, alternativeFonts, AttributeUpdateType.All);
					// Schriftart und Schriftstil für die markierten Objekte
					_mapLayer.SetLabelFonts(-2, fonts, AttributeUpdateType.All);
				}
				else
				{
					// Da nichts selektiert ist, alle Schriftarten auf alle Objekte im Layer anwenden
					_mapLayer.SetLabelFonts(-3, fonts, AttributeUpdateType.All);
				}


				#region Erscheinungsbild
				// Starts with every setting invalid; each block then marks a setting valid only
				// when the dialog holds a definite value, so undefined controls do not overwrite
				// the objects' own values.
				CombinedLabelFormat commonLabelFormat = new CombinedLabelFormat();
				commonLabelFormat.CreateInvalid(_mapLayer.LabelColumns.Length);

				// Sichtbarkeit
				commonLabelFormat.Visibility = getVisibility();
				// Undefined comes from getVisibility when no radio button is checked, which
				// happens when the objects had mixed visibility.
				if (commonLabelFormat.Visibility == LabelVisibilityMode.Undefined)
					commonLabelFormat.Visibility_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.Visibility_Valid = SettingValidity.svValid;

				// Positioniermethode
				commonLabelFormat.LabelAlignmentType = _toolbar.ObjectAlignmentType;
				if (_toolbar.ObjectAlignmentType == LabelAlignmentType.Undefined)
					commonLabelFormat.LabelAlignmentType_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.LabelAlignmentType_Valid = SettingValidity.svValid;
				commonLabelFormat.LabelAlignment = _toolbar.ObjectAlignment;
				if (_toolbar.ObjectAlignment == LabelAlignment.Undefined)
					commonLabelFormat.LabelAlignment_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.LabelAlignment_Valid = SettingValidity.svValid;

				// Spaltenausrichtung
				commonLabelFormat.ColumnAlignment = _toolbar.ColumnAlignment;
				if (_toolbar.ColumnAlignment == LabelColumnAlignment.Undefined)
					commonLabelFormat.ColumnAlignment_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.ColumnAlignment_Valid = SettingValidity.svValid;

				// Verbindungslinie
				commonLabelFormat.Pen = _connectionPen;
				// A null pen comes from updateControls when the pen was neither valid nor default
				// for the objects.
				if (_connectionPen == null)
					commonLabelFormat.Pen_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.Pen_Valid = SettingValidity.svValid;

				// Textdrehung
				commonLabelFormat.Angle = _labelAngle;
				// NaN marks an angle that differed between objects or was invalid, so the objects
				// keep their own angles.
				if (double.IsNaN(_labelAngle))
					commonLabelFormat.Angle_Valid = SettingValidity.svInvalid;
				else
					commonLabelFormat.Angle_Valid = SettingValidity.svValid;


				// Eigenschaften den Objekten setzen
				int labelKey = _mapLayer.Layer.IsAnySelected() ? -2 : -3;
				// Uses the same key rule as updateCommonLabelFormat: -2 when anything is selected,
				// -3 otherwise, so the format goes back to the objects it was read from.
				_mapLayer.SetCommonLabelFormat(labelKey, commonLabelFormat);


				// Einstellungen
				_mapLayer.LabelOverlappingControlActive = _toolbar.OverlapControlActive;
				_mapLayer.HasConstantFonts = _toolbar.FontSizeConstant;
				_mapLayer.ShowLabelsOnTop = _toolbar.LabelsOnTop;

				_mapLayer.LabelVisibilityRange = _visibilityRange;
				_mapLayer.MinimumLabelDistance = _labelDistance;
				#endregion
				
				// After a successful apply the current state becomes the new baseline for change
				// detection.
				DirtyChecker.SetInitialData(_currentLabelData);
				((ProjectResource)_mapLayer.Map.Layout).CommitTransaction();
			}
			catch
			{
				((ProjectResource)_mapLayer.Map.Layout).RollbackTransaction();
				// Rethrows after the rollback so the caller still sees the failure.
				throw;
			}
		}


		public void UpdateDirtyState()
		{
			// Reports the current snapshot to DirtyChecker without changing it.
			DirtyChecker.DataChanged(_currentLabelData);
		}

		public void MapLayerSelectionChanged(MapLayer mapLayer)
		{
			// Reloads only when the event concerns the layer being edited; other layers' selection
			// changes are ignored.
			if (this._mapLayer.Equals(mapLayer))
				updateControls();
		}

		public void UpdateFontSizes()
		{
			// Rereads the whole layer format; the font sizes are only one part of that.
			updateControls();
		}

		public void VisibilityRangeChanged(MapLayer mapLayer)
		{
			if (!this._mapLayer.Equals(mapLayer))
				return;

			// Takes over only the settings that are edited outside this control; fonts and columns
			// stay as they are in the dialog.
			_visibilityRange = _mapLayer.LabelVisibilityRange;
			try
			{
				// Flag is raised while the toolbar is updated in code and cleared in the finally
				// block, even if one of the updates throws.
				_toolbar.IgnoreToolClickEvents = true;
				_toolbar.InitOverlapControl(_mapLayer.LabelOverlappingControlActive);
				_toolbar.InitFontSizeZoomEfffect(_mapLayer.HasConstantFonts);
				_toolbar.InitLabelsOnTop(_mapLayer.ShowLabelsOnTop);
			}
			catch
			{
			}
			finally
			{
				_toolbar.IgnoreToolClickEvents = false;
			}


			// The refreshed settings become the new baseline, so this outside change does not
			// count as a user edit.
			updateLabelData_SettingsChanged(false);
			DirtyChecker.SetInitialData(_currentLabelData);
		}

		/// <summary>
		/// Wenn alle Objekte aus einem leeren Layer gelöscht wurden und Objekte dazu fügt,
		/// sind zunächst keine Beschriftungefelder vorhanden, die im Dialog angezeigt werden können.
		/// Da dieser Bug bisher an keiner anderen Stelle gefixt wurde, fährt diese Methode
		/// den gesamten Dialog in diesem Fall neu hoch. So können die bisher nicht vorhandenen
		/// Spalten für Beschriftungen angezeigt werden.
		/// </summary>
		public void UpdateAfterLayerContentChanged(Layer layer)
		{
			try
			{
				// Exceptions are swallowed here, so a failed reload leaves the dialog showing its
				// previous state.
				if (layer == null || _mapLayer == null)
					return;

				if (!layer.Equals(_mapLayer.Layer))
					return;

				// Reassigning the same layer runs the setter again, which reloads the controls and
				// resets _initialNumberOfLayerObjects, so this happens only once when the layer
				// goes from empty to filled.
				if (_initialNumberOfLayerObjects == 0 && layer.ObjectCount > 0)
					this.MapLayer = _mapLayer;
			}
			catch 
			{ }
		}

		#endregion

		#region Private methods

		private void initLists()
		{
			// Lists every installed font family by name; initFontControls later searches these
			// names with an exact string match.
			FontFamily[] fonts = System.Drawing.FontFamily.Families;
			this.cbFontFamily.Items.Clear();
			foreach (FontFamily font in fonts)
				this.cbFontFamily.Items.Add(font.Name);

			this.cbFontSize.Items.Clear();
			// Items are added as text but in the same order as _fontSizes, which keeps combo
			// indexes and array indexes aligned.
			for (int i = 0; i < _fontSizes.Length; i++)
				this.cbFontSize.Items.Add(_fontSizes[i].ToString());

			this.cbFontEffect.Items.Clear();
			// Entries are FontEffectComboEntry objects, which the owner-draw handler casts back to
			// draw each effect.
			this.cbFontEffect.Items.Add(new FontEffectComboEntry(RegioFontEffect.regioFontEffectNoEffect));
			this.cbFontEffect.Items.Add(new FontEffectComboEntry(RegioFontEffect.regioFontEffectOutLine));
			this.cbFontEffect.Items.Add(new FontEffectComboEntry(RegioFontEffect.Rectangle));
		}

		private void updateControls()
		{
			#region Schriftart, Größe, Stil etc.
			// Refreshes _commonLabelFormat and _initialFonts first; everything below reads them.
			updateCommonLabelFormat();

			string[] labelColumns = _mapLayer.LabelColumns;
			RgFont[] fonts = _commonLabelFormat.Fonts;

			List<LabelColumnListEntry> labelColumnEntries = new List<LabelColumnListEntry>();

			// Keeps only columns that still exist and are not disposed, but reads fonts and
			// initial fonts by the original index i, so a skipped column does not shift the fonts
			// of the columns after it.
			for (int i = 0; i < labelColumns.Length; i++)
			{
				if (MapLayer.Layer.Columns.Exist(labelColumns[i]) &&
					!_mapLayer.Layer.Columns[labelColumns[i]].IsDisposed)
				{
					labelColumnEntries.Add(
						new LabelColumnListEntry(
							_mapLayer.Layer.Columns[labelColumns[i]],
							fonts[i],
							this._initialFonts[i])
					);
				}
			}
			
			labelPreview.LabelColumns = labelColumnEntries;
			#endregion

			#region Erscheinungsbild
			// Controls show the layer value only when it is valid; otherwise they show the
			// undefined state, which leaves the setting unchanged when ApplySettings runs.
			if (_commonLabelFormat.Visibility_Valid == SettingValidity.svValid)
				initVisibility(_commonLabelFormat.Visibility);
			else
				initVisibility(LabelVisibilityMode.Undefined);

			// Positionierung
			if (_commonLabelFormat.LabelAlignmentType_Valid == SettingValidity.svValid &&
				_commonLabelFormat.LabelAlignment_Valid == SettingValidity.svValid)
			{
				_toolbar.InitObjectAlignment(_commonLabelFormat.LabelAlignmentType, _commonLabelFormat.LabelAlignment);
			}
			else
			{
				_toolbar.InitObjectAlignment(LabelAlignmentType.Undefined, LabelAlignment.Undefined);
			}
			// The on-line alignment tool is offered only for line layers.
			_toolbar.IsToolVisible_ObjectAlign_OnLine = _mapLayer.Layer.Type == LayerType.ltLinezLayer;



			// Spaltenausrichtung
			if (_commonLabelFormat.ColumnAlignment_Valid == SettingValidity.svValid)
			{
				_toolbar.InitColumnAlignment(_commonLabelFormat.ColumnAlignment);
			}
			else
			{
				_toolbar.InitColumnAlignment(LabelColumnAlignment.Undefined);
			}

			// Einstellungen
			_visibilityRange = _mapLayer.LabelVisibilityRange;

			// Verbindungslinie
			if (_commonLabelFormat.Pen_Valid == SettingValidity.svValid)
			{
				// Deep clone, so editing the pen in the settings dialog does not change the format
				// object that was read from the layer.
				_connectionPen = _commonLabelFormat.Pen.DeepClone();
			}
			else if (_commonLabelFormat.Pen_Valid == SettingValidity.svDefault)
			{
				// Default-Farbe aus den Einstellungen laden
				_connectionPen = new RgPen(GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().LabelPen);
			}
			else
			{
				// Null marks the pen as undetermined; ApplySettings and the snapshot then store it
				// as invalid.
				_connectionPen = null;
			}

			// Mindestbeschriftungsabstand
			// Nur im Linienlayer aktiv
			_labelDistance = _mapLayer.Layer.Type == LayerType.ltLinezLayer ? _mapLayer.MinimumLabelDistance : -1;

			if (_commonLabelFormat.Angle_Valid == SettingValidity.svValid)
			{
				_labelAngle = _commonLabelFormat.Angle;
			}
			else
			{
				// Unbestimmt machen, wenn der Wert ungültig ist.
				_labelAngle = float.NaN;
			}

			_toolbar.InitOverlapControl(_mapLayer.LabelOverlappingControlActive);
			_toolbar.InitFontSizeZoomEfffect(_mapLayer.HasConstantFonts);
			_toolbar.InitLabelsOnTop(_mapLayer.ShowLabelsOnTop);

			#endregion
		}

		private void initVisibility(LabelVisibilityMode visibilityMode)
		{
			// All three buttons are cleared first, so an Undefined mode leaves none checked, and
			// getVisibility later returns Undefined.
			this.rbLabelsOn.Checked = false;
			this.rbLabelsOff.Checked = false;
			this.rbLabelsAuto.Checked = false;

			// The Undefined case changes none of the info panels; they keep whatever state they
			// had before.
			if (visibilityMode == LabelVisibilityMode.Visible)
			{
				this.rbLabelsOn.Checked = true;
				setLabelsHiddenInfoVisible(false);
			}
			else if (visibilityMode == LabelVisibilityMode.Invisible)
			{
				this.rbLabelsOff.Checked = true;
				setLabelsHiddenInfoVisible(true);
			}
			else if (visibilityMode == LabelVisibilityMode.OverlapControl)
			{
				this.rbLabelsAuto.Checked = true;
				setLabelsHiddenInfoVisible(false);
			}
		}

		private LabelVisibilityMode getVisibility()
		{
			// Checked in a fixed order, with On first, then Off, then Auto; when none is checked
			// the result is Undefined.
			if (this.rbLabelsOn.Checked)
				return LabelVisibilityMode.Visible;
			else if (this.rbLabelsOff.Checked)
				return LabelVisibilityMode.Invisible;
			else if (this.rbLabelsAuto.Checked)
				return LabelVisibilityMode.OverlapControl;
			return LabelVisibilityMode.Undefined;
		}

		private void updateFontControls(bool updateDirtyState)
		{
			// Only rows that are both selected and checked count, so with no such row the font
			// controls are turned off instead of showing a stale font.
			List<RgFont> initFonts = labelPreview.GetFontsOfSelectedAndCheckedEntries();
			if (initFonts.Count == 0)
			{
				enableFontControls(false);

				if (updateDirtyState)
				DirtyChecker.ShowDirtyState(false);
			}
			else
			{
				enableFontControls(true);
				initFontControls(initFonts);

				if (updateDirtyState)
				DirtyChecker.ShowDirtyState(true);
			}
		}

		private void updateCommonLabelFormat()
		{
			// -2 is used when objects are selected and -3 otherwise, the same rule ApplySettings
			// uses when writing.
			if (_mapLayer.Layer.IsAnySelected())
			{
				_commonLabelFormat = _mapLayer.GetCommonLabelFormat(-2);
				// The reference fonts come from the first selected object only, even when several
				// objects are selected.
				_initialFonts = _mapLayer.GetLabelFonts(this._mapLayer.Layer.SelectedKeys[0]);
			}
			else
			{
				_commonLabelFormat = _mapLayer.GetCommonLabelFormat(-3);

				if (_mapLayer.Layer.ObjectCount > 0)
				{
					_initialFonts = _mapLayer.GetLabelFonts(_mapLayer.Layer.GetObjectKey(0));
				}
				else
				{
					// An empty layer has no object to read from, so each label column gets Arial
					// 10 in black as its reference font.
					_initialFonts = new RgFont[this._mapLayer.LabelColumns.Length];

					for (int i = 0; i < this._initialFonts.Length; i++)
					{
						this._initialFonts[i] = createDefaultFont();
					}
				}
			}

		}

		private void setSelectedFontToPreview()
		{
			// null heißt: Das Attribut initial posivitiv gesetzt, z.B. nur Kursivschrift.
			// Daraufhin soll einfach bei Reset Kursiv gesetzt werden, Bold u.s.w. aber nicht gesetzt werden.

			object fontFamily = null;
			// Each attribute is passed as null when its control shows no common value (index -1,
			// NaN, Indeterminate or an invalid colour) and as the control's value otherwise.
			if (this.cbFontFamily.SelectedIndex != -1)
				fontFamily = (string)this.cbFontFamily.SelectedItem;

			object fontSize = null;
			if (!float.IsNaN(this._selectedFontSize))
                fontSize = this._selectedFontSize;

			object fontBold = null;
			if (this.ckbFontBold.CheckState != CheckState.Indeterminate)
				fontBold = this.ckbFontBold.Checked;

			object fontItalic = null;
			if (this.ckbFontItalic.CheckState != CheckState.Indeterminate)
				fontItalic = this.ckbFontItalic.Checked;

			object fontUnderline = null;
			if (this.ckbFontUnderline.CheckState != CheckState.Indeterminate)
				fontUnderline = this.ckbFontUnderline.Checked;

			object fontStrikeout = null;
			if (this.ckbFontStrikeout.CheckState != CheckState.Indeterminate)
				fontStrikeout = this.ckbFontStrikeout.Checked;

			object fontEffect = null;
			if (this.cbFontEffect.SelectedIndex != -1)
				fontEffect = getSelectedFontEffect();

			object foreGroundColor = null;
			if (_foreColorValid)
				foreGroundColor = this.fbColorSelector.Foreground;

			object backGroundColor = null;
			if (_backColorValid)
				backGroundColor = this.fbColorSelector.Background;

			this.labelPreview.SetFontToSelectedColumns(fontFamily, 
				fontSize, fontBold, fontItalic, fontUnderline, fontStrikeout,
				fontEffect, foreGroundColor, backGroundColor);
		}

		/// <summary>
		/// Ermittelt die eingestellte Schrift-Effekt
		/// </summary>
		private RegioFontEffect getSelectedFontEffect()
		{
			// With no selection, for example when the selected fonts differ in effect, this
			// returns no effect; setSelectedFontToPreview only calls it when an item is selected.
			if (this.cbFontEffect.SelectedItem == null)
				return RegioFontEffect.regioFontEffectNoEffect;

			return ((FontEffectComboEntry)this.cbFontEffect.SelectedItem).Effect;
		}


		private RgFont createDefaultFont()
		{
			// Default used for empty layers and for new columns when the grid has no font to copy.
			RgFont rgFont = new RgFont();
			rgFont.FontFamily = "Arial";
			rgFont.Size = 10;
			rgFont.ForeColor = Color.Black;
			return rgFont;
		}

		private RgFont getFontForNewLabelColumn()
		{
			// Vorhandene Schriftarten suchen, und Schriftart des letzten Eintrags in der bisherigen Liste nehmen.
			List<LabelColumnListEntry> labelColumnEntries = labelPreview.LabelColumns;
			// A new column copies the font of the last grid row, as a clone, so the two rows never
			// share one font instance.
			if (labelColumnEntries != null && labelColumnEntries.Count > 0 && labelColumnEntries[labelColumnEntries.Count -1].Font != null)
			{
				return (RgFont)labelColumnEntries[labelColumnEntries.Count -1].Font.Clone();
			}
			else
			{
				// Wenn keine Schriftart vorhanden ist, Default-Schriftart eintragen. Kann passieren, 
				// wenn keine, Beschriftungen im Layer definiert worden sind, man die spezifischen Optionen wählt
				// und dann im Dialog nochmals Spalten hinzufügt.
				return createDefaultFont();
			}
		}

		#region Fontcontrols

		private void enableFontControls(bool enable)
		{
			this.cbFontFamily.Enabled = enable;
			this.cbFontSize.Enabled = enable;
			this.ckbFontBold.Enabled = enable;
			this.ckbFontItalic.Enabled = enable;
			this.ckbFontUnderline.Enabled = enable;
			this.ckbFontStrikeout.Enabled = enable;
			this.cbFontEffect.Enabled = enable;
			this.fbColorSelector.Enabled = enable;
		}

		private void initFontControls(List<RgFont> initFonts)
		{
			// With no fonts there is nothing to show, and the controls keep their current values.
			if (initFonts == null || initFonts.Count == 0)
				return;

			// gibt an, ob die Optionen aller angegebenen Schriftarten übereinstimmen.
			// Die Optionen aller angezeigten Schriftarten müssen übereinstimmen, um sie anzeigen
			// zu können.
			bool equalFontFamily = true;
			// Each flag starts true and is cleared on the first font that differs from
			// initFonts[0]; the && short-circuits skip comparing once a flag is false.
			bool equalFontSize = true;
			bool equalBold = true;
			bool equalItalic = true;
			bool equalUnderline = true;
			bool equalStrikeout = true;
			bool equalEffect = true;
			bool equalForeColor = true;
			bool equalBackColor = true;
			
			// Werte der ersten Schriftart
			string fontFamily = initFonts[0].FontFamily;
			float fontSize = initFonts[0].Size;
			bool bold = (initFonts[0].Style & FontStyle.Bold) != 0;
			bool italic = (initFonts[0].Style & FontStyle.Italic) != 0;
			bool underline = (initFonts[0].Style & FontStyle.Underline) != 0;
			bool strikeout = (initFonts[0].Style & FontStyle.Strikeout) != 0;
			RegioFontEffect effect = initFonts[0].Effect;
			Color foreColor = initFonts[0].ForeColor;
			Color backColor = initFonts[0].BackColor;
			
			// Prüfen, ob die Optionen aller angegebenen Schriftarten identisch sind.
			// Unterschiedliche Optionen Equal mit false markieren.
			for (int i = 1; i < initFonts.Count; i++)
			{
				// Family names are compared case-sensitively with Equals.
				if (equalFontFamily && (initFonts[i].FontFamily.Equals(fontFamily) == false))
					equalFontFamily = false;

				if (equalFontSize && (!(initFonts[i].Size == fontSize)))
					equalFontSize = false;

				if (equalBold && (bold != ((initFonts[i].Style & FontStyle.Bold) != 0)))
					equalBold = false;

				if (equalItalic && (italic != ((initFonts[i].Style & FontStyle.Italic) != 0)))
					equalItalic = false;

				if (equalUnderline && (underline != ((initFonts[i].Style & FontStyle.Underline) != 0)))
					equalUnderline = false;
				
				if (equalStrikeout && (strikeout != ((initFonts[i].Style & FontStyle.Strikeout) != 0)))
					equalStrikeout = false;
			
				if (equalEffect && (initFonts[i].Effect != effect))
					equalEffect = false;
				
				if (equalForeColor && (initFonts[i].ForeColor != foreColor))
					equalForeColor = false;

				if (equalBackColor && (initFonts[i].BackColor != backColor))
					equalBackColor = false;
			}


			// die Steuerelemente, die optionsunabhängig aktiviert und deaktiviert wurden,
			// wird der Ereignishandler manuell deaktiviert. Ansonsten könnte bei jeder
			// Änderung im Steuerelement das Ereignishandler, das wirklich etwas verändern soll,
			// aufgerufen werden.
			_initializingFontControls = true;

			// Felder mit Werten füllen, soweit anhand der Optionen möglich.
			// Ist eine Eigenschaft im gesamten Labelobject nicht identisch, wird
			// das Steuerelement entsprechend "unbestimmt" geschaltet.
			this.cbFontFamily.SelectedIndex = -1;
			// If the family name is not among the installed families, the selection stays at -1,
			// just as for mixed families.
			if (equalFontFamily)
			{
				for (int i = 0; i < this.cbFontFamily.Items.Count; i++)
				{
					if (fontFamily == this.cbFontFamily.Items[i].ToString())
					{
						this.cbFontFamily.SelectedIndex = i;
						break;
					}
				}
			}

			// Example: sizes 10 and 12 leave equalFontSize false, so the field is cleared and
			// _selectedFontSize is NaN; a common size of 12 selects index 8 of _fontSizes.
			if (equalFontSize)
			{
				bool entryFound = false;
				this.cbFontSize.SelectedIndex = -1;
				for (int i = 0; i < _fontSizes.Length; i++)
				{
					if (fontSize == _fontSizes[i])
					{
						this.cbFontSize.SelectedIndex = i;
						_selectedFontSize = _fontSizes[i];
						entryFound = true;
						break;
					}
				}

				// Example: a common size of 13.333 is not in the list, so the text shows 13.33 in
				// the current culture while _selectedFontSize keeps the unrounded 13.333.
				if (!entryFound)
				{
					// Bei einer Schriftgröße, die nicht in der Liste enthalten ist.
                    this.cbFontSize.Text = Math.Round(fontSize, 2).ToString(NumberFormatInfo.CurrentInfo);
					_selectedFontSize = fontSize;
				}
			}
			else
			{
				// Wenn es keinen gemeinsamen Wert gibt, für die Control-Variable einen ungültigen Wert setzen.
                this.cbFontSize.SelectedIndex = -1;
 				_selectedFontSize = float.NaN;
			}

			// Indeterminate marks a style that differs between the fonts; setSelectedFontToPreview
			// then passes null for it.
			if (equalBold)
				this.ckbFontBold.Checked = bold;
			else
				this.ckbFontBold.CheckState = CheckState.Indeterminate;

			if (equalItalic)
				this.ckbFontItalic.Checked = italic;
			else
				this.ckbFontItalic.CheckState = CheckState.Indeterminate;

			if (equalUnderline)
				this.ckbFontUnderline.Checked = underline;
			else
				this.ckbFontUnderline.CheckState = CheckState.Indeterminate;

			if (equalStrikeout)
				this.ckbFontStrikeout.Checked = strikeout;
			else
				this.ckbFontStrikeout.CheckState = CheckState.Indeterminate;

			// If the common effect matches none of the items, the combo keeps its previous
			// selection.
			if (equalEffect)
			{
				for (int i = 0; i < this.cbFontEffect.Items.Count; i++)
				{                    
					if (effect == ((FontEffectComboEntry)(this.cbFontEffect.Items[i])).Effect)
					{
						this.cbFontEffect.SelectedIndex = i;
						break;
					}
				}
			}
			else
			{
				this.cbFontEffect.SelectedIndex = -1;
			}

			if (equalForeColor)
			{
				this.fbColorSelector.Foreground = foreColor;
				this._foreColorValid = true;
			}
			else
			{
				// Transparent is only shown as a placeholder; _foreColorValid false keeps it from
				// being written to the preview.
				this.fbColorSelector.Foreground = Color.Transparent;
				this._foreColorValid = false;
			}

			if (equalBackColor)
			{
				this.fbColorSelector.Background = backColor;
				this._backColorValid = true;
			}
			else
			{
				this.fbColorSelector.Background = Color.Transparent;
				this._backColorValid = false;
			}

			// Ereignishandler wieder aktivieren
			_initializingFontControls = false;
		}

		/// <summary>
		/// Prüft die Logik bzgl. der Schriftstilattribute im Fontstyle, und korrigiert die Angaben bei bedarf
		/// </summary>
		private void checkFontStyle()
		{
			// FontFamily muss ausgewählt sein, damit Schriftart geprüft werden kann
			if (_selectedFontFamily == null)
				return;

			// Damit die Änderung der Checkboxen den Eregnishandelr nicht aufrufen, das Feld außer Kraft setzen
			_initializingFontControls = true;
			
			// Die aktuelle Auswahl der Checkboxen zusammentragen
			FontStyle fontStyle = FontStyle.Regular;
			// An Indeterminate box also counts as set here, because CheckBox.Checked is true for
			// both Checked and Indeterminate.
			if (ckbFontBold.Checked)
				fontStyle |= FontStyle.Bold;
			if (ckbFontItalic.Checked)
				fontStyle |= FontStyle.Italic;
			if (ckbFontUnderline.Checked)
				fontStyle |= FontStyle.Underline;
			if (ckbFontStrikeout.Checked)
				fontStyle |= FontStyle.Strikeout;

			// Schriftstil wird angenommen
			if (_selectedFontFamily.IsStyleAvailable(fontStyle))
			{
				// The guard is cleared before this early return as well, otherwise every later
				// font event would be ignored.
				_initializingFontControls = false;
				return;
			}
			
			// Schriftstil wird nicht angenommen, dann Angabe entsprechend den Fähigkeiten korrigieren
			if (_selectedFontFamily.IsStyleAvailable(FontStyle.Bold))
			{
				// Wenn der neue Schriftstil möglich ist, nur diesen dazuaddieren, ansonsten alle anderen Styles bereinigen
				if (_selectedFontFamily.IsStyleAvailable(fontStyle | FontStyle.Bold))
				{
					// Bold is tried first, then Italic, Underline and Strikeout. Example: a family
					// with only Regular and Bold, where the user ticks Italic, fails on Italic and
					// on Italic plus Bold, so it ends with only Bold checked. If the family has
					// none of these four styles, the boxes are left unchanged.
					ckbFontBold.Checked = true;
				}
				else
				{
					ckbFontBold.Checked = true;
					ckbFontItalic.Checked = false;
					ckbFontUnderline.Checked = false;
					ckbFontStrikeout.Checked = false;
				}
			}
			else if (_selectedFontFamily.IsStyleAvailable(FontStyle.Italic))
			{
				// Wenn der neue Schriftstil möglich ist, nur diesen dazuaddieren, ansonsten alle anderen Styles bereinigen
				if (_selectedFontFamily.IsStyleAvailable(fontStyle | FontStyle.Italic))
				{
					ckbFontItalic.Checked = true;
				}
				else
				{
					ckbFontItalic.Checked = true;
					ckbFontBold.Checked = false;
					ckbFontUnderline.Checked = false;
					ckbFontStrikeout.Checked = false;
				}
			}
			else if (_selectedFontFamily.IsStyleAvailable(FontStyle.Underline))
			{
				// Wenn der neue Schriftstil möglich ist, nur diesen dazuaddieren, ansonsten alle anderen Styles bereinigen
				if (_selectedFontFamily.IsStyleAvailable(fontStyle | FontStyle.Underline))
				{
					ckbFontUnderline.Checked = true;
				}
				else
				{
					ckbFontUnderline.Checked = true;
					ckbFontBold.Checked = false;
					ckbFontItalic.Checked = false;
					ckbFontStrikeout.Checked = false;
				}
			}
			else if (_selectedFontFamily.IsStyleAvailable(FontStyle.Strikeout))
			{
				// Wenn der neue Schriftstil möglich ist, nur diesen dazuaddieren, ansonsten alle anderen Styles bereinigen
				if (_selectedFontFamily.IsStyleAvailable(fontStyle | FontStyle.Strikeout))
				{
					ckbFontStrikeout.Checked = true;
				}
				else
				{
					ckbFontStrikeout.Checked = true;
					ckbFontBold.Checked = false;
					ckbFontItalic.Checked = false;
					ckbFontUnderline.Checked = false;
				}
			}

			// Damit die Änderung der Checkboxen den Eregnishandelr nicht aufrufen, das Feld außer Kraft setzen
			_initializingFontControls = false;
		}

		private bool validateFontSize()
		{
			double result;
            // NumberStyles.Any with the current culture accepts group and decimal separators; in a
            // culture that uses the comma as decimal separator, 10,5 gives 10.5.
            if (double.TryParse(this.cbFontSize.Text, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out result))
			{
				this._selectedFontSize = (float)result;
				return true;
			}

			// Ansonsten auf ungültig setzen
			this._selectedFontSize = float.NaN;
			// Invalid text is cleared and false is returned, so the callers skip updating the
			// preview and the snapshot.
			this.cbFontSize.Text = "";

			return false;
		}

		#endregion

		#region Sonstiges

		private void setLabelsHiddenInfoVisible(bool visible)
		{
			if (visible)
			{
				// Invisible labels hide the preview grid and block reordering, because the grid is
				// not shown.
				infoControl_LabelsInvisible1.Visible = true;
				labelPreview.Visible = false;
				btnUp.Enabled = false;
				btnDown.Enabled = false;
				setDifferentLabelsInfoVisible(false);
			}
			else
			{
				infoControl_LabelsInvisible1.Visible = false;
				labelPreview.Visible = true;
				btnUp.Enabled = true;
				btnDown.Enabled = true;

				// muss hier aufgerufen werden, wenn der Modus wieder
				// auf auto oder on gestellt wird.
				updateVisibilityOfDifferentLabelsInfo();
			}
		}

		private void setDifferentLabelsInfoVisible(bool visible)
		{
			// Returns early when nothing changes, so the height is set only on a real switch.
			if (infoControl_DifferentLabelFormat1.Visible == visible)
				return;

			System.Diagnostics.Trace.WriteLine("Set Visible " + visible.ToString());
			infoControl_DifferentLabelFormat1.Visible = visible;

			if (visible)
			{
				// The grid height comes from the invisible-labels panel, not from its own current
				// height. Example: panel 200 and hint 40 give a grid height of 160, and hiding the
				// hint restores 200.
				this.labelPreview.Height = this.infoControl_LabelsInvisible1.Height - this.infoControl_DifferentLabelFormat1.Height;
			}
			else
			{
				this.labelPreview.Height = this.infoControl_LabelsInvisible1.Height;
			}
		}

		/// <summary>
		/// Überträgt die eingestellten Spalten ins Objekt
		/// </summary>
		private void updateLabelData_LabelColumnsChanged(bool updateDirtyChecker)
		{
			List<LabelColumnListEntry> labelColumnEntries = labelPreview.LabelColumns;
			// A new key array is created each time, so the snapshot does not share an array with
			// an earlier state.
			_currentLabelData.LabelColumnKeys = new string[labelColumnEntries.Count];

			for (int i = 0; i < labelColumnEntries.Count; i++)
			{
				_currentLabelData.LabelColumnKeys[i] = labelColumnEntries[i].Column.Key;
			}

			if (updateDirtyChecker)
				DirtyChecker.DataChanged(_currentLabelData);
		}

		/// <summary>
		/// Überträgt die eingestellte VisibilityMode ins Objekt
		/// </summary>
		private void updateLabelData_VisibilityChanged(bool updateDirtyChecker)
		{
			_currentLabelData.CombinedLabelFormat.Visibility = getVisibility();
			
			if (updateDirtyChecker)
				DirtyChecker.DataChanged(_currentLabelData);
		}

		/// <summary>
		/// Überträgt die eingestellten Schriften ins Objekt
		/// </summary>
		private void updateLabelData_FontChanged(bool updateDirtyChecker)
		{
			// Takes all row fonts from the grid, not only the fonts of the selected rows.
			_currentLabelData.CombinedLabelFormat.Fonts = labelPreview.GetFonts();

			if (updateDirtyChecker)
				DirtyChecker.DataChanged(_currentLabelData);
		}

		/// <summary>
		/// Überträgt die sonstigen eingestellte Felder ins Objekt
		/// </summary>
		private void updateLabelData_SettingsChanged(bool updateDirtyChecker)
		{
			// Positioniermethode
			_currentLabelData.CombinedLabelFormat.LabelAlignmentType = _toolbar.ObjectAlignmentType;
			// Uses the same Undefined-to-invalid rules as ApplySettings, so the snapshot and the
			// applied format agree on which settings count.
			if (_toolbar.ObjectAlignmentType == LabelAlignmentType.Undefined)
				_currentLabelData.CombinedLabelFormat.LabelAlignmentType_Valid = SettingValidity.svInvalid;
			else
				_currentLabelData.CombinedLabelFormat.LabelAlignmentType_Valid = SettingValidity.svValid;
			_currentLabelData.CombinedLabelFormat.LabelAlignment = _toolbar.ObjectAlignment;
			if (_toolbar.ObjectAlignment == LabelAlignment.Undefined)
				_currentLabelData.CombinedLabelFormat.LabelAlignment_Valid = SettingValidity.svInvalid;
			else
				_currentLabelData.CombinedLabelFormat.LabelAlignment_Valid = SettingValidity.svValid;

			// Spaltenausrichtung
			_currentLabelData.CombinedLabelFormat.ColumnAlignment = _toolbar.ColumnAlignment;
			if (_toolbar.ColumnAlignment == LabelColumnAlignment.Undefined)
				_currentLabelData.CombinedLabelFormat.ColumnAlignment_Valid = SettingValidity.svInvalid;
			else
				_currentLabelData.CombinedLabelFormat.ColumnAlignment_Valid = SettingValidity.svValid;

			// Verbindungslinie
			_currentLabelData.CombinedLabelFormat.Pen = _connectionPen;
			if (_connectionPen == null)
				_currentLabelData.CombinedLabelFormat.Pen_Valid = SettingValidity.svInvalid;
			else
				_currentLabelData.CombinedLabelFormat.Pen_Valid = SettingValidity.svValid;

			// Linienwinkel
			_currentLabelData.CombinedLabelFormat.Angle = _labelAngle;
			if (double.IsNaN(_labelAngle))
				_currentLabelData.CombinedLabelFormat.Angle_Valid = SettingValidity.svInvalid;
			else
				_currentLabelData.CombinedLabelFormat.Angle_Valid = SettingValidity.svValid;

			// Einstellungen
			_currentLabelData.OverlapControlActive = _toolbar.OverlapControlActive;
			_currentLabelData.FontSizeConstant = _toolbar.FontSizeConstant;
			_currentLabelData.LabelsOnTop = _toolbar.LabelsOnTop;
			_currentLabelData.LabelVisibilityRange = _visibilityRange;
			_currentLabelData.LabelDistance = _labelDistance;


			if (updateDirtyChecker)
				DirtyChecker.DataChanged(_currentLabelData);
		}

		private void updateVisibilityOfDifferentLabelsInfo()
		{
			// The hint appears only when the selection consists solely of unchecked columns; its
			// button is reset each time it is shown.
			if (this.labelPreview.AreOnlyUncheckedColumnsSelected())
			{
				infoControl_DifferentLabelFormat1.UncheckButton();
				setDifferentLabelsInfoVisible(true);
			}
			else
			{
				setDifferentLabelsInfoVisible(false);
			}
		}

		#endregion

		#endregion

		#region EventHandler

		private void handle_btnManageColumns_Click(object sender, EventArgs e)
		{
			// MapLayer.LabelColumns enthält alle bereits ausgewählten Spaltenschlüssel, auch wenn die
			// Spalten nicht mehr vorhanden sind. Vor der Anzeige diese Spaltenschlüssel herausfiltern.

			List<Column> checkedColumns = new List<Column>();

			// Only columns that still exist and are not disposed are offered as preselected in the
			// column dialog.
			for (int i = 0; i < labelPreview.LabelColumns.Count; i++)
			{
                string columnKey = labelPreview.LabelColumns[i].Column.Key;

                if (_mapLayer.Layer.Columns.Exist(columnKey) &&
                    !_mapLayer.Layer.Columns[columnKey].IsDisposed)
				{
                    checkedColumns.Add(_mapLayer.Layer.Columns[columnKey]);
				}

			}

            
            ColumnSelectorForm dialog = new ColumnSelectorForm();
			dialog.StartPosition = FormStartPosition.Manual;
			dialog.Location = GuiTools.GetDialogLocation(this, dialog.Size);
			dialog.Init(_mapLayer.Layer, checkedColumns);

			// Every modal dialog here is shown between BeforeShowModalDialog and
			// AfterShowModalDialog, with the main form as owner.
			GuiManager.Instance.BeforeShowModalDialog();
			DialogResult result = dialog.ShowDialog(GuiManager.Instance.MainForm);
			GuiManager.Instance.AfterShowModalDialog();

			if (result == DialogResult.OK)
			{
				// The new list follows the dialog's column order; any grid column the user did not
				// keep is dropped.
				List<LabelColumnListEntry> entries = new List<LabelColumnListEntry>();

				List<Column> columns = dialog.GetSelectedColumns();
				for (int i = 0; i < columns.Count; i++)
				{
					// Columns already in the grid keep both their font and their alternative font.
					LabelColumnListEntry existingEntry = labelPreview.GetLabelColumn( columns[i].Key );
					if (existingEntry == null)
					{
						// Neuer Eintrag in LabelColumns => min. eine Schriftart nötig.
						// Schriftart des letzten Eintrages nehmen, oder einsetzen.
                        entries.Add(new LabelColumnListEntry(_mapLayer.Layer.Columns[columns[i].Key], getFontForNewLabelColumn(), new RgFont()));
					}
					else
					{
						// Eintrag ist in MapLayer und im Dialog schon enthalten. Kein neuer Eintrag nötig.
						entries.Add(new LabelColumnListEntry(_mapLayer.Layer.Columns[columns[i].Key], existingEntry.Font, existingEntry.AlternativeFont));
					}
				}

				labelPreview.LabelColumns = entries;
				updateLabelData_LabelColumnsChanged(true);
			}

			// Disposed whether OK or Cancel was chosen, but only after the selected columns have
			// been read.
			dialog.Dispose();
		}

		private void handle_btnUp_Click(object sender, EventArgs e)
		{
			labelPreview.MoveSelectedColumnsUp();
		}

		private void handle_btnDown_Click(object sender, EventArgs e)
		{
			labelPreview.MoveSelectedColumnsDown();
		}

		private void handle_labelPreview_SelectionChanged(object sender, EventArgs e)
		{
			// The hint is updated first; then the font controls show the fonts of the new
			// selection without changing the dirty display.
			updateVisibilityOfDifferentLabelsInfo();
			updateFontControls(false);

			// DrawMode von cbFontEffect updaten
			cbFontEffect.Invalidate();
			// The effect combo is owner-drawn, so it is repainted to show its previews again.
			cbFontEffect.Update();
		}

		private void handle_labelPreview_ApplyFontCheckedChanged(int rowIndex)
		{
			// Checking or unchecking a row changes which fonts count, and the dirty display is
			// refreshed as well.
			updateFontControls(true);
		}

		private void handle_labelPreview_LabelColumnsChanged(object sender, EventArgs e)
		{
			updateLabelData_LabelColumnsChanged(true);
		}

		private void handle_cbFontFamily_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The previous FontFamily is disposed before a new one is made, so only one instance
			// is held at a time.
			if (_selectedFontFamily != null)
			{
				_selectedFontFamily.Dispose();
				_selectedFontFamily = null;
			}
			if (cbFontFamily.SelectedItem != null)
				_selectedFontFamily = new FontFamily((string)cbFontFamily.SelectedItem);
            
			// The family is updated even while controls are being filled in code, so
			// checkFontStyle always tests the family that is shown.
			if (_initializingFontControls == true) 
				return;

			checkFontStyle();
			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
		}

		private void handle_cbFontSize_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true)
				return;

			// Typed text sets the index to -1, so it is handled by LostFocus or the Return key
			// instead.
			if (this.cbFontSize.SelectedIndex != -1)
			{
                _selectedFontSize = this._fontSizes[cbFontSize.SelectedIndex];
				setSelectedFontToPreview();
				updateLabelData_FontChanged(true);
			}
		}

		private void handle_cbFontSize_LostFocus(object sender, EventArgs e)
		{
			if (validateFontSize())
			{
				setSelectedFontToPreview();
				updateLabelData_FontChanged(true);
			}
		}

		private void handle_cbFontSize_KeyPress(object sender, KeyPressEventArgs e)
		{
            // Allows only control characters, digits and the two decimal separators. Example:
            // typing 1 and 2 gives 12, while a letter is swallowed. Text that still cannot be
            // parsed is caught by validateFontSize.
            if (!char.IsControl(e.KeyChar) && !char.IsNumber(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != ',')
			{
				e.Handled = true;
			}
		}

		private void handle_cbFontSize_KeyDown(object sender, KeyEventArgs e)
		{
            if (e.KeyCode == Keys.Return && validateFontSize())
			{
				setSelectedFontToPreview();
				updateLabelData_FontChanged(true);
			}
		}

		private void handle_fbColorSelector_ForegroundChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true)
				return;

			// Picking a colour makes it valid even if the selected fonts had different colours
			// before.
			this._foreColorValid = true;
			setSelectedFontToPreview();

			// Für die Darstellung des Font-Effekt-Vorbeireiters muß hier ggf. die angeklickte Farbe verwenet werden
			this.cbFontEffect.Invalidate();
			this.cbFontEffect.Update();

			updateLabelData_FontChanged(true);
		}

		private void handle_fbColorSelector_BackgroundChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true)
				return;

			this._backColorValid = true;
			setSelectedFontToPreview();

			// Für die Darstellung des Font-Effekt-Vorbeireiters muß hier ggf. die angeklickte Farbe verwenet werden
			this.cbFontEffect.Invalidate();
			this.cbFontEffect.Update();

			updateLabelData_FontChanged(true);
		}

		private void handle_cbFontEffect_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true)
				return;

			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
		}

		private void handle_cbFontEffect_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Index -1 is drawn for the combo's edit area when nothing is selected; there is no
			// entry to draw then.
			if (e.Index == -1)
				return;

			// The selector's current colours are passed in, so the previews show the colours that
			// are about to be applied.
			e.DrawBackground();
			((FontEffectComboEntry)this.cbFontEffect.Items[e.Index]).DrawTo(e.Graphics, e.Bounds, this.fbColorSelector.Foreground, this.fbColorSelector.Background);
		}

		private void handle_ckbFontBold_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true) 
				return;

			// The style is corrected before it is passed on, so the preview never gets a style the
			// family cannot show.
			checkFontStyle();
			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
		}

		private void handle_ckbFontItalic_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true) 
				return;

			checkFontStyle();
			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
			updateLabelData_FontChanged(true);
		}

		private void handle_ckbFontUnderline_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true) 
				return;

			checkFontStyle();
			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
		}

		private void handle_ckbFontStrikeout_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializingFontControls == true) 
				return;

			checkFontStyle();
			setSelectedFontToPreview();
			updateLabelData_FontChanged(true);
		}

		private void handle_toolbar_ShowExtendedSettingsClicked(object sender, EventArgs e)
		{
			frmLabelSettings dialog = new frmLabelSettings();
			dialog.StartPosition = FormStartPosition.Manual;
			dialog.Location = GuiTools.GetDialogLocation(this, dialog.Size);

			// The dialog works on the values held by this control; they change only on OK, and the
			// layer itself changes only when ApplySettings runs.
			dialog.Init(_visibilityRange, _connectionPen, _labelDistance, _labelAngle);

			GuiManager.Instance.BeforeShowModalDialog();
			DialogResult result = dialog.ShowDialog(GuiManager.Instance.MainForm);
			GuiManager.Instance.AfterShowModalDialog();

			if (result == DialogResult.OK)
			{
				this._visibilityRange = dialog.VisibilityRange;
				this._connectionPen = dialog.ConnectionPen;
				this._labelDistance = dialog.LabelDistance;
				this._labelAngle = dialog.LabelAngle;

				updateLabelData_SettingsChanged(true);
			}

			dialog.Dispose();
		}

		private void handle_toolbar_SettingsChanged(object sender, EventArgs e)
		{
			updateLabelData_SettingsChanged(true);
		}

		private void handle_rbLabelsOn_Click(object sender, EventArgs e)
		{
			// Click is handled after the check has changed, so Checked already shows the new
			// state.
			if (rbLabelsOn.Checked)
				setLabelsHiddenInfoVisible(false);
			updateLabelData_VisibilityChanged(true);
		}

		private void handle_rbLabelsOff_Click(object sender, EventArgs e)
		{
			if (rbLabelsOff.Checked)
				setLabelsHiddenInfoVisible(true);
			updateLabelData_VisibilityChanged(true);
		}

		private void handle_rbLabelsAuto_Click(object sender, EventArgs e)
		{
			if (rbLabelsAuto.Checked)
				setLabelsHiddenInfoVisible(false);
			updateLabelData_VisibilityChanged(true);
		}

		private void handle_infoControl_LabelsInvisible1_ShowLabelsClicked(object sender, EventArgs e)
		{
			// Modus wird auf "Ein" gestellt
			this.rbLabelsOn.Checked = true;

			// Setting Checked in code does not raise Click, so the panel and snapshot are updated
			// here directly.
			setLabelsHiddenInfoVisible(false);
			updateLabelData_VisibilityChanged(true);
		}

		#endregion
	}
}
