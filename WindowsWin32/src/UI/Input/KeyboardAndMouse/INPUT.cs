using System.Runtime.InteropServices;

namespace Windows.Win32.UI.Input.KeyboardAndMouse;

/// <summary>Input event for SendInput.</summary>
public struct INPUT
{
    public uint type;
    public _Anonymous_e__Union Anonymous;

    [StructLayout(LayoutKind.Explicit)]
    public struct _Anonymous_e__Union
    {
        [FieldOffset(0)]
        public MOUSEINPUT mi;
        [FieldOffset(0)]
        public KEYBDINPUT ki;
        [FieldOffset(0)]
        public HARDWAREINPUT hi;
    }
}
