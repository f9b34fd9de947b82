using System;

namespace Windows.Win32.System.StationsAndDesktops;

/// <summary>Desktop access rights.</summary>
[Flags]
public enum DESKTOP_ACCESS_FLAGS : uint
{
}
