namespace Windows.Win32.UI.Input.Pointer;

/// <summary>Pen pointer information.</summary>
public struct POINTER_PEN_INFO
{
    public POINTER_INFO pointerInfo;
    public uint penFlags;
    public uint penMask;
    public uint pressure;
    public uint rotation;
    public int tiltX;
    public int tiltY;
}
