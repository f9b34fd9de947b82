using System.Runtime.InteropServices;

namespace Windows.Win32.UI.Input;

/// <summary>Raw input from a device.</summary>
public struct RAWINPUT
{
    public RAWINPUTHEADER header;
    public _data_e__Union data;

    [StructLayout(LayoutKind.Explicit)]
    public struct _data_e__Union
    {
        [FieldOffset(0)]
        public RAWMOUSE mouse;
        [FieldOffset(0)]
        public RAWKEYBOARD keyboard;
        [FieldOffset(0)]
        public RAWHID hid;
    }
}
