using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Message box contents and behavior (MB_*).</summary>
[Flags]
public enum MESSAGEBOX_STYLE : uint
{
}
