using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input;

/// <summary>Header of raw input data.</summary>
public struct RAWINPUTHEADER
{
    public uint dwType;
    public uint dwSize;
    public HANDLE hDevice;
    public WPARAM wParam;
}
