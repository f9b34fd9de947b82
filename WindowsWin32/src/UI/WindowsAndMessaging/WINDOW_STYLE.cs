using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Window styles (WS_*).</summary>
[Flags]
public enum WINDOW_STYLE : uint
{
}
