using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>Puts a mouse message into Mono's message queue for a control, as the pointer does; types keys.</summary>
    public static class PostedInput
    {
        public static void Post(Control c, int msg, Point p)
        {
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                new[] { typeof(IntPtr), xplat.Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), IntPtr.Zero, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF)) });
        }

        /// <summary>
        /// Types a key on a control as Mono's message loop hands it on: its Shift and Control held in the keyboard state,
        /// the key message pre-processed (command and dialog keys), then sent to the control unless that took it.
        /// </summary>
        public static void Key(Control c, Keys keyData)
        {
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] held = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            held[(int)Keys.ShiftKey] = (byte)((keyData & Keys.Shift) != 0 ? 0x80 : 0);
            held[(int)Keys.ControlKey] = (byte)((keyData & Keys.Control) != 0 ? 0x80 : 0);
            try
            {
                Message m = Message.Create(c.Handle, SymeLor.GeoMarketing.Shared.Win.WM_KEYDOWN, (IntPtr)(int)(keyData & Keys.KeyCode), IntPtr.Zero);
                if (c.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed)
                    typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(Message).MakeByRefType() }, null).Invoke(null, new object[] { m });
            }
            finally
            {
                held[(int)Keys.ShiftKey] = held[(int)Keys.ControlKey] = 0;
            }
        }
    }
}
