using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Notification recipient type (DEVICE_NOTIFY_*).</summary>
[Flags]
public enum REGISTER_NOTIFICATION_FLAGS : uint
{
}
