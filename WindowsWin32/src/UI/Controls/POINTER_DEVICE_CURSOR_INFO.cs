namespace Windows.Win32.UI.Controls;

/// <summary>Cursor id mapped to a pointer device cursor type.</summary>
public struct POINTER_DEVICE_CURSOR_INFO
{
    public uint cursorId;
    public int cursor;
}
