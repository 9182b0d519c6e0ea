using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Win32 calls (user32, gdi32, odbc32) and their constants, with the Windows values. On
    /// Windows each call goes to its library. Elsewhere (Mono on Linux) user32 and gdi32 do not
    /// exist: window calls act on the managed control of the handle, input messages are taken
    /// from the managed message loop, GetAsyncKeyState reads the managed mouse and modifier
    /// state, and the XOR rubber-band drawing calls draw nothing.
    /// ODBC goes to the platform's ODBC library where one is installed, else it fails with
    /// SQL_ERROR.
    /// </summary>
    public static class Win
    {
        /// <summary>
        /// These are the Win32 message numbers, so the same constants can be compared with
        /// MSG.message from the native PeekMessage and from the managed queue.
        /// </summary>
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        /// <summary>
        /// WM_MOUSEFIRST shares its value with WM_MOUSEMOVE and is the lower bound of the mouse
        /// range that InputMessageFilter keeps.
        /// </summary>
        public const int WM_MOUSEFIRST = 0x0200;
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int WM_MBUTTONDOWN = 0x0207;
        public const int WM_MBUTTONUP = 0x0208;
        public const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// PM_REMOVE is the only bit of wRemoveMsg that the managed PeekMessage reads; any other
        /// flag leaves the message queued.
        /// </summary>
        public const uint PM_REMOVE = 0x0001;

        /// <summary>
        /// The managed GetAsyncKeyState has no case for these keys, so off Windows they always read
        /// as up.
        /// </summary>
        public const int VK_BACK = 0x08;
        public const int VK_ESCAPE = 0x1B;

        public const int NULL_BRUSH = 5;
        public const int PS_SOLID = 0;
        public const int R2_NOTXORPEN = 10;

        /// <summary>
        /// The managed GetDeviceCaps answers the four size and resolution indexes and the two
        /// physical sizes; the offset indexes reach its default branch and give 0.
        /// </summary>
        public const int HORZSIZE = 4;
        public const int VERTSIZE = 6;
        public const int HORZRES = 8;
        public const int VERTRES = 10;
        public const int PHYSICALWIDTH = 110;
        public const int PHYSICALHEIGHT = 111;
        public const int PHYSICALOFFSETX = 112;
        public const int PHYSICALOFFSETY = 113;

        /// <summary>
        /// The managed SetWindowPos compares hWndInsertAfter with HWND_TOPMOST only; SWP_NOACTIVATE
        /// and any other uFlags are not read there.
        /// </summary>
        public const int HWND_TOPMOST = -1;
        public const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// The managed ShowWindow treats every value other than SW_HIDE as a request to show.
        /// </summary>
        public enum enmShowWindow
        {
            SW_HIDE = 0,
            SW_SHOWNOACTIVATE = 4
        }

        /// <summary>
        /// SQL_ERROR is also what each ODBC wrapper returns when the library or function cannot be
        /// loaded, so callers see one failure code for both cases.
        /// </summary>
        public const short SQL_SUCCESS = 0;
        public const short SQL_ERROR = -1;
        public const short SQL_HANDLE_ENV = 1;
        public const short SQL_HANDLE_DBC = 2;
        public const short SQL_HANDLE_STMT = 3;
        public const int SQL_ATTR_ODBC_VERSION = 200;

        public enum ODBC_EXIT : short
        {
            ODBC_NO_PROMPT = 0
        }

        /// <summary>
        /// Only PlatformID.Win32NT counts as Windows. Any other value takes the managed paths, and
        /// it is read once for the life of the process.
        /// </summary>
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        #region user32: input and windows

        // Without user32 the input messages are taken out of the managed message loop: while
        // PeekMessage lets the pending window events run, a message filter keeps the mouse and
        // key messages (they are not dispatched, as with PM_REMOVE) for PeekMessage to return.
        private static readonly Queue<MSG> _messages = new Queue<MSG>();
        /// <summary>
        /// A single filter instance is shared; it is registered with Application only for the
        /// duration of a DoEvents call inside PeekMessage.
        /// </summary>
        private static readonly InputMessageFilter _inputFilter = new InputMessageFilter();
        /// <summary>
        /// Holds the control given capture by the managed SetCapture. Its handle is returned as the
        /// previous capture on the next call, and ReleaseCapture clears it.
        /// </summary>
        private static Control _capture;

        /// <summary>
        /// Without user32 the pending window events are processed first and the next mouse or
        /// key message among them is returned, or 0 when there is none.
        /// </summary>
        public static int PeekMessage(ref MSG msg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg)
        {
            if (IsWindows) return NativeMethods.PeekMessage(ref msg, hWnd, wMsgFilterMin, wMsgFilterMax, wRemoveMsg);

            // Events are pumped only when the queue is empty, so messages left from an earlier
            // pump are handed out first, in arrival order.
            if (_messages.Count == 0)
            {
                // The filter is added just around DoEvents and removed in finally, so input
                // outside PeekMessage reaches controls normally even if an event handler throws.
                Application.AddMessageFilter(_inputFilter);
                try
                {
                    Application.DoEvents();
                }
                finally
                {
                    Application.RemoveMessageFilter(_inputFilter);
                }
            }
            // If DoEvents produced no mouse or key message, 0 is returned as Win32 does when
            // nothing is pending.
            if (_messages.Count == 0)
                return 0;
            MSG next = _messages.Peek();
            // Only the head of the queue is checked. When it lies outside wMsgFilterMin to
            // wMsgFilterMax (a max of 0 means no range) or belongs to another window, 0 is
            // returned and the head stays queued. For example, with the range set to the mouse
            // messages, a queued WM_KEYDOWN gives 0.
            if ((wMsgFilterMax != 0 && (next.message < wMsgFilterMin || next.message > wMsgFilterMax))
                || (hWnd != IntPtr.Zero && next.hwnd != hWnd))
                return 0;
            // Without PM_REMOVE the message is copied out but stays at the head, so the next call
            // returns it again.
            if ((wRemoveMsg & PM_REMOVE) != 0)
                _messages.Dequeue();
            msg = next;
            return 1;
        }

        private class InputMessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                // Keeps messages from WM_KEYDOWN up to 0x0109 and from WM_MOUSEFIRST up to 0x020E;
                // everything else is left for normal dispatch.
                bool key = m.Msg >= WM_KEYDOWN && m.Msg <= 0x0109;
                bool mouse = m.Msg >= WM_MOUSEFIRST && m.Msg <= 0x020E;
                if (!key && !mouse)
                    return false;
                MSG msg = new MSG();
                msg.hwnd = m.HWnd;
                msg.message = (uint)m.Msg;
                msg.wParam = m.WParam;
                msg.lParam = m.LParam;
                // Time and cursor position are taken when the message is filtered, not from the
                // message itself; Control.MousePosition gives screen coordinates.
                msg.time = (uint)Environment.TickCount;
                msg.pt.X = Control.MousePosition.X;
                msg.pt.Y = Control.MousePosition.Y;
                _messages.Enqueue(msg);
                // Returning true tells Application the message is handled, so the control never
                // sees it and only PeekMessage's caller does.
                return true;
            }
        }

        public static IntPtr SetCapture(IntPtr hWnd)
        {
            if (IsWindows) return NativeMethods.SetCapture(hWnd);

            // The previous capture is reported as the handle of the stored control, or zero when
            // there is none.
            IntPtr previous = _capture != null ? _capture.Handle : IntPtr.Zero;
            // Control.FromHandle gives null for a handle with no managed control; then no capture
            // is set and the stored control becomes null.
            _capture = Control.FromHandle(hWnd);
            if (_capture != null) _capture.Capture = true;
            return previous;
        }

        public static bool ReleaseCapture()
        {
            if (IsWindows) return NativeMethods.ReleaseCapture();

            if (_capture != null) _capture.Capture = false;
            _capture = null;
            // Queued input is dropped with the capture, so messages gathered during one capture
            // are not returned to the next PeekMessage caller.
            _messages.Clear();
            return true;
        }

        /// <summary>
        /// The high bit (a negative result) tells that the key is down. Without user32 only the
        /// mouse buttons and Shift, Ctrl and Alt are known; any other key reads as up.
        /// </summary>
        public static short GetAsyncKeyState(int vKey)
        {
            if (IsWindows) return NativeMethods.GetAsyncKeyState(vKey);

            bool down;
            switch ((Keys)vKey)
            {
                case Keys.LButton: down = (Control.MouseButtons & MouseButtons.Left) != 0; break;
                case Keys.RButton: down = (Control.MouseButtons & MouseButtons.Right) != 0; break;
                case Keys.MButton: down = (Control.MouseButtons & MouseButtons.Middle) != 0; break;
                case Keys.ShiftKey: down = (Control.ModifierKeys & Keys.Shift) != 0; break;
                case Keys.ControlKey: down = (Control.ModifierKeys & Keys.Control) != 0; break;
                case Keys.Menu: down = (Control.ModifierKeys & Keys.Alt) != 0; break;
                default: down = false; break;
            }
            // Win32 marks a pressed key with the high bit, which makes the short negative
            // (-32768). The managed path never sets the low bit that Win32 uses for a press since
            // the last call.
            return down ? unchecked((short)0x8000) : (short)0;
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            if (IsWindows) return NativeMethods.SetFocus(hWnd);

            // Zero is returned instead of the window that had the focus before.
            Control c = Control.FromHandle(hWnd);
            if (c != null) c.Focus();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Without user32 a message cannot be sent to a window: nothing happens and 0 is returned.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (IsWindows) return NativeMethods.SendMessage(hWnd, msg, wParam, lParam);
            return IntPtr.Zero;
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            if (IsWindows) return NativeMethods.ShowWindow(hWnd, nCmdShow);

            Control c = Control.FromHandle(hWnd);
            if (c == null) return false;
            // Like Win32, the result is the visibility before the call, not whether the call
            // succeeded.
            bool wasVisible = c.Visible;
            c.Visible = nCmdShow != (int)enmShowWindow.SW_HIDE;
            return wasVisible;
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
        {
            if (IsWindows) return NativeMethods.SetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, uFlags);

            Control c = Control.FromHandle(hWnd);
            if (c == null) return false;
            // x, y, cx and cy are always applied, since uFlags is not read here.
            c.SetBounds(x, y, cx, cy);
            // BringToFront only changes the order among the control's siblings.
            if (hWndInsertAfter == new IntPtr(HWND_TOPMOST)) c.BringToFront();
            return true;
        }

        public static IntPtr GetDC(IntPtr hWnd)
        {
            if (IsWindows) return NativeMethods.GetDC(hWnd);
            return IntPtr.Zero;
        }

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            if (IsWindows) return NativeMethods.ReleaseDC(hWnd, hDC);
            return 0;
        }

        #endregion

        #region gdi32

        /// <summary>
        /// Without gdi32 the values of the screen are returned: its size in pixels and, at 96
        /// pixels per inch, in millimetres; offsets are 0.
        /// </summary>
        public static int GetDeviceCaps(IntPtr hdc, int nIndex)
        {
            if (IsWindows) return NativeMethods.GetDeviceCaps(hdc, nIndex);

            // When no primary screen is known, a 1024 by 768 screen is assumed.
            Rectangle screen = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.Bounds : new Rectangle(0, 0, 1024, 768);
            switch (nIndex)
            {
                case HORZRES:
                case PHYSICALWIDTH:
                    return screen.Width;
                case VERTRES:
                case PHYSICALHEIGHT:
                    return screen.Height;
                case HORZSIZE:
                    // Millimetres come from pixels at 96 per inch: a 1920 pixel wide screen gives
                    // 1920 * 25.4 / 96 = 508.
                    return (int)Math.Round(screen.Width * 25.4 / 96);
                case VERTSIZE:
                    return (int)Math.Round(screen.Height * 25.4 / 96);
                default:
                    return 0;
            }
        }

        public static IntPtr CreateRectRgn(int left, int top, int right, int bottom)
        {
            if (IsWindows) return NativeMethods.CreateRectRgn(left, top, right, bottom);
            return IntPtr.Zero;
        }

        public static int SelectClipRgn(IntPtr hdc, IntPtr hrgn)
        {
            if (IsWindows) return NativeMethods.SelectClipRgn(hdc, hrgn);
            return 0;
        }

        /// <summary>
        /// Nonzero when the object was deleted (the Win32 BOOL).
        /// </summary>
        public static int DeleteObject(IntPtr hObject)
        {
            if (IsWindows) return NativeMethods.DeleteObject(hObject);
            // 1 signals success, so callers that check the result carry on as after a real delete.
            return 1;
        }

        public static IntPtr SelectObject(IntPtr hdc, IntPtr hObject)
        {
            if (IsWindows) return NativeMethods.SelectObject(hdc, hObject);
            return IntPtr.Zero;
        }

        public static IntPtr GetStockObject(int fnObject)
        {
            if (IsWindows) return NativeMethods.GetStockObject(fnObject);
            return IntPtr.Zero;
        }

        public static IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor)
        {
            if (IsWindows) return NativeMethods.CreatePen(fnPenStyle, nWidth, crColor);
            return IntPtr.Zero;
        }

        public static int SetROP2(IntPtr hdc, int fnDrawMode)
        {
            if (IsWindows) return NativeMethods.SetROP2(hdc, fnDrawMode);
            return 0;
        }

        public static bool MoveToEx(IntPtr hdc, int x, int y, ref POINT lpPoint)
        {
            if (IsWindows) return NativeMethods.MoveToEx(hdc, x, y, ref lpPoint);
            return false;
        }

        public static bool LineTo(IntPtr hdc, int nXEnd, int nYEnd)
        {
            if (IsWindows) return NativeMethods.LineTo(hdc, nXEnd, nYEnd);
            return false;
        }

        public static bool Arc(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nXStartArc, int nYStartArc, int nXEndArc, int nYEndArc)
        {
            if (IsWindows) return NativeMethods.Arc(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nXStartArc, nYStartArc, nXEndArc, nYEndArc);
            return false;
        }

        #endregion

        #region odbc32

        public static short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle)
        {
            // The out parameter is set first because the catch branches return without the native
            // call having assigned it.
            outputHandle = IntPtr.Zero;
            // A library that cannot be loaded gives DllNotFoundException and a missing function
            // gives EntryPointNotFoundException; both are mapped to SQL_ERROR.
            try { return NativeMethods.SQLAllocHandle(handleType, inputHandle, out outputHandle); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        public static short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr value, int stringLength)
        {
            try { return NativeMethods.SQLSetEnvAttr(environmentHandle, attribute, value, stringLength); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        /// <summary>
        /// The connection string goes in as bytes; on success the driver writes the completed
        /// string into outConnectionString and its length into stringLength2.
        /// </summary>
        public static short SQLDriverConnect(IntPtr connectionHandle, IntPtr windowHandle, byte[] inConnectionString, short stringLength1, byte[] outConnectionString, short bufferLength, ref short stringLength2, short driverCompletion)
        {
            try { return NativeMethods.SQLDriverConnect(connectionHandle, windowHandle, inConnectionString, stringLength1, outConnectionString, bufferLength, ref stringLength2, driverCompletion); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        public static short SQLGetInfo(IntPtr connectionHandle, short infoType, IntPtr infoValue, short bufferLength, IntPtr stringLength)
        {
            try { return NativeMethods.SQLGetInfo(connectionHandle, infoType, infoValue, bufferLength, stringLength); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        public static short SQLCloseCursor(IntPtr statementHandle)
        {
            try { return NativeMethods.SQLCloseCursor(statementHandle); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        public static short SQLDisconnect(IntPtr connectionHandle)
        {
            try { return NativeMethods.SQLDisconnect(connectionHandle); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        public static short SQLFreeHandle(short handleType, IntPtr handle)
        {
            try { return NativeMethods.SQLFreeHandle(handleType, handle); }
            catch (DllNotFoundException) { return SQL_ERROR; }
            catch (EntryPointNotFoundException) { return SQL_ERROR; }
        }

        #endregion

        /// <summary>
        /// P/Invoke resolves a library at the first call of one of its functions. The user32 and
        /// gdi32 imports are reached only behind the IsWindows check, so those libraries are never
        /// looked for elsewhere.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern int PeekMessage(ref MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);
            [DllImport("user32.dll")]
            public static extern IntPtr SetCapture(IntPtr hWnd);
            [DllImport("user32.dll")]
            public static extern bool ReleaseCapture();
            [DllImport("user32.dll")]
            public static extern short GetAsyncKeyState(int vKey);
            [DllImport("user32.dll")]
            public static extern IntPtr SetFocus(IntPtr hWnd);
            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
            [DllImport("user32.dll")]
            public static extern IntPtr GetDC(IntPtr hWnd);
            [DllImport("user32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("gdi32.dll")]
            public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateRectRgn(int left, int top, int right, int bottom);
            [DllImport("gdi32.dll")]
            public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);
            [DllImport("gdi32.dll")]
            public static extern int DeleteObject(IntPtr hObject);
            [DllImport("gdi32.dll")]
            public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
            [DllImport("gdi32.dll")]
            public static extern IntPtr GetStockObject(int fnObject);
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor);
            [DllImport("gdi32.dll")]
            public static extern int SetROP2(IntPtr hdc, int fnDrawMode);
            [DllImport("gdi32.dll")]
            public static extern bool MoveToEx(IntPtr hdc, int x, int y, ref POINT lpPoint);
            [DllImport("gdi32.dll")]
            public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);
            [DllImport("gdi32.dll")]
            public static extern bool Arc(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nXStartArc, int nYStartArc, int nXEndArc, int nYEndArc);

            /// <summary>
            /// The odbc32 imports are called on every platform; their load failures are caught in
            /// the wrappers above.
            /// </summary>
            [DllImport("odbc32.dll")]
            public static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);
            [DllImport("odbc32.dll")]
            public static extern short SQLSetEnvAttr(IntPtr environmentHandle, int attribute, IntPtr value, int stringLength);
            [DllImport("odbc32.dll")]
            public static extern short SQLDriverConnect(IntPtr connectionHandle, IntPtr windowHandle, byte[] inConnectionString, short stringLength1, byte[] outConnectionString, short bufferLength, ref short stringLength2, short driverCompletion);
            [DllImport("odbc32.dll")]
            public static extern short SQLGetInfo(IntPtr connectionHandle, short infoType, IntPtr infoValue, short bufferLength, IntPtr stringLength);
            [DllImport("odbc32.dll")]
            public static extern short SQLCloseCursor(IntPtr statementHandle);
            [DllImport("odbc32.dll")]
            public static extern short SQLDisconnect(IntPtr connectionHandle);
            [DllImport("odbc32.dll")]
            public static extern short SQLFreeHandle(short handleType, IntPtr handle);
        }
    }
}
