using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a cursor; releasing it calls DestroyCursor.</summary>
public class DestroyCursorSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public DestroyCursorSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public DestroyCursorSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.DestroyCursor((HCURSOR)handle);
}
