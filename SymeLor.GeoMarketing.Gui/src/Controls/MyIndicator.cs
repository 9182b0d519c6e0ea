using System;
using FarPoint.Win.Spread;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// class to display an indicator in a cell
    /// </summary>
    internal class MyIndicator : IFocusIndicatorRenderer
    {
        //the rows to display the indicator in
        int[] _WorkingRows;
        
        //the spread to use
        SheetView _MySpread;

        //the default focusindicatorrenderer
        DefaultFocusIndicatorRenderer _Default = new DefaultFocusIndicatorRenderer();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="spread">the spread to display the rows in</param>
        /// <param name="workingrows">the index of the rows to display the indicator in</param>
        public MyIndicator(SheetView spread, int[] workingrows)
        {
            // Both arguments may be null; Paint then draws only the default indicator.
            _MySpread = spread;
            _WorkingRows = workingrows;
        }

        /// <summary>
        /// paint the indicator
        /// </summary>
        /// <param name="g">graphics object</param>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        /// <param name="left">left border</param>
        /// <param name="top">top border</param>
        /// <param name="right">right border</param>
        /// <param name="bottom">bottom border</param>
        public void Paint(Graphics g, int x, int y, int width, int height, bool left, bool top, bool right, bool bottom)
        {
            //paint the origin col color
            _Default.Paint(g, x, y, width, height, left, top, right, bottom);

            //check if the cell should be highlighted
            if (_MySpread != null && _WorkingRows != null)
                if (Array.IndexOf(_WorkingRows, _MySpread.ActiveCell.Row.Index) >= 0)
                {
                    //paint the indicator
                    using (SolidBrush drawbrush = new SolidBrush(Color.Black))
                    {
                        // The default focus indicator is painted first, so this marker lies on top
                        // of it. The marker is a 4x4 black square in the bottom-right corner. A
                        // cell at x=10, y=20, 100 wide and 18 high gets a square at (106, 34). The
                        // test uses the active cell's row, because the focus indicator is drawn
                        // for the active cell.
                        g.FillRectangle(drawbrush, x + width - 4, y + height - 4, 4, 4);
                    }//using
                }//if position in _WorkingRows            
        }//paint


    }//class MyIndicator
}
