using System;
using System.Runtime.InteropServices;
using Windows.Win32.System.StationsAndDesktops;

namespace Windows.Win32;

/// <summary>Owns a window station handle; releasing it calls CloseWindowStation.</summary>
public class CloseWindowStationSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public CloseWindowStationSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public CloseWindowStationSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.CloseWindowStation((HWINSTA)handle);
}
