using System;
using System.Runtime.InteropServices;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

/// <summary>Owns a device notification registration; releasing it calls UnregisterDeviceNotification.</summary>
public class UnregisterDeviceNotificationSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public UnregisterDeviceNotificationSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public UnregisterDeviceNotificationSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.UnregisterDeviceNotification((HDEVNOTIFY)handle);
}
