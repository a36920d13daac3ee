using System.Runtime.InteropServices;

/// <summary>
/// Cdecl must match the native caller, and progress is passed as a single byte.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
unsafe public delegate void ProgressDelegate(void* callingClass, byte progress);

/// <summary>
/// Polled by native loops; the native side reads the answer as a one-byte boolean.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
[return: MarshalAs(UnmanagedType.U1)]
unsafe public delegate bool IsCanceledDelegate(void* callingClass);
