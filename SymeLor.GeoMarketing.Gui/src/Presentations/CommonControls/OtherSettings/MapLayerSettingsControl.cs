/*
 * Edits the display settings of one or more selected map elements at once. Init sorts the
 * selection into map layers, background maps and map tiles, fills each control from the value the
 * relevant elements share, and marks a control Indeterminate or blank when they differ. It
 * disables controls that do not apply to the kinds of element present. Each value is mirrored into
 * _data with its own Valid flag, and the event handlers update _data and DirtyChecker as the user
 * edits. ApplySettings writes back only the settings whose flag is set, inside one layout
 * transaction.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
	internal partial class MapLayerSettingsControl : UserControl
	{
		/// <summary>
		/// The current selection as passed to Init; null when nothing is selected. Every other list
		/// is derived from it.
		/// </summary>
		private Collection<MapElement> _mapElements;

		/// <summary>
		/// Filled by extractSpecificMapElements from _mapElements on every Init. Elements of any
		/// other type land in none of the three lists, but they still count for the visibility
		/// setting.
		/// </summary>
		private Collection<MapLayer> _mapLayers = new Collection<MapLayer>();
		private Collection<BackgroundMap> _backgroundMaps = new Collection<BackgroundMap>();
		private Collection<MapTile> _mapTiles = new Collection<MapTile>();

		/// <summary>
		/// Dialog instances are created once and reused for every click. Each use re-seeds them
		/// with the current _data values first.
		/// </summary>
		private frmQuickInfoColumns _frmDefineQuickInfoColumns = new frmQuickInfoColumns();
		private frmDefineVisibilityRange _frmDefineVisibilityRange = new frmDefineVisibilityRange();
		/// <summary>
		/// Shown in place of the settings panel by setControlVisible when Init receives null.
		/// </summary>
		private Label _lblNothingSelected = new Label();

		/// <summary>
		/// Working copy of every setting, each paired with a Valid flag. ApplySettings writes a
		/// setting only when its flag is true, so a mixed value that the user never touched stays
		/// unchanged on each element.
		/// </summary>
		private MapLayerSettingsControlData _data;

		/// <summary>
		/// While true, the checkbox, button and combo box handlers ignore the change events that
		/// Init raises by assigning control values.
		/// </summary>
		private bool _initializing;
		/// <summary>
		/// Set while ApplySettings writes to the elements. DisplaySettingsChanged and
		/// LayerNameChanged then return at once, so notifications raised by those writes cannot
		/// rerun Init and overwrite _data mid-apply.
		/// </summary>
		private bool _applyingSettings;
			

		public MapLayerSettingsControl()
		{
			InitializeComponent();
			// Without a GuiManager instance only the designer layout is built: no handlers are
			// attached and Init is not run.
			if (GuiManager.Instance == null)
				return;

			SizeChanged += handle_MapLayerSettingsControl_SizeChanged;

			tbLayerName.TextChanged += handle_tbLayerName_TextChanged;
			btnChangeQuickInfoColumns.Click += handle_btnChangeQuickInfoColumns_Click;
			btnChangeObjectVisibilityRange.Click += handle_btnChangeObjectVisibilityRange_Click;
			btnChangeLabelVisibilityRange.Click += handle_btnChangeLabelVisibilityRange_Click;
			ckbVisible.CheckedChanged += handle_ckbVisible_CheckedChanged;
			ckbHasConstantSymbols.CheckedChanged += handle_ckbHasConstantSymbols_CheckedChanged;
			ckbHasConstantLines.CheckedChanged += handle_ckbHasConstantLines_CheckedChanged;
			ckbHasConstantFonts.CheckedChanged += handle_ckbHasConstantFonts_CheckedChanged;
			ckbLabelsOnTop.CheckedChanged += handle_ckbLabelsOnTop_CheckedChanged;
			ckbLabelOverlapGlobal.CheckedChanged += handle_ckbLabelOverlapGlobal_CheckedChanged;
			cbSkin.SelectionChangeCommitted += handle_cbSkin_SelectionChangeCommitted;
			trbMapDetail.ValueChanged += handle_trbMapDetail_ValueChanged;

			_lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoMapElementSelected;
			_lblNothingSelected.TextAlign = ContentAlignment.MiddleCenter;

			toolTip1.SetToolTip(btnChangeQuickInfoColumns, GuiStrings.PresentationDialog_Tooltip_BtnChangeQuickInfo);
			toolTip1.SetToolTip(btnChangeObjectVisibilityRange, GuiStrings.PresentationDialog_Tooltip_BtnChangeObjectVisibilityRange);
			toolTip1.SetToolTip(btnChangeLabelVisibilityRange, GuiStrings.PresentationDialog_Tooltip_BtnChangeLabelVisibilityRange);

			// Starts in the "nothing selected" state until a caller passes a selection.
			Init(null);
		}

		/// <summary>
		/// May be called again at any time; each call rebuilds the three type lists and every field
		/// of _data from the elements' current values.
		/// </summary>
		public void Init(Collection<MapElement> mapElements)
		{
			try
			{
				_mapElements = mapElements;

				// Null shows the placeholder label and leaves _data as it was. An empty collection
				// instead goes on and shows the panel with its controls disabled.
				if (mapElements == null)
				{
					setControlVisible(_lblNothingSelected);
					return;
				}

				setControlVisible(pnlControlContainer);

				// Set only after the null check, and reset in finally even when an exception is
				// reported.
				_initializing = true;

				// Must run before the checks below, because they all read the three type lists.
				extractSpecificMapElements();

				if (mapElements.Count == 1)
				{
					lblName.Enabled = true;
					// Assigning Text raises TextChanged, whose handler has no _initializing guard
					// and marks the name valid. The _data assignments below come after it so they
					// decide the final values.
					tbLayerName.Text = getNameOf(mapElements[0]);
					tbLayerName.Enabled = true;
					// Background maps and tiles show their name but can't be renamed here;
					// ApplySettings also writes names to map layers only.
					if (mapElements[0] is BackgroundMap || mapElements[0] is MapTile)
						tbLayerName.ReadOnly = true;
					else
						tbLayerName.ReadOnly = false;
					_data.Name = getNameOf(mapElements[0]);
					_data.NameValid = true;
				}
				else
				{
					lblName.Enabled = false;
					tbLayerName.Text = "";
					tbLayerName.Enabled = false;
					_data.Name = "";
					_data.NameValid = false;
				}

				// Vordergrundkarten: QuickInfos
				if ((this._mapElements.Count == 1) && (this._mapLayers.Count == 1))
				{
					this.lblQuickInfoColumns.Enabled = true;
					this.tbQuickInfoColumns.Enabled = true;
					this.btnChangeQuickInfoColumns.Enabled = true;
					this.tbQuickInfoColumns.Text = getQuickInfoString(this._mapLayers[0].Layer, this._mapLayers[0].QuickInfos);

					// The cast holds because a single selected element that is also the single map
					// layer must be that MapLayer.
					_data.QuickInfos = ((MapLayer)mapElements[0]).QuickInfos;
					_data.QuickInfosValid = true;
				}
				else
				{
					this.lblQuickInfoColumns.Enabled = false;
					this.tbQuickInfoColumns.Enabled = false;
					this.btnChangeQuickInfoColumns.Enabled = false;
					this.tbQuickInfoColumns.Text = "";

					_data.QuickInfos = null;
					_data.QuickInfosValid = false;
				}

				if (_mapLayers.Count == 0)
				{
					lblObjectVisibilityRange.Enabled = false;
					tbObjectVisibilityRange.Enabled = false;
					btnChangeObjectVisibilityRange.Enabled = false;
					tbObjectVisibilityRange.Text = "";

					// NaN marks "no map layers selected", while the -1 values below mark layers
					// whose ranges differ. In both cases the flag stays false, so nothing is
					// written unless the user picks a range in the dialog.
					_data.ObjectVisibilityRange.FromScale = float.NaN;
					_data.ObjectVisibilityRange.ToScale = float.NaN;
					_data.ObjectVisibilityRangeValid = false;
				}
				else if (mapLayersHaveCommonObjectVisibilityRange())
				{
					lblObjectVisibilityRange.Enabled = true;
					tbObjectVisibilityRange.Enabled = true;
					btnChangeObjectVisibilityRange.Enabled = true;
					tbObjectVisibilityRange.Text = getVisibilityRangeString(_mapLayers[0].ObjectVisibilityRange);

					_data.ObjectVisibilityRange = _mapLayers[0].ObjectVisibilityRange;
					_data.ObjectVisibilityRangeValid = true;
				}
				else
				{
					lblObjectVisibilityRange.Enabled = true;
					tbObjectVisibilityRange.Enabled = true;
					btnChangeObjectVisibilityRange.Enabled = true;
					tbObjectVisibilityRange.Text = "";

					// The dialog opened by the button is seeded with this -1/-1 range when the
					// selected layers disagree.
					_data.ObjectVisibilityRange.FromScale = -1;
					_data.ObjectVisibilityRange.ToScale = -1;
					_data.ObjectVisibilityRangeValid = false;
				}

				if (_mapLayers.Count == 0)
				{
					lblLabelVisibilityRange.Enabled = false;
					tbLabelVisibilityRange.Enabled = false;
					btnChangeLabelVisibilityRange.Enabled = false;
					tbLabelVisibilityRange.Text = "";

					_data.LabelVisibilityRange.FromScale = float.NaN;
					_data.LabelVisibilityRange.ToScale = float.NaN;
					_data.LabelVisibilityRangeValid = false;
				}
				else if (mapLayersHaveCommonLabelVisibilityRange())
				{
					lblLabelVisibilityRange.Enabled = true;
					tbLabelVisibilityRange.Enabled = true;
					btnChangeLabelVisibilityRange.Enabled = true;
					tbLabelVisibilityRange.Text = getVisibilityRangeString(_mapLayers[0].LabelVisibilityRange);

					_data.LabelVisibilityRange = _mapLayers[0].LabelVisibilityRange;
					_data.LabelVisibilityRangeValid = true;
				}
				else
				{
					lblLabelVisibilityRange.Enabled = true;
					tbLabelVisibilityRange.Enabled = true;
					btnChangeLabelVisibilityRange.Enabled = true;
					tbLabelVisibilityRange.Text = "";

					_data.LabelVisibilityRange.FromScale = -1;
					_data.LabelVisibilityRange.ToScale = -1;
					_data.LabelVisibilityRangeValid = false;
				}

				// Only an empty, non-null selection reaches the disabled branch, since null
				// returned earlier.
				if (_mapElements.Count == 0)
				{
					ckbVisible.Enabled = false;

					_data.Visible = false;
					_data.VisibleValid = false;
				}
				else
				{
					ckbVisible.Enabled = true;

					if (mapElementsHaveCommonVisibility())
					{
						// Visibility is the one flag taken from every selected element, including
						// background maps, tiles and untyped elements, not only from map layers.
						ckbVisible.CheckState = _mapElements[0].IsVisible ? CheckState.Checked : CheckState.Unchecked;
						_data.Visible = _mapElements[0].IsVisible;
						_data.VisibleValid = true;
					}
					else
					{
						// Indeterminate is assigned while _initializing is set, so the handler
						// does not mark the value valid; a user click is needed for that.
						ckbVisible.CheckState = CheckState.Indeterminate;
						_data.Visible = false;
						_data.VisibleValid = false;
					}
				}

				if (_mapLayers.Count == 0)
				{
					ckbHasConstantSymbols.Enabled = false;

					_data.SymbolsConstant = false;
					_data.SymbolsConstantValid = false;
				}
				else
				{
					ckbHasConstantSymbols.Enabled = true;

					if (mapLayersHaveCommonConstantSymbols())
					{
						ckbHasConstantSymbols.CheckState = _mapLayers[0].HasConstantSymbols ? CheckState.Checked : CheckState.Unchecked;
						_data.SymbolsConstant = _mapLayers[0].HasConstantSymbols;
						_data.SymbolsConstantValid = true;
					}
					else
					{
						ckbHasConstantSymbols.CheckState = CheckState.Indeterminate;
						_data.SymbolsConstant = false;
						_data.SymbolsConstantValid = false;
					}
				}

				if (_mapLayers.Count == 0)
				{
					ckbHasConstantLines.Enabled = false;

					_data.LinesConstant = false;
					_data.LinesConstantValid = false;
				}
				else
				{
					ckbHasConstantLines.Enabled = true;
					if (mapLayersHaveCommonConstantLines())
					{
						ckbHasConstantLines.CheckState = _mapLayers[0].HasConstantPens ? CheckState.Checked : CheckState.Unchecked;
						_data.LinesConstant = _mapLayers[0].HasConstantPens;
						_data.LinesConstantValid = true;
					}
					else
					{
						ckbHasConstantLines.CheckState = CheckState.Indeterminate;
						_data.LinesConstant = false;
						_data.LinesConstantValid = false;
					}
				}

				if (_mapLayers.Count == 0)
				{
					ckbHasConstantFonts.Enabled = false;

					_data.FontsConstant = false;
					_data.FontsConstantValid = false;
				}
				else
				{
					ckbHasConstantFonts.Enabled = true;
					if (mapLayersHaveCommonConstantFonts())
					{
						ckbHasConstantFonts.CheckState = _mapLayers[0].HasConstantFonts ? CheckState.Checked : CheckState.Unchecked;
						_data.FontsConstant = _mapLayers[0].HasConstantFonts;
						_data.FontsConstantValid = true;
					}
					else
					{
						ckbHasConstantFonts.CheckState = CheckState.Indeterminate;
						_data.FontsConstant = false;
						_data.FontsConstantValid = false;
					}
				}

				if (_mapLayers.Count == 0)
				{
					ckbLabelsOnTop.Enabled = false;

					_data.LabelsOnTop = false;
					_data.LabelsOnTopValid = false;
				}
				else
				{
					ckbLabelsOnTop.Enabled = true;
					if (mapLayersHaveCommonLabelsOnTop())
					{
						ckbLabelsOnTop.CheckState = _mapLayers[0].ShowLabelsOnTop ? CheckState.Checked : CheckState.Unchecked;
						_data.LabelsOnTop = _mapLayers[0].ShowLabelsOnTop;
						_data.LabelsOnTopValid = true;
					}
					else
					{
						ckbLabelsOnTop.CheckState = CheckState.Indeterminate;
						_data.LabelsOnTop = false;
						_data.LabelsOnTopValid = false;
					}
				}

				if (_mapLayers.Count == 0)
				{
					ckbLabelOverlapGlobal.Enabled = false;

					_data.CheckOverlappingLabelsGlobal = false;
					_data.CheckOverlappingLabelsGlobalValid = false;
				}
				else
				{
					ckbLabelOverlapGlobal.Enabled = true;

					if (mapLayersHaveCommonLabelOverlapGlobal())
					{
						ckbLabelOverlapGlobal.CheckState = _mapLayers[0].LabelOverlappingControlActive ? CheckState.Checked : CheckState.Unchecked;
						_data.CheckOverlappingLabelsGlobal = _mapLayers[0].LabelOverlappingControlActive;
						_data.CheckOverlappingLabelsGlobalValid = true;
					}
					else
					{
						ckbLabelOverlapGlobal.CheckState = CheckState.Indeterminate;

						_data.CheckOverlappingLabelsGlobal = false;
						_data.CheckOverlappingLabelsGlobalValid = false;
					}
				}

				// Filled only once per control instance. Index 0 is the default entry, and each
				// skin follows at its position in AvailableSkins plus one; getSkinIndex and
				// getSkinID depend on this order.
				if (cbSkin.Items.Count == 0)
				{
					cbSkin.Items.Add(GuiStrings.Default);
					foreach (SkinDescription skinDescription in GuiManager.RegioApplication.AvailableSkins)
						cbSkin.Items.Add(skinDescription.Name);
				}

				// Skin and detail apply only when the selection has at least one background map
				// and no map layers or tiles.
				if (_backgroundMaps.Count == 0 || _mapLayers.Count > 0 || _mapTiles.Count > 0)
				{
					lblSkin.Enabled = false;
					cbSkin.Enabled = false;
					cbSkin.SelectedIndex = -1;

					_data.SkinID = null;
					_data.SkinIDValid = false;
				}
				else if (backgroundMapsHaveCommonSkin())
				{
					lblSkin.Enabled = true;
					cbSkin.Enabled = true;

					// getSkinIndex returns -1 for an ID not among AvailableSkins, which leaves the
					// combo box without a selection.
					string skinID = _backgroundMaps[0].Skin;
					cbSkin.SelectedIndex = getSkinIndex(skinID);

					_data.SkinID = _backgroundMaps[0].Skin;
					_data.SkinIDValid = true;
				}
				else
				{
					lblSkin.Enabled = true;
					cbSkin.Enabled = true;
					cbSkin.SelectedIndex = -1;

					_data.SkinID = null;
					_data.SkinIDValid = false;
				}

				// In the disabled branch the factor is set to NaN and marked invalid; the enabled
				// branch relies on the slider's ValueChanged handler to fill _data.
				if (_backgroundMaps.Count == 0 || _mapLayers.Count > 0 || _mapTiles.Count > 0)
				{
					lblMapDetail.Enabled = false;
					lblDetail_5.Enabled = false;
					lblDetail_100.Enabled = false;
					lblDetail_500.Enabled = false;
					trbMapDetail.Enabled = false;

					_data.BackgroundScaleFactor = float.NaN;
					_data.BackgroundScaleFactorValid = false;
				}
				else
				{
					lblMapDetail.Enabled = true;
					lblDetail_5.Enabled = true;
					lblDetail_100.Enabled = true;
					lblDetail_500.Enabled = true;
					trbMapDetail.Enabled = true;

					// Assigning a different Value raises ValueChanged, whose handler has no
					// _initializing guard; it stores the factor in _data, marks it valid and sets
					// the tooltip.
					trbMapDetail.Value = getDetailSliderValue(getCombinedBackgroundScaleFactor());
				}

				// Called once every field of _data has been filled, so the data handed over
				// reflects the whole selection.
				DirtyChecker.SetInitialData(_data);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
			finally
			{
				// Runs on every path, including the early return for a null selection and a
				// reported exception.
				_initializing = false;
			}
		}


		/// <summary>
		/// Does nothing when the selection is null or empty. Each setting is written only if its
		/// Valid flag is set, so untouched mixed values keep their per-element differences.
		/// </summary>
		public void ApplySettings()
		{
			if (_mapElements == null || _mapElements.Count == 0)
				return;

			// The transaction is taken from the first element's map, so all changes are grouped
			// under that layout.
			Layout layout = _mapElements[0].Map.Layout;
			layout.StartTransaction("TA_ChangeMapElementProperties");
			try
			{
				// See _applyingSettings: set before the first write so re-entrant refresh calls
				// are ignored.
				_applyingSettings = true;
				// Layer name
				if (_data.NameValid)
				{
					// Some kind of map elements must NOT be changed by this control
					if (_mapLayers.Count == 1)
						if (_backgroundMaps.Count == 0)
							if (_mapTiles.Count == 0)
								_mapLayers[0].Layer.Name = _data.Name;
				}

				// Vordergrundkarten: QuickInfos
				if (_data.QuickInfosValid)
				{
					// Quick infos are written only for a selection of exactly one element that is
					// a map layer.
					if (_mapElements.Count == 1)
					{
						if (_mapLayers.Count == 1)
						{
							_mapLayers[0].QuickInfos = _data.QuickInfos;
						}
					}
				}

				// Object ranges are written to every selected map layer; the loops below skip
				// Labels3D layers.
				if (_data.ObjectVisibilityRangeValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
						_mapLayers[i].ObjectVisibilityRange = _data.ObjectVisibilityRange;
				}

				if (_data.LabelVisibilityRangeValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].LabelVisibilityRange = _data.LabelVisibilityRange;
					}
				}

				// Visibility is written to every selected element, whatever its type.
				if (_data.VisibleValid)
				{
					for (int n = 0; n < _mapElements.Count; n++)
						_mapElements[n].IsVisible = _data.Visible;
				}

				if (_data.SymbolsConstantValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].HasConstantSymbols = _data.SymbolsConstant;
					}
				}

				if (_data.LinesConstantValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].HasConstantPens = _data.LinesConstant;
					}
				}

				if (_data.FontsConstantValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].HasConstantFonts = _data.FontsConstant;
					}
				}

				if (_data.LabelsOnTopValid)
				{
					// Layers containing labels are not affected.
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].ShowLabelsOnTop = _data.LabelsOnTop;
					}
				}

				if (_data.CheckOverlappingLabelsGlobalValid)
				{
					for (int i = 0; i < _mapLayers.Count; i++)
					{
						if (_mapLayers[i].Layer.Type != LayerType.Labels3D)
							_mapLayers[i].LabelOverlappingControlActive = _data.CheckOverlappingLabelsGlobal;
					}
				}

				// Every selected background map gets the same skin ID: "" for the default entry or
				// the chosen skin's ID.
				if (_data.SkinIDValid)
				{
					for (int i = 0; i < _backgroundMaps.Count; i++)
						_backgroundMaps[i].Skin = _data.SkinID;
				}

				// The factor is set on each background map's Map, so maps reached through several
				// background maps receive the same value more than once.
				if (_data.BackgroundScaleFactorValid)
				{
					for (int i = 0; i < _backgroundMaps.Count; i++)
						_backgroundMaps[i].Map.BackgroundScaleFactor = _data.BackgroundScaleFactor;
				}

				// After a successful write the applied values are handed to SetInitialData.
				DirtyChecker.SetInitialData(_data);
			}
			catch (Exception ex)
			{
				// Mark transaction as 'to-undo'. Will be rolled back when transaction is committed.
				layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, ex);
			}
			finally
			{
				// Commits even after the catch above, which only marked the transaction to be
				// rolled back.
				layout.CommitTransaction();
				_applyingSettings = false;
			}
		}


		/// <summary>
		/// Refresh entry point: ignored while applying, when nothing is selected, or when the map
		/// differs from the one holding the first selected element.
		/// </summary>
		public void DisplaySettingsChanged(Map map)
		{
			if (_applyingSettings)
				return;

			if (_mapElements == null || _mapElements.Count == 0)
				return;

			if (!_mapElements[0].Map.Equals(map))
				return;

			// Re-initializing rebuilds _data from the elements, which discards any edits not yet
			// applied.
			Init(_mapElements);
		}

		/// <summary>
		/// Returns the live collection passed to Init; null when nothing is selected.
		/// </summary>
		public System.Collections.ObjectModel.Collection<SymeLor.GeoMarketing.Api.MapElement> MapElements
		{
			get { return this._mapElements; }
		}

		/// <summary>
		/// Reacts only when the selection is a single map layer whose layer equals the given one;
		/// the refresh then runs through DisplaySettingsChanged with that layer's map.
		/// </summary>
		public void LayerNameChanged(Layer layer)
		{
			if (_applyingSettings)
				return;

			if (_mapElements == null)
				return;

			if (layer == null)
				return;

			if (_mapElements.Count == 1 && _mapElements[0] is MapLayer)
			{
				var singleMapLayer = (MapLayer)_mapElements[0];
				if (singleMapLayer.Layer == null || singleMapLayer.Map == null)
					return;

				if (singleMapLayer.Layer.Equals(layer))
					DisplaySettingsChanged(singleMapLayer.Map);
			}
		}

		/// <summary>
		/// Hands the current _data to DirtyChecker.DataChanged, the same call the edit handlers
		/// make.
		/// </summary>
		public void UpdateDirtyState()
		{
			DirtyChecker.DataChanged(_data);
		}

		/// <summary>
		/// Only the layer name box is checked; the other text boxes are read-only in the designer.
		/// </summary>
		public bool HasAnyTextboxFocus()
		{
			return tbLayerName.Focused;
		}


		/// <summary>
		/// Makes the given control the only child of this control, switching between the settings
		/// panel and the placeholder label. It returns early when the control is already the only
		/// child.
		/// </summary>
		private void setControlVisible(Control control)
		{
			if (this.Controls.Count == 1 && this.Controls[0].Equals(control))
				return;

			// Clears every child so only one of the two views is shown.
			while (this.Controls.Count > 0)
				this.Controls.RemoveAt(0);

			this.Controls.Add(control);
			// Anchors are cleared while position and size are set, then the four-side anchoring is
			// applied to the full-size bounds so the control stretches with this control.
			control.Anchor = AnchorStyles.None;
			control.Location = new Point(0, 0);
			control.Size = this.ClientSize;
			control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
		}

		/// <summary>
		/// All the "HaveCommon" checks follow one pattern: false for an empty list, true for a
		/// single item, otherwise true only if each item matches the first.
		/// </summary>
		private bool mapElementsHaveCommonVisibility()
		{
			if (_mapElements.Count == 0)
				return false;

			bool visible = _mapElements[0].IsVisible;
			for (int i = 1; i < _mapElements.Count; i++)
			{
				if (_mapElements[i].IsVisible != visible)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonConstantSymbols()
		{
			if (_mapLayers.Count == 0)
				return false;

			bool constant = _mapLayers[0].HasConstantSymbols;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].HasConstantSymbols != constant)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonConstantLines()
		{
			if (_mapLayers.Count == 0)
				return false;

			bool constant = _mapLayers[0].HasConstantPens;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].HasConstantPens != constant)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonConstantFonts()
		{
			if (_mapLayers.Count == 0)
				return false;

			bool constant = _mapLayers[0].HasConstantFonts;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].HasConstantFonts != constant)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonLabelsOnTop()
		{
			if (_mapLayers.Count == 0)
				return false;

			bool show = _mapLayers[0].ShowLabelsOnTop;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].ShowLabelsOnTop != show)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonLabelOverlapGlobal()
		{
			if (_mapLayers.Count == 0)
				return false;

			bool active = _mapLayers[0].LabelOverlappingControlActive;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].LabelOverlappingControlActive != active)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Two ranges count as equal only if both FromScale and ToScale compare equal. A NaN scale
		/// compares unequal to everything, so a NaN range makes a multi-layer selection count as
		/// mixed.
		/// </summary>
		private bool mapLayersHaveCommonObjectVisibilityRange()
		{
			if (_mapLayers.Count == 0)
				return false;

			VisibilityRange visibilityRange = _mapLayers[0].ObjectVisibilityRange;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].ObjectVisibilityRange.FromScale != visibilityRange.FromScale)
					return false;

				if (_mapLayers[i].ObjectVisibilityRange.ToScale != visibilityRange.ToScale)
					return false;
			}

			return true;
		}

		private bool mapLayersHaveCommonLabelVisibilityRange()
		{
			if (_mapLayers.Count == 0)
				return false;

			VisibilityRange visibilityRange = _mapLayers[0].LabelVisibilityRange;
			for (int i = 1; i < _mapLayers.Count; i++)
			{
				if (_mapLayers[i].LabelVisibilityRange.FromScale != visibilityRange.FromScale)
					return false;

				if (_mapLayers[i].LabelVisibilityRange.ToScale != visibilityRange.ToScale)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Skin IDs are compared with string equality, so null and "" are different skins here.
		/// </summary>
		private bool backgroundMapsHaveCommonSkin()
		{
			if (_backgroundMaps.Count == 0)
				return false;

			string skin = _backgroundMaps[0].Skin;
			for (int i = 1; i < _backgroundMaps.Count; i++)
			{
				if (_backgroundMaps[i].Skin != skin)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Extracts some specific kinds of map elements from _mapElements.
		/// Some kinds of mapElements are to be treated specially.
		/// </summary>
		private void extractSpecificMapElements()
		{
			// Clears the three lists first, so repeated Init calls do not collect elements twice.
			_mapLayers.Clear();
			_backgroundMaps.Clear();
			_mapTiles.Clear();
			foreach (MapElement mapElement in _mapElements)
			{
				if (mapElement is MapLayer)
					_mapLayers.Add(mapElement as MapLayer);
				else if (mapElement is BackgroundMap)
					_backgroundMaps.Add(mapElement as BackgroundMap);
				else if (mapElement is MapTile)
					_mapTiles.Add(mapElement as MapTile);
			}
		}

		/// <summary>
		/// Lists the display names of the quick-info columns that still exist on the layer, each
		/// followed by ";". Null gives "", and keys whose column is missing or disposed are
		/// skipped.
		/// </summary>
		private string getQuickInfoString(Layer layer, QuickInfoDescription[] quickInfos)
		{
			string quickInfoStr = "";
			if (quickInfos == null)
				return "";
			
			for (int pos = 0; pos < quickInfos.Length; pos++)
			{
				string columnKey = quickInfos[pos].ColumnKey;
				// Exist is checked before the indexer so a removed column key is skipped instead
				// of looked up.
				if (layer.Columns.Exist(columnKey) && !layer.Columns[columnKey].IsDisposed)
				{
					quickInfoStr += layer.Columns[columnKey].Name;
					if (pos < quickInfos.Length)
						quickInfoStr += ";";
				}
			}

			return quickInfoStr;
		}

		private string getVisibilityRangeString(VisibilityRange visibilityRange)
		{
			string visibilityRangeStr = "";

			// Cases in order: both scales 0 gives str_Always; both nonzero with From above To
			// gives str_Never; From 0 gives str_Bis with To; To 0 gives str_Ab with From;
			// otherwise both scales are joined by str_Bis. For example From 0 and To 50000 takes
			// the third branch, giving str_Bis, then " 1:", then 50000 as formatted by
			// Tools.NumberToString.
			if (visibilityRange.FromScale == 0 && visibilityRange.ToScale == 0)
				visibilityRangeStr = GuiStrings.str_Always;
			else if (visibilityRange.FromScale > visibilityRange.ToScale && visibilityRange.FromScale != 0 && visibilityRange.ToScale != 0)
				visibilityRangeStr = GuiStrings.str_Never;
			else if (visibilityRange.FromScale == 0)
				visibilityRangeStr = GuiStrings.str_Bis + " 1:" + Tools.NumberToString(visibilityRange.ToScale, 0);
			else if (visibilityRange.ToScale == 0)
				visibilityRangeStr = GuiStrings.str_Ab + " 1:" + Tools.NumberToString(visibilityRange.FromScale, 0);
			else
				visibilityRangeStr = "1:" + Tools.NumberToString(visibilityRange.FromScale, 0) + " " + GuiStrings.str_Bis + " 1:" + Tools.NumberToString(visibilityRange.ToScale, 0);

			return visibilityRangeStr;
		}
		
		/// <summary>
		/// Maps a skin ID to a combo box index, offset by one for the default entry at index 0.
		/// With skins A and B, the ID of B gives 2.
		/// </summary>
		private int getSkinIndex(string skinID)
		{
			if (skinID == "")
				return 0;

			// Counts positions in AvailableSkins so the result lines up with the item order built
			// in Init.
			int i = 0;
			foreach (SkinDescription skinDescription in GuiManager.RegioApplication.AvailableSkins)
			{
				if (skinDescription.ID == skinID)
					return (i + 1);
				i++;
			}

			return -1;
		}

		/// <summary>
		/// Inverse of getSkinIndex: index 0 gives "", index k gives the ID of the skin at k - 1,
		/// and -1 or an index above the skin count gives null.
		/// </summary>
		private string getSkinID(int index)
		{
			// Index equal to the count is allowed, because the items list is one longer than
			// AvailableSkins.
			if (index < 0 || index > GuiManager.RegioApplication.AvailableSkins.Count())
				return null;

			if (index == 0)
				return "";

			return GuiManager.RegioApplication.AvailableSkins.ElementAt(index - 1).ID;
		}

		/// <summary>
		/// Maps a scale factor to the 0..200 slider. Below 1 it is linear from 0.05 to 1 onto
		/// 0..100, so 0.5 gives (0.45 / 0.95) * 100 = 47. From 1 it is linear from 1 to 5 onto
		/// 100..200, so 3 gives 150.
		/// </summary>
		private int getDetailSliderValue(float backgroundScaleFactor)
		{
			int detail = 100 /* = default */;
			// The int cast truncates toward zero, so a round trip through getBackgroundScaleFactor
			// can land slightly below the original factor.
			if (backgroundScaleFactor < 1)
				detail = (int)(((backgroundScaleFactor - 0.05) / 0.95) * 100);
			else
				detail = (int)(((backgroundScaleFactor - 1) / 4) * 100 + 100);

			// Factors below 0.05 or above 5 are clamped to the slider's 0..200 range set in the
			// designer.
			if (detail < 0)
				detail = 0;
			if (detail > 200)
				detail = 200;

			return detail;
		}

		/// <summary>
		/// Inverse of getDetailSliderValue: 0 gives 0.05, 47 gives 0.05 + 0.95 * 0.47 = 0.4965, 100
		/// gives 1, and 200 gives 5.
		/// </summary>
		private float getBackgroundScaleFactor(int detailSliderValue)
		{
			double back = 1d;
			if (detailSliderValue < 100)
				back = 0.05d + 0.95d * (detailSliderValue / 100d);
			else
				back = 1d + 4d * ((detailSliderValue - 100d) / 100d);

			return (float)back;
		}

		/// <summary>
		/// Geometric mean of the background maps' factors: for 2 and 8 the product is 16 and the
		/// square root is 4. Init calls it only when at least one background map is selected.
		/// </summary>
		private float getCombinedBackgroundScaleFactor()
		{
			int count = 0;
			// Starts at 1 because it accumulates a product, not a sum.
			double sum = 1d;
			for (int i = 0; i < _backgroundMaps.Count; i++)
			{
				sum *= _backgroundMaps[i].Map.BackgroundScaleFactor;
				count++;
			}

			return (float)Math.Pow(sum, 1d / count);
		}

		/// <summary>
		/// Any exception thrown by the Name getter is swallowed and shown as an empty name.
		/// </summary>
		private string getNameOf(MapElement mapElement)
		{
			try
			{
				return mapElement.Name;
			}
			catch
			{
			}
			return "";
		}


		#region Eventhandling
		/// <summary>
		/// Keeps the three scale labels under the slider: the first at its left edge, the second
		/// centered on it, and the third flush with its right edge.
		/// </summary>
		void handle_MapLayerSettingsControl_SizeChanged(object sender, EventArgs e)
		{
			lblDetail_5.Left = trbMapDetail.Left;
			int x = trbMapDetail.Left + trbMapDetail.Width / 2;
			lblDetail_100.Left = x - lblDetail_100.Width / 2;
			lblDetail_500.Left = trbMapDetail.Right - lblDetail_500.Width;
		}

		/// <summary>
		/// Not guarded by _initializing, so Init's own Text assignment also runs this handler; Init
		/// overwrites the _data fields right afterwards.
		/// </summary>
		private void handle_tbLayerName_TextChanged(object sender, EventArgs e)
		{
			_data.Name = tbLayerName.Text;
			_data.NameValid = true;
			DirtyChecker.DataChanged(_data);
		}

		/// <summary>
		/// Works only when exactly one map layer is selected. Cancelling the dialog leaves _data
		/// and the text box unchanged.
		/// </summary>
		private void handle_btnChangeQuickInfoColumns_Click(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			if (_mapLayers.Count != 1)
				return;

			// The dialog is seeded from _data, not from the layer, so earlier edits not yet
			// applied are shown again.
			_frmDefineQuickInfoColumns.Init(_mapLayers[0].Layer, _data.QuickInfos);
			if (_frmDefineQuickInfoColumns.ShowDialog(this) == DialogResult.OK)
			{
				QuickInfoDescription[] quickInfos = _frmDefineQuickInfoColumns.GetQuickInfos();
				tbQuickInfoColumns.Text = getQuickInfoString(_mapLayers[0].Layer, quickInfos);
				_data.QuickInfos = quickInfos;
				_data.QuickInfosValid = true;

				DirtyChecker.DataChanged(_data);
			}
		}

		/// <summary>
		/// Both range buttons share one dialog, so the description text is reset on each use.
		/// </summary>
		private void handle_btnChangeObjectVisibilityRange_Click(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_frmDefineVisibilityRange.SetDescriptionText(GuiStrings.Label_DefineVisibilityRange_Objects);
			// For a mixed selection this hands the dialog the -1/-1 range that Init stored.
			_frmDefineVisibilityRange.VisibilityRange = _data.ObjectVisibilityRange;
			if (_frmDefineVisibilityRange.ShowDialog(this) == DialogResult.OK)
			{
				_data.ObjectVisibilityRange = _frmDefineVisibilityRange.VisibilityRange;
				_data.ObjectVisibilityRangeValid = true;
				tbObjectVisibilityRange.Text = getVisibilityRangeString(_data.ObjectVisibilityRange);

				DirtyChecker.DataChanged(_data);
			}
		}

		private void handle_btnChangeLabelVisibilityRange_Click(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_frmDefineVisibilityRange.SetDescriptionText(GuiStrings.Label_DefineVisibilityRange_Labels);
			_frmDefineVisibilityRange.VisibilityRange = _data.LabelVisibilityRange;
			if (_frmDefineVisibilityRange.ShowDialog(this) == DialogResult.OK)
			{
				_data.LabelVisibilityRange = _frmDefineVisibilityRange.VisibilityRange;
				_data.LabelVisibilityRangeValid = true;
				tbLabelVisibilityRange.Text = getVisibilityRangeString(_data.LabelVisibilityRange);

				DirtyChecker.DataChanged(_data);
			}
		}

		private void handle_ckbVisible_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			// Checked is true for both Checked and Indeterminate. These handlers count only after
			// a user click, and the chosen state then applies to every relevant element.
			_data.Visible = ckbVisible.Checked;
			_data.VisibleValid = true;
			DirtyChecker.DataChanged(_data);
		}

		private void handle_ckbHasConstantSymbols_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_data.SymbolsConstant = ckbHasConstantSymbols.Checked;
			_data.SymbolsConstantValid = true;
			DirtyChecker.DataChanged(_data);
		}

		private void handle_ckbHasConstantLines_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_data.LinesConstant = ckbHasConstantLines.Checked;
			_data.LinesConstantValid = true;
			DirtyChecker.DataChanged(_data);
		}

		private void handle_ckbHasConstantFonts_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_data.FontsConstant = ckbHasConstantFonts.Checked;
			_data.FontsConstantValid = true;
			DirtyChecker.DataChanged(_data);
		}

		private void handle_ckbLabelsOnTop_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_data.LabelsOnTop = ckbLabelsOnTop.Checked;
			_data.LabelsOnTopValid = true;
			DirtyChecker.DataChanged(_data);
		}

		private void handle_ckbLabelOverlapGlobal_CheckedChanged(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			_data.CheckOverlappingLabelsGlobal = ckbLabelOverlapGlobal.Checked;
			_data.CheckOverlappingLabelsGlobalValid = true;
			DirtyChecker.DataChanged(_data);
		}

		/// <summary>
		/// SelectionChangeCommitted is raised for user selections, not for Init's SelectedIndex
		/// assignments.
		/// </summary>
		private void handle_cbSkin_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if (_initializing)
				return;

			// Translates the combo box position back to a skin ID through getSkinID.
			_data.SkinID = getSkinID(cbSkin.SelectedIndex);
			_data.SkinIDValid = true;
			DirtyChecker.DataChanged(_data);
		}

		/// <summary>
		/// Not guarded by _initializing, so Init's Value assignment also marks the factor valid.
		/// </summary>
		private void handle_trbMapDetail_ValueChanged(object sender, EventArgs e)
		{
			// The tooltip shows the factor as a percentage with two decimals; slider 150 gives
			// factor 3, shown as 300.00 with a "%" sign.
			string txt = GuiStrings.tbMapDetailLevel_ToolTip + ": " + (getBackgroundScaleFactor(trbMapDetail.Value) * 100f).ToString("F2") + "%";
			toolTip1.SetToolTip(trbMapDetail, txt);

			_data.BackgroundScaleFactor = getBackgroundScaleFactor(trbMapDetail.Value);
			_data.BackgroundScaleFactorValid = true;
			DirtyChecker.DataChanged(_data);
		}
		#endregion

	}
}
