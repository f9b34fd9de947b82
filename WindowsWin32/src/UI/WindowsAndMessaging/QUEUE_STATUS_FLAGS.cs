using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Input types for message waits (QS_*).</summary>
[Flags]
public enum QUEUE_STATUS_FLAGS : uint
{
}
