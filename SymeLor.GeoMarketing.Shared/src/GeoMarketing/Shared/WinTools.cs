using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Conversions between Win32 message values and managed ones.
    /// </summary>
    public static class WinTools
    {
        /// <summary>
        /// The COLORREF of a colour: red in the low byte, then green, then blue.
        /// </summary>
        public static int GetRGB(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// The signed high word, e.g. the wheel delta in the wParam of WM_MOUSEWHEEL.
        /// </summary>
        public static short HiWord(int value)
        {
            return unchecked((short)(value >> 16));
        }

        /// <summary>
        /// The client coordinates in the lParam of a mouse message: x in the low word, y in the
        /// high word, both signed.
        /// </summary>
        public static Point LParamToPoint(IntPtr lParam)
        {
            int value = unchecked((int)lParam.ToInt64());
            return new Point(unchecked((short)value), unchecked((short)(value >> 16)));
        }

        public static PointF LParamToPointF(IntPtr lParam)
        {
            Point p = LParamToPoint(lParam);
            return new PointF(p.X, p.Y);
        }

        public static IntPtr PointToLParam(Point p)
        {
            return new IntPtr((p.Y << 16) | (p.X & 0xFFFF));
        }
    }
}
