namespace Windows.Win32.UI.Input;

/// <summary>Raw HID input; bRawData holds dwCount reports of dwSizeHid bytes.</summary>
public struct RAWHID
{
    public uint dwSizeHid;
    public uint dwCount;
    public __byte_1 bRawData;
}
