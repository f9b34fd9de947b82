using System;
using System.Runtime.InteropServices;
using Windows.Win32.System.StationsAndDesktops;

namespace Windows.Win32;

/// <summary>Owns a desktop handle; releasing it calls CloseDesktop.</summary>
public class CloseDesktopSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public CloseDesktopSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public CloseDesktopSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.CloseDesktop((HDESK)handle);
}
