namespace Windows.Win32.UI.Controls;

/// <summary>Pointer device property.</summary>
public struct POINTER_DEVICE_PROPERTY
{
    public int logicalMin;
    public int logicalMax;
    public int physicalMin;
    public int physicalMax;
    public uint unit;
    public uint unitExponent;
    public ushort usagePageId;
    public ushort usageId;
}
