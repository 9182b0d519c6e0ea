using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;


namespace SymeLor.GeoMarketing.Gui
{
    public class RgColorCombination
    {
        private RgBrush[] _brushes;

        public RgColorCombination()
        {
            _brushes = new RgBrush[0];
        }
        public RgColorCombination(RgBrush[] brushes)
        {
            if (brushes == null)
            {
                _brushes = new RgBrush[0];
            }
            else
            {

                _brushes = new RgBrush[brushes.Length];
                for (int i = 0; i < brushes.Length; i++)
                {
                    // Null entries become transparent brushes, and the rest are cloned, so the
                    // combination never shares brushes with the caller.
                    _brushes[i] = brushes[i] == null ? new RgBrush(Color.Transparent) : (RgBrush)brushes[i].Clone();
                }
            }
        }
        public RgColorCombination CreateCopy()
        {
            return new RgColorCombination(this.Brushes);
        }
        public RgColorCombination CreateRevertedCopy()
        {
            RgBrush[] brushes = new RgBrush[_brushes.Length];
            for (int i = _brushes.Length - 1, j = 0; i >= 0; i--, j++)
            {
                // Throws on a null entry, which only the Brushes setter can bring in.
                brushes[j] = (RgBrush)_brushes[i].Clone();
            }
            return new RgColorCombination(brushes);
        }
        /// <summary>
        /// Reverses the count brushes as they are shown (repeated as in GetBrushes).
        /// </summary>
        public RgColorCombination CreateRevertedCopy(int count)
        {
            RgBrush[] brushes = GetBrushes(count);
            System.Array.Reverse(brushes);
            return new RgColorCombination(brushes);
        }
        /// <summary>
        /// Copy whose brush colours all take the given alpha value.
        /// </summary>
        public RgColorCombination CreateTransparentCopy(int transparency)
        {
            RgColorCombination copy = this.CreateCopy();
            foreach (RgBrush brush in copy._brushes)
            {
                brush.ForeColor = Color.FromArgb(transparency, brush.ForeColor);
            }
            return copy;
        }
        /// <summary>
        /// Pen counterpart of GetBrushes: pens in the brush colours, repeated the same way.
        /// </summary>
        public RgPen[] GetPens(int count)
        {
            RgPen[] pens = new RgPen[count];
            RgBrush[] brushes = GetBrushes(count);
            for (int i = 0; i < count; i++)
            {
                pens[i] = brushes[i] == null ? null : new RgPen(brushes[i].ForeColor);
            }
            return pens;
        }
        public void Reverse()
        {
            int totalAmount = _brushes.Length;
            for (int i = 0; i < totalAmount / 2; i++)
            {
                RgBrush brush = _brushes[i];
                _brushes[i] = _brushes[totalAmount - i - 1];
                _brushes[totalAmount - i - 1] = brush;
            }
        }
        public RgBrush[] Brushes
        {
            get { return _brushes; }
            // The setter stores the array as given, without copying or replacing nulls.
            set { _brushes = value; }
        }
        /// <summary>
        /// Erzeugt die gewünschte Anzahl von RgBrushes.
        /// Ist der Wert von count größer als es Brushes vordefiniert sind, wird der Start wiederholt, d.h. die ersten Brushes werden 2 oder mehr mal verwendet.
        /// </summary>
        /// <param name="count">Gewünschte Anzahl von Brushes</param>
        public RgBrush[] GetBrushes(int count)
        {
            RgBrush[] brushes = new RgBrush[count];
            int ist = 0;
            int counter = 0;
            for (; ist < count; ist++)
            {
                // Entries repeat cyclically; e.g. 3 stored brushes for count 5 give 0,1,2,0,1.
                // With no stored brushes, every entry stays null.
                if (counter < _brushes.Length)
                {
                    brushes[ist] = (RgBrush)_brushes[counter].Clone();
                    counter++;
                }
                if (counter == _brushes.Length)
                {
                    counter = 0;
                }
            }
            return brushes;
        }
    }
}
