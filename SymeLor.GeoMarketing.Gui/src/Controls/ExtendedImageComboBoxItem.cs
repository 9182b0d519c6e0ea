/*
 * Holds one entry of the image combo box: an icon, a main text, a grey subtext and a free Tag. The
 * parameterless constructor fills in placeholder values.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    #region Helper Class
    internal class ExtendedImageComboBoxItem
    {
        public virtual object Tag { get; set; }
        public virtual Image Image { get; set; }
        public virtual string Text { get; set; }
        public virtual string SubText { get; set; }

        public ExtendedImageComboBoxItem()
        {
            Image = IconResources.close_24;
            Text = "Empty item ";
            SubText = "This is an empty item!";
        }
        public ExtendedImageComboBoxItem(Image image, string text, string subtext)
        {
            Image = image;
            Text = text;
            SubText = subtext;
        }
        /// <summary>
        /// Returns an empty string, so any item text the ComboBox takes from ToString is blank.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
    #endregion
}
