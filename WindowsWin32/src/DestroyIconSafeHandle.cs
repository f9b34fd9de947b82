using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a icon; releasing it calls DestroyIcon.</summary>
public class DestroyIconSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public DestroyIconSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public DestroyIconSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.DestroyIcon((HICON)handle);
}
