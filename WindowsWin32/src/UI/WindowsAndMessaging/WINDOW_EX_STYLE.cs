using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Extended window styles (WS_EX_*).</summary>
[Flags]
public enum WINDOW_EX_STYLE : uint
{
}
