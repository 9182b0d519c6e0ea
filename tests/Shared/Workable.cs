using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>
    /// What a user sees of a shown form or control: each visible control lies inside its parent, no two visible
    /// siblings that are not containers cover each other, and the text of a label, check box, radio button or
    /// button fits its width (or wraps onto the lines its height gives).
    /// </summary>
    public static class Workable
    {
        public static List<string> Problems(Control root)
        {
            List<string> problems = new List<string>();
            Check(root, problems);
            return problems;
        }

        public static void Assert(Control root)
        {
            List<string> problems = Problems(root);
            Xunit.Assert.True(problems.Count == 0, root.GetType().Name + ": " + string.Join("; ", problems));
        }

        static void Check(Control parent, List<string> problems)
        {
            List<Control> shown = parent.Controls.Cast<Control>().Where(c => c.Visible).ToList();
            Rectangle area = parent.ClientRectangle;
            foreach (Control c in shown)
            {
                if (c.Width <= 0 || c.Height <= 0 || !area.Contains(new Rectangle(c.Left + 2, c.Top + 2, System.Math.Max(c.Width - 4, 1), System.Math.Max(c.Height - 4, 1))))
                    problems.Add(c.Name + " " + c.Bounds + " outside " + parent.Name + " " + area.Size);
                string text = c.Text;
                if ((c is Label || c is ButtonBase) && !string.IsNullOrEmpty(text) && c.Width > 0)
                {
                    int room = c.Width - (c is CheckBox || c is RadioButton ? 18 : c is Button ? 6 : 0);
                    Size need = TextRenderer.MeasureText(text, c.Font);
                    int lines = System.Math.Max(1, c.Height / System.Math.Max(need.Height, 1));
                    if (need.Width > room * lines)
                        problems.Add(c.Name + " \"" + text + "\" cut (" + need.Width + " > " + room + ")");
                }
                Check(c, problems);
            }
            List<Control> leaves = shown.Where(c => c.Dock == DockStyle.None && c.Controls.Count == 0 && !(c is GroupBox)).ToList();
            for (int i = 0; i < leaves.Count; i++)
                for (int j = i + 1; j < leaves.Count; j++)
                {
                    Rectangle r = Rectangle.Intersect(leaves[i].Bounds, leaves[j].Bounds);
                    if (r.Width > 2 && r.Height > 2)
                        problems.Add(leaves[i].Name + " covers " + leaves[j].Name);
                }
        }
    }
}
