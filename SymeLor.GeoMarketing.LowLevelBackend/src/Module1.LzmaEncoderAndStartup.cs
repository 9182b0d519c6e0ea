/*
 * Two groups of helpers that share the Module1 static state. The first works on a raw LZMA encoder
 * block addressed by fixed byte offsets: SetupEncoder sizes and allocates it, then initialises
 * state and price tables, and FinishEncoding writes an optional end marker, flushes the range
 * coder and returns a status code. The second drives module load and unload:
 * InitializeModuleSafely takes a ModuleRefCount reference and records a failure message in a GC
 * handle before each stage, and OnAppDomainUnload or HandleFailedUnload drop that reference,
 * releasing the native module at zero. A reference-counted object handle gates setup of two
 * encoded at-exit callback lists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1 {
	/// <summary>
	/// Ends a stream: marks the block at offset 244476, optionally writes an end marker, flushes,
	/// then returns the first nonzero status found.
	/// </summary>
	internal static unsafe int FinishEncoding(CLzmaEnc* p, uint nowPos) {
		byte* enc = (byte*)p;
		*(int*)(enc + 244476) = 1;
		if (*(int*)(enc + 244456) != 0) {
			// The position passed on is nowPos masked by the word at offset 205736, not the raw
			// position.
			WriteEndMarker(p, (uint)*(int*)(enc + 205736) & nowPos);
		}
		CRangeEnc* rangeEncoder = (CRangeEnc*)(enc + 244400);
		// Data is flushed into the range encoder before its output stream is flushed; reversing
		// the two calls would leave the last bytes unwritten.
		FlushRangeEncoderData(rangeEncoder);
		FlushRangeEncoderStream(rangeEncoder);
		// A status already stored in the block wins over both later checks.
		int result = *(int*)(enc + 244484);
		if (result != 0) {
			return result;
		}
		if (*(int*)(enc + 244448) != 0) {
			*(int*)(enc + 244484) = 9;
		}
		// Tested after the 9 case, so when both words are nonzero the result is 8.
		if (*(int*)(enc + 136) != 0) {
			*(int*)(enc + 244484) = 8;
		}
		result = *(int*)(enc + 244484);
		if (result != 0) {
			*(int*)(enc + 244476) = 1;
		}
		return result;
	}

	/// <summary>
	/// Prices each of the 16 four-bit symbols by walking its bits low bit first through a
	/// probability tree whose node index m starts at 1.
	/// </summary>
	internal static unsafe void BuildPosSlotPrices(CLzmaEnc* p) {
		byte* enc = (byte*)p;
		uint* prices = (uint*)(enc + 205648);
		ushort* probs = (ushort*)(enc + 207348);
		uint* probPrices = (uint*)(enc + 199840);
		for (uint i = 0u; i < 16u; i++) {
			uint symbol = i;
			uint price = 0u;
			uint m = 1u;
			for (int bitIndex = 0; bitIndex < 4; bitIndex++) {
				uint bit = symbol & 1u;
				symbol >>= 1;
				// The mask is 127 when bit is 1 and 0 when bit is 0, so the probability is
				// complemented for a one bit. For symbol 5 (bits 1,0,1,0) m runs 1, 3, 6, 13, and
				// those nodes are read.
				price += probPrices[(probs[m] >> 4) ^ ((-(int)bit >> 4) & 127)];
				m = (m << 1) | bit;
			}
			prices[i] = price;
		}
		*(int*)(enc + 205712) = 0;
	}

	/// <summary>
	/// Distance and slot prices are rebuilt only while the word at offset 244392 is zero; the
	/// length tables are always refreshed.
	/// </summary>
	internal static unsafe void LzmaEnc_InitPrices(CLzmaEnc* p) {
		byte* enc = (byte*)p;
		if (*(int*)(enc + 244392) == 0) {
			BuildDistancePrices(p);
			BuildPosSlotPrices(p);
		}
		uint tableSize = (uint)(*(int*)(enc + 202548) - 1);
		*(int*)(enc + 244320) = (int)tableSize;
		*(int*)(enc + 225816) = (int)tableSize;
		uint* probPrices = (uint*)(enc + 199840);
		// Both length price tables use the same count, 1 shifted by the value at offset 205728,
		// the same field that leads the packed property byte.
		UpdateLengthPriceTables((CLenPriceEnc*)(enc + 207380), 1u << *(int*)(enc + 205728), probPrices);
		UpdateLengthPriceTables((CLenPriceEnc*)(enc + 225884), 1u << *(int*)(enc + 205728), probPrices);
	}

	/// <summary>
	/// Requires the dictionary size to be set already; returns an allocation error unchanged,
	/// otherwise initialises state and prices and returns 0.
	/// </summary>
	internal static unsafe int SetupEncoder(CLzmaEnc* p, uint keepWindowSize, ISzAlloc* alloc, ISzAlloc* allocBig) {
		byte* enc = (byte*)p;
		uint dictSize = (uint)*(int*)(enc + 244488);
		uint bits;
		// Finds the smallest bits with dictSize <= 1 << bits, capped at 27, and stores twice that;
		// 1,000,000 gives bits 20 and a stored 40, while anything above 2^26 stores 54.
		for (bits = 0u; bits < 27u; bits++) {
			if (dictSize <= (1u << (int)bits)) {
				break;
			}
		}
		*(int*)(enc + 205716) = (int)bits << 1;
		*(int*)(enc + 244476) = 0;
		*(int*)(enc + 244484) = 0;
		// Buffers must exist before LzmaEnc_Init and LzmaEnc_InitPrices run, so a failure here
		// returns before either.
		int result = AllocateEncoderBuffers(p, keepWindowSize, alloc, allocBig);
		if (result != 0) {
			return result;
		}
		LzmaEnc_Init(p);
		LzmaEnc_InitPrices(p);
		*(long*)(enc + 244464) = 0L;
		return 0;
	}

	/// <summary>
	/// Writes a five-byte header: one packed byte, then the rounded dictionary size in
	/// little-endian order.
	/// </summary>
	internal static unsafe int LzmaEnc_WriteProperties(void* pp, byte* props, uint* size) {
		byte* enc = (byte*)pp;
		uint dictSize = (uint)*(int*)(enc + 244488);
		// A buffer shorter than five bytes gets status 5 and neither size nor props is changed.
		if (*size < 5u) {
			return 5;
		}
		*size = 5u;
		// Packs three fields as (a * 5 + b) * 9 + c; values 2, 0 and 3 give 93.
		props[0] = (byte)((*(int*)(enc + 205728) * 5 + *(int*)(enc + 205724)) * 9 + *(int*)(enc + 205720));
		// Rounds the size up to the next 2 << i or 3 << i; 5,000,000 becomes 3 << 21 = 6,291,456,
		// and a size above 3 << 30 is kept unchanged.
		for (int i = 11; i <= 30; i++) {
			if (dictSize <= (2u << i)) {
				dictSize = 2u << i;
				break;
			}
			if (dictSize <= (3u << i)) {
				dictSize = 3u << i;
				break;
			}
		}
		props[1] = (byte)dictSize;
		props[2] = (byte)(dictSize >> 8);
		props[3] = (byte)(dictSize >> 16);
		props[4] = (byte)(dictSize >> 24);
		return 0;
	}

	/// <summary>
	/// The first argument is ignored so these two fit the allocator callback shape while forwarding
	/// straight to MyAlloc and MyFree.
	/// </summary>
	internal static unsafe void* AllocateMemory(void* p, uint size) {
		return MyAlloc(size);
	}

	internal static unsafe void FreeMemory(void* p, void* address) {
		MyFree(address);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldSkipNativeInit() {
		// Returns false only when the dllmain reason is 0 or 1 and the vcclrit reason is still
		// uint.MaxValue.
		if (__native_dllmain_reason == uint.MaxValue) {
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue) {
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	internal static void ThrowNestedException(Exception innerException, Exception nestedException) {
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadFailure(string errorMessage) {
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadFailure(string errorMessage, Exception innerException) {
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterUninitializer(EventHandler handler) {
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[SecuritySafeCritical]
	internal static unsafe Guid ToManagedGuid(_GUID* guid) {
		byte* g = (byte*)guid;
		return new Guid(*(uint*)g, *(ushort*)(g + 4), *(ushort*)(g + 6), g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
	}

	[SecuritySafeCritical]
	internal static unsafe int KeepAliveSentinel(void* cookie) {
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsExitCleanup() {
		return (HasNativeExitList() && !NativeExitFlag)
			|| (HasProcessExitList() && !ProcessExitFlag && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeStartupDone() {
		return NativeStartupDone;
	}

	internal static void ResetUnloadEnabled() {
		UnloadEnabled = 0;
	}

	internal static void ResetUnloadStarted() {
		UnloadStarted = 0;
	}

	internal static void ResetRegistered() {
		Registered = false;
	}

	internal static void ResetPendingProgressState() {
		PendingProgressState = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void ResetCurrentProgressState() {
		CurrentProgressState = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void ResetFinalProgressState() {
		FinalProgressState = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	internal static void ResetLastProgressState() {
		LastProgressState = CrtImplementationDetails.Progress.State.Uninitialized;
	}

	[SecurityCritical]
	internal static unsafe void FailDefaultDomainInit(CrtImplementationDetails.LanguageSupport* support) {
		SetHandleTarget((GCHandleRef*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* support) {
		SetHandleTarget((GCHandleRef*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUninitializer(new EventHandler(OnAppDomainUnload));
	}

	[SecurityCritical]
	internal static void RunAppExitCallback() {
		_app_exit_callback();
	}

	[SecurityCritical]
	internal static unsafe int ExitCallbackHandler(void* cookie) {
		// Runs the exit callback, and tears down the runtime only if it was started, resetting the
		// startup state so later checks see it uninitialized.
		_exit_callback();
		NativeExitFlag = false;
		if (CrtStartedUp) {
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			CrtStartedUp = false;
		}
		ProcessExitFlag = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	[SecurityCritical]
	internal static void OnAppDomainUnload(object source, EventArgs arguments) {
		// The exchange lets only the first call after unloading is enabled run this body, so the
		// reference is dropped once however often the event fires.
		if (UnloadEnabled != 0 && Interlocked.Exchange(ref UnloadStarted, 1) == 0) {
			// The count is read as it is decremented, before the exit callback, so only the caller
			// that reaches zero releases the native module.
			bool lastReference = Interlocked.Decrement(ref ModuleRefCount) == 0;
			RunAppExitCallback();
			if (lastReference) {
				ReleaseNativeModule();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void HandleFailedUnload(CrtImplementationDetails.LanguageSupport* support, Exception innerException) {
		try {
			bool lastReference = Interlocked.Decrement(ref ModuleRefCount) == 0;
			RunAppExitCallback();
			if (lastReference) {
				ReleaseNativeModule();
			}
		} catch (Exception nestedException) {
			// Cleanup failures are rethrown wrapped together with the load failure that started
			// the unwind; a non-Exception throw is wrapped with a null nested exception.
			ThrowNestedException(innerException, nestedException);
		} catch {
			ThrowNestedException(innerException, null);
		}
	}

	[SecurityCritical]
	internal static unsafe CrtImplementationDetails.LanguageSupport* CreateHandleHolder(CrtImplementationDetails.LanguageSupport* support) {
		AllocGCHandle((GCHandleRef*)support);
		return support;
	}

	[SecurityCritical]
	internal static unsafe void ReleaseHandleHolder(CrtImplementationDetails.LanguageSupport* support) {
		FreeGCHandle((GCHandleRef*)support);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void InitializeModuleSafely(CrtImplementationDetails.LanguageSupport* support) {
		bool referenceTaken = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try {
			SetHandleTarget((GCHandleRef*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in a finally of a constrained region so the count and the
			// referenceTaken flag cannot be split by an asynchronous abort.
			try {
			} finally {
				Interlocked.Increment(ref ModuleRefCount);
				referenceTaken = true;
			}
			PerformModuleInitialization(support);
		} catch (Exception ex) {
			if (referenceTaken) {
				HandleFailedUnload(support, ex);
			}
			// The message thrown is whatever the last stage stored through SetHandleTarget on this
			// support block, so it names the stage that failed.
			ThrowModuleLoadFailure(GetHandleTarget((GCHandleRef*)support), ex);
		} catch {
			if (referenceTaken) {
				HandleFailedUnload(support, null);
			}
			ThrowModuleLoadFailure(GetHandleTarget((GCHandleRef*)support), (Exception)null);
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe GCHandleRef* AllocGCHandle(GCHandleRef* handle) {
		// The handle starts with a null target; its value is kept in the first four bytes of the
		// block and read back by the set, get and free helpers.
		IntPtr pointer = (IntPtr)GCHandle.Alloc((object)null);
		*(int*)handle = (int)pointer;
		return handle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeGCHandle(GCHandleRef* handle) {
		GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
		// After freeing, the slot is zeroed so a stale handle value is not read back.
		gcHandle.Free();
		*(int*)handle = 0;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe GCHandleRef* SetHandleTarget(GCHandleRef* handle, string t) {
		GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
		gcHandle.Target = t;
		return handle;
	}

	[SecuritySafeCritical]
	internal static unsafe string GetHandleTarget(GCHandleRef* handle) {
		GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)handle);
		return (string)gcHandle.Target;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe ValueType GetValueFromHandle() {
		if (ValueHandlePointer != null) {
			return GCHandle.FromIntPtr(new IntPtr(ValueHandlePointer));
		}
		return null;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void SetValueHandle(object value) {
		ValueHandlePointer = null;
		StoreValueHandle(value);
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasValueHandle() {
		return PeekValueHandle() != null;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void AcquireValueHandle() {
		// The first acquire creates the handle and resets the count so it ends at 1; each acquire
		// must be matched by a release.
		if (!HasValueHandle()) {
			SetValueHandle(new object());
			ValueRefCount = 0;
		}
		ValueRefCount = ValueRefCount + 1;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseValueHandle() {
		ValueRefCount = ValueRefCount - 1;
		// Two acquires and two releases bring the count back to 0, and only then is the handle
		// cleared.
		if (ValueRefCount == 0) {
			ClearValueHandle();
		}
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryAcquireValueHandle() {
		AcquireValueHandle();
		return HasValueHandle();
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseValueHandleRef() {
		ReleaseValueHandle();
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe int _initatexit_m() {
		int result = 0;
		if (TryAcquireValueHandle()) {
			// 128 bytes with a list size of 32 gives four bytes per entry; begin equal to end
			// marks the list empty, and the stored pointer is kept encoded.
			IntPtr block = Marshal.AllocHGlobal(128);
			OnExitBegin = (delegate*<void>*)EncodePointer(block.ToPointer());
			OnExitEnd = OnExitBegin;
			ExitListSize = 32u;
			result = 1;
		}
		return result;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe int _initatexit_app_domain() {
		if (TryAcquireValueHandle()) {
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Returns 1 even when the handle could not be acquired, unlike _initatexit_m.
		return 1;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle() {
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
		ModuleHandle module = GetThisModuleHandle();
		// The pointer's value is used as a metadata token in this module and resolved to the
		// method's native entry point.
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr pointer = method.GetFunctionPointer();
		return (delegate*<void*>)pointer.ToPointer();
	}
}
