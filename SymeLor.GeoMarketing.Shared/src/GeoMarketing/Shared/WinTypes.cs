using System;
using System.Runtime.InteropServices;

// Win32 structures and enums that the Win calls take, with their Windows values.
namespace SymeLor.GeoMarketing.Shared.WinTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// A window message as PeekMessage returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }

    /// <summary>
    /// The result of the OLE insert object dialog, handed on to the OLE object that is created
    /// from it.
    /// </summary>
    public struct OLEUIINSERTOBJECT
    {
    }

    /// <summary>
    /// Mouse button and key flags in the wParam of a mouse message.
    /// </summary>
    [Flags]
    public enum KeyStateFlags
    {
        MK_LBUTTON = 0x0001,
        MK_RBUTTON = 0x0002,
        MK_SHIFT = 0x0004,
        MK_CONTROL = 0x0008,
        MK_MBUTTON = 0x0010
    }

    public enum REMOVE_MSG : uint
    {
        PM_NOREMOVE = 0x0000,
        PM_REMOVE = 0x0001
    }

    public enum WINDOW_MESSAGE : uint
    {
        WM_KEYDOWN = 0x0100,
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_MOUSEWHEEL = 0x020A
    }

    public enum VIRTUAL_KEYS : short
    {
        VK_TAB = 0x09,
        VK_RETURN = 0x0D,
        VK_SHIFT = 0x10,
        VK_CONTROL = 0x11,
        VK_ESCAPE = 0x1B,
        VK_LEFT = 0x25,
        VK_UP = 0x26,
        VK_RIGHT = 0x27,
        VK_DOWN = 0x28,
        VK_DELETE = 0x2E,
        VK_A = 0x41,
        VK_S = 0x53,
        VK_X = 0x58,
        VK_ADD = 0x6B,
        VK_SUBTRACT = 0x6D
    }
}
