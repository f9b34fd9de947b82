using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input.Touch;

/// <summary>Touch input.</summary>
public struct TOUCHINPUT
{
    public int x;
    public int y;
    public HANDLE hSource;
    public uint dwID;
    public uint dwFlags;
    public uint dwMask;
    public uint dwTime;
    public nuint dwExtraInfo;
    public uint cxContact;
    public uint cyContact;
}
