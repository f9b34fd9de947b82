namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Time of the last input.</summary>
public struct LASTINPUTINFO
{
    public uint cbSize;
    public uint dwTime;
}
