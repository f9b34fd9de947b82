using System.Runtime.InteropServices;
using Windows.Win32.UI.Input.Pointer;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32.UI.Controls;

/// <summary>Pointer input of a given type for synthetic injection.</summary>
public struct POINTER_TYPE_INFO
{
    public POINTER_INPUT_TYPE type;
    public _Anonymous_e__Union Anonymous;

    [StructLayout(LayoutKind.Explicit)]
    public struct _Anonymous_e__Union
    {
        [FieldOffset(0)]
        public POINTER_TOUCH_INFO touchInfo;
        [FieldOffset(0)]
        public POINTER_PEN_INFO penInfo;
    }
}
