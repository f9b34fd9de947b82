using System;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Wait options (MWMO_*).</summary>
[Flags]
public enum MSG_WAIT_FOR_MULTIPLE_OBJECTS_EX_FLAGS : uint
{
}
