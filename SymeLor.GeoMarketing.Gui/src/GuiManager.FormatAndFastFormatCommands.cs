/*
 * Implements the GUI manager's layout alignment, distribution, draw-order and resize commands,
 * plus its quick-format commands. Each layout command reads the selected element keys from the
 * active layout control and resolves each key to an element of the active page through
 * GetElementIndex. It then changes rectangles or draw positions inside one named transaction, so
 * the whole command is one step in the undo list. Font-size, symbol and pen commands pick their
 * target by priority: the active map's layers first, then the selected elements of an active
 * layout, then, for fonts only, the selected columns of the active layer table. The font family,
 * heading level, size, style, effect, pen and symbol commands pass their value to shared Apply
 * helpers. Palette loading reads a user-chosen file and then reinitialises the palette.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Collections;
using System.Collections.ObjectModel;

using Infragistics.Win.UltraWinToolbars;

using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class GuiManager : IGuiManager , IGuiContext
	{

		#region Thema Layout
		#region Ausrichtung

		#region AlignHorizontal
		//g4bud
		internal void mcFormatArrangeVertical()
		{
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			Page page = layoutControl != null ? layoutControl.ActivePage : null;

			if (layoutControl != null && page != null)
			{
				// Keys identify elements independently of draw order; GetElementIndex turns each
				// key into the element's current index on the page.
				Collection<int> cl = layoutControl.SelectedObjectKeys;

				// Distribution needs at least three elements, because the lowest and the highest
				// keep their place and only those between them move.
				if (cl != null && cl.Count > 2)
				{
					// Rectangles here have Top above Bottom (Top = Bottom + AbsHeight). miV
					// collects the lowest bottom edge and maV the highest top edge. Their span
					// minus the summed heights is the free space to share out.
					int miV = int.MaxValue, maV = int.MinValue;
					int sumHeight = 0;
					int[] keys = new int[cl.Count];
					LayoutElement[] elements = new LayoutElement[cl.Count];

					for (int i = 0; i < cl.Count; i++)
					{
						int key = cl[i];
						LayoutElement element = page.Element(page.GetElementIndex(key));
						// The sort key is the element's vertical centre, so elements are ordered
						// bottom to top by their middle rather than by an edge.
						int el_v = element.Rectangle.Bottom + element.Rectangle.AbsHeight / 2;
						if (element.Rectangle.Bottom < miV) miV = element.Rectangle.Bottom;
						if (element.Rectangle.Top > maV) maV = element.Rectangle.Top;
						sumHeight += element.Rectangle.AbsHeight;

						keys[i] = el_v;
						elements[i] = element;
					}
					// This is the equal gap between neighbours, and integer division truncates it.
					// Example: bottoms 0, 15 and 50 with heights 10, 10 and 20 give miV 0, maV 70
					// and sumHeight 40, so insr = (70 - 0 - 40) / 2 = 15.
					int insr = (maV - miV - sumHeight) / (cl.Count - 1);
					// Sorts keys and elements together, so each element stays paired with its own
					// centre.
					Array.Sort<int, LayoutElement>(keys, elements);
					// Any exception rolls the transaction back without reporting it, and the
					// finally block then calls CommitTransaction in every case, including after a
					// rollback. The same pattern recurs in the other alignment and resize
					// commands.
					try
					{
						page.Layout.StartTransaction("TA_FormatArrangeVertical");
						// Stacking starts at the top of the lowest element. In the example, the
						// middle element gets Bottom 10 + 15 = 25 and Top 35, which leaves exactly
						// 15 below the top element at 50.
						int le_v = elements[0].Rectangle.Top;
						// The loop bounds exclude the first and last sorted elements, which anchor
						// the distribution.
						for (int i = 1; i < elements.Length - 1; i++)
						{
							// Tables and tables of contents that run over more than one page stay
							// where they are. le_v is not advanced for them, so the next element
							// stacks on the element before the skipped one.
							if (elements[i].Type == RgLayoutElementType.Table && ((TableElement)elements[i]).PageCount > 1)
								continue;
							else
								if (elements[i].Type == RgLayoutElementType.TableOfContents && ((TOCElement)elements[i]).PageCount > 1)
									continue;
							LayoutElement element = elements[i];
							// A new rectangle built from the current one is edited and then
							// assigned back as a whole.
							RECTANGLE elementRect = new RECTANGLE(element.Rectangle);
							elementRect.Bottom = le_v + insr;
							elementRect.Top = elementRect.Bottom + element.Rectangle.AbsHeight;
							le_v = elementRect.Top;
							element.Rectangle = elementRect;
						}
					}
					catch
					{
						page.Layout.RollbackTransaction();
					}
					finally
					{
						page.Layout.CommitTransaction();
					}
				}
			}
		}

		//hbe 12
		internal void mcFormatCenterHorizontal()
		{
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			Page page = layoutControl != null ? layoutControl.ActivePage : null;

			if (layoutControl != null && page != null)
			{
				Collection<int> cl = layoutControl.SelectedObjectKeys;
				if (cl != null && cl.Count > 0)
                {
                    // This is the horizontal centre of the page section. Each element keeps its
                    // width and is placed with its middle here. Example: section width 200 and
                    // element width 50 give Left 75 and Right 125. Every selected element is
                    // moved, including multi-page tables.
                    int l = layoutControl.ActivePage.Section.Width / 2;

					try
					{
						page.Layout.StartTransaction("TA_FormatCenterHorizontal");

						foreach (int key in cl)
						{
							LayoutElement element = page.Element(page.GetElementIndex(key));
							RECTANGLE elementRect = new RECTANGLE(element.Rectangle);
							elementRect.Left = l - element.Rectangle.AbsWidth / 2;
							elementRect.Right = elementRect.Left + element.Rectangle.AbsWidth;
							element.Rectangle = elementRect;
						}
					}
					catch
					{ page.Layout.RollbackTransaction(); }
					finally
					{ page.Layout.CommitTransaction(); }
				}
			}
		}
		#endregion

		#region AlignVertical
		//vbe 12
		internal void mcFormatCenterVertical()
		{
			LayoutControl layoutControl = this.GetActiveLayoutControl();
			Page page = layoutControl != null ? layoutControl.ActivePage : null;

			if (layoutControl != null && page != null)
			{
				Collection<int> elementsCollection = layoutControl.SelectedObjectKeys;
				if (elementsCollection != null && elementsCollection.Count > 0)
                {
                    // This is the vertical centre of the section. With section height 300 and an
                    // element of height 40, Bottom becomes 130 and Top 170.
                    int lh = layoutControl.ActivePage.Section.Height / 2;

					try
					{
						page.Layout.StartTransaction("TA_FormatCenterVertical");

						foreach (int key in elementsCollection)
						{
							LayoutElement element = page.Element(page.GetElementIndex(key));

							// Multi-page tables and tables of contents are skipped. Their page
							// count is read from the internal layout element here, not from the
							// PageCount property that the distribution command uses.
							if (element.Type != RgLayoutElementType.Table || ((ITableElement)element.InternalLayoutElement).GetPages().Length <= 1)
							{
								if (element.Type != RgLayoutElementType.TableOfContents || ((ITOCElement)element.InternalLayoutElement).GetPages().Length <= 1)
								{
									RECTANGLE elementRect = new RECTANGLE(element.Rectangle);
									elementRect.Bottom = lh - element.Rectangle.AbsHeight / 2;
									elementRect.Top = elementRect.Bottom + element.Rectangle.AbsHeight;
									element.Rectangle = elementRect;
								}
							}
						}
					}
					catch
					{ page.Layout.RollbackTransaction(); }
					finally
					{ page.Layout.CommitTransaction(); }
				}
			}
		}
		#endregion

		#endregion

		#region Anordnung

		#region Order
		//hwa 1
		internal void mcFormatOrderOneDown()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			// Draw order is the element index on the active page, and this command moves each
			// selected element one index toward 0.
			if (layout_control != null && layout_control.SelectedObjectKeys.Count > 0)
			{
				ArrayList moving_indices = new ArrayList();
				for (int i = 0; i < layout_control.SelectedObjectKeys.Count; i++)
				{
					moving_indices.Add(layout_control.ActivePage.GetElementIndex(layout_control.SelectedObjectKeys[i]));
				}
				// Sorting ascending puts any run already packed at the bottom at the front of the
				// list.
				moving_indices.Sort();

				int j;
				// Drops selected elements already packed at positions 0, 1, 2 and so on, because
				// they cannot move further down. Example: indices [0, 1, 3, 5] become [3, 5].
				for (j = 0; moving_indices.Count > 0 && (int)moving_indices[0] == j; j++)
					moving_indices.RemoveAt(0);

				// The transaction is opened before the try block, so a failure while opening it
				// reaches neither the rollback nor the commit.
				layout_control.ApiLayout.StartTransaction("TA_Layout_ChangeDrawOrder");
                
				try
				{
					// The list is processed in ascending order. For adjacent selections such as
					// [3, 4], element 3 moves to 2 and then element 4 moves to 3, so the block
					// moves down together and keeps its internal order.
					for (int i = 0; i < moving_indices.Count; i++)
					     layout_control.ActivePage.SetElementPosition((int)moving_indices[i], (int)moving_indices[i] - 1);
				}
				catch (Exception ex)
				{ 
					layout_control.ApiLayout.RollbackTransaction();
					GuiTools.HandleUnexpectedException(this, ex);
				}
				finally
				{ 
					layout_control.ApiLayout.CommitTransaction();
				}
			}
		}

        //hwa 2
		internal void mcFormatOrderOneUp()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			if (layout_control != null && layout_control.SelectedObjectKeys.Count > 0)
			{
				ArrayList moving_indices = new ArrayList();
				for (int i = 0; i < layout_control.SelectedObjectKeys.Count; i++)
				{
					moving_indices.Add(layout_control.ActivePage.GetElementIndex(layout_control.SelectedObjectKeys[i]));
				}
				moving_indices.Sort();

				int j;
				// Drops the run already packed at the top: ElementCount - 1, ElementCount - 2 and
				// so on. Example: with 6 elements, [1, 4, 5] becomes [1].
				for (j = 1; moving_indices.Count > 0 && (int)moving_indices[moving_indices.Count - 1] == layout_control.ActivePage.ElementCount - j; j++)
					moving_indices.RemoveAt(moving_indices.Count - 1);

				layout_control.ApiLayout.StartTransaction("TA_Layout_ChangeDrawOrder");
                
				try
				{
					// Works in descending order, so moving one element up does not change the
					// indices of the lower selected elements still waiting to move.
					for (int i = moving_indices.Count - 1; i >= 0; i--)
					     layout_control.ActivePage.SetElementPosition((int)moving_indices[i], (int)moving_indices[i] + 1);
				}
				catch (Exception ex)
				{ 
					layout_control.ApiLayout.RollbackTransaction();
					GuiTools.HandleUnexpectedException(this, ex);
				}
				finally
				{ 
					layout_control.ApiLayout.CommitTransaction();
				}
			}
		}

        //hwa 3
		internal void mcFormatOrderToBack()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			if (layout_control != null && layout_control.SelectedObjectKeys.Count > 0)
			{
				ArrayList moving_indices = new ArrayList();
				for (int i = 0; i < layout_control.SelectedObjectKeys.Count; i++)
				{
					moving_indices.Add(layout_control.ActivePage.GetElementIndex(layout_control.SelectedObjectKeys[i]));
				}
				// Ascending order keeps the selection's relative order: the lowest selected
				// element goes to 0, the next to 1, and so on.
				moving_indices.Sort();

                int j = 0;
				layout_control.ApiLayout.StartTransaction("TA_Layout_ChangeDrawOrder");

				try
				{
					// Moving an element down shifts only the elements below its old index, so the
					// higher indices still in the list remain valid. Example: [2, 5] puts 2 at 0,
					// then 5 at 1.
					for (int i = 0; i < moving_indices.Count; i++)
					{
						layout_control.ActivePage.SetElementPosition((int)moving_indices[i], j);
						j++;
					}
				}
				catch (Exception ex)
				{ 
					layout_control.ApiLayout.RollbackTransaction();
					GuiTools.HandleUnexpectedException(this, ex);
				}
				finally
				{ 
					layout_control.ApiLayout.CommitTransaction();
				}
			}
		}

        //hwa 4
		internal void mcFormatOrderToFront()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			if (layout_control != null && layout_control.SelectedObjectKeys.Count > 0)
			{
				ArrayList moving_indices = new ArrayList();
				for (int i = 0; i < layout_control.SelectedObjectKeys.Count; i++)
				{
					moving_indices.Add(layout_control.ActivePage.GetElementIndex(layout_control.SelectedObjectKeys[i]));
				}
				moving_indices.Sort();

                // The front is the last index, and elements are placed from the highest down so
                // the topmost selected element stays on top. Example with 8 elements and [1, 4]: 4
                // goes to 7, then 1 goes to 6.
                int j = layout_control.ActivePage.ElementCount - 1;
				layout_control.ApiLayout.StartTransaction("TA_Layout_ChangeDrawOrder");
                
				try
				{
					for (int i = moving_indices.Count - 1; i >= 0; i--)
					{
						layout_control.ActivePage.SetElementPosition((int)moving_indices[i], j);
						j--;
					}
				}
				catch (Exception ex)
				{ 
					layout_control.ApiLayout.RollbackTransaction();
					GuiTools.HandleUnexpectedException(this, ex);
				}
				finally
				{ 
					layout_control.ApiLayout.CommitTransaction();
				}
			}
		}
		#endregion

		#region Resize
		//sbo 4 - Größe Breite/Höhe angleichen
		internal void mcFormatSizeBoth()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			Page page = layout_control != null ? layout_control.ActivePage : null;
			if (layout_control != null && page != null)
			{
				Collection<int> cl = layout_control.SelectedObjectKeys;
				if (cl != null && cl.Count > 0)
				{
					// The reference is the last key in the selection, whatever the variable's name
					// says. Its width and height become the target for every selected element.
					LayoutElement firstSelectedElement = page.Element(page.GetElementIndex(cl[cl.Count -1]));
					int w = firstSelectedElement.Rectangle.AbsWidth;
					
					int h = firstSelectedElement.Rectangle.AbsHeight;

					// For tables and tables of contents, the height comes from GetRectangle for
					// the active page instead of from Rectangle.
					if (firstSelectedElement.Type == RgLayoutElementType.Table)
						h = ((TableElement)firstSelectedElement).GetRectangle(layout_control.ActivePage).AbsHeight;
					else if (firstSelectedElement.Type == RgLayoutElementType.TableOfContents)
						h = ((TOCElement)firstSelectedElement).GetRectangle(layout_control.ActivePage).AbsHeight;
                    
					try
					{
						page.Layout.StartTransaction("TA_FormatSizeBoth");
						foreach (int key in cl)
						{
							LayoutElement element = page.Element(page.GetElementIndex(key));
							RECTANGLE elementRect = new RECTANGLE(element.Rectangle);

							// Tables and tables of contents receive only the new width; their
							// height stays.
							if (element.Type != RgLayoutElementType.Table && element.Type != RgLayoutElementType.TableOfContents)
							{
								//Oben anpassen
								elementRect.Top = elementRect.Bottom + h;
								// The new top may not rise above the section height minus the
								// header margin. If it would, the element moves down and keeps
								// height h. Example: section height 300, margin 20, Bottom 250 and
								// h 60 give Top 310, which is clamped to 280 with Bottom 220.
								if (elementRect.Top > layout_control.ActivePage.Section.Height - layout_control.ActivePage.Section.HeaderMargin)
								{
									elementRect.Top = layout_control.ActivePage.Section.Height - layout_control.ActivePage.Section.HeaderMargin;
									elementRect.Bottom = elementRect.Top - h;
								}
							}
                            
							//Rechts anpassen
							elementRect.Right = elementRect.Left + w;
							// The right edge follows the same rule against the section width: the
							// element shifts left and keeps width w.
							if (elementRect.Right > layout_control.ActivePage.Section.Width)
							{
								elementRect.Right = layout_control.ActivePage.Section.Width;
								elementRect.Left = elementRect.Right - w;
							}

							element.Rectangle = elementRect;
						}
					}
					catch
					{ page.Layout.RollbackTransaction(); }
					finally
					{ page.Layout.CommitTransaction(); }
				}
			}
		}

		//sbo 5 - Höhe anpassen	
		internal void mcFormatSizeHeight()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			Page page = layout_control != null ? layout_control.ActivePage : null;
			if (layout_control != null && page != null)
			{
				Collection<int> cl = layout_control.SelectedObjectKeys;
				if (cl != null && cl.Count > 0)
				{
					// The reference is again the last selected key, and tables use their page
					// rectangle height.
					LayoutElement firstSelected = page.Element(page.GetElementIndex(cl[cl.Count - 1]));

					int h = firstSelected.Rectangle.AbsHeight;

					if (firstSelected.Type == RgLayoutElementType.Table)
						h = ((TableElement)firstSelected).GetRectangle(layout_control.ActivePage).AbsHeight;
					else if (firstSelected.Type == RgLayoutElementType.TableOfContents)
						h = ((TOCElement)firstSelected).GetRectangle(layout_control.ActivePage).AbsHeight;
                    
					try
					{
						page.Layout.StartTransaction("TA_FormatSizeHeight");
						foreach (int key in cl)
						{
							LayoutElement element = page.Element(page.GetElementIndex(key));

							// Tables and tables of contents are left unchanged by this command.
							if (element.Type != RgLayoutElementType.Table && element.Type != RgLayoutElementType.TableOfContents)
							{
								RECTANGLE elementRect = new RECTANGLE(element.Rectangle);
								//Oben anpassen
								elementRect.Top = elementRect.Bottom + h;
								if (elementRect.Top > layout_control.ActivePage.Section.Height - layout_control.ActivePage.Section.HeaderMargin)
								{
									elementRect.Top = layout_control.ActivePage.Section.Height - layout_control.ActivePage.Section.HeaderMargin;
									elementRect.Bottom = elementRect.Top - h;
								}

								element.Rectangle = elementRect;
							}
						}

					}
					catch
					{ page.Layout.RollbackTransaction(); }
					finally
					{ page.Layout.CommitTransaction(); }
				}
			}

		}
     
		//sbo 6 - Breite anpassen	
		internal void mcFormatSizeWidth()
		{
			LayoutControl layout_control = this.GetActiveLayoutControl();
			Page page = layout_control != null ? layout_control.ActivePage : null;
			if (layout_control != null && page != null)
			{
				Collection<int> cl = layout_control.SelectedObjectKeys;
				if (cl != null && cl.Count > 0)
				{
					// Width comes from the last selected element's Rectangle, with no table
					// special case. Unlike the combined command, this one does not clamp the right
					// edge to the section width, and it resizes tables as well.
					int w = page.Element(page.GetElementIndex(cl[cl.Count - 1])).Rectangle.AbsWidth;

					try
					{
						page.Layout.StartTransaction("TA_FormatSizeWidth");
						foreach (int key in cl)
						{
							LayoutElement element = page.Element(page.GetElementIndex(key));
							RECTANGLE elementRect = new RECTANGLE(element.Rectangle);
							elementRect.Right = elementRect.Left + w;
							element.Rectangle = elementRect;
						}
					}
					catch
					{ page.Layout.RollbackTransaction(); }
					finally
					{ page.Layout.CommitTransaction(); }
				}
			}
		}
		#endregion
        
		#endregion
		#endregion



		#region Schnellformatvorlage
		#region Map

		#region FontFamily
		/// <summary>
		/// Schriftart anwenden
		/// </summary>
	    /// <param name="fontFamilyName"></param>
		internal void mcFastFormatFontFamily(string		 fontFamilyName)
		{
	        // Forwards to ApplyFontFamily, which holds the per-target logic.
	        ApplyFontFamily(fontFamilyName);
		}
        #endregion

        #region Paragraph Category
		/// <summary>
		/// Überschriftsebene anwenden
		/// </summary>
	    /// <param name="headingLevel"></param>
        private void mcFastFormatParagraphStyle(TextElementCategory       headingLevel)
		{
		    ApplyHeadingLevel(headingLevel);
		}
		#endregion

        #region FontSize
		/// <summary>
		/// Schriftgröße anwenden bzw. erhöhen / verringern
		/// </summary>
	    /// <param name="fontsize"></param>
		internal void mcFastFormatFontSize(float           fontsize)
		{
		    ApplyFontSize(fontsize);
		}	

		/// <summary>
		/// Only the first matching target is changed: the active map, otherwise the selected
		/// elements of an active layout, otherwise the selected columns of the active layer table.
		/// </summary>
		private void mcFastFormatFontSmaller()
		{
			Map map = this.GetActiveMap();
			Layer layer = this.GetActiveLayerTable();
			//falls eine Karte selektiert ist
			if (map != null)
			{
                // Returns before any transaction is opened when there are no map layers to format.
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
                    for (int i = 0; i < maplayers.Length; i++)
                    {
                        // GetAssignIndex supplies the index passed to ScaleLabelFont for this
                        // layer; background layers are skipped.
                        int index = GetAssignIndex(maplayers[i].Layer);
                        if (maplayers[i].Layer.Type != LayerType.Background)
                            maplayers[i].ScaleLabelFont(index, 0.9f);
                    }
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}
			//falls ein Layout aktiv ist
			else if (GetActiveLayout() != null)
				ScaleSelectedElementFonts(0.9f);
			//falls eine Tabelle selektiert ist
			else if (layer != null)
			{
				LayerTableControl ltc = this.GetLayerTableControl(layer);
				int[] columnindices = ltc.GetSelectedColumnIndices();
				// This branch has no try block: column fonts are replaced one by one and then
				// committed, with no rollback path.
				layer.StartTransaction("TA_Column_ChangeProps");
				for (int i = 0; i < columnindices.Length; i++)
				{
					Font tempFont1 = layer.Columns[columnindices[i]].TableFont;
					// A new Font is built with the same family and style and a size multiplied by
					// 0.90, so 10 pt becomes 9 pt.
					layer.Columns[columnindices[i]].TableFont = new Font(tempFont1.FontFamily.Name, tempFont1.Size * 0.90f, tempFont1.Style);
				}
				layer.CommitTransaction();
			}
		}
	    
		/// <summary>
		/// Scales the fonts of the selected elements of the active layout by the factor, in one
		/// step of the undo list.
		/// </summary>
		private void ScaleSelectedElementFonts(float factor)
		{
			// Does nothing when no layout control is active or nothing is selected, and then opens
			// no transaction.
			LayoutControl layoutControl = GetActiveLayoutControl();
			if (layoutControl == null || layoutControl.SelectedObjectKeys.Count == 0)
				return;
			layoutControl.ApiLayout.StartTransaction("TA_TextElement_ChangeFont");
			try
			{
				foreach (int key in layoutControl.SelectedObjectKeys)
				{
					// Keys that no longer resolve to an element, and elements without a font, are
					// passed over.
					LayoutElement element = layoutControl.ActivePage.SearchElement(key);
					if (element != null && element.HasFont)
						element.SetFontSize(element.Font.Size * factor);
				}
			}
			catch
			{ layoutControl.ApiLayout.RollbackTransaction(); }
			finally
			{ layoutControl.ApiLayout.CommitTransaction(); }
		}

		private void mcFastFormatFontHalo(string toolKey)
        {
            // The effect is applied or removed according to the checked state of the clicked
            // toolbar button; a plain button applies it.
            StateButtonTool tool = Toolbar.UltraToolbarsManager.Tools[toolKey] as StateButtonTool;
            ApplyFontEffect(RegioFontEffect.Halo, tool == null || tool.Checked);
        }
		private void mcFastFormatFontRectangle(string toolKey)
        {
            StateButtonTool tool = Toolbar.UltraToolbarsManager.Tools[toolKey] as StateButtonTool;
            // Uses the same checked-state rule as the halo command, here for the rectangle effect.
            ApplyFontEffect(RegioFontEffect.Rectangle, tool == null || tool.Checked);
	    }

        #region FontStyle
		private void mcFastFormatFontItalic()
        {
            // The checked state of the italic toolbar button decides whether italic is set or
            // cleared.
            ApplyFontStyle(System.Drawing.FontStyle.Italic, ((StateButtonTool)Toolbar.UltraToolbarsManager.Tools["FastFormatFontItalic"]).Checked);
		}

        private void mcFastFormatFontBold()
        {
            ApplyFontStyle(System.Drawing.FontStyle.Bold, ((StateButtonTool)Toolbar.UltraToolbarsManager.Tools["FastFormatFontBold"]).Checked);
		}
		#endregion

		private void mcFastFormatFontBigger()
		{
			Map map = this.GetActiveMap();
			Layer layer = this.GetActiveLayerTable();
			//falls eine Karte selektiert ist
			if (map != null)
			{
                // Map labels and layout fonts grow by 1.111111111, which is 1 / 0.9. One smaller
                // step followed by one bigger step therefore returns to about the start: 10 × 0.9
                // = 9, and 9 × 1.111 ≈ 10.
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
                    for (int i = 0; i < maplayers.Length; i++)
				    {
				        int index = GetAssignIndex(maplayers[i].Layer);
                        if (maplayers[i].Layer.Type != LayerType.Background)
                            maplayers[i].ScaleLabelFont(index, 1.111111111f);
				    }
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}
			//falls ein Layout aktiv ist
			else if (GetActiveLayout() != null)
				ScaleSelectedElementFonts(1.111111111f);
			//falls eine Tabelle selektiert ist
			else if (layer != null)
			{
				LayerTableControl ltc = this.GetLayerTableControl(layer);
				int[] columnindices = ltc.GetSelectedColumnIndices();
				layer.StartTransaction("TA_Column_ChangeProps");
				for (int i = 0; i < columnindices.Length; i++)
				{
					Font tempFont1 = layer.Columns[columnindices[i]].TableFont;
					// Table column fonts grow by 1.10 instead, so a 9 pt column font from one
					// smaller step becomes 9.9 pt rather than 10.
					layer.Columns[columnindices[i]].TableFont = new Font(tempFont1.FontFamily.Name, tempFont1.Size * 1.10f, tempFont1.Style);
				}
				layer.CommitTransaction();
				
			}
		}
		#endregion

		#region symbolgröße
		/// <summary>
		/// Only the active map is handled; without one, the command does nothing.
		/// </summary>
		private void mcFastFormatSymbolSmaller()
		{
			Map map = this.GetActiveMap();
			if (map != null)
			{
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				// Collects the scaled point layers whose active presentation is not Bordered, so
				// the user can be asked afterwards about switching them to their individual
				// presentation.
				Collection<MapLayer> coll = new Collection<MapLayer>();

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
					for (int i = 0; i < maplayers.Length; i++)
					{
                        int index = GetAssignIndex(maplayers[i].Layer);
                        // The active presentation is read before ScaleSymbols runs on the layer.
                        Presentation prearr = maplayers[i].Presentations.ActivePresentation;
						// Symbols are scaled only on standard point layers; every other layer type
						// is skipped.
						if (maplayers[i].Layer.Type == LayerType.StandardPoint)
						{
							maplayers[i].ScaleSymbols(index, 0.9f);
							if (prearr.Type != LayerPresentationType.Bordered)
								coll.Add(maplayers[i]);
						}
					}
					if (coll.Count > 0)
					{
						// The question is asked inside the open transaction, so the presentation
						// switch joins the scaling in one undo step. Any answer other than Yes
						// leaves the presentations as they are.
						DialogResult dr = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
						if (dr == DialogResult.Yes)
							for (int i = 0; i < coll.Count; i++)
								coll[i].Presentations.Individual.Activate();
					}
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}	
		}
		private void mcFastFormatSymbolBigger()
		{
			Map map = this.GetActiveMap();
			
			if (map != null)
			{
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				Collection<MapLayer> coll = new Collection<MapLayer>();

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
					for (int i = 0; i < maplayers.Length; i++)
					{
                        int index = GetAssignIndex(maplayers[i].Layer);
                        Presentation prearr = maplayers[i].Presentations.ActivePresentation;
						if (maplayers[i].Layer.Type == LayerType.StandardPoint)
						{
							// 1.11111111 reverses the 0.9 step of the smaller command.
							maplayers[i].ScaleSymbols(index, 1.11111111f);
							if (prearr.Type != LayerPresentationType.Bordered)
								coll.Add(maplayers[i]);
						}
					}
					if (coll.Count > 0)
					{
						DialogResult dr = MessageBox.Show(null, StringTable.Get("FormatAskForIndividual"), StringTable.Get("FormatAskForIndividualHeader"), MessageBoxButtons.YesNo);
						if (dr == DialogResult.Yes)
							for (int i = 0; i < coll.Count; i++)
								coll[i].Presentations.Individual.Activate();
					}
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}	
		}
		#endregion
        
		#region linienstärke
		/// <summary>
		/// Only the active map is handled; without one, the command does nothing.
		/// </summary>
		private void mcFastFormatPenSmaller()
		{
			Map map = this.GetActiveMap();
			if (map != null)
			{
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
					for (int i = 0; i < maplayers.Length; i++)
					{
						int index = GetAssignIndex(maplayers[i].Layer);
                        Presentation prearr = maplayers[i].Presentations.ActivePresentation;
						// Pens are scaled only on line and area layers.
						if(maplayers[i].Layer.Type == LayerType.Line || maplayers[i].Layer.Type == LayerType.Area)
							maplayers[i].ScalePens(index, 0.9f);
					}
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}
		}
		private void mcFastFormatPenBigger()
		{
			Map map = this.GetActiveMap();
			if (map != null)
			{
                MapLayer[] maplayers = this.getMapLayersToApplyAttributes();
                if (maplayers == null)
                        return;

				map.Layout.StartTransaction("TA_MapLayer_FormatObject");
				try
				{
					for (int i = 0; i < maplayers.Length; i++)
					{
						int index = GetAssignIndex(maplayers[i].Layer);
                        Presentation prearr = maplayers[i].Presentations.ActivePresentation;
						if(maplayers[i].Layer.Type == LayerType.Line || maplayers[i].Layer.Type == LayerType.Area)
							maplayers[i].ScalePens(index, 1.11111111f);
					}
				}
				catch
				{ map.Layout.RollbackTransaction(); }
				finally
				{ map.Layout.CommitTransaction(); }
			}
		}
		#endregion


		#region stift/symbol austausch
		internal void mcFastFormatPen(RgPen pen)
		{
			ApplyPen(pen);
		}
		internal void mcFastFormatSymbol(RgSymbol symbol)
		{
			ApplySymbol(symbol);
		}
		#endregion		

		#endregion
		#region Palette
		internal void mcPaletteLoad()
		{
			// The using block disposes the dialog once it has closed.
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = StringTable.Get("DlgFilter_Palettes");
                dialog.InitialDirectory = ApiTools.GetDefaultPaletteDirectory();
				dialog.Title = StringTable.Get("DlgCaption_OpenPalette");

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// Loads through the shared PaletteManager instance, then reinitialises the
					// palette so the GUI shows the loaded file. Cancelling the dialog changes
					// nothing.
					PaletteManager.GetManager().LoadPalette(dialog.FileName);
					ReinitPalette();
				}
			}
		}
		#endregion
		#endregion
    }
}
