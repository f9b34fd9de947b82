using System.Runtime.InteropServices;

namespace Windows.Win32.UI.Input;

/// <summary>Raw mouse state.</summary>
public struct RAWMOUSE
{
    public ushort usFlags;
    public _Anonymous_e__Union Anonymous;
    public uint ulRawButtons;
    public int lLastX;
    public int lLastY;
    public uint ulExtraInformation;

    [StructLayout(LayoutKind.Explicit)]
    public struct _Anonymous_e__Union
    {
        [FieldOffset(0)]
        public uint ulButtons;
        [FieldOffset(0)]
        public ushort usButtonFlags;
        [FieldOffset(2)]
        public ushort usButtonData;
    }
}
