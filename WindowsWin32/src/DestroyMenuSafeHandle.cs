using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a menu; releasing it calls DestroyMenu.</summary>
public class DestroyMenuSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public DestroyMenuSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public DestroyMenuSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.DestroyMenu((HMENU)handle);
}
