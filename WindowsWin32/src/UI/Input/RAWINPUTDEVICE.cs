using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input;

/// <summary>Raw input device registration.</summary>
public struct RAWINPUTDEVICE
{
    public ushort usUsagePage;
    public ushort usUsage;
    public uint dwFlags;
    public HWND hwndTarget;
}
