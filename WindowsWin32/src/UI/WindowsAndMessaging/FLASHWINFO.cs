using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Flash status of a window (FlashWindowEx).</summary>
public struct FLASHWINFO
{
    public uint cbSize;
    public HWND hwnd;
    public uint dwFlags;
    public uint uCount;
    public uint dwTimeout;
}
