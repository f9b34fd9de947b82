using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Input.Pointer;

/// <summary>Touch pointer information.</summary>
public struct POINTER_TOUCH_INFO
{
    public POINTER_INFO pointerInfo;
    public uint touchFlags;
    public uint touchMask;
    public RECT rcContact;
    public RECT rcContactRaw;
    public uint orientation;
    public uint pressure;
}
