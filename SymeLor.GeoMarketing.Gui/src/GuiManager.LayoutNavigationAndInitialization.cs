/*
 * Handles main-window commands: saving and resetting the colour palette, building a Voronoi layer,
 * running table calculations, arranging MDI windows, address search and help, plus page and
 * section editing in the active layout view. The page commands all fetch the activated layout
 * control from GuiComponentAccessor and do nothing while the master page is shown. They take -1 as
 * "use the active page" and otherwise treat the argument as a layout-wide page index, and they
 * finish by moving the view with SetPage. Initialize builds the main form, toolbar, status bar,
 * menus, dock manager, context menus and workspace in a fixed order behind a splash screen.
 * Uninitialize saves the workspace and palette before closing the form. _mainForm and _Application
 * are shared by all of these; because ApplySkin is static, both must be static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RegioApplication = SymeLor.GeoMarketing.Api.RegioApplication;

namespace SymeLor.GeoMarketing.Gui{
	internal partial class GuiManager  : SymeLor.GeoMarketing.Api.IGuiManager, SymeLor.GeoMarketing.RegioControls.IGuiContext
	{
        /// <summary>
        /// Asks for a target file and writes the current palette there through the PaletteManager
        /// singleton. Cancelling the dialog writes nothing, and the try/finally disposes the dialog
        /// even if WritePalette throws.
        /// </summary>
        internal void mcPaletteSave() {
			SaveFileDialog dlgPalettes = new SaveFileDialog();
			dlgPalettes.Filter = StringTable.Get("DlgFilter_Palettes");
			dlgPalettes.InitialDirectory = SymeLor.GeoMarketing.Api.ApiTools.GetDefaultPaletteDirectory();
			dlgPalettes.Title = StringTable.Get("DlgCaption_SavePalette");
			// Together with AddExtension, the dialog appends this extension when the user types a
			// name without one.
			dlgPalettes.DefaultExt = StringTable.Get("DlgExtension_Palette");
			dlgPalettes.AddExtension = true;
			// A file that doesn't exist yet is allowed, and CreatePrompt false means there is no
			// confirmation for it; the folder itself must exist.
			dlgPalettes.CheckFileExists = false;
			dlgPalettes.CheckPathExists = true;
			dlgPalettes.CreatePrompt = false;
			dlgPalettes.SupportMultiDottedExtensions = true;
			dlgPalettes.ValidateNames = true;

			try {
			if (dlgPalettes.ShowDialog() == DialogResult.OK) {
				string strFilename = dlgPalettes.FileName;
				// The dialog can still return a name with a different extension. With extension
				// string E, "north.txt" becomes "north.txt.E", while a name already ending in ".E"
				// is kept in any letter case. Only the file's extension is lower-cased, so the
				// comparison matches only if E itself is lower case.
				if (Path.GetExtension(strFilename).ToLower(CultureInfo.InvariantCulture) != "." + StringTable.Get("DlgExtension_Palette")) {
					strFilename = strFilename + "." + StringTable.Get("DlgExtension_Palette");
				}
				PaletteManager.GetManager().WritePalette(strFilename);
			}
			} finally {
			dlgPalettes.Dispose();
			}
		}

        /// <summary>
        /// Resets the shared palette, then calls ReinitPalette, then notifies the individual format
        /// control, so each later step sees the reset colours.
        /// </summary>
        internal void mcPaletteDefault()
        {
            PaletteManager.GetManager().ResetPalette();
            ReinitPalette();
            //Farbpalette in den individuellen direkten Formatierungen neu setzen
            _mainForm.PresentationsControl.IndividualFormatControl.PaletteChanged();
        }

        private void mcExtrasReportConfig()
        {
            // Shows the report settings dialog with the main form as owner.
            ShowReportSettingsDialog(_mainForm);
        }

        /// <summary>
        /// Opens a dialog that builds a Voronoi layer from a point layer and a group (bounding)
        /// layer. key1 preselects the point layer and key2 the bounding layer; an empty string
        /// means no preselection.
        /// </summary>
        private void mcCalculateVoronoi()
        {
            SymeLor.GeoMarketing.Api.MapLayer activeLayer = GetActiveWorkLayer();
            string key1 = "";
            string key2 = "";
            // A point work layer fills key1 and a group work layer fills key2. Any other type, or
            // no work layer, leaves both empty.
            if ((activeLayer != null) && (activeLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Point))
            {
                key1 = ((SymeLor.GeoMarketing.Api.ProjectResource)activeLayer.Layer).Key;
            }
            else if ((activeLayer != null) && (activeLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Group))
            {
                key2 = ((SymeLor.GeoMarketing.Api.ProjectResource)activeLayer.Layer).Key;
            }

            SymeLor.GeoMarketing.Api.Map sourceMap = GetActiveMap();
            // When no group layer was preselected, the first group layer in the active map's layer
            // order is used. For example, map layers [Point, Group A, Group B] give Group A's key.
            if ((sourceMap != null) && (key2 == ""))
            {
                for (int i = 0; i < sourceMap.MapLayers.Count; i++)
                {
                    if (sourceMap.MapLayers[i].Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Group)
                    {
                        key2 = ((SymeLor.GeoMarketing.Api.ProjectResource)sourceMap.MapLayers[i].Layer).Key;
                        break; 
                    }
                }
            }

            List<SymeLor.GeoMarketing.Api.Layer> boundingLayers = new List<SymeLor.GeoMarketing.Api.Layer>();
            List<SymeLor.GeoMarketing.Api.Layer> pointLayers = new List<SymeLor.GeoMarketing.Api.Layer>();
            // Candidates come from all project layers, not only those on the active map. A layer
            // of any other type lands in neither list.
            for (int i = 0; i < _Application.Project.Layers.Count; i++)
            {
                if (_Application.Project.Layers[i].Type == SymeLor.GeoMarketing.Api.LayerType.Group)
                {
                    boundingLayers.Add(_Application.Project.Layers[i]);
                }
                if (_Application.Project.Layers[i].Type == SymeLor.GeoMarketing.Api.LayerType.Point)
                {
                    pointLayers.Add(_Application.Project.Layers[i]);
                }
            }

            // Both kinds must exist. Otherwise a hint names the missing kind, and bounding layers
            // are checked first, so with neither kind present the bounding-layer hint is shown.
            if ((boundingLayers.Count > 0) && (pointLayers.Count > 0))
            {
                frmCreateVoronoiLayer dlg = new frmCreateVoronoiLayer(boundingLayers.ToArray(), pointLayers.ToArray(), key1, key2);
                // The proposed name is made unique among the project's layer resources.
                dlg.VoronoiLayerName = _Application.Project.GetUniqueResourceName(StringTable.Get("CalculateVoronoiLayerName"), SymeLor.GeoMarketing.Api.ProjectResourceType.Layer);
                if (dlg.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    // The name is made unique again because the user may have typed a name that
                    // already exists.
                    string resName = _Application.Project.GetUniqueResourceName(dlg.VoronoiLayerName, SymeLor.GeoMarketing.Api.ProjectResourceType.Layer);
                    // The projection comes from the map holding the active work layer. Without a
                    // work layer, null is passed to CreateVoronoiLayer.
                    var projection = activeLayer != null ? ((SymeLor.GeoMarketing.Api.MapElement) activeLayer).Map.Projection : null ;
                    try
                    {
                        SymeLor.GeoMarketing.Api.Layer voronoiLayer = dlg.PointLayer.CreateVoronoiLayer(dlg.BoundingLayer, resName, projection);
                        // The new layer is inserted at position -1 into the parent of the active
                        // work layer. With no active work layer it is created in the project but
                        // not inserted into any map.
                        if (activeLayer != null)
                        {
                            ((SymeLor.GeoMarketing.Api.MapElement)activeLayer).Parent.InsertLayer(voronoiLayer, -1);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures from creating or inserting the layer go to the common
                        // unexpected-exception handler instead of propagating to the menu.
                        GuiComponentAccessor.HandleUnexpectedException(this, ex);
                    }
                }

                dlg.Dispose(); 
            }
            else
            {
                if (boundingLayers.Count == 0)
                {
                    GuiMessages.ShowHint(StringTable.Get("CalculateVoronoiNoBoundingLayers"));
                }
                else
                {
                    GuiMessages.ShowHint(StringTable.Get("CalculateVoronoiNoPointLayers"));
                }
            }
        }

        /// <summary>
        /// Opens the common calculations dialog. The initial layer is the active work layer, or the
        /// active layer table when there is no work layer. Optional settings are applied after the
        /// initial layer is set.
        /// </summary>
        internal void mcCalculateTableValues(CalculationSettings settings = null)
        {
            var form = new frmCommonCalulations();

            var layer = GetActiveWorkLayer();
            if (layer != null)
            {
                form.SetInitialLayer(layer.Layer);
            }
            else
            {
                var activeLayer = GetActiveLayerTable();
                if (activeLayer != null)
                {
                    form.SetInitialLayer(activeLayer);
                }
            }
            if (settings != null)
            {
                form.InitializeWithSettings(settings);
            }

            try
            {
                // The calculation runs only on OK. Reset and Dispose run in the finally block even
                // when DoCalculation throws.
                if (form.ShowDialog() == DialogResult.OK)
                {
                    form.DoCalculation();
                }
            }
            finally
            {
                form.Reset();
                form.Dispose();
            }
        }

		/// <summary>
		/// Arranges the MDI child windows according to a command name; any other name leaves the
		/// layout unchanged. The MDI controls are hidden around LayoutMdi and shown again
		/// afterwards.
		/// </summary>
		internal void mcWindowAlign(string AlignType)
		{
			_mainForm.MdiControlsVisible = false;

			switch (AlignType)
			{
				case "WindowAlignHorizontal" :
					_mainForm.LayoutMdi(MdiLayout.TileHorizontal);
					break;

				case "WindowAlignVertical" :
					_mainForm.LayoutMdi(MdiLayout.TileVertical);
					break;

				case "WindowCascade" :
					_mainForm.LayoutMdi(MdiLayout.Cascade);
					break;
			}
			_mainForm.MdiControlsVisible = true;
		}

		internal void mcWindowCloseAll()
		{
			CloseAllResources(false);
		}

		internal void mcWindowList(string ResourceKey)
		{
			// Brings the window of the resource with the given key to the front, through the main
			// form.
			_mainForm.SetFocusToResource(this, ResourceKey);
		}

		private void mcHelpContent()
		{
			// Opens help for the main form, passing null as the second argument.
			SymeLor.GeoMarketing.Shared.HelpManager.Instance.ShowHelp(_mainForm, null);
		}

		private void mcHelpHotline()
		{
			try
			{
				// Builds an address from the string-table hotline entry, adds build and edition
				// query parameters from AppConfig, and hands it to the shell. Any exception from
				// Process.Start is ignored.
				System.Diagnostics.Process.Start(StringTable.Get("SymeLorGeoMarketingHotline") + "?build=" +
					SymeLor.GeoMarketing.Shared.AppConfig.VersionNumber + "&edition=" + SymeLor.GeoMarketing.Shared.AppConfig.VersionEdition);
			}
			catch { }
		}

        /// <summary>
        /// Returns the keys of basic geometries that GoToManager finds for the address in the
        /// activated map. Text equal to the search box's tooltip counts as no input and returns an
        /// empty string without searching.
        /// </summary>
        internal String mcGoTo(string address) {
            if (address == StringTable.Get("tbGoToSearch_ToolTip"))
            {
                return "";
            }
            bool searchDidWork;
            string foundBasicGeometryKeys = GoToManager.Instance.Search(ActivatedMap, address, out searchDidWork);
            // The results panel opens only when the search reports success; the found keys are
            // returned either way.
            if (searchDidWork) {
                Toolbar.OpenGotoResults();
            }
            return foundBasicGeometryKeys;
        }

		#region Page navigation

		/// <summary>
		/// Moves one page back in the activated layout view. Nothing happens on the first page
		/// (index 0), without a layout view, or while the master page is shown.
		/// </summary>
		internal void mcLayoutNavigationPrevious() {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
			if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                if (activeLayoutControl.ActivePageIndex > 0) {
                    activeLayoutControl.PreviousPage();
				}
			}
		}

		internal void mcLayoutNavigationNext() {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
			if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                // The upper bound is PageCount - 1. With 5 pages, NextPage is called only for
                // indices 0 to 3.
                if (activeLayoutControl.ActivePageIndex < activeLayoutControl.PageCount -1) {
                    activeLayoutControl.NextPage();
				}
			}
		}

		internal void mcLayoutNavigationLast() {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
			if (activeLayoutControl != null) {
				if (activeLayoutControl.ShowMasterPage) return;
                // No bounds check here; the layout control's LastPage is called directly.
                activeLayoutControl.LastPage();
			}
		}

		internal void mcLayoutNavigationFirst() {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
			if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                // As with LastPage, the move is left to the layout control; only the master page
                // view blocks it.
                activeLayoutControl.FirstPage();
			}
		}

		private void mcLayoutNavigatePage(int p) {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
			if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                // p is passed to SetPage without a range check.
                activeLayoutControl.SetPage(p);
			}
		}

		/// <summary>
		/// This is the one layout command here not blocked by ShowMasterPage, since it is the
		/// command that sets that flag.
		/// </summary>
		private void mcLayoutNavigationMasterPage(bool isChecked){
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            if (activeLayoutControl != null) {
                activeLayoutControl.ShowMasterPage = isChecked;
            }
		}

        internal void NewSection(Int32 pageIndex) {
            // Entry point for other GUI parts; -1 selects the active page.
            mcLayoutNavigationNewSection(pageIndex);
        }

        /// <summary>
        /// Starts a new section at the chosen page. A page inside its section splits that section
        /// at the page. The first page of a section instead calls InsertSection at its section's
        /// index with that section as the argument. Afterwards the view jumps to the new section's
        /// first page.
        /// </summary>
        private void mcLayoutNavigationNewSection(Int32 pageIndex)
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            if (activeLayoutControl != null)
            {
                if (activeLayoutControl.ShowMasterPage) return;
                SymeLor.GeoMarketing.Api.Page socalledActivePage;
                if (pageIndex == -1)
                {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ActivePage;
                }
                else
                {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ApiLayout.GetPage(pageIndex);
                }
                SymeLor.GeoMarketing.Api.Section newSection = null;
                if (socalledActivePage != null)
                {
                    int pageIdx = socalledActivePage.Section.GetPageIndex(socalledActivePage);
                    // Example: in a section with pages P0, P1, P2, choosing P1 gives pageIdx 1 and
                    // calls Split(1). Choosing P0 gives 0 and takes the InsertSection path
                    // instead.
                    if (pageIdx > 0)
                    {
                        newSection = socalledActivePage.Section.Split(pageIdx);
                    }
                    else
                    {
                        int sectionIndex = socalledActivePage.Layout.GetSectionIndex(socalledActivePage.Section);
                        // A negative result from GetSectionIndex is clamped to 0, so InsertSection
                        // gets a non-negative position.
                        if (sectionIndex < 0)
                        {
                            sectionIndex = 0;
                        }
                        newSection = socalledActivePage.Layout.InsertSection(sectionIndex, socalledActivePage.Section);
                    }
                    // The control addresses pages layout-wide, so the new section's first page is
                    // converted back to a layout page index.
                    activeLayoutControl.SetPage(activeLayoutControl.ApiLayout.GetPageIndex(newSection.GetPages()[0]));
                }
            } 
        }

        /// <summary>
        /// Copies the chosen page into the same section right after it and shows the copy. A
        /// refused CanDuplicateTo and a null result both show the same hint.
        /// </summary>
        private void mcLayoutNavigationDuplicatePage(Int32 pageIndex)
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                SymeLor.GeoMarketing.Api.Page socalledActivePage = null;
                if (pageIndex == -1) {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ActivePage;
                } else {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ApiLayout.GetPage(pageIndex);
                }
                if (socalledActivePage != null) {
                    if (socalledActivePage.CanDuplicateTo()) {
                        // The target is the page's position in its section plus one. For example,
                        // the section's third page (index 2) is copied to index 3, and later pages
                        // of that section follow it.
                        SymeLor.GeoMarketing.Api.Page newPage = socalledActivePage.DuplicateTo(socalledActivePage.Section, socalledActivePage.Section.GetPageIndex(socalledActivePage) + 1);
                        if (newPage != null) {
                            activeLayoutControl.SetPage(newPage);  
                        } else {
                            GuiMessages.ShowHint(StringTable.Get("PageCannotBeDuplicated"));
                        }
                    } else {
                        GuiMessages.ShowHint(StringTable.Get("PageCannotBeDuplicated"));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen page's whole section into the same layout directly after the original.
        /// The copy's first page is shown only when the copy has pages.
        /// </summary>
        private void mcLayoutNavigationDuplicateSection(Int32 pageIndex) {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            if (activeLayoutControl != null) {
                if (activeLayoutControl.ShowMasterPage) return;
                SymeLor.GeoMarketing.Api.Page socalledActivePage = null;
                if (pageIndex == -1) {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ActivePage;
                }
                else {
                    socalledActivePage = (SymeLor.GeoMarketing.Api.Page)activeLayoutControl.ApiLayout.GetPage(pageIndex);
                }
                if (socalledActivePage != null) {
                    SymeLor.GeoMarketing.Api.Section sectionToDuplicate = socalledActivePage.Section;
                    SymeLor.GeoMarketing.Api.Section duplicatedSection = sectionToDuplicate.DuplicateTo(sectionToDuplicate.Layout, sectionToDuplicate.Layout.GetSectionIndex(sectionToDuplicate)+1);
                    if (duplicatedSection.PageCount > 0)
                    {
                        activeLayoutControl.SetPage(duplicatedSection.GetPages()[0]);
                    }
                }
            }
        }

        internal void DeletePage(Int32 pageIndex) {
            // Entry point for other GUI parts; -1 selects the active page.
            mcLayoutNavigationDeletePage(pageIndex);
        }

        /// <summary>
        /// Deletes a page, or its whole section when the page is that section's only page. Deletion
        /// is refused while the master page is shown, when the layout has fewer than two pages, and
        /// when GetExternalReferencingKeys reports element keys; in that last case the keys are
        /// listed to the user instead.
        /// </summary>
        private void mcLayoutNavigationDeletePage(Int32 pageIndex)
        {
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            if (activeLayoutControl == null) return;
            if (activeLayoutControl.ShowMasterPage) {
                GuiMessages.ShowHint(StringTable.Get("CantDeletePageInMasterPageView"));
                return;
            }
            // With a single page in the layout, nothing is deleted and a hint is shown.
            if (activeLayoutControl.PageCount < 2) {
                GuiMessages.ShowHint(StringTable.Get("CantDeleteLastPage"));
                return;
            }

            if (pageIndex == -1) {
                // Delete active page!
                int[] referencingElements = activeLayoutControl.ActivePage.GetExternalReferencingKeys();
                // Any returned key blocks the deletion. The keys are turned into one message and
                // the layout is left unchanged.
                if ((referencingElements != null) && (referencingElements.Length > 0)) {
                    HandleBlockingLayoutElements(activeLayoutControl.ApiLayout, referencingElements);
                    return; 
                }

                // there are no referencing elements: we may delete
                SymeLor.GeoMarketing.Api.Section activeUIsection = activeLayoutControl.ActivePage.Section;
                // We compute active and next page within the currently displayed layout. 
                // We are free to switch layouts: the previously active page may not survive a layout switch.
                if (activeUIsection.PageCount > 1) {
                    // pageToDeleteIndex is relative to the section, as DeletePage needs.
                    // currentPageIndex is layout-wide and is used afterwards to pick the page to
                    // show.
                    int pageToDeleteIndex = activeUIsection.GetPageIndex(activeLayoutControl.ActivePage);
                    int currentPageIndex = activeLayoutControl.ActivePageIndex;
                    if (activeUIsection.DeletePage(pageToDeleteIndex)) {
                        // After a removal, the same layout index points to the page that followed.
                        // If the deleted page was last, for example index 4 of 5 pages, index 4 is
                        // now out of range and the new last page, 3, is shown.
                        if (currentPageIndex <  activeLayoutControl.PageCount) {
                            activeLayoutControl.SetPage(currentPageIndex); 
                        } else {
                            activeLayoutControl.SetPage(activeLayoutControl.PageCount - 1);
                        }
                    } else {
                        GuiMessages.ShowHint(StringTable.Get("CantDeletePage"));
                    }
                } else {
                    // Sections also?
                    if (activeUIsection.Layout.SectionCount > 1) {
                        // A page that is alone in its section goes with the whole section, so this
                        // path needs another section to remain. The layout index is captured
                        // before deleting so the view can be repositioned.
                        int currentPageIndex = activeLayoutControl.ActivePageIndex;
                        activeUIsection.Layout.DeleteSection(activeUIsection);
                        if (currentPageIndex <  activeLayoutControl.PageCount) {
                            activeLayoutControl.SetPage(currentPageIndex); 
                        } else {
                            activeLayoutControl.SetPage(activeLayoutControl.PageCount - 1);
                        }
                    } else {
                        // The only page of the only section stays and a hint is shown.
                        GuiMessages.ShowHint(StringTable.Get("CantDeletePage"));
                    }
                }
            } else {
                // Delete page with pageIndex!
                SymeLor.GeoMarketing.Api.Page socalledActivePage = activeLayoutControl.ApiLayout.GetPage(pageIndex);
                // The page index is resolved layout-wide and then checked for references in the
                // same way as the active page.
                int[] referencingElements = socalledActivePage.GetExternalReferencingKeys();
                if ((referencingElements != null) && (referencingElements.Length > 0))
                {
                    HandleBlockingLayoutElements(socalledActivePage.Layout, referencingElements);
                    return;
                }

                // there are no referencing elements: we may delete
                bool swithLayoutView = socalledActivePage == activeLayoutControl.ActivePage;
                // swithLayoutView above is true only when the addressed page is the one on
                // display; deleting any other page leaves the view where it is.
                SymeLor.GeoMarketing.Api.Section sectionUIToDeletePageFrom = socalledActivePage.Section;
                if (sectionUIToDeletePageFrom.PageCount > 1)
                {
                    bool didWork = sectionUIToDeletePageFrom.DeletePage(sectionUIToDeletePageFrom.GetPageIndex(socalledActivePage));
                    if (!didWork)
                    {
                        GuiMessages.ShowHint(StringTable.Get("CantDeletePage"));
                        swithLayoutView = false; // we anwyway wouldn't see any change, since nothing changes
                    }
                }
                else
                {
                    // A page alone in its section is removed together with the section. If it is
                    // the only section, nothing is deleted here.
                    if (sectionUIToDeletePageFrom.Layout.SectionCount > 1)
                    {
                        sectionUIToDeletePageFrom.Layout.DeleteSection(sectionUIToDeletePageFrom);
                    }
                }

                // The view is repositioned at the deleted page's former layout index, clamped to
                // the last page as in the active-page path.
                if (swithLayoutView) {
                    if (pageIndex < activeLayoutControl.PageCount)
                    {
                        activeLayoutControl.SetPage(pageIndex); 
                    } 
                    else 
                    {
                        activeLayoutControl.SetPage(activeLayoutControl.PageCount - 1);
                    }
                }
            }
        }

        /// <summary>
        ///  Processes blocking elements returned by APi call
        /// </summary>
        private void HandleBlockingLayoutElements(SymeLor.GeoMarketing.Api.Layout layout, int[] elementKeys) {
            // Builds one hint: a heading line, then one line per blocking key. Elements on a
            // section's master page are named without a page number; others get a 1-based page
            // number, so layout index 2 is shown as page 3. Only group, chart and table elements
            // produce lines, and tables only when they are off the master page.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(StringTable.Get("CantProceedWithDelete"));
            foreach (int elementKey in elementKeys)
            {
                SymeLor.GeoMarketing.Api.LayoutElement element = layout.SearchElementOnPages(elementKey);
                if (element.Page == element.Page.Section.MasterPage) {
                    if (element is SymeLor.GeoMarketing.Api.GroupElement) {
                        sb.AppendLine(StringTable.Get("GroupOnMasterPage"));
                    } else if (element is SymeLor.GeoMarketing.Api.ChartElement) {
                        sb.AppendLine(StringTable.Get("ChartOnMasterPage"));
                    }
                } else {
                    if (element is SymeLor.GeoMarketing.Api.GroupElement) {
                        sb.AppendLine(StringTable.Get("GroupOnPage", (layout.GetPageIndex(element.Page) + 1).ToString()));
                    } else if (element is SymeLor.GeoMarketing.Api.ChartElement) {
                        sb.AppendLine(StringTable.Get("ChartOnPage", (layout.GetPageIndex(element.Page) + 1).ToString()));
                    } else if (element is SymeLor.GeoMarketing.Api.TableElement) {
                        sb.AppendLine(StringTable.Get("TableOnPage", (layout.GetPageIndex(element.Page) + 1).ToString()));
                    }
                }
 
            }
            GuiMessages.ShowHint(sb.ToString());
        }

		internal void InsertPage(Int32 pageIndex) {
            // Entry point for other GUI parts; -1 selects the active page.
            mcLayoutNavigationInsertPage(pageIndex);
		}

        /// <summary>
        /// Inserts a Page in the actual Section
        /// If the active page is the nth Page in its section, the new Page is inserted as the nth+1 Page
        /// and the subsequent pages of this section are shifted. 
        /// </summary>
        /// <param name="pageIndex">if = -1, the process is based on the active Page, else a concrete page index is given</param>
        private void mcLayoutNavigationInsertPage(Int32 pageIndex)
        {
            // Both branches insert after the reference page within its section. When CanInsertPage
            // rejects the position, they show a hint and return before SetPage.
            SymeLor.GeoMarketing.RegioControls.LayoutControl activeLayoutControl = (SymeLor.GeoMarketing.RegioControls.LayoutControl)(GuiComponentAccessor.Instance.ActivatedLayoutControl);
            SymeLor.GeoMarketing.Api.Page newPage = null;
            if (activeLayoutControl != null)
            {
                if (activeLayoutControl.ShowMasterPage) return;


                if (pageIndex == -1)
                {
                    SymeLor.GeoMarketing.Api.Section activeUIsection = activeLayoutControl.ActivePage.Section;
                    if (activeUIsection.CanInsertPage(activeUIsection.GetPageIndex(activeLayoutControl.ActivePage)+1)) {
                        // For example, if the active page has index 1 in its section, the new page
                        // is inserted at 2.
                        newPage = activeUIsection.InsertPage(activeUIsection.GetPageIndex(activeLayoutControl.ActivePage) + 1);
                    } else {
                        GuiMessages.ShowHint(StringTable.Get("CantInsertPageInSection"));
                        return;
                    }
                }
                else
                {
                    SymeLor.GeoMarketing.Api.Page socalledActivePage = activeLayoutControl.ApiLayout.GetPage(pageIndex);
                    SymeLor.GeoMarketing.Api.Section sectionUIToInsertNewPageIn = socalledActivePage.Section;
                    // The reference page is looked up layout-wide, but the insert position is
                    // computed relative to its own section.
                    var insertationPageIndex = sectionUIToInsertNewPageIn.GetPageIndex(socalledActivePage) + 1;
                    if (sectionUIToInsertNewPageIn.CanInsertPage(insertationPageIndex)) {
                        newPage = sectionUIToInsertNewPageIn.InsertPage(insertationPageIndex);
                    } else {
                        GuiMessages.ShowHint(StringTable.Get("CantInsertPageInSection"));
                        return;
                    }
                }
                 // Both branches above return on failure, so newPage has been set by InsertPage
                 // when this runs.
                 activeLayoutControl.SetPage(newPage);
            }
        }
		#endregion

		/// <summary>
		/// Initialisiert das SymeLor.GeoMarketing.Gui.GuiManager-Objekt
		/// </summary>
		/// <param name="RegioApp">Verweis auf das GeoMarketing Application-Objekt</param>
		private void Initialize(SymeLor.GeoMarketing.Api.RegioApplication RegioApp, SymeLor.GeoMarketing.Api.TemplateFolder fldr, SymeLor.GeoMarketing.Api.IGuiPluginManager GuiPluginManager)
		{
            // Runs all start-up steps inside one try and logs each of them. An exception is logged
            // and skips the remaining steps, leaving _Initialized false, so a later call starts
            // again from the beginning. After a successful run, further calls return at once.
            try
            {
                if (_Initialized)
                    return;

                _Application = RegioApp;

                RegioApplication.StartupLog("Showing splash screen.");
                this.ShowSplash();

                _GuiPluginManager = GuiPluginManager;

                RegioApplication.StartupLog("Reading pipette cursor.");
                // The cursor is built from an embedded resource through a memory stream, which is
                // closed right after the Cursor is constructed.
                MemoryStream ms = new MemoryStream(SymeLor.GeoMarketing.Gui.Properties.Resources.Cursor_Pipette);
                _PipetteCursor = new Cursor(ms);
                ms.Close();

                ProductName = RegioApplication.Name;

                RegioApplication.StartupLog("Instantiating main form.");
                // The main form receives this manager. The toolbar, navigation, status bar,
                // template explorer and dock manager below are wired to controls of this form, so
                // it is created first.
                _mainForm = new frmMain(this);

                RegioApplication.StartupLog("Instantiating toolbar.");
                _Toolbar = new Toolbar(this, _mainForm); // Instance the Toolbar object that this part of the GUI needs!!!

                RegioApplication.StartupLog("Attaching navigation control.");
                _Toolbar.AttachNavigation(_mainForm.Navigation);

                RegioApplication.StartupLog("Instantiating status bar.");
                _StatusBar = new StatusBar(_mainForm.UltraStatusBar);

                RegioApplication.StartupLog("Initializing templates control.");
                _mainForm.TemplateExplorer.Init(this, fldr, _Application.Settings.TemplatePath);

                // No map is shown until a project provides one.
                _mainForm.MapControl.Map = null;
                _mainForm.Text = RegioApplication.Name;
                _GuiMenu = new GuiMenu(this);

                RegioApplication.StartupLog("Instantiating dock manager.");
                _DockManager = new DockManager(this, _mainForm.UltraDockManager);

                RegioApplication.StartupLog("Initializing GuiComponentAccessor.");
                // The accessor is initialised after the form, toolbar, status bar and dock manager
                // exist and before the listeners are set up.
                GuiComponentAccessor.Instance.Init(this);

                // Lets pending window messages be processed before start-up continues.
                Application.DoEvents();

                RegioApplication.StartupLog("Initializing event listeners.");
                this.InitListeners();

                RegioApplication.StartupLog("Instantiating context menus.");
                // Five flags, all false, are created just before the context menus.
                _ContextMenuLocked = new bool[] { false, false, false, false, false };
                _ContextMenus = new ContextMenus(this);

                RegioApplication.StartupLog("Initializing map scale combo.");
                _StatusBar.MapScaleComboBox.Init(_Application.Settings.DefaultMapScales);
                // The scale box is filled from the settings but stays disabled, matching the empty
                // map set above.
                _StatusBar.MapScaleComboBox.Enabled = false;

                Gui.Presentations.PresentationBaseControl_v13.HelpFileName = RegioApplication.HelpFile;

                RegioApplication.StartupLog("Initializing workspace.");
                // The workspace is loaded, then the main form is told about it, then the dock
                // manager's auto-hide delay is set from its default field.
                LoadWorkspace();
                _mainForm.WorkspaceLoaded();
                MainForm.UltraDockManager.AutoHideDelay = _defDockControlsAutoHideDelay;

                RegioApplication.StartupLog("Gui initialized.");
                // Plugins are notified after the workspace has loaded and before the skin is
                // applied.
                _GuiPluginManager.GuiInitialized();

                RegioApplication.StartupLog("Applying application skin.");
                ApplySkin();

                RegioApplication.StartupLog("Configuring toolbar.");
                // Undo and redo start disabled with empty descriptions, and the quick-info button
                // follows the saved setting.
                _Toolbar.RemoveUnusedCustomTools();
                _Toolbar.CheckShowQuickInfoButton(_Application.Settings.ShowQuickInfo);
                _Toolbar.EnableUndoButton(false, "");
                _Toolbar.EnableRedoButton(false, "");

                CurrentStateChanged();

                // Starting folders: the template path for exporting layers as templates, and the
                // documents folder for other files.
                _CurrentDirectory_ExportLayerAsTemplate = _Application.Settings.TemplatePath;
                _CurrentDirectory_VariousDocuments = SymeLor.GeoMarketing.Api.ApiTools.GetMyDocumentsDirectory();

                RegioApplication.StartupLog("Loading task settings.");
                TaskSettings.Load();

                RegioApplication.StartupLog("Loading quick start module.");
                QuickStart.Load();

                RegioApplication.StartupLog("Hiding spash screen.");
                // The splash screen is hidden before any plugin loading errors are shown.
                HideSplash();
                this.ShowPluginLoadingErrors();

                // Desktop notifications start only when AppConfig enables them. The help popup
                // built later reads RSS data from this same manager.
                if (SymeLor.GeoMarketing.Shared.AppConfig.ShowNotifications) {
                    RegioApplication.StartupLog("Starting desktop notification manager.");
                    DesktopNotificationManager.Instance.Start();
                }

                RegioApplication.StartupLog("Starting auto save manager.");
                AutoSaveManager.Instance.Start();

                RegioApplication.StartupLog("Starting exception manager.");
                ExceptionManager.Initialize();

                RegioApplication.StartupLog("Initializing file menu popup controls.");
                // The popup controls are built last, after the notification manager may have
                // started.
                this.InitializeFileMenuPopupControls();

                _Initialized = true;
            }
            catch (Exception e)
            {
                // The exception is only logged; the caller gets no error, and the GUI may be
                // partly built.
                RegioApplication.StartupLog("Error initializing GUI.", e);
            }
		}

        /// <summary>
        /// Gives each of six named popup container tools of the toolbar manager a content control.
        /// A control is created and initialised only when the tool has none yet, so repeated calls
        /// keep the existing controls. Each control's Initialize runs before it is attached.
        /// </summary>
        private void InitializeFileMenuPopupControls()
        {
            var projPropControl = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FileProjectProperties"]).Control;
            if (projPropControl == null)
            {
                var projectPropertiesControl = new Controls.ProjectPropertiesControl();
                projectPropertiesControl.Initialize();
                ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FileProjectProperties"]).Control =
                    projectPropertiesControl; 
            }

            var extrasOptionsControl = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["ExtrasOptions"]).Control;
            if (extrasOptionsControl == null)
            {
                var optionsControl = new Controls.OptionsControl();
                optionsControl.Initialize(_Application.Settings);
                ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["ExtrasOptions"]).Control =
                    optionsControl; 
            }

            var extrasReportConfigControl = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["ExtrasReportConfig"]).Control;
            if (extrasReportConfigControl == null)
            {
                var reportConfigControl = new SymeLor.GeoMarketing.Gui.Controls.ReportConfig();
                reportConfigControl.Initialize();
                ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["ExtrasReportConfig"]).Control =
                    reportConfigControl; 
            }

            // Only the print popup is wrapped, so an exception there is ignored and the later
            // popups are still built. An exception from any other tool ends this method and,
            // through Initialize's catch, leaves _Initialized false.
            try
            {
                var filePrintControl = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FilePrint"]).Control;
                if (filePrintControl == null)
                {
                    var printControl = new Controls.PrintControl();
                    printControl.Initialize();
                    ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FilePrint"]).Control =
                        printControl;
                }
            }
            catch { }

            var helpAboutControl = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["HelpAbout"]).Control;
            if (helpAboutControl == null)
            {
                var helpControl = new Controls.HelpControl();
                // The help popup takes its RSS data from DesktopNotificationManager, which
                // Initialize starts only when notifications are enabled.
                helpControl.Initialize(DesktopNotificationManager.Instance.GetRssData());
                ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["HelpAbout"]).Control =
                    helpControl;
            }

            var fileRecentProjects = ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FileRecentProjects"]).Control;
            if (fileRecentProjects == null)
            {
                var recentsControl = new Controls.RecentsControl();
                recentsControl.Initialize();
                ((Infragistics.Win.UltraWinToolbars.PopupControlContainerTool)this.Toolbar.UltraToolbarsManager.Tools["FileRecentProjects"]).Control =
                    recentsControl;
            }
 
        }

		/// <summary>
		/// Beendet die Verbindung zur GeoMarketing-Benutzeroberfläche
		/// </summary>
		private void Uninitialize()
		{
			// Does nothing without a main form. _mainForm is set to null at the end, so a second
			// call does nothing. Plugin menus and dock controls are removed, and the properties
			// pane is hidden, before the workspace is saved.
			if (_mainForm != null)
			{
				_GuiMenu.RemoveAllCustomMenus();
				_DockManager.RemovePluginControls();

				_mainForm.MapControl.PropertiesVisible = false;

				// BeforeSaveWorkspace runs before SaveWorkspace, and the palette is saved after
				// both, still while the form is open.
				_mainForm.BeforeSaveWorkspace();
				this.SaveWorkspace();
				PaletteManager.GetManager().SavePaletteOnExit();

				_Toolbar.Dispose();

				// The flag is set before Close, so any code run while the form closes already sees
				// it as true.
				_GuiShuttingDown = true;
				_mainForm.Close();
				_mainForm.Dispose();
				_mainForm = null;

                _PipetteCursor.Dispose();

                // The exception manager started in Initialize is finished last.
                ExceptionManager.Finish();
			}
		}
	

		/// <summary>
		/// Skin (außer dem Splash-Bild) initialisieren. Dieser Code kommt allerdings der Idee eines Screen-Design-Skins sehr, sehr nahe... 
		/// </summary>
		private static void ApplySkin()
		{
			// Uses the static _mainForm and _Application, so it must run after both are set. The
			// icon and application name come from the skin.
			Skin.Instance.InitializeHelpMenu();
			_mainForm.Icon = Skin.Instance.GetApplicationIcon();
            _Application.SetName(Skin.Instance.ApplicationName);
		}

		/// <summary>
		/// Splash-Bild anzeigen
		/// </summary>
		private void ShowSplash()
		{
			// The before-show event is raised first so that listeners can return the splash
			// options. The splash is then shown in the configured culture, which requires
			// _Application to be set already, as Initialize does before this call.
			SplashScreenOptions spArg = GuiComponentAccessor.Instance.Raise_BeforeShowSplashScreen();
			Skin.Instance.ShowSplashScreen(spArg, _Application.Settings.Culture);
		}

		/// <summary>
		/// Splash-Bild ausblenden
		/// </summary>
		private void HideSplash()
		{
			Skin.Instance.HideSplashScreen();
		}
	}
}
