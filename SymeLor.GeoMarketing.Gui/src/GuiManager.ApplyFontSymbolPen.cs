/*
 * Applies the font, symbol and pen settings chosen in the GUI to whatever is currently selected.
 * Each font and pen method looks up the active map, layout and layer table and changes only the
 * first of them that is set, in that order. For a map it writes into the selected map layers'
 * labels or individual presentation. For a layout it writes into the selected elements of the
 * active page, and for a layer table into the fonts of the selected columns. The symbol and pen
 * methods collect map layers whose active presentation does not show individual symbols or pens,
 * and may ask the user whether to activate the individual presentation for them.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

using SymeLor.GeoMarketing.RegioControls;

using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        #region ApplyAttributes

        #region ApplyFontFamily
        /// <summary>
        /// tries to apply the given font family properties to the current selection
        /// </summary>
        /// <param name="fontFamilyName">the font family name</param>
        private void ApplyFontFamily(string fontFamilyName)
        {
            // All three targets are fetched up front, but only the first non-null one in the order
            // map, layout, layer table is changed by this call.
            Map map = GetActiveMap();
            Layout layout = GetActiveLayout();
            Layer layer = GetActiveLayerTable();
            // The layout control is fetched separately from the layout so that its edit-mode
            // textbox can be reset at the end, whichever branch ran.
            LayoutControl layoutControl = GetActiveLayoutControl();

            if (map != null)
            {
                // A null result stops the method before any transaction is opened, and also skips
                // the textbox reset at the end.
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // create a new font
                RgFont font = new RgFont();
                // The fresh font gets only the chosen family here, and it is passed on below
                // together with the update kind OnlyType.
                ApiTools.SetFamilyAndCheckStyle(font, fontFamilyName);

                // One transaction on the map layout wraps the changes to every selected layer, so
                // they form a single step.
                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {

                        // The assign index comes from GetAssignIndex for the layer and is passed
                        // unchanged to the font setter.
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // Layers of any type other than Punkt get the font on their labels, while
                        // Punkt layers get it on their individual presentation instead.
                        if (selectedLayer[index].Layer.Type != LayerType.Punkt)
                        {
                            selectedLayer[index].SetLabelFont(assignIndex, font, AttributeUpdateType.OnlyType);
                        }
                        else
                        {
                            selectedLayer[index].Presentations.Individual.SetFont(assignIndex, font, AttributeUpdateType.OnlyType);
                        }

                    }

                }
                catch
                {
                    map.Layout.RollbackTransaction();

                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                // There is nothing to change without a layout control or without selected element
                // keys; this early return also skips the textbox reset.
                if (layoutControl == null || layoutControl.SelectedObjectKeys.Count == 0)
                    return;

                LayoutElement element = null;

                layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
                try
                {
                    for (int index = 0; index < layoutControl.SelectedObjectKeys.Count; index++)
                    {
                        // Each key is looked up on the active page only, and keys that find no
                        // element there are skipped.
                        element = layoutControl.ActivePage.SearchElement(layoutControl.SelectedObjectKeys[index]);
                        if (element != null)
                        {
                            // Layout elements take the family name directly, without the RgFont
                            // step that the map layers use.
                            element.SetFontFamily(fontFamilyName);
                        }
                    }
                }
                catch
                {
                    layoutControl.ApiLayout.RollbackTransaction();
                }
                finally
                {
                    layoutControl.ApiLayout.CommitTransaction();
                }
            }
            else if (layer != null)
            {
                LayerTableControl layerControl = GetLayerTableControl(layer);
                // The column indices come from the table control that shows this layer, and they
                // index into layer.Columns.
                int[] selectedCols = layerControl.GetSelectedColumnIndices();

                // All column changes share one transaction on the layer, which is committed after
                // the loop.
                layer.StartTransaction("TA_Column_ChangeProps");

                for (int i = 0; i < selectedCols.Length; i++)
                {
                    // old font (for size)
                    Font oldFont = layer.Columns[selectedCols[i]].TableFont;

                    // create a new font
                    RgFont font = new RgFont(oldFont);
                    // The RgFont is built from the column's old font, so the column keeps its
                    // size. For example, a column in Arial 9 switched to Verdana ends up as
                    // Verdana 9, with the style taken from the RgFont.
                    ApiTools.SetFamilyAndCheckStyle(font, fontFamilyName);

                    // apply it
                    layer.Columns[selectedCols[i]].TableFont = new Font(font.FontFamily, font.Size, font.Style);
                }

                layer.CommitTransaction();
            }

            // This reset runs after whichever branch finished, and also when no target was active;
            // only the early returns above skip it.
            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }
        #endregion

        #region ApplyFontSize
        /// <summary>
        /// tries to apply the given font size to the current selection
        /// </summary>
        /// <param name="fontsize">the new font size</param>
        private void ApplyFontSize(float fontsize)
        {
            Map map = GetActiveMap();
            Layout layout = GetActiveLayout();
            Layer layer = GetActiveLayerTable();
            LayoutControl layoutControl = GetActiveLayoutControl();

            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // Only Size is set on this fresh font, and it is passed below with OnlySize, the
                // update kind that matches a font carrying just a size.
                RgFont font = new RgFont();
                font.Size = fontsize;

                // apply it
                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        // As in ApplyFontFamily, the index from GetAssignIndex goes straight to
                        // the setter.
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // This uses the same split as for the family: labels for non-Punkt layers,
                        // and the individual presentation for Punkt layers.
                        if (selectedLayer[index].Layer.Type != LayerType.Punkt)
                        {
                            selectedLayer[index].SetLabelFont(assignIndex, font, AttributeUpdateType.OnlySize);
                        }
                        else
                        {
                            selectedLayer[index].Presentations.Individual.SetFont(assignIndex, font, AttributeUpdateType.OnlySize);
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                // This is the same guard as in ApplyFontFamily: no control or no selection returns
                // without resetting the textbox.
                if (layoutControl == null || layoutControl.SelectedObjectKeys.Count == 0)
                    return;

                LayoutElement element = null;

                layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
                try
                {
                    for (int index = 0; index < layoutControl.SelectedObjectKeys.Count; index++)
                    {
                        element = layoutControl.ActivePage.SearchElement(layoutControl.SelectedObjectKeys[index]);
                        if (element != null)
                        {
                            // Each element that is found gets the size through SetFontSize.
                            // HasFont is not tested here, unlike in the style and effect methods.
                            element.SetFontSize(fontsize);
                        }
                    }
                }
                catch
                {
                    layoutControl.ApiLayout.RollbackTransaction();
                }
                finally
                {
                    layoutControl.ApiLayout.CommitTransaction();
                }
            }
            else if (layer != null)
            {
                LayerTableControl layerControl = GetLayerTableControl(layer);
                int[] selectedCols = layerControl.GetSelectedColumnIndices();

                // One layer transaction covers all selected columns; with an empty selection it is
                // simply opened and committed.
                layer.StartTransaction("TA_Column_ChangeProps");

                // For each column a new System.Drawing.Font is built from the old family name and
                // style with the new size. For example, Tahoma 8 Bold with fontsize 12 becomes
                // Tahoma 12 Bold.
                for (int i = 0; i < selectedCols.Length; i++)
                {
                    // old font (for family)
                    Font oldFont = layer.Columns[selectedCols[i]].TableFont;

                    // apply
                    layer.Columns[selectedCols[i]].TableFont = new Font(oldFont.FontFamily.Name, fontsize, oldFont.Style);
                }

                layer.CommitTransaction();
            }

            // The textbox is reset at the end, as in the other font methods, unless an early
            // return was taken.
            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }
        #endregion

        #region ApplyFontStyle
        /// <summary>
        /// tries to apply the given style to the current selection
        /// </summary>
        /// <param name="fontStyle">the new style</param>
        /// <param name="styleSet">true if the style should be set, false if it should be unset</param>
        private void ApplyFontStyle(FontStyle fontStyle, bool styleSet)
        {
            Map map = GetActiveMap();
            Layout layout = GetActiveLayout();
            Layer layer = GetActiveLayerTable();
            LayoutControl layoutControl = GetActiveLayoutControl();

            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // create new font
                RgFont font = new RgFont();

                // For the map, only a set request puts the style into the fresh font. When
                // unsetting, the font keeps its constructed style, and the update flag below is
                // still chosen from fontStyle.
                if (styleSet)
                    font.Style = fontStyle;

                // Every selected layer is written inside one map layout transaction.
                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // Non-Punkt layers get the style on their labels, and Punkt layers get it
                        // on their individual presentation.
                        if (selectedLayer[index].Layer.Type != LayerType.Punkt)
                        {
                            // Bold is tested before Italic, so a fontStyle that holds both is
                            // passed on as Bold only. A style with neither flag, such as
                            // Underline, calls no setter and changes nothing on map layers.
                            if ((fontStyle & FontStyle.Bold) != 0)
                            {
                                selectedLayer[index].SetLabelFont(assignIndex, font, FontUpdateType12.Bold);
                            }
                            else if ((fontStyle & FontStyle.Italic) != 0)
                            {
                                selectedLayer[index].SetLabelFont(assignIndex, font, FontUpdateType12.Italic);
                            }
                        }
                        else
                        {
                            // Punkt layers use the same Bold-before-Italic choice, applied through
                            // the individual presentation.
                            if ((fontStyle & FontStyle.Bold) != 0)
                            {
                                selectedLayer[index].Presentations.Individual.SetFont(assignIndex, font, FontUpdateType12.Bold);
                            }
                            else if ((fontStyle & FontStyle.Italic) != 0)
                            {
                                selectedLayer[index].Presentations.Individual.SetFont(assignIndex, font, FontUpdateType12.Italic);
                            }
                        }
                    }

                }
                catch
                {
                    map.Layout.RollbackTransaction();

                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                // Unlike the family and size methods, this guard wraps the work instead of
                // returning, so the textbox reset still runs when nothing is selected.
                if (layoutControl != null && layoutControl.SelectedObjectKeys.Count > 0)
                {
                    LayoutElement element = null;

                    layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
                    try
                    {
                        for (int index = 0; index < layoutControl.SelectedObjectKeys.Count; index++)
                        {
                            // fetch element via selected key
                            element = layoutControl.ActivePage.SearchElement(layoutControl.SelectedObjectKeys[index]);
                            // Elements without a font (HasFont false) are skipped, as are keys
                            // that match no element.
                            if (element != null && element.HasFont)
                            {
                                // get font and set style
                                RgFont font = element.Font;

                                // check/uncheck styles
                                if (styleSet)
                                {
                                    // Flags are added only when none of them is present yet. With
                                    // fontStyle Bold, a Regular font becomes Bold; with fontStyle
                                    // Bold|Italic and a font that is already Bold, nothing is
                                    // added.
                                    if ((font.Style & fontStyle) == 0)
                                        font.Style |= fontStyle;

                                }
                                else
                                {
                                    // Clearing removes every flag in fontStyle once any of them is
                                    // present. For example, a Bold|Italic font cleared with
                                    // fontStyle Bold is left Italic.
                                    if ((font.Style & fontStyle) != 0)
                                        font.Style &= ~fontStyle;
                                }

                                // The edited font is set back on the element, so the change goes
                                // through the element's Font setter inside the transaction.
                                element.Font = font;
                            }
                        }
                    }
                    catch
                    {
                        layoutControl.ApiLayout.RollbackTransaction();
                    }
                    finally
                    {
                        layoutControl.ApiLayout.CommitTransaction();
                    }
                }
            }
            else if (layer != null)
            {
                LayerTableControl layerControl = GetLayerTableControl(layer);
                // These indices select the columns whose table fonts are rewritten below.
                int[] selectedCols = layerControl.GetSelectedColumnIndices();

                layer.StartTransaction("TA_Column_ChangeProps");

                // Each column gets a new Font with its old family name and size and the adjusted
                // style.
                for (int i = 0; i < selectedCols.Length; i++)
                {
                    // old font
                    Font oldFont = layer.Columns[selectedCols[i]].TableFont;
                    FontStyle style = oldFont.Style;

                    // check/uncheck styles
                    if (styleSet)
                    {
                        // The set and clear rules are the same as for layout elements, applied to
                        // the column's FontStyle value: a Regular column set to Italic becomes
                        // Italic.
                        if ((style & fontStyle) == 0)
                            style |= fontStyle;
                    }
                    else
                    {
                        if ((style & fontStyle) != 0)
                            style &= ~fontStyle;
                    }

                    // apply style
                    layer.Columns[selectedCols[i]].TableFont = new System.Drawing.Font(oldFont.FontFamily.Name, oldFont.Size, style);
                }

                // The layer transaction is committed once, after all selected columns were
                // rewritten.
                layer.CommitTransaction();
            }

            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }
        #endregion

        #region ApplyFontEffect
        /// <summary>
        /// tries to apply the given effect to the current selection
        /// </summary>
        /// <param name="regioFontEffect">the new effect</param>
        /// <param name="styleSet">true if the font effect should be added, false if it should be removed</param>
        private void ApplyFontEffect(RegioFontEffect regioFontEffect, bool styleSet)
        {
            Map map = GetActiveMap();
            Layout layout = GetActiveLayout();
            Layer layer = GetActiveLayerTable();
            LayoutControl layoutControl = GetActiveLayoutControl();

            // Effects go to the map layers' labels or to the selected elements of a layout; with
            // an active layer table this call does nothing except reset the edit textbox.
            if (map != null)
            {
                // A null layer selection returns before the transaction and skips the textbox
                // reset.
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // create new font
                RgFont font = new RgFont();

                // As with the style, only a set request stores the effect in the fresh font; for
                // removal the font keeps its constructed effect.
                if (styleSet)
                    font.Effect = regioFontEffect;

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // Only non-Punkt layers receive the effect, on their labels, and Punkt
                        // layers in the selection are left unchanged.
                        if (selectedLayer[index].Layer.Type != LayerType.Punkt)
                        {
                            selectedLayer[index].SetLabelFont(assignIndex, font, FontUpdateType12.Effect);
                        }
                    }

                }
                catch
                {
                    map.Layout.RollbackTransaction();

                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null && layoutControl != null && layoutControl.SelectedObjectKeys.Count > 0)
            {
                layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
                try
                {
                    for (int index = 0; index < layoutControl.SelectedObjectKeys.Count; index++)
                    {
                        LayoutElement element = layoutControl.ActivePage.SearchElement(layoutControl.SelectedObjectKeys[index]);
                        if (element != null && element.HasFont)
                        {
                            // Removing clears only this effect; another one stays.
                            RgFont font = element.Font;
                            // Setting overwrites the element's current effect outright.
                            if (styleSet)
                                font.Effect = regioFontEffect;
                            else if (font.Effect == regioFontEffect)
                                font.Effect = RegioFontEffect.None;
                            // The edited font is written back so that the element receives the
                            // change.
                            element.Font = font;
                        }
                    }
                }
                catch
                {
                    layoutControl.ApiLayout.RollbackTransaction();
                }
                finally
                {
                    layoutControl.ApiLayout.CommitTransaction();
                }
            }

            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }
        #endregion

        /// <summary>
        /// tries to apply the given font symbol properties to the current selection
        /// </summary>
        /// <param name="symbol">the symbol</param>
        internal void ApplySymbol(RgSymbol symbol)
        {
            // This delegates with askForChangeToIndividual set to true, so the user may be asked
            // about switching to the individual presentation.
            ApplySymbol(symbol, true);
        }

        /// <summary>
        /// tries to apply the given font symbol properties to the current selection
        /// </summary>
        /// <param name="symbol">the symbol</param>
        /// <param name="askForChangeToIndividual">true while the user should be asked for a change to individual. False if the user should not be asked and should not choose</param>
        internal void ApplySymbol(RgSymbol symbol, bool askForChangeToIndividual)
        {
            // A null symbol does nothing. The symbol methods never reset the layout textbox.
            if (symbol == null)
                return;

            // A symbol that uses both the variable and the original color is changed in place:
            // Color takes VariableColor and the original-color flag is cleared. The caller's
            // object keeps this change even when no map is active afterwards.
            if(symbol.UsesVariableColor && symbol.UsesOriginalColor)
            {
                symbol.Color = symbol.VariableColor;
                symbol.UsesOriginalColor = false;
            }

            Map map = GetActiveMap();
            // Only an active map with a layout is handled; layouts and layer tables get no symbols
            // from this method.
            if (map == null || map.Layout == null)
                return;
            MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
            if (selectedLayer == null)
                return;

            // keep track of the layers that need to be switched to a custom presentation
            Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();
                
            // The symbol writes and any activations chosen in the dialog share this one
            // transaction.
            map.Layout.StartTransaction("TA_MapLayer_FormatObject");
            try
            {
                for (int index = 0; index < selectedLayer.Length; index++)
                {
                    int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                    // get presentation that is used for this layer
                    Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                    // set given symbol
                    if (selectedLayer[index].Layer.Type == LayerType.Point)
                    {
                        // Only Point layers get the symbol, with AttributeUpdateType.All, and
                        // other layer types in the selection are skipped.
                        selectedLayer[index].Presentations.Individual.SetSymbol(assignIndex, symbol, AttributeUpdateType.All);
                        // The active presentation was read before SetSymbol. A layer whose active
                        // presentation does not show individual symbols is collected for the
                        // question below.
                        if (!preses.IndividualSymbolsVisible)
                        {
                            customOptionLayers.Add(selectedLayer[index]);
                        }
                    }

                }

                // ask if on more layer need to be changed
                if (askForChangeToIndividual && customOptionLayers.Count > 0)
                {
                    // The question comes after all layers are written and before the commit. The
                    // dialog has no owner window, and its texts come from StringTable keys.
                    DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        // Only the collected layers are switched. Answering No leaves their active
                        // presentations as they were, while the individual values stay written.
                        for (int i = 0; i < customOptionLayers.Count; i++)
                        {
                            // activate individual option
                            customOptionLayers[i].Presentations.Individual.Activate();

                        }
                    }
                }

            }
            catch
            {
                map.Layout.RollbackTransaction();
            }
            finally
            {
                map.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// tries to apply the given symbol type to the current selection - via menu.
        /// </summary>
        /// <param name="symbol">the symbol</param>
        private void ApplySymbolType(RgSymbol symbol)
        {
            // This is the same in-place color adjustment as in ApplySymbol; here the null test is
            // part of the condition.
            if(symbol != null && symbol.UsesVariableColor && symbol.UsesOriginalColor)
            {
                symbol.Color = symbol.VariableColor;
                symbol.UsesOriginalColor = false;
            }

            Map map = GetActiveMap();
            // A null symbol or no active map means that nothing changes.
            if (map != null && symbol != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // keep track of the layers that need to be switched to a custom presentation
                Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // get presentation that is used for this layer
                        Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                        // set given symbol
                        if (selectedLayer[index].Layer.Type == LayerType.Line)
                        {
                            // Only Line layers get the symbol type, with OnlyType, unlike
                            // ApplySymbol and ApplySymbolSize, which handle Point layers.
                            selectedLayer[index].Presentations.Individual.SetSymbol(assignIndex, symbol, AttributeUpdateType.OnlyType);
                            // Here the visibility is read from the active presentation after
                            // SetSymbol has run.
                            if (!selectedLayer[index].Presentations.ActivePresentation.IndividualSymbolsVisible)
                            {
                                customOptionLayers.Add(selectedLayer[index]);
                            }
                        }
                    }

                    // ask if on more layer need to be changed
                    if (customOptionLayers.Count > 0)
                    {
                        // This method has no askForChangeToIndividual parameter, so the question
                        // is asked whenever at least one layer was collected.
                        DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            for (int i = 0; i < customOptionLayers.Count; i++)
                            {
                                // activate individual option
                                customOptionLayers[i].Presentations.Individual.Activate();

                            }
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// tries to apply the given size of symbol to the current selection - via menu
        /// </summary>
        /// <param name="size">the symbol size in points</param>
        internal void ApplySymbolSize(float size)
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // keep track of the layers that need to be switched to a custom presentation
                Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();

                // apply it
                RgSymbol symbol = new RgSymbol();
                // A fresh symbol with only Size set is passed below with OnlySize, so only the
                // size is applied. For example, 12 gives the Point layers a 12-point symbol size.
                symbol.Size = size;

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // get presentation that is used for this layer
                        Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                        // set given symbol
                        if (selectedLayer[index].Layer.Type == LayerType.Point)
                        {
                            // Only Point layers get the size on their individual presentation.
                            selectedLayer[index].Presentations.Individual.SetSymbol(assignIndex, symbol, AttributeUpdateType.OnlySize);
                            if (!selectedLayer[index].Presentations.ActivePresentation.IndividualSymbolsVisible)
                            {
                                customOptionLayers.Add(selectedLayer[index]);
                            }
                        }
                    }

                    // ask if on more layer need to be changed
                    if (customOptionLayers.Count > 0)
                    {
                        // As in ApplySymbolType, the user is always asked when layers were
                        // collected.
                        DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            for (int i = 0; i < customOptionLayers.Count; i++)
                            {
                                // activate individual option
                                customOptionLayers[i].Presentations.Individual.Activate();

                            }
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// tries to apply the given pen style properties to the current selection - regarding more properties e.g. Color, Size, more...
        /// </summary>
        /// <param name="pen">the surface</param>
        internal void ApplyPen(RgPen pen)
        {
            // This delegates with asking enabled.
            ApplyPen(pen, true);
        }


        /// <summary>
        /// tries to apply the given pen style properties to the current selection - regarding more properties e.g. Color, Size, more...
        /// </summary>
        /// <param name="pen">the surface</param>
        /// <param name="askForChangeToIndividual">true while the user should be asked for a change to individual. False if the user should not be asked and should not choose</param>
        internal void ApplyPen(RgPen pen, bool askForChangeToIndividual)
        {
            // A null pen does nothing, not even the textbox reset.
            if (pen == null)
                return;

            Layout layout = GetActiveLayout();
            Map map = GetActiveMap();
            LayoutControl layoutControl = GetActiveLayoutControl();
            // The map is tested before the layout, so when both are active only the map layers
            // change.
            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // keep track of the layers that need to be switched to a custom presentation
                Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // get presentation that is used for this layer
                        Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                        // set given pen
                        if (selectedLayer[index].Layer.Type != LayerType.Point)
                        {
                            // Every layer type except Point gets the whole pen, with All, on its
                            // individual presentation.
                            selectedLayer[index].Presentations.Individual.SetPen(assignIndex, pen, AttributeUpdateType.All);

                            // A layer is collected when its active presentation does not show
                            // individual pens.
                            if (!selectedLayer[index].Presentations.ActivePresentation.IndividualPensVisible)
                            {
                                customOptionLayers.Add(selectedLayer[index]);
                            }
                        }

                    }

                    // ask if on more layer need to be changed
                    if (askForChangeToIndividual && customOptionLayers.Count > 0)
                    {
                        // The question is asked only when asking is enabled and at least one layer
                        // was collected. Yes activates the individual presentation inside the open
                        // transaction.
                        DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            for (int i = 0; i < customOptionLayers.Count; i++)
                            {
                                // activate individual option
                                customOptionLayers[i].Presentations.Individual.Activate();

                            }
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                // In the layout branch the transaction runs on the layout itself, not on
                // layoutControl.ApiLayout as in the font methods.
                layout.StartTransaction("TA_Layout_ChangeElementPen");
                try
                {
                    foreach (int elementKey in layoutControl.SelectedObjectKeys)
                    {
                        LayoutElement element = layoutControl.ActivePage.SearchElement(elementKey);
                        // Only elements that carry a pen (HasPen) are handed the whole pen.
                        if (element != null && element.HasPen)
                        {
                            element.Pen = pen;
                        }
                    }
                }
                catch
                {
                    layout.RollbackTransaction();
                }
                finally
                {
                    layout.CommitTransaction();
                }

            }

            // The reset runs for both branches and also when neither a map nor a layout was
            // active.
            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();

        }

        /// <summary>
        /// tries to apply the given pen style properties to the current selection
        /// </summary>
        /// <param name="pen">the pen</param>
        private void ApplyPenType(RgPen pen)
        {
            // This delegates with asking enabled.
            ApplyPenType(pen, true);
        }


        /// <summary>
        /// tries to apply the given pen style properties to the current selection
        /// </summary>
        /// <param name="pen">the pen</param>
        /// <param name="askForChangeToIndividual">true while the user should be asked for a change to individual. False if the user should not be asked and should not choose</param>
        private void ApplyPenType(RgPen pen, bool askForChangeToIndividual)
        {
            Layout layout = GetActiveLayout();
            Map map = GetActiveMap();
            LayoutControl layoutControl = GetActiveLayoutControl();
            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // keep track of the layers that need to be switched to a custom presentation
                Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // get presentation that is used for this layer
                        Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                        // set given pen
                        if (selectedLayer[index].Layer.Type != LayerType.Line)
                        {
                            // Here every layer type other than Line gets the pen type, with
                            // OnlyType.
                            selectedLayer[index].Presentations.Individual.SetPen(assignIndex, pen, AttributeUpdateType.OnlyType);

                            // Visibility is read after SetPen, from the active presentation of the
                            // layer.
                            if (!selectedLayer[index].Presentations.ActivePresentation.IndividualPensVisible)
                            {
                                customOptionLayers.Add(selectedLayer[index]);
                            }
                        }

                    }

                    // ask if on more layer need to be changed
                    if (askForChangeToIndividual && customOptionLayers.Count > 0)
                    {
                        // This is the same optional question as in ApplyPen; it runs before the
                        // commit.
                        DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            for (int i = 0; i < customOptionLayers.Count; i++)
                            {
                                // activate individual option
                                customOptionLayers[i].Presentations.Individual.Activate();

                            }
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                // The layout elements' pen styles change inside one layout transaction.
                layout.StartTransaction("TA_Layout_ChangeElementPen");
                try
                {
                    foreach (int elementKey in layoutControl.SelectedObjectKeys)
                    {
                        LayoutElement element = layoutControl.ActivePage.SearchElement(elementKey);
                        if (element != null)
                        {
                            // keep pen size and color
                            element.SetPenStyle(pen);
                        }
                    }
                }
                catch
                {
                    layout.RollbackTransaction();
                }
                finally
                {
                    layout.CommitTransaction();
                }
            }

            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }

        /// <summary>
        /// tries to apply the given pen size to the current selection
        /// </summary>
        /// <param name="size">the new size</param>
        internal void ApplyPenSize(float size)
        {
            // This is the internal entry point; the two-parameter overload is private and is
            // called here with asking enabled.
            ApplyPenSize(size, true);
        }


        /// <summary>
        /// tries to apply the given pen size to the current selection
        /// </summary>
        /// <param name="size">the new size</param>
        /// <param name="askForChangeToIndividual">true while the user should be asked for a change to individual. False if the user should not be asked and should not choose</param>
        private void ApplyPenSize(float size, bool askForChangeToIndividual)
        {
            Layout layout = GetActiveLayout();
            Map map = GetActiveMap();
            LayoutControl layoutControl = GetActiveLayoutControl();
            if (map != null)
            {
                MapLayer[] selectedLayer = getMapLayersToApplyAttributes();
                if (selectedLayer == null)
                    return;

                // keep track of the layers that need to be switched to a custom presentation
                Collection<MapLayer> customOptionLayers = new Collection<MapLayer>();

                // apply it
                RgPen pen = new RgPen();
                // A fresh pen with only Size set is passed below with OnlySize. For example, 2
                // gives every non-Point layer a pen size of 2 while its pen type is untouched.
                pen.Size = size;

                map.Layout.StartTransaction("TA_MapLayer_FormatObject");
                try
                {
                    for (int index = 0; index < selectedLayer.Length; index++)
                    {
                        int assignIndex = this.GetAssignIndex(selectedLayer[index].Layer);

                        // get presentation that is used for this layer
                        Presentation preses = selectedLayer[index].Presentations.ActivePresentation;

                        // set given size
                        if (selectedLayer[index].Layer.Type != LayerType.Point)
                        {
                            // This uses the same filter as ApplyPen: all layer types except Point.
                            selectedLayer[index].Presentations.Individual.SetPen(assignIndex, pen, AttributeUpdateType.OnlySize);

                            if (!selectedLayer[index].Presentations.ActivePresentation.IndividualPensVisible)
                            {
                                customOptionLayers.Add(selectedLayer[index]);
                            }
                        }

                    }

                    // ask if on more layer need to be changed
                    if (askForChangeToIndividual && customOptionLayers.Count > 0)
                    {
                        // The question is asked only when asking is enabled and at least one layer
                        // was collected.
                        DialogResult result = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            for (int i = 0; i < customOptionLayers.Count; i++)
                            {
                                // activate individual option
                                customOptionLayers[i].Presentations.Individual.Activate();

                            }
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
            else if (layout != null)
            {
                layout.StartTransaction("TA_Layout_ChangeElementPen");
                try
                {
                    foreach (int elementKey in layoutControl.SelectedObjectKeys)
                    {
                        LayoutElement element = layoutControl.ActivePage.SearchElement(elementKey);
                        if (element != null)
                        {
                            // Layout elements get the size through SetPenSize; they are tested
                            // only for null, not for HasPen.
                            element.SetPenSize(size);
                        }
                    }
                }
                catch
                {
                    layout.RollbackTransaction();
                }
                finally
                {
                    layout.CommitTransaction();
                }
            }

            // The textbox reset closes both branches, as in ApplyPen and ApplyPenType.
            if (layoutControl != null)
                layoutControl.ResetEditModeTextbox();
        }
        #endregion
    }
}
