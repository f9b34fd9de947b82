namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Simulated keyboard event.</summary>
public struct KEYBDINPUT
{
    public ushort wVk;
    public ushort wScan;
    public uint dwFlags;
    public uint time;
    public nuint dwExtraInfo;
}
