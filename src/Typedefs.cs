using System.Runtime.InteropServices;

/// <summary>
/// Cdecl must match the native caller, and progress is passed as a single byte.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
unsafe public delegate void ProgressDelegate(void* callingClass, byte progress);
