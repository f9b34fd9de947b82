using System.Runtime.InteropServices;

namespace Windows.Win32.UI.WindowsAndMessaging;

/// <summary>Dialog box template header.</summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
public struct DLGTEMPLATE
{
    public uint style;
    public uint dwExtendedStyle;
    public ushort cdit;
    public short x;
    public short y;
    public short cx;
    public short cy;
}
