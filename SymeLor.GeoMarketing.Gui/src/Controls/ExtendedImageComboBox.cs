/*
 * A drop-down-list combo box that paints both its closed face and the entries of its open list,
 * showing each entry as an icon, a main line and an optional grey second line. OnPaint draws a
 * push-button background, then the arrow image and the selected entry; OnDrawItem draws each entry
 * of the open list. Which background OnPaint uses depends on whether the pointer is over the
 * control and whether the left button is held. Both paint methods shorten text through
 * GetDrawString and cast every item to ExtendedImageComboBoxItem, so only that type may be added.
 * Selection changes and mouse entry trigger the repaints that keep the face current.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    internal class ExtendedImageComboBox : ComboBox
    {
        #region Constructors
        /// <summary>
        /// ItemHeight 34 leaves room for two text lines, drawn at offsets 3 and 17 in the list.
        /// DropDownList removes the edit box, so OnPaint draws the whole closed face itself.
        /// </summary>
        public ExtendedImageComboBox()
        {
            // These style options let us paint the items ourselves.
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            ItemHeight = 34;

            // This rest we need to work fine with Visual Styles set on the program.
            if (VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS && Application.RenderWithVisualStyles)
            {
                // UserPaint is what makes WinForms route the closed control's painting through
                // OnPaint, and it is set only while visual styles render. Any exception from
                // SetStyle is swallowed, so the control keeps whatever styles were set before the
                // failure.
                try
                {
                    SetStyle(ControlStyles.UserPaint, true);
                    SetStyle(ControlStyles.ResizeRedraw, true);
                    SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                    SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                }
                catch { }
            }
        }
        #endregion

        #region Private or Protected Members

        /// <summary>
        /// Refresh repaints at once, because the selected entry's icon and text on the face are
        /// drawn by OnPaint and not by the base control.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // MousePosition is in screen coordinates. Converting it to client coordinates lets the
            // next test treat only points from (0,0) up to (Width-1, Height-1) as inside, so a
            // point at (-3, 5) counts as outside.
            Point pToClient = PointToClient(MousePosition);
            Rectangle rcBounds = e.ClipRectangle;

            // Either fill full background using Visual Styles Button renderer
            // or when VSs are not enable use default method.
            if ((pToClient.X >= 0 && pToClient.Y >= 0) && (pToClient.X < Width && pToClient.Y < Height))
            {
                if (VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS && Application.RenderWithVisualStyles)
                {
                    // Holding the left button over the control selects the Pressed look, and
                    // otherwise the Hot look is used. The VisualStyleRenderer constructor throws
                    // when the current theme lacks the element, and each catch then falls back to
                    // base.OnPaint.
                    if (MouseButtons == MouseButtons.Left)
                    {
                        try
                        {
                            VisualStyleRenderer rndPressed = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Pressed);
                            // The pressed state paints the whole control, as the others do.
                            rcBounds = new Rectangle(0, 0, Width, Height);
                            rndPressed.DrawBackground(e.Graphics, new Rectangle(0, 0, Width, Height));
                        }
                        catch { base.OnPaint(e); }
                    }
                    else
                    {
                        try
                        {
                            VisualStyleRenderer rndHot = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
                            rndHot.DrawBackground(e.Graphics, ClientRectangle);
                        }
                        catch { base.OnPaint(e); }
                    }
                }
                else
                {
                    base.OnPaint(e);
                }
            }
            else if (VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS)
            {
                try
                {
                    VisualStyleRenderer rndNormal = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Normal);
                    rndNormal.DrawBackground(e.Graphics, ClientRectangle);
                }
                catch { base.OnPaint(e); }
            }
            else
            {
                base.OnPaint(e);
            }

            // And our Dropdown indicator
            e.Graphics.DrawImage(IconResources.Dropdown, new Rectangle(Width - 14, Height / 2 - IconResources.Dropdown.Height / 2,
                                 IconResources.Dropdown.Width, IconResources.Dropdown.Height));


            // Draw image, if any.
            if (SelectedIndex >= 0)
            {
                // When SelectedIndex is -1, with no selection, this whole block is skipped and the
                // face shows only the background and the arrow. An item of any other type makes
                // this cast throw InvalidCastException.
                ExtendedImageComboBoxItem Item = (ExtendedImageComboBoxItem)Items[SelectedIndex];
                // Image and text positions are measured from the control, so a partial repaint
                // draws them where a full one does.
                e.Graphics.DrawImage(Item.Image, ClientRectangle.Left + 6, ClientRectangle.Top + (Height - Item.Image.Height) / 2);

                // Draw the main name for the item.
                if (Item.SubText.Trim() == "")
                {
                    // 6 + image width + 20 is kept free for the icon margin and the drop-down
                    // arrow. With a 24-pixel icon on a 200-pixel control, the text gets 150 pixels.
                    e.Graphics.DrawString(GetDrawString(Item.Text, ClientRectangle.Width - 6 - Item.Image.Width - 20, e.Graphics,
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)), new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular),
                        new SolidBrush(SystemColors.ControlText), new PointF(ClientRectangle.Left + 10 + Item.Image.Width, ClientRectangle.Top + 10));
                }
                else
                {
                    // Draw the main name for the item.
                    e.Graphics.DrawString(GetDrawString(Item.Text, ClientRectangle.Width - 6 - Item.Image.Width - 20, e.Graphics,
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)), new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular),
                        new SolidBrush(SystemColors.ControlText), new PointF(ClientRectangle.Left + 10 + Item.Image.Width, ClientRectangle.Top + 6));

                    // Draw the additional title for the item.
                    e.Graphics.DrawString(GetDrawString(Item.SubText, ClientRectangle.Width - 6 - Item.Image.Width - 20, e.Graphics,
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)), new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular),
                        new SolidBrush(SystemColors.GrayText), new PointF(ClientRectangle.Left + 10 + Item.Image.Width, ClientRectangle.Top + 20));
                }
            }
        }

        /// <summary>
        /// Removes one character at a time from the end and appends "..." until the measured width
        /// fits or the text runs out. Text that already fits is returned unchanged and without an
        /// ellipsis. Each pass costs one MeasureString call, so a long string squeezed into a
        /// narrow width is measured many times.
        /// </summary>
        private string GetDrawString(string text, int width, Graphics g, Font font)
        {
            string s = text;
            // The loop stops once the text is empty, so the result can be "..." alone even if that
            // is still wider than width. A width of zero or below ends the same way. An empty
            // input returns an empty string.
            while (g.MeasureString(s, font).Width > width && text.Length > 0)
            {
                text = text.Substring(0, Math.Max(0, text.Length - 1));
                s = text + "...";
            }
            return s;
        }

        /// <summary>
        /// The invalidation lets OnPaint switch from the Normal to the Hot background when the
        /// cursor enters.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// With OwnerDrawFixed, WinForms calls this once for each visible entry, and every entry
        /// gets the fixed 34-pixel height.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS && Application.RenderWithVisualStyles)
            {
                // While visual styles render, a call whose bounds start at X = 3 draws nothing,
                // and every other call continues below.
                if (e.Bounds.X == 3)
                    return;
            }

            // An index of -1 means there is no entry to draw, and nothing is painted.
            if (e.Index >= 0)
            {
                ExtendedImageComboBoxItem Item = (ExtendedImageComboBoxItem)Items[e.Index];

                // Both branches first clear the entry's own rectangle to ControlLightLight, and
                // only a selected entry then gets the Hot button background on top. SetClip
                // confines Clear to e.Bounds, and ResetClip stops that clip from limiting the
                // drawing that follows.
                if ((e.State & DrawItemState.Selected) != 0)
                {
                    // 'Erase' the background.
                    e.Graphics.SetClip(e.Bounds);
                    e.Graphics.Clear(SystemColors.ControlLightLight);
                    e.Graphics.ResetClip();

                    // Draw the item background with the visual styles button renderer.
                    if (VisualStyleInformation.IsEnabledByUser && VisualStyleInformation.IsSupportedByOS && Application.RenderWithVisualStyles)
                    {
                        // A renderer failure is ignored here, leaving the selected entry with just
                        // the cleared background.
                        try
                        {
                            VisualStyleRenderer rndButton = new VisualStyleRenderer(VisualStyleElement.Button.PushButton.Hot);
                            rndButton.DrawBackground(e.Graphics, new Rectangle(e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height));
                        }
                        catch { }
                    }
                }
                else
                {
                    // 'Erase' the background. The item is not selected, just clear it.
                    e.Graphics.SetClip(e.Bounds);
                    e.Graphics.Clear(SystemColors.ControlLightLight);
                    e.Graphics.ResetClip();
                }

                // Draw image for each item.
                e.Graphics.DrawImage(Item.Image, e.Bounds.Left + 4, e.Bounds.Top + (Height - Item.Image.Height) / 2 - 3);

                // Draw the main name for the item, centered if there is no subtext.
                if (Item.SubText.Trim() == "")
                {
                    // List text leaves 6 plus the image width free, with no room kept for an
                    // arrow, so a 200-pixel entry with a 24-pixel icon gives the text 170 pixels.
                    // The text starts at 8 plus the image width. A lone line sits at top + 7, and
                    // two lines sit at top + 3 and top + 17.
                    e.Graphics.DrawString(GetDrawString(Item.Text, e.Bounds.Width - 6 - Item.Image.Width,
                        e.Graphics, new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)),
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular), new SolidBrush(SystemColors.ControlText),
                        new PointF(e.Bounds.Left + 8 + Item.Image.Width, e.Bounds.Top + 7));
                }
                else
                {
                    // Draw the main name for the item.
                    e.Graphics.DrawString(GetDrawString(Item.Text, e.Bounds.Width - 6 - Item.Image.Width,
                        e.Graphics, new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)),
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular), new SolidBrush(SystemColors.ControlText),
                        new PointF(e.Bounds.Left + 8 + Item.Image.Width, e.Bounds.Top + 3));

                    // Draw the additional title for the item.
                    e.Graphics.DrawString(GetDrawString(Item.SubText, e.Bounds.Width - 6 - Item.Image.Width,
                        e.Graphics, new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular)),
                        new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular), new SolidBrush(SystemColors.GrayText),
                        new PointF(e.Bounds.Left + 8 + Item.Image.Width, e.Bounds.Top + 17));
                }
            }
        }

        /// <summary>
        /// The two mouse-button overrides only pass the event to the base. OnPaint reads
        /// MouseButtons directly instead of tracking the press here.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }

        #endregion
    }
}
