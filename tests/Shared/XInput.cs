using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>Sends a window X input events, as the X server queues those of the keyboard and the pointer.</summary>
    public static class XInput
    {
        /// <summary>
        /// Sends the window these events at once, four values each: the type (2 and 3 a key's press and release, 4 and 5 a
        /// button's, 6 a move), x, y, and the state with the key code or button in its upper half; the pointer is put at the
        /// first one's point (Mono's own moves fall there); then the program handles them for the milliseconds given.
        /// </summary>
        public static void Send(Control window, int milliseconds, params long[] events)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XWarpPointer(display, IntPtr.Zero, window.Handle, 0, 0, 0, 0, (int)events[1], (int)events[2]);
            for (int i = 0; i < events.Length; i += 4)
            {
                long[] e = new long[24];
                e[0] = events[i];
                e[4] = (long)window.Handle;
                e[8] = events[i + 1] | (events[i + 2] << 32);
                e[10] = events[i + 3];
                e[11] = 1;
                XSendEvent(display, window.Handle, false, IntPtr.Zero, e);
            }
            XCloseDisplay(display);
            for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; System.Threading.Thread.Sleep(20))
                Application.DoEvents();
        }

        /// <summary>The key code of a key symbol on this display.</summary>
        public static long Keycode(long keysym)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            try { return XKeysymToKeycode(display, keysym); }
            finally { XCloseDisplay(display); }
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, long keysym);
        [DllImport("libX11.so.6")] static extern int XWarpPointer(IntPtr display, IntPtr src, IntPtr dest, int srcX, int srcY, uint srcWidth, uint srcHeight, int x, int y);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] e);
    }
}
