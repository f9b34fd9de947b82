using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>How PeekMessage handles messages (PM_*).</summary>
[Flags]
public enum PEEK_MESSAGE_REMOVE_TYPE : uint
{
}
