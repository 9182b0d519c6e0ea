/*
 * Four-byte slot holding a GC handle value; copying allocates a second handle to the same object,
 * so each slot needs its own destroy.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCHandleSlot {
	public static unsafe void CopyGCHandle(GCHandleSlot* target, GCHandleSlot* source) {
		// The slot's four bytes are read as the handle value, and a new handle is allocated for
		// the same target rather than sharing this one.
		GCHandle sourceHandle = (GCHandle)new IntPtr(*(int*)source);
		IntPtr copy = (IntPtr)GCHandle.Alloc(sourceHandle.Target);
		*(int*)target = (int)copy;
	}

	public static unsafe void DestroyGCHandle(GCHandleSlot* slot) {
		Module1.FreeGCHandleSlot(slot);
	}
}
