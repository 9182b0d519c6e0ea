/*
 * Copies an 8-byte GDI+ point between two pointers by moving its two consecutive floats in order.
 */
using System.Runtime.InteropServices;

namespace Gdiplus
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct PointF
    {
        public static unsafe void CopyFrom(PointF* target, PointF* source)
        {
            *(float*)target = *(float*)source;
            *((float*)target + 1) = *((float*)source + 1);
        }
    }
}
