using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Default item search options (GMDI_*).</summary>
[Flags]
public enum GET_MENU_DEFAULT_ITEM_FLAGS : uint
{
}
