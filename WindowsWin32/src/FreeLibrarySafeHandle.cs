using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32;

/// <summary>Owns a loaded module; releasing it calls FreeLibrary.</summary>
public class FreeLibrarySafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public FreeLibrarySafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public FreeLibrarySafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.FreeLibrary((HMODULE)handle);
}
