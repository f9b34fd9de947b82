namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Simulated mouse event.</summary>
public struct MOUSEINPUT
{
    public int dx;
    public int dy;
    public int mouseData;
    public uint dwFlags;
    public uint time;
    public nuint dwExtraInfo;
}
