/*
 * Paints the label's Text on the first line, then each string in Items on its own line below it,
 * prefixed by the bullet character and a space. Items is read only at paint time, so changes to it
 * appear on the next repaint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Diagnostics;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
	/// <summary>
	/// A label that draws its text followed by a list of bulleted items.
	/// </summary>
	internal class BulletList : Label
	{
		private StringCollection items;
		private char bulletCharacter = '•';

		public BulletList()
		{
			this.items = new StringCollection();
		}

		[Browsable (true)]
		[Category ("Appearance")]
		[Description ("A collection of items to appear with a bullet")]
		[Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual StringCollection Items
		{
			get {return this.items;}
		}

		[Browsable (true)]
		[Category ("Appearance")]
		[Description ("Gets/Sets the character that will be displayed before each bulleted item")]
		[DefaultValue ('•')]
		public virtual char BulletCharacter
		{
			get {return this.bulletCharacter;}
			set {this.bulletCharacter = value;}
		}		

		/// <summary>
		/// base.OnPaint is not called, so this drawing replaces the label's normal text painting.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Drawing starts at the control's top-left corner and ignores TextAlign.
			PointF p = new PointF (0, 0);
			
			using (Brush b = new SolidBrush (this.ForeColor))
			{
				StringFormat format = StringFormat.GenericTypographic;
				SizeF size = g.MeasureString(this.Text, this.Font);
				g.DrawString(this.Text, this.Font, b, p, format);			
				
				foreach (string s in this.items)
				{
					string itemText = this.BulletCharacter.ToString()+" "+s;
					// Each line moves down by the measured height of the line drawn before it.
					// With a 15-pixel line height, Text is drawn at Y=0, the first item at 15 and
					// the second at 30.
					p.Y += size.Height;
					size = g.MeasureString(itemText, this.Font);
					Trace.WriteLine(p.ToString());
					g.DrawString(itemText, this.Font, b, p, format);
				}
			}
		}
	}
}
