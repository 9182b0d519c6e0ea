/*
 * Lets the user edit the formatting of a table-of-contents element. A list box picks which parts
 * to edit: the background, five heading levels and five page-number levels. A shared format
 * control docked in a panel edits their values. Init stores the element. AttachFormatControl docks
 * the format control, hooks its tab-change event and fills the list. Switching tabs rebuilds the
 * list and keeps the selection, and changing the selection reloads brush and font from the first
 * selected entry. AssignSettingsToLayoutElement writes only the active tab's kind of setting to
 * every selected entry inside a layout transaction, then commits it, or rolls it back if anything
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings;
using Api = SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations {
    internal partial class TocControl : PresentationBaseControl_v13 {
        /// <summary>
        /// Parts of the TOC shown in the list box. The numeric values match each entry's position
        /// in the 11-entry list built for fill tabs (Background 0, Heading1 1, PageNo1 2, Heading2
        /// 3, and so on). In the 10-entry font list every position is one lower. The code compares
        /// only the enum values themselves, never these numbers.
        /// </summary>
        internal enum ListboxTocItemType : int {
            Unknown = -1, Background = 0, Heading1 = 1, PageNo1 = 2, Heading2 = 3, PageNo2 = 4, Heading3 = 5, PageNo3 = 6, Heading4 = 7, PageNo4 = 8, Heading5 = 9, PageNo5 = 10
        }
        /// <summary>
        /// Zero-based indexes into ContentFormats and PageNoFormats, so level n maps to slot n-1.
        /// For example, Heading3 and PageNo3 both use Level3, which is index 2.
        /// </summary>
        internal enum TocItemInternalIndex : int {
            Invalid = -1, Level1 = 0, Level2 = 1, Level3 = 2, Level4 = 3, Level5 = 4
        }

        /// <summary>
        /// Element being edited. It is null until Init runs, and initFormatControl,
        /// assignSettingsToLayoutElement and AssignSettingsToLayoutElement all return without doing
        /// anything while it is null.
        /// </summary>
        private Api.TOCElement _initialTocElement;

        public TocControl() {
            InitializeComponent();

            HelpTopic = "inhaltsverzeichnis_einfuegen.htm";
            // Every selection change reloads brush, font and alignment from the first selected
            // entry. Pen and shadow are not reloaded because they do not depend on the selection.
            lbTocItems.SelectedIndexChanged += handle_lbTocItems_SelectedIndexChanged;
        }

        /// <summary>
        /// Expects a non-null element, because TocFormat is read from it at once. initFormatControl
        /// runs before the list is filled, so on a first call it returns early because nothing is
        /// selected yet. The list fill then selects an entry, and that selection change loads brush
        /// and font through the handler.
        /// </summary>
        public void Init(Api.TOCElement tocElement) {
            _initialTocElement = tocElement;
            ckbAutoNumerate.Checked = _initialTocElement.TocFormat.AutoNumerate;
            initFormatControl(true, true, true, true);
            initTocItemsListbox();
        }

        /// <summary>
        /// Picks what to write from the active tab: a fill tab writes brush only, the pen tab
        /// writes line formats, the font tab writes font and alignment, and the shadow tab writes
        /// the shadow. On any other tab nothing is written, not even the auto-numbering checkbox.
        /// </summary>
        public override void AssignSettingsToLayoutElement() {
            if (_initialTocElement == null  ||  AttachedFormatControl == null) {
                return;
            }
            TabPath activeTab = AttachedFormatControl.GetActiveTab();

            if (activeTab == TabPath.FormatFillGradient  ||
                activeTab == TabPath.FormatFillPattern  ||
                activeTab == TabPath.FormatFillSolid  ||
                activeTab == TabPath.FormatFillTexture) {

                assignSettingsToLayoutElement(true, false, false, false);
            } else if (activeTab == TabPath.FormatPen) {
                assignSettingsToLayoutElement(false, false, true, false);
            } else if (activeTab == TabPath.FormatFontFont) {
                assignSettingsToLayoutElement(false, true, false, false);
            } else if (activeTab == TabPath.FormatShadow) {
                assignSettingsToLayoutElement(false, false, false, true);
            }
        }

        public Api.TOCElement InitialTocElement {
            get { return _initialTocElement; }
        }

        /// <summary>
        /// Reloads only the font and alignment of the first selected entry into the format control,
        /// leaving brush, pen and shadow untouched.
        /// </summary>
        public void UpdateFontSettings() {
            initFormatControl(false, true, false, false);
        }
                
        #region PresentationBaseControl_v13 Members

        /// <summary>
        /// The attached flag makes a second attach a no-op until detached. The flag is set before
        /// initTocItemsListbox and initFormatControl run, because AttachedFormatControl returns
        /// null until then and both methods return early on null.
        /// </summary>
        public override void AttachFormatControl(IndividualFormatControl_v13 formatControl) {
            if (!_formatControlAttached) {
                // The panel holds only this control; AttachedFormatControl relies on finding it at
                // Controls[0].
                pnlFormatControlContainer.Controls.Add(formatControl);
                formatControl.Dock = DockStyle.Fill;
                AdjustFormatTabsVisibility(formatControl);
                formatControl.SetToolStateEnabled = false;
                formatControl.ActivateLayoutTocFormatting(true);
                formatControl.SelectedTabChanged += handle_formatControl_SelectedTabChanged;
                _formatControlAttached = true;
                initTocItemsListbox();
                initFormatControl(true, true, true, true);
            }
        }

        /// <summary>
        /// Undoes AttachFormatControl: it removes panel child 0, re-enables tool state, leaves TOC
        /// formatting mode and unhooks the tab handler. After that, tab changes no longer rebuild
        /// the list. The flag is cleared only when a format control was actually found.
        /// </summary>
        public override void DetachFormatControl() {
            if (_formatControlAttached) {
                IndividualFormatControl_v13 ifc = AttachedFormatControl;
                if (ifc != null) {
                    pnlFormatControlContainer.Controls.RemoveAt(0);
                    ifc.SetToolStateEnabled = true;
                    ifc.ActivateLayoutTocFormatting(false);
                    ifc.SelectedTabChanged -= handle_formatControl_SelectedTabChanged;
                    _formatControlAttached = false;
                }
            }
        }

        /// <summary>
        /// Casts the panel's first child while the flag is set, and returns null otherwise. Every
        /// caller in this class checks for null before use.
        /// </summary>
        public override IndividualFormatControl_v13 AttachedFormatControl 
        {
            get { return (_formatControlAttached) ? (IndividualFormatControl_v13)(pnlFormatControlContainer.Controls[0]) : null; }
        }

        public override void AdjustFormatTabsVisibility() {
            if (_formatControlAttached) {
                AdjustFormatTabsVisibility(AttachedFormatControl);
            }
        }

        /// <summary>
        /// Returns true only for Fill, Font, Pen and Shadow, the same four tabs that
        /// AdjustFormatTabsVisibility shows; Symbol and any other type give false.
        /// </summary>
        public override bool IsFormatTypeVisible(Api.FormatType formatType) {
            if (formatType == Api.FormatType.Fill  ||
                formatType == Api.FormatType.Font  ||
                formatType == Api.FormatType.Pen ||
                formatType == Api.FormatType.Shadow) {

                return true;
            }
            return false;
        }

        public override bool IsFormatControlActive {
            get { return false; }
        }

        public override void ActivateFormatTab() {
            // nothing
        }

        /// <summary>
        /// Does nothing without a format control. Any settings control already attached is detached
        /// first, so at most one is held at a time. The actual hosting is delegated to the format
        /// control.
        /// </summary>
        public override void AttachSettingsControl(OtherSettingsControl settingsControl) {
            if (AttachedFormatControl == null) {
                return;
            }
            if (_attachedSettingsControl != null) {
                DetachSettingsControl();
            }
            AttachedFormatControl.AttachSettingsControl(settingsControl);
            _attachedSettingsControl = settingsControl;
        }

        /// <summary>
        /// Returns early unless both a settings control and a format control are present, so the
        /// field stays set if the format control is gone.
        /// </summary>
        public override void DetachSettingsControl() {
            if (_attachedSettingsControl == null  ||  AttachedFormatControl == null) {
                return;
            }
            AttachedFormatControl.DetachSettingsControl();
            _attachedSettingsControl = null;
        }

        public override TabPath GetActiveTab() {
            if (AttachedFormatControl != null) {
                return AttachedFormatControl.GetActiveTab();
            } else {
                return TabPath.Undefined;
            }
        }

        /// <summary>
        /// Without a format control the requested tab is silently ignored.
        /// </summary>
        public override void SetActiveTab(TabPath tabPath) {
            if (AttachedFormatControl != null) {
                AttachedFormatControl.SetActiveTab(tabPath);
            } else {
                return;
            }
        }

        public override bool HasAnyTextboxFocus() {
            // Short-circuits, so HasAnyTextboxFocus is not called on a null control.
            return AttachedFormatControl != null && AttachedFormatControl.HasAnyTextboxFocus();
        }

        public override void ActivateDefaultTab() {
            //nothing to do
        }

        /// <summary>
        /// Shows fill, font, pen and shadow tabs and hides the symbol tab, matching
        /// IsFormatTypeVisible.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl) {
            formatControl.SetTabVisible(Api.FormatType.Fill, true);
            formatControl.SetTabVisible(Api.FormatType.Font, true);
            formatControl.SetTabVisible(Api.FormatType.Symbol, false);
            formatControl.SetTabVisible(Api.FormatType.Pen, true);
            formatControl.SetTabVisible(Api.FormatType.Shadow, true);
        }
        #endregion


        /// <summary>
        /// Loads stored values into the format control. Brush, font and alignment come only from
        /// the first selected entry, even when several are selected. Pen (the element's line
        /// formats) and shadow belong to the whole element. Returns early without an element, a
        /// format control or a selection. For example, if PageNo3 is selected first, the brush
        /// comes from PageNoFormats[2].
        /// </summary>
        private void initFormatControl(bool initBrush, bool initFont, bool initPen, bool initShadow) {
            if (_initialTocElement == null  ||  
                AttachedFormatControl == null  ||  
                lbTocItems.SelectedItems.Count == 0) {

                return;
            }
            Api.RgTocFormat rgTocFormat = _initialTocElement.TocFormat;
                                    
            if (initBrush  ||  initFont) {
                // Background has only a brush, so a font-only reload loads nothing for it.
                if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Background) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.Background;
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Heading1) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Heading2) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Heading3) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Heading4) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.Heading5) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.PageNo1) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.PageNo2) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.PageNo3) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.PageNo4) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Alignment);
                    }
                }
                else if (((TocItemListEntry)(lbTocItems.SelectedItems[0])).Type == ListboxTocItemType.PageNo5) {
                    if (initBrush) {
                        AttachedFormatControl.SelectedBrush = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Brush;
                    }
                    if (initFont) {
                        AttachedFormatControl.SelectedFont = rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Font;
                        AttachedFormatControl.SetContentAlignment(rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Alignment);
                    }
                }
            }

            if (initPen) {
                // Line formats apply to the whole TOC, not per entry, so the selection is ignored
                // here.
                AttachedFormatControl.TableGridLinesFormatControl.Init(rgTocFormat.LineFormats);
            }
            if (initShadow) {
                AttachedFormatControl.SelectedShadow = _initialTocElement.Shadow;
            }
        }

        private void handle_lbTocItems_SelectedIndexChanged(object sender, EventArgs e) {
            initFormatControl(true, true, false, false);
        }

        /// <summary>
        /// The set of list entries depends on the tab, so each tab change may rebuild the list.
        /// </summary>
        private void handle_formatControl_SelectedTabChanged(object sender, EventArgs e) {
            initTocItemsListbox();
        }

        /// <summary>
        /// The list is enabled only on fill tabs or the font tab; on any other tab it is disabled
        /// and left as it is. It is rebuilt only when its count does not fit the tab: 11 entries
        /// with Background for fill tabs, 10 without it for the font tab. For example, going from a
        /// fill tab with Background and Heading2 selected to the font tab keeps only Heading2
        /// selected.
        /// </summary>
        private void initTocItemsListbox() {
            if (AttachedFormatControl == null) {
                return;
            }
            TabPath tabPath = AttachedFormatControl.GetActiveTab();
            if (IsFormatFillTabPath(tabPath) || tabPath == TabPath.FormatFontFont) {
                lbTocItems.Enabled = true;
            } else {
                lbTocItems.Enabled = false;
                return;
            }

            // True for any fill tab. This decides whether the Background entry belongs in the
            // list.
            bool backgroundColor = IsFormatFillTabPath(tabPath);

            if (backgroundColor && lbTocItems.Items.Count != 11) {
                // Captured before Clear, which drops every selection. Types are kept rather than
                // list entries because new entries are created below.
                List<ListboxTocItemType> tocItems = getSelectedTocItems();
                lbTocItems.Items.Clear();
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Background, GuiStrings.FormatTocControl_Background));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading1, GuiStrings.FormatTocControl_Heading1));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo1, GuiStrings.FormatTocControl_PageNo1));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading2, GuiStrings.FormatTocControl_Heading2));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo2, GuiStrings.FormatTocControl_PageNo2));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading3, GuiStrings.FormatTocControl_Heading3));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo3, GuiStrings.FormatTocControl_PageNo3));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading4, GuiStrings.FormatTocControl_Heading4));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo4, GuiStrings.FormatTocControl_PageNo4));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading5, GuiStrings.FormatTocControl_Heading5));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo5, GuiStrings.FormatTocControl_PageNo5));
                selectTocItems(tocItems);
            } else if (!backgroundColor && lbTocItems.Items.Count != 10) {
                List<ListboxTocItemType> tocItems = getSelectedTocItems();
                lbTocItems.Items.Clear();
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading1, GuiStrings.FormatTocControl_Heading1));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo1, GuiStrings.FormatTocControl_PageNo1));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading2, GuiStrings.FormatTocControl_Heading2));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo2, GuiStrings.FormatTocControl_PageNo2));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading3, GuiStrings.FormatTocControl_Heading3));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo3, GuiStrings.FormatTocControl_PageNo3));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading4, GuiStrings.FormatTocControl_Heading4));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo4, GuiStrings.FormatTocControl_PageNo4));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.Heading5, GuiStrings.FormatTocControl_Heading5));
                lbTocItems.Items.Add(new TocItemListEntry(ListboxTocItemType.PageNo5, GuiStrings.FormatTocControl_PageNo5));
                // If only Background was selected before, no type matches here and selectTocItems
                // falls back to the first entry, Heading1.
                selectTocItems(tocItems);
            }
        }
        
        /// <summary>
        /// Walks Items rather than SelectedItems, so the types come back in list order. An empty
        /// list is returned when nothing is selected.
        /// </summary>
        private List<ListboxTocItemType> getSelectedTocItems() {
            List<ListboxTocItemType> result = new List<ListboxTocItemType>();
            foreach (TocItemListEntry item in lbTocItems.Items) {
                if (lbTocItems.SelectedItems.Contains(item)) {
                    result.Add(item.Type);
                }
            }
            return result;
        }

        /// <summary>
        /// Selects every entry whose type appears in the given list. Types missing from the current
        /// list, such as Background on the font tab, are skipped. If nothing ends up selected, the
        /// first entry is selected, so a non-empty list always has a selection afterwards. Each
        /// SetSelected call can raise SelectedIndexChanged, which reloads the format control.
        /// </summary>
        private void selectTocItems(List<ListboxTocItemType> selectedTocItemTypes) {
            for (int i = 0; i < lbTocItems.Items.Count; ++i) {
                TocItemListEntry item = (TocItemListEntry)(lbTocItems.Items[i]);
                foreach (ListboxTocItemType selectedTocItemType in selectedTocItemTypes) {
                    if (item.Type == selectedTocItemType) {
                        lbTocItems.SetSelected(i, true);
                        break;
                    }
                }
            }
            if (lbTocItems.SelectedItems.Count == 0  &&  lbTocItems.Items.Count > 0) {
                lbTocItems.SetSelected(0, true);
            }
        }

        /// <summary>
        /// Unlike initFormatControl, which reads from the first selected entry only, this writes
        /// the format control's current value into every selected entry. For example, with Heading1
        /// and PageNo2 selected on a fill tab, both ContentFormats[0] and PageNoFormats[1] get the
        /// same brush. All changes run in one layout transaction.
        /// </summary>
        private void assignSettingsToLayoutElement(bool assignBrush, bool assignFont, bool assignPen, bool assignShadow) {
            if (_initialTocElement == null  ||  AttachedFormatControl == null) {
                return;
            }
            _initialTocElement.Layout.StartTransaction("TA_ChangeTOCFormat");

            Api.RgTocFormat rgTocFormat = _initialTocElement.TocFormat;
            try {
                if (assignBrush  ||  assignFont) {
                    // Background has no font, so only the brush is written for it.
                    if (isTocItemSelected(ListboxTocItemType.Background)) {
                        if (assignBrush) {
                            rgTocFormat.Background = AttachedFormatControl.SelectedBrush;
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.Heading1)) {
                        if (assignBrush) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level1].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.Heading2)) {
                        if (assignBrush) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level2].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.Heading3)) {
                        if (assignBrush) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level3].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.Heading4)) {
                        if (assignBrush) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level4].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.Heading5)) {
                        if (assignBrush) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.ContentFormats[(int)TocItemInternalIndex.Level5].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.PageNo1)) {
                        if (assignBrush) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level1].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.PageNo2)) {
                        if (assignBrush) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level2].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.PageNo3)) {
                        if (assignBrush) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level3].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.PageNo4)) {
                        if (assignBrush) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level4].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }
                    if (isTocItemSelected(ListboxTocItemType.PageNo5)) {
                        if (assignBrush) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Brush = AttachedFormatControl.SelectedBrush;
                        }
                        if (assignFont) {
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Font = AttachedFormatControl.SelectedFont;
                            rgTocFormat.PageNoFormats[(int)TocItemInternalIndex.Level5].Alignment = AttachedFormatControl.GetContentAlignment();
                        }
                    }

                }

                if (assignPen) {
                    // Line formats are stored on the whole TOC format, independent of the
                    // selection.
                    rgTocFormat.LineFormats = AttachedFormatControl.TableGridLinesFormatControl.LineFormats;
                }
                if (assignShadow) {
                    _initialTocElement.Shadow = AttachedFormatControl.SelectedShadow;
                }
                // Written on every call, so any save also stores the current auto-numbering state.
                rgTocFormat.AutoNumerate = ckbAutoNumerate.Checked;
                // The edited format is assigned back to the element after all changes are made.
                _initialTocElement.TocFormat = rgTocFormat;
                AttachedFormatControl.FontSettingsAssigned();
                SymeLor.GeoMarketing.Gui.Presentations.CommonControls.DirtyChecker.ShowDirtyState(false);
                // Commit is inside the try, so an exception from it, or from any earlier step,
                // leads to the rollback below.
                _initialTocElement.Layout.CommitTransaction();
            } catch {
                _initialTocElement.Layout.RollbackTransaction();
                // Rethrows after rollback, so the caller still sees the original exception.
                throw;
            }
        }

        /// <summary>
        /// Returns false when nothing is selected; otherwise it scans the selected entries for a
        /// matching type.
        /// </summary>
        private bool isTocItemSelected(ListboxTocItemType itemType) {
            if (lbTocItems.SelectedIndices == null ||
                lbTocItems.SelectedIndices.Count == 0) {

                return false;
            }
            foreach (TocItemListEntry item in lbTocItems.SelectedItems) {
                if (item.Type == itemType) {
                    return true;
                }
            }

            return false;
        }
    }
}
