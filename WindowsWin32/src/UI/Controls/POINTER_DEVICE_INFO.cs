using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Gdi;

namespace Windows.Win32.UI.Controls;

/// <summary>Pointer device information.</summary>
public struct POINTER_DEVICE_INFO
{
    public uint displayOrientation;
    public HANDLE device;
    public int pointerDeviceType;
    public HMONITOR monitor;
    public uint startingCursorId;
    public ushort maxActiveContacts;
    public __char_520 productString;
}
