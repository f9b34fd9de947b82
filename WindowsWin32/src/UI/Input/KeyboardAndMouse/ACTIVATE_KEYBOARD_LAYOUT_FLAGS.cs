using System;

namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Keyboard layout loading options (KLF_*).</summary>
[Flags]
public enum ACTIVATE_KEYBOARD_LAYOUT_FLAGS : uint
{
}
