namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Mouse coordinates.</summary>
public struct MOUSEMOVEPOINT
{
    public int x;
    public int y;
    public uint time;
    public nuint dwExtraInfo;
}
