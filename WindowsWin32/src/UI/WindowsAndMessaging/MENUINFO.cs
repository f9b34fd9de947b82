using Windows.Win32.Graphics.Gdi;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Menu information.</summary>
public struct MENUINFO
{
    public uint cbSize;
    public uint fMask;
    public uint dwStyle;
    public uint cyMax;
    public HBRUSH hbrBack;
    public uint dwContextHelpID;
    public nuint dwMenuData;
}
