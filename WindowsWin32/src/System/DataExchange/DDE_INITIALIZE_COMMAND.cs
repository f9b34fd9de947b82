using System;

namespace Windows.Win32.System.DataExchange;

/// <summary>DdeInitialize options.</summary>
[Flags]
public enum DDE_INITIALIZE_COMMAND : uint
{
}
