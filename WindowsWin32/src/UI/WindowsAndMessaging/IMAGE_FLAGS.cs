using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Image loading options (LR_*).</summary>
[Flags]
public enum IMAGE_FLAGS : uint
{
}
