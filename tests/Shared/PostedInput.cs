using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>Puts a mouse message (or a key message, its key in wParam) into Mono's message queue for a control, as the pointer does; types keys.</summary>
    public static class PostedInput
    {
        public static void Post(Control c, int msg, Point p, int wParam = 0)
        {
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                new[] { typeof(IntPtr), xplat.Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), (IntPtr)wParam, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF)) });
        }

        /// <summary>
        /// Types a key on a control as Mono's message loop hands it on: its Shift and Control held in the keyboard state,
        /// each key message pre-processed (command and dialog keys), then sent to the control unless that took it; a
        /// Ctrl+letter gives its control character; the key's release comes with the modifiers let go, as Mono reads
        /// them once it has read their release. With ctrlReadAhead Ctrl's own press comes first, and Mono has read
        /// Ctrl's release before it hands on the key.
        /// </summary>
        public static void Key(Control c, Keys keyData, bool ctrlReadAhead = false)
        {
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] held = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            Action<int, int> send = (msg, wParam) =>
            {
                Message m = Message.Create(c.Handle, msg, (IntPtr)wParam, IntPtr.Zero);
                if (c.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed)
                    typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(Message).MakeByRefType() }, null).Invoke(null, new object[] { m });
            };
            Keys key = keyData & Keys.KeyCode;
            held[(int)Keys.ShiftKey] = (byte)((keyData & Keys.Shift) != 0 ? 0x80 : 0);
            held[(int)Keys.ControlKey] = (byte)((keyData & Keys.Control) != 0 ? 0x80 : 0);
            try
            {
                if (ctrlReadAhead)
                {
                    send(SymeLor.GeoMarketing.Shared.Win.WM_KEYDOWN, (int)Keys.ControlKey);
                    held[(int)Keys.ControlKey] = 0;
                }
                send(SymeLor.GeoMarketing.Shared.Win.WM_KEYDOWN, (int)key);
                if ((keyData & Keys.Control) != 0 && key >= Keys.A && key <= Keys.Z)
                    send(0x0102, (int)(key - Keys.A) + 1); // WM_CHAR
            }
            finally
            {
                held[(int)Keys.ShiftKey] = held[(int)Keys.ControlKey] = 0;
            }
            send(SymeLor.GeoMarketing.Shared.Win.WM_KEYUP, (int)key);
            if (ctrlReadAhead) send(SymeLor.GeoMarketing.Shared.Win.WM_KEYUP, (int)Keys.ControlKey);
        }
    }
}
