using System.Drawing;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32.UI.Input.Pointer;

/// <summary>Information common to all pointer types.</summary>
public struct POINTER_INFO
{
    public POINTER_INPUT_TYPE pointerType;
    public uint pointerId;
    public uint frameId;
    public uint pointerFlags;
    public HANDLE sourceDevice;
    public HWND hwndTarget;
    public Point ptPixelLocation;
    public Point ptHimetricLocation;
    public Point ptPixelLocationRaw;
    public Point ptHimetricLocationRaw;
    public uint dwTime;
    public uint historyCount;
    public int InputData;
    public uint dwKeyStates;
    public ulong PerformanceCount;
    public int ButtonChangeType;
}
