using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>Puts a mouse message into Mono's message queue for a control, as the pointer does.</summary>
    public static class PostedInput
    {
        public static void Post(Control c, int msg, Point p)
        {
            Type xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                new[] { typeof(IntPtr), xplat.Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null);
            post.Invoke(null, new object[] { c.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), IntPtr.Zero, (IntPtr)((p.Y << 16) | (p.X & 0xFFFF)) });
        }
    }
}
