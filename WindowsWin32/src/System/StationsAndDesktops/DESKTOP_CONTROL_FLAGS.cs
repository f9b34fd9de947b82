using System;

namespace Windows.Win32.System.StationsAndDesktops;

/// <summary>Desktop options (DF_*).</summary>
[Flags]
public enum DESKTOP_CONTROL_FLAGS : uint
{
}
