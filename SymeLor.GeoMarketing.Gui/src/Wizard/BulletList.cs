/*
 * Paints a label that shows its Text on the first line and each entry of Items on a line below it,
 * prefixed by BulletCharacter and a space. OnPaint does all the drawing without calling
 * base.OnPaint, so this drawing replaces the Label's own text rendering. Lines are stacked by
 * measured height, with no wrapping.
 */
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Summary description for BulletList.
	/// </summary>
	internal class BulletList : System.Windows.Forms.Label
	{
        private System.Collections.Specialized.StringCollection items;
        private char bulletCharacter = '•';

        public BulletList( )
		{
            items = new System.Collections.Specialized.StringCollection();
		}

        /// <summary>
        /// Content serialization makes the designer write out the strings added to the existing
        /// collection, since the property has no setter.
        /// </summary>
        [Description("A collection of items to appear with a bullet"),
        Category("Appearance"), Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual StringCollection Items
        {
            get { return items; }
        }


        [
        Description("Gets/Sets the character that will be displayed before each bulleted item"),
        Category("Appearance"),
        DefaultValue('•'),
        Browsable(true)
        ]
        public virtual char BulletCharacter
        {
            get { return bulletCharacter; }
            set { bulletCharacter = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gr = e.Graphics;

            PointF ptText = new PointF(0, 0);

            using (Brush brush = new SolidBrush(this.ForeColor))
            {
                StringFormat strfmt = StringFormat.GenericTypographic;
                // The Text is measured first so that the first bullet starts one Text-height
                // lower. In the loop, Y advances by the previous line's height before the current
                // line is measured; with a 13-pixel Text and 13-pixel items, the items land at 13,
                // 26 and so on.
                SizeF szBullet = gr.MeasureString(this.Text, this.Font);

                gr.DrawString(this.Text, this.Font, brush, ptText, strfmt);

                foreach (string s in items)
                {
                    string item = BulletCharacter + " " + s;

                    ptText.Y += szBullet.Height;
                    szBullet = gr.MeasureString(item, this.Font);

                    // Writes each line's drawing position to the trace output on every paint.
                    Trace.WriteLine(ptText.ToString());

                    gr.DrawString(item, this.Font, brush, ptText, strfmt);
                }
            }
        }
    }
}
