/*
 * Extends the UltraButton so that an optional smaller description can be drawn below the caption
 * and an expand arrow on the right edge. Both are painted by hand in OnPaint after the base button
 * has drawn itself. The description is placed by walking the button's UI element tree to find
 * where the caption was laid out. The font, brushes and StringFormat are made once per button and
 * released in Dispose.
 */
using System.Windows.Forms;
using System.Drawing;
using Infragistics.Win.Misc;
using Infragistics.Win;

namespace SymeLor.GeoMarketing.QuickStart {
    internal class ExtendedUltraButton : Infragistics.Win.Misc.UltraButton {
        
        bool _showExpandImage; // Symbol im rechten Bereich zeigen, ob etwas aufgeklappt werden kann
        string _description = "";
        
        Font _descriptionFont;
        SolidBrush _descriptionBrushEnabled;
        SolidBrush _descriptionBrushDisabled;
        StringFormat _sfDescription;
        static readonly Bitmap _showSubMenuImage = Properties.Resources.ShowSubMenu; // decoded once, shared by all buttons
        bool _isDisposed = false;

        /// <summary>
        /// Builds the drawing objects once so that painting does not allocate GDI objects on every
        /// repaint. The StringFormat only centres vertically, so the description stays left-aligned
        /// within its rectangle.
        /// </summary>
        public ExtendedUltraButton() {
            _descriptionFont = new Font("Arial", 8);
            _descriptionBrushEnabled = new SolidBrush(System.Drawing.SystemColors.WindowText);
            _descriptionBrushDisabled = new SolidBrush(System.Drawing.SystemColors.GrayText);
            _sfDescription = new StringFormat();
            _sfDescription.LineAlignment = StringAlignment.Center;
        }

        public bool ShowExpandImage {
            get { return _showExpandImage; }
            // Refresh repaints at once, so the arrow shows up or goes away as soon as the value is
            // set.
            set {
                _showExpandImage = value;
                this.Refresh();
            }
        }

        public string Description {
            get { return _description; }
            // An empty string turns the description off and restores the vertically centred
            // caption on the next paint.
            set {
                _description = value;
                this.Refresh();
            }
        }
                
        /// <summary>
        /// The flag makes repeated Dispose calls release the font, brushes and format only once.
        /// The shared static bitmap is deliberately not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if (!_isDisposed) {
                _descriptionFont.Dispose();
                _descriptionBrushEnabled.Dispose();
                _descriptionBrushDisabled.Dispose();
                _sfDescription.Dispose();
                _isDisposed = true;
            }

        } 
            
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe) {
            
            base.OnPaint(pe);

            // The caption is pinned to the top so that the space below it is free for the
            // description. For example, a caption area with Left 10 and Bottom 20 on a 200×50
            // button gives a description rectangle of (15, 20, 190, 30). If the element tree does
            // not match, the caption rectangle is Empty, and the description fills (5, 0, Width,
            // Height).
            if (_description != "") {
                base.Appearance.TextHAlign = Infragistics.Win.HAlign.Left;
                base.Appearance.TextVAlign = Infragistics.Win.VAlign.Top;
                
                // den Textbereich (ohne Symbol) holen
                Rectangle rectText = getTextRectangle();

                // das Rechteck für den Beschreibungstext berechnen
                Rectangle rectDescription = new Rectangle(rectText.Left + 5, rectText.Bottom,
                    this.Width - rectText.Left, this.Height - rectText.Bottom);
                // The disabled brush uses GrayText, so the description fades along with the
                // caption.
                SolidBrush brush = this.Enabled ? _descriptionBrushEnabled : _descriptionBrushDisabled;

                // den Beschreibungstext zeichnen
                pe.Graphics.DrawString(_description, _descriptionFont, brush, rectDescription, _sfDescription);

            } else {
                // Without a description, the caption returns to the vertical middle of the button.
                base.Appearance.TextHAlign = Infragistics.Win.HAlign.Left;
                base.Appearance.TextVAlign = Infragistics.Win.VAlign.Middle;
            }

            if (_showExpandImage) {
                Bitmap image = _showSubMenuImage;
                // The arrow sits 5 pixels from the right edge and is centred vertically. For
                // example, a 40-pixel-high button with a 16-pixel image gives Y = 20 − 8 = 12.
                Rectangle imageRect = new Rectangle(this.ClientRectangle.Right - image.Width - 5,
                    this.ClientRectangle.Height / 2 - image.Height / 2,
                    image.Width, image.Height);
                pe.Graphics.DrawImage(image, imageRect);
            }
        }

        /// <summary>
        /// Ermittelt das Rechteck, in dem das Symbol und die eigentliche Beschreibung stehen.
        /// Das Rechteck für die Beschreibung enthält kein Symbol. Das Rechteck für den Beschreibungstext
        /// kann so berechnet werden:
        /// 
        /// new Rectangle(rTextArea.Left + 5, rTextArea.Bottom, 
        ///   this.Width - rTextArea.Left, this.Height - rTextArea.Bottom);
        /// 
        /// </summary> 
        private Rectangle getTextRectangle() {
            // die Steuerung muss nach genau diesem UI-Elemente-Baum aufgebaut sein
            // __UltraButtonUIElement
            // ____ImageAndTextUIElementEx
            // ______HeightKeepingLayoutUIElement
            // ________ImageAndTextUIElement.ImageAndTextDependentImageUIElement
            // ________ImageAndTextUIElement.ImageAndTextDependentTextUIElement
            if (this.ControlUIElement.ChildElements.Count != 1 ||
                !(this.ControlUIElement.ChildElements[0] is UltraButtonUIElement))
                return Rectangle.Empty;

            // Each level is checked for the exact child count and type before it is cast. Any
            // change in the layout makes the method return Rectangle.Empty instead of throwing.
            Infragistics.Win.Misc.UltraButtonUIElement buttonElement = this.ControlUIElement.ChildElements[0] as Infragistics.Win.Misc.UltraButtonUIElement;
            if (buttonElement.ChildElements.Count != 1 ||
                !(buttonElement.ChildElements[0] is Infragistics.Win.ImageAndTextUIElementEx))
                return Rectangle.Empty;

            Infragistics.Win.ImageAndTextUIElementEx imageAndTextElement = buttonElement.ChildElements[0] as Infragistics.Win.ImageAndTextUIElementEx;
            if (imageAndTextElement.ChildElements.Count != 2 ||
                !(imageAndTextElement.ChildElements[1] is ImageAndTextUIElement.ImageAndTextDependentTextUIElement))
                return Rectangle.Empty;

            // TextArea is the area where the caption text was laid out, without the image, and it
            // serves as the anchor for the description.
            ImageAndTextUIElement.ImageAndTextDependentTextUIElement textElement = imageAndTextElement.ChildElements[1] as ImageAndTextUIElement.ImageAndTextDependentTextUIElement;
            return textElement.TextArea;
        }
    }
}
