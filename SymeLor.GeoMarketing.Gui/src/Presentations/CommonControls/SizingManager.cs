/*
 * Builds and drives the size-assignment controls of a panel in one of two forms, chosen by the
 * UseAttributeSizingMode setting: a ControlComboBox whose drop-down part is a SizeAssignerControl,
 * or a square button next to a drop-down list of sizing options. CreateControls must run first,
 * because the other members use the controls it creates and read the same setting to decide which
 * set to touch. In the button form the class keeps the current symbols or pens and three scaler
 * values. ShowSizeScalingDialog edits these in frmEqualOrScaledSizes and, on OK, writes rounded
 * sizes into arrays supplied by the BeforeSetSizes callbacks, then calls AfterSetSizes.
 * ShowSizeDialog is a static variant that only edits a from/to size pair.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.CommonControls;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    // zentrale Klasse, die das Anzeigen der Dialoge zur Größenzuweisung kapselt

    internal class SizingManager
    {
        /// <summary>
        /// Created only when UseAttributeSizingMode is on, together with ccbAssignSizes; otherwise
        /// btnDefineSizes and cbSizeOptions are created instead.
        /// </summary>
        SizeAssignerControl sizeAssignerControl;
        SymeLor.GeoMarketing.Gui.CommonControls.ControlComboBox ccbAssignSizes;
        ToolTip _tooltip = new ToolTip();
        
        ComboBox cbSizeOptions;
        Button btnDefineSizes;
        /// <summary>
        /// Each Init overload clears the other array, and ShowSizeScalingDialog checks _symbols
        /// first, so if both arrays are set the pens are ignored there.
        /// </summary>
        RgSymbol[] _symbols;
        RgPen[] _pens;
        /// <summary>
        /// Starting values handed to the dialog until SetScalerValues is called or the dialog is
        /// confirmed with OK.
        /// </summary>
        float _equalSize = 3;
        float _fromScale = 2;
        float _toScale = 5;
        /// <summary>
        /// Last mode confirmed in the dialog; it is reused as the dialog's opening mode unless
        /// ShowSizeScalingDialog is asked to pick the mode automatically.
        /// </summary>
        AttributeSizingMode _sizingMode = AttributeSizingMode.Equal;
        /// <summary>
        /// Empty until the dialog has closed once; after that the dialog reopens where it was last
        /// closed, whether it ended with OK or not.
        /// </summary>
        System.Drawing.Point _dialogPosition = System.Drawing.Point.Empty;
        /// <summary>
        /// Makes CreateControls run only once; it stays false when GuiManager.Instance was null,
        /// and in that case no controls exist.
        /// </summary>
        bool _controlsCreated = false;

        BeforeSetSizesToRangesDelegate _beforeSetSizeToRanges;
        BeforeSetSizesToPensDelegate _beforeSetSizeToPens;
        BeforeSetSizesToSymbolsDelegate _beforeSetSizeToSymbols;
        AfterSetSizesDelegate _afterSetSizes;
        AfterSizingModeChangedDelegate _afterSizingModeChanged;

        public void CreateControls(Control parent, System.Drawing.Point location, System.Drawing.Size size)
        {
            if (GuiManager.Instance == null || _controlsCreated)
                return;

            // Most members read this setting again, so it has to stay the same after the controls
            // are built, or they would reach for controls of the other form that were never
            // created.
            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                ccbAssignSizes = new SymeLor.GeoMarketing.Gui.CommonControls.ControlComboBox();
                sizeAssignerControl = new SizeAssignerControl();

                parent.Controls.Add(ccbAssignSizes);

                ccbAssignSizes.BuddyControl = sizeAssignerControl;
                ccbAssignSizes.Location = location;
                ccbAssignSizes.Size = size;
                ccbAssignSizes.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }
            else
            {
                //Button

                btnDefineSizes = new Button();
                btnDefineSizes.FlatStyle = FlatStyle.Flat;
                btnDefineSizes.Cursor = Cursors.Hand;
                btnDefineSizes.ForeColor = System.Drawing.SystemColors.Control;
                btnDefineSizes.Image = IconResources.define_sizes_16;                
                // The button is a square with the height of the requested area, and the combo
                // takes the remaining width after a 4-pixel gap. Example: location (10, 300) and
                // size 200×21 give a 21×21 button at (10, 300) and a 175×21 combo at (35, 300).
                btnDefineSizes.Size = new System.Drawing.Size(size.Height, size.Height);
                btnDefineSizes.Location = location;
                btnDefineSizes.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                btnDefineSizes.Click += new EventHandler(handle_btnDefineSizes_Click);
                

                // ComboBox               
                
                cbSizeOptions = new ComboBox();
                cbSizeOptions.DropDownStyle = ComboBoxStyle.DropDownList;
                cbSizeOptions.Location = new System.Drawing.Point(btnDefineSizes.Right + 4, location.Y);
                cbSizeOptions.Size = new System.Drawing.Size(size.Width - btnDefineSizes.Width - 4, size.Height);
                cbSizeOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

                // SelectionChangeCommitted is raised only for selections made by the user, so the
                // SelectedIndex changes made in selectSizingOptionsComboEntry do not reach this
                // handler.
                cbSizeOptions.SelectionChangeCommitted +=  new System.EventHandler(handle_cbSizeOptions_SelectionChangeCommitted);
                _tooltip = new ToolTip();
                _tooltip.SetToolTip(btnDefineSizes, GuiStrings.SizingOptionScaleOrEqual);
               
                parent.Controls.Add(cbSizeOptions);
                parent.Controls.Add(btnDefineSizes);
            }

            _controlsCreated = true;
        }

        public bool ControlsCreated
        {
            get { return _controlsCreated; }
        }

        public System.Drawing.Point Location
        {
            get
            {
                // In the button form the reported location is the button's, the left end of the
                // pair.
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                    return ccbAssignSizes.Location;

                return btnDefineSizes.Location;
            }
            set
            {
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                {
                    // Anchors are cleared while the controls move and set again afterwards, so the
                    // restored anchors take their distances from the new position.
                    ccbAssignSizes.Anchor = AnchorStyles.None;
                    ccbAssignSizes.Location = value;
                    ccbAssignSizes.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                }
                else
                {
                    btnDefineSizes.Anchor = AnchorStyles.None;
                    cbSizeOptions.Anchor = AnchorStyles.None;
                    btnDefineSizes.Location = value;
                    cbSizeOptions.Location = new System.Drawing.Point(btnDefineSizes.Right + 4, btnDefineSizes.Top);
                    // The combo is stretched to end 8 pixels short of the parent's right edge,
                    // which needs the button to have a parent already. Example: parent width 300
                    // and a button ending at 31 give a width of 261.
                    cbSizeOptions.Size = new System.Drawing.Size(btnDefineSizes.Parent.Width - btnDefineSizes.Right - 8, btnDefineSizes.Height);
                    btnDefineSizes.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    cbSizeOptions.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                }
            }
        }

        public System.Drawing.Size Size
        {
            get
            {
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                    return ccbAssignSizes.Size;

                // In the button form Size reports and sets only the combo; the button keeps its
                // size.
                return cbSizeOptions.Size;
            }
            set
            {
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                    ccbAssignSizes.Size = value;
                else
                    cbSizeOptions.Size = value;
            }
        }

        /// <summary>
        /// The BeforeSetSizes callbacks are asked for their target arrays only after the dialog is
        /// confirmed; an unset callback or a null result means that target is skipped.
        /// </summary>
        public delegate Range[] BeforeSetSizesToRangesDelegate();
        public BeforeSetSizesToRangesDelegate BeforeSetSizesToRanges
        {
            get { return _beforeSetSizeToRanges; }
            set { _beforeSetSizeToRanges = value; }
        }

        public delegate RgPen[] BeforeSetSizesToPensDelegate();
        public BeforeSetSizesToPensDelegate BeforeSetSizesToPens
        {
            get { return _beforeSetSizeToPens; }
            set { _beforeSetSizeToPens = value; }
        }

        public delegate RgSymbol[] BeforeSetSizesToSymbolsDelegate();
        public BeforeSetSizesToSymbolsDelegate BeforeSetSizesToSymbols
        {
            get { return _beforeSetSizeToSymbols; }
            set { _beforeSetSizeToSymbols = value; }
        }

        /// <summary>
        /// Called after every confirmed run of ShowSizeScalingDialog, even when the chosen mode
        /// wrote no sizes.
        /// </summary>
        public delegate void AfterSetSizesDelegate();
        public AfterSetSizesDelegate AfterSetSizes
        {
            get { return _afterSetSizes; }
            set { _afterSetSizes = value; }
        }

        /// <summary>
        /// Raised for every committed user selection in cbSizeOptions, before any follow-up dialog
        /// is shown.
        /// </summary>
        public delegate void AfterSizingModeChangedDelegate();
        public AfterSizingModeChangedDelegate AfterSizingModeChanged
        {
            get { return _afterSizingModeChanged; }
            set { _afterSizingModeChanged = value; }
        }

        public void Init(RgSymbol[] symbols, AttributeSizingMode[] availableModes, AttributeSizingInfo sizingInfo)
        {
            // The pens are cleared in both forms; in the assigner form the symbols are not stored
            // here, because the SizeAssignerControl receives them instead.
            _pens = null;

            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                sizeAssignerControl.VisibleSizingModes = availableModes;
                sizeAssignerControl.Init(symbols, sizingInfo);
            }
            else
            {
                // Rebuilding the combo also sets its selection from sizingInfo.Mode.
                initSizingOptionsCombo(availableModes, sizingInfo);

                _symbols = symbols;
            }
        }

        public void Init(RgPen[] pens, AttributeSizingMode[] availableModes, AttributeSizingInfo sizingInfo)
        {
            _symbols = null;

            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                sizeAssignerControl.VisibleSizingModes = availableModes;
                sizeAssignerControl.Init(pens, sizingInfo);
            }
            else
            {
                initSizingOptionsCombo(availableModes, sizingInfo);               

                _pens = pens;
            }
        }

        /// <summary>
        /// Always false in the button form.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return GuiManager.RegioApplication.Settings.UseAttributeSizingMode &&
                sizeAssignerControl.HasAnyTextboxFocus();
        }
        
        /// <summary>
        /// In the button form only the stored array is replaced and the combo selection is left as
        /// it is, unlike in AttributesChanged.
        /// </summary>
        public void SetAttributes(RgSymbol[] symbols)
        {
            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                sizeAssignerControl.SetScalerAttributes(symbols);
            }
            else
            {
                _symbols = symbols;               
            }
        }

        public void SetAttributes(RgPen[] pens)
        {
            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                sizeAssignerControl.SetScalerAttributes(pens);
            }
            else
            {
                _pens = pens;
            }
        }

        /// <summary>
        /// In assigner mode a size change switches the control to RangeDefined mode, while any other
        /// change only refreshes the scaler attributes. In button mode the combo always returns to
        /// RangeDefined, whatever sizeChanged says.
        /// </summary>
        public void AttributesChanged(RgSymbol[] symbols, bool sizeChanged)
        {
            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                if (sizeChanged == false)
                {
                    sizeAssignerControl.SetScalerAttributes(symbols);
                }
                else
                {
                    // In this branch the new symbols are not passed on to the assigner.
                    sizeAssignerControl.SizingMode = AttributeSizingMode.Attribute;
                }
            }
            else
            {
                selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType.RangeDefined);

                // The array is stored after the selection change; selecting RangeDefined does
                // nothing if that entry is not in the list.
                _symbols = symbols;
            }
        }

        public void AttributesChanged(RgPen[] pens, bool sizeChanged)
        {
            if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
            {
                if (sizeChanged == false)
                {
                    sizeAssignerControl.SetScalerAttributes(pens);
                }
                else
                {
                    sizeAssignerControl.SizingMode = AttributeSizingMode.Attribute;
                }
            }
            else
            {
                selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType.RangeDefined);
                _pens = pens;
            }
        }

        public AttributeSizingInfo SizingInfo
        {
            get
            {
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                    return sizeAssignerControl.SizingInfo;

                // Only a selected LayerDefined entry yields LayerDefined. RangeDefined and an empty
                // selection both yield RangeDefined. Both numbers are always zero here.
                SizingOptionsComboBoxEntry selEntry = (SizingOptionsComboBoxEntry)cbSizeOptions.SelectedItem;
                // The cast holds because only initSizingOptionsCombo adds items, and all of them
                // are SizingOptionsComboBoxEntry objects.
                if (selEntry != null && selEntry.Type == SizingOptionsComboBoxEntry.OptionType.LayerDefined)
                    return new AttributeSizingInfo(AttributeSizingMode.Visibility, 0, 0);
                else
                    return new AttributeSizingInfo(AttributeSizingMode.Attribute, 0, 0);

            }
        }

        public bool Visible
        {
            get
            {
                // In the button form Visible is read from the combo alone but set on both the
                // combo and the button.
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                    return ccbAssignSizes.Visible;

                return cbSizeOptions.Visible;
            }

            set
            {
                if (GuiManager.RegioApplication.Settings.UseAttributeSizingMode)
                {
                    ccbAssignSizes.Visible = value;
                }
                else
                {
                    cbSizeOptions.Visible = value;
                    btnDefineSizes.Visible = value;
                }
            }
        }

        /// <summary>
        /// The values are stored as given, without range checks, and feed the next
        /// ShowSizeScalingDialog call.
        /// </summary>
        public void SetScalerValues(float equalSize, float fromScale, float toScale)
        {
            _equalSize = equalSize;
            _fromScale = fromScale;
            _toScale = toScale;
        }

        public void GetScalerValues(out float equalSize, out float fromScale, out float toScale)
        {
            equalSize = _equalSize;
            fromScale = _fromScale;
            toScale = _toScale;
        }

        public void ShowSizeScalingDialog(bool autoSetSizingMode)
        {
            frmEqualOrScaledSizes frmEqualOrScaledSizes = new frmEqualOrScaledSizes();
            // The form picks its own start position until a location has been remembered.
            if (_dialogPosition.IsEmpty == false)
            {
                frmEqualOrScaledSizes.StartPosition = FormStartPosition.Manual;
                frmEqualOrScaledSizes.Location = _dialogPosition;
            }

            // Dialog initialisieren und anzeigen            

            if (_symbols != null)
            {
                // With autoSetSizingMode the dialog opens in Undefined mode (the sizes decide) instead of the mode last
                // confirmed.
                AttributeSizingMode sizingMode = autoSetSizingMode ? AttributeSizingMode.Auto : _sizingMode;
                frmEqualOrScaledSizes.SizeAssigner.Init(_symbols, _equalSize, _fromScale, _toScale, sizingMode);
                frmEqualOrScaledSizes.SizeAssigner.InitUncheckedOptions(_equalSize, _fromScale, _toScale);
            }
            else if (_pens != null)
            {
                AttributeSizingMode sizingMode = autoSetSizingMode ? AttributeSizingMode.Auto : _sizingMode;
                frmEqualOrScaledSizes.SizeAssigner.Init(_pens, _equalSize, _fromScale, _toScale, sizingMode);
                frmEqualOrScaledSizes.SizeAssigner.InitUncheckedOptions(_equalSize, _fromScale, _toScale);
            }

            // BeforeShowModalDialog and AfterShowModalDialog bracket the dialog on both exits;
            // when neither _symbols nor _pens is set, the dialog opens without being initialized.
            GuiManager.Instance.BeforeShowModalDialog();
            if (frmEqualOrScaledSizes.ShowDialog(GuiManager.Instance.MainForm) != System.Windows.Forms.DialogResult.OK)
            {
                // On Cancel or any other result only the position is kept; the stored sizes, the
                // mode and all targets stay untouched.
                _dialogPosition = frmEqualOrScaledSizes.Location;
                GuiManager.Instance.AfterShowModalDialog();
                frmEqualOrScaledSizes.Dispose();
                return;
            }
            GuiManager.Instance.AfterShowModalDialog();

            _equalSize = frmEqualOrScaledSizes.SizeAssigner.EqualSize;
            _fromScale = frmEqualOrScaledSizes.SizeAssigner.FromScale;
            _toScale = frmEqualOrScaledSizes.SizeAssigner.ToScale;
            // The confirmed values replace the stored ones before anything is applied, so they are
            // kept even if no callback supplies a target.
            _sizingMode = frmEqualOrScaledSizes.SizeAssigner.SizingMode;
            _dialogPosition = frmEqualOrScaledSizes.Location;

            // Größen auf Thema anwenden
            if (_symbols != null)
            {
                // Ranges and symbols are fetched fresh on every confirmed run, and both get the
                // same size at each index.
                Range[] ranges = callBeforeSetSizesToRanges();
                RgSymbol[] symbols = callBeforeSetSizesToSymbols();

                if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Scaled)
                {
                    // The loop runs over the count of _symbols, and index i of ScaledSizes, of the
                    // ranges and of the callback's symbols refer to the same entry; a target
                    // shorter than _symbols simply gets no sizes past its end. Sizes are rounded
                    // to one decimal, so 3.46 becomes 3.5.
                    for (int i = 0; i < _symbols.Length; i++)
                    {
                        if (ranges != null && i < ranges.Length)
                            ranges[i].Symbol.Size = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.ScaledSizes[i], 1);

                        if (symbols != null && i < symbols.Length)
                            symbols[i].Size = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.ScaledSizes[i], 1);
                    }
                }
                else if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Equal)
                {
                    // Rounded once and then written to every entry.
                    float sizeEqual = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.EqualSize, 1);
                    for (int i = 0; i < _symbols.Length; i++)
                    {
                        if (ranges != null && i < ranges.Length)
                            ranges[i].Symbol.Size = sizeEqual;

                        if (symbols != null && i < symbols.Length)
                            symbols[i].Size = sizeEqual;
                    }
                }
            }
            else if (_pens != null)
            {
                Range[] ranges = callBeforeSetSizesToRanges();
                RgPen[] pens = callBeforeSetSizesToPens();

                // Same scheme as for symbols, writing to each range's Pen and to the pens supplied
                // by the callback.
                if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Scaled)
                {
                    for (int i = 0; i < _pens.Length; i++)
                    {
                        if (ranges != null && i < ranges.Length)
                            ranges[i].Pen.Size = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.ScaledSizes[i], 1);

                        if (pens != null && i < pens.Length)
                            pens[i].Size = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.ScaledSizes[i], 1);
                    }
                }
                else if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Equal)
                {
                    float sizeEqual = (float)Math.Round(frmEqualOrScaledSizes.SizeAssigner.EqualSize, 1);
                    for (int i = 0; i < _pens.Length; i++)
                    {
                        if (ranges != null && i < ranges.Length)
                            ranges[i].Pen.Size = sizeEqual;

                        if (pens != null && i < pens.Length)
                            pens[i].Size = sizeEqual;
                    }
                }
            }            

            // Called after every confirmed dialog, also when the mode was neither Scaled nor Equal
            // and nothing was written.
            callAfterSetSizes();

            frmEqualOrScaledSizes.Dispose();
           
        }

        public static bool ShowSizeDialog(IWin32Window owner, ref float fromSize, ref float toSize, float minSize, float maxSize)
        {
            // Two temporary symbols carry fromSize and toSize so the dialog has a pair of values
            // to work on; they are not kept after the call.
            RgSymbol[] symbols = new RgSymbol[2];
            symbols[0] = new RgSymbol();
            symbols[1] = new RgSymbol();

            symbols[0].Size = fromSize;
            symbols[1].Size = toSize;

            frmEqualOrScaledSizes frmEqualOrScaledSizes = new frmEqualOrScaledSizes();
            // SetMinMax is called before Init, and fromSize also serves as the starting equal
            // size.
            frmEqualOrScaledSizes.SizeAssigner.SetMinMax(minSize, maxSize);
            frmEqualOrScaledSizes.SizeAssigner.Init(symbols, fromSize, fromSize, toSize, AttributeSizingMode.Auto);
            
            GuiManager.Instance.BeforeShowModalDialog();
            // On any result other than OK both ref values stay unchanged and false is returned.
            if (frmEqualOrScaledSizes.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
            {
                GuiManager.Instance.AfterShowModalDialog();
                frmEqualOrScaledSizes.Dispose();
                return false;
            }
            GuiManager.Instance.AfterShowModalDialog();
           
            // A mode other than Scaled or Equal leaves both values as they were but still returns
            // true. Example: fromSize 2 and toSize 8, confirmed as Equal with size 4, come back as
            // 4 and 4.
            if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Scaled)
            {
                fromSize = frmEqualOrScaledSizes.SizeAssigner.FromScale;
                toSize = frmEqualOrScaledSizes.SizeAssigner.ToScale;
            }
            else if (frmEqualOrScaledSizes.SizeAssigner.SizingMode == AttributeSizingMode.Equal)
            {
                fromSize = frmEqualOrScaledSizes.SizeAssigner.EqualSize;
                toSize = frmEqualOrScaledSizes.SizeAssigner.EqualSize;
            }

            frmEqualOrScaledSizes.Dispose();
            return true;
        }

        private void initSizingOptionsCombo(AttributeSizingMode[] availableModes, AttributeSizingInfo sizingInfo)
        {
            // Clearing also drops the current selection, so no earlier choice carries over.
            cbSizeOptions.Items.Clear();

            // Attribute maps to the RangeDefined entry and Visibility to LayerDefined; only these
            // two entries can be added here, in that order.
            if (isAttributeSizingModeAvailable(AttributeSizingMode.Attribute, availableModes))
                cbSizeOptions.Items.Add(new SizingOptionsComboBoxEntry(SizingOptionsComboBoxEntry.OptionType.RangeDefined));

            if (isAttributeSizingModeAvailable(AttributeSizingMode.Visibility, availableModes))
                cbSizeOptions.Items.Add(new SizingOptionsComboBoxEntry(SizingOptionsComboBoxEntry.OptionType.LayerDefined));

            // LayerDefined selects LayerDefined, and every other mode selects RangeDefined. If that
            // entry was not added, nothing is selected after the Clear above.
            if (sizingInfo.Mode == AttributeSizingMode.Visibility)
                selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType.LayerDefined);
            else               
                selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType.RangeDefined);
        }

        private void selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType optionType)
        {
            // Selects the first entry of the requested type; with no match the selection is left
            // unchanged.
            for (int i = 0; i < cbSizeOptions.Items.Count; i++)
            {
                SizingOptionsComboBoxEntry curEntry = (SizingOptionsComboBoxEntry)cbSizeOptions.Items[i];
                if (curEntry != null && curEntry.Type == optionType)
                {
                    cbSizeOptions.SelectedIndex = i;
                    break;
                }
            }
        }

        private bool isAttributeSizingModeAvailable(AttributeSizingMode sizingMode, AttributeSizingMode[] availableModes)
        {
            // availableModes must not be null; an empty array makes every mode unavailable.
            for (int i = 0; i < availableModes.Length; i++)
            {
                if (availableModes[i] == sizingMode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each call helper returns null or does nothing when its callback is unset, so every
        /// callback is optional.
        /// </summary>
        private Range[] callBeforeSetSizesToRanges()
        {
            if (_beforeSetSizeToRanges != null)
                return _beforeSetSizeToRanges();
            else
                return null;
        }

        private RgPen[] callBeforeSetSizesToPens()
        {
            if (_beforeSetSizeToPens != null)
                return _beforeSetSizeToPens();
            else
                return null;
        }

        private RgSymbol[] callBeforeSetSizesToSymbols()
        {
            if (_beforeSetSizeToSymbols != null)
                return _beforeSetSizeToSymbols();
            else
                return null;
        }

        private void callAfterSetSizes()
        {
            if (_afterSetSizes != null)
                _afterSetSizes();
        }

        private void callAfterSizingModeChanged()
        {
            if (_afterSizingModeChanged != null)
                _afterSizingModeChanged();
        }

        #region Event-Handler

        // Combobox

        void handle_btnDefineSizes_Click(object sender, EventArgs e)
        {
            ShowSizeScalingDialog(false);
        }  
                    
        /// <summary>
        /// The mode-changed callback runs before the EqualOrScaled handling below.
        /// </summary>
        void handle_cbSizeOptions_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Sizing-Mode hat sich geändert
            callAfterSizingModeChanged();
       
            // Wenn EqualOrScaled gewählt wurde, muss nach der Anzeige des Dialogs die Auswahl im Combobox-Control
            // auf Sizing According to Range gesetzt werden (RangeDefined). Denn EqualOrScaled steht nur bei
            // Erstauswahl zur Verfügung.

            SizingOptionsComboBoxEntry selEntry = (SizingOptionsComboBoxEntry)cbSizeOptions.SelectedItem;
            if (selEntry != null && selEntry.Type == SizingOptionsComboBoxEntry.OptionType.EqualOrScaled)
            {
                // The selection is moved back before the dialog opens, so the combo shows
                // RangeDefined whether the dialog is confirmed or cancelled; because it is set in
                // code, it does not raise this event again.
                selectSizingOptionsComboEntry(SizingOptionsComboBoxEntry.OptionType.RangeDefined);                
                ShowSizeScalingDialog(false);
            }
        }

        #endregion

    }

    /// <summary>
    /// Item type for cbSizeOptions; the combo shows each entry through its ToString.
    /// </summary>
    internal class SizingOptionsComboBoxEntry
    {
        public enum OptionType
        {
            Undefined,
            RangeDefined,
            LayerDefined,
            EqualOrScaled
        }

        private OptionType _type;

        public SizingOptionsComboBoxEntry(OptionType type)
        {
            _type = type;
        }

        public OptionType Type
        {
            get {return _type;}
        }

        /// <summary>
        /// Maps each type to its localized label; Undefined falls to the default case.
        /// </summary>
        public override string ToString()
        {
            switch (_type)
            {
                case OptionType.RangeDefined: return GuiStrings.SizingOptionRangeDefined;
                case OptionType.LayerDefined: return GuiStrings.SizingOptionLayerDefined;
                case OptionType.EqualOrScaled: return GuiStrings.SizingOptionScaleOrEqual;
                default: return "";
            }         
        }
    }
}
