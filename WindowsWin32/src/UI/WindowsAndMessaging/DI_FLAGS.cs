using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Icon drawing flags (DI_*).</summary>
[Flags]
public enum DI_FLAGS : uint
{
}
