using System;

namespace Windows.Win32.UI.Controls;

/// <summary>File attributes to list (DDL_*).</summary>
[Flags]
public enum DLG_DIR_LIST_FILE_TYPE : uint
{
}
