using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Menu item flags (MF_*).</summary>
[Flags]
public enum MENU_ITEM_FLAGS : uint
{
}
