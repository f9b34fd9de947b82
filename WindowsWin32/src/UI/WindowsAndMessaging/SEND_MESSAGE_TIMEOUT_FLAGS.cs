using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>How SendMessageTimeout sends a message (SMTO_*).</summary>
[Flags]
public enum SEND_MESSAGE_TIMEOUT_FLAGS : uint
{
    SMTO_NORMAL = 0x00000000,
}
