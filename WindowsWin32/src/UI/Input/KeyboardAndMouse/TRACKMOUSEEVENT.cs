using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Mouse tracking request.</summary>
public struct TRACKMOUSEEVENT
{
    public uint cbSize;
    public uint dwFlags;
    public HWND hwndTrack;
    public uint dwHoverTime;
}
