using System;
using System.Runtime.InteropServices;
using Windows.Win32.System.Power;

namespace Windows.Win32;

/// <summary>Owns a power notification registration; releasing it calls UnregisterPowerSettingNotification.</summary>
public class UnregisterPowerSettingNotificationSafeHandle : SafeHandle
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1L);
    public UnregisterPowerSettingNotificationSafeHandle() : base(INVALID_HANDLE_VALUE, true) { }
    public UnregisterPowerSettingNotificationSafeHandle(IntPtr preexistingHandle, bool ownsHandle = true) : base(INVALID_HANDLE_VALUE, ownsHandle) => SetHandle(preexistingHandle);
    public override bool IsInvalid => handle.ToInt64() == -1L || handle.ToInt64() == 0L;
    protected override bool ReleaseHandle() => Api.UnregisterPowerSettingNotification((HPOWERNOTIFY)handle);
}
