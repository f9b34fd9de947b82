using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input;

/// <summary>Raw input device entry.</summary>
public struct RAWINPUTDEVICELIST
{
    public HANDLE hDevice;
    public uint dwType;
}
