using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.Accessibility;

namespace Windows.Win32;

/// <summary>Owns a event hook; releasing it calls UnhookWinEvent.</summary>
public class UnhookWinEventSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public UnhookWinEventSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public UnhookWinEventSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.UnhookWinEvent((HWINEVENTHOOK)handle);
}
